// Stands in for ScottPlot 4's Plot; it is not that library. It keeps the plottables and the axis limits,
// fits and maps them, and saves the visible series as plain lines in a PNG file.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ScottPlot.Plottable;
using ScottPlot.Renderable;

namespace ScottPlot
{
    public class Plot
    {
        static readonly Color[] palette = { Color.FromArgb(31, 119, 180), Color.FromArgb(255, 127, 14),
            Color.FromArgb(44, 160, 44), Color.FromArgb(214, 39, 40), Color.FromArgb(148, 103, 189) };

        readonly List<IPlottable> plottables = new List<IPlottable>();

        // The area the view must always contain; +inf..-inf is empty.
        double innerXMin = double.PositiveInfinity, innerXMax = double.NegativeInfinity;
        double innerYMin = double.PositiveInfinity, innerYMax = double.NegativeInfinity;

        public Axis XAxis { get; } = new Axis();
        public Axis YAxis { get; } = new Axis();
        public double XMin { get; private set; } = 0;
        public double XMax { get; private set; } = 1;
        public double YMin { get; private set; } = 0;
        public double YMax { get; private set; } = 1;

        public IPlottable[] GetPlottables() => plottables.ToArray();

        public void Clear() => plottables.Clear();

        public void Remove(IPlottable plottable) => plottables.Remove(plottable);

        public SignalPlotXY AddSignalXY(double[] xs, double[] ys)
        {
            var sig = new SignalPlotXY(xs, ys, palette[plottables.OfType<SignalPlotXY>().Count() % palette.Length]);
            plottables.Add(sig);
            return sig;
        }

        public MarkerPlot AddPoint(double x, double y)
        {
            var marker = new MarkerPlot { X = x, Y = y };
            plottables.Add(marker);
            return marker;
        }

        public Text AddText(string label, double x, double y, float size, Color color)
        {
            var text = new Text { Label = label, X = x, Y = y, FontSize = size, Color = color };
            plottables.Add(text);
            return text;
        }

        /// <summary>Fits the limits to the drawn points of the visible series and the inner view area.</summary>
        public void AxisAuto()
        {
            double xMin = innerXMin, xMax = innerXMax, yMin = innerYMin, yMax = innerYMax;
            foreach (var sig in plottables.OfType<SignalPlotXY>().Where(s => s.IsVisible))
            {
                for (int i = 0; i < sig.PointCount; i++)
                {
                    xMin = Math.Min(xMin, sig.Xs[i]);
                    xMax = Math.Max(xMax, sig.Xs[i]);
                    yMin = Math.Min(yMin, sig.Ys[i]);
                    yMax = Math.Max(yMax, sig.Ys[i]);
                }
            }
            if (xMin <= xMax) (XMin, XMax) = Span(xMin, xMax);
            if (yMin <= yMax) (YMin, YMax) = Span(yMin, yMax);
        }

        /// <summary>
        /// Sets the area the view always contains, here and at each AxisAuto; an infinite or inverted pair
        /// leaves that direction free. The axis indices are those of the one axis pair kept here.
        /// </summary>
        public void SetInnerViewLimits(double xMin, double xMax, double yMin, double yMax, int xAxisIndex, int yAxisIndex)
        {
            (innerXMin, innerXMax, innerYMin, innerYMax) = (xMin, xMax, yMin, yMax);
            if (xMin <= xMax) (XMin, XMax) = Span(Math.Min(XMin, xMin), Math.Max(XMax, xMax));
            if (yMin <= yMax) (YMin, YMax) = Span(Math.Min(YMin, yMin), Math.Max(YMax, yMax));
        }

        static (double, double) Span(double min, double max) => min < max ? (min, max) : (min - 0.5, max + 0.5);

        /// <summary>Pixel position of (x, y) in an area of width by height pixels, y growing downwards.</summary>
        public (double X, double Y) GetPixel(double x, double y, double width, double height) =>
            ((x - XMin) / (XMax - XMin) * width, height - (y - YMin) / (YMax - YMin) * height);

        /// <summary>Axis units at pixel (px, py) of an area of width by height pixels.</summary>
        public (double x, double y) GetCoordinate(double px, double py, double width, double height) =>
            (XMin + px / width * (XMax - XMin), YMin + (height - py) / height * (YMax - YMin));

        /// <summary>Writes the visible series as lines on white to an 800 by 600 PNG file.</summary>
        public void SaveFig(string path)
        {
            const int width = 800, height = 600;
            var image = new PngImage(width, height);
            foreach (var sig in plottables.OfType<SignalPlotXY>().Where(s => s.IsVisible && s.PointCount > 0))
            {
                var prev = GetPixel(sig.Xs[0], sig.Ys[0], width - 1, height - 1);
                for (int i = 1; i < sig.PointCount; i++)
                {
                    var next = GetPixel(sig.Xs[i], sig.Ys[i], width - 1, height - 1);
                    image.DrawLine(prev.X, prev.Y, next.X, next.Y, sig.Color);
                    prev = next;
                }
            }
            image.Save(path);
        }
    }
}
