// Stands in for ScottPlot 4's WPF control; it is not that library. It draws the Plot's visible series as
// lines, its markers as dots, its texts, the axis labels and the tick labels at the axis ends, over its
// whole area, and maps the mouse to axis units.
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ScottPlot.Plottable;

namespace ScottPlot
{
    public class WpfPlot : FrameworkElement
    {
        public Plot Plot { get; } = new Plot();

        public void Refresh() => InvalidateVisual();

        /// <summary>The mouse position in axis units; the stand-in has one axis pair, index 0.</summary>
        public (double x, double y) GetMouseCoordinates(int xAxisIndex = 0, int yAxisIndex = 0)
        {
            Point p = Mouse.GetPosition(this);
            return Plot.GetCoordinate(p.X, p.Y, ActualWidth, ActualHeight);
        }

        protected override void OnRender(DrawingContext dc)
        {
            double w = ActualWidth, h = ActualHeight;
            dc.DrawRectangle(Brushes.White, null, new Rect(0, 0, w, h));
            foreach (var item in Plot.GetPlottables().Where(p => p.IsVisible))
            {
                if (item is SignalPlotXY sig && sig.PointCount > 0)
                {
                    var geometry = new StreamGeometry();
                    using (var ctx = geometry.Open())
                    {
                        ctx.BeginFigure(Pixel(sig.Xs[0], sig.Ys[0]), false, false);
                        for (int i = 1; i < sig.PointCount; i++) ctx.LineTo(Pixel(sig.Xs[i], sig.Ys[i]), true, false);
                    }
                    dc.DrawGeometry(null, new Pen(ToBrush(sig.Color), 1), geometry);
                }
                else if (item is MarkerPlot marker)
                    dc.DrawEllipse(ToBrush(marker.Color), null, Pixel(marker.X, marker.Y), marker.MarkerSize / 2, marker.MarkerSize / 2);
                else if (item is Text text)
                {
                    Point p = Pixel(text.X, text.Y);
                    Put(text.Label, text.Color, text.FontSize, p.X, p.Y, 0, 0);
                }
            }

            var xAxis = Plot.XAxis;
            var yAxis = Plot.YAxis;
            if (xAxis.TicksVisible)
            {
                Put(xAxis.TickLabel(Plot.XMin), System.Drawing.Color.Gray, 10, 0, h, 0, 1);
                Put(xAxis.TickLabel(Plot.XMax), System.Drawing.Color.Gray, 10, w, h, 1, 1);
            }
            if (yAxis.TicksVisible)
            {
                Put(yAxis.TickLabel(Plot.YMax), System.Drawing.Color.Gray, 10, 0, 0, 0, 0);
                Put(yAxis.TickLabel(Plot.YMin), System.Drawing.Color.Gray, 10, 0, h - 14, 0, 1);
            }
            Put(xAxis.LabelText, xAxis.LabelColor, xAxis.LabelFontSize, w / 2, h, 0.5, 1);
            Put(yAxis.LabelText, yAxis.LabelColor, yAxis.LabelFontSize, 0, h / 2, 0, 0.5);

            Point Pixel(double x, double y)
            {
                var (px, py) = Plot.GetPixel(x, y, w, h);
                return new Point(px, py);
            }

            // Draws s with its box's point (alignX, alignY), in fractions of its size, at (px, py).
            void Put(string s, System.Drawing.Color color, double size, double px, double py, double alignX, double alignY)
            {
                if (string.IsNullOrEmpty(s)) return;
                var ft = new FormattedText(s, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"),
                    size, ToBrush(color), VisualTreeHelper.GetDpi(this).PixelsPerDip);
                dc.DrawText(ft, new Point(px - ft.Width * alignX, py - ft.Height * alignY));
            }
        }

        static Brush ToBrush(System.Drawing.Color c) => new SolidColorBrush(Color.FromArgb(c.A, c.R, c.G, c.B));
    }
}

// Named by a using line in DaltaRen; a namespace must hold a type to be imported.
namespace ScottPlot.WPF { internal static class NamespaceAnchor { } }
