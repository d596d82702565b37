/*
 * Drives the web-facing helpers through jobs.ashx on the running TestSite, with one query string
 * per job. The tests check headers, bodies and files written under the site folder. All facts in
 * the class share one TestSite, so its cookie container, and with it the session, carries across
 * requests. The captcha test depends on this, reading the stored code with a second request.
 * TestSite.Body reads each body and disposes its response, and bodies are decoded as UTF-8 unless
 * a test needs code page 950.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using NPOI.HSSF.UserModel;
using Xunit;

namespace CoreClassLibrary.Tests
{
    /// <summary>
    /// The jobs that answer through HttpContext.Current, run in a real ASP.NET application.
    /// </summary>
    public class SiteTests : IClassFixture<TestSite>
    {
        /// <summary>
        /// Supplied by the class fixture, so the host process, port and folder stay the same for
        /// every fact in the class.
        /// </summary>
        private readonly TestSite site;

        public SiteTests(TestSite site)
        {
            this.site = site;
        }

        /// <summary>
        /// Fetches one job and decodes its whole body, with UTF-8 as the default.
        /// </summary>
        private string Text(string query, Encoding encoding = null)
        {
            return (encoding ?? Encoding.UTF8).GetString(TestSite.Body(site.Get(query)));
        }

        [Fact]
        public void BindDownloadCSV_SendsBig5CsvAsAttachment()
        {
            HttpWebResponse response = site.Get("job=csv");
            Assert.Equal("application/vnd.ms-excel", response.ContentType.Split(';')[0]);
            Assert.Equal("attachment; filename=people.csv;", response.Headers["Content-Disposition"]);
            // The CSV is encoded in code page 950; UTF-8 decoding would garble the Chinese header
            // and name.
            string csv = Encoding.GetEncoding(950).GetString(TestSite.Body(response));
            // Splitting on CR and LF with empty entries dropped makes the check independent of the
            // line ending.
            Assert.Equal(new[] { "\"姓名\",\"note\"", "\"陳大文\",\"say 'hi', then go\"", "\"Amy\",\"\"" },
                csv.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
        }

        [Fact]
        public void GetHttpFile_SendsTheTextAsExcelAttachment()
        {
            HttpWebResponse response = site.Get("job=httpfile&text=" + Uri.EscapeDataString("名稱\t值"));
            Assert.Equal("attachment; filename=report.xls;", response.Headers["Content-Disposition"]);
            // Unlike the CSV job, this one declares a UTF-8 charset, and the body decodes as
            // UTF-8.
            Assert.Equal("application/vnd.ms-excel; charset=utf-8", response.ContentType);
            Assert.Equal("名稱\t值", Encoding.UTF8.GetString(TestSite.Body(response)));
        }

        [Fact]
        public void BindJs_WritesScriptsIntoTheResponse()
        {
            Assert.Equal("<script language=JavaScript>var a = 1;</script>", Text("job=jscode&code=" + Uri.EscapeDataString("var a = 1;")));
            Assert.Equal("<script language=JavaScript>alert('it\\u0027s');</script>", Text("job=jsmsg&msg=it's"));
            Assert.Equal("<script language=JavaScript>alert('ok');location.href = 'a.aspx?x=1\\u0026y=2';</script>",
                Text("job=jsmsg&msg=ok&url=" + Uri.EscapeDataString("a.aspx?x=1&y=2")));
            // back=true appends history.back(), while back=false adds nothing after the alert.
            Assert.Equal("<script language=JavaScript>alert('ok');history.back();</script>", Text("job=jsmsg&msg=ok&back=true"));
            Assert.Equal("<script language=JavaScript>alert('ok');</script>", Text("job=jsmsg&msg=ok&back=false"));
        }

        /// <summary>
        /// Rendering a control outside a site makes Mono read configuration as a site's, so it runs here.
        /// </summary>
        [Fact]
        public void RenderHTML_GivesTheControlsMarkup()
        {
            // Text that already holds &amp; is rendered unchanged, not encoded a second time.
            Assert.Equal("<span id=\"note\">Hi &amp; bye</span>||", Text("job=render&text=" + Uri.EscapeDataString("Hi &amp; bye")));
        }

        [Fact]
        public void PagerStrHTML_LinksKeepTheOtherQueryValues()
        {
            // 95 records end at page 10, which implies 10 per page. Page 3 links back to 2 and on
            // to 4, and each link repeats the other query values, with the space as + and & as
            // &amp;.
            string html = Text("job=pager&records=95&keyword=a%20b&page=3");
            string link = "href=\"http://127.0.0.1:" + site.Port + "/jobs.ashx?job=pager&amp;records=95&amp;keyword=a+b&amp;page=";
            Assert.Contains(link + "1\">首頁</a>", html);
            Assert.Contains(link + "2\">上一頁</a>", html);
            Assert.Contains(link + "4\">下一頁</a>", html);
            Assert.Contains(link + "10\">末頁</a>", html);
            Assert.Contains("<option value=\"3\" selected =selected  >3</option>", html);
            Assert.Contains("<option value=\"10\">10</option></select>", html);
            // The body holds the pager twice, separated by |, and both copies must be identical.
            string[] twice = html.Split('|');
            Assert.Equal(twice[0], twice[1]);
        }

        [Fact]
        public void PagerStrHTML_EncodesTheAddressForItsAttributes()
        {
            string html = Encoding.UTF8.GetString(TestSite.Body(site.Get("job=pager&records=95&page=3", "jobs.ashx/it's")));
            string address = "http://127.0.0.1:" + site.Port + "/jobs.ashx/it";
            Assert.Contains("href=\"" + address + "&#39;s?job=pager&amp;records=95&amp;page=10\">末頁</a>", html);
            Assert.Contains("location.href ='" + address + "\\u0027s?job=pager&amp;records=95&amp;page='+ this.value\"", html);
        }

        [Fact]
        public void PagerStrHTML_PastTheLastPageShowsTheLast()
        {
            // At 10 per page, 25 records make 3 pages; asking for page 9 selects page 3, and the
            // next link stays on 3.
            string html = Text("job=pager&records=25&page=9");
            Assert.Contains("<option value=\"3\" selected =selected  >3</option>", html);
            Assert.Contains("page=3\">下一頁</a>", html);
        }

        /// <summary>
        /// Every chart type with either data source must give a 400×300 image with a near-white
        /// point at (200, 30); the red first legend box is checked for all but line charts.
        /// </summary>
        [Theory]
        [InlineData("column", "table")]
        [InlineData("column", "array")]
        [InlineData("caky", "table")]
        [InlineData("caky", "array")]
        [InlineData("line", "table")]
        [InlineData("line", "array")]
        public void Charts_DrawAJpegIntoTheResponse(string type, string source)
        {
            using (Bitmap chart = new Bitmap(new MemoryStream(TestSite.Body(site.Get("job=chart&type=" + type + "&source=" + source)))))
            {
                Assert.Equal(400, chart.Width);
                Assert.Equal(300, chart.Height);
                // 400 - 90 + 10 = 320 and 40 + 5 = 45, the probe point inside the first legend
                // box.
                Color legend = chart.GetPixel(400 - 90 + 10, 40 + 5);
                Assert.True(legend.R > 200 && legend.G < 60 && legend.B < 60 || type == "line", "the first legend box is red");
                Color snow = chart.GetPixel(200, 30);
                Assert.True(snow.R > 240 && snow.G > 240 && snow.B > 240);
            }
        }

        [Fact]
        public void Caky_WithOnlyZeroValuesDrawsNoSlice()
        {
            // Scans the 100×100 block from (150, 100): with all values zero it must hold no
            // strongly red or strongly blue pixel.
            using (Bitmap chart = new Bitmap(new MemoryStream(TestSite.Body(site.Get("job=chart&type=caky&zero=1&source=array")))))
                Assert.DoesNotContain(Enumerable.Range(0, 100 * 100).Select(i => chart.GetPixel(150 + i % 100, 100 + i / 100)),
                    p => p.R > 200 && p.G < 60 && p.B < 60 || p.B > 200 && p.R < 60 && p.G < 60);
        }

        /// <summary>
        /// From a 200×100 source: FixSize forces 50×40. FixByWidth gives 50×25 and FixByHeight
        /// 40×20, keeping 2:1. LimitSize fits inside 100×20, giving 40×20. LimitEnlargeSize grows
        /// to fit 400×400, giving 400×200.
        /// </summary>
        [Theory]
        [InlineData("FixSize", 50, 40, 50, 40)]
        [InlineData("FixByWidth", 50, 0, 50, 25)]
        [InlineData("FixByHeight", 0, 20, 40, 20)]
        [InlineData("LimitSize", 100, 20, 40, 20)]
        [InlineData("LimitEnlargeSize", 400, 400, 400, 200)]
        public void Resize_RewritesTheImageAtTheVirtualPath(string mode, int width, int height, int expectedWidth, int expectedHeight)
        {
            string name = "img/" + mode + ".png";
            Directory.CreateDirectory(Path.Combine(site.Folder, "img"));
            using (Bitmap image = new Bitmap(200, 100))
                image.Save(Path.Combine(site.Folder, name), System.Drawing.Imaging.ImageFormat.Png);
            Assert.Equal("done", Text("job=resize&path=~/" + name + "&mode=" + mode + "&w=" + width + "&h=" + height));
            // Reading the bytes first means the Bitmap holds no handle on the rewritten file.
            using (Bitmap resized = new Bitmap(new MemoryStream(File.ReadAllBytes(Path.Combine(site.Folder, name)))))
                Assert.Equal(new Size(expectedWidth, expectedHeight), resized.Size);
            // No GUID-shaped temporary PNG may remain beside the image after the rewrite.
            Assert.Empty(Directory.GetFiles(Path.Combine(site.Folder, "img"), "*-*-*-*-*.png"));
        }

        [Fact]
        public void GenValidImg_KeepsTheCodeInSessionAndSendsAJpeg()
        {
            Directory.CreateDirectory(Path.Combine(site.Folder, "img"));
            // The job draws on this white 80×30 background, so the JPEG must keep that size and
            // contain dark pixels.
            using (Bitmap background = new Bitmap(80, 30))
            {
                using (Graphics g = Graphics.FromImage(background))
                    g.Clear(Color.White);
                background.Save(Path.Combine(site.Folder, "img/background.png"), System.Drawing.Imaging.ImageFormat.Png);
            }
            HttpWebResponse response = site.Get("job=validimg");
            Assert.Equal("image/Jpeg", response.ContentType);
            using (Bitmap image = new Bitmap(new MemoryStream(TestSite.Body(response))))
            {
                Assert.Equal(new Size(80, 30), image.Size);
                Assert.Contains(Enumerable.Range(0, 80 * 30).Select(i => image.GetPixel(i % 80, i / 80)), p => p.R < 80 && p.G < 80 && p.B < 80);
            }
            // The second request carries the same session cookie, so validcode returns the code
            // stored by the image request: four characters from ABCDEFGH2345.
            string code = Text("job=validcode");
            Assert.Matches("^[ABCDEFGH2345]{4}$", code);
        }

        [Fact]
        public void OutputExcelFile_SendsTheSavedWorkbook()
        {
            // A unique name per run; after the response the file must no longer exist in the temp
            // folder.
            string file = Guid.NewGuid() + ".xls";
            HttpWebResponse response = site.Get("job=excel&file=" + file);
            // The header carries the URL-encoded name, compared ignoring case.
            Assert.Equal("attachment;FileName=" + Uri.EscapeDataString("報表.xls"), response.Headers["Content-Disposition"], StringComparer.OrdinalIgnoreCase);
            HSSFWorkbook book = new HSSFWorkbook(new MemoryStream(TestSite.Body(response)));
            Assert.Equal("陳大文", book.GetSheetAt(0).GetRow(1).GetCell(0).StringCellValue);
            Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), file)));
        }

        [Fact]
        public void OutputCSVFile_SendsTheSheetAsCsv()
        {
            HttpWebResponse response = site.Get("job=excel&format=csv&file=" + Guid.NewGuid() + ".xls");
            Assert.EndsWith(Uri.EscapeDataString(".csv"), response.Headers["Content-Disposition"]);
            // In this CSV, quotes are doubled and fields containing commas are quoted. Each row
            // ends with a comma and CRLF, and the date and number cells come out as their
            // formatted text.
            Assert.Equal("姓名,note,\r\n陳大文,\"say \"\"hi\"\", then go\",\"￥1,234.50\"\r\nAmy,,\r\n3/15/2024 13:05,,\r\n2469,,\r\n",
                Encoding.UTF8.GetString(TestSite.Body(response)));
        }
    }
}
