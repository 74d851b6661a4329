// Stands in for ScottPlot 4's plottables; it is not that library. Only the members DaltaRen calls.
using System;
using System.Drawing;

namespace ScottPlot
{
    public enum MarkerShape { filledCircle }
}

namespace ScottPlot.Plottable
{
    /// <summary>Anything a Plot holds and draws.</summary>
    public interface IPlottable
    {
        bool IsVisible { get; set; }
    }

    /// <summary>A line through (Xs[i], Ys[i]) for i = 0..MaxRenderIndex; Xs ascend.</summary>
    public class SignalPlotXY : IPlottable
    {
        public double[] Xs { get; }
        public double[] Ys { get; }
        public int MaxRenderIndex { get; set; }
        public bool IsVisible { get; set; } = true;
        public float MarkerSize { get; set; } = 5;
        public Color Color { get; set; }

        internal SignalPlotXY(double[] xs, double[] ys, Color color)
        {
            Xs = xs;
            Ys = ys;
            MaxRenderIndex = ys.Length - 1;
            Color = color;
        }

        /// <summary>Number of points drawn.</summary>
        public int PointCount => Math.Max(0, Math.Min(MaxRenderIndex + 1, Math.Min(Xs.Length, Ys.Length)));

        /// <summary>The drawn point whose X is closest to x; index -1 when none is drawn.</summary>
        public (double x, double y, int index) GetPointNearestX(double x)
        {
            int count = PointCount;
            if (count == 0) return (double.NaN, double.NaN, -1);
            int i = Array.BinarySearch(Xs, 0, count, x);
            if (i < 0)
            {
                i = ~i;
                if (i == count || (i > 0 && x - Xs[i - 1] <= Xs[i] - x)) i--;
            }
            return (Xs[i], Ys[i], i);
        }
    }

    public class MarkerPlot : IPlottable
    {
        public double X { get; set; }
        public double Y { get; set; }
        public bool IsVisible { get; set; } = true;
        public Color Color { get; set; } = Color.Black;
        public float MarkerSize { get; set; } = 5;
        public MarkerShape MarkerShape { get; set; } = MarkerShape.filledCircle;
    }

    public class Text : IPlottable
    {
        public string Label { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public bool IsVisible { get; set; } = true;
        public float FontSize { get; set; }
        public Color Color { get; set; }
    }
}

// Namespaces that DaltaRen names only in using lines; a namespace must hold a type to be imported.
namespace ScottPlot.Styles { internal static class NamespaceAnchor { } }
namespace ScottPlot.Plottables { internal static class NamespaceAnchor { } }
