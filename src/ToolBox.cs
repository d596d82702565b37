/*
 * Provides static helpers grouped by concern. ChangeToolBox turns loosely typed values into
 * strings, numbers, dates, GUIDs and full- or half-width text, and returns a default instead of
 * throwing. IntToolBox and DatetimeToolBox build random numbers and date strings. ControlToolBox
 * moves CheckBoxList selections to and from separated strings and renders controls to HTML.
 * FileToolBox writes tables as quoted CSV to a temp file, a string or the current HTTP response,
 * and reads, writes and copies files. No state is kept between calls; every method works only on
 * its arguments, the clock, the file system or HttpContext.Current.
 */
using System;
using System.Data;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using System.Web.UI;
using System.Data.OleDb;
using System.IO;
using System.Web;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Text;

namespace CoreClassLibrary
{
    /// <summary>
    /// Each nested class inherits one helper class, so its static members can be called through the
    /// ToolBox name, as DatetimeToolBox does with ToolBox.Change.ToInt. Inside ToolBox the nested
    /// names String and DateTime take the place of System.String and System.DateTime.
    /// </summary>
    public sealed class ToolBox
    {
        public ToolBox() { }

        public sealed class Change : ChangeToolBox { }
        public sealed class String : StringToolBox { }
        public sealed class Int : IntToolBox { }
        public sealed class DateTime : DatetimeToolBox { }
        public sealed class Control : ControlToolBox { }
        public sealed class File : FileToolBox { }
        public sealed class Image : ImageToolBox { }
        public sealed class Script : ScriptToolBox { }
        public sealed class Data : DataToolBox { }
    }

    /// <summary>
    /// Every converter returns a fixed default (empty string, zero, false, DateTime.MinValue or new
    /// Guid()) for null or unparsable input instead of throwing, so a default result may come from
    /// either a real value or a failed parse.
    /// </summary>
    public class ChangeToolBox
    {
        /// <summary>
        /// 資料型別轉型
        /// </summary>
        /// <param name="o">要轉型的值</param>
        public static string ToString(object o)
        {
            // Trimming means padded values come back without leading or trailing spaces; DBNull
            // gives an empty string through its own ToString, which the CSV writers below rely on.
            if (o == null)
                return "";
            else
                return o.ToString().Trim();
        }

        /// <summary>
        /// 資料型別轉型
        /// </summary>
        /// <param name="o">要轉型的值</param>
        public static DateTime ToDateTime(object o)
        {
            if (o == null)
                return DateTime.MinValue;
            else
                try
                {
                    // Parsing uses the current culture, so the accepted day and month order
                    // depends on the server's regional settings. Any parse failure lands in the
                    // catch and yields DateTime.MinValue.
                    return DateTime.Parse(o.ToString().Trim());
                }
                catch
                {
                    return DateTime.MinValue;
                }
        }

        /// <summary>
        /// 資料型別轉型
        /// </summary>
        /// <param name="y">年</param>
        /// <param name="m">月</param>
        /// <param name="d">日</param>
        public static DateTime ToDateTime(string y, string m, string d)
        {
            // ToInt turns each non-numeric part into 0, so a month of "abc" becomes month 0 and
            // the joined text fails to parse, returning DateTime.MinValue. An impossible month
            // such as 13 fails the same way.
            if (y == null || m == null || d == null) return DateTime.MinValue;
            try
            {
                int yy = ToInt(y);
                int mm = ToInt(m);
                int dd = ToInt(d);
                try
                {
                    // The parts are joined with slashes in year/month/day order before parsing, so
                    // leading zeros do not matter: "07" becomes 7.
                    return DateTime.Parse(yy.ToString() + "/" + mm.ToString() + "/" + dd.ToString());
                }
                catch
                {
                    return DateTime.MinValue;
                }
            }
            catch
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// 資料型別轉型 by 1byte Int
        /// </summary>
        /// <param name="o">要轉型的值</param>
        public static byte ToByte(object o)
        {
            if (o == null)
                return 0;
            else
                try
                {
                    // Parse fails for fractions, blanks and values outside 0 to 255, such as
                    // "300", and each failure returns 0.
                    return byte.Parse(o.ToString());
                }
                catch { return 0; }
        }

        /// <summary>
        /// 資料型別轉型 by 2byte Int
        /// </summary>
        /// <param name="o">要轉型的值</param>
        public static Int16 ToShort(object o)
        {
            if (o == null)
                return 0;
            else
                try
                {
                    // Accepts -32768 to 32767; "40000" overflows inside Parse, is caught, and
                    // returns 0.
                    return Int16.Parse(o.ToString());
                }
                catch { return 0; }
        }
        /// <summary>
        /// 資料型別轉型 by 4byte Int
        /// </summary>
        /// <param name="o">要轉型的值</param>
        public static Int32 ToInt(object o)
        {
            if (o == null)
                return 0;
            else
                try
                {
                    // A decimal point makes Int32.Parse fail, so "1.5" returns 0 rather than 1;
                    // GetTotalMinutes cuts the fraction off before calling this.
                    return Int32.Parse(o.ToString());
                }
                catch { return 0; }
        }
        /// <summary>
        /// 資料型別轉型 by 8byte Int
        /// </summary>
        /// <param name="o">要轉型的值</param>
        public static long ToLong(object o)
        {
            if (o == null)
                return 0;
            else
                try
                {
                    // Overflow beyond the 64-bit range returns 0, like any other parse error.
                    return Int64.Parse(o.ToString());
                }
                catch { return 0; }
        }

        /// <summary>
        /// 資料型別轉型 by Double
        /// </summary>
        /// <param name="o">要轉型的值</param>
        public static double ToDouble(object o)
        {
            if (o == null)
                return 0;
            else
                try
                {
                    // Uses the current culture's decimal separator; unparsable text returns 0.
                    return double.Parse(o.ToString());
                }
                catch { return 0; }
        }

        /// <summary>
        /// 資料型別轉型 by Decimal
        /// </summary>
        /// <param name="o">要轉型的值</param>
        public static Decimal ToDecimal(object o)
        {
            if (o == null)
                return 0;
            else
                try
                {
                    return Decimal.Parse(o.ToString());
                }
                catch { return 0; }
        }

        /// <summary>
        /// 資料型別轉型 by Boolean
        /// </summary>
        /// <param name="o">要轉型的值</param>
        public static Boolean ToBool(object o)
        {
            if (o == null)
                return false;
            else
                try
                {
                    // Boolean.Parse accepts only the words true and false, in any letter case, so
                    // "1" or "yes" returns false.
                    return Boolean.Parse(o.ToString());
                }
                catch { return false; }
        }

        /// <summary>
        /// 資料型別轉型 by HttpAdd
        /// </summary>
        /// <param name="o">要轉型的值</param>
        public static string ToHttp(object o)
        {
            if (o == null)
                return "";
            else
            {
                string str;
                str = o.ToString().Trim();
                // Blank or whitespace-only input returns empty text instead of a bare prefix.
                if (str.Length == 0) return "";
                if (str.IndexOf("http://", 0, str.Length - 1) == -1 && str.IndexOf("https://", 0, str.Length - 1) == -1)
                {
                    str = str.Insert(0, "http://");
                }
                return str;
            }
        }

        /// <summary>
        /// 資料型別轉型 By Guid
        /// </summary>
        /// <param name="o">要轉型的值</param>
        public static Guid ToGuid(object o)
        {
            if (o == null)
                return new Guid();
            else
                try
                {
                    // The Guid constructor accepts the standard text forms, such as 32 hex digits
                    // with or without hyphens and braces; anything else is caught and returns new
                    // Guid().
                    return new Guid(o.ToString());
                }
                catch { return new Guid(); }
        }

        /// <summary>
        /// 字串由半形改成全形
        /// </summary>
        /// <param name="input">要改變的字串</param>
        public static string ToSDC(string input)
        {
            // A null input throws at ToCharArray.
            char[] chArray = input.ToCharArray();
            for (int i = 0; i < chArray.Length; i++)
            {
                // Every visible character from 0x21 to 0x7E moves up by 0xFEE0 into the full-width
                // block: 'A' (0x41) becomes 0xFF21 and '1' (0x31) becomes 0xFF11. Control
                // characters such as tabs and line breaks, and characters at or above 0x7F,
                // including Chinese text, are left as they are.
                if (chArray[i] == ' ')
                {
                    // U+3000 is the ideographic space, the full-width counterpart of an ASCII
                    // space.
                    chArray[i] = (char)0x3000;
                }
                else if (chArray[i] > 0x20 && chArray[i] < 0x7f)
                    chArray[i] = ((char)(chArray[i] + 0xfee0));
            }
            return new string(chArray);
        }

        /// <summary>
        /// 字串由全形轉成半形
        /// </summary>
        /// <param name="input">要改變的字串</param>
        public static string ToDSC(string input)
        {
            char[] chArray = input.ToCharArray();
            for (int i = 0; i < chArray.Length; i++)
            {
                // This is the reverse mapping: U+3000 becomes a plain space, and 0xFF01 to 0xFF5E
                // move down by 0xFEE0, so 0xFF21 returns to 'A' (0x41). Everything else is kept.
                if (chArray[i] == 0x3000)
                {
                    chArray[i] = ' ';
                }
                else if (chArray[i] > 0xff00 && chArray[i] < 0xff5f)
                    chArray[i] = ((char)(chArray[i] - 0xfee0));
            }
            return new string(chArray);
        }
    }

    /// <summary>
    /// 整數功能擴充
    /// </summary>
    public class IntToolBox
    {
        /// <summary>
        /// 取亂數時間差不會太大
        /// </summary>
        /// <param name="MinValue">最小值</param>
        /// <param name="MaxValue">最大值</param>
        /// <param name="RandomKey">亂數鍵值</param>
        public static int GetRandom(int MinValue, int MaxValue, int RandomKey)
        {
            // Two rounded multiples of RandomKey are added to give each key its own seed offset.
            // For key 2, 626.666 rounds to 627 and 742.666 to 743, giving iKey 1370.
            int iKey = (System.Convert.ToInt32(RandomKey * 313.333) + System.Convert.ToInt32(RandomKey * 371.333));
            // The tick count is cast to int before dividing, which keeps only its low 32 bits. The
            // result is complemented and offset by iKey, so calls made at the same moment with
            // different keys get different seeds.
            Random rd1 = new Random(~((int)System.DateTime.Now.Ticks / 10000) - iKey);

            // The first generator's output seeds a second one, whose next value is returned.
            // Adding 1 to MaxValue makes the range inclusive, so bounds 1 and 6 can yield any of 1
            // through 6.
            Random rd = new Random(rd1.Next());
            return rd.Next(MinValue, MaxValue + 1);
        }

        /// <summary>
        /// 取亂數時間差不會太大
        /// </summary>
        /// <param name="MinValue">最小值</param>
        /// <param name="MaxValue">最大值</param>
        /// <param name="Seed">亂數種子</param>
        /// <param name="No">產生亂數號碼</param>
        public static int GetRandom(int MinValue, int MaxValue, int Seed, int No)
        {
            // A fixed seed always produces the same sequence, so the same Seed and No always give
            // the same result.
            Random myRandom = new Random(Seed);
            int result = 0;
            // The loop draws No values and keeps the last, which returns the No-th value of the
            // sequence; No of 0 or less returns 0.
            for (int i = 0; i < No; i++)
            {
                result = myRandom.Next(MinValue, MaxValue + 1);
            }
            return result;
        }
    }

    /// <summary>
    /// 日期功能擴充
    /// </summary>
    public class DatetimeToolBox
    {
        /// <summary>
        /// 日期格式
        /// </summary>
        public enum DateTimeMode
        {
            /// <summary>
            /// Members start at 1, so the default value 0 is not a named mode, and strFormat maps
            /// it to yyyy-MM-dd.
            /// </summary>
            yyMMdd = 1,
            yyyyMMdd = 2,
            yyyy_MM_dd = 3,
            yyyy年MM月dd日 = 4,
            yyyy_MM_dd_HH_mm_ss = 5
        }

        /// <summary>
        /// 取得日期格式字串
        /// </summary>
        /// <param name="Mod">轉成日期的格式</param>
        private static string strFormat(DateTimeMode Mod)
        {
            string str = "";

            switch (Mod)
            {
                case DateTimeMode.yyMMdd:
                    str = "yyMMdd";
                    break;
                case DateTimeMode.yyyyMMdd:
                    str = "yyyyMMdd";
                    break;
                case DateTimeMode.yyyy_MM_dd:
                    str = "yyyy-MM-dd";
                    break;
                case DateTimeMode.yyyy年MM月dd日:
                    str = "yyyy年MM月dd日";
                    break;
                case DateTimeMode.yyyy_MM_dd_HH_mm_ss:
                    str = "yyyy-MM-dd HH:mm:ss";
                    break;
                // Any value outside the enum, including 0, falls back to yyyy-MM-dd.
                default:
                    str = "yyyy-MM-dd";
                    break;
            }
            return str;
        }

        /// <summary>
        /// 將日期格式轉成 字串
        /// </summary>
        /// <param name="Mod">轉成日期的格式</param>
        /// <param name="dateTime">日期格式</param>
        public static string strDateFormat(DateTimeMode Mod, DateTime dateTime)
        {
            // The pattern from strFormat is applied with the current culture's formatting rules.
            return dateTime.ToString(strFormat(Mod));
        }

        /// <summary>
        /// 取得今天的日期與星期字串
        /// </summary>
        public static string GetRocDate()
        {
            // The weekday comes from passing DateOfWeek the same day as yyyyMMdd. The &nbsp;
            // entities render as spaces only when the text is output as HTML.
            return DateTime.Now.ToString("yyyy") + "年" + DateTime.Now.ToString("MM") + "月" + DateTime.Now.ToString("dd") + "日&nbsp;(" + DateOfWeek(DateTime.Now.ToString("yyyyMMdd")) + ")&nbsp;";
        }

        /// <summary>
        /// 日期格式去得星期串
        /// </summary>
        /// <param name="str">日期格式 yyyyMMdd</param>
        public static string DateOfWeek(string str)
        {
            DateTime dt;
            int year;
            int month;
            int day;
            try
            {
                // The string must start with eight characters laid out as yyyyMMdd, and anything
                // after them is ignored. A shorter string throws in Substring, non-digits throw in
                // int.Parse, and an impossible day throws in the DateTime constructor; all three
                // return the fixed error message instead of a weekday.
                year = int.Parse(str.Substring(0, 4));
                month = int.Parse(str.Substring(4, 2));
                day = int.Parse(str.Substring(6, 2));
                dt = new DateTime(year, month, day);
            }
            catch
            {
                return "日期格式錯誤";
            }
            string strDayOfWeek = null;

            // Each DayOfWeek value maps to one Chinese character, from 一 for Monday to 日 for
            // Sunday. All seven values are covered, so the null initial value is never returned.
            switch (dt.DayOfWeek)
            {
                case DayOfWeek.Monday:
                    strDayOfWeek = "一";
                    break;

                case DayOfWeek.Tuesday:
                    strDayOfWeek = "二";
                    break;

                case DayOfWeek.Wednesday:
                    strDayOfWeek = "三";
                    break;

                case DayOfWeek.Thursday:
                    strDayOfWeek = "四";
                    break;

                case DayOfWeek.Friday:
                    strDayOfWeek = "五";
                    break;

                case DayOfWeek.Saturday:
                    strDayOfWeek = "六";
                    break;

                case DayOfWeek.Sunday:
                    strDayOfWeek = "日";
                    break;
            }
            return strDayOfWeek;
        }

        /// <summary>
        /// 得到一個月的第一天 現在日期的月份
        /// </summary>
        public static DateTime GetFirstDayOfMonth()
        {
            return GetFirstDayOfMonth(DateTime.Now);
        }

        /// <summary>
        /// 得到一個月的最後一天 現在日期的月份
        /// </summary>
        public static DateTime GetLastDayOfMonth()
        {
            return GetLastDayOfMonth(DateTime.Now);
        }

        /// <summary>
        /// 得到一個月的第一天
        /// </summary>
        /// <param name="someday">設定月份</param>
        public static DateTime GetFirstDayOfMonth(DateTime someday)
        {
            // Subtracting Day - 1 days keeps the time of day: the 15th at 10:30 becomes the 1st at
            // 10:30.
            DateTime FirstDayOfMonth = someday.AddDays(1 - someday.Day);
            return FirstDayOfMonth;
        }

        /// <summary>
        /// 得到一個月的最後一天
        /// </summary>
        /// <param name="someday">設定月份</param>
        public static DateTime GetLastDayOfMonth(DateTime someday)
        {
            // Adding the days left in the month moves to its last day with the time unchanged: in
            // a 30-day month the 10th moves forward 20 days to the 30th. DaysInMonth accounts for
            // leap-year Februaries.
            int days = DateTime.DaysInMonth(someday.Year, someday.Month);
            DateTime LastDayOfMonth = someday.AddDays(days - someday.Day);
            return LastDayOfMonth;
        }

        /// <summary>
        /// 得到目前時間是今天第幾分鐘
        /// </summary>
        public static int GetTotalMinutes()
        {
            // TotalMinutes is fractional, such as 754.5 at 12:34:30. Only its whole part is
            // converted, giving 754.
            string str = ((int)System.DateTime.Now.TimeOfDay.TotalMinutes).ToString();
            return ToolBox.Change.ToInt(str);
        }

    }

    /// <summary>
    /// WebFrom控制項功能擴充
    /// </summary>
    public class ControlToolBox
    {
        /// <summary>
        /// 設定CheckBoxList顯示值
        /// </summary>
        /// <param name="CBL">CheckBoxList 控制項</param>
        /// <param name="SelectedStr">分割字串 , 用逗號分割</param>
        public static void SetCBLValue(CheckBoxList CBL, string SelectedStr)
        {
            // All items are cleared first, so any item not named in SelectedStr ends up unselected
            // even if it was selected before.
            foreach (ListItem CBLi in CBL.Items)
            {
                CBLi.Selected = false;
            }
            // Each comma-separated token is compared with every item value, ignoring case, but
            // tokens are not trimmed, so "a, b" does not match b. Duplicate tokens are harmless,
            // tokens that match no item are ignored, and several items sharing a value are all
            // selected. An empty string yields one empty token, which selects only items whose
            // value is empty.
            foreach (string _Selected in SelectedStr.Split(','))
            {
                foreach (ListItem CBLi in CBL.Items)
                {
                    if (CBLi.Value.ToUpper() == _Selected.ToUpper())
                    {
                        CBLi.Selected = true;
                    }
                }
            }
        }

        /// <summary>
        /// 取得CheckBoxList顯示值
        /// </summary>
        /// <param name="CBL">CheckBoxList 控制項</param>
        public static string GetCBLValue(CheckBoxList CBL)
        {
            string str = "";
            foreach (ListItem CBLi in CBL.Items)
            {
                if (CBLi.Selected)
                {
                    str = str + CBLi.Value + ",";
                }
            }
            // The trailing comma is removed, so selecting a and b gives "a,b", the format the
            // comma overload of SetCBLValue reads back. Nothing selected gives an empty string.
            if (str != "")
            {
                str = str.Substring(0, str.Length - 1);
            }
            return str;
        }

        /// <summary>
        /// 設定CheckBoxList顯示值
        /// </summary>
        /// <param name="checkList">CheckBoxList 控制項</param>
        /// <param name="selval">分割字串 , 用separator分割</param>
        /// <param name="separator">分割符號</param>
        public static string SetCBLValue(CheckBoxList checkList, string selval, string separator)
        {
            // Wrapping the list in separators lets each item match only as a whole token. "a,bc"
            // with "," becomes ",a,bc,", and ",b," is not found there even though b appears inside
            // bc.
            selval = separator + selval + separator;
            for (int i = 0; i < checkList.Items.Count; i++)
            {
                // Every item is cleared before it is tested, so only listed values stay selected.
                checkList.Items[i].Selected = false;
                string val = separator + checkList.Items[i].Value + separator;

                if (selval.IndexOf(val) != -1)
                {
                    checkList.Items[i].Selected = true;
                    // Each matched token is removed, all of its occurrences at once, leaving only
                    // the tokens that matched no item: ",a,x," after item a becomes ",x,".
                    selval = selval.Replace(val, separator);

                    // Removing the last token shrinks the text to a single separator. Doubling it
                    // keeps the final Substring from running on a one-character string, so ",a,"
                    // ends as "" instead of throwing.
                    if (selval == separator)
                    {
                        selval += separator;
                    }
                }
            }
            // Stripping one outer separator from each end returns the unmatched tokens. "a,x"
            // against items a and b selects a and returns "x"; if every token matched, the result
            // is an empty string.
            selval = selval.Substring(separator.Length, selval.Length - 2 * separator.Length);
            return selval;
        }

        /// <summary>
        /// 取得CheckBoxList顯示值
        /// </summary>
        /// <param name="checkList">CheckBoxList 控制項</param>
        /// <param name="separator">分割符號</param>
        public static string GetCBLValue(CheckBoxList checkList, string separator)
        {
            string str = "";
            for (int i = 0; i < checkList.Items.Count; i++)
            {
                if (checkList.Items[i].Selected)
                    str = str + checkList.Items[i].Value + separator;
            }
            // Unlike the comma overload, every value is followed by the separator, including the
            // last: a and b give "a,b,".
            return str;
        }

        /// <summary>
        /// 塞頁面得HTML
        /// </summary>
        public static string RenderHTML(System.Web.UI.Control obj)
        {
            if (obj == null) return "";
            // The control writes its markup through an HtmlTextWriter into a StringWriter backed
            // by builder, so builder holds the HTML once RenderControl returns.
            StringBuilder builder = new StringBuilder();
            StringWriter sw = new StringWriter(builder);
            HtmlTextWriter h = new HtmlTextWriter(sw);
            obj.RenderControl(h);
            sw.Close();
            h.Close();
            return builder.ToString();
        }


    }

    /// <summary>
    /// 檔案功能擴充
    /// </summary>
    public class FileToolBox
    {
        /// <summary>
        /// 將DataTable的內容塞到檔案裡
        /// </summary>
        public static string GetDataTableToCSV_FilePath(DataTable UserSearchDT)
        {
            // The file goes to the process temp folder and is named from the current time to the
            // second and a new Guid, so two exports in the same second get files of their own.
            // The file is not deleted here; the caller gets its path.
            string FilePath = Path.GetTempPath() + DateTime.Now.ToString("yyyyMMddHHmmss") + "_" + Guid.NewGuid().ToString("N") + ".csv";
            StreamWriter sw = new StreamWriter(FilePath, false, Encoding.GetEncoding(950)); //big5的950

            string out_str = null;
            foreach (DataColumn dc in UserSearchDT.Columns)
            {
                out_str = out_str + "\"" + dc.ColumnName + "\",";
            }
            // With no columns, out_str stays null and the header is written as an empty line.
            if (out_str != null) out_str = out_str.Substring(0, out_str.Length - 1);

            sw.WriteLine(out_str);

            foreach (DataRow dr in UserSearchDT.Rows)
            {
                out_str = null;
                foreach (DataColumn dc in UserSearchDT.Columns)
                {
                    // Each cell goes through ChangeToolBox.ToString, so null and DBNull become
                    // empty and values are trimmed. Inner double quotes turn into single quotes so
                    // the surrounding quotes stay balanced; commas inside a cell stay within its
                    // quotes.
                    out_str = out_str + "\"" + ChangeToolBox.ToString(dr[dc.ColumnName]).Replace("\"", "'") + "\",";
                }
                out_str = out_str.Substring(0, out_str.Length - 1);
                sw.WriteLine(out_str);
            }

            // Close flushes the buffered text, so the path is returned only after the file is
            // fully written.
            sw.Close();

            return FilePath;
        }

        /// <summary>
        /// 將DataTable的內容塞到CSV的字串
        /// </summary>
        public static string GenCSVFileContent(DataTable dt)
        {
            StringBuilder builder = new StringBuilder();
            // Uses the same quoting rules as GetDataTableToCSV_FilePath, but builds the text in
            // memory and reads cells by column index. A table with no columns yields no lines at
            // all.
            StringWriter sw = new StringWriter(builder);

            //"項次","日期","班級","姓名"
            string out_str = "";
            foreach (DataColumn dc in dt.Columns)
            {
                out_str = out_str + "\"" + dc.ColumnName + "\",";
            }
            if (out_str != "") sw.WriteLine(out_str.Substring(0, out_str.Length - 1));

            foreach (DataRow dr in dt.Rows)
            {
                out_str = "";
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    out_str = out_str + "\"" + ChangeToolBox.ToString(dr[i]).Replace("\"", "'") + "\",";
                }

                if (out_str != "") sw.WriteLine(out_str.Substring(0, out_str.Length - 1));
            }
            sw.Close();

            // Closing the StringWriter leaves builder readable, so its text can still be returned.
            return builder.ToString();
        }

        /// <summary>
        /// 將DataTable的內容塞到檔案裡
        /// </summary>
        public static void BindDownloadCSV(DataTable dt, string FileName)
        {


            // Buffering holds the output on the server so the headers set below can still be sent,
            // and ClearHeaders drops any headers set earlier in the request.
            System.Web.HttpContext.Current.Response.Buffer = true;
            System.Web.HttpContext.Current.Response.ClearHeaders();


            // The body is encoded as Big5 and sent with a spreadsheet content type.
            // Content-Disposition attachment makes the browser save it under FileName instead of
            // showing it.
            System.Web.HttpContext.Current.Response.ContentEncoding = System.Text.Encoding.GetEncoding("big5");
            System.Web.HttpContext.Current.Response.ContentType = "application/vnd.ms-excel";
            System.Web.HttpContext.Current.Response.AddHeader("Content-Disposition", string.Format("attachment; filename={0};", FileName));


            System.Web.HttpContext.Current.Response.Write(GenCSVFileContent(dt));
            // Response.End sends the buffered CSV and stops the rest of the page by raising
            // ThreadAbortException, so code after this call in the same request does not run.
            System.Web.HttpContext.Current.Response.End();
        }

        /// <summary>
        /// excel 另存新檔
        /// </summary>
        /// <param name="_HttpContext"></param>
        /// <param name="RepStr"></param>
        /// <param name="filename"></param>
        public static void GetHttpFile(HttpContext _HttpContext, string RepStr, string filename)
        {
            // RepStr is sent unchanged under an Excel content type and an attachment file name.
            // Charset only sets the charset label in the header.
            _HttpContext.Response.ContentType = "application/vnd.ms-excel";
            _HttpContext.Response.AddHeader("Content-Disposition", string.Format("attachment; filename={0};", filename));
            _HttpContext.Response.Charset = "utf-8";

            // The HtmlTextWriter wraps the StringWriter, so after Write the StringWriter holds
            // RepStr, and that text is what reaches the response.
            StringWriter tw = new StringWriter();
            HtmlTextWriter hw = new HtmlTextWriter(tw);
            hw.Write(RepStr);

            _HttpContext.Response.Write(tw.ToString());
            // As in BindDownloadCSV, Response.End ends the request here.
            _HttpContext.Response.End();
        }

        /// <summary>
        /// 讀檔 big5
        /// </summary>
        /// <param name="FileName">檔案位置 and 檔名</param>
        public static string GetFileContent_big5(string FileName)
        {
            StreamReader sr;
            string sContent = null;
            try
            {
                // Code page 950 decodes the file as Big5. On any failure, such as a missing file,
                // the exception's Message is returned in place of the content.
                sr = new StreamReader(FileName, Encoding.GetEncoding(950)); //big5的950
                sContent = sr.ReadToEnd();
                sr.Close();
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            return sContent;
        }

        /// <summary>
        /// 讀檔 utf8
        /// </summary>
        /// <param name="FileName">檔案位置 and 檔名</param>
        public static string GetFileContent_utf8(string FileName)
        {
            StreamReader sr;
            string sContent = null;
            try
            {
                // Works like the Big5 reader but decodes as UTF-8, with the same rule of returning
                // the exception's Message on failure.
                sr = new StreamReader(FileName, Encoding.UTF8);
                sContent = sr.ReadToEnd();
                sr.Close();
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            return sContent;
        }

        /// <summary>
        /// 寫檔
        /// </summary>
        private static bool WriteFile(string FileName, string str)
        {
            StreamWriter sw;
            try
            {
                // Writes str in Big5, replacing any existing file; any failure returns false
                // instead of throwing.
                sw = new StreamWriter(FileName, false, Encoding.GetEncoding(950));//big5的950
                sw.Write(str);
                sw.Close();
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// copy 檔案夾 From A to B
        /// </summary>
        /// <param name="CopyFrom">copy 檔案夾 From</param>
        /// <param name="CopyTo">copy 檔案夾 To</param>
        public static void CopyFiles(string CopyFrom, string CopyTo)
        {
            // A trailing backslash is added so file names can be joined by plain concatenation.
            if (!CopyFrom.EndsWith("\\")) CopyFrom += "\\";
            if (!CopyTo.EndsWith("\\")) CopyTo += "\\";

            // A missing source folder is created, so copying from it copies nothing. The target is
            // created so File.Copy has a folder to write into.
            if (!Directory.Exists(CopyFrom)) Directory.CreateDirectory(CopyFrom);
            if (!Directory.Exists(CopyTo)) Directory.CreateDirectory(CopyTo);

            string[] fileNames = Directory.GetFiles(CopyFrom);
            foreach (string file in fileNames)
            {
                try
                {
                    // Existing files in the target are overwritten. A file that fails to copy is
                    // skipped without notice, and the remaining files continue.
                    System.IO.File.Copy(file, CopyTo + Path.GetFileName(file), true);
                }
                catch { }
            }

            string[] subDirs = Directory.GetDirectories(CopyFrom);
            foreach (string path in subDirs)
            {
                // Each subfolder is copied recursively into a folder of the same name under the
                // target. Path.GetFileName returns that folder name because GetDirectories gives
                // paths without a trailing separator.
                CopyFiles(path, CopyTo + Path.GetFileName(path));
            }
        }
    }
}
