// Stands in for ScottPlot 4's axis; it is not that library. It keeps the settings; the stand-in draws no ticks.
using System.Drawing;

namespace ScottPlot.Renderable
{
    public class Axis
    {
        public string LabelText { get; private set; }
        public Color LabelColor { get; private set; } = Color.Black;
        public float LabelFontSize { get; private set; } = 12;
        public bool TicksVisible { get; private set; } = true;
        public string TickFormat { get; private set; }
        public bool TickDateTimeFormat { get; private set; }

        public void Label(string label, Color? color = null, float? fontSize = null)
        {
            LabelText = label;
            if (color.HasValue) LabelColor = color.Value;
            if (fontSize.HasValue) LabelFontSize = fontSize.Value;
        }

        public void Ticks(bool enable) => TicksVisible = enable;

        public void TickLabelFormat(string format, bool dateTimeFormat = false)
        {
            TickFormat = format;
            TickDateTimeFormat = dateTimeFormat;
        }
    }
}
