/*
 * Draws a pie chart with a legend and writes it to an HTTP response as a JPEG. Either constructor
 * fills the parallel label and value arrays. show then turns each value into a slice angle
 * proportional to its share of the total, and draws the legend entries and slices in one pass with
 * matching colours from Graphic.Return_Color.
 */
using System;
using System.Data;
using System.Web;
using System.Security.Cryptography;
using System.Drawing;

namespace CoreClassLibrary
{
    public class GraphicCaky
    {
        #region 主体
        private int m_GWidth;		//宽度
        private int m_GHeight;		//高度
        private string[] sitem;
        private float[] num;
        private string strTitle;

        /// <summary>
        /// Column 0 of each row is the label and column 1 the value, converted with
        /// Convert.ToSingle. A null table, a missing column or an unconvertible value is replaced
        /// by a new Exception that carries only the fixed message.
        /// </summary>
        public GraphicCaky(string title, int Width, int Height, System.Data.DataTable data)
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
        /// <summary>
        /// The arrays are kept by reference, not copied, so later changes made by the caller show
        /// up in the chart. Both arrays need the same length, since show indexes sitem by num's
        /// indices.
        /// </summary>
        public GraphicCaky(string title, int Width, int Height, string[] strData, float[] nData)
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

            //画图
            float total = 0;		//总数
            float startangle = 0;
            int i, length;
            float[] angle;
            length = num.Length;
            angle = new float[length];

            for (i = 0; i < length; i++)
            {
                total += num[i];
            }
            // Each angle is the value's share of 360 degrees. For example, values 1 and 3 give a
            // total of 4 and angles of 90 and 270. A zero total leaves every angle at 0, so no
            // slice area is drawn.
            for (i = 0; i < length; i++)
            {
                if (total == 0)
                    angle[i] = 0;
                else
                    angle[i] = 360 * num[i] / total;
            }
            photo.DrawString(strTitle, new Font("宋体", 12, FontStyle.Bold), Brushes.Black, new PointF(75, 10));
            photo.DrawString(" ", new Font("宋体", 9), Brushes.Black, new PointF(300, 25));

            // Legend swatches start 90 px from the right edge, with their text 20 px further
            // right, and both move down 15 px per item.
            Point p = new Point(m_GWidth - 90, 40);
            Point s = new Point(m_GWidth - 70, 40);

            for (i = 0; i < length; i++)
            {
                // The last slice takes whatever remains of 360 degrees, so float rounding in the
                // earlier angles cannot leave a gap or overlap.
                if (i == length - 1 && total != 0)
                {
                    angle[i] = 360 - startangle;
                }

                photo.DrawRectangle(Pens.Black, p.X, p.Y, 20, 10);
                photo.FillRectangle(new SolidBrush(Graphic.Return_Color(i)), p.X, p.Y, 20, 10);
                photo.DrawString(" " + sitem[i] + " " + num[i] + "", new Font("宋体", 9), Brushes.Black, s);
                p.Y += 15;
                s.Y += 15;

                // The pie sits inside the canvas with a 50 px margin on every side, so its
                // bounding box is Width-100 by Height-100.
                photo.FillPie(new SolidBrush(Graphic.Return_Color(i)), 50, 50, m_GWidth - 100, m_GHeight - 100, startangle, angle[i]);
                photo.DrawPie(Pens.Black, 50, 50, m_GWidth - 100, m_GHeight - 100, startangle, angle[i]);

                // Slices are laid end to end, each one starting where the previous one ended.
                startangle += angle[i];
            }

            Pen pen = new Pen(Color.Black, 1);
            photo.DrawRectangle(pen, 1, 1, m_GWidth - 2, m_GHeight - 2);

            //save 
            drawing.Save(rs.OutputStream, System.Drawing.Imaging.ImageFormat.Jpeg);

            // Disposed only after the image has been written to the response stream.
            pen.Dispose();
            photo.Dispose();
            drawing.Dispose();
        }

        #endregion
    }

}
