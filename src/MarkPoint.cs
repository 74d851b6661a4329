/*
 * Places a black dot and a blue time-and-value label on a Plot, and removes such pairs again. Add
 * returns both plottables in one MarkPoint; callers collect these in a list, which RemoveAll takes
 * off the plot and then empties.
 */
using ScottPlot;
using ScottPlot.Plottable;
using System;
using System.Collections.Generic;

namespace DaltaRen
{
    class MarkPoint
    {
        public MarkerPlot HighlightedPoint;//高亮显示点
        public int HighlightedIndex;//高亮点所在索引
        public Text Tip;//高亮信息提示

        /// <summary>
        /// The marker and tip of the ForceProS and Usb pages' addMarkPoint; xsw is the decimals of
        /// the value shown.
        /// </summary>
        public static MarkPoint Add(Plot plot, double x, double y, bool visible, int xsw)
        {
            //动态添加点
            MarkPoint mp = new MarkPoint();
            mp.HighlightedPoint = plot.AddPoint(x, y);
            mp.HighlightedPoint.Color = System.Drawing.Color.Black;
            mp.HighlightedPoint.MarkerSize = 4;
            mp.HighlightedPoint.MarkerShape = ScottPlot.MarkerShape.filledCircle;
            mp.HighlightedPoint.IsVisible = visible;

            //图表上的文字
            string valStr = StringHelper.toStringByDouble(y, xsw);
            // x is read as an OLE date, and "mm:ss.fff" drops the hours, so 1:02:03.5 shows as
            // 02:03.500.
            string dataStr = DateTime.FromOADate(x).ToString("mm:ss.fff");
            mp.Tip = plot.AddText(dataStr + "\n" + valStr, x, y, 10, System.Drawing.Color.Blue);
            return mp;
        }

        public static void RemoveAll(Plot plot, List<MarkPoint> markPoints)
        {
            for (int i = 0; i < markPoints.Count; i++)
            {
                plot.Remove(markPoints[i].HighlightedPoint);
                plot.Remove(markPoints[i].Tip);
            }
            // The list is emptied only after the loop, so each entry's pair leaves the plot first.
            markPoints.Clear();
        }
    }
}
