/*
 * Unit tests for the conversion, number, date, control and file helpers, each called both through
 * the ToolBox facade and through its own class. On null, malformed or out-of-range text, the
 * conversion helpers return a default instead of throwing: empty string, DateTime.MinValue, 0,
 * false or Guid.Empty. The CSV helpers write code page 950 files into the temp folder. Several
 * tests create uniquely named temporary folders.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Web.UI.WebControls;
using Xunit;

namespace CoreClassLibrary.Tests
{
    public class ChangeToolBoxTests
    {
        [Fact]
        public void ConvertsLooseValues()
        {
            Guid guid = Guid.NewGuid();
            Assert.Equal("abc", ToolBox.Change.ToString("  abc "));
            // Surrounding spaces are trimmed before parsing.
            Assert.Equal(new DateTime(2024, 2, 29, 8, 30, 0), ToolBox.Change.ToDateTime(" 2024-02-29 08:30 "));
            // Year, month and day are parsed as separate parts, and a one-digit day is accepted.
            Assert.Equal(new DateTime(2024, 7, 5), ToolBox.Change.ToDateTime("2024", "07", "5"));
            Assert.Equal((byte)200, ToolBox.Change.ToByte("200"));
            Assert.Equal((short)-5, ToolBox.Change.ToShort("-5"));
            Assert.Equal(42, ToolBox.Change.ToInt("42"));
            Assert.Equal(1234567890123L, ToolBox.Change.ToLong("1234567890123"));
            Assert.Equal(1.5, ToolBox.Change.ToDouble("1.5"));
            Assert.Equal(2.25m, ToolBox.Change.ToDecimal("2.25"));
            Assert.True(ToolBox.Change.ToBool("TRUE"));
            Assert.Equal("http://example.org", ToolBox.Change.ToHttp(" example.org "));
            Assert.Equal("http://a.example", ToolBox.Change.ToHttp("http://a.example"));
            Assert.Equal("https://a.example", ToolBox.Change.ToHttp("https://a.example"));
            // The N format, 32 hex digits without hyphens, parses too.
            Assert.Equal(guid, ToolBox.Change.ToGuid(guid.ToString("N")));
        }

        [Fact]
        public void NullOrBadInputGivesTheDefault()
        {
            Assert.Equal("", ChangeToolBox.ToString(null));
            Assert.Equal(DateTime.MinValue, ChangeToolBox.ToDateTime(null));
            Assert.Equal(DateTime.MinValue, ChangeToolBox.ToDateTime("not a date"));
            Assert.Equal(DateTime.MinValue, ChangeToolBox.ToDateTime("2024", "abc", "1"));
            // A month of 13 or a null part also yields MinValue rather than an exception.
            Assert.Equal(DateTime.MinValue, ChangeToolBox.ToDateTime("2024", "13", "1"));
            Assert.Equal(DateTime.MinValue, ChangeToolBox.ToDateTime("2024", null, "1"));
            // Out-of-range text gives 0: 300 exceeds byte's 255, 40000 exceeds short's 32767, and
            // twenty nines exceed long.
            Assert.Equal(0, ChangeToolBox.ToByte("300"));
            Assert.Equal(0, ChangeToolBox.ToShort("40000"));
            Assert.Equal(0, ChangeToolBox.ToInt("1.5"));
            Assert.Equal(0, ChangeToolBox.ToLong("99999999999999999999"));
            Assert.Equal(0, ChangeToolBox.ToDouble("x"));
            Assert.Equal(0, ChangeToolBox.ToDecimal(null));
            // "1" is not read as true.
            Assert.False(ChangeToolBox.ToBool("1"));
            Assert.Equal("", ChangeToolBox.ToHttp("   "));
            Assert.Equal(Guid.Empty, ChangeToolBox.ToGuid("xyz"));
        }

        [Fact]
        public void HalfWidthAndFullWidthRoundTrip()
        {
            // ASCII letters, digits, punctuation and the space become full-width forms, with the
            // space becoming the ideographic space; the Chinese character is unchanged, and ToDSC
            // reverses the mapping.
            Assert.Equal("ＡＢ１　ｃ！中", ChangeToolBox.ToSDC("AB1 c!中"));
            Assert.Equal("AB1 c!中", ChangeToolBox.ToDSC("ＡＢ１　ｃ！中"));
        }
    }

    public class IntAndDateToolBoxTests
    {
        [Fact]
        public void GetRandom_StaysInTheInclusiveRange()
        {
            // Each key gives its own draw, and across 200 keys the value 2 must appear, which
            // shows the upper bound is inclusive.
            int[] drawn = Enumerable.Range(0, 200).Select(key => ToolBox.Int.GetRandom(1, 2, key)).ToArray();
            Assert.All(drawn, n => Assert.InRange(n, 1, 2));
            Assert.Contains(2, drawn);
            // GetRandom(1, 100, 7, 3) equals the third Next(1, 101) of a Random seeded with 7,
            // i.e. the n-th draw with max + 1 as the exclusive bound; n = 0 gives 0.
            Random seeded = new Random(7);
            seeded.Next(1, 101);
            seeded.Next(1, 101);
            Assert.Equal(seeded.Next(1, 101), IntToolBox.GetRandom(1, 100, 7, 3));
            Assert.Equal(0, IntToolBox.GetRandom(1, 100, 7, 0));
        }

        [Fact]
        public void FormatsDatesAndMonths()
        {
            DateTime day = new DateTime(2024, 2, 9, 13, 5, 7);
            Assert.Equal("240209", ToolBox.DateTime.strDateFormat(DatetimeToolBox.DateTimeMode.yyMMdd, day));
            Assert.Equal("20240209", DatetimeToolBox.strDateFormat(DatetimeToolBox.DateTimeMode.yyyyMMdd, day));
            Assert.Equal("2024-02-09", DatetimeToolBox.strDateFormat(DatetimeToolBox.DateTimeMode.yyyy_MM_dd, day));
            Assert.Equal("2024年02月09日", DatetimeToolBox.strDateFormat(DatetimeToolBox.DateTimeMode.yyyy年MM月dd日, day));
            Assert.Equal("2024-02-09 13:05:07", DatetimeToolBox.strDateFormat(DatetimeToolBox.DateTimeMode.yyyy_MM_dd_HH_mm_ss, day));
            // A mode value of 0 produces the yyyy-MM-dd form.
            Assert.Equal("2024-02-09", DatetimeToolBox.strDateFormat(0, day));
            Assert.Equal(new DateTime(2024, 2, 1, 13, 5, 7), DatetimeToolBox.GetFirstDayOfMonth(day));
            // Month start and end keep the time of day; February 2024 ends on the 29th, while
            // February 2023 ends on the 28th.
            Assert.Equal(new DateTime(2024, 2, 29, 13, 5, 7), DatetimeToolBox.GetLastDayOfMonth(day));
            Assert.Equal(28, DatetimeToolBox.GetLastDayOfMonth(new DateTime(2023, 2, 10)).Day);
            // Without an argument, both use the current date.
            Assert.Equal(1, DatetimeToolBox.GetFirstDayOfMonth().Day);
            Assert.Equal(DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month), DatetimeToolBox.GetLastDayOfMonth().Day);
        }

        [Fact]
        public void DateOfWeek_NamesTheWeekdayOrRefusesBadText()
        {
            // Input is yyyyMMdd: 2024-02-09 gives 五 and 2024-02-11 gives 日, and text after the
            // first eight characters is ignored.
            Assert.Equal("五", DatetimeToolBox.DateOfWeek("20240209"));
            Assert.Equal("日", DatetimeToolBox.DateOfWeek("20240211xyz"));
            // Text that is too short, non-numeric or an impossible date such as 30 February
            // returns this error text instead of throwing.
            Assert.Equal("日期格式錯誤", DatetimeToolBox.DateOfWeek("2024"));
            Assert.Equal("日期格式錯誤", DatetimeToolBox.DateOfWeek("2024ab09"));
            Assert.Equal("日期格式錯誤", DatetimeToolBox.DateOfWeek("20240230"));
        }

        [Fact]
        public void TodayAndTheMinuteOfTheDay()
        {
            DateTime now = DateTime.Now;
            // Rebuilds the expected text: the date in 年月日 form, then the weekday in parentheses,
            // padded with &nbsp;.
            string expected = now.ToString("yyyy年MM月dd日") + "&nbsp;(" + DatetimeToolBox.DateOfWeek(now.ToString("yyyyMMdd")) + ")&nbsp;";
            Assert.Equal(expected, DatetimeToolBox.GetRocDate());
            // Reading the clock before and after brackets the call, so the check holds across a
            // minute boundary.
            int before = (int)DateTime.Now.TimeOfDay.TotalMinutes;
            int minutes = DatetimeToolBox.GetTotalMinutes();
            Assert.InRange(minutes, before, (int)DateTime.Now.TimeOfDay.TotalMinutes);
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // Repeats the check under de-DE, and the finally block restores the thread's culture
            // whether or not the assertion fails.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                before = (int)DateTime.Now.TimeOfDay.TotalMinutes;
                Assert.InRange(DatetimeToolBox.GetTotalMinutes(), before, (int)DateTime.Now.TimeOfDay.TotalMinutes);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }

    public class ControlToolBoxTests
    {
        /// <summary>
        /// Items show upper-case text over lower-case values a, b and bc, so matching by value, and
        /// b against bc, can be told apart.
        /// </summary>
        private static CheckBoxList List()
        {
            CheckBoxList list = new CheckBoxList();
            foreach (string value in new[] { "a", "b", "bc" })
                list.Items.Add(new ListItem(value.ToUpper(), value));
            return list;
        }

        [Fact]
        public void CommaForm_SelectsNamedValuesIgnoringCase()
        {
            CheckBoxList list = List();
            list.Items[1].Selected = true;
            // Selects by value ignoring case, skips the unknown x, and drops the earlier selection
            // of b; an empty string clears every selection.
            ControlToolBox.SetCBLValue(list, "a,BC,x");
            Assert.Equal("a,bc", ControlToolBox.GetCBLValue(list));
            ControlToolBox.SetCBLValue(list, "");
            Assert.Equal("", ControlToolBox.GetCBLValue(list));
        }

        [Fact]
        public void SeparatorForm_MatchesWholeTokensAndReturnsTheUnmatched()
        {
            CheckBoxList list = List();
            // Matches whole tokens only, so bc does not select b, and returns the unmatched
            // tokens; the Get form puts the separator after each selected value.
            Assert.Equal("x", ToolBox.Control.SetCBLValue(list, "bc|x", "|"));
            Assert.Equal("bc|", ControlToolBox.GetCBLValue(list, "|"));
            // This call replaces the previous selection, so bc is no longer selected.
            Assert.Equal("", ControlToolBox.SetCBLValue(list, "a,b", ","));
            Assert.Equal("a,b,", ControlToolBox.GetCBLValue(list, ","));
        }
    }

    public class FileToolBoxTests
    {
        /// <summary>
        /// Row 1 has a trailing space and embedded double quotes; row 2 has a null and an empty
        /// cell.
        /// </summary>
        private static DataTable Table()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("名稱");
            dt.Columns.Add("note");
            dt.Rows.Add("陳大文 ", "say \"hi\", then go");
            dt.Rows.Add(DBNull.Value, "");
            return dt;
        }

        /// <summary>
        /// Values are trimmed and every field is quoted, with double quotes turned into single ones
        /// and null written as empty.
        /// </summary>
        private static readonly string[] Lines = { "\"名稱\",\"note\"", "\"陳大文\",\"say 'hi', then go\"", "\"\",\"\"" };

        [Fact]
        public void Csv_ToATempBig5FileAndToText()
        {
            string path = ToolBox.File.GetDataTableToCSV_FilePath(Table());
            string other = FileToolBox.GetDataTableToCSV_FilePath(new DataTable());
            // The file lands directly in the temp folder.
            Assert.Equal(Path.GetTempPath(), Path.GetDirectoryName(path) + Path.DirectorySeparatorChar);
            Assert.Equal(Lines, File.ReadAllLines(path, Encoding.GetEncoding(950)));
            // An empty table still yields a file, holding one empty line, while GenCSVFileContent
            // returns "" for it.
            Assert.Equal(new[] { "" }, File.ReadAllLines(other, Encoding.GetEncoding(950)));
            Assert.Equal(string.Join(Environment.NewLine, Lines) + Environment.NewLine, FileToolBox.GenCSVFileContent(Table()));
            Assert.Equal("", FileToolBox.GenCSVFileContent(new DataTable()));
        }

        [Fact]
        public void ReadsBig5AndUtf8Files()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "big5.txt"), "中文 text", Encoding.GetEncoding(950));
            File.WriteAllText(Path.Combine(dir, "utf8.txt"), "中文 text", Encoding.UTF8);
            Assert.Equal("中文 text", FileToolBox.GetFileContent_big5(Path.Combine(dir, "big5.txt")));
            Assert.Equal("中文 text", FileToolBox.GetFileContent_utf8(Path.Combine(dir, "utf8.txt")));
            // A missing file returns text naming the file instead of throwing.
            Assert.Contains("nosuch.txt", FileToolBox.GetFileContent_utf8(Path.Combine(dir, "nosuch.txt")));
            Assert.Contains("nosuch.txt", FileToolBox.GetFileContent_big5(Path.Combine(dir, "nosuch.txt")));
        }

        [Fact]
        public void CopyFiles_CopiesTheFolderTree()
        {
            string from = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string to = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(Path.Combine(from, "sub", "deep"));
            File.WriteAllText(Path.Combine(from, "a.txt"), "a");
            File.WriteAllText(Path.Combine(from, "sub", "deep", "b.txt"), "b");
            // Subfolders are copied recursively, and the target tree is created as needed.
            FileToolBox.CopyFiles(from, to);
            Assert.Equal("a", File.ReadAllText(Path.Combine(to, "a.txt")));
            Assert.Equal("b", File.ReadAllText(Path.Combine(to, "sub", "deep", "b.txt")));
        }
    }
}
