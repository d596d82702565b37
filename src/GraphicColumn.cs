/*
 * Draws a bar chart with a legend and writes it to an HTTP response as a JPEG. It is built like
 * GraphicCaky, from a DataTable or from parallel arrays. show splits the width into one slot per
 * item and scales each bar by its share of the total. It then draws the legend entry, the bar and
 * the value label for each item in a single loop.
 */
using System;
using System.Data;
using System.Web;
using System.Security.Cryptography;
using System.Drawing;

namespace CoreClassLibrary
{
    public class GraphicColumn
    {

        #region 主體

        private int m_GWidth;		//宽度
        private int m_GHeight;		//高度
        private string[] sitem;
        private float[] num;
        private string strTitle;

        /// <summary>
        /// Same input rules as the pie chart: column 0 is the label, column 1 the value, and any
        /// failure is replaced by an Exception with a fixed message.
        /// </summary>
        public GraphicColumn(string title, int Width, int Height, System.Data.DataTable data)
        {
            try
            {
                strTitle = title;
                m_GWidth = Width;
                m_GHeight = Height;
                sitem = new string[data.Rows.Count];
                num = new float[data.Rows.Count];
                for (int i = 0; i < data.Rows.Count; i++)
                {
                    sitem[i] = data.Rows[i][0].ToString();
                    num[i] = Convert.ToSingle(data.Rows[i][1]);
                }
            }
            catch
            {
                throw new Exception("GraphicColumn 构造失败");
            }
        }
        public GraphicColumn(string title, int Width, int Height, string[] strData, float[] nData)
        {
            try
            {
                strTitle = title;
                m_GWidth = Width;
                m_GHeight = Height;
                sitem = strData;
                num = nData;

            }
            catch
            {
                throw new Exception("GraphicColumn 构造失败");
            }
        }
        public void show(System.Web.HttpResponse rs)
        {

            //创建画布
            System.Drawing.Bitmap drawing = new System.Drawing.Bitmap(m_GWidth, m_GHeight);
            System.Drawing.Graphics photo = System.Drawing.Graphics.FromImage(drawing);

            //清除画面并且以白色背景区之
            photo.Clear(System.Drawing.Color.Snow);

            ////画图
            float total = 0;			//总数
            int length, num_wid, itemwidth, i;
            float[] height;

            //分配空间		
            itemwidth = (m_GWidth - 90) / (sitem.Length * 5) * 4;
            // Slot sizes come from integer division. For example, Width 590 with 5 items gives
            // 500/25=20, so bars are 60 px wide and start 80 px apart at x=60, 140 and so on. With
            // no items the division by zero throws.
            num_wid = (m_GWidth - 90) / (sitem.Length * 5) * 3;
            length = num.Length;
            height = new float[length];

            for (i = 0; i < length; i++)
            {
                total = total + num[i];
            }
            // Heights are shares of the total, not of the largest value. For example, Height 300
            // with 5 items leaves 200 px, so a value holding 40% of the total gets 80 px. A zero
            // total gives flat bars.
            for (i = 0; i < length; i++)
            {
                if (total == 0)
                    height[i] = 0;
                else
                    height[i] = (m_GHeight - 20 * num.Length) * num[i] / total;	//高度  
            }
            photo.DrawString(strTitle, new Font("宋体", 12, FontStyle.Bold), Brushes.Black, new PointF(75, 10));

            Point p = new Point(m_GWidth - 90, 40);
            Point s = new Point(m_GWidth - 70, 40);
            // Bars stand on a baseline 10 px above the bottom edge.
            int zeroheight = m_GHeight - 10;
            for (i = 0; i < length; i++)
            {
                photo.DrawRectangle(Pens.Black, p.X, p.Y, 20, 10);
                photo.FillRectangle(new SolidBrush(Graphic.Return_Color(i)), p.X, p.Y, 20, 10);
                photo.DrawString(" " + sitem[i], new Font("宋体", 9), Brushes.Black, s);
                p.Y += 15;
                s.Y += 15;

                // Each bar extends 5 px below the baseline (height+5), and its value is printed 25
                // px above the bar's top.
                photo.DrawRectangle(Pens.Black, i * itemwidth + num_wid, zeroheight - height[i], num_wid, height[i] + 5);
                photo.FillRectangle(new SolidBrush(Graphic.Return_Color(i)), i * itemwidth + num_wid, zeroheight - height[i], num_wid, height[i] + 5);
                photo.DrawString((num[i].ToString()), new Font("宋体", 9), Brushes.Black, i * itemwidth + num_wid, zeroheight - 25 - height[i]);//数
            }

            Pen pen = new Pen(Color.Black, 1);
            photo.DrawRectangle(pen, 1, 1, m_GWidth - 2, m_GHeight - 2);



            //save 
            drawing.Save(rs.OutputStream, System.Drawing.Imaging.ImageFormat.Jpeg);

            pen.Dispose();
            photo.Dispose();
            drawing.Dispose();
        }

        #endregion
    }
}
