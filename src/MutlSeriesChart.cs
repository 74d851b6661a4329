using ScottPlot;
using System;
using System.Windows.Controls;

namespace DaltaRen
{
    /// <summary>
    /// The chart of SelectPage's test series: a WpfPlot driven by ScottChart, one series per channel.
    /// </summary>
    public class MutlSeriesChart : UserControl
    {
        private readonly WpfPlot plot = new WpfPlot();
        private readonly ScottChart chart;

        public MutlSeriesChart()
        {
            Content = plot;
            chart = new ScottChart(plot.Plot);
        }

        public void setSeriesNum(int num)
        {
            chart.setSeriesNum((uint)num);
            plot.Refresh();
        }

        public void addData(int series, double value)
        {
            chart.addData(series, value, DateTime.Now);
            plot.Refresh();
        }
    }
}
