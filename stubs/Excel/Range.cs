// Stand-in for Microsoft Excel: a range of cells, whole rows or whole columns of a worksheet kept in memory.
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Excel
{
    internal enum RangeKind
    {
        Cells,
        Rows,
        Columns
    }

    public class Range : ComObject
    {
        static Range() { Register(); }

        private readonly Worksheet sheet;
        private readonly RangeKind kind;

        internal Range(Worksheet sheet, int row1, int column1, int row2, int column2, RangeKind kind)
        {
            this.sheet = sheet;
            this.kind = kind;
            Row1 = row1;
            Column1 = column1;
            Row2 = row2;
            Column2 = column2;
        }

        internal int Row1 { get; }
        internal int Column1 { get; }
        internal int Row2 { get; }
        internal int Column2 { get; }

        internal Worksheet Sheet
        {
            get { return sheet; }
        }

        /// <summary>
        /// Cells[row, column] is one cell counted from the range's top left; Rows[n] is the n-th whole row and
        /// Columns[n] the n-th whole column. Assigning sets the value.
        /// </summary>
        public object this[object RowIndex, object ColumnIndex]
        {
            get
            {
                int n = Convert.ToInt32(RowIndex);
                if (kind == RangeKind.Rows)
                    return new Range(sheet, Row1 + n - 1, 1, Row1 + n - 1, Worksheet.MaxColumns, RangeKind.Rows);
                if (kind == RangeKind.Columns)
                    return new Range(sheet, 1, Column1 + n - 1, Worksheet.MaxRows, Column1 + n - 1, RangeKind.Columns);
                int column = Column1 + Convert.ToInt32(ColumnIndex) - 1;
                return new Range(sheet, Row1 + n - 1, column, Row1 + n - 1, column, RangeKind.Cells);
            }
            set
            {
                ((Range)this[RowIndex, ColumnIndex]).Value2 = value;
            }
        }

        public Range get_Resize(object RowSize, object ColumnSize)
        {
            int rows = Convert.ToInt32(RowSize), columns = Convert.ToInt32(ColumnSize);
            if (rows < 1 || columns < 1)
                throw new ArgumentException("Resize needs at least one row and one column.");
            return new Range(sheet, Row1, Column1, Row1 + rows - 1, Column1 + columns - 1, RangeKind.Cells);
        }

        /// <summary>
        /// A two-dimensional array fills the range cell by cell; any other value goes into every cell.
        /// </summary>
        public object Value2
        {
            set
            {
                Array array = value as Array;
                if (array != null && array.Rank == 2)
                {
                    int rows = Math.Min(array.GetLength(0), Row2 - Row1 + 1);
                    int columns = Math.Min(array.GetLength(1), Column2 - Column1 + 1);
                    for (int i = 0; i < rows; i++)
                        for (int j = 0; j < columns; j++)
                            sheet.SetValue(Row1 + i, Column1 + j, array.GetValue(array.GetLowerBound(0) + i, array.GetLowerBound(1) + j));
                }
                else
                    ForEachCell((row, column) => sheet.SetValue(row, column, value));
            }
        }

        /// <summary>
        /// On whole columns the format also holds for cells written there later.
        /// </summary>
        public object NumberFormat
        {
            set
            {
                if (kind == RangeKind.Columns)
                    for (int column = Column1; column <= Column2; column++)
                        sheet.SetColumnFormat(column, (string)value);
                else
                    ForEachCell((row, column) => sheet.CellAt(row, column).Format = (string)value);
            }
        }

        public object Text
        {
            get { return sheet.GetText(Row1, Column1); }
        }

        public object MergeCells
        {
            set { sheet.Merge(Row1, Column1, Row2, Column2, (bool)value); }
        }

        public object HorizontalAlignment
        {
            set { ForEachCell((row, column) => sheet.CellAt(row, column).HorizontalAlignment = value); }
        }

        public object VerticalAlignment
        {
            set { ForEachCell((row, column) => sheet.CellAt(row, column).VerticalAlignment = value); }
        }

        public object ClearContents()
        {
            sheet.Clear(Row1, Column1, Row2, Column2, false);
            return true;
        }

        public object Clear()
        {
            sheet.Clear(Row1, Column1, Row2, Column2, true);
            return true;
        }

        /// <summary>
        /// Whole rows push the rows below down and whole columns push the columns right; other ranges push
        /// the cells below them down.
        /// </summary>
        public object Insert(object Shift, object CopyOrigin)
        {
            int rows = Row2 - Row1 + 1, columns = Column2 - Column1 + 1;
            if (kind == RangeKind.Columns)
                sheet.Shift(1, Column1, Worksheet.MaxRows, Worksheet.MaxColumns, 0, columns);
            else
                sheet.Shift(Row1, Column1, Worksheet.MaxRows, Column2, rows, 0);
            return true;
        }

        /// <summary>
        /// Whole columns close up from the right; rows and other ranges close up from below.
        /// </summary>
        public object Delete(object Shift)
        {
            sheet.Delete(Row1, Column1, Row2, Column2, kind != RangeKind.Columns);
            return true;
        }

        /// <summary>
        /// Copies values, formats and merged areas to the range whose top left cell is Destination.
        /// </summary>
        public object Copy(object Destination)
        {
            Range target = (Range)Destination;
            List<int[]> mergedAreas = new List<int[]>();
            var snapshot = sheet.Snapshot(Row1, Column1, Row2, Column2, mergedAreas);
            target.Sheet.Paste(target.Row1, target.Column1, Row2 - Row1 + 1, Column2 - Column1 + 1, snapshot, mergedAreas);
            return true;
        }

        public object Left
        {
            get { return (Column1 - 1) * Worksheet.ColumnWidth; }
        }

        public object Top
        {
            get { return (Row1 - 1) * Worksheet.RowHeight; }
        }

        public object Width
        {
            get { return (Column2 - Column1 + 1) * Worksheet.ColumnWidth; }
        }

        public object Height
        {
            get { return (Row2 - Row1 + 1) * Worksheet.RowHeight; }
        }

        private void ForEachCell(Action<int, int> action)
        {
            for (int row = Row1; row <= Row2; row++)
                for (int column = Column1; column <= Column2; column++)
                    action(row, column);
        }
    }
}
