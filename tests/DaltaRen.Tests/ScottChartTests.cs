/*
 * Drives ScottChart over a ScottPlot Plot and checks the SignalPlotXY plottables it adds: how a
 * series grows past its initial size, which series are shown, how the time window scrolls, how
 * dates become OADate X values, and how the nearest point is found. Each test builds its own Plot
 * and chart and calls setSeriesNum before any addData.
 */
using System;
using System.Linq;
using DaltaRen;
using ScottPlot;
using ScottPlot.Plottable;
using Xunit;

namespace DaltaRen.Tests
{
    public class ScottChartTests
    {
        /// <summary>
        /// A fixed base time keeps the X values the same on every run.
        /// </summary>
        static readonly DateTime t0 = new DateTime(2024, 5, 1, 10, 0, 0);

        /// <summary>
        /// The tests index this array by series number, so they rely on the plottables being listed
        /// in series order.
        /// </summary>
        static SignalPlotXY[] Series(Plot plot) => plot.GetPlottables().OfType<SignalPlotXY>().ToArray();

        [Fact]
        public void AddDataFillsASeriesAndGrowsPastTheBufferKeepingEveryPoint()
        {
            var plot = new Plot();
            var chart = new ScottChart(plot);
            chart.setSeriesNum(2, 4);
            for (int i = 0; i < 10; i++)
                chart.addData(0, i * 1.5, t0.AddMilliseconds(i));

            var s = Series(plot);
            Assert.Equal(2, s.Length);
            Assert.True(s[0].IsVisible);
            // Series 1 received no data, so it stays hidden.
            Assert.False(s[1].IsVisible);
            // The last filled index is 9 after 10 points, even though the series was set up with
            // 4.
            Assert.Equal(9, s[0].MaxRenderIndex);
            for (int i = 0; i < 10; i++)
            {
                Assert.Equal(i * 1.5, s[0].Ys[i]);
                Assert.Equal(chart.ToOADatePrecise(t0.AddMilliseconds(i)), s[0].Xs[i]);
            }
        }

        [Fact]
        public void GrowingOneSeriesPastTheBufferKeepsTheOtherSeriesShown()
        {
            var plot = new Plot();
            var chart = new ScottChart(plot);
            chart.setSeriesNum(2, 4);
            chart.addData(1, 7, t0);
            chart.addData(1, 8, t0.AddMilliseconds(1));
            for (int i = 0; i < 5; i++)
                chart.addData(0, i, t0.AddMilliseconds(i));

            var s = Series(plot)[1];
            Assert.True(s.IsVisible);
            // Series 1 still shows its two points (last index 1) after series 0 grew from 4 to 5
            // points.
            Assert.Equal(1, s.MaxRenderIndex);
            Assert.Equal(new double[] { 7, 8 }, s.Ys.Take(2));
        }

        [Fact]
        public void ScrollingDropsTheOldestPointOnceTheWindowSpansMoreThanTwoSeconds()
        {
            var plot = new Plot();
            var chart = new ScottChart(plot);
            // Points come 1 s apart, so the window spans 3 s at t=3. That is more than 2 s, so
            // point 0 is dropped, leaving Ys 1, 2, 3 at last index 2.
            chart.setSeriesNum(1, 100);
            for (int i = 0; i < 4; i++)
                chart.addData(0, i, t0.AddSeconds(i));

            var s = Series(plot)[0];
            Assert.Equal(2, s.MaxRenderIndex);
            Assert.Equal(new double[] { 1, 2, 3 }, s.Ys.Take(3));
        }

        [Fact]
        public void ToOADatePreciseKeepsSubMillisecondTicksAndRejectsDatesBeforeTheEpoch()
        {
            var chart = new ScottChart(new Plot());
            // Noon on the OLE epoch day is half a day, so 0.5.
            Assert.Equal(0.5, chart.ToOADatePrecise(new DateTime(1899, 12, 30, 12, 0, 0)));
            // 1000 ticks is 0.1 ms, and the precise conversion still keeps the two times apart.
            Assert.True(chart.ToOADatePrecise(t0.AddTicks(1000)) > chart.ToOADatePrecise(t0));
            Assert.Throws<ArgumentOutOfRangeException>(() => chart.ToOADatePrecise(new DateTime(1899, 12, 29)));
        }

        [Fact]
        public void GetPointNearestPicksTheClosestVisibleSeries()
        {
            var plot = new Plot();
            var chart = new ScottChart(plot);
            chart.setSeriesNum(3, 100);
            // With no data at all, the result is (0, 0, -1).
            Assert.Equal((0.0, 0.0, -1), chart.GetPointNearest(0, 0));

            for (int i = 0; i < 3; i++)
            {
                chart.addData(0, 10 + i, t0.AddMilliseconds(i));
                chart.addData(1, 20 + i, t0.AddMilliseconds(i));
            }
            // x1 is the X of the second sample, which sits at point index 1 in both series.
            double x1 = chart.ToOADatePrecise(t0.AddMilliseconds(1));

            // The third item is the point's index within its series, not the series number. At x1,
            // 21 (series 1) is 2 away from 19, while 11 is 8 away.
            Assert.Equal((x1, 21.0, 1), chart.GetPointNearest(x1, 19));
            // Here 11 (series 0) is 3 away from 14, against 7 for 21, so the point index is again
            // 1.
            Assert.Equal((x1, 11.0, 1), chart.GetPointNearest(x1, 14));
            // Series 2 has no data and stays hidden: its empty slot at (0, 0) does not win.
            Assert.Equal((chart.ToOADatePrecise(t0), 10.0, 0), chart.GetPointNearest(0, 0));
        }
    }
}
