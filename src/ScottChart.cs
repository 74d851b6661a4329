/*
 * Plots timestamped measurements as one or more ScottPlot XY signal series, each drawn over its
 * own x and y buffers. setSeriesNum must run before any data call, because it creates the buffers,
 * the hidden series and the per-series fill counts that the addData, addRangeData and
 * addLargeRangeData methods read. Times are stored as OLE Automation day numbers, so the x axis is
 * formatted as time and the age checks convert back to seconds. With scrolling requested, the
 * writers keep roughly the last 1000 points or last 2 seconds by shifting data to the front. When
 * a buffer would overflow, resizeChartBuf grows every series together.
 */
using ScottPlot;
using ScottPlot.Plottable;
using System;
using System.Collections.Generic;
using System.Drawing;
using Microsoft.Win32;

namespace DaltaRen
{
    class ScottChart
    {
        /// <summary>
        /// Day zero of OLE Automation dates; x values are stored as days since this moment.
        /// </summary>
        static DateTime oaEpoch = new DateTime(1899, 12, 30);

        Plot plt;

        /// <summary>
        /// Per-series x buffers holding OA day numbers; only the first nowIndex[i] entries are
        /// data, and entries past that are zero or left over from shifting.
        /// </summary>
        double[][] dataxs;

        double[][] datays;

        SignalPlotXY[] signalPlot;

        /// <summary>
        /// Default buffer length, and also the step by which adjBufLenIfNeed grows the buffers.
        /// </summary>
        const int SINGAL_NUM = 10000;

        /// <summary>
        /// Point count above which the scrolling writers start discarding the oldest points.
        /// </summary>
        const int MAX_REALTIME_POINT = 1000;

        /// <summary>
        /// Age window in seconds; the scrolling writers discard points older than this relative to
        /// the newest time.
        /// </summary>
        const int DATA_TIME = 2;

        /// <summary>
        /// Filled point count per series; the next append goes to this index, and MaxRenderIndex is
        /// kept one below it.
        /// </summary>
        int[] nowIndex;

        uint seriesNum = 0;

        /// <summary>
        /// Length of every series buffer; all series share one length.
        /// </summary>
        int curLength = 0;

        public ScottChart(Plot plot)
        {
            plt = plot;
            // X values are OA day numbers, so ticks are shown as minutes, seconds and
            // milliseconds.
            plt.XAxis.TickLabelFormat("mm:ss.fff", dateTimeFormat: true);
        }

        /// <summary>
        /// Checks visible series only: each series gives its point nearest in x, and the winner has
        /// the smallest sum of absolute x and y differences, with x measured in days. With no
        /// visible series it returns (0, 0, -1).
        /// </summary>
        public ValueTuple<double,double,int>GetPointNearest(double x,double y)
        {
            double bestMatch = double.MaxValue;
            double xmin = 0;
            double ymin = 0;
            int indexmin = -1;
            for (int i = 0; i < seriesNum; i++)
            {
                if (!signalPlot[i].IsVisible) continue;
                var (pointX, pointY, pointIndex) = signalPlot[i].GetPointNearestX(x);
                double distance = Math.Abs(pointY - y) + Math.Abs(pointX - x);
                if (distance < bestMatch)
                {
                    bestMatch = distance;
                    xmin = pointX;
                    ymin = pointY;
                    indexmin = pointIndex;
                }
            }
            return (xmin, ymin, indexmin);
        }

        

        /// <summary>
        /// Rebuilds all series from scratch. It clears the plot, allocates num zero-filled buffer
        /// pairs of length len, and adds one hidden signal per series that renders only up to index
        /// 0. Earlier data and fill counts are lost, which is why resizeChartBuf saves the old
        /// references first.
        /// </summary>
        public void setSeriesNum(uint num, int len = SINGAL_NUM)
        {
            plt.Clear();
            dataxs = new double[num][];
            datays = new double[num][];
            signalPlot = new SignalPlotXY[num];
            nowIndex = new int[num];
            for (int j = 0; j < num; j++)
            {
                dataxs[j] = new double[len];
                datays[j] = new double[len];
                signalPlot[j] = plt.AddSignalXY(dataxs[j], datays[j]);
                signalPlot[j].MaxRenderIndex = 0;
                signalPlot[j].IsVisible = false;
                signalPlot[j].MarkerSize = 0;
            }
            seriesNum = num;
            curLength = len;
        }

        /// <summary>
        /// Divides the tick span since the epoch by ticks per day, so 12 hours after the epoch
        /// gives 0.5; dates before the epoch throw.
        /// </summary>
        public double ToOADatePrecise(DateTime dt)
        {
            if (dt < oaEpoch) throw new ArgumentOutOfRangeException();
            return System.Convert.ToDouble((dt - oaEpoch).Ticks) / TimeSpan.TicksPerDay;
        }

        private void resizeChartBuf(int len,bool bCopy)
        {
            double[][] oldxs;
            double[][] oldys;
            oldxs = dataxs;
            oldys = datays;

            int[] oldNowIndex = nowIndex;
            SignalPlotXY[] oldPlots = signalPlot;

            #region resize
            // newLen is the larger and copyLen the smaller of the requested and current lengths,
            // so buffers never shrink and the copy never reads past either array. Example:
            // curLength 10000 and len 20000 give newLen 20000 and copyLen 10000.
            int newLen = len > curLength ? len : curLength;
            int copyLen = len > curLength ? curLength : len;
            // setSeriesNum replaces every array and clears the plot, so the old references must be
            // held before this call for the copy to work. Series visibility and render limits are
            // reset here and restored from the old series when copying.
            setSeriesNum(seriesNum, newLen);
            // With bCopy false, every series comes back empty and hidden.
            if(bCopy)
            {
                for (int i = 0; i < seriesNum; i++)
                {
                    Array.Copy(oldxs[i], 0, dataxs[i], 0, copyLen);
                    Array.Copy(oldys[i], 0, datays[i], 0, copyLen);
                    // The copy keeps existing data only up to copyLen, which is safe while
                    // nowIndex never exceeds the old length.
                    nowIndex[i] = oldNowIndex[i];
                    signalPlot[i].MaxRenderIndex = oldPlots[i].MaxRenderIndex;
                    signalPlot[i].IsVisible = oldPlots[i].IsVisible;

                }
            }
            #endregion
        }



        public void SetXAxisVisible(bool visible)
        {
            plt.XAxis.Ticks(visible);
        }

        /// <summary>
        /// Converts both OA day numbers back to DateTime and returns end minus start in seconds.
        /// </summary>
        double countDiffSecs(double start, double end)
        {
            DateTime t1;
            DateTime t2;
            t1 = DateTime.FromOADate(start);
            t2 = DateTime.FromOADate(end);
            return (t2 - t1).TotalSeconds;
        }

        double countDiffSecs(double start, DateTime end)
        {
            DateTime t1;
            t1 = DateTime.FromOADate(start);
            return (end - t1).TotalSeconds;
        }

        /// <summary>
        /// Grows all series when the needed count reaches curLength; an exact fill also grows, so a
        /// free slot remains afterwards.
        /// </summary>
        void adjBufLenIfNeed(int len)
        {
            if (len >= curLength)
            {
                // Grows by one step when that covers len, otherwise to len plus a step. Example:
                // curLength 10000 and len 10000 give 20000; len 25000 gives 35000.
                int grownLen = (curLength + SINGAL_NUM) > len ? curLength + SINGAL_NUM : len + SINGAL_NUM;
                resizeChartBuf(grownLen, true);
                StringHelper.TraceLine("adj buf len to: " + curLength.ToString(), true);
            }
        }

        public void addData(double d, bool bScroll = true, bool bAxisAuto = true)
        {
            // Shortcut for series 0, stamped with the current time.
            addData(0, d, DateTime.Now, bScroll, bAxisAuto);
        }

        public void addData(double d, DateTime dt, bool bScroll = true, bool bAxisAuto = true)
        {

            addData(0, d,dt, bScroll, bAxisAuto);
        }

        public void addLargeRangeData(int index, List<MeasureModel> data, bool bScroll = true, bool bAxisAuto = true)
        {
            // An empty batch returns before any visibility or axis change.
            if (data.Count == 0) return;
            if(bScroll)
            {
                // Grows first so the whole batch can be appended before trimming.
                adjBufLenIfNeed(nowIndex[index] + data.Count);
                double t1;
                double t2;
                #region copy data
                for (int i = 0; i < data.Count; i++)
                {
                    dataxs[index][nowIndex[index] + i] = ToOADatePrecise(data[i].DateTime);
                    datays[index][nowIndex[index] + i] = data[i].Value;
                }
                nowIndex[index] = nowIndex[index] + data.Count;
                #endregion
                #region remove buf
                // Example: 900 stored plus 200 new gives 1100, so dropByCount is 100.
                int dropByCount = nowIndex[index] > MAX_REALTIME_POINT ? nowIndex[index] - MAX_REALTIME_POINT : 0;
                int dropByAge = 0;
                if (nowIndex[index] > 0)
                {
                    t2 = dataxs[index][nowIndex[index] - 1];
                    // Two seconds expressed in days.
                    t1 = t2 - DATA_TIME / (24.0 * 3600);
                    // Counts leading points older than t1, stopping one short so the newest point
                    // is never dropped.
                    while (dropByAge < nowIndex[index] - 1)
                    {
                        if (dataxs[index][dropByAge] < t1) dropByAge++;
                        else break;

                    }
                }

                // Taking the larger drop count makes both the count limit and the age limit hold
                // afterwards; keptLen stays at least 1.
                int dropCount = dropByCount > dropByAge ? dropByCount : dropByAge;
                if (dropCount > 0)
                {
                    int keptLen = nowIndex[index] - dropCount;
                    // Array.Copy within the same array handles the overlap, moving the kept points
                    // to the front.
                    Array.Copy(dataxs[index], dropCount, dataxs[index], 0, keptLen);
                    Array.Copy(datays[index], dropCount, datays[index], 0, keptLen);
                    nowIndex[index] = keptLen;
                }
                #endregion
                signalPlot[index].MaxRenderIndex = nowIndex[index] - 1;
            }
            else
            {
                adjBufLenIfNeed(nowIndex[index] + data.Count);
                for (int i = 0; i < data.Count; i++)
                {
                    dataxs[index][nowIndex[index] + i] = ToOADatePrecise(data[i].DateTime);
                    datays[index][nowIndex[index] + i] = data[i].Value;
                }
                // MaxRenderIndex is set before nowIndex advances, hence the explicit -1 on the new
                // count.
                signalPlot[index].MaxRenderIndex = nowIndex[index] + data.Count - 1;
                nowIndex[index] = nowIndex[index] + data.Count;
            }

            signalPlot[index].IsVisible = true;
            if (bAxisAuto) plt.AxisAuto();
        }

        public void addRangeData(int index, List<MeasureModel> data, bool bScroll = true, bool bAxisAuto = true)
        {
            if (data.Count == 0) return;
            // The strict comparison keeps at least one slot free after the batch; a batch that
            // would exactly fill the buffer takes the growing branch.
            if (nowIndex[index] + data.Count < dataxs[index].Length)
            {
                // In an empty buffer dataxs[index][0] is 0, the epoch, so the age test is true;
                // the nowIndex >= data.Count guard keeps such first batches appending.
                bool scrollDue = (nowIndex[index] > MAX_REALTIME_POINT) || countDiffSecs(dataxs[index][0], data[data.Count - 1].DateTime) > DATA_TIME;

                if (nowIndex[index] >= data.Count && scrollDue && bScroll)
                {
                    // Slides the window left by the batch size and writes the batch into the freed
                    // tail; nowIndex and MaxRenderIndex stay unchanged. Example: 1001 stored
                    // points and 10 new ones leave 1001 points, the first 10 gone.
                    Array.Copy(dataxs[index], data.Count, dataxs[index], 0, nowIndex[index] - data.Count);
                    Array.Copy(datays[index], data.Count, datays[index], 0, nowIndex[index] - data.Count);
                    for (int i = 0; i < data.Count; i++)
                    {
                        dataxs[index][nowIndex[index] - data.Count + i] = ToOADatePrecise(data[i].DateTime);
                        datays[index][nowIndex[index] - data.Count + i] = data[i].Value;
                    }
                }
                else
                {
                    for (int i = 0; i < data.Count; i++)
                    {
                        dataxs[index][nowIndex[index] + i] = ToOADatePrecise(data[i].DateTime);
                        datays[index][nowIndex[index] + i] = data[i].Value;
                    }
                    signalPlot[index].MaxRenderIndex = nowIndex[index] + data.Count - 1;
                    nowIndex[index] = nowIndex[index] + data.Count;
                }
            }
            else
            {
                // The batch does not fit, so all series grow before appending.
                adjBufLenIfNeed(nowIndex[index] + data.Count);
                for (int i = 0; i < data.Count; i++)
                {
                    dataxs[index][nowIndex[index] + i] = ToOADatePrecise(data[i].DateTime);
                    datays[index][nowIndex[index] + i] = data[i].Value;
                }
                signalPlot[index].MaxRenderIndex = nowIndex[index] + data.Count - 1;
                nowIndex[index] = nowIndex[index] + data.Count;
            }

            signalPlot[index].IsVisible = true;
            if (bAxisAuto) plt.AxisAuto();
        }

        public void addData(int index, double d,DateTime t, bool bScroll = true, bool bAxisAuto = true)
        {
            if (nowIndex[index] < dataxs[index].Length)
            {
                // Same rule per point: more than 1000 stored points, or a first stored point more
                // than 2 seconds older than t.
                bool scrollDue = (nowIndex[index] > MAX_REALTIME_POINT) || countDiffSecs(dataxs[index][0], t) > DATA_TIME;
                if (nowIndex[index] > 0 && bScroll && scrollDue)
                {
                    // Drops the oldest point and writes the new one into the last filled slot, so
                    // the count stays the same. Example: at 1001 points, each new point replaces
                    // the oldest.
                    Array.Copy(dataxs[index], 1, dataxs[index], 0, nowIndex[index] - 1);
                    Array.Copy(datays[index], 1, datays[index], 0, nowIndex[index] - 1);
                    dataxs[index][nowIndex[index] - 1] = ToOADatePrecise(t);
                    datays[index][nowIndex[index] - 1] = d;
                }
                else
                {
                    dataxs[index][nowIndex[index]] = ToOADatePrecise(t);
                    datays[index][nowIndex[index]] = d;
                    signalPlot[index].MaxRenderIndex = nowIndex[index];
                    nowIndex[index] += 1;
                }
            }
            else
            {
                // Reached when the buffer is full; nowIndex + 1 then exceeds curLength, so the
                // buffer grows by one step.
                adjBufLenIfNeed(nowIndex[index] + 1);
                dataxs[index][nowIndex[index]] = ToOADatePrecise(t);
                datays[index][nowIndex[index]] = d;
                signalPlot[index].MaxRenderIndex = nowIndex[index];
                nowIndex[index] = nowIndex[index] + 1;
            }
            // Any write makes the series visible; bAxisAuto refits the axes to the data on each
            // call.
            signalPlot[index].IsVisible = true;
            if (bAxisAuto) plt.AxisAuto();
        }

        public void updateAxisAuto()
        {
            plt.AxisAuto();
        }

        public void setInnerViewLimit(double xMin = Double.PositiveInfinity, 
            double xMax = Double.NegativeInfinity,
            double yMin= Double.PositiveInfinity,
            double yMax = Double.NegativeInfinity)
        {
            plt.SetInnerViewLimits(xMin, xMax, yMin, yMax,1,1);
        }

        public void setAxisYRange(double min,double max)
        {
            // Passes only y limits, leaving the x arguments at their infinite defaults.
            setInnerViewLimit(yMin: min, yMax: max);
        }

        /// <summary>
        /// Asks for a PNG path with today's date as the default name, returns only when ShowDialog
        /// yields false, then saves the plot to the chosen path.
        /// </summary>
        public void saveImage()
        {
            SaveFileDialog save = new SaveFileDialog();
            save.Filter = "Png(*.png)|*.png";
            save.FileName = DateTime.Now.ToString("yyyyMMdd");
            if (save.ShowDialog() == false)
            {
                return;
            }
            plt.SaveFig(save.FileName);
        }

        public void clearData()
        {
            setAxisYRange(0, 1);
            // Zeroes every buffer without shrinking it; the zeroing matters because the scroll
            // checks read dataxs[i][0]. Each series stays hidden until its next write.
            for (int i = 0; i < seriesNum; i++)
            {
                Array.Clear(dataxs[i], 0, dataxs[i].Length);
                Array.Clear(datays[i], 0, datays[i].Length);
                nowIndex[i] = 0;
                signalPlot[i].MaxRenderIndex = 0;
                signalPlot[i].IsVisible = false;
            }
        }

        public void setXAxisLabel(string str)
        {
            // Axis titles are drawn in blue at 18 points.
            plt.XAxis.Label(str, color: System.Drawing.Color.Blue, fontSize: 18.0f);
        }

        public void setYAxisLabel(string str)
        {
            plt.YAxis.Label(str, color: System.Drawing.Color.Blue, fontSize: 18.0f);

        }
    }
}
