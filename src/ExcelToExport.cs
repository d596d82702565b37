/*
 * Fills a hidden Excel workbook over COM from DataTables, DataSets, string arrays and keyed cell
 * maps, then saves it and streams it to the current ASP.NET response. The constructor starts Excel
 * and records the time window that KillExcelProcess later uses to find and kill that process. Many
 * methods read and reassign the shared workSheet and range fields, so the current sheet after a
 * call is whatever that method last selected. Paging methods copy the starting sheet ahead of time
 * and fill one page per sheet. The output methods save the workbook, then call Dispose to quit
 * Excel and release the COM objects, which leaves the instance unusable afterward.
 */
using System;
using System.Data;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Reflection;
using Excel = Microsoft.Office.Interop.Excel;
using System.Web;
using System.IO;
using System.Collections;
using System.Text;
using Microsoft.Office.Core;



namespace CoreClassLibrary
{
    /// <summary>
    /// Each instance owns one Excel process and one workbook. After OutputExcelFile,
    /// SaveputExcelFile or OutputCSVFile the COM fields are null, so another export needs a new
    /// instance.
    /// </summary>
    public class ExcelToExport : OpeareExcel
    {

        /// <summary>
       /// 导出的excel名称
       /// </summary>
        private string outputFile = System.IO.Path.GetTempPath() + DateTime.Now.ToString("yyyyMMddHHmmss") + "_" + Guid.NewGuid().ToString("N") + @".xls";
        /// <summary>
        /// Passed for optional COM arguments so they keep Excel's defaults.
        /// </summary>
        private object missing = Missing.Value;
        /// <summary>
        /// Taken just before Excel starts in the constructor. Together with afterTime it bounds the
        /// process start time that KillExcelProcess matches.
        /// </summary>
        private DateTime beforeTime;
        private DateTime afterTime;
        private Excel.Application app;
        private Excel.Workbook workBook;
        private Excel.Worksheet workSheet;
        /// <summary>
        /// range, range1 and range2 hold the ranges most recently used by the methods so that
        /// Dispose can release them. Each call overwrites them, so they only refer to the last
        /// range touched.
        /// </summary>
        private Excel.Range range;
        private Excel.Range range1;
        private Excel.Range range2;
        private Excel.TextBox textBox;
        /// <summary>
        /// Page or table count from the last paging or DataSet call. It starts at 1 and is also
        /// read by RangeCopy(string, ...).
        /// </summary>
        private int sheetCount = 1;
        /// <summary>
        /// Prefix for sheets renamed by the paging and DataSet methods, which produce names of the
        /// form prefix-position, e.g. prefix-3 for the third sheet.
        /// </summary>
        private string sheetPrefixName = "页";
        
        public string SheetPrefixName
        {
            // Write-only. Set it before a paging or DataSet call to change the generated sheet
            // names.
            set { sheetPrefixName = value; }
        }
       /// <summary>
       /// Base of the download name. DownLoadFileToExcel passes it through UploadFile.strFileName
       /// and then appends the extension.
       /// </summary>
       private string strFileName = DateTime.Now.ToString("yyyyMMddHHmmss")+".xls";
        /// <summary>
       /// 当前工作表名称
       /// </summary>
        public string CurrentWorkSheetName
        {
            get
            {
                // Reads the sheet held in workSheet, which is the one the last sheet-selecting
                // call left there.
                return workSheet.Name;
            }
            set
            {
                // Renames the sheet held in workSheet. Excel rejects a name already used by
                // another sheet in the workbook.
                workSheet.Name = value;
            }
        }
        /// <summary>
       /// 当前工作表索引
       /// </summary>
        public int CurrentWorkSheetIndex
        {
            get
            {
                // Excel sheet indexes are 1-based positions in tab order.
                return workSheet.Index;
            }
            
        }
        /// <summary>
       /// 当前工作簿的工作表数量
       /// </summary>
        public int WorkSheetCount
        {
            get
            {
                // Counts workBook.Sheets. This is the upper bound that the index checks in this
                // class compare against.
                return workBook.Sheets.Count;
            }

        }

        /// <summary>
       /// 设置导出的excel文件路径，必须指定!
       /// </summary>
        public string OutputFilePath
        {
            // Save target for the output methods. Setting it to null makes them throw before
            // saving.
            set { outputFile = value; }
        }
        /// <summary>
       /// 设置下载的excel文件名称
       /// </summary>
        public string FileName
        {
            // Write-only. Only the download name uses it; the saved file's path comes from
            // OutputFilePath.
            set { strFileName = value; }
        }
        /// <summary>
       /// 添加图片
       /// </summary>
       /// <param name="SheetIndex"></param>
       /// <param name="StartCell"></param>
       /// <param name="EndCell"></param>
       /// <param name="ImgSrc"></param>
        public void AddPicture(int SheetIndex, string StartCell, string EndCell, string ImgSrc)
        {

            // SheetIndex is 1-based, and the lookup leaves the current workSheet field unchanged.
            Excel.Worksheet sheet = (Excel.Worksheet)workBook.Worksheets.get_Item(SheetIndex);
            // The picture is sized to this range's bounding box. Left, Top, Width and Height are
            // in points and are converted to float for AddPicture.
            Excel.Range range = sheet.get_Range(StartCell, EndCell);
            // linkToFile false with saveWithDocument true embeds the image in the workbook, so the
            // saved file does not depend on ImgSrc remaining on disk.
            Microsoft.Office.Core.MsoTriState linkToFile = MsoTriState.msoFalse;
            Microsoft.Office.Core.MsoTriState saveWithDocument = MsoTriState.msoTrue;
            sheet.Shapes.AddPicture(ImgSrc,
                                    linkToFile, saveWithDocument,
                                    Convert.ToSingle(range.Left), Convert.ToSingle(range.Top),
                                    Convert.ToSingle(range.Width), Convert.ToSingle(range.Height));
        }

        public ExcelToExport()
        {
            
            // beforeTime and afterTime bracket the creation of Excel so KillExcelProcess can pick
            // this instance's process by start time. Any Excel process started inside that window
            // is matched.
            beforeTime = DateTime.Now;
            this.app = new Excel.ApplicationClass();
            // Excel stays hidden; nothing in this class makes it visible.
            app.Visible = false;
            afterTime = DateTime.Now;
            // Adds a workbook with Excel's default sheets. The first sheet becomes the current
            // sheet that the unindexed write methods target.
            workBook = app.Workbooks.Add(Type.Missing);
            workSheet = (Excel.Worksheet)workBook.Sheets.get_Item(1);
        }

        /// <summary>
        /// 新建workSheet
        /// </summary>
        public void NewExcelToworkSheet()
        {
            // Appends a sheet by copying the last sheet to a position after itself; the copy then
            // becomes the last sheet.
            workSheet = (Excel.Worksheet)workBook.Worksheets.get_Item(WorkSheetCount);
            workSheet.Copy(missing, workBook.Worksheets[WorkSheetCount]);
            workSheet = (Excel.Worksheet)workBook.Worksheets.get_Item(WorkSheetCount);
            // WorkSheetCount has already grown by one. With 3 sheets beforehand, the new sheet is
            // named Sheet4.
            workSheet.Name = "Sheet" + WorkSheetCount;
            // Cells.Clear drops the contents and formatting inherited from the copy, leaving an
            // empty sheet that stays current.
            workSheet.Cells.Clear();
        }


        /// <summary>
        /// Splits dt across consecutive sheets, with no header row, holding rows data rows per
        /// sheet and starting at the current sheet. Each page is written at cell (top, left) of its
        /// own sheet.
        /// </summary>
        public void DataTableToExcel(DataTable dt, int rows, int top, int left)
        {
            int rowCount = dt.Rows.Count;
            int columns = dt.Columns.Count;
            // With no data rows sheetCount is 0 and neither loop runs. A rows value of 0 makes
            // GetSheetCount throw DivideByZeroException.
            sheetCount = GetSheetCount(rowCount, rows);
            int beginPageIndex = 1;
            // Index is 1-based, so paging begins at the current sheet's position.
            if (workSheet.Index != 0) beginPageIndex = workSheet.Index;
            // Copies sheetCount - 1 times, each copy placed right after the sheet at index; the
            // next pass copies that new sheet. The result is sheetCount consecutive sheets from
            // beginPageIndex, each repeating whatever the starting sheet already held.
            for (int index = beginPageIndex; index < sheetCount + beginPageIndex - 1; index++)
            {
                workSheet = (Excel.Worksheet)workBook.Worksheets.get_Item(index);
                workSheet.Copy(missing, workBook.Worksheets[index]);
            }

            int currentPage = 1;
            for (int index = beginPageIndex; index <= sheetCount + beginPageIndex - 1; index++)
            {
                // Example with 25 rows, rows = 10 and sheet 1 current: three sheets are used, page
                // 1 takes rows 0-9 and page 2 takes rows 10-19.
                int beginIndex = (currentPage - 1) * rows;
                int endIndex = currentPage * rows;
                currentPage++;
                // The last page ends at rowCount, so in that example page 3 takes only rows 20-24.
                if (index == sheetCount + beginPageIndex - 1) endIndex = rowCount;
                workSheet = (Excel.Worksheet)workBook.Worksheets.get_Item(index);
                workSheet.Name = sheetPrefixName + "-" + index;
                int rows2 = endIndex - beginIndex;//循环当前页使用
                string[,] arr = new string[rows2, columns];
                for (int i = 0; i < rows2; i++)
                {
                    for (int j = 0; j < columns; j++)
                    {
                        arr[i, j] = dt.Rows[beginIndex + i][j].ToString();
                    }
                }
                range = (Excel.Range)workSheet.Cells[top, left];
                range = range.get_Resize(rows2, columns);
                // The text format is set before Value2 so that Excel keeps each string as given
                // and does not convert digits or dates.
                range.NumberFormat = @"@";
                // Assigning the whole 2D array through Value2 writes a page in one COM call rather
                // than one call per cell.
                range.Value2 = arr;
            }
        }

       
        
        /// <summary>
        /// 带标题将DataTable中的数据导入到Excel中
        /// </summary>
        /// <param name="dt"></param>
        public void DataTableToExcel(DataTable dt)
        {
            // Includes the header row and writes from A1 of the current sheet.
            DataTableToExcel(dt, 1, 1, true);

        }

        /// <summary>
       /// 将DataTable中的数据导入到Excel中
       /// </summary>
       /// <param name="dt"></param>
       /// <param name="title">是否显示标题</param>
        public void DataTableToExcel(DataTable dt, bool title)
        {
            // Writes at A1 of the current sheet, with or without the header row.
            DataTableToExcel(dt, 1, 1,title);

        }
        /// <summary>
       /// 带标题将DataTable中的数据导入到Excel中
       /// </summary>
       /// <param name="dt"></param>
       /// <param name="top"></param>
       /// <param name="left"></param>
        public void DataTableToExcel(DataTable dt, int top, int left)
        {
            // One extra row holds the column names, so a table with 4 rows produces a 5-row block.
            int rowCount = dt.Rows.Count + 1;
            int columns = dt.Columns.Count;
            string[,] arr = new string[rowCount, columns];

            for (int i = 0; i < columns; i++)
            {
                arr[0, i] = dt.Columns[i].ColumnName;
            }
            for (int i = 0; i < rowCount - 1; i++)
            {
                for (int j = 0; j < columns; j++)
                {
                    arr[i + 1, j] = dt.Rows[i][j].ToString();
                }
            }
            // Everything lands on the current sheet in one block anchored at (top, left). An empty
            // table still writes the header row.
            range = (Excel.Range)workSheet.Cells[top, left];
            range = range.get_Resize(rowCount, columns);
            range.NumberFormat = @"@";
            range.Value2 = arr;
        }
        /// <summary>
       /// 将DataTable中的数据导入到Excel中
       /// </summary>
       /// <param name="dt"></param>
       /// <param name="top">开始行</param>
       /// <param name="left">开始列</param>
       /// <param name="title">是否显示标题</param>
        public void DataTableToExcel(DataTable dt, int top, int left, bool title)
        {
            if (title)
            {
                // With a header, the work goes to the three-argument overload.
                DataTableToExcel(dt, top, left);
            }
            else
            {
                // Without a header, the block has exactly as many rows as the table.
                int rowCount = dt.Rows.Count;
                int columns = dt.Columns.Count;
                string[,] arr = new string[rowCount, columns];  
                for (int i = 0; i < rowCount; i++)
                {
                    for (int j = 0; j < columns; j++)
                    {
                        arr[i, j] = dt.Rows[i][j].ToString();
                    }
                }
                range = (Excel.Range)workSheet.Cells[top, left];
                range = range.get_Resize(rowCount, columns);
                range.NumberFormat = @"@";
                range.Value2 = arr;
            }
        }
        /// <summary>
       /// 将DataTable中的数据分页导入到Excel中
       /// </summary>
       /// <param name="dt"></param>
       /// <param name="top"></param>
       /// <param name="left"></param>
       /// <param name="title"></param>
        public void DataTableToExcel(DataTable dt, int rows, int top, int left, bool title)
        {
            // Without a title this hands off to the headerless paging overload. With a title,
            // every page repeats the column names above its slice.
            if (!title)
            {
               
                DataTableToExcel(dt, rows, top, left);
            }
            else
            {
                int rowCount = dt.Rows.Count;
                int columns = dt.Columns.Count;
                sheetCount = GetSheetCount(rowCount, rows);
                int beginPageIndex = 1;
                if (workSheet.Index != 0) beginPageIndex = workSheet.Index;
                // Uses the same copy chain and page split as the headerless paging overload.
                for (int index = beginPageIndex; index < sheetCount + beginPageIndex - 1; index++)
                {
                    workSheet = (Excel.Worksheet)workBook.Worksheets.get_Item(index);
                    workSheet.Copy(missing, workBook.Worksheets[index]);
                }

                int currentPage = 1;
                for (int index = beginPageIndex; index <= sheetCount + beginPageIndex - 1; index++)
                {
                    int beginIndex = (currentPage - 1) * rows;
                    int endIndex = currentPage * rows;
                    currentPage++;
                    if (index == sheetCount + beginPageIndex - 1) endIndex = rowCount;
                    workSheet = (Excel.Worksheet)workBook.Worksheets.get_Item(index);
                    workSheet.Name = this.sheetPrefixName + "-" + index;
                    // The page holds one more row than its slice, for the header. In the 25-row,
                    // 10-per-page case the written blocks are 11, 11 and 6 rows tall.
                    int rows1 = endIndex - beginIndex + 1;//循环当前页使用
                    string[,] arr = new string[rows1, columns];
                    for (int i1 = 0; i1 < columns; i1++)
                    {
                        arr[0, i1] = dt.Columns[i1].ColumnName;
                    }
                    // rows1 - 1 data rows follow the header, read from dt starting at beginIndex.
                    for (int i = 0; i < rows1 - 1; i++)
                    {
                        for (int j = 0; j < columns; j++)
                        {
                            arr[i + 1, j] = dt.Rows[beginIndex + i][j].ToString();
                        }
                    }
                    range = (Excel.Range)workSheet.Cells[top, left];
                    range = range.get_Resize(rows1, columns);
                    range.NumberFormat = @"@";
                    range.Value2 = arr;
                }
            }
        }

        /// <summary>
       /// 将Dataset中的数据导入到Excel中
       /// </summary>
       /// <param name="ds"></param>
       /// <param name="top">开始行</param>
       /// <param name="left">开始列</param>
       /// <param name="title">是否显示标题</param>
        public void DataSetToExcel(DataSet ds, int top, int left, bool title)
        {
            // A null DataSet writes nothing. An empty one sets sheetCount to 0, so both loops are
            // skipped.
            if (ds == null) return;

            // Uses one sheet per table and reuses the paging methods' sheetCount field.
            sheetCount = ds.Tables.Count;
            int beginPageIndex = 1;
            if (workSheet.Index != 0) beginPageIndex = workSheet.Index;
            // The same copy chain as the paging methods ensures one sheet per table, starting at
            // the current sheet.
            for (int index = beginPageIndex; index < sheetCount + beginPageIndex - 1; index++)
            {
                workSheet = (Excel.Worksheet)workBook.Worksheets.get_Item(index);
                workSheet.Copy(missing, workBook.Worksheets[index]);
                
            }
            for (int i = 0; i < ds.Tables.Count; i++)
            {
                // Each table goes to the sheet at beginPageIndex, which is renamed
                // prefix-position, and is written through the four-argument overload at (top,
                // left).
                workSheet = (Excel.Worksheet)workBook.Worksheets.get_Item(beginPageIndex);
                workSheet.Name = this.sheetPrefixName + "-" + beginPageIndex;
                DataTableToExcel(ds.Tables[i], top, left, title);
                // Makes the next sheet current before the next pass. The copies already exist, so
                // this selects a sheet rather than appending one.
                if (i < ds.Tables.Count - 1) ChangeCurrentWorkSheet(beginPageIndex + 1);
                beginPageIndex++;
               
            }
        }
        /// <summary>
        /// 将Dataset中的数据导入到Excel中 ，每个表导入到一个sheet(不分页)
        /// </summary>
        /// <param name="ds"></param>
        /// <param name="title">是否显示标题</param>
        public void DataSetToExcel(DataSet ds, bool title)
        {
            // Each table starts at A1 of its sheet.
            int top = 1;
            int left = 1;
            DataSetToExcel(ds, top, left, title);

        }

        /// <summary>
       /// 将Dataset中的数据导入到Excel中 ，每个表导入到一个sheet(不分页)
       /// </summary>
       /// <param name="ds"></param>
        public void DataSetToExcel(DataSet ds)
        {
            int top = 1;
            int left = 1;
            // Header rows are included by default.
            bool title = true;
            DataSetToExcel(ds, top, left, title);

        }

        /// <summary>
        /// 不分页将二维数据导入到Excel中
        /// </summary>
        /// <param name="arr"></param>
        public void ArrayToExcel(string[,] arr)
        {
            // Always writes to A1 of the current sheet, sized to the array's bounds.
            int rows = arr.GetLength(0);
            int columns = arr.GetLength(1);
            range = (Excel.Range)workSheet.Cells[1, 1];
            range = range.get_Resize(rows, columns);
            range.NumberFormat = @"@";
            range.Value2 = arr;

        }

        /// <summary>
        /// 不分页将二维数据导入到Excel中
        /// </summary>
        /// <param name="arr"></param>
        /// <param name="top"></param>
        /// <param name="left"></param>
        public void ArrayToExcel(string[,] arr, int top, int left)
        {
            int rows = arr.GetLength(0);
            int columns = arr.GetLength(1);
            // Writes the array as one text-formatted block anchored at (top, left) on the current
            // sheet.
            range = (Excel.Range)workSheet.Cells[top, left];
            range = range.get_Resize(rows, columns);
            range.NumberFormat = @"@";
            range.Value2 = arr;
        }
        /// <summary>
       /// 不分页将二维数据导入到Excel中
       /// </summary>
       /// <param name="sheetIndex"></param>
       /// <param name="arr"></param>
       /// <param name="top"></param>
       /// <param name="left"></param>
        public void ArrayToExcel(int sheetIndex, string[,] arr, int top, int left)
        { 

            // Only indexes above WorkSheetCount are rejected here. On that path the Excel process
            // is killed before throwing, so the instance cannot be used afterward.
            if (sheetIndex > WorkSheetCount)
            {
               
                KillExcelProcess();
                throw new Exception("索引超出范围，WorkSheet索引不能大于WorkSheet数量！");
            }

            // The chosen sheet becomes current and stays current after the call.
            workSheet = (Excel.Worksheet)workBook.Sheets.get_Item(sheetIndex);
            int rows = arr.GetLength(0);
            int columns = arr.GetLength(1);
            range = (Excel.Range)workSheet.Cells[top, left];
            range = range.get_Resize(rows, columns);
            range.NumberFormat = @"@";
            range.Value2 = arr;
        }
        /// <summary>
        /// 将二维数据导入到Excel中
        /// </summary>
        /// <param name="arr"></param>
        /// <param name="rows">每一页的行数</param>
        public void ArrayToExcel(string[,] arr, int rows, int top, int left)
        {
            // Unlike the DataTable paging overload, this one always starts at sheet 1, whichever
            // sheet is current.
            int rowCount = arr.GetLength(0);
            int columns = arr.GetLength(1);
            sheetCount = GetSheetCount(rowCount, rows);
            // Builds sheetCount sheets from sheet 1 using the same copy-after-itself chain.
            for (int index = 1; index < sheetCount; index++)
            {
                workSheet = (Excel.Worksheet)workBook.Worksheets.get_Item(index);
                workSheet.Copy(missing, workBook.Worksheets[index]);
                
               
            }
            // Pages are filled from last to first, and page n always goes to sheet n. With 25 rows
            // and 10 per page, sheet 3 gets rows 20-24 first, then sheet 2 rows 10-19, then sheet
            // 1 rows 0-9, which leaves sheet 1 current.
            for (int index = sheetCount; index >= 1; index--)
            {
                int beginIndex = (index - 1) * rows;
                int endIndex = index * rows;
                if (index == sheetCount) endIndex = rowCount;
                workSheet = (Excel.Worksheet)workBook.Worksheets.get_Item(index);
                workSheet.Name = sheetPrefixName + "-" + index;
                int rows2 = endIndex - beginIndex;
                string[,] arr2 = new string[rows2, columns];

                for (int i = 0; i < rows2; i++)
                {
                    for (int j = 0; j < columns; j++)
                    {
                        arr2[i, j] = arr[beginIndex + i, j];
                    }
                }
                range = (Excel.Range)workSheet.Cells[top, left];
                range = range.get_Resize(rows2, columns);
                range.NumberFormat = @"@";
                range.Value2 = arr2;

            }

        }
        /// <summary>
        /// 改变当前工作簿中的工作表
        /// </summary>
        /// <param name="sheetIndex">工作表索引</param>
        public void ChangeCurrentWorkSheet(int sheetIndex)
        {
            // Any index below 1 appends a fresh empty sheet and makes it current instead of
            // failing.
            if(sheetIndex <1)
            {
                NewExcelToworkSheet();
                return;
            }
            // An index past the end also appends exactly one sheet at the end, whatever number was
            // asked for. With 3 sheets, asking for 7 yields a new sheet 4 named Sheet4.
            if (sheetIndex > WorkSheetCount)
            {
                NewExcelToworkSheet();
            }
                else workSheet = (Excel.Worksheet)workBook.Sheets.get_Item(sheetIndex);
        }

        /// <summary>
        /// 隐藏工作表
        /// </summary>
        /// <param name="sheetName">工作表名字</param>
        public void HiddenWorkSheet(string sheetName)
        {
            try
            {
                Excel.Worksheet sheet = null;
                // Scans every sheet and keeps the match in sheet. The loop leaves workSheet on the
                // last sheet.
                for (int index = 1; index <= WorkSheetCount; index++)
                {
                    workSheet = (Excel.Worksheet)workBook.Sheets.get_Item(index);
                    if (workSheet.Name == sheetName) sheet = workSheet;
                }

                // xlSheetHidden hides the tab but still lets a user unhide the sheet from within
                // Excel.
                if (sheet != null) sheet.Visible = Excel.XlSheetVisibility.xlSheetHidden;
                else
                {
                    // The throw below is caught by the catch block, which kills the process again
                    // and rethrows, so the caller still sees the not-found message.
                    KillExcelProcess();
                    throw new Exception("名称为\"" + sheetName + "\"的工作表不存在");
                }
            }
            catch (Exception e)
            {

                KillExcelProcess();
                throw e;
            }
        }

        /// <summary>
       /// 隐藏工作表
       /// </summary>
       /// <param name="sheetIndex">工作表索引</param>
        public void HiddenWorkSheet(int sheetIndex)
        { 

            // Only the upper bound is checked before Excel is asked for the sheet. Other failures
            // land in the catch, which kills Excel and rethrows.
            if (sheetIndex > WorkSheetCount)
            {
               
                KillExcelProcess();
                throw new Exception("索引超出范围，WorkSheet索引不能大于WorkSheet数量！");
            }
            try
            {
                Excel.Worksheet sheet = (Excel.Worksheet)workBook.Sheets.get_Item(sheetIndex);
                // The current workSheet field is not changed.
                sheet.Visible = Excel.XlSheetVisibility.xlSheetHidden;

            }
            catch (Exception ex)
            {
                KillExcelProcess();
                throw ex;
            }
        }

        /// <summary>
       /// 复制工作簿中的WorkSheet
       /// </summary>
       /// <param name="sheetName">被复制的sheet的名称</param>
       /// <param name="sheetCount">复制的数量</param>
        public void CopyWorkSheets(string sheetName, int sheetCount)
        {
            
            try
            {
                Excel.Worksheet sheet = null;
                int index1 = 0;
                // Finds the source sheet by name and records its position. The loop leaves
                // workSheet on the last sheet.
                for (int index = 1; index <= WorkSheetCount; index++)
                {
                    workSheet = (Excel.Worksheet)workBook.Sheets.get_Item(index);
                    if (workSheet.Name == sheetName)
                    {
                        sheet = workSheet;
                        index1 = workSheet.Index;
                    }
                }

                if (sheet != null)
                {
                    // Every copy is inserted right after the source, so the copies end up at
                    // positions index1 + 1 through index1 + sheetCount. Here sheetCount is the
                    // parameter, which hides the field of the same name.
                    for (int index = sheetCount; index >= 1; index--)
                    {
                        sheet.Copy(missing, sheet);
                    }
                    // Renames the source and its copies in order. A sheet named Data at position
                    // 2, copied twice, becomes Data-1, Data-2 and Data-3 at positions 2 to 4.
                    for (int index = index1; index <= index1 + sheetCount; index++)
                    {
                        workSheet = (Excel.Worksheet)workBook.Sheets.get_Item(index);
                        workSheet.Name = sheetName + "-" + Convert.ToString(index - index1 + 1);
                    }
                }
                else
                {
                    
                    KillExcelProcess();
                    throw new Exception("名称为\"" + sheetName + "\"的工作表不存在");
                }
            }
            catch (Exception e)
            {
               
                KillExcelProcess();
                throw e;
            }
        }

        /// <summary>
       /// 复制一个工作表
       /// </summary>
       /// <param name="srcSheetIndex">源工作表索引</param>
       /// <param name="aimSheetIndex">目标索引</param>
       /// <param name="newSheetName">新工作表名称</param>
        public void CopyWorkSheet(int srcSheetIndex, int aimSheetIndex, string newSheetName)
        {
            // Both indexes are checked only against the upper bound.
            if (srcSheetIndex > WorkSheetCount || aimSheetIndex > WorkSheetCount)
            {
                KillExcelProcess();
                throw new Exception("索引超出范围，WorkSheet索引不能大于WorkSheet数量！");
            }
            try
            {
                Excel.Worksheet srcSheet = (Excel.Worksheet)workBook.Sheets.get_Item(srcSheetIndex);
                Excel.Worksheet aimSheet = (Excel.Worksheet)workBook.Sheets.get_Item(aimSheetIndex);
                // The copy lands right after the target sheet, so aimSheet.Next is the new sheet.
                // It becomes current and is renamed.
                srcSheet.Copy(missing, aimSheet);
                workSheet = (Excel.Worksheet)aimSheet.Next;
                workSheet.Name = newSheetName;
            }
            catch (Exception e)
            {
                KillExcelProcess();
                throw e;
            }
        }

        /// <summary>
       /// 设置单元格的值
       /// </summary>
       /// <param name="rowIndex">行索引</param>
       /// <param name="columnIndex">列索引</param>
       /// <param name="text">要设置的值</param>
        public void SetCells(int rowIndex, int columnIndex, string text)
        {
            try
            {
                // Writes to whichever sheet is current. Any failure kills Excel and is replaced by
                // an error naming the cell.
                workSheet.Cells[rowIndex, columnIndex] = text;
            }
            catch
            {
              
                KillExcelProcess();
                throw new Exception("向单元格[" + rowIndex + "," + columnIndex + "]写数据出错！");
            }
        }
        /// <summary>
       /// 设置单元格的值
       /// </summary>
        public void SetCells(int sheetIndex, int rowIndex, int columnIndex, string text)
        {
            try
            {
                // Goes through ChangeCurrentWorkSheet, so an index below 1 or above the count
                // appends a new sheet and writes there instead of failing. The chosen sheet stays
                // current.
                ChangeCurrentWorkSheet(sheetIndex);
                workSheet.Cells[rowIndex, columnIndex] = text;
            }
            catch
            {
                KillExcelProcess();
                throw new Exception("向单元格[" + rowIndex + "," + columnIndex + "]写数据出错！");
            }
        }
        /// <summary>
       /// 设置单元格的值
       /// </summary>
       /// <param name="ht">存放单元格索引的HashTable,键格式:行索引,列索引,值:要设置的值</param>
        public void SetCells(Hashtable ht)
        {
            // An empty table returns before any sheet is touched.
            if (ht.Count == 0) return;
            int rowIndex, columnIndex;
            string key;
            // Writes every entry to the same cell on every sheet. The last sheet is current
            // afterwards.
            for (int index = 1; index <= WorkSheetCount; index++)
            {
                workSheet = (Excel.Worksheet)workBook.Worksheets.get_Item(index);
                foreach (DictionaryEntry entry in ht)
                {
                    try
                    {
                        key = entry.Key.ToString();
                        // Keys use the form row,column with 1-based numbers, so the key 3,2 writes
                        // row 3, column 2. A key without a comma, or with non-numeric parts, fails
                        // here and kills Excel. Keys such as 3,2 and 03,2 hit the same cell, and
                        // which value remains depends on the Hashtable's enumeration order.
                        rowIndex = Convert.ToInt32(key.Split(',')[0]);
                        columnIndex = Convert.ToInt32(key.Split(',')[1]);
                        workSheet.Cells[rowIndex, columnIndex] = entry.Value;
                    }
                    catch
                    {
                        KillExcelProcess();
                        throw new Exception("向单元格[" + entry.Key + "]写数据出错！");
                    }
                }
            }
        }

        /// <summary>
       /// 设置单元格的值
       /// </summary>
       /// <param name="sheetIndex">工作表索引</param>
       /// <param name="ht">存放单元格索引的HashTable,键格式:行索引,列索引,值:要设置的值</param>
        public void SetCells(int sheetIndex, Hashtable ht)
        {
            // The index check runs before the empty-table return, so a bad index still kills Excel
            // even when there is nothing to write.
            if (sheetIndex > WorkSheetCount)
            {
                KillExcelProcess();
                throw new Exception("索引超出范围，WorkSheet索引不能大于WorkSheet数量！");
            }
            if (ht.Count == 0) return;
            // This sheet becomes current and stays current.
            workSheet = (Excel.Worksheet)workBook.Worksheets.get_Item(sheetIndex);
            int rowIndex, columnIndex;
            string key;
            foreach (DictionaryEntry entry in ht)
            {
                try
                {
                    key = entry.Key.ToString();
                    rowIndex = Convert.ToInt32(key.Split(',')[0]);
                    columnIndex = Convert.ToInt32(key.Split(',')[1]);
                    workSheet.Cells[rowIndex, columnIndex] = entry.Value;
                }
                catch
                {
                    KillExcelProcess();
                    throw new Exception("向单元格[" + entry.Key + "]写数据出错！");
                }
            }
        }

       /// <summary>
       /// 数据格式
       /// </summary>
        public enum ExcelFormat
        {
            DateTime = 1,
            String = 2,
            Int32 = 3,
            Decimal = 4
        }

        /// <summary>
        /// Maps ExcelFormat to Excel number-format codes. Any value outside the four members, such
        /// as a cast integer, falls back to text.
        /// </summary>
        private string strGetExcelFormat(ExcelFormat excf)
        {
            string strRet = "";
            switch (excf)
            {
                case ExcelFormat.DateTime:
                    // This is an Excel format code, not a .NET one. Excel reads m here as the
                    // month because it does not follow an hour code.
                    strRet = "yyyy-m-d";
                    break;
                case ExcelFormat.Int32:
                    // Integer with no decimals. The underscore reserves space the width of the
                    // character after it, here a space, at the right edge.
                    strRet = "0_ "; 
                    break;
                case ExcelFormat.String:
                    strRet = "@";
                    break;
                case ExcelFormat.Decimal:
                    // Two sections separated by a semicolon. The first formats positive numbers
                    // and zero, the second formats negatives; both use the ￥ sign, thousands
                    // separators and two decimals.
                    strRet = "￥#,##0.00;￥-#,##0.00";
                    break;
                default:
                    strRet = "@";
                    break;
            }
            return strRet;
        }
        /// <summary>
       /// 设置某列的数据格式
       /// </summary>
       /// <param name="sheetIndex">工作表索引,从1开始</param>
       /// <param name="columnIndex">列号</param>
       /// <param name="excf">数据格式</param>
        public void SetCellsFormulaR1C1(int sheetIndex, int columnIndex, ExcelFormat excf)
        {
            // Sets only the NumberFormat of the whole column columnIndex on the given sheet; no
            // formula is written. Only the upper bound of sheetIndex is checked.
            if (sheetIndex > WorkSheetCount)
            {
                KillExcelProcess();
                throw new Exception("索引超出范围，WorkSheet索引不能大于WorkSheet数量！");
            }
            try
            {
                // The sheet becomes current.
                workSheet = (Excel.Worksheet)workBook.Worksheets[sheetIndex];
                // Columns[columnIndex] is the entire column, so the format also applies to cells
                // filled later.
                range = (Excel.Range)workSheet.Columns[columnIndex, missing];
                range.NumberFormat = strGetExcelFormat(excf);
            }
            catch (Exception e)
            {
                KillExcelProcess();
                throw e;
            }

           
        }
        /// <summary>
       /// 设置单元格的值
       /// </summary>
       /// <param name="sheetName">工作表名称</param>
       /// <param name="ht">存放单元格索引的HashTable,键格式:行索引,列索引,值:要设置的值</param>
        public void SetCells(string sheetName, Hashtable ht)
        {
            // An empty table returns before the name lookup, so a missing sheet is not reported in
            // that case.
            if (ht.Count == 0) return;
             int rowIndex, columnIndex, index;
        
            string key;
            Excel.Worksheet sheet = null;
            try
            {
                // The lookup leaves workSheet on the last sheet. Writes go to the matched sheet
                // through the local variable.
                for (index = 1; index <= WorkSheetCount; index++)
                {
                    workSheet = (Excel.Worksheet)workBook.Sheets.get_Item(index);
                    if (workSheet.Name == sheetName)
                    {
                        sheet = workSheet;
                    }
                }

                if (sheet != null)
                {
                    foreach (DictionaryEntry entry in ht)
                    {
                        try
                        {
                            key = entry.Key.ToString();
                            rowIndex = Convert.ToInt32(key.Split(',')[0]);
                            columnIndex = Convert.ToInt32(key.Split(',')[1]);
                            sheet.Cells[rowIndex, columnIndex] = entry.Value;
                        }
                        catch
                        {
                            // The inner throw also passes through the outer catch, so Excel is
                            // killed twice before the exception reaches the caller.
                            KillExcelProcess();
                            throw new Exception("向单元格[" + entry.Key + "]写数据出错！");
                        }
                    }

                }
                else
                {
                    KillExcelProcess();
                    throw new Exception("名称为\"" + sheetName + "\"的工作表不存在");
                }
            }
            catch (Exception e)
            {
                KillExcelProcess();
                throw e;
            }

        }

        /// <summary>
       /// 合并单元格
       /// </summary>
       /// <param name="beginRowIndex">被合并区域的起始行索引</param>
       /// <param name="beginColumnIndex">被合并区域的起始列索引</param>
       /// <param name="endRowIndex">被合并区域的终止行索引</param>
       /// <param name="endColumnIndex">被合并区域的终止行索引</param>
       /// <param name="text">合并之后显示的值</param>

        public void MergeCells(int beginRowIndex, int beginColumnIndex, int endRowIndex, int endColumnIndex, string text)
        {
            // Applies the same merge and text to every sheet. The last sheet is current
            // afterwards.
            for (int index = 1; index <= WorkSheetCount; index++)
            {
                workSheet = (Excel.Worksheet)workBook.Worksheets.get_Item(index);
                range = workSheet.get_Range(workSheet.Cells[beginRowIndex, beginColumnIndex], workSheet.Cells[endRowIndex, endColumnIndex]);
                // Contents are cleared first so the merge has no values outside the top-left cell
                // to discard. The text is then written once into the merged area and centered both
                // ways.
                range.ClearContents();
                range.MergeCells = true;
                range.Value2 = text;
                range.HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter;
                range.VerticalAlignment = Excel.XlVAlign.xlVAlignCenter; 
            }
        }

        /// <summary>
       /// 合并单元格
       /// </summary>
       /// <param name="sheetIndex">WorkSheet索引</param>
       /// <param name="beginRowIndex">被合并区域的起始行索引</param>
       /// <param name="beginColumnIndex">被合并区域的起始列索引</param>
       /// <param name="endRowIndex">被合并区域的终止行索引</param>
       /// <param name="endColumnIndex">被合并区域的终止行索引</param>
       /// <param name="text">合并之后显示的值</param>
        public void MergeCells(int sheetIndex, int beginRowIndex, int beginColumnIndex, int endRowIndex, int endColumnIndex, string text)
        {
            if (sheetIndex > WorkSheetCount)
            {
                
                KillExcelProcess();
                throw new Exception("索引超出范围，WorkSheet索引不能大于WorkSheet数量！");
            }
            // Only this sheet is merged, and it becomes current.
            workSheet = (Excel.Worksheet)workBook.Worksheets.get_Item(sheetIndex);
            range = workSheet.get_Range(workSheet.Cells[beginRowIndex, beginColumnIndex], workSheet.Cells[endRowIndex, endColumnIndex]);
            range.ClearContents();
            range.MergeCells = true;
            range.Value2 = text;
            range.HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter;
            range.VerticalAlignment = Excel.XlVAlign.xlVAlignCenter; 
        }

        /// <summary>
        /// 从指定行开始，插入数行
        /// </summary>
        /// <param name="rowIndex">插入行的索引</param>
        /// <param name="count">插入的行数</param>
        public void InsertRows(int rowIndex, int count)
        {
            try
            {
                // Runs on every sheet. The count passes leave rows rowIndex through rowIndex +
                // count - 1 empty and push the old content down by count rows. A count of 0 or
                // less inserts nothing.
                for (int index = 1; index <= WorkSheetCount; index++)
                {
                    workSheet = (Excel.Worksheet)workBook.Worksheets[index];
                    range = (Excel.Range)workSheet.Rows[rowIndex, missing];
                    for (int i = 0; i < count; i++)
                    {
                        range.Insert(Excel.XlDirection.xlDown, null); 
                    }
                }
            }
            catch (Exception ex)
            {
                KillExcelProcess();
                throw ex;
            }
        }

        /// <summary>
        /// 从指定行开始，插入数行
        /// </summary>
        /// <param name="sheetIndex">WorkSheet索引</param>
        /// <param name="rowIndex">插入行的索引</param>
        /// <param name="count">插入的行数</param>
        public void InsertRows(int sheetIndex, int rowIndex, int count)
        {
            if (sheetIndex > WorkSheetCount)
            {
                
                KillExcelProcess();
                throw new Exception("索引超出范围，WorkSheet索引不能大于WorkSheet数量！");
            }
            try
            {
                // Same as the all-sheets overload, but on one sheet, which becomes current.
                workSheet = (Excel.Worksheet)workBook.Worksheets[sheetIndex];
                range = (Excel.Range)workSheet.Rows[rowIndex, missing];
                for (int i = 0; i < count; i++)
                {
                    range.Insert(Excel.XlDirection.xlDown, null);
                }
            }
            catch (Exception ex)
            {
                KillExcelProcess();
                throw ex;
            }
        }

        /// <summary>
        /// 删除指定行
        /// </summary>
        /// <param name="rowIndex">被删除的行索引</param>
        public void DeleteRows(int rowIndex)
        {
            try
            {
                // Deletes the whole row on every sheet; the rows below move up by one.
                for (int index = 1; index <= WorkSheetCount; index++)
                {
                    workSheet = (Excel.Worksheet)workBook.Worksheets[index];
                    range = (Excel.Range)workSheet.Rows[rowIndex, missing];
                    range.Delete(Excel.XlDirection.xlDown);
                }
            }
            catch (Exception ex)
            {
                KillExcelProcess();
                throw ex;
            }
        }

        /// <summary>
        /// 删除指定行
        /// </summary>
        /// <param name="sheetIndex">WorkSheet索引</param>
        /// <param name="rowIndex">被删除的行索引</param>
        public void DeleteRows(int sheetIndex, int rowIndex)
        {
            if (sheetIndex > WorkSheetCount)
            {
                
                KillExcelProcess();
                throw new Exception("索引超出范围，WorkSheet索引不能大于WorkSheet数量！");
            }
            try
            {
                workSheet = (Excel.Worksheet)workBook.Worksheets[sheetIndex];
                range = (Excel.Range)workSheet.Rows[rowIndex, missing];
                range.Delete(Excel.XlDirection.xlDown);
            }
            catch (Exception e)
            {
                KillExcelProcess();
                throw e;
            }
        }

        /// <summary>
        /// 从指定列开始，插入数列
        /// </summary>
        /// <param name="columnIndex">插入列的位置</param>
        /// <param name="count">插入数列的数量</param>
        public void InsertColumns(int columnIndex, int count)
        {
            try
            {
                // Whole columns are inserted on every sheet, so existing columns from columnIndex
                // onward move right by count.
                for (int index = 1; index <= WorkSheetCount; index++)
                {
                    workSheet = (Excel.Worksheet)workBook.Worksheets[index];
                    range = (Excel.Range)workSheet.Columns[columnIndex, missing];
                    for (int i = 0; i < count; i++)
                    {
                        range.Insert(Excel.XlDirection.xlDown, null);
                    }
                }
            }
            catch (Exception ex)
            {
                KillExcelProcess();
                throw ex;
            }
        }

        /// <summary>
        /// 从指定列开始，插入数列
        /// </summary>
        /// <param name="sheetIndex">WorkSheet 的索引</param>
        /// <param name="columnIndex">插入列的位置</param>
        /// <param name="count">插入数列的数量</param>
        public void InsertColumns(int sheetIndex, int columnIndex, int count)
        {
            if (sheetIndex > WorkSheetCount)
            {

                KillExcelProcess();
                throw new Exception("索引超出范围，WorkSheet索引不能大于WorkSheet数量！");
            }
            try
            {
                workSheet = (Excel.Worksheet)workBook.Worksheets[sheetIndex];
                range = (Excel.Range)workSheet.Columns[columnIndex, missing];
                for (int i = 0; i < count; i++)
                {
                    range.Insert(Excel.XlDirection.xlDown, null);
                }
            }
            catch (Exception ex)
            {
                KillExcelProcess();
                throw ex;
            }
        }

        /// <summary>
        /// 删除指定列
        /// </summary>
        /// <param name="columnIndex">被删除的列的索引</param>
        public void DeleteColumns(int columnIndex)
        {
            try
            {
                // Removes the whole column on every sheet; the columns to its right move left by
                // one.
                for (int index = 1; index <= WorkSheetCount; index++)
                {
                    workSheet = (Excel.Worksheet)workBook.Worksheets[index];
                    range = (Excel.Range)workSheet.Columns[columnIndex, missing];
                    range.Delete(Excel.XlDirection.xlDown);
                }
            }
            catch (Exception ex)
            {
                KillExcelProcess();
                throw ex;
            }
        }

        /// <summary>
        /// 删除指定列
        /// </summary>
        /// <param name="sheetIndex">WorkSheet的索引</param>
        /// <param name="columnIndex">被删除的列的索引</param>
        public void DeleteColumns(int sheetIndex, int columnIndex)
        {
            if (sheetIndex > WorkSheetCount)
            {
              
                KillExcelProcess();
                throw new Exception("索引超出范围，WorkSheet索引不能大于WorkSheet数量！");
            }
            try
            {
                workSheet = (Excel.Worksheet)workBook.Worksheets[sheetIndex];
                range = (Excel.Range)workSheet.Columns[columnIndex, missing];
                range.Delete(Excel.XlDirection.xlDown);
            }
            catch (Exception e)
            {
                KillExcelProcess();
                throw e;
            }
        }

        /// <summary>
        /// 复制Range
        /// </summary>
        /// <param name="startCell">被复制区域开始行</param>
        /// <param name="endCell">被复制区域结束行</param>
        /// <param name="targetCell">目标区域开始行</param>
        public void RangeCopy(int sheetIndex, string startCell, string endCell, string targetCell)
        {
            if (sheetIndex > WorkSheetCount)
            {
               
                KillExcelProcess();
                throw new Exception("索引超出范围，WorkSheet索引不能大于WorkSheet数量！");
            }
            try
            {
                workSheet = (Excel.Worksheet)workBook.Worksheets.get_Item(sheetIndex);
                // startCell and endCell are A1-style addresses bounding the source, and targetCell
                // anchors the top-left of the destination.
                range1 = workSheet.get_Range(startCell, endCell);
                range2 = workSheet.get_Range(targetCell, missing);
                // Passing a destination to Copy copies values and formats straight there, without
                // the clipboard.
                range1.Copy(range2); 
            }
            catch (Exception ex)
            {
                KillExcelProcess();
                throw ex;
            }
        }

        /// <summary>
        /// 复制Range
        /// </summary>
        /// <param name="startCell">被复制区域开始行</param>
        /// <param name="endCell">被复制区域结束行</param>
        /// <param name="targetCell">目标区域开始行</param>
        public void RangeCopy(string sheetName, string startCell, string endCell, string targetCell)
        {
            try
            {
                Excel.Worksheet sheet = null;
                for (int index = 1; index <= WorkSheetCount; index++)
                {
                    workSheet = (Excel.Worksheet)workBook.Sheets.get_Item(index);
                    if (workSheet.Name == sheetName)
                    {
                        sheet = workSheet;
                        
                    }
                }

                if (sheet != null)
                {
                    // The copy runs once for each unit of the sheetCount field and always goes to
                    // the same target. sheetCount is 1 unless a paging or DataSet call changed it,
                    // and a value of 0 copies nothing.
                    for (int index = sheetCount; index >= 1; index--)
                    {
                        range1 = sheet.get_Range(startCell, endCell);
                        range2 = sheet.get_Range(targetCell, missing);
                        range1.Copy(range2);

                    }
                }
                else
                {
                    
                    KillExcelProcess();
                    throw new Exception("名称为\"" + sheetName + "\"的工作表不存在");
                }
            }
            catch (Exception e)
            {

                KillExcelProcess();
                throw e;
            }
        }

        /// <summary>
        /// 生成Excel文件，若之前有打开的文件，将替换此文件
        /// </summary>
        public void OutputExcelFile()
        {
            // Only a null path is rejected. The default path in the temp folder is used unless
            // OutputFilePath changed it.
            if (outputFile == null) throw new Exception("没有指定输出文件路径！");
            try
            {
                // FileFormat is left missing, so Excel chooses its default format.
                // xlLocalSessionChanges accepts this session's changes if a save conflict arises.
                workBook.SaveAs(outputFile,
                        missing, missing, missing, missing, missing,
                        Excel.XlSaveAsAccessMode.xlNoChange, Excel.XlSaveConflictResolution.xlLocalSessionChanges, missing, missing, missing, missing);

                   
            }
            catch (Exception e)
            {

                throw e;
            }
            finally
            {
                // Dispose runs whether or not the save succeeded, so Excel is closed and the COM
                // fields are null afterwards. A failed save then propagates, and no download
                // happens.
                Dispose();
                GC.Collect();
            }
            // Reached only after a successful save. It streams outputFile to the HTTP response and
            // ends the request.
            DownLoadFileToExcel("xls");
        }

        /// <summary>
        /// Same save and cleanup as OutputExcelFile, but without the download, so the file stays at
        /// outputFile.
        /// </summary>
        public void SaveputExcelFile()
        {
            if (outputFile == null) throw new Exception("没有指定输出文件路径！");
            try
            {
                workBook.SaveAs(outputFile,
                        missing, missing, missing, missing, missing,
                        Excel.XlSaveAsAccessMode.xlNoChange, Excel.XlSaveConflictResolution.xlLocalSessionChanges, missing, missing, missing, missing);


            }
            catch (Exception e)
            {

                throw e;
            }
            finally
            {
                Dispose();
                GC.Collect();

            }
        }

        /// <summary>
        /// 输出为Excel文件
        /// </summary>
        /// <param name="FileExtension"></param>
        private void DownLoadFileToExcel(string FileExtension)
        {
            // Needs an active ASP.NET request, because HttpContext.Current is null outside one.
            HttpContext.Current.Response.Charset = "UTF-8";
            HttpContext.Current.Response.ContentEncoding = Encoding.UTF8;
            HttpContext.Current.Response.HeaderEncoding = Encoding.UTF8;
            HttpContext.Current.Response.ContentType = "application/octet-stream";
            // The attachment name is UploadFile.strFileName(strFileName) plus the extension,
            // URL-encoded as UTF-8 so that non-ASCII names survive the header.
            HttpContext.Current.Response.AddHeader("Content-Disposition", "attachment;FileName=" + HttpUtility.UrlEncode(UploadFile.strFileName(strFileName) + "." + FileExtension, System.Text.Encoding.UTF8));
            HttpContext.Current.Response.WriteFile(outputFile);
            HttpContext.Current.Response.Flush();
            // The file is deleted only after Flush has sent the buffered output.
            System.IO.File.Delete(outputFile);
            // Response.End ends the request by throwing ThreadAbortException, so code after the
            // calling output method does not run.
            HttpContext.Current.Response.End();
        }

        /// <summary>
        /// 生成Excel文件，保存为csv文件，以免出现格式的兼容问题
        /// </summary>
        public void OutputCSVFile()
        {
            if (outputFile == null) throw new Exception("没有指定输出文件路径！");
            try
            {

                // xlCSV writes only the active sheet's values. The file on disk keeps whatever
                // extension outputFile has, while the download name ends in .csv.
                workBook.SaveAs(outputFile, Excel.XlFileFormat.xlCSV,
                        missing, missing, missing, missing,
                        Excel.XlSaveAsAccessMode.xlExclusive, missing, missing, missing, missing, missing);
            }
            catch (Exception e)
            {

                throw e;
            }
            finally
            {
                Dispose();
                GC.Collect();
            }

           
            DownLoadFileToExcel("csv");
        }

        /// <summary>
        /// 垂直合并
        /// </summary>
        /// <param name="sheet">WorkSheet</param>
        /// <param name="beginRowIndex">被合并区域的起始行索引</param>
        /// <param name="beginColumnIndex">被合并区域的起始列索引</param>
        /// <param name="endRowIndex">被合并区域的终止行索引</param>
        /// <param name="endColumnIndex">被合并区域的终止行索引</param>
        /// <param name="text">合并之后显示的值</param>
        private void MergeCells(Excel.Worksheet sheet, int beginRowIndex, int beginColumnIndex, int endRowIndex, int endColumnIndex, string text)
        {
            // Performs the same merge as the public overloads on a given sheet object. A null
            // sheet does nothing, and the current workSheet field is left unchanged.
            if (sheet == null) return;
            range = sheet.get_Range(sheet.Cells[beginRowIndex, beginColumnIndex], sheet.Cells[endRowIndex, endColumnIndex]);
            range.ClearContents();
            range.MergeCells = true;
            range.Value2 = text;
            range.HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter;
            range.VerticalAlignment = Excel.XlVAlign.xlVAlignCenter; 
        }

        /// <summary>
        /// 垂直合并相同的连续的单元格
        /// </summary>
        /// <param name="sheet">WorkSheet</param>
        /// <param name="columnIndex">被合并单元格的列索引</param>
        /// <param name="beginRowIndex">开始行</param>
        /// <param name="rows">处理行数</param>
        private void MergeRows(Excel.Worksheet sheet, int columnIndex, int beginRowIndex, int rows)
        {
            int beginRow = beginRowIndex;
            int count = 0;
            if (sheet == null) return;
            string text1, text2;
           
            // Compares each row in the range with the row below it, so the last comparison reads
            // row beginRowIndex + rows, one past the range.
            for (int index = beginRowIndex; index < beginRowIndex + rows; index++)
            {
                range1 = (Excel.Range)sheet.Cells[index, columnIndex];
                range2 = (Excel.Range)sheet.Cells[index + 1, columnIndex];
                // Compares the displayed Text, so equal values shown with different formats count
                // as different.
                text1 = range1.Text.ToString();
                text2 = range2.Text.ToString();
                if (text1 == text2)
                {
                    count++;
                }
                else
                {
                    // A run is merged only when it ends on a mismatch. With A, A, A, B in rows 2
                    // to 5 and rows = 3, rows 2 to 4 merge into one A cell and beginRow moves to
                    // 5. A run that still matches at the last comparison is left unmerged.
                    if (count >0)
                    {
                        MergeCells(sheet, beginRow, columnIndex, beginRow + count, columnIndex, text1);
                    }
                    beginRow = index + 1;
                    count = 0;
                }
            }
        }
        /// <summary>
        /// 获取sheet页数
        /// </summary>
        /// <param name="rowCount">数据行数</param>
        /// <param name="rows">每一页显式的行数</param>
        /// <returns></returns>
        private int GetSheetCount(int rowCount, int rows)
        {
            // Rounds up. 25 rows at 10 per page gives 2 + 1 = 3 sheets, 20 rows gives exactly 2,
            // and 0 rows gives 0.
            int excess = rowCount % rows;
            if (excess == 0) return rowCount / rows;
            else return rowCount / rows + 1;

        }
        /// <summary>
        /// 杀死Excel进程
        /// </summary>
        public void KillExcelProcess()
        {
            // GetProcessesByName matches the process name without its .exe extension.
            Process[] ps = Process.GetProcessesByName("Excel");
            DateTime startTime;
            foreach (Process p in ps)
            {
                startTime = p.StartTime;
                // Only processes started strictly between beforeTime and afterTime are killed,
                // which is the window around this instance's Excel start.
                if (startTime > beforeTime && startTime < afterTime)
                {
                    p.Kill();
                }
            }
            GC.Collect();
        }

       /// <summary>
       /// 释放资源,关闭Excel应用，关闭Excel进程
       /// </summary>
        private void Dispose()
        {
            
            // Closes without saving (SaveChanges is false), so it must only run after SaveAs. It
            // then closes any remaining workbooks and quits Excel.
            workBook.Close(false, outputFile, null);
            app.Workbooks.Close();
            app.Quit();
            // Each cached COM reference is released and set to null. After Dispose, any method
            // that touches workSheet, workBook or app fails.
            if (range != null)
            {
                Marshal.ReleaseComObject(range);
                range = null;
            }
            if (range1 != null)
            {
                Marshal.ReleaseComObject(range1);
                range1 = null;
            }
            if (range2 != null)
            {
                Marshal.ReleaseComObject(range2);
                range2 = null;
            }
            if (textBox != null)
            {
                Marshal.ReleaseComObject(textBox);
                textBox = null;
            }
            if (workSheet != null)
            {
                Marshal.ReleaseComObject(workSheet);
                workSheet = null;
            }
            if (workBook != null)
            {
                Marshal.ReleaseComObject(workBook);
                workBook = null;
            }
            if (app != null)
            {
                Marshal.ReleaseComObject(app);
                app = null;
            }
            // Collects the released runtime wrappers, then KillExcelProcess ends the process if
            // Excel has not already exited.
            GC.Collect();
            KillExcelProcess();
        }
    }
}
