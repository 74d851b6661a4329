/*
 * Analyses captured multi-channel pack data and drives the verification table of this page.
 * drawAllData hands a pack range to the draw worker. The worker plots calibrated, interpolated
 * curves, turns the sample indices in PVMarkPointList into timed points, and then marks peaks and
 * valleys on the UI thread. AnalysisData widens the running extremes Fpmax and Fvmin and fills the
 * peak and valley labels. AnalysisCycle reads those extremes to split channels into cycles,
 * filling the data grid and the mark indices. Samples in each pack are interleaved by channel and
 * are calibrated only after MutlZeroVals is subtracted.
 */
namespace DaltaRen
{
    using DaltaRen.Model;
    using NPOI.Util;
    using ScottPlot;
    using ScottPlot.WPF;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using System.Windows.Media.Effects;
    /// <summary>
    /// Interaction logic for UsbWindow.xaml
    /// </summary>
    public partial class UsbWindow : Page
    {
        /// <summary>
        /// Adds chart marks for the cycle maxima and minima that AnalysisCycle stored as max/min
        /// pairs. Entries 0 and 1 are the first pair, which the data grid also leaves out, so
        /// marking starts at entry 2.
        /// </summary>
        private void markPeakAndValley()
        {
            for (int i = 0; i < chanelNum; i++)
            {
                if (PVMarkPointList[i].Count > 2)
                {
                    int markCount = PVMarkPointList[i].Count;
                    //auto 循环采集个数
                    if (curRunMode==(int)TestType.AUTO_COLLECT &&
                        collectCycle>0)
                    {
                        // Two skipped entries plus one max and one min per cycle. With
                        // collectCycle 3, entries 2 to 7 are marked, which are the same three
                        // cycles the data grid shows.
                        int collectCount = 2 + collectCycle * 2; 
                        if (markCount > collectCount)
                        {
                            markCount = collectCount;
                        }
                    }

                    for (int j = 2; j < markCount; j++)
                    {
                        var point = PVMarkPointList[i][j];
                        // data stays null for indices that fillPVMarkPointData could not place
                        // inside the drawn range.
                        if (point.data ==null) 
                        {
                            continue;
                        }
                        // Points at or before catchTimeBase get no mark.
                        if (point.data.DateTime <= catchTimeBase)
                            continue;

                        // Chart X values are OLE automation dates, so the timestamp is converted
                        // before the mark is added.
                        addMarkPoint(Chart.ToOADatePrecise(point.data.DateTime), point.data.Value, true);

                    }
                }                    
            }
        }

        /// <summary>
        /// Turns the per-channel sample indices stored by AnalysisCycle into timed, calibrated
        /// MeasureModel values. It uses the same tick spacing the draw worker used for the curve,
        /// and runs on the worker before markPeakAndValley reads the results.
        /// </summary>
        private void fillPVMarkPointData(int stPack, int endPack, long diff, int unitsPerPack)
        {
            // A zero sample count or spacing gives no usable position, so nothing is filled.
            if (unitsPerPack <= 0 || diff <= 0)
                return;
            for (int i = 0; i < chanelNum; i++)
            {
                if (PVMarkPointList[i].Count <= 2)
                    continue;
                // Starts at 2 for the same reason markPeakAndValley does, so the first pair is
                // never filled.
                for (int j = 2; j < PVMarkPointList[i].Count; j++)
                {
                    int sampleIndex = PVMarkPointList[i][j].index;
                    if (sampleIndex < 0) continue;
                    // The stored index counts samples for one channel across packs, so dividing by
                    // unitsPerPack gives the pack offset from stPack and the remainder gives the
                    // slot inside that pack.
                    int packOffset = (int)(sampleIndex / unitsPerPack);
                    int slot = sampleIndex % unitsPerPack;
                    int targetPackIndex = stPack + packOffset;
                    // Indices past endPack or past the loaded packs leave the entry's data as it
                    // was.
                    if (targetPackIndex >= stPack && targetPackIndex < endPack
                        && targetPackIndex < allData.Count)
                    {
                        // Samples are interleaved by channel inside a pack. With two channels,
                        // slot 3 of channel 1 sits at 3*2+1 = 7.
                        int targetValIndex = slot * (int)chanelNum + i;
                        if (targetValIndex < 0 || targetValIndex >= allData[targetPackIndex].data.Length)
                            continue;
                        // The raw value is zero-corrected with this channel's offset before
                        // calibration, as on the drawn curve.
                        double realVal = calValByBDData(allData[targetPackIndex].data[targetValIndex] - MutlZeroVals[i], i);
                        // Timestamp offset from stPack start: whole packs before the point times
                        // unitsPerPack samples, plus the position inside the pack, each sample diff
                        // ticks apart. With unitsPerPack 10 and diff 1000, index 23 sits in pack 2
                        // at slot 3, so 2*10*1000 + 3*1000 = 23000 ticks.
                        long ticks = packOffset * unitsPerPack * diff + slot * diff;
                        // Offsets are added to stPack's timestamp, the same origin the curve uses.
                        DateTime dt = allData[stPack].dt.AddTicks(ticks);
                        PVMarkPointList[i][j].data = new MeasureModel()
                        {
                            DateTime = dt,
                            Value = realVal
                        };
                    }
                }
            }
        }
        /// <summary>
        /// BackgroundWorker handler that plots packs stPack to endPack-1 of allData for every
        /// channel. The argument must be an int array holding the start and end pack. Chart data is
        /// added on the worker thread. Axis updates, marks and the refresh are marshalled to the
        /// dispatcher at the end.
        /// </summary>
        private void draw_DoWork(object sender, DoWorkEventArgs e)
        {
            int[] vals = e.Argument as int[];
            int stPack = vals[0];
            int endPack = vals[1];
            // At least two packs are needed to derive a time spacing.
            if (endPack - stPack < 2 || endPack > allData.Count)
                return;

            Chart.clearData();
            //绘图去掉滤波点个数
            int unitsPerPack = (int)DataSize / filterSize;
            // Ticks between samples: the time from the first to the last pack's timestamp, spread
            // over all samples of one channel. With 11 packs of 10 samples spanning 1,100,000
            // ticks, diff is 1,100,000 / 110 = 10,000.
            long diff = (allData[endPack - 1].dt.Ticks - allData[stPack].dt.Ticks) / ((endPack - stPack) * unitsPerPack);
            // Spacing of the interpolated points inside one sample step. insertNum 4 with diff
            // 10,000 gives 2,000 ticks.
            long insertTickSpan = diff / (1 + insertNum);
            long thisTicks = 0;
            double[] lastVal = new double[chanelNum]; //上一个点的y坐标
            // Estimated number of chart points for all channels, including interpolated ones.
            long totalPoints = (endPack - stPack) * chanelNum * unitsPerPack * (1 + insertNum);
            long overSize = 6000000;
            // Above six million points, the draw switches to one point per pack per channel.
            if (totalPoints > overSize)
                StringHelper.TraceLine("totalPoints:" + totalPoints + ",go simple way", true);
            for (int i = stPack; i < endPack; i++)
            {
                for (int j = 0; j < chanelNum; j++)
                {
                    // Simple path: only slot 0 of the pack is drawn, at the pack's own timestamp,
                    // with no interpolation.
                    if (totalPoints > overSize)
                    {
                        Chart.addData(j, calValByBDData(allData[i].data[j] - MutlZeroVals[j], j),
                            allData[i].dt,
                            false, false);
                        continue;
                    }
                    for (int k = 0; k <
                        DataSize / filterSize; k++)
                    {

                        double realVal = calValByBDData(allData[i].data[k * chanelNum + j] - MutlZeroVals[j], j);
                        //补齐点
                        if (i == stPack && k == 0)
                        {
                            lastVal[j] = realVal;
                            continue;
                        }

                        // Linear fill from the previous sample toward this one. lastVal 10,
                        // realVal 20 and insertNum 4 give step 2 and points 10, 12, 14, 16 and 18.
                        // The value 20 is drawn when the next sample starts its step.
                        double step = (realVal - lastVal[j]) / (1 + insertNum);
                        for (int f = 0; f < (1 + insertNum); f++)
                        {
                            double thisVal = lastVal[j] + step * f;
                            // Time is the pack origin thisTicks, plus k sample steps, plus f
                            // interpolation steps, all counted from stPack's timestamp.
                            Chart.addData(j, thisVal,
                                allData[stPack].dt.AddTicks(thisTicks + diff * k + f * insertTickSpan),
                                false, false);
                        }

                        lastVal[j] = realVal;
                    }

                    // Reported once per channel per pack, computed from the absolute pack index i.
                    drawWorker.ReportProgress((i * 100 / (int)chanelNum / (endPack - stPack)));
                }

                // Moves the pack origin forward one pack once all channels of pack i are drawn.
                thisTicks += unitsPerPack * diff;


            }

            // Mark point timestamps use the same diff and unitsPerPack as the drawn curve, so the
            // marks line up with the plotted samples.
            this.fillPVMarkPointData(stPack, endPack, diff, unitsPerPack);

            // Axis, marks and refresh touch UI objects, so they run on the dispatcher after the
            // worker has added all data.
            this.Dispatcher.InvokeAsync(new System.Action(() =>
            {
                Chart.updateAxisAuto();
                if(curRunMode == (int)TestType.AUTO_COLLECT)
                {
                    // The unflagged mark at 0,0 is added only when the mark list is empty, before
                    // the cycle marks.
                    if(markPoints.Count== 0)
                        addMarkPoint(0, 0, false);
                    markPeakAndValley();
                }
                
                plot.Refresh();
                
            }));
        }

        //标定点创造
        private void createJianTable(int lc, int point)
        {
            // Builds verification points as fractions of the range lc and writes them into
            // tbBiaoJD1 to tbBiaoJD10. Only point counts from 1 to 10 are accepted.
            if (point <= 0 || point > 10)
            {
                return;
            }
            // All ten boxes are emptied first, so boxes past the point count stay blank.
            tbBiaoJD1.Text = ""; tbBiaoJD2.Text = ""; tbBiaoJD3.Text = ""; tbBiaoJD4.Text = ""; tbBiaoJD5.Text = "";
            tbBiaoJD6.Text = ""; tbBiaoJD7.Text = ""; tbBiaoJD8.Text = ""; tbBiaoJD9.Text = ""; tbBiaoJD10.Text = "";
            double[] ps = null;
            if (point == 5)
            {
                ps = new double[] { 0.2, 0.4, 0.6, 0.8, 1.0 };
            }
            else if (point == 8)
            {
                // The eight-point table has no 0.7 step.
                ps = new double[] { 0.1, 0.2, 0.3, 0.4, 0.5, 0.6, 0.8, 1.0 };
            }
            else if (point == 10)
            {
                ps = new double[] { 0.1, 0.2, 0.3, 0.4, 0.5, 0.6, 0.7, 0.8, 0.9, 1.0 };
            }
            else
            {
                List<double> fractionList = new List<double>();
                // Other counts use equal steps rounded to two decimals, with the last step forced
                // to 1.0. Point 3 gives 0.33, 0.66 and 1.0, so lc 300 fills about 99, 198 and 300.
                double avg = Math.Round(1 / (double)point, 2);
                for (int i = 1; i <= point; i++)
                {
                    if (i == point)
                    {
                        fractionList.Add(1.0);
                    }
                    else
                    {
                        fractionList.Add(avg * i);
                    }
                }
                ps = fractionList.ToArray();
            }
            if (ps != null)
            {
                for (int i = 0; i < ps.Length; i++)
                {
                    // Boxes are found by name under normalRecord, and a missing box is skipped.
                    TextBox tb = UIHelper.FindChild<TextBox>(this.normalRecord, "tbBiaoJD" + (i + 1));
                    if (tb != null)
                    {
                        tb.Text = (lc * ps[i]).ToString();
                    }

                }
            }

        }

        /// <summary>
        /// Shows either the curve panel or the normal bottom panel, depending on the curve radio
        /// button. Hidden keeps the other panel's layout space. Returns while either panel is still
        /// null.
        /// </summary>
        private void rbgFunSel_Checked(object sender, RoutedEventArgs e)
        {
            if (curveBottom == null || normalBottom == null)
                return;
            if (rgbCurv.IsChecked == true)
            {
                curveBottom.Visibility = Visibility.Visible;
                normalBottom.Visibility = Visibility.Hidden;
            }
            else
            {
                curveBottom.Visibility = Visibility.Hidden;
                normalBottom.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Rebuilds the ten-point verification table from the range typed in tbCGLC. Empty text
        /// leaves the table unchanged, and any exception from parsing or building is swallowed.
        /// </summary>
        private void rbgMainInfoBDDS_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (tbCGLC.Text == "")
                {
                    return;
                }
                int lc = StringHelper.toInt(tbCGLC.Text);
                createJianTable(lc, 10);
            }
            catch
            {

            }
        }
        /// <summary>
        /// Each edit of the range rebuilds the table through the same handler.
        /// </summary>
        private void tbCGLC_TextChanged(object sender, TextChangedEventArgs e)
        {
            rbgMainInfoBDDS_Checked(null, null);
        }

        /// <summary>
        /// Reads a raw sample by a scaled index. index*space is split by chanelCount into a pack
        /// offset and a slot, counted from one pack after startPack. Index 5, space 2 and
        /// chanelCount 4 give 10, so the sample comes from pack startPack+3, slot 2, read at
        /// slot*chanelNum+chanel.
        /// </summary>
        private int getValFromIndex(int startPack, int chanel, int index,
            double space, int chanelCount)
        {
            int pack = (int)(index * space / chanelCount) + 1 + startPack;
            int val = (int)((index * space % chanelCount));
            return allData[pack].data[val * chanelNum + chanel];
        }

        /// <summary>
        /// Starts the draw worker for a pack range and then opens a modal progress dialog.
        /// </summary>
        private void drawAllData(int stPack, int endPack)
        {
            // The capture is drawn with one series for each of its channels. This clears the plot,
            // so the marks leave the list too; the draw adds the hover mark and peaks again.
            Chart.setSeriesNum(chanelNum, 10000);
            ClearAllMarkPoints();
            // Set before RunWorkerAsync so that the worker's ReportProgress calls are allowed.
            drawWorker.WorkerReportsProgress = true;
            drawWorker.RunWorkerAsync(new int[] { stPack, endPack });
            processDlg.PromptMsg = "正在解析数据，请稍候！";
            processDlg.Owner = this.Parent as Window;
            processDlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // ShowDialog blocks here while the worker runs on its own thread.
            processDlg.ShowDialog();
        }

        /// <summary>
        /// Largest raw sample of one channel inside one pack, neither zero-corrected nor
        /// calibrated. Out-of-range pack or channel numbers return 0.
        /// </summary>
        private double getMaxPointInFrame(int packindex, int dataindex)
        {
            if (allData.Count < packindex || dataindex > chanelNum) return 0;
            double ret = double.MinValue;
            for (int i = 0; i < DataSize / filterSize; i++)
            {
                if (ret < allData[packindex].data[i * chanelNum + dataindex])
                {
                    ret = allData[packindex].data[i * chanelNum + dataindex];
                }
            }
            return ret;
        }

        /// <summary>
        /// Smallest raw sample of one channel inside one pack. The same guard returns 0.
        /// </summary>
        private double getMinPointInFrame(int packindex, int dataindex)
        {
            if (allData.Count < packindex || dataindex > chanelNum) return 0;
            double ret = double.MaxValue;
            for (int i = 0; i < DataSize / filterSize; i++)
            {
                if (ret > allData[packindex].data[i * chanelNum + dataindex])
                {
                    ret = allData[packindex].data[i * chanelNum + dataindex];
                }
            }
            return ret;
        }
        //数据分析
        private void AnalysisData(int stPack, int endPack)
        {
            // Finds turning points in each channel's per-pack averages. Writes peak, valley and
            // peak-to-valley statistics to the labels of the first two channels. Needs at least
            // two packs inside allData.
            if (endPack - stPack < 2 || endPack > allData.Count)
                return;

            // Indexed by absolute pack number, so only columns stPack to endPack-1 are filled.
            double[,] avgs = new double[chanelNum, allData.Count];

            //获取数据最大值，最小值和平均数
            for (int i = 0; i < chanelNum; i++)
            {
                int j = stPack;
                while (j < endPack)
                {
                    double temp = 0;
                    for (int k = 0; k < DataSize / filterSize; k++)
                    {
                        temp += allData[j].data[k * chanelNum + i];
                        // Fpmax and Fvmin are only widened here, never reset. They keep extremes
                        // from earlier calls until preview start or zeroing resets them, and
                        // AnalysisCycle reads them.
                        if (allData[j].data[k * chanelNum + i] > Fpmax[i])
                            Fpmax[i] = allData[j].data[k * chanelNum + i];
                        if (allData[j].data[k * chanelNum + i] < Fvmin[i])
                            Fvmin[i] = allData[j].data[k * chanelNum + i];
                    }
                    // One average of raw values per pack.
                    avgs[i, j] = temp / (DataSize / filterSize);
                    j++;
                }
            }
            //取峰值谷值
            int vfFlag = 0;//valleyFlag
            // vfFlag records the last turning point: 1 after a valley, 2 after a peak. It is
            // declared once, so each channel starts with the state the previous channel ended in.
            List<AnalysisP>[] vlist = new List<AnalysisP>[chanelNum];
            for (int i = 0; i < chanelNum; i++)
            {
                vlist[i] = new List<AnalysisP>();
                for (int j = stPack + 1; j < endPack; j++)
                {
                    // A rise between the first two packs makes stPack a valley, and a fall makes
                    // it a peak. Equal averages add nothing.
                    if (j == stPack + 1)
                    {
                        if (avgs[i, j] > avgs[i, j - 1])
                        {
                            // The first turning point takes its extreme from pack stPack.
                            double minp = getMinPointInFrame(stPack, i);
                            vlist[i].Add(new AnalysisP(pValleyFlag.valley, minp));
                            vfFlag = 1;
                        }
                        else if (avgs[i, j] < avgs[i, j - 1])
                        {
                            double maxp = getMaxPointInFrame(stPack, i);
                            vlist[i].Add(new AnalysisP(pValleyFlag.peak, maxp));
                            vfFlag = 2;
                        }
                    }
                    else if (j < endPack - 1)
                    {
                        // A peak is a local maximum of the averages, or any drop to the next pack
                        // after a valley, and valleys mirror this. Averages 5, 7, 9, 6, 4 give a
                        // valley from pack 0, a peak at pack 2, nothing at pack 3, and a valley
                        // from pack 4 at the end.
                        if ((avgs[i, j] > avgs[i, j - 1] &&
                             avgs[i, j] > avgs[i, j + 1]) ||
                            (avgs[i, j] > avgs[i, j + 1] && vfFlag == 1))
                        {
                            // The stored value is the pack's raw extreme, not its average.
                            double maxp = getMaxPointInFrame(j, i);
                            vlist[i].Add(new AnalysisP(pValleyFlag.peak, maxp));
                            vfFlag = 2;
                        }
                        else if ((avgs[i, j] < avgs[i, j - 1] &&
                             avgs[i, j] < avgs[i, j + 1]) ||
                            (avgs[i, j] < avgs[i, j + 1] && vfFlag == 2))
                        {
                            double minp = getMinPointInFrame(j, i);
                            vlist[i].Add(new AnalysisP(pValleyFlag.valley, minp));
                            vfFlag = 1;
                        }
                    }
                    else
                    {

                        // The final pack is a peak when it rose from the pack before and a valley
                        // when it fell.
                        if (avgs[i, j] > avgs[i, j - 1])
                        {
                            // The last pack in the range takes its extreme from endPack - 1.
                            double maxp = getMaxPointInFrame(endPack - 1, i);
                            vlist[i].Add(new AnalysisP(pValleyFlag.peak, maxp));
                        }
                        else if (avgs[i, j] < avgs[i, j - 1])
                        {
                            double minp = getMinPointInFrame(endPack - 1, i);
                            vlist[i].Add(new AnalysisP(pValleyFlag.valley, minp));
                        }
                    }
                }
                // A flat signal yields no turning points, so pack stPack's min and max are used as
                // one valley and one peak.
                if (vlist[i].Count == 0)//都是平底
                {
                    vlist[i].Add(new AnalysisP(pValleyFlag.valley, getMinPointInFrame(stPack, i)));
                    vlist[i].Add(new AnalysisP(pValleyFlag.peak, getMaxPointInFrame(stPack, i)));
                }
            }

            // Statistics use the list entries from the second peak up to the point where the
            // second-to-last peak is reached, leaving out the first and last cycles.
            for (int i = 0; i < chanelNum; i++)
            {
                double maxval = 0;
                double minPeek = double.MaxValue;
                double maxPeek = double.MinValue;
                double maxVa = double.MinValue;
                double minVa = double.MaxValue;
                double minVa2peek = double.MaxValue;
                double maxVa2peek = double.MinValue;
                int indexX = 0, indexN = 0, flagCount = 0;

                // flagCount is the number of peaks in this channel's list.
                for (int j = 0; j < vlist[i].Count; j++)
                {
                    if (vlist[i][j].pType == pValleyFlag.peak)
                        flagCount++;
                }
                int flag = 0;
                for (int j = 0; j < vlist[i].Count; j++)
                {
                    if (vlist[i][j].pType == pValleyFlag.peak) flag++;
                    // With peaks at entries 1, 3, 5 and 7, indexX is 3 and indexN is 5, so entries
                    // 3 to 5 are used. With fewer peaks the window may be empty, and the extremes
                    // then keep their MaxValue and MinValue starting values.
                    if (flag == 2 && indexX == 0) indexX = j;
                    if (flag == flagCount - 1 && indexN == 0) indexN = j;
                }
                for (int j = indexX; j <= indexN; j++)
                {
                    if (vlist[i][j].pType == pValleyFlag.peak)
                    {
                        if (minPeek > vlist[i][j].data)
                            minPeek = vlist[i][j].data;
                        // Each entry after indexX yields one calibrated swing against the entry
                        // before it: a peak minus the preceding entry, or the preceding entry
                        // minus a valley.
                        if (j > indexX)
                        {
                            double value = calValByBDData(vlist[i][j].data - MutlZeroVals[i], i);
                            double prevValue = calValByBDData(vlist[i][j - 1].data - MutlZeroVals[i], i);
                            maxval = value - prevValue;
                        }
                        if (maxPeek < vlist[i][j].data)
                            maxPeek = vlist[i][j].data;
                    }
                    else
                    {
                        if (maxVa < vlist[i][j].data)
                            maxVa = vlist[i][j].data;
                        if (j > indexX)
                        {
                            double value = calValByBDData(vlist[i][j].data - MutlZeroVals[i], i);
                            double prevValue = calValByBDData(vlist[i][j - 1].data - MutlZeroVals[i], i);
                            maxval = prevValue - value;
                        }
                        if (minVa > vlist[i][j].data)
                            minVa = vlist[i][j].data;
                    }
                    // maxVa2peek and minVa2peek track the largest and smallest swing. Calibrated
                    // values peak 10, valley 2, peak 11 give swings 8 and 9.
                    if (j > indexX)
                    {
                        if (maxVa2peek < maxval)
                            maxVa2peek = maxval;
                        if (minVa2peek > maxval)
                            minVa2peek = maxval;
                    }
                }
                // Only the first two channels have labels. Peak and valley extremes are raw, so
                // they are zero-corrected and calibrated here. The swings are already calibrated.
                if (i == 0)
                {
                    lbFPmin1.Content = GetUnitVal(calValByBDData(minPeek - MutlZeroVals[0], 0), 0);
                    lbFVmax1.Content = GetUnitVal(calValByBDData(maxVa - MutlZeroVals[0], 0), 0);
                    lbFPVmax1.Content = GetUnitVal(maxVa2peek, 0);
                    lbFPVmin1.Content = GetUnitVal(minVa2peek, 0);
                }
                else if (i == 1)
                {
                    lbFPmin2.Content = GetUnitVal(calValByBDData(minPeek - MutlZeroVals[1], 1), 1);
                    lbFVmax2.Content = GetUnitVal(calValByBDData(maxVa - MutlZeroVals[1], 1), 1);
                    lbFPVmax2.Content = GetUnitVal(maxVa2peek, 1);
                    lbFPVmin2.Content = GetUnitVal(minVa2peek, 1);

                }
                if (i == 0)
                {
                    lbFPmax1.Content = GetUnitVal(calValByBDData(maxPeek - MutlZeroVals[0], 0), 0);
                    lbFVmin1.Content = GetUnitVal(calValByBDData(minVa - MutlZeroVals[0], 0), 0);
                }
                else if (i == 1)
                {
                    lbFPmax2.Content = GetUnitVal(calValByBDData(maxPeek - MutlZeroVals[1], 1), 1);
                    lbFVmin2.Content = GetUnitVal(calValByBDData(minVa - MutlZeroVals[1], 1), 1);
                }


            }
        }

        /// <summary>
        /// Relative error in percent of tbXHZQ against tbXHJS, computed as (zq - js) * 100 / js, so
        /// 10.5 against 10 gives 5. Returns when either box is empty or the divisor text is 0.
        /// </summary>
        private void AnalysisWC()
        {
            if (tbXHZQ.Text == "" || tbXHJS.Text == "" || tbXHJS.Text == "0")
                return;
            double zq = StringHelper.toDouble(tbXHZQ.Text, -1);
            double js = StringHelper.toDouble(tbXHJS.Text, -1);
            double wc = (zq - js) * 100 / js;
            tbJSWC.Text = StringHelper.toStringByDouble(wc, 2) + "%";
        }

        /// <summary>
        /// Writes one cycle's min, max and amplitude into the grid. Even i goes to the first column
        /// set of row i/2 and odd i to the second, so i 5 goes to row 2, second set. i above 11 is
        /// ignored, which allows at most six rows. Every value uses the decimal count senorXSW[0].
        /// </summary>
        private void setDataGrid(int i, double min, double max)
        {
            if (i > 11)
                return;
            if (i % 2 == 0)
            {
                gridDatas[i / 2].Min1 = StringHelper.toStringByDouble(min, senorXSW[0]);
                gridDatas[i / 2].Max1 = StringHelper.toStringByDouble(max, senorXSW[0]);
                gridDatas[i / 2].Amp1 = StringHelper.toStringByDouble(max - min, senorXSW[0]);
            }
            else
            {
                gridDatas[i / 2].Min2 = StringHelper.toStringByDouble(min, senorXSW[0]);
                gridDatas[i / 2].Max2 = StringHelper.toStringByDouble(max, senorXSW[0]);
                gridDatas[i / 2].Amp2 = StringHelper.toStringByDouble(max - min, senorXSW[0]);
            }
        }

        //自动分析
        private void AnalysisCycle(int stPack, int endPack)
        {
            // Splits each channel into cycles with a hysteresis band. For each cycle it stores the
            // max and min values and their sample indices. Channel 0's cycles fill the grid, and
            // the draw worker later turns the indices into marks.
            if (endPack - stPack < 2 || endPack > allData.Count)
                return;

            clearDataGrid();
            List<double>[] max = new List<double>[chanelNum];
            List<double>[] min = new List<double>[chanelNum];

            for (int i = 0; i < chanelNum; i++)
            {
                double maxval = double.MinValue;
                double minval = double.MaxValue;
                int curValIndex = 0, minValIndex = 0;
                int maxIndex = 0, minIndex = 0;
                // The span uses the Fpmax and Fvmin values left by AnalysisData. A zero span skips
                // the channel and leaves its lists null.
                double maxP = calValByBDData(Fpmax[i] - MutlZeroVals[i], i);
                double minP = calValByBDData(Fvmin[i] - MutlZeroVals[i], i);
                double cycleLc = Math.Abs(maxP - minP);
                if (cycleLc <= 0)
                    continue;
                // The band is 5% of the span on either side of cycleThreshold, so span 200 and
                // threshold 100 give 90 to 110.
                double rangePerc = cycleLc * 0.05;
                double lowThreshold = this.cycleThreshold - rangePerc;
                double highThreshold = this.cycleThreshold + rangePerc;
                bool outThreshold = false;
                // Cleared here, so marks from earlier ranges are dropped.
                PVMarkPointList[i].Clear();
                max[i] = new List<double>();
                min[i] = new List<double>();
                for (int j = stPack; j < endPack; j++)
                {
                    for (int k = 0; k < DataSize / filterSize; k++)
                    {
                        double val = calValByBDData(allData[j].data[k * chanelNum + i] - MutlZeroVals[i], i);
                        if (val > maxval)
                        {
                            maxval = val;
                            maxIndex = curValIndex;
                        }

                        if (val < minval)
                        {
                            minval = val;
                            minIndex = minValIndex;
                        }
                        // A cycle closes when a sample rises above the high edge after one has
                        // fallen below the low edge. The max and min since the previous close are
                        // stored, max index first, and then both are reset.
                        if (outThreshold)
                        {
                            if (val > highThreshold)
                            {
                                max[i].Add(maxval);
                                min[i].Add(minval);

                                PVMarkPointList[i].Add(new PVData() { index = maxIndex });
                                PVMarkPointList[i].Add(new PVData() { index = minIndex });

                                maxval = double.MinValue;
                                minval = double.MaxValue;
                                outThreshold = false;
                            }
                        }
                        else
                        {
                            if (val < lowThreshold)
                            {
                                outThreshold = true;
                            }
                        }

                        // Both counters count this channel's samples from stPack and stay equal,
                        // which is the numbering fillPVMarkPointData expects.
                        curValIndex++;
                        minValIndex++;
                    }
                }
            }
            // Only channel 0 is shown. Cycle 0 starts at stPack and is left out, so up to count-1
            // cycles are listed.
            if (max[0] != null && max[0].Count > 1)
            {

                int showCount = max[0].Count - 1;
                // In auto-collect mode the list is capped at collectCycle, the same number of
                // cycles markPeakAndValley marks.
                if (curRunMode == (int)TestType.AUTO_COLLECT &&
                   collectCycle > 0 &&
                   showCount > collectCycle)
                {
                    showCount = collectCycle;
                }

                for (int i = 1; i <= showCount; i++)
                {
                    // setDataGrid accepts twelve cells, but this loop stops after eleven cycles.
                    if (i > 11)
                    {
                        break;
                    }
                    setDataGrid(i - 1, min[0][i], max[0][i]);

                }
            }
        }

        //预览/启动采集
        private void bStartPreviewEvent(object sender, MouseButtonEventArgs e)
        {
            // Toggles live preview. Starting needs an open device, no running verification, and a
            // calibration file loaded for at least one channel.
            if (m_open)
            {
                if (isJian)
                {
                    showMsg("请先停止检定！");
                    return;
                }
                if (isLoadBiao[0] || isLoadBiao[1])
                {
                    tbManSetLCL.Focus();
                    if (!isPreview)
                    {
                        // Starting clears the curve buffers, chart and marks, so the preview
                        // begins with an empty plot.
                        Chart.SetXAxisVisible(false);
                        for (int i = 0; i < chanelNum; i++)
                            chartCurvData[i].Clear();
                        curvDataCounter = 0;
                        Chart.clearData();
                        ClearAllMarkPoints();
                        // All twelve extreme slots get sentinel values so that the first sample
                        // replaces them.
                        for (int i = 0; i < 12; i++)
                        {
                            Fpmax[i] = int.MinValue;
                            Fpmin[i] = int.MaxValue;
                            Fvmax[i] = int.MinValue;
                            Fvmin[i] = int.MaxValue;
                            Fpvmax[i] = int.MinValue;
                            Fpvmin[i] = int.MaxValue;
                            preVal[i] = 0;
                        }

                        // The start time is taken now, and the previous times are set to
                        // catchTimeBase.
                        catchBeginTime = DateTime.Now;
                        preTime = catchTimeBase;
                        preFlashTime = catchTimeBase;
                        catchCount = 0;
                        btnPreview.Content = "停止预览";
                        isPreview = true;
                    }
                    else
                    {
                        // Stopping only changes the flag and the label, and the captured data
                        // stays.
                        btnPreview.Content = "启动预览";
                        isPreview = false;
                    }
                }
                else
                    MessageBox.Show("没有加载传感器标定文件", "错误");
            }
            else
                MessageBox.Show("没有检测到可用设备", "错误");
        }

        /// <summary>
        /// Returns the first cell of the next row of the verification table from a name of the form
        /// bJian{row}_{column}. Row 10 wraps to bJian1_1, and bJian4_3 gives bJian5_1. Returns null
        /// for other names or when the next row's tbBiaoJD box is missing.
        /// </summary>
        private Border getNextJianBorder(Border border)
        {
            string name = border.Name;
            name = name.Replace("bJian", "");
            string[] pos = name.Split('_');
            if (pos.Length == 2)
            {
                int index1 = StringHelper.toInt(pos[0]);
                int index2 = StringHelper.toInt(pos[1]);
                TextBox tb = null;
                if (index1 + 1 > 10)
                {
                    tb = UIHelper.FindChild<TextBox>(this.normalRecord, "tbBiaoJD1");
                    if (tb == null)
                    {
                        return null;
                    }
                    Border r = biaoControls["bJian" + (1) + "_" + 1] as Border;
                    return r;
                }
                else
                {
                    tb = UIHelper.FindChild<TextBox>(this.normalRecord, "tbBiaoJD" + (index1 + 1));
                    if (tb == null)
                    {
                        return null;
                    }
                    Border r = biaoControls["bJian" + (index1 + 1) + "_1"] as Border;
                    return r;
                }
            }
            else
            {
                return null;
            }

        }
        /// <summary>
        /// Writes vals into column index+1 of the border's row, and index must be 0 to 7. bJian3_1
        /// with index 4 writes to bJian3_5.
        /// </summary>
        private void setJianBorderVal(Border border, int index, string vals)
        {
            string name = border.Name;
            name = name.Replace("bJian", "");
            string[] pos = name.Split('_');
            if (pos.Length == 2 && index >= 0 && index < 8)
            {
                int index1 = StringHelper.toInt(pos[0]);
                int index2 = StringHelper.toInt(pos[1]);

                Border cell = biaoControls["bJian" + index1 + "_" + (index + 1)] as Border;
                TextBox tb = GetBiaoTextBox(cell);
                if (tb != null)
                {
                    tb.Text = vals;
                }
            }

        }
        //制表相关
        private Border getNextBiaoBorder(Border border)
        {
            // Moves down a column of the bBiao{row}_{column} table until row currPoint+1, then
            // goes to row 1 of the next column. The last row of column 3 returns the same border.
            // With currPoint 5, bBiao6_2 gives bBiao1_3.
            string name = border.Name;
            name = name.Replace("bBiao", "");
            string[] pos = name.Split('_');
            if (pos.Length == 2)
            {
                int index1 = StringHelper.toInt(pos[0]);
                int index2 = StringHelper.toInt(pos[1]);

                if (index1 < (currPoint + 1))
                {
                    Border r = biaoControls["bBiao" + (index1 + 1) + "_" + index2] as Border;
                    return r;
                }
                else
                {
                    if (index2 >= 3)
                    {
                        return border;
                    }
                    Border r = biaoControls["bBiao" + 1 + "_" + (index2 + 1)] as Border;
                    return r;
                }
            }
            else
            {
                return null;
            }

        }

        private void bJianDingBack_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Copies the analysis labels of both channels, joined by a comma, into the selected row.
        /// Columns 1 to 6 come from the peak and valley labels and column 8 from lbFHz, while
        /// column 7 is left as it is. Then the next row is selected.
        /// </summary>
        private void bJianReord_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (selectBorder != null)
            {

                // A null label content gives an empty part, so the cell still splits into two
                // parts on export.
                setJianBorderVal(selectBorder, 0, lbFPmax1.Content?.ToString() + "," + lbFPmax2.Content?.ToString());
                setJianBorderVal(selectBorder, 1, lbFPmin1.Content?.ToString() + "," + lbFPmin2.Content?.ToString());
                setJianBorderVal(selectBorder, 2, lbFVmax1.Content?.ToString() + "," + lbFVmax2.Content?.ToString());
                setJianBorderVal(selectBorder, 3, lbFVmin1.Content?.ToString() + "," + lbFVmin2.Content?.ToString());
                setJianBorderVal(selectBorder, 4, lbFPVmax1.Content?.ToString() + "," + lbFPVmax2.Content?.ToString());
                setJianBorderVal(selectBorder, 5, lbFPVmin1.Content?.ToString() + "," + lbFPVmin2.Content?.ToString());
                setJianBorderVal(selectBorder, 7, lbFHz1.Content?.ToString() + "," + lbFHz2.Content?.ToString());
                Border next = getNextJianBorder(selectBorder);
                if (next != null)
                {
                    setBorderSelect(next);
                }
            }

        }

        /// <summary>
        /// Gathers the header boxes, the ten verification rows and four cycle values, and passes
        /// them to the spreadsheet export.
        /// </summary>
        private void exportJianData()
        {
            ExportUsbDataMDL usb = new ExportUsbDataMDL();
            usb.CCBH = tbCGCCBH.Text.ToString();
            usb.KHMC = tbCGKHMC.Text.ToString();
            usb.YQMC = tbCGYQMC.Text.ToString();
            usb.XH = tbCGXH.Text.ToString();
            usb.LC = tbCGLC.Text.ToString();
            usb.SCCJ = tbCGSCCJ.Text.ToString();
            usb.CCYJ = CBCGCCYJ.Text.ToString();
            usb.CCDD = tbCGCCDD.Text.ToString();
            usb.WD = tbCGWD.Text.ToString();
            usb.SD = tbCGSD.Text.ToString();
            usb.JDRQ = tbCGJDRQ.Text.ToString();
            usb.JianLDXDWC = tbJianLDXDWC.Text.ToString();
            usb.JianLDPY = tbJianLDPY.Text.ToString();
            List<USBJDData> datas = new List<USBJDData>();
            // Each row reads its point from tbBiaoJD and eight cells. A cell must split into
            // exactly two comma parts, one per channel, or its fields keep their defaults.
            for (int i = 1; i <= 10; i++)
            {
                USBJDData us = new USBJDData();
                TextBox tb = UIHelper.FindChild<TextBox>(this.normalRecord, "tbBiaoJD" + i);
                us.JDD = tb.Text;
                for (int j = 1; j <= 8; j++)
                {
                    Border b = UIHelper.FindChild<Border>(this.normalRecord, "bJian" + i + "_" + j);
                    TextBox tbJian = b.Child as TextBox;
                    string[] vals = tbJian.Text.Split(',');
                    if (vals.Length != 2)
                    {
                        continue;
                    }
                    // Columns 1 to 6 map to the YQSZ pairs, column 7 to JPZ and column 8 to PLZ.
                    if (j == 1)
                    {
                        us.YQSZ11 = vals[0];
                        us.YQSZ21 = vals[1];
                    }
                    else if (j == 2)
                    {
                        us.YQSZ12 = vals[0];
                        us.YQSZ22 = vals[1];
                    }
                    else if (j == 3)
                    {
                        us.YQSZ13 = vals[0];
                        us.YQSZ23 = vals[1];
                    }
                    else if (j == 4)
                    {
                        us.YQSZ14 = vals[0];
                        us.YQSZ24 = vals[1];
                    }
                    else if (j == 5)
                    {
                        us.YQSZ15 = vals[0];
                        us.YQSZ25 = vals[1];
                    }
                    else if (j == 6)
                    {
                        us.YQSZ16 = vals[0];
                        us.YQSZ26 = vals[1];
                    }
                    else if (j == 7)
                    {
                        us.JPZ1 = vals[0];
                        us.JPZ2 = vals[1];
                    }
                    else if (j == 8)
                    {
                        us.PLZ1 = vals[0];
                        us.PLZ2 = vals[1];
                    }
                }
                datas.Add(us);
            }
            // -1 is passed as the fallback value for text that cannot be parsed.
            xhldata[0] = StringHelper.toDouble(tbXHZQ.Text,-1);
            xhldata[1] = StringHelper.toDouble(tbXHPL.Text, -1);
            xhldata[2] = StringHelper.toDouble(tbXHJS.Text, -1);
            // The percent sign that AnalysisWC appends is trimmed before parsing.
            xhldata[3] = StringHelper.toDouble(tbJSWC.Text.TrimEnd('%'), -1);
            ExportXlsHelper.ExportUsbJianData(usb, datas, recordGridData, isDataRecord,xhldata);
        }

        private void bJianRecordExportxls_Event(object sender, MouseButtonEventArgs e)
        {
            // In manual and auto modes, the grid is recorded into slot curRunMode - 1 and that
            // slot is flagged for export. Auto mode also saves the plot image into the template
            // directory before the export runs.
            if (curRunMode == (int)TestType.MANUAL_COLLECT ||
                curRunMode == (int)TestType.AUTO_COLLECT)
            {
                recordGridDatas(curRunMode - 1);
                isDataRecord[curRunMode - 1] = true;
                if(curRunMode == (int)TestType.AUTO_COLLECT)
                    plot.Plot.SaveFig(ExportXlsHelper.BaseDir + ExportXlsHelper.UsbJianTemplateRoot + "xhl_test.png");
            }
            exportJianData();


        }

        private void bJianSelectExportxls_Event(object sender, MouseButtonEventArgs e)
        {

        }


        private void bZhengRecordExportxls_Event(object sender, MouseButtonEventArgs e)
        {

        }

        private void bZhengSelectExportxls_Event(object sender, MouseButtonEventArgs e)
        {

        }

        private void btnTClearZeroEvent(object sender, MouseButtonEventArgs e)
        {

            // Zeroes one channel chosen by the 1-based number in the button name btnClrZ{n}. Its
            // offset becomes the current raw device value and its extremes are reset to sentinels,
            // so btnClrZ2 zeroes channel index 1. int.Parse throws on a non-numeric suffix.
            Border b = sender as Border;
            string name = b.Name;
            if (name.StartsWith("btnClrZ"))
            {
                string number = name.Replace("btnClrZ", "");
                int index = int.Parse(number);
                StringHelper.TraceLine("click " + index,true);
                MutlZeroVals[index - 1] = realDeviceVals[index - 1];
                Fpmax[index - 1] = Int32.MinValue;
                Fpmin[index - 1] = Int32.MaxValue;
                Fvmax[index - 1] = Int32.MinValue;
                Fvmin[index - 1] = Int32.MaxValue;
                Fpvmax[index - 1] = Int32.MinValue;
                Fpvmin[index - 1] = Int32.MaxValue;
            }

        }
        /// <summary>
        /// Returns the border's child when it is a TextBox, otherwise null.
        /// </summary>
        private TextBox GetBiaoTextBox(Border border)
        {
            if (border.Child is TextBox)
            {
                return (border.Child as TextBox);
            }
            return null;

        }
        //清空标定表格
        private void bClearJianDingData_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // After confirmation, empties columns 1 to 6 of rows 1 to 10 and keeps columns 7 and
            // 8. Missing cells are skipped.
            MessageBoxResult res = MessageBox.Show("确定清空表格吗？", "提示", MessageBoxButton.OKCancel, MessageBoxImage.Question);
            if (res == MessageBoxResult.OK)
            {
                for (int i = 1; i <= 6; i++)
                {
                    for (int j = 1; j <= 10; j++)
                    {
                        Border b = UIHelper.FindChild<Border>(this.normalRecord, "bJian" + j + "_" + i);
                        if (b != null)
                        {
                            TextBox tb = GetBiaoTextBox(b);
                            if (tb != null)
                            {
                                tb.Text = "";
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Ends calibration by resetting the first channel's labels and the flag. Without an open
        /// device only a message is shown, and isBiao stays set.
        /// </summary>
        private void endSenorBiaoDing()
        {
            if (m_open)
            {
                lbRealVal1.Content = "--";
                lbRealValSmall1.Content = "--";
                lbFPmax1.Content = "--";
                lbFPmin1.Content = "--"; ;
                lbFVmax1.Content = "--";
                lbFVmin1.Content = "--"; ;
                lbFPVmax1.Content = "--";
                lbFPVmin1.Content = "--"; ;
                isBiao = false;
                lbStartBiaoDing.Content = "开始标定";
            }
            else
            {
                showMsg("停止标定失败");
            }
        }
        /// <summary>
        /// Starts calibration on an open device. Clears lmdBufs, selects the first table cell
        /// bBiao1_1 and resets the first channel's labels before setting isBiao.
        /// </summary>
        private void startSenorBiaoDing()
        {
            if (m_open)
            {
                lmdBufs.Clear();
                Border bBiao1 = UIHelper.FindChild<Border>(this.tableBiao, "bBiao1_1");
                setBorderSelect(bBiao1);
                lbStartBiaoDing.Content = "停止标定";
                lbRealVal1.Content = "--";
                lbRealValSmall1.Content = "--";
                lbFPmax1.Content = "--";
                lbFPmin1.Content = "--";
                lbFVmax1.Content = "--";
                lbFVmin1.Content = "--";
                lbFPVmax1.Content = "--";
                lbFPVmin1.Content = "--";
                isBiao = true;
            }
            else
            {
                showMsg("没有设备接入");
            }
        }
        /// <summary>
        /// Toggles calibration according to isBiao.
        /// </summary>
        private void bBeginBiao_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (isBiao)
            {
                endSenorBiaoDing();
            }
            else
            {
                startSenorBiaoDing();
            }
        }


    }
}
