<%@ WebHandler Language="C#" Class="Chart" %>
// Example: a CoreClassLibrary chart drawn from the query string, as a site would call it.
// chart.ashx?type=column|caky|line&title=Sales&items=A,B,C&values=3,5,2
using System;
using System.Linq;
using System.Web;
using CoreClassLibrary;

public class Chart : IHttpHandler
{
    public bool IsReusable { get { return false; } }

    public void ProcessRequest(HttpContext context)
    {
        string[] items = (context.Request.QueryString["items"] ?? "A,B,C").Split(',');
        float[] values = (context.Request.QueryString["values"] ?? "3,5,2").Split(',').Select(float.Parse).ToArray();
        string title = context.Request.QueryString["title"] ?? "Chart";
        context.Response.ContentType = "image/jpeg";
        switch (context.Request.QueryString["type"])
        {
            case "caky":
                new Graphic.Caky(title, 400, 300, items, values).show(context.Response);
                break;
            case "line":
                new Graphic.Line(title, 400, 300, items, values).show(context.Response);
                break;
            default:
                new Graphic.Column(title, 400, 300, items, values).show(context.Response);
                break;
        }
    }
}
