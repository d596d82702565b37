// Stand-in for Microsoft Excel: a worksheet kept in memory (cells, number formats, alignment, merged areas,
// pictures and visibility), with the row and column shifts that Excel makes on insert and delete.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    public class Worksheet : ComObject
    {
        static Worksheet() { Register(); }

        internal const int MaxRows = 65536;
        internal const int MaxColumns = 256;
        internal const double ColumnWidth = 48;
        internal const double RowHeight = 15;

        private static int lastId;
        private readonly Workbook book;
        private Dictionary<(int Row, int Column), Cell> cells = new Dictionary<(int Row, int Column), Cell>();
        private Dictionary<int, string> columnFormats = new Dictionary<int, string>();
        private List<int[]> merges = new List<int[]>();
        private readonly List<Picture> pictures = new List<Picture>();

        internal Worksheet(Workbook book, string name)
        {
            this.book = book;
            Id = ++lastId;
            Name = name;
            Visible = XlSheetVisibility.xlSheetVisible;
            Shapes = new Shapes(this);
        }

        internal int Id { get; }

        public string Name { get; set; }

        public XlSheetVisibility Visible { get; set; }

        public int Index
        {
            get { return book.Sheets.IndexOf(Id); }
        }

        /// <summary>
        /// The sheet after this one, or null for the last.
        /// </summary>
        public object Next
        {
            get { return Index < book.Sheets.Count ? book.Sheets.get_Item(Index + 1) : null; }
        }

        public Range Cells
        {
            get { return new Range(this, 1, 1, MaxRows, MaxColumns, RangeKind.Cells); }
        }

        public Range Rows
        {
            get { return new Range(this, 1, 1, MaxRows, MaxColumns, RangeKind.Rows); }
        }

        public Range Columns
        {
            get { return new Range(this, 1, 1, MaxRows, MaxColumns, RangeKind.Columns); }
        }

        public Shapes Shapes { get; }

        /// <summary>
        /// A range from cell references ("A1", "B2:C3") or Range objects; a missing Cell2 gives Cell1 alone.
        /// </summary>
        public Range get_Range(object Cell1, object Cell2)
        {
            int[] a = Corners(Cell1);
            int[] b = Cell2 is string || Cell2 is Range ? Corners(Cell2) : a;
            return new Range(this, Math.Min(a[0], b[0]), Math.Min(a[1], b[1]), Math.Max(a[2], b[2]), Math.Max(a[3], b[3]), RangeKind.Cells);
        }

        /// <summary>
        /// Copies the sheet after After, with a new name as Excel gives it, and activates it.
        /// </summary>
        public void Copy(object Before, object After)
        {
            string name;
            int n = 2;
            do
            {
                name = Name + " (" + n++ + ")";
            } while (book.Sheets.All.Any(s => s.Name == name));
            Worksheet copy = new Worksheet(book, name);
            copy.Load(cells, columnFormats, merges, pictures);
            book.Sheets.Insert(((Worksheet)After).Index, copy);
            book.ActiveSheet = copy;
        }

        internal void Load(Dictionary<(int Row, int Column), Cell> cellsFrom, Dictionary<int, string> formatsFrom, List<int[]> mergesFrom, List<Picture> picturesFrom)
        {
            cells = cellsFrom.ToDictionary(p => p.Key, p => p.Value.Clone());
            columnFormats = new Dictionary<int, string>(formatsFrom);
            merges = mergesFrom.Select(m => (int[])m.Clone()).ToList();
            pictures.AddRange(picturesFrom);
        }

        internal IEnumerable<KeyValuePair<(int Row, int Column), Cell>> CellEntries
        {
            get { return cells; }
        }

        internal IEnumerable<KeyValuePair<int, string>> ColumnFormats
        {
            get { return columnFormats; }
        }

        internal IEnumerable<int[]> MergedAreas
        {
            get { return merges; }
        }

        internal IEnumerable<Picture> PictureList
        {
            get { return pictures; }
        }

        internal void AddPicture(Picture picture)
        {
            pictures.Add(picture);
        }

        internal Cell GetCell(int row, int column)
        {
            Cell cell;
            return cells.TryGetValue((row, column), out cell) ? cell : null;
        }

        internal Cell CellAt(int row, int column)
        {
            Cell cell = GetCell(row, column);
            if (cell == null)
            {
                string format;
                columnFormats.TryGetValue(column, out format);
                cell = new Cell { Format = format };
                cells[(row, column)] = cell;
            }
            return cell;
        }

        /// <summary>
        /// As Excel does, text that reads as a number is kept as a number, and text that starts with "=" as a
        /// formula, unless the cell is formatted as text (@). A date gives a General cell the short date format,
        /// with the time when it has one. A cell of a merged area other than its top left keeps no value.
        /// </summary>
        internal void SetValue(int row, int column, object value)
        {
            if (merges.Any(m => Inside((row, column), m[0], m[1], m[2], m[3]) && (row != m[0] || column != m[1])))
                return;
            Cell cell = CellAt(row, column);
            double number;
            if (value is string && cell.Format != "@"
                && double.TryParse((string)value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                value = number;
            if (value is DateTime && cell.Format == null)
                cell.Format = ((DateTime)value).TimeOfDay == TimeSpan.Zero ? "m/d/yy" : "m/d/yy h:mm";
            cell.Formula = value is string && cell.Format != "@" && ((string)value).StartsWith("=");
            cell.Value = value;
        }

        internal string GetText(int row, int column)
        {
            Cell cell = GetCell(row, column);
            return cell == null ? "" : Convert.ToString(cell.Value, CultureInfo.InvariantCulture) ?? "";
        }

        internal void SetColumnFormat(int column, string format)
        {
            columnFormats[column] = format;
            foreach (var entry in cells.Where(p => p.Key.Column == column))
                entry.Value.Format = format;
        }

        internal void Merge(int row1, int column1, int row2, int column2, bool merge)
        {
            merges.RemoveAll(m => Overlaps(m, row1, column1, row2, column2));
            if (merge) merges.Add(new[] { row1, column1, row2, column2 });
        }

        /// <summary>
        /// Removes the values of an area, and with formatsToo its formats and merged areas as well.
        /// </summary>
        internal void Clear(int row1, int column1, int row2, int column2, bool formatsToo)
        {
            foreach (var key in cells.Keys.Where(k => Inside(k, row1, column1, row2, column2)).ToList())
            {
                if (formatsToo) cells.Remove(key);
                else cells[key].Value = null;
            }
            if (formatsToo)
            {
                merges.RemoveAll(m => Overlaps(m, row1, column1, row2, column2));
                if (row1 == 1 && row2 == MaxRows)
                    foreach (int column in columnFormats.Keys.Where(c => c >= column1 && c <= column2).ToList())
                        columnFormats.Remove(column);
            }
        }

        /// <summary>
        /// Moves every cell and merged area inside the area by rows and columns; what lands outside the sheet is lost.
        /// Column formats move with whole columns.
        /// </summary>
        internal void Shift(int row1, int column1, int row2, int column2, int rows, int columns)
        {
            var moved = cells.Where(p => Inside(p.Key, row1, column1, row2, column2)).ToList();
            foreach (var entry in moved) cells.Remove(entry.Key);
            foreach (var entry in moved)
            {
                var key = (entry.Key.Row + rows, entry.Key.Column + columns);
                if (key.Item1 >= 1 && key.Item1 <= MaxRows && key.Item2 >= 1 && key.Item2 <= MaxColumns)
                    cells[key] = entry.Value;
            }
            foreach (int[] m in merges.Where(m => Within(m, row1, column1, row2, column2)))
            {
                m[0] += rows; m[2] += rows; m[1] += columns; m[3] += columns;
            }
            if (columns != 0 && row1 == 1 && row2 == MaxRows)
                columnFormats = columnFormats.ToDictionary(p => p.Key >= column1 && p.Key <= column2 ? p.Key + columns : p.Key, p => p.Value);
        }

        /// <summary>
        /// Deletes an area: its cells and the merged areas touching it go, then the cells beyond it close the gap.
        /// </summary>
        internal void Delete(int row1, int column1, int row2, int column2, bool up)
        {
            Clear(row1, column1, row2, column2, true);
            if (up) Shift(row2 + 1, column1, MaxRows, column2, row1 - row2 - 1, 0);
            else Shift(row1, column2 + 1, row2, MaxColumns, 0, column1 - column2 - 1);
        }

        /// <summary>
        /// The cells and merged areas of an area, relative to its top left corner.
        /// </summary>
        internal List<KeyValuePair<(int Row, int Column), Cell>> Snapshot(int row1, int column1, int row2, int column2, List<int[]> mergedAreas)
        {
            mergedAreas.AddRange(merges.Where(m => Within(m, row1, column1, row2, column2))
                .Select(m => new[] { m[0] - row1, m[1] - column1, m[2] - row1, m[3] - column1 }));
            return cells.Where(p => Inside(p.Key, row1, column1, row2, column2))
                .Select(p => new KeyValuePair<(int Row, int Column), Cell>((p.Key.Row - row1, p.Key.Column - column1), p.Value.Clone()))
                .ToList();
        }

        /// <summary>
        /// Replaces an area of rows by columns at row, column with a snapshot.
        /// </summary>
        internal void Paste(int row, int column, int rows, int columns, List<KeyValuePair<(int Row, int Column), Cell>> snapshot, List<int[]> mergedAreas)
        {
            Clear(row, column, row + rows - 1, column + columns - 1, true);
            foreach (var entry in snapshot)
                cells[(row + entry.Key.Row, column + entry.Key.Column)] = entry.Value;
            foreach (int[] m in mergedAreas)
                merges.Add(new[] { row + m[0], column + m[1], row + m[2], column + m[3] });
        }

        private static bool Inside((int Row, int Column) key, int row1, int column1, int row2, int column2)
        {
            return key.Row >= row1 && key.Row <= row2 && key.Column >= column1 && key.Column <= column2;
        }

        private static bool Within(int[] m, int row1, int column1, int row2, int column2)
        {
            return Inside((m[0], m[1]), row1, column1, row2, column2) && Inside((m[2], m[3]), row1, column1, row2, column2);
        }

        private static bool Overlaps(int[] m, int row1, int column1, int row2, int column2)
        {
            return m[0] <= row2 && m[2] >= row1 && m[1] <= column2 && m[3] >= column1;
        }

        private static int[] Corners(object cell)
        {
            Range range = cell as Range;
            if (range != null) return new[] { range.Row1, range.Column1, range.Row2, range.Column2 };
            string[] parts = ((string)cell).Split(':');
            int[] a = CellReference(parts[0]);
            int[] b = parts.Length > 1 ? CellReference(parts[1]) : a;
            return new[] { a[0], a[1], b[0], b[1] };
        }

        /// <summary>
        /// "B3" or "$B$3" as row 3, column 2.
        /// </summary>
        private static int[] CellReference(string reference)
        {
            string text = reference.Replace("$", "").ToUpperInvariant();
            int column = 0, i = 0;
            while (i < text.Length && char.IsLetter(text[i]))
                column = column * 26 + (text[i++] - 'A' + 1);
            int row = int.Parse(text.Substring(i), CultureInfo.InvariantCulture);
            if (column < 1 || column > MaxColumns || row < 1 || row > MaxRows)
                throw new ArgumentException("Bad cell reference: " + reference);
            return new[] { row, column };
        }
    }

    /// <summary>
    /// One cell's value (with Formula, a formula's text), number format (null is General) and alignment.
    /// </summary>
    internal class Cell
    {
        public object Value;
        public bool Formula;
        public string Format;
        public object HorizontalAlignment;
        public object VerticalAlignment;

        public Cell Clone()
        {
            return (Cell)MemberwiseClone();
        }
    }

    /// <summary>
    /// A picture file placed on a sheet, in points.
    /// </summary>
    internal class Picture
    {
        public string File;
        public float Left;
        public float Top;
        public float Width;
        public float Height;
    }

    public class Shapes
    {
        private readonly Worksheet sheet;

        internal Shapes(Worksheet sheet)
        {
            this.sheet = sheet;
        }

        public void AddPicture(string Filename, MsoTriState LinkToFile, MsoTriState SaveWithDocument, float Left, float Top, float Width, float Height)
        {
            sheet.AddPicture(new Picture { File = Filename, Left = Left, Top = Top, Width = Width, Height = Height });
        }
    }

    /// <summary>
    /// Declared by ExcelToExport and released when set; nothing creates one.
    /// </summary>
    public class TextBox
    {
    }
}
