/*
 * Gives the chart classes a shared palette and public sealed entry points. Return_Color maps an
 * item index to the colour that the pie and bar charts use for both the legend swatch and the
 * drawn shape. The nested Column, Caky and Line types only forward both constructor forms to
 * GraphicColumn, GraphicCaky and GraphicLine.
 */
using System.Data;
using System.Security.Cryptography;
using System.Drawing;

namespace CoreClassLibrary
{
    public sealed class Graphic
    {
        public static Color Return_Color(int i)
        {
            // Indices 0 to 12 each get a distinct colour. Every other value, negatives and 13
            // upward alike, gets WhiteSmoke, so a chart with 14 or more items repeats that colour.
            switch (i)
            {
                case 0: return Color.Red;
                case 1: return Color.Blue;
                case 2: return Color.Yellow;
                case 3: return Color.Green;
                case 4: return Color.Pink;
                case 5: return Color.Plum;
                case 6: return Color.Gray;
                case 7: return Color.Salmon;
                case 8: return Color.RosyBrown;
                case 9: return Color.Teal;
                case 10: return Color.Orange;
                case 11: return Color.Thistle;
                case 12: return Color.Maroon;
                default: return Color.WhiteSmoke;
            }
        }
        /// <summary>
        /// Adds nothing beyond passing either the DataTable arguments or the parallel-array
        /// arguments to the base chart.
        /// </summary>
        public sealed class Column : GraphicColumn
        {

            public Column(string title, int Width, int Height, System.Data.DataTable data)
                : base(title, Width, Height, data)
            { }
            public Column(string title, int Width, int Height, string[] strData, float[] nData)
                : base(title, Width, Height, strData, nData)
            { }

        }
        public sealed class Caky : GraphicCaky
        {

            public Caky(string title, int Width, int Height, System.Data.DataTable data)
                : base(title, Width, Height, data)
            { }
            public Caky(string title, int Width, int Height, string[] strData, float[] nData)
                : base(title, Width, Height, strData, nData)
            { }

        }
        public sealed class Line : GraphicLine
        {

            public Line(string title, int Width, int Height, System.Data.DataTable data)
                : base(title, Width, Height, data)
            { }
            public Line(string title, int Width, int Height, string[] strData, float[] nData)
                : base(title, Width, Height, strData, nData)
            { }

        }
    }
}
