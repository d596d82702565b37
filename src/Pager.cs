/*
 * Builds an HTML paging bar that links back to the current request URL with only the page
 * parameter changed. Settings come from the constructors and properties. PagerStrHTML first calls
 * Calculate, which clamps the current page, derives the previous and next page numbers and
 * rebuilds the link prefix from the current URL. It then emits the first, previous, page-select,
 * next and last controls according to the three Show flags. Because Calculate reads
 * HttpContext.Current, PagerStrHTML works only inside an ASP.NET request.
 */
using System;
using System.Text;
using System.Linq;
using System.Web;
using System.Net.Mail;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
namespace CoreClassLibrary
{
    /// <summary>
    /// 分页类
    /// </summary>
    public class Pager
    {
        #region css样式
        /// <summary>
        /// div或者span的CssStyle
        /// </summary>
        public string CssClass
        {
            get { return cssClass; }
            set { cssClass = value; }
        }
        #endregion
        #region 是否显示首页和末页
        /// <summary>
        /// 是否显示首页和末页
        /// </summary>
        public bool BoolFirstTolast
        {
            get { return ShowFirstTolast; }
            set { ShowFirstTolast = value; }
        }
        #endregion
        #region 是否显示单页
        /// <summary>
        /// 是否显示单页
        /// </summary>
        public bool BoolSelect
        {
            get { return ShowSelect; }
            set { ShowSelect = value; }
        }
        #endregion
        #region 是否显示上一页和下一页
        /// <summary>
        /// 是否显示上一页和下一页
        /// </summary>
        public bool BoolPrepageToNextpage
        {
            get { return ShowPrepageToNextpage; }
            set { ShowPrepageToNextpage = value; }
        }
        #endregion
        #region 参数
        /// <summary>
        /// 当前页
        /// </summary>
        public int Page
        {
            // Read after PagerStrHTML, this returns the clamped page, because Calculate writes the
            // clamped value back into ipage.
            get { return ipage; }
            set { ipage = value; }
        }
        /// <summary>
        /// 分页大小，及每页显示记录数
        /// </summary>
        public int PageSize
        {
            // Must not be 0, because PageCount divides by it and would throw
            // DivideByZeroException.
            get { return ipagesize; }
            set { ipagesize = value; }
        }
        /// <summary>
        /// 记录总数
        /// </summary>
        public int RecordCount
        {
            get { return irecordcount; }
            set { irecordcount = value; }
        }
        /// <summary>
        /// 总页数
        /// </summary>
        public int PageCount
        {
            get
            {
                // Rounds up and never returns less than 1. For example, 45 records at 20 per page
                // give 45%20=5>0, so 1+2=3 pages; 0 records give 0, which is reported as 1.
                int ipagecount = (irecordcount % ipagesize > 0) ? 1 + irecordcount / ipagesize : irecordcount / ipagesize;
                return (ipagecount > 0) ? ipagecount : 1;
            }
        }
        /// <summary>
        /// 脚本文件
        /// </summary>
        public string ScriptFile
        {
            // Calculate replaces this value on every PagerStrHTML call with the current URL plus
            // its kept query string, so a value set here is not used for the links.
            get { return scriptfile; }
            set { scriptfile = value; }
        }
        #endregion
        #region 成员变量
        private int ipage = 1;
        private int ipagesize = 20;
        private int irecordcount = 0;
        /// <summary>
        /// This cached copy of PageCount, along with prepage and nextpage, is filled by Calculate
        /// and read while the HTML is built.
        /// </summary>
        private int ipagecount = 0;
        private int prepage;
        private int nextpage;
        private string scriptfile = "";
        private string querystring = "";
        private string cssClass = "";
        private bool ShowFirstTolast = true;
        private bool ShowSelect = true;
        private bool ShowPrepageToNextpage = true;
        #endregion
        /// <summary>
        /// 使用构造函数，设置参数
        /// </summary>
        /// <param name="page">当前页</param>
        /// <param name="pagesize">分页大小</param>
        /// <param name="recordcount">记录总数</param>
        public Pager(int page, int pagesize, int recordcount)
        {
            // Values are stored as given; range checks happen only when the bar is rendered.
            ipage = page;
            ipagesize = pagesize;
            irecordcount = recordcount;
        }
        /// <summary>
        /// RecordCount stays 0 until it is set, which gives a single page.
        /// </summary>
        public Pager(int page, int pagesize)
        {
            ipage = page;
            ipagesize = pagesize;
        }
        /// <summary>
        /// 默认构造函数
        /// </summary>
        public Pager()
        {
        }
        #region 进行计算
        /// <summary>
        /// Must run before any HTML is built, because the links read ipagecount, prepage, nextpage
        /// and scriptfile, which this method sets.
        /// </summary>
        private void Calculate()
        {
            //得到总页数
            ipagecount = PageCount;
            //确定当前显示页是否有效？？？
            ipage = ipage > ipagecount ? ipagecount : ipage;
            // Clamping is done against the page count first and against 1 second. For example,
            // page 7 with 3 pages becomes 3, and a page of 0 or below becomes 1.
            ipage = ipage < 1 ? 1 : ipage;
            //求上一页和下一页，进行页面传值
            prepage = ipage - 1 < 1 ? 1 : ipage - 1;
            // At the ends the neighbours point at the page itself: page 1 gives prepage 1, and the
            // last page gives a nextpage equal to the page count.
            nextpage = ipage + 1 > ipagecount ? ipagecount : ipage + 1;
            //求得当前请求的URL
            string applicationpath = HttpContext.Current.Request.Url.ToString();
            string[] source = applicationpath.Split('?');
            querystring = "";
            // Only a URL with exactly one '?' has its query string rebuilt; otherwise the full URL
            // is kept as the prefix and '?' is appended.
            if (source.Length == 2)
            {
                //分离querystring和scriptfile
                scriptfile = source[0];
                string[] paramarray = source[1].Split('&');
                string[] keyvalue = null;
                foreach (string param in paramarray)
                {
                    // A '&' is added before the next pair once the kept text is longer than two
                    // characters and does not already end in '&'. For ...?type=a&page=3, the loop
                    // keeps type=a, adds '&' while handling page=3, then skips page=3, giving
                    // type=a&.
                    querystring = (querystring.Length > 2 && param.Length > 0 && !querystring.EndsWith("&")) ? querystring + "&" : querystring;
                    // The page pair is dropped case-insensitively so each link can append its own.
                    // Each kept key and value is URL-encoded again, and a key without '=' gets an
                    // empty value.
                    if (!param.ToLower().StartsWith("page="))
                    {
                        //除了page=键值对不要，其余的都要
                        keyvalue = param.Split('=');
                        querystring += System.Web.HttpUtility.UrlEncode(keyvalue[0]) + "=" + System.Web.HttpUtility.UrlEncode(keyvalue.Length > 1 ? keyvalue[1] : "");
                    }
                }
            }
            else
            {
                scriptfile = HttpContext.Current.Request.Url.ToString();
            }
            if (querystring.Length > 0)
            {
                // The prefix always ends in '?' or '&', so every link only has to append page=N;
                // in the example above, the prefix is the URL path followed by ?type=a&.
                scriptfile = scriptfile + "?" + (querystring.EndsWith("&") ? querystring : querystring + "&");
            }
            else
            {
                scriptfile += "?";
            }
        }
        #endregion
        /// <summary>
        /// 输出分页条
        /// </summary>
        /// <returns></returns>
        public string PagerStrHTML()
        {
            Calculate();
            StringBuilder sbpagerstr = new StringBuilder();
            // A non-blank CssClass wraps the whole bar in a span with that class.
            if (cssClass.Trim().Length != 0)
            {
                sbpagerstr.Append("<span class =\"");
                sbpagerstr.Append(cssClass);
                sbpagerstr.Append("\">");
            }

            if (ShowFirstTolast)
            {

                sbpagerstr.Append("<a href=\"");
                // The prefix is attribute-encoded, so quotes or angle brackets in the URL cannot
                // end the href value.
                sbpagerstr.Append(HttpUtility.HtmlAttributeEncode(ScriptFile));
                sbpagerstr.Append("page=1\">");
                sbpagerstr.Append("首頁");
                sbpagerstr.Append("</a>");
                sbpagerstr.Append("&nbsp;&nbsp;");
            }
            if (ShowPrepageToNextpage)
            {

                sbpagerstr.Append("<a href=\"");
                sbpagerstr.Append(HttpUtility.HtmlAttributeEncode(ScriptFile));
                sbpagerstr.Append("page=");
                sbpagerstr.Append(prepage);
                sbpagerstr.Append("\">");
                sbpagerstr.Append("上一頁");
                sbpagerstr.Append("</a>");
                sbpagerstr.Append("&nbsp;&nbsp;");
            }
            if (ShowSelect)
            {
                sbpagerstr.Append("第");
                sbpagerstr.Append("<select name=\"selectPage\"  id=\"select2\" onchange =\"");
                sbpagerstr.Append("javascript:location.href ='");
                // Inside the onchange handler the prefix is encoded first as a JavaScript string
                // and then as an HTML attribute, matching the two contexts it passes through. The
                // selected option's value is appended when the handler runs.
                sbpagerstr.Append(HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(ScriptFile)));
                sbpagerstr.Append("page='+ this.value");
                sbpagerstr.Append("\">");
                if (ipagecount != 0)
                {
                    // Writes one option per page from 1 to the page count, marking the clamped
                    // current page as selected.
                    for (int i = 0; i < ipagecount; i++)
                    {
                        if (i + 1 == ipage)
                        {
                            sbpagerstr.Append("<option value=\"");
                            sbpagerstr.Append((i + 1).ToString());
                            sbpagerstr.Append("\" selected =selected  >");
                        }
                        else
                        {
                            sbpagerstr.Append("<option value=\"");
                            sbpagerstr.Append((i + 1).ToString());
                            sbpagerstr.Append("\">");
                        }
                        sbpagerstr.Append(i + 1);
                        sbpagerstr.Append("</option>");
                    }
                }
                else
                {
                    sbpagerstr.Append("<option value=\"");
                    sbpagerstr.Append(1);
                    sbpagerstr.Append("\" selected =selected  >");
                    sbpagerstr.Append(1);
                    sbpagerstr.Append("</option>");
                }

                sbpagerstr.Append("</select>");
                sbpagerstr.Append("頁&nbsp;&nbsp;");

            }
            if (ShowPrepageToNextpage)
            {
                sbpagerstr.Append("<a href=\"");
                sbpagerstr.Append(HttpUtility.HtmlAttributeEncode(ScriptFile));
                sbpagerstr.Append("page=");
                sbpagerstr.Append(nextpage);
                sbpagerstr.Append("\">");
                sbpagerstr.Append("下一頁");
                sbpagerstr.Append("</a>");
                sbpagerstr.Append("&nbsp;&nbsp;");
            }
            if (ShowFirstTolast)
            {
                sbpagerstr.Append("<a href=\"");
                sbpagerstr.Append(HttpUtility.HtmlAttributeEncode(ScriptFile));
                sbpagerstr.Append("page=");
                // The last link points at the cached page count, which is at least 1.
                sbpagerstr.Append(ipagecount);
                sbpagerstr.Append("\">");
                sbpagerstr.Append("末頁");
                sbpagerstr.Append("</a>");
                sbpagerstr.Append("&nbsp;&nbsp;&nbsp;&nbsp;");
            }
            if (cssClass.Trim().Length != 0)
            {
                sbpagerstr.Append("</span>");
            }
            return sbpagerstr.ToString();
        }
    }
}
