/*
 * Emits script blocks into an ASP.NET response. The Bind methods write directly to the current
 * response, while the Gen methods return the same markup as a string for the caller to place.
 * Messages and URLs pass through JsEncode before going into single-quoted JavaScript strings.
 * JsCode is inserted unchanged.
 */
using System.Text;
using System.Web;

namespace CoreClassLibrary
{
    public class ScriptToolBox
    {
        #region 响应式
        /// <summary>
        /// 绑定自定义JS代码
        /// </summary>
        /// <param name="JsCode">要绑定的JS代码</param>
        public static void BindJsCode(string JsCode)
        {
            string Script = "<script language=JavaScript>{0}</script>";
            HttpContext.Current.Response.Write(string.Format(Script, JsCode));
        }

        /// <summary>
        /// 绑定Alert信息提示框
        /// </summary>
        /// <param name="Msg">要绑定的Alert提示信息</param>
        public static void BindJsMsg(string Msg)
        {
            string Script = "<script language=JavaScript>alert('{0}');</script>";
            HttpContext.Current.Response.Write(string.Format(Script, JsEncode(Msg)));
        }

        /// <summary>
        /// 绑定Alert信息提示框
        /// </summary>
        /// <param name="Msg">要绑定的Alert提示信息</param>
        /// <param name="ChgURL">弹出信息后要跳转的地址</param>
        public static void BindJsMsg(string Msg, string ChgURL)
        {
            // The alert runs first, and the navigation to ChgURL happens once it is dismissed.
            string Script = "<script language=JavaScript>alert('{0}');location.href = '{1}';</script>";
            HttpContext.Current.Response.Write(string.Format(Script, JsEncode(Msg), JsEncode(ChgURL)));
        }

        /// <summary>
        /// 绑定Alert信息提示框
        /// </summary>
        /// <param name="Msg">要绑定的Alert提示信息</param>
        /// <param name="BackPrev">true=后退上一页</param>
        public static void BindJsMsg(string Msg, bool BackPrev)
        {
            string Script = "<script language=JavaScript>alert('{0}');{1}</script>";
            // When BackPrev is false, the second placeholder is filled with an empty string, so
            // only the alert runs.
            if (BackPrev)
                HttpContext.Current.Response.Write(string.Format(Script, JsEncode(Msg), "history.back();"));
            else
                HttpContext.Current.Response.Write(string.Format(Script, JsEncode(Msg), ""));
        }
        #endregion


        #region 生成式
        /// <summary>
        /// 生成绑定自定义JS代码
        /// </summary>
        /// <param name="JsCode">要绑定的JS代码</param>
        /// <returns></returns>
        public static string GenJsCode(string JsCode)
        {
            string Script = "<script language=JavaScript>{0}</script>";
            return string.Format(Script, JsCode);
        }

        /// <summary>
        /// 生成绑定Alert信息提示框
        /// </summary>
        /// <param name="Msg">要绑定的Alert提示信息</param>
        /// <returns></returns>
        public static string GenJsMsg(string Msg)
        {
            string Script = "<script language=JavaScript>alert('{0}');</script>";
            return string.Format(Script, JsEncode(Msg));
        }

        /// <summary>
        /// 生成绑定Alert信息提示框
        /// </summary>
        /// <param name="Msg">要绑定的Alert提示信息</param>
        /// <param name="ChgURL">弹出信息后要跳转的地址</param>
        /// <returns></returns>
        public static string GenJsMsg(string Msg, string ChgURL)
        {
            string Script = "<script language=JavaScript>alert('{0}');location.href = '{1}';</script>";
            return string.Format(Script, JsEncode(Msg), JsEncode(ChgURL));
        }
        #endregion

        /// <summary>
        /// 将文本编码为可放入JS单引号字符串中的内容
        /// </summary>
        private static string JsEncode(string value)
        {
            // Null or empty input gives an empty string, so the alert shows an empty message.
            if (string.IsNullOrEmpty(value)) return string.Empty;
            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                if (c == '\\' || c == '\'' || c == '"' || c == '<' || c == '>' || c == '&'
                    || c < 0x20 || c == '\u2028' || c == '\u2029')
                    sb.AppendFormat("\\u{0:x4}", (int)c);
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
