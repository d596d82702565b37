/*
 * Exercises MsSqlManager end to end against a live database. The constructor rebuilds an items
 * table and two stored procedures. It inserts one fully typed row through named parameters and a
 * second, mostly null row. Each fact then reads those rows back through a different family of
 * calls. Parameters build up on the shared manager across calls until ClearParam, so each test
 * adds only what its statement needs. xUnit builds a new instance, and so a new manager and new
 * data, for every fact, and Dispose releases the manager afterwards.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Xunit;

namespace CoreClassLibrary.Tests
{
    /// <summary>
    /// MsSqlManager against the SQL Server stand-in, which hands each statement on to MariaDB; tables and
    /// procedures are written in MariaDB's SQL.
    /// </summary>
    public class MsSqlManagerTests : IDisposable
    {
        /// <summary>
        /// Written into the g column as char(36) text and expected back as a Guid from the scalar,
        /// table and reader calls alike.
        /// </summary>
        private static readonly Guid Key = new Guid("6f9619ff-8b86-d011-b42d-00c04fc964ff");
        /// <summary>
        /// One manager per test instance: every call in a fact shares its parameter collection,
        /// which keeps its entries between calls until ClearParam.
        /// </summary>
        private readonly MsSqlManager db = new MsSqlManager();

        public MsSqlManagerTests()
        {
            // Drop-then-create lets setup run on a database left over from an earlier run; the
            // column order here is the order in which the DataTable column types are asserted
            // later.
            db.ExecCmd("drop table if exists items; create table items (id int primary key, name nvarchar(50), price decimal(10,2), " +
                "born datetime, ok bit, tiny tinyint unsigned, small smallint, big bigint, ratio double, g char(36), data varbinary(10))");
            db.ExecCmd("drop procedure if exists item_by_id; create procedure item_by_id(in pid int) select * from items where id = pid");
            // item_count both sets its out parameter and returns two result sets, so ExecSP reads
            // @total while ExecSP_ds sees two tables.
            db.ExecCmd("drop procedure if exists item_count; create procedure item_count(in above int, out total int) " +
                "begin select count(*) into total from items where id > above; select name from items order by id; select 42 as answer; end");
            db.AddParam("@name", "茶");
            db.AddParam("@born", new DateTime(2024, 2, 29, 13, 5, 7));
            db.AddParam("@g", Key);
            db.AddParam("@data", new byte[] { 1, 2, 3 });
            // Row 1 fills every column so each typed reader has a value; the unsigned tinyint
            // holds 200, which is above the sbyte range.
            db.ExecCmd("insert into items values (1, @name, 12.34, @born, 1, 200, -7, 1234567890123, 0.25, @g, @data)");
            // Without this the four parameters would be sent again with the next insert and would
            // stay on the manager for every fact.
            db.ClearParam();
            // Row 2 leaves every column except id and name null, which the zero-default and DBNull
            // checks below rely on.
            db.ExecCmd("insert into items (id, name) values (2, 'second')");
        }

        public void Dispose()
        {
            db.Dispose();
        }

        [Fact]
        public void OpensByTheDefaultNameOrAGivenOne()
        {
            // With no name the manager opens coretest; the name "Reports" selects coretest_reports
            // instead.
            Assert.Equal("coretest", db.ExecCmd_oneString("select database()"));
            MsSqlManager reports = new MsSqlManager("Reports");
            Assert.Equal("coretest_reports", reports.ExecCmd_oneString("select database()"));
            reports.Dispose();
        }

        [Fact]
        public void ExecCmd_One_ReadsEachType()
        {
            Assert.Equal(2L, Convert.ToInt64(db.ExecCmd_one("select count(*) from items")));
            Assert.True(db.ExecCmd_oneBool("select ok from items where id = 1"));
            Assert.Equal((byte)200, db.ExecCmd_oneByte("select tiny from items where id = 1"));
            Assert.Equal(new DateTime(2024, 2, 29, 13, 5, 7), db.ExecCmd_oneDateTime("select born from items where id = 1"));
            Assert.Equal(12.34m, db.ExecCmd_oneDecimal("select price from items where id = 1"));
            Assert.Equal(0.25, db.ExecCmd_oneDouble("select ratio from items where id = 1"));
            Assert.Equal(Key, db.ExecCmd_oneGuid("select g from items where id = 1"));
            Assert.Equal(2, db.ExecCmd_oneInt("select max(id) from items"));
            Assert.Equal(1234567890123L, db.ExecCmd_oneLong("select big from items where id = 1"));
            Assert.Equal((short)-7, db.ExecCmd_oneShort("select small from items where id = 1"));
            Assert.Equal("茶", db.ExecCmd_oneString("select name from items where id = 1"));
            // Row 2's price is null, and the int reader returns 0 for it rather than throwing.
            Assert.Equal(0, db.ExecCmd_oneInt("select price from items where id = 2"));
        }

        [Fact]
        public void ExecCmd_ReadersRowsTablesAndSets()
        {
            // The using block closes the reader before the next command runs on the same manager.
            using (SqlDataReader reader = db.ExecCmd_dr("select id from items order by id"))
            {
                Assert.True(reader.Read());
                Assert.Equal(1, reader.GetInt32(0));
            }
            Assert.Equal("second", db.ExecCmd_drow("select name from items where id = 2")["name"]);
            // A query that matches no row gives null, not an empty DataRow.
            Assert.Null(db.ExecCmd_drow("select name from items where id = 9"));

            DataTable dt = db.ExecCmd_dt("select * from items order by id");
            // The types follow the table definition in order: unsigned tinyint maps to byte, bit
            // to bool, char(36) to Guid and varbinary to byte[].
            Assert.Equal(new[] { typeof(int), typeof(string), typeof(decimal), typeof(DateTime), typeof(bool), typeof(byte),
                typeof(short), typeof(long), typeof(double), typeof(Guid), typeof(byte[]) }, dt.Columns.Cast<DataColumn>().Select(c => c.DataType));
            Assert.Equal(new byte[] { 1, 2, 3 }, dt.Rows[0]["data"]);
            Assert.Equal(DBNull.Value, dt.Rows[1]["price"]);
            Assert.Equal("items", db.ExecCmd_dt("select id from items", "items").TableName);

            // The batch holds two statements and the DataSet gets one table per statement: with
            // @above = 1 the first has one row (id 2) and the second has both names.
            db.AddParam("@above", 1);
            DataSet ds = db.ExecCmd_ds("select id from items where id > @above; select name from items order by id");
            Assert.Equal(new[] { 1, 2 }, ds.Tables.Cast<DataTable>().Select(t => t.Rows.Count));
            Assert.Equal(2, ds.Tables[0].Rows[0][0]);
        }

        [Fact]
        public void ExecSP_RunsStoredProcedures()
        {
            // One single-column procedure per column, so each typed ExecSP_one reader is checked
            // against a known column type.
            foreach (string column in new[] { "price", "born", "ok", "tiny", "small", "big", "ratio", "g" })
                db.ExecCmd("drop procedure if exists item_" + column + "; create procedure item_" + column + "(in pid int) " +
                    "select " + column + " from items where id = pid");
            // @pid = 1 stays in Params for every call below until its value is changed to 9.
            db.AddParam("@pid", 1);
            Assert.Equal("茶", db.ExecSP_drow("item_by_id")["name"]);
            // item_tiny returns the byte 200, which ExecSP_oneInt widens to the int 200.
            Assert.Equal(200, db.ExecSP_oneInt("item_tiny"));
            Assert.Equal(1234567890123L, db.ExecSP_oneLong("item_big"));
            Assert.Equal((short)-7, db.ExecSP_oneShort("item_small"));
            Assert.Equal((byte)200, db.ExecSP_oneByte("item_tiny"));
            Assert.Equal(12.34m, db.ExecSP_oneDecimal("item_price"));
            Assert.Equal(0.25, db.ExecSP_oneDouble("item_ratio"));
            // The string reader formats the decimal price as "12.34" rather than rejecting the
            // type.
            Assert.Equal("12.34", db.ExecSP_oneString("item_price"));
            Assert.Equal(12.34m, db.ExecSP_one("item_price"));
            Assert.True(db.ExecSP_oneBool("item_ok"));
            Assert.Equal(Key, db.ExecSP_oneGuid("item_g"));
            Assert.Equal(new DateTime(2024, 2, 29, 13, 5, 7), db.ExecSP_oneDateTime("item_born"));
            Assert.Equal("items", db.ExecSP_dt("item_by_id", "items").TableName);
            using (SqlDataReader reader = db.ExecSP_dr("item_by_id"))
            {
                Assert.True(reader.Read());
                Assert.Equal(Key, reader["g"]);
            }
            // The existing parameter is reused by changing its Value; no row has id 9, so the row
            // call gives null and the table call an empty table.
            db.Params["@pid"].Value = 9;
            Assert.Null(db.ExecSP_drow("item_by_id"));
            Assert.Empty(db.ExecSP_dt("item_by_id").Rows);
        }

        [Fact]
        public void ExecSP_ReturnsOutputParametersAndSeveralResultSets()
        {
            // A prebuilt SqlParameter is added as is; the Output overload returns its parameter so
            // Value can be read after the call.
            db.AddParam(new SqlParameter("@above", SqlDbType.Int) { Value = 0 });
            SqlParameter total = db.AddParam("@total", SqlDbType.Int, ParameterDirection.Output);
            db.ExecSP("item_count");
            // With above = 0 both rows count, giving 2; after @above is set to 1 only id 2 counts,
            // so total becomes 1.
            Assert.Equal(2, total.Value);
            db.Params["@above"].Value = 1;
            DataSet ds = db.ExecSP_ds("item_count");
            // SELECT ... INTO yields no result set, so the names form table 0 and the 42 literal
            // forms table 1.
            Assert.Equal(new[] { "茶", "second" }, ds.Tables[0].Rows.Cast<DataRow>().Select(r => r[0]));
            Assert.Equal(42L, Convert.ToInt64(ds.Tables[1].Rows[0][0]));
            Assert.Equal(1, total.Value);
        }

        [Fact]
        public void ExecSP_TakesAndReturnsMoneyDateAndTextParameters()
        {
            // Each inout value is changed in a way that is easy to see (doubled, negated, one day
            // later, one second later), so the returned Values prove the values travelled in both
            // directions.
            db.ExecCmd("drop procedure if exists typed; create procedure typed(inout m decimal(19,4), inout sm decimal(10,4), inout d date, " +
                "inout d2 datetime(6), in t text, in nt text) " +
                "begin set m = m * 2, sm = -sm, d = d + interval 1 day, d2 = d2 + interval 1 second; select concat(t, nt); end");
            // The last value carries 1234560 ticks, which is 0.123456 s, within the microsecond
            // precision of datetime(6).
            object[] values = { 123456789.1234m, 1234.5678m, new DateTime(2024, 2, 29), new DateTime(2024, 2, 29, 23, 59, 59).AddTicks(1234560) };
            SqlDbType[] types = { SqlDbType.Money, SqlDbType.SmallMoney, SqlDbType.Date, SqlDbType.DateTime2 };
            SqlParameter[] output = new[] { "@m", "@sm", "@d", "@d2" }
                .Select((name, i) => db.AddParam(name, types[i], ParameterDirection.InputOutput)).ToArray();
            for (int i = 0; i < values.Length; i++) output[i].Value = values[i];
            db.AddParam("@t", SqlDbType.Text).Value = "text and ";
            db.AddParam("@nt", SqlDbType.NText).Value = "文字";
            // The two text parameters come back concatenated as the procedure's single result.
            Assert.Equal("text and 文字", db.ExecSP_oneString("typed"));
            // Traced: 123456789.1234 × 2 = 246913578.2468. 2024-02-29 is a leap day, so plus one
            // day is 2024-03-01. 23:59:59 plus one second also rolls to 2024-03-01 00:00:00, with
            // the fraction kept.
            Assert.Equal(new object[] { 246913578.2468m, -1234.5678m, new DateTime(2024, 3, 1), new DateTime(2024, 3, 1).AddTicks(1234560) },
                output.Select(p => p.Value));
        }

        [Fact]
        public void ExecSP_RoundsADecimalOutputHalfAwayFromZero()
        {
            db.ExecCmd("drop procedure if exists half; create procedure half(out d decimal(10,2)) set d = 208.50");
            // No Scale is set on this output parameter, and the 208.50 set by the procedure comes
            // back as 209, not 208.
            SqlParameter d = db.AddParam("@d", SqlDbType.Decimal, ParameterDirection.Output);
            db.ExecSP("half");
            Assert.Equal(209m, d.Value);
        }

        [Fact]
        public void APooledConnectionStartsAfresh()
        {
            // After the pools are cleared, the second manager's connection can only come from what
            // the first returned. The checks below show that the temporary table, the session
            // variable and the USE do not carry over.
            SqlConnection.ClearAllPools();
            MsSqlManager first = new MsSqlManager();
            first.ExecCmd("create temporary table leftover (id int); set @left = 1; use coretest_reports");
            first.Dispose();
            MsSqlManager second = new MsSqlManager();
            Assert.Equal("coretest 茶", second.ExecCmd_oneString("select concat(database(), ' ', name) from items where id = 1"));
            Assert.Equal(DBNull.Value, second.ExecCmd_one("select @left"));
            // The temporary table from the first session is not visible here, so querying it
            // raises SqlException.
            Assert.Throws<SqlException>(() => second.ExecCmd("select * from coretest.leftover"));
            second.Dispose();
        }

        [Fact]
        public void AddParam_InEachForm()
        {
            // The array form adds both of its parameters in one call.
            db.AddParam(new[] { new SqlParameter("@id", 3), new SqlParameter("@name", "third") });
            SqlParameter price = db.AddParam("@price", SqlDbType.Decimal);
            price.Precision = 10;
            price.Scale = 2;
            price.Value = 9.5m;
            db.AddParam("@ok", SqlDbType.Bit).Value = true;
            db.AddParam("@g", SqlDbType.NVarChar, 36).Value = Key.ToString();
            // The size-and-direction overload returns the parameter it added, with the direction
            // it was given.
            Assert.Equal(ParameterDirection.InputOutput, db.AddParam("@small", SqlDbType.SmallInt, 5, ParameterDirection.InputOutput).Direction);
            db.Params["@small"].Value = 3;
            db.ExecCmd("insert into items (id, name, price, ok, g, small) values (@id, @name, @price, @ok, @g, @small)");
            // Five AddParam calls left six parameters, because the array call added two.
            Assert.Equal(6, db.Params.Count);
            db.ClearParam();
            Assert.Equal(0, db.Params.Count);
            DataRow row = db.ExecCmd_drow("select * from items where id = 3");
            // g was sent as 36-character text yet reads back as a Guid, as the column is char(36).
            Assert.Equal(new object[] { "third", 9.5m, true, Key, (short)3 }, new[] { row["name"], row["price"], row["ok"], row["g"], row["small"] });
        }

        [Fact]
        public void ErrorsComeBackAsSqlExceptionsAndDisposeCloses()
        {
            // A server error reaches the caller as SqlException, and its message names the missing
            // table.
            Assert.Contains("nosuch", Assert.Throws<SqlException>(() => db.ExecCmd("select * from nosuch")).Message);
            MsSqlManager other = new MsSqlManager();
            other.Dispose();
            // Once disposed, the manager throws InvalidOperationException on the next command.
            Assert.Throws<InvalidOperationException>(() => other.ExecCmd("select 1"));
        }
    }
}
