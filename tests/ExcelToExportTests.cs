/*
 * Tests ExcelToExport by driving it inside Build, saving an .xls, reading it back with NPOI and
 * checking cell text, sheet names and order, styles, merges and pictures. Rows, columns and sheet
 * indexes passed to ExcelToExport are 1-based, while NPOI's GetRow, GetCell and GetSheetAt are
 * 0-based; Row bridges the two for rows. Failures come as plain Exception with fixed messages,
 * which the last test compares word for word.
 */
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Xunit;

namespace CoreClassLibrary.Tests
{
    public class ExcelToExportTests
    {
        /// <summary>
        /// Each text names its own cell in the grid ("b3" is row 3, column B), so a shifted or
        /// copied cell shows where it came from.
        /// </summary>
        private static readonly string[,] Grid = { { "a1", "b1", "c1" }, { "a2", "b2", "c2" }, { "a3", "b3", "c3" } };

        /// <summary>
        /// Names the table "t"+rows; rows hold Id i and Name "p"+i.
        /// </summary>
        private static DataTable Table(int rows)
        {
            DataTable dt = new DataTable("t" + rows);
            dt.Columns.Add("Id", typeof(int));
            dt.Columns.Add("Name", typeof(string));
            for (int i = 1; i <= rows; i++) dt.Rows.Add(i, "p" + i);
            return dt;
        }

        /// <summary>
        /// Builds a workbook through ExcelToExport, saves it with SaveputExcelFile and reads the .xls back.
        /// </summary>
        private static HSSFWorkbook Build(Action<ExcelToExport> build)
        {
            // A new GUID file name per call keeps tests from writing into the same file.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xls");
            ExcelToExport excel = new ExcelToExport();
            excel.OutputFilePath = path;
            build(excel);
            excel.SaveputExcelFile();
            using (FileStream file = File.OpenRead(path))
                return new HSSFWorkbook(file);
        }

        /// <summary>
        /// row is 1-based and columns are counted from column A; a missing row or cell reads as "",
        /// so blank positions can be asserted, and ToString gives the shown text, e.g. "1" for the
        /// number 1.
        /// </summary>
        private static string[] Row(ISheet sheet, int row, int columns)
        {
            IRow r = sheet.GetRow(row - 1);
            return Enumerable.Range(0, columns).Select(c => r == null || r.GetCell(c) == null ? "" : r.GetCell(c).ToString()).ToArray();
        }

        private static string[] Names(HSSFWorkbook book)
        {
            return Enumerable.Range(0, book.NumberOfSheets).Select(book.GetSheetName).ToArray();
        }

        [Fact]
        public void DataTableToExcel_WritesWithOrWithoutTitles()
        {
            ISheet sheet = Build(x =>
            {
                // Arguments are start row, start column and whether to write titles: two data rows
                // go to A1 and A2.
                x.DataTableToExcel(Table(2), 1, 1, false);
                // Titles are written by default: B4 holds the titles and B5 the data.
                x.DataTableToExcel(Table(1), 4, 2);
                x.DataTableToExcel(Table(1), 7, 1, true);
            }).GetSheetAt(0);
            Assert.Equal(new[] { "1", "p1" }, Row(sheet, 1, 2));
            Assert.Equal(new[] { "2", "p2" }, Row(sheet, 2, 2));
            Assert.Equal(new[] { "", "Id", "Name" }, Row(sheet, 4, 3));
            Assert.Equal(new[] { "", "1", "p1" }, Row(sheet, 5, 3));
            Assert.Equal(new[] { "Id", "Name" }, Row(sheet, 7, 2));
            // GetRow(7) is row 8, the data row under the titles at row 7; its "@" format shows
            // data cells are written as text.
            Assert.Equal("@", sheet.GetRow(7).GetCell(0).CellStyle.GetDataFormatString());
            Assert.Equal(new[] { "Id", "Name" }, Row(Build(x => x.DataTableToExcel(Table(1))).GetSheetAt(0), 1, 2));
            Assert.Equal(new[] { "1", "p1" }, Row(Build(x => x.DataTableToExcel(Table(1), false)).GetSheetAt(0), 1, 2));
        }

        [Fact]
        public void DataTableToExcel_PagesRowsIntoSheets()
        {
            HSSFWorkbook titled = Build(x =>
            {
                x.SheetPrefixName = "P";
                // Five rows at two per sheet need three sheets named prefix-1 to prefix-3; each
                // repeats the title row, so the third holds the title, then row 5 and nothing
                // else.
                x.DataTableToExcel(Table(5), 2, 1, 1, true);
            });
            Assert.Equal(new[] { "P-1", "P-2", "P-3" }, Names(titled));
            Assert.Equal(new[] { "Id", "1", "2" }, new[] { 1, 2, 3 }.Select(r => Row(titled.GetSheetAt(0), r, 1)[0]));
            Assert.Equal(new[] { "Id", "5", "" }, new[] { 1, 2, 3 }.Select(r => Row(titled.GetSheetAt(2), r, 1)[0]));

            // Without titles, three rows at two per sheet give two sheets with the default prefix,
            // and the third row lands in row 1 of the second sheet.
            HSSFWorkbook plain = Build(x => x.DataTableToExcel(Table(3), 2, 1, 1, false));
            Assert.Equal(new[] { "页-1", "页-2" }, Names(plain));
            Assert.Equal(new[] { "3", "p3" }, Row(plain.GetSheetAt(1), 1, 2));
        }

        [Fact]
        public void DataSetToExcel_PutsEachTableOnItsOwnSheet()
        {
            DataSet ds = new DataSet();
            ds.Tables.Add(Table(1));
            ds.Tables.Add(Table(2));
            // Each table gets its own sheet with the default prefix, titles in row 1 and data from
            // row 2, so the second table's second row is row 3.
            HSSFWorkbook book = Build(x => x.DataSetToExcel(ds));
            Assert.Equal(new[] { "页-1", "页-2" }, Names(book));
            Assert.Equal(new[] { "Id", "Name" }, Row(book.GetSheetAt(0), 1, 2));
            Assert.Equal(new[] { "2", "p2" }, Row(book.GetSheetAt(1), 3, 2));
            Assert.Equal(new[] { "2", "p2" }, Row(Build(x => x.DataSetToExcel(ds, false)).GetSheetAt(1), 2, 2));
            // Start row 2 and column 3 place the titles at C2, so table 2's second data row lands
            // at row 4 from column C.
            HSSFWorkbook placed = Build(x => x.DataSetToExcel(ds, 2, 3, true));
            Assert.Equal(new[] { "", "", "Id", "Name" }, Row(placed.GetSheetAt(0), 2, 4));
            Assert.Equal(new[] { "", "", "2", "p2" }, Row(placed.GetSheetAt(1), 4, 4));
        }

        [Fact]
        public void ArrayToExcel_AtPositionsAndPaged()
        {
            ISheet sheet = Build(x =>
            {
                x.ArrayToExcel(Grid);
                // Starting at row 5, column 3 puts the third grid row at row 7, columns C to E.
                x.ArrayToExcel(Grid, 5, 3);
                // The leading 1 is the sheet index; starting at row 9 puts the second grid row at
                // row 10.
                x.ArrayToExcel(1, Grid, 9, 1);
            }).GetSheetAt(0);
            Assert.Equal(new[] { "a1", "b1", "c1" }, Row(sheet, 1, 3));
            Assert.Equal(new[] { "", "", "a3", "b3", "c3" }, Row(sheet, 7, 5));
            Assert.Equal(new[] { "a2", "b2", "c2" }, Row(sheet, 10, 3));

            // Two rows per sheet: grid rows 1 and 2 fill the first sheet, and row 3 starts the
            // second at row 1.
            HSSFWorkbook paged = Build(x => x.ArrayToExcel(Grid, 2, 1, 1));
            Assert.Equal(new[] { "页-1", "页-2" }, Names(paged));
            Assert.Equal(new[] { "a2", "b2", "c2" }, Row(paged.GetSheetAt(0), 2, 3));
            Assert.Equal(new[] { "a3", "b3", "c3" }, Row(paged.GetSheetAt(1), 1, 3));
        }

        [Fact]
        public void SetCells_InEachFormAndColumnFormats()
        {
            HSSFWorkbook book = Build(x =>
            {
                x.NewExcelToworkSheet();
                x.SetCells(1, 1, 1, "one");
                x.SetCells(2, 1, 1, "two");
                // Keys are "row,column"; the form without a sheet writes to every sheet, so "all"
                // shows up on both.
                x.SetCells(new Hashtable { { "3,1", "all" } });
                x.SetCells(1, new Hashtable { { "4,1", "first" } });
                x.SetCells("Sheet2", new Hashtable { { "5,1", 5 } });
                // Index 1 makes the first sheet current, which is why "current" lands on the first
                // sheet, not the new second one.
                x.ChangeCurrentWorkSheet(1);
                x.SetCells(6, 1, "current");
                // Arguments are sheet index, column and format: column B of the second sheet gets
                // the currency format asserted below.
                x.SetCellsFormulaR1C1(2, 2, ExcelToExport.ExcelFormat.Decimal);
            });
            ISheet first = book.GetSheetAt(0), second = book.GetSheetAt(1);
            Assert.Equal(new[] { "Sheet1", "Sheet2" }, Names(book));
            Assert.Equal(new[] { "one", "", "all", "first", "", "current" }, Enumerable.Range(1, 6).Select(r => Row(first, r, 1)[0]));
            Assert.Equal(new[] { "two", "", "all", "", "5", "" }, Enumerable.Range(1, 6).Select(r => Row(second, r, 1)[0]));
            // The int 5 is stored as a number, not as text.
            Assert.Equal(CellType.Numeric, second.GetRow(4).GetCell(0).CellType);
            Assert.Equal("￥#,##0.00;￥-#,##0.00", second.GetColumnStyle(1).GetDataFormatString());
        }

        [Fact]
        public void SetCells_StoresFormulasAndDatesAsExcelDoes()
        {
            ISheet sheet = Build(x =>
            {
                // Column C is set to text format first, so "=B2" written there stays a string
                // instead of becoming a formula.
                x.SetCellsFormulaR1C1(1, 3, ExcelToExport.ExcelFormat.String);
                x.SetCells(new Hashtable { { "2,2", 12.5 }, { "3,2", "32.64" }, { "4,1", "=B2*2" }, { "1,3", "=B2" },
                    { "6,1", new DateTime(2024, 3, 15) }, { "7,1", new DateTime(2024, 3, 15, 13, 5, 0) } });
                x.SetCells(5, 2, "=SUM(B2:B3)");
            }).GetSheetAt(0);
            ICell sum = sheet.GetRow(4).GetCell(1), date = sheet.GetRow(5).GetCell(0), time = sheet.GetRow(6).GetCell(0);
            // Text starting with "=" is stored as a formula without the "=", and the cached
            // results show formulas are computed before saving; 45.14 = 12.5 + 32.64, so the text
            // "32.64" was stored as a number.
            Assert.Equal(new object[] { "SUM(B2:B3)", 45.14, "B2*2", 25.0 }, new object[] { sum.CellFormula, sum.NumericCellValue,
                sheet.GetRow(3).GetCell(0).CellFormula, sheet.GetRow(3).GetCell(0).NumericCellValue });
            Assert.Equal("=B2", sheet.GetRow(0).GetCell(2).StringCellValue);
            // A date alone gets the "m/d/yy" format, and one with a time gets "m/d/yy h:mm".
            Assert.Equal(new object[] { new DateTime(2024, 3, 15), "m/d/yy", new DateTime(2024, 3, 15, 13, 5, 0), "m/d/yy h:mm" },
                new object[] { date.DateCellValue, date.CellStyle.GetDataFormatString(), time.DateCellValue, time.CellStyle.GetDataFormatString() });
        }

        [Fact]
        public void MergeCells_OnEverySheetOrOne()
        {
            HSSFWorkbook book = Build(x =>
            {
                x.NewExcelToworkSheet();
                x.SetCells(1, 1, 1, "gone");
                // Arguments are first row, first column, last row, last column and value; without
                // a sheet index, A1:B2 is merged on every sheet.
                x.MergeCells(1, 1, 2, 2, "all");
                // The leading 2 is the sheet index, so A4:C4 is merged only on the second sheet.
                x.MergeCells(2, 4, 1, 4, 3, "second");
            });
            Assert.Equal(new[] { "A1:B2" }, Enumerable.Range(0, book.GetSheetAt(0).NumMergedRegions).Select(i => book.GetSheetAt(0).GetMergedRegion(i).FormatAsString()));
            Assert.Equal(new[] { "A1:B2", "A4:C4" }, Enumerable.Range(0, book.GetSheetAt(1).NumMergedRegions).Select(i => book.GetSheetAt(1).GetMergedRegion(i).FormatAsString()));
            ICell merged = book.GetSheetAt(0).GetRow(0).GetCell(0);
            // The merge value replaces "gone" in A1 and is centred both ways; the other cells of
            // the region stay empty.
            Assert.Equal("all", merged.StringCellValue);
            Assert.Equal(HorizontalAlignment.Center, merged.CellStyle.Alignment);
            Assert.Equal(VerticalAlignment.Center, merged.CellStyle.VerticalAlignment);
            Assert.Equal("second", book.GetSheetAt(1).GetRow(3).GetCell(0).StringCellValue);
            Assert.Equal(new[] { "all", "", "", "" }, new[] { 1, 2 }.SelectMany(r => Row(book.GetSheetAt(0), r, 2)));
        }

        [Fact]
        public void InsertAndDeleteRowsAndColumns_ShiftTheCells()
        {
            string[][] expected = { new[] { "", "b1", "c1", "" }, new[] { "", "", "", "" }, new[] { "", "b3", "c3", "" } };
            HSSFWorkbook one = Build(x =>
            {
                x.NewExcelToworkSheet();
                x.ArrayToExcel(1, Grid, 1, 1);
                x.ArrayToExcel(2, Grid, 1, 1);
                // Trace on sheet 2: inserting one row at row 2 pushes grid rows 2 and 3 down to
                // rows 3 and 4, and deleting row 3 removes grid row 2, leaving a1, blank, a3.
                // Inserting a column at B then deleting column A leaves blank, b, c in columns A
                // to C.
                x.InsertRows(2, 2, 1);
                x.DeleteRows(2, 3);
                x.InsertColumns(2, 2, 1);
                x.DeleteColumns(2, 1);
            });
            Assert.Equal(expected, Enumerable.Range(1, 3).Select(r => Row(one.GetSheetAt(1), r, 4)));
            // The sheet-scoped calls must leave sheet 1 untouched.
            Assert.Equal(new[] { "a2", "b2", "c2", "" }, Row(one.GetSheetAt(0), 2, 4));

            HSSFWorkbook all = Build(x =>
            {
                x.NewExcelToworkSheet();
                x.ArrayToExcel(1, Grid, 1, 1);
                x.ArrayToExcel(2, Grid, 1, 1);
                // The same steps without a sheet index apply to every sheet, so both sheets must
                // match the expected grid.
                x.InsertRows(2, 1);
                x.DeleteRows(3);
                x.InsertColumns(2, 1);
                x.DeleteColumns(1);
            });
            Assert.Equal(expected, Enumerable.Range(1, 3).Select(r => Row(all.GetSheetAt(0), r, 4)));
            Assert.Equal(expected, Enumerable.Range(1, 3).Select(r => Row(all.GetSheetAt(1), r, 4)));
        }

        [Fact]
        public void RangeCopy_CopiesValuesAndFormats()
        {
            ISheet sheet = Build(x =>
            {
                x.ArrayToExcel(Grid);
                // A1:B2 copied to D5 fills D5:E6 and carries the source cells' text format.
                x.RangeCopy(1, "A1", "B2", "D5");
                x.RangeCopy("Sheet1", "C1", "C3", "F1");
            }).GetSheetAt(0);
            Assert.Equal(new[] { "", "", "", "a1", "b1", "" }, Row(sheet, 5, 6));
            Assert.Equal(new[] { "", "", "", "a2", "b2", "" }, Row(sheet, 6, 6));
            Assert.Equal("@", sheet.GetRow(4).GetCell(3).CellStyle.GetDataFormatString());
            Assert.Equal(new[] { "c1", "c2", "c3" }, Enumerable.Range(1, 3).Select(r => Row(sheet, r, 6)[5]));
        }

        [Fact]
        public void Sheets_CopyHideChangeAndName()
        {
            int count = 0, index = 0;
            string name = null, changed = null;
            HSSFWorkbook book = Build(x =>
            {
                x.CurrentWorkSheetName = "Main";
                x.SetCells(1, 1, "m");
                // Two copies of Main: the original becomes Main-1 and the copies Main-2 and
                // Main-3, and each keeps A1's "m".
                x.CopyWorkSheets("Main", 2);
                // Sheet 1 is copied as "Last", which ends as the fourth sheet and becomes current,
                // as count, index and name show.
                x.CopyWorkSheet(1, 3, "Last");
                x.HiddenWorkSheet("Main-2");
                // Index 3 is 1-based, so this hides Main-3; with Main-2 that hides sheets 2 and 3.
                x.HiddenWorkSheet(3);
                count = x.WorkSheetCount;
                index = x.CurrentWorkSheetIndex;
                name = x.CurrentWorkSheetName;
                x.ChangeCurrentWorkSheet(2);
                changed = x.CurrentWorkSheetName;
                // Indexes 9 and 0 lie outside the four sheets; the asserted names show each such
                // call appends a new empty sheet, Sheet5 and then Sheet6, instead of throwing.
                x.ChangeCurrentWorkSheet(9);
                x.ChangeCurrentWorkSheet(0);
            });
            Assert.Equal(new object[] { 4, 4, "Last", "Main-2" }, new object[] { count, index, name, changed });
            Assert.Equal(new[] { "Main-1", "Main-2", "Main-3", "Last", "Sheet5", "Sheet6" }, Names(book));
            Assert.Equal(new[] { false, true, true, false, false, false }, Enumerable.Range(0, 6).Select(book.IsSheetHidden));
            Assert.Equal(new[] { "m", "m", "m", "m", "", "" }, Enumerable.Range(0, 6).Select(i => Row(book.GetSheetAt(i), 1, 1)[0]));
        }

        [Fact]
        public void AddPicture_PlacesTheImageOverTheCells()
        {
            string png = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            using (Bitmap image = new Bitmap(10, 10))
                image.Save(png, System.Drawing.Imaging.ImageFormat.Png);
            HSSFWorkbook book = Build(x => x.AddPicture(1, "B2", "C4", png));
            Assert.Equal(File.ReadAllBytes(png), ((HSSFPictureData)book.GetAllPictures()[0]).Data);
            HSSFPicture picture = (HSSFPicture)((HSSFPatriarch)book.GetSheetAt(0).DrawingPatriarch).Children.Single();
            HSSFClientAnchor anchor = (HSSFClientAnchor)picture.Anchor;
            // The anchor is 0-based and ends one cell past C4, so B2 gives (1,1) and the picture
            // reaches to the start of D5, (3,4), covering the whole of C4; the bytes are stored
            // unchanged.
            Assert.Equal(new[] { 1, 1, 3, 4 }, new[] { anchor.Col1, anchor.Row1, anchor.Col2, anchor.Row2 });
        }

        [Fact]
        public void SaveputExcelFile_WithoutAPathEachExportHasAFileOfItsOwn()
        {
            // Without OutputFilePath the file goes to the temp folder under a name starting with
            // today's date, so only files new since before are counted.
            string prefix = DateTime.Now.ToString("yyyyMMdd");
            string[] before = Directory.GetFiles(Path.GetTempPath(), prefix + "*.xls");
            ExcelToExport first = new ExcelToExport(), second = new ExcelToExport();
            first.DataTableToExcel(Table(1));
            second.DataTableToExcel(Table(2));
            first.SaveputExcelFile();
            second.SaveputExcelFile();
            string[] saved = Directory.GetFiles(Path.GetTempPath(), prefix + "*.xls").Except(before).ToArray();
            // Two exports saved one right after the other must not share a file name.
            Assert.Equal(2, saved.Length);
            Array.ForEach(saved, File.Delete);
        }

        [Fact]
        public void BadSheetIndexNameOrCellIsRefused()
        {
            ExcelToExport x = new ExcelToExport();
            const string index = "索引超出范围，WorkSheet索引不能大于WorkSheet数量！";
            // A new ExcelToExport has one sheet, so index 2 is refused with the same message by
            // each method.
            Assert.Equal(index, Assert.Throws<Exception>(() => x.ArrayToExcel(2, Grid, 1, 1)).Message);
            Assert.Equal(index, Assert.Throws<Exception>(() => x.CopyWorkSheet(1, 2, "x")).Message);
            Assert.Equal(index, Assert.Throws<Exception>(() => x.HiddenWorkSheet(2)).Message);
            const string missing = "名称为\"nope\"的工作表不存在";
            Assert.Equal(missing, Assert.Throws<Exception>(() => x.HiddenWorkSheet("nope")).Message);
            Assert.Equal(missing, Assert.Throws<Exception>(() => x.CopyWorkSheets("nope", 1)).Message);
            Assert.Equal(missing, Assert.Throws<Exception>(() => x.RangeCopy("nope", "A1", "A1", "B1")).Message);
            // A key that is not "row,column" is refused with a message naming the key.
            Assert.Equal("向单元格[x]写数据出错！", Assert.Throws<Exception>(() => x.SetCells(1, new Hashtable { { "x", 1 } })).Message);
        }
    }
}
