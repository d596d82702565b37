<%@ WebHandler Language="C#" Class="Jobs" %>
// The test site: each request runs one CoreClassLibrary job the way a page of a site calls it.
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Web;
using System.Web.SessionState;
using CoreClassLibrary;

public class Jobs : IHttpHandler, IRequiresSessionState
{
    public bool IsReusable { get { return false; } }

    public void ProcessRequest(HttpContext context)
    {
        var q = context.Request.QueryString;
        switch (q["job"])
        {
            case "csv":
                FileToolBox.BindDownloadCSV(People(), "people.csv");
                break;
            case "httpfile":
                FileToolBox.GetHttpFile(context, q["text"], "report.xls");
                break;
            case "jscode":
                ScriptToolBox.BindJsCode(q["code"]);
                break;
            case "jsmsg":
                if (q["url"] != null) ScriptToolBox.BindJsMsg(q["msg"], q["url"]);
                else if (q["back"] != null) ScriptToolBox.BindJsMsg(q["msg"], bool.Parse(q["back"]));
                else ScriptToolBox.BindJsMsg(q["msg"]);
                break;
            case "render":
                context.Response.Write(ControlToolBox.RenderHTML(new System.Web.UI.WebControls.Label { ID = "note", Text = q["text"] }));
                context.Response.Write("|" + ControlToolBox.RenderHTML(null) + "|");
                break;
            case "pager":
                Pager pager = new Pager(int.Parse(q["page"]), 10, int.Parse(q["records"]));
                context.Response.Write(pager.PagerStrHTML() + "|" + pager.PagerStrHTML());
                break;
            case "chart":
                Chart(q["type"], q["source"] == "table", q["zero"] == null ? 1 : 0, context.Response);
                break;
            case "resize":
                ImageToolBox.Resize(q["path"], (ImageToolBox.ResizeMode)Enum.Parse(typeof(ImageToolBox.ResizeMode), q["mode"]),
                    int.Parse(q["w"]), int.Parse(q["h"]));
                context.Response.Write("done");
                break;
            case "validimg":
                ImageToolBox.GenValidImg(4, "ABCDEFGH2345", "~/img/background.png", new Font("DejaVu Sans", 14), Color.Black, 2, 2);
                break;
            case "validcode":
                context.Response.Write(context.Session["ValidCode"]);
                break;
            case "excel":
                ExcelToExport excel = new ExcelToExport();
                excel.OutputFilePath = Path.Combine(Path.GetTempPath(), q["file"]);
                excel.FileName = "報表.xls";
                excel.DataTableToExcel(People());
                excel.SetCellsFormulaR1C1(1, 3, ExcelToExport.ExcelFormat.Decimal);
                excel.SetCells(new System.Collections.Hashtable { { "2,3", 1234.5 }, { "4,1", new DateTime(2024, 3, 15, 13, 5, 0) }, { "5,1", "=C2*2" } });
                if (q["format"] == "csv") excel.OutputCSVFile();
                else excel.OutputExcelFile();
                break;
        }
    }

    private static DataTable People()
    {
        DataTable dt = new DataTable();
        dt.Columns.Add("姓名");
        dt.Columns.Add("note");
        dt.Rows.Add("陳大文", "say \"hi\", then go");
        dt.Rows.Add("Amy", "");
        return dt;
    }

    private static void Chart(string type, bool fromTable, int scale, HttpResponse response)
    {
        DataTable dt = new DataTable();
        dt.Columns.Add("item", typeof(string));
        dt.Columns.Add("value", typeof(int));
        dt.Rows.Add("A", 3 * scale);
        dt.Rows.Add("B", 5 * scale);
        string[] items = { "A", "B" };
        float[] values = { 3 * scale, 5 * scale };
        if (type == "column")
            (fromTable ? new Graphic.Column("T", 400, 300, dt) : new Graphic.Column("T", 400, 300, items, values)).show(response);
        else if (type == "caky")
            (fromTable ? new Graphic.Caky("T", 400, 300, dt) : new Graphic.Caky("T", 400, 300, items, values)).show(response);
        else
            (fromTable ? new Graphic.Line("T", 400, 300, dt) : new Graphic.Line("T", 400, 300, items, values)).show(response);
    }
}
