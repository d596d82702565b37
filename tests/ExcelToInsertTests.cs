/*
 * Tests GetCsvData on a CSV file that each test writes into its own folder, read through ODBC's
 * text driver. The file has a non-ASCII name and header, a quoted field holding a comma and
 * doubled quotes, and an empty last field.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace CoreClassLibrary.Tests
{
    /// <summary>
    /// GetCsvData through unixODBC and the text-driver stand-in (ODBCSYSINI names its odbcinst.ini).
    /// </summary>
    public class ExcelToInsertTests
    {
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own folder and file.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public ExcelToInsertTests()
        {
            Directory.CreateDirectory(folder);
            // UTF8Encoding(false) writes no byte order mark, so the first header name starts at
            // the first byte.
            File.WriteAllText(Path.Combine(folder, "客户.csv"), "编号,姓名,备注\r\n1,陳大文,\"a, \"\"quoted\"\" note\"\r\n2,Amy,\r\n", new UTF8Encoding(false));
        }

        private static string[][] Rows(DataTable dt)
        {
            // An empty CSV field arrives as DBNull, whose ToString gives "", which the asserts
            // rely on.
            return dt.Rows.Cast<DataRow>().Select(r => r.ItemArray.Select(v => v.ToString()).ToArray()).ToArray();
        }

        /// <summary>
        /// As one string: a collection's items compare through the culture, which passes over NUL characters.
        /// </summary>
        private static string Header(DataTable dt)
        {
            return string.Join(",", dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        }

        [Fact]
        public void GetCsvData_ByFolderAndName()
        {
            // The name is given without ".csv", and the table takes the file name as its own name.
            DataTable dt = ExcelToInsert.GetCsvData(folder, "客户");
            Assert.Equal("编号,姓名,备注", Header(dt));
            Assert.Equal(new[] { new[] { "1", "陳大文", "a, \"quoted\" note" }, new[] { "2", "Amy", "" } }, Rows(dt));
            Assert.Equal("客户", dt.TableName);
        }

        [Fact]
        public void GetCsvData_ByFullPath()
        {
            DataTable dt = ExcelToInsert.GetCsvData(Path.Combine(folder, "客户.csv"));
            Assert.Equal("编号,姓名,备注", Header(dt));
            Assert.Equal(new[] { "2", "Amy", "" }, Rows(dt)[1]);
        }

        [Fact]
        public void GetCsvData_WithNoSuchFileRethrowsTheDriversError()
        {
            // The driver's OdbcException passes through unchanged; SQLSTATE 42S02 is ODBC's "table
            // not found", and the message names the missing file.
            OdbcException e = Assert.Throws<OdbcException>(() => ExcelToInsert.GetCsvData(folder, "nobody"));
            Assert.Equal("42S02", e.Errors[0].SQLState);
            Assert.Contains("nobody.csv", e.Message);
        }
    }
}
