// Stand-in for Microsoft Excel: the application, its workbooks and their sheets, kept in memory.
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    public class Application : ComObject
    {
        static Application() { Register(); }

        public Application()
        {
            Workbooks = new Workbooks();
        }

        public bool Visible { get; set; }

        public Workbooks Workbooks { get; }

        public void Quit()
        {
            Workbooks.Close();
        }
    }

    public class ApplicationClass : Application
    {
        static ApplicationClass() { Register(); }
    }

    public class Workbooks
    {
        private readonly List<Workbook> books = new List<Workbook>();

        /// <summary>
        /// A new workbook holds one empty sheet named Sheet1.
        /// </summary>
        public Workbook Add(object Template)
        {
            // Template is ignored here; Excel can build the new workbook from a template file or
            // sheet type.
            Workbook book = new Workbook(this);
            books.Add(book);
            return book;
        }

        public void Close()
        {
            books.Clear();
        }

        internal void Remove(int bookId)
        {
            books.RemoveAll(b => b.Id == bookId);
        }
    }

    public class Workbook : ComObject
    {
        static Workbook() { Register(); }

        private static int lastId;
        private readonly Workbooks owner;

        internal Workbook(Workbooks owner)
        {
            this.owner = owner;
            Id = ++lastId;
            Sheets = new Sheets();
            Worksheet first = new Worksheet(this, "Sheet1");
            Sheets.Insert(0, first);
            ActiveSheet = first;
        }

        internal int Id { get; }

        internal Worksheet ActiveSheet { get; set; }

        public Sheets Sheets { get; }

        public Sheets Worksheets
        {
            get { return Sheets; }
        }

        /// <summary>
        /// Writes the workbook as .xls, or with xlCSV the active sheet as CSV; an existing file is replaced.
        /// </summary>
        public void SaveAs(object Filename, object FileFormat, object Password, object WriteResPassword,
            object ReadOnlyRecommended, object CreateBackup, XlSaveAsAccessMode AccessMode, object ConflictResolution,
            object AddToMru, object TextCodepage, object TextVisualLayout, object Local)
        {
            // Any format but xlCSV is written as .xls here, and the password, access-mode and
            // conflict arguments are ignored, unlike Excel.
            if (FileFormat is XlFileFormat && (XlFileFormat)FileFormat == XlFileFormat.xlCSV)
                WorkbookWriter.SaveCsv(this, (string)Filename);
            else
                WorkbookWriter.SaveXls(this, (string)Filename);
        }

        public void Close(object SaveChanges, object Filename, object RouteWorkbook)
        {
            // The workbook is only dropped from the list, unsaved whatever SaveChanges says; Excel
            // saves it first when SaveChanges is true.
            owner.Remove(Id);
        }
    }

    public class Sheets
    {
        private readonly List<Worksheet> sheets = new List<Worksheet>();

        public int Count
        {
            get { return sheets.Count; }
        }

        /// <summary>
        /// Sheets are numbered from 1; another number fails as Excel's "Invalid index" does.
        /// </summary>
        public object get_Item(object Index)
        {
            int index = System.Convert.ToInt32(Index);
            if (index < 1 || index > sheets.Count)
                throw new COMException("Invalid index.", unchecked((int)0x8002000B));
            return sheets[index - 1];
        }

        [System.Runtime.CompilerServices.IndexerName("Element")]
        public object this[object Index]
        {
            get { return get_Item(Index); }
        }

        internal List<Worksheet> All
        {
            get { return sheets; }
        }

        internal int IndexOf(int sheetId)
        {
            return sheets.FindIndex(s => s.Id == sheetId) + 1;
        }

        internal void Insert(int position, Worksheet sheet)
        {
            sheets.Insert(position, sheet);
        }
    }
}
