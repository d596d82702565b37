/*
 * Tests DataToolBox's table helpers: drawing random rows, copying rows by filter or by position,
 * searching lists, moving one row, and converting between DataTable and typed objects. Every test
 * builds fresh tables through People, so no test sees another's changes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Xunit;

namespace CoreClassLibrary.Tests
{
    /// <summary>
    /// Property names match the column names used below so rows can be mapped by name, and Big is
    /// nullable so an empty cell can come back as null.
    /// </summary>
    public class Person
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public DateTime Born { get; set; }
        public bool Ok { get; set; }
        public long? Big { get; set; }
        public decimal Price { get; set; }
        public double Rate { get; set; }
    }

    public class DataToolBoxTests
    {
        /// <summary>
        /// Builds rows with Id i, Name "p"+i, Born on 1 January plus i-1 days of 2000, and Ok true
        /// only for even ids; People(3) gives Ok false, true, false. count must stay at most 31,
        /// since DateTime throws for a January day past 31.
        /// </summary>
        private static DataTable People(int count)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("Id", typeof(int));
            dt.Columns.Add("Name", typeof(string));
            dt.Columns.Add("Born", typeof(DateTime));
            dt.Columns.Add("Ok", typeof(bool));
            for (int i = 1; i <= count; i++)
                dt.Rows.Add(i, "p" + i, new DateTime(2000, 1, i), i % 2 == 0);
            return dt;
        }

        /// <summary>
        /// Reads Id in row order, which the row-moving asserts depend on.
        /// </summary>
        private static int[] Ids(DataTable dt)
        {
            return dt.Rows.Cast<DataRow>().Select(r => (int)r["Id"]).ToArray();
        }

        [Fact]
        public void MarkAward_DrawsDistinctRows()
        {
            // Drawing as many rows as the table holds must return each row once; the ids are
            // sorted first, so the draw order does not matter.
            DataTable all = ToolBox.Data.MarkAward(People(8), "Id", 8);
            Assert.Equal(Enumerable.Range(1, 8), Ids(all).OrderBy(i => i));
            // Only distinctness is checked, because which three rows are drawn is random.
            DataTable three = DataToolBox.MarkAward(People(8), "Id", 3);
            Assert.Equal(3, Ids(three).Distinct().Count());
            // Asking for more rows than the table has raises a plain Exception, not an
            // ArgumentException.
            Exception e = Assert.Throws<Exception>(() => DataToolBox.MarkAward(People(2), "Id", 3));
            Assert.Equal("抽出人數太多,超過範圍", e.Message);
        }

        [Fact]
        public void NewTablesByFilterAndByPosition()
        {
            // The filter uses DataTable expression syntax, and the copy keeps all four columns
            // even though only rows pass the filter.
            DataTable filtered = DataToolBox.GetNewDataTable(People(10), "Id > 7");
            Assert.Equal(new[] { 8, 9, 10 }, Ids(filtered));
            Assert.Equal(4, filtered.Columns.Count);
            // Ids 2, 3 and 4 sit at zero-based rows 1 to 3, so the two positions are 1-based and
            // both ends are included; asking for position 11 of 10 rows throws.
            Assert.Equal(new[] { 2, 3, 4 }, Ids(DataToolBox.GetNewDataTableRows(People(10), 2, 4)));
            Exception e = Assert.Throws<Exception>(() => DataToolBox.GetNewDataTableRows(People(10), 1, 11));
            Assert.Equal("行索引超出范围", e.Message);
        }

        [Fact]
        public void FindAndFindList()
        {
            IList<int> list = new List<int> { 1, 2, 3, 4 };
            // With no match Find returns default(int), 0, which cannot be told apart from a
            // matching 0, while FindList returns null rather than an empty list, also for an empty
            // input.
            Assert.Equal(3, DataToolBox.Find(list, n => n > 2));
            Assert.Equal(new[] { 3, 4 }, DataToolBox.FindList(list, n => n > 2));
            Assert.Equal(0, DataToolBox.Find(list, n => n > 9));
            Assert.Null(DataToolBox.FindList(list, n => n > 9));
            Assert.Null(DataToolBox.FindList(new List<int>(), n => true));
        }

        [Fact]
        public void GetDataRowEnter_MovesARowUpOrDown()
        {
            // Arguments are the row to move and its target index: row 1 to 0 gives 2,1,3, row 1 to
            // 2 gives 1,3,2, and target -1 leaves the order unchanged.
            Assert.Equal(new[] { 2, 1, 3 }, Ids(DataToolBox.GetDataRowEnter(People(3), 1, 0)));
            Assert.Equal(new[] { 1, 3, 2 }, Ids(DataToolBox.GetDataRowEnter(People(3), 1, 2)));
            Assert.Equal(new[] { 1, 2, 3 }, Ids(DataToolBox.GetDataRowEnter(People(3), 0, -1)));
            // A DBNull cell must travel with its row when the row moves.
            DataTable unborn = People(3);
            unborn.Rows[1]["Born"] = DBNull.Value;
            DataTable moved = DataToolBox.GetDataRowEnter(unborn, 1, 0);
            Assert.Equal(new[] { 2, 1, 3 }, Ids(moved));
            Assert.Equal(DBNull.Value, moved.Rows[0]["Born"]);
        }

        [Fact]
        public void TablesToObjectsAndBack()
        {
            // Big, Price and Rate are added after the rows exist, so row 1 holds DBNull in them;
            // that is why list[1].Big must come back null.
            DataTable dt = People(2);
            dt.Rows[1]["Name"] = DBNull.Value;
            dt.Columns.Add("Big", typeof(long));
            dt.Columns.Add("Price", typeof(decimal));
            dt.Columns.Add("Rate", typeof(double));
            dt.Rows[0]["Big"] = 1234567890123L;
            dt.Rows[0]["Price"] = 12.34m;
            dt.Rows[0]["Rate"] = 0.25;
            IList<Person> list = DataToolBox.DataTableToList<Person>(dt);
            Assert.Equal(new[] { 1, 2 }, list.Select(p => p.Id));
            Assert.Equal("p1", list[0].Name);
            Assert.Null(list[1].Name);
            Assert.Equal(new DateTime(2000, 1, 2), list[1].Born);
            Assert.True(list[1].Ok);
            Assert.Equal(1234567890123L, list[0].Big);
            Assert.Null(list[1].Big);
            Assert.Equal(12.34m, list[0].Price);
            Assert.Equal(0.25, list[0].Rate);
            // A null table gives a null list, not an empty one.
            Assert.Null(DataToolBox.DataTableToList<Person>(null));

            // ToList is checked on the same table; Ok is false for the first row because Id 1 is
            // odd.
            List<Person> typed = DataToolBox.ToList<Person>(dt);
            Assert.Equal("p1", typed[0].Name);
            Assert.False(typed[0].Ok);

            // Columns follow the order the properties are declared in, long? becomes a long
            // column, and a null value becomes DBNull.
            DataTable back = DataToolBox.ToDataTable(typed);
            Assert.Equal(new[] { "Id", "Name", "Born", "Ok", "Big", "Price", "Rate" }, back.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(typeof(DateTime), back.Columns["Born"].DataType);
            Assert.Equal(typeof(long), back.Columns["Big"].DataType);
            Assert.Equal(new[] { 1, 2 }, Ids(back));
            Assert.Equal(new object[] { 1234567890123L, DBNull.Value }, back.Rows.Cast<DataRow>().Select(r => r["Big"]));
        }
    }
}
