// Stands in for ScottPlot 4's axis; it is not that library. It keeps the label and tick settings that
// the WPF control draws: the label, and the tick labels at the two ends of the axis.
using System;
using System.Drawing;

namespace ScottPlot.Renderable
{
    public class Axis
    {
        public string LabelText { get; private set; }
        public Color LabelColor { get; private set; } = Color.Black;
        public float LabelFontSize { get; private set; } = 12;
        public bool TicksVisible { get; private set; } = true;
        string tickFormat;
        bool tickDateTimeFormat;

        public void Label(string label, Color? color = null, float? fontSize = null)
        {
            LabelText = label;
            if (color.HasValue) LabelColor = color.Value;
            if (fontSize.HasValue) LabelFontSize = fontSize.Value;
        }

        public void Ticks(bool enable) => TicksVisible = enable;

        public void TickLabelFormat(string format, bool dateTimeFormat = false)
        {
            tickFormat = format;
            tickDateTimeFormat = dateTimeFormat;
        }

        /// <summary>The tick label of axis value v: an OLE date in the date format, else the number.</summary>
        public string TickLabel(double v) =>
            tickDateTimeFormat ? DateTime.FromOADate(v).ToString(tickFormat) : v.ToString(tickFormat);
    }
}
