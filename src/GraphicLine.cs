/*
 * Draws a line chart with a labelled Y axis and writes it to an HTTP response as a JPEG. It is
 * built like the other charts, from a DataTable or from parallel arrays. show first derives the
 * plot box and the pixels-per-unit scale from the largest value and YNum. It then draws the axes,
 * the horizontal grid lines with their labels, and finally the points joined by black segments.
 * YNum and YisShowFloat are public settings read by show, and show may lower YNum.
 */
using System;
using System.Data;
using System.Web;
using System.Security.Cryptography;
using System.Drawing;

namespace CoreClassLibrary
{
    public class GraphicLine
    {


        #region 主体

        private int m_GWidth;		//宽度
        private int m_GHeight;		//高度
        private string[] sitem;
        private float[] num;
        private string strTitle;
        /// <summary>
        /// Number of grid steps on the Y axis. show lowers it to the whole part of the largest
        /// value when that is smaller, and the lowered value stays on the instance for later calls.
        /// </summary>
        public int YNum = 1;//左方显示的数量 ,默认为1
        /// <summary>
        /// When false, only grid lines whose value is a whole number are drawn, and their labels
        /// are shown as integers.
        /// </summary>
        public bool YisShowFloat = false;//坐标是否显示小数,默认为false

        public GraphicLine(string title, int Width, int Height, System.Data.DataTable data)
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


        public GraphicLine(string title, int Width, int Height, string[] strData, float[] nData)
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
            System.Drawing.Bitmap drawing = new System.Drawing.Bitmap(m_GWidth, m_GHeight);
            System.Drawing.Graphics photo = System.Drawing.Graphics.FromImage(drawing);

            //清除画面并且以白色背景区之
            photo.Clear(System.Drawing.Color.Snow);

            photo.DrawString(strTitle, new Font("宋体", 12, FontStyle.Bold), Brushes.Black, new PointF(75, 10));
            Pen pen = new Pen(System.Drawing.Color.Gray);
            Pen line = new Pen(System.Drawing.Color.Black, 2);
            int height_point = 40;//左边高边起始点
            int height_wide = m_GHeight - 40;//底部起始位置
            // The horizontal step between points, which is also the x position of the Y axis. For
            // example, Width 410 with 2 items gives 400/4=100.
            int num_wide = (m_GWidth - 10) / (sitem.Length + 2);//底部坐标显示位置
            int width_right = m_GWidth - num_wide;
            float max_num = float.MinValue;
            //计算高度
            for (int i = 0; i < num.Length; i++)
            {
                if (num[i] > max_num)
                {
                    max_num = num[i];
                }
            }
            // For example, a largest value of 0.5 with YNum 1 makes YNum 0; the divisor on the
            // next line then falls back to 1.
            if (max_num < YNum) YNum = (int)max_num;
            // Pixel distance between grid lines. For example, Height 330 gives a 250 px plot area
            // (from 40 to 290), so YNum 5 gives 50.
            int bottom_num = (height_wide - height_point) / (YNum != 0 ? YNum : 1);
            float bottom_num1 = 0;
            //找出被整除的数字
            if (max_num != 0)
            {
                float num_hight = max_num;
                // Looks for the smallest whole number at or above the largest value that YNum
                // divides: max 23 with YNum 5 matches at j=2, giving 25. A fractional maximum
                // never matches, so the maximum itself is used.
                for (int j = 0; j < YNum; j++)
                {
                    if ((max_num + j) % YNum == 0)
                    {
                        num_hight = max_num + j;
                    }
                }
                // Pixels per data unit, e.g. 250 px over 25 gives 10. It stays 0 when the largest
                // value is 0, which puts every point on the baseline.
                bottom_num1 = (float)(height_wide - height_point) / (num_hight <= 0 ? max_num : num_hight);
            }

            //绘制轴
            photo.DrawLine(line, new Point(num_wide, height_point), new Point(num_wide, height_wide));
            photo.DrawLine(line, new Point(num_wide, height_wide), new Point(width_right, height_wide));

            // Draws YNum+1 grid lines from the top down, each labelled with the data value at that
            // height. For example, with 10 px per unit and a 50 px step, the labels run 25, 20,
            // 15, 10, 5, 0.
            for (int j = 0; j <= YNum; j++)
            {
                string ss = (YNum - j).ToString();
                string ss1 = (YNum - j).ToString();
                float floatnum = 0.002f;
                if (bottom_num1 != 0)
                {
                    ss = ((float)(height_wide - height_point) / (bottom_num1)).ToString();
                    if (!YisShowFloat)
                    {
                        // The fractional part of the label value decides below whether this grid
                        // line is drawn; a fraction up to 0.002 counts as a whole number.
                        floatnum = ((float)(height_wide - height_point) / (bottom_num1)) % 1;
                        ss1 = ((int)((float)(height_wide - height_point) / (bottom_num1))).ToString();
                    }
                }
                if (YisShowFloat)
                {
                    photo.DrawLine(pen, new Point(num_wide, height_point), new Point(width_right, height_point));
                    // Labels are right-aligned against the axis by moving them left about 11 px
                    // per character of the integer text.
                    photo.DrawString(ss, new Font("", 9), Brushes.Black, new Point(num_wide - (ss1.Length * 11), height_point - 5));
                }
                else
                {

                    if (floatnum <= 0.002)
                    {
                        photo.DrawLine(pen, new Point(num_wide, height_point), new Point(width_right, height_point));
                        photo.DrawString(ss1, new Font("", 9), Brushes.Black, new Point(num_wide - (ss1.Length * 11), height_point - 5));
                    }
                }

                height_point += bottom_num;
            }


            // The first point sits two steps from the left edge, which is one step right of the Y
            // axis.
            int width_point = num_wide + num_wide;
            Point first = new Point(), next = new Point();
            for (int i = 0; i < num.Length; i++)
            {
                if (i == 0)
                {
                    // The y coordinate is the baseline minus the value times pixels per unit,
                    // truncated to int. On the first pass first equals next, so the joining
                    // segment has no length.
                    first = new Point(width_point, height_wide - (int)(num[i] * bottom_num1));
                }
                next = new Point(width_point, height_wide - (int)(num[i] * bottom_num1));
                // A 3 px red stroke marks each point. The value is printed 15 px above the point,
                // and the item label 5 px below the baseline.
                photo.DrawLine(new Pen(System.Drawing.Color.Red, 3), next, new Point(width_point + 3, height_wide - (int)(num[i] * bottom_num1)));
                photo.DrawString((num[i].ToString()), new Font("", 9), Brushes.Black, new Point(width_point - 5, height_wide - 15 - (int)(num[i] * bottom_num1)));
                photo.DrawString((sitem[i].ToString()), new Font("", 9), Brushes.Black, new Point(width_point - 5, height_wide + 5));
                Pen item_line = new Pen(System.Drawing.Color.Black);
                photo.DrawLine(item_line, first, next);
                item_line.Dispose();
                first = next;
                width_point += num_wide;
            }


            photo.DrawRectangle(line, 1, 1, m_GWidth - 2, m_GHeight - 2);
            //save 
            drawing.Save(rs.OutputStream, System.Drawing.Imaging.ImageFormat.Jpeg);
            pen.Dispose();
            line.Dispose();
            photo.Dispose();
            drawing.Dispose();
        }
        #endregion
    }
}
