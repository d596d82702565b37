// Stand-in for Microsoft Excel: writes the in-memory workbook as a real .xls file through NPOI, or a sheet as CSV.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace Microsoft.Office.Interop.Excel
{
    internal static class WorkbookWriter
    {
        internal static void SaveXls(Workbook book, string path)
        {
            HSSFWorkbook workbook = Build(book);
            using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write))
                workbook.Write(stream);
        }

        /// <summary>
        /// Each sheet with its name, visibility, cells, column formats, merged areas and pictures; every formula
        /// is evaluated, so that its result is stored with it as Excel stores it.
        /// </summary>
        private static HSSFWorkbook Build(Workbook book)
        {
            HSSFWorkbook workbook = new HSSFWorkbook();
            Dictionary<string, ICellStyle> styles = new Dictionary<string, ICellStyle>();
            List<Worksheet> sheets = book.Sheets.All;
            for (int i = 0; i < sheets.Count; i++)
            {
                Worksheet source = sheets[i];
                ISheet sheet = workbook.CreateSheet(source.Name);
                if (source.Visible == XlSheetVisibility.xlSheetHidden)
                    workbook.SetSheetHidden(i, SheetState.Hidden);
                foreach (var format in source.ColumnFormats)
                    sheet.SetDefaultColumnStyle(format.Key - 1, Style(workbook, styles, new Cell { Format = format.Value }));
                foreach (var entry in source.CellEntries)
                {
                    IRow row = sheet.GetRow(entry.Key.Row - 1) ?? sheet.CreateRow(entry.Key.Row - 1);
                    WriteCell(row.CreateCell(entry.Key.Column - 1), entry.Value, Style(workbook, styles, entry.Value));
                }
                foreach (int[] m in source.MergedAreas)
                    sheet.AddMergedRegion(new CellRangeAddress(m[0] - 1, m[2] - 1, m[1] - 1, m[3] - 1));
                foreach (Picture picture in source.PictureList)
                    AddPicture(workbook, sheet, picture);
            }
            // The saved file opens on the first visible sheet, not on the workbook's ActiveSheet
            // as a workbook saved by Excel would.
            int firstVisible = sheets.FindIndex(s => s.Visible != XlSheetVisibility.xlSheetHidden);
            if (firstVisible > 0)
            {
                workbook.SetActiveSheet(firstVisible);
                workbook.SetSelectedTab(firstVisible);
            }
            HSSFFormulaEvaluator.EvaluateAllFormulaCells(workbook);
            return workbook;
        }

        /// <summary>
        /// The active sheet's used area as comma-separated text of what each cell shows (a formula's result, a
        /// number or date in its format, as Excel writes it through automation: US English with four-digit
        /// years); a field with a comma, quote or line break is quoted.
        /// </summary>
        internal static void SaveCsv(Workbook book, string path)
        {
            Worksheet sheet = book.ActiveSheet;
            ISheet written = Build(book).GetSheetAt(sheet.Index - 1);
            IFormulaEvaluator evaluator = written.Workbook.GetCreationHelper().CreateFormulaEvaluator();
            DataFormatter formatter = new DataFormatter(CultureInfo.InvariantCulture) { Use4DigitYearsInAllDateFormats = true };
            var keys = sheet.CellEntries.Where(p => p.Value.Value != null).Select(p => p.Key).ToList();
            StringBuilder text = new StringBuilder();
            if (keys.Count > 0)
            {
                for (int row = keys.Min(k => k.Row); row <= keys.Max(k => k.Row); row++)
                {
                    List<string> fields = new List<string>();
                    for (int column = keys.Min(k => k.Column); column <= keys.Max(k => k.Column); column++)
                    {
                        ICell cell = written.GetRow(row - 1)?.GetCell(column - 1);
                        string field = cell == null ? "" : formatter.FormatCellValue(cell, evaluator);
                        if (field.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0)
                            field = "\"" + field.Replace("\"", "\"\"") + "\"";
                        fields.Add(field);
                    }
                    text.Append(string.Join(",", fields)).Append("\r\n");
                }
            }
            File.WriteAllBytes(path, Encoding.Default.GetBytes(text.ToString()));
        }

        private static void WriteCell(ICell cell, Cell source, ICellStyle style)
        {
            if (source.Formula)
                cell.SetCellFormula(((string)source.Value).Substring(1));
            else if (source.Value is string)
                cell.SetCellValue((string)source.Value);
            else if (source.Value is bool)
                cell.SetCellValue((bool)source.Value);
            else if (source.Value is DateTime)
                cell.SetCellValue((DateTime)source.Value);
            else if (source.Value != null)
                cell.SetCellValue(Convert.ToDouble(source.Value, CultureInfo.InvariantCulture));
            if (style != null)
                cell.CellStyle = style;
        }

        private static ICellStyle Style(HSSFWorkbook workbook, Dictionary<string, ICellStyle> styles, Cell cell)
        {
            bool centerH = cell.HorizontalAlignment != null && Convert.ToInt32(cell.HorizontalAlignment) == (int)XlHAlign.xlHAlignCenter;
            bool centerV = cell.VerticalAlignment != null && Convert.ToInt32(cell.VerticalAlignment) == (int)XlVAlign.xlVAlignCenter;
            if (cell.Format == null && !centerH && !centerV)
                return null;
            string key = cell.Format + "|" + centerH + "|" + centerV;
            ICellStyle style;
            if (!styles.TryGetValue(key, out style))
            {
                style = workbook.CreateCellStyle();
                if (cell.Format != null)
                    style.DataFormat = workbook.CreateDataFormat().GetFormat(cell.Format);
                if (centerH) style.Alignment = HorizontalAlignment.Center;
                if (centerV) style.VerticalAlignment = VerticalAlignment.Center;
                styles[key] = style;
            }
            return style;
        }

        /// <summary>
        /// Places the picture by its position in points over the sheet's standard column widths and row heights.
        /// </summary>
        private static void AddPicture(HSSFWorkbook workbook, ISheet sheet, Picture picture)
        {
            string extension = Path.GetExtension(picture.File).ToLowerInvariant();
            PictureType type = extension == ".png" ? PictureType.PNG : extension == ".bmp" ? PictureType.DIB : PictureType.JPEG;
            // The picture file is always read and embedded here, whatever LinkToFile and
            // SaveWithDocument were; Excel links the file instead of embedding it when LinkToFile
            // is msoTrue and SaveWithDocument is msoFalse.
            int index = workbook.AddPicture(File.ReadAllBytes(picture.File), type);
            double left = picture.Left / Worksheet.ColumnWidth, top = picture.Top / Worksheet.RowHeight;
            double right = (picture.Left + picture.Width) / Worksheet.ColumnWidth, bottom = (picture.Top + picture.Height) / Worksheet.RowHeight;
            HSSFClientAnchor anchor = new HSSFClientAnchor(
                (int)((left % 1) * 1023), (int)((top % 1) * 255), (int)((right % 1) * 1023), (int)((bottom % 1) * 255),
                (int)left, (int)top, (int)right, (int)bottom);
            IDrawing drawing = sheet.DrawingPatriarch ?? sheet.CreateDrawingPatriarch();
            drawing.CreatePicture(anchor, index);
        }
    }
}
