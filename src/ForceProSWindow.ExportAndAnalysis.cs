/*
 * Exports captured packs to spreadsheet files, draws them on the chart, finds peaks, valleys and
 * cycles, and drives the verification tables. Every routine reads the shared allData list: each
 * pack has a timestamp dt and a data array interleaved by channel, with sample s of channel c at
 * data[s * chanelNum + c]. Raw values have MutlZeroVals subtracted and pass through calValByBDData
 * before display. The export and the chart draw run on BackgroundWorkers while a modal progress
 * dialog is shown. Peak and valley marks depend on call order: AnalysisCycle stores sample indices
 * in PVMarkPointList, draw_DoWork turns those indices into times and values, and markPeakAndValley
 * plots them.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using log4net;
using Microsoft.Win32;
using NPOI.SS.UserModel;
using System.ComponentModel;

namespace DaltaRen
{
    /// <summary>
    /// ForceProSWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ForceProSWindow : Page
    {
        /// <summary>
        /// Writes packs [stPack, endPack) as one XLSX sheet, with a time column followed by one
        /// numeric column per channel. When insertNum is above zero, insertNum linearly
        /// interpolated rows go before every sample except the first. counter is shared across
        /// calls and advanced once per pack, so progress runs across all files of one export. The
        /// method returns true only when the file is written.
        /// </summary>
        private bool saveRangeData(int stPack, int endPack, string filename, ref uint counter, int totalCount)
        {
            // A range of fewer than two packs is rejected, so a single pack never produces a file.
            if ((endPack - stPack) < 2 || endPack > this.allData.Count)
                return false;
            bool res = false;
            IWorkbook workbook = null;
            // SXSSFWorkbook streams rows so large chunks do not hold every row in memory; the
            // result is XLSX content.
            workbook = new NPOI.XSSF.Streaming.SXSSFWorkbook();

            ISheet sheet1 = workbook.CreateSheet("Usb数据");
            IRow row1 = sheet1.CreateRow(0);
            sheet1.SetColumnWidth(0, 3000);

            List<string> titles = new List<string>();
            titles.Add("时间");

            // Channel columns are numbered from 1, so two channels give the headers 时间, 1路, 2路.
            for (uint i = 0; i < this.chanelNum; i++)
            {
                titles.Add((i + 1).ToString() + "路");
            }
            int colIndex = 0;
            foreach (string item in titles)
            {
                ICell cell = row1.CreateCell(colIndex);
                cell.SetCellType(CellType.String);
                cell.SetCellValue(item);
                colIndex++;
            }

            // The number of fractional second digits follows sampleRate: three at 5000 or below,
            // four at exactly 10000, and six otherwise.
            string formatStr = "mm:ss.ffffff";
            if (this.sampleRate <= 5000)
                formatStr = "mm:ss.fff";
            else if (this.sampleRate == 10000)
                formatStr = "mm:ss.ffff";
            // Time per sample is estimated from the span between the first and last pack
            // timestamps. Example: a 10,000,000-tick span over 1000 samples per channel gives
            // spaceTimes 10,000. With insertNum 1, intervalTimes is 5,000.
            var interval = (this.allData[endPack - 1].dt.Ticks - this.allData[stPack].dt.Ticks);
            long points = 0;
            for (int i = stPack; i < endPack; i++)
            {
                points += this.allData[i].data.Length / this.chanelNum;
            }
            long spaceTimes = interval / points;
            long intervalTimes = spaceTimes / (1 + insertNum);
            long prevTimes = 0;

            // prevVals holds the previous sample's calibrated values for interpolation. A null
            // prevTime means no data row has been written yet in this range.
            List<double> prevVals = new List<double>();
            List<double> intervalVals = new List<double>();
            string prevTime = null;

            List<string> datas = new List<string>();
            int row = 1;
            for (int i = stPack; i < endPack; i++)
            {
                // j steps one frame at a time, so j + s indexes channel s of the current sample.
                for (uint j = 0; j < this.allData[i].data.Length; j += this.chanelNum)
                {
                    uint sampleIndex = j / this.chanelNum;
                    // Interpolated rows go between the previous sample and this one, and are
                    // skipped for the first sample of the range.
                    if (insertNum > 0 && prevTime != null)
                    {
                        intervalVals.Clear();
                        for (int s = 0; s < prevVals.Count; s++)
                        {
                            double valT1 = calValByBDData(this.allData[i].data[j + s] - this.MutlZeroVals[s], s);

                            double val = valT1 - prevVals[s];
                            // The per-channel step is the difference divided by insertNum + 1.
                            // From 10 to 20 with insertNum 1, the step is 5.
                            intervalVals.Add(val / (insertNum + 1));
                        }
                        for (int s = 0; s < insertNum; s++)
                        {
                            datas.Clear();
                            // Interpolated row s is stamped at sub-slot s of this sample's slot.
                            // With spaceTimes 10,000 and insertNum 1, row 0 sits at the slot
                            // start.
                            prevTime = this.allData[stPack].dt.AddTicks(prevTimes + spaceTimes * sampleIndex + s * intervalTimes).ToString(formatStr);
                            datas.Add(prevTime);
                            for (int k = 0; k < this.chanelNum; k++)
                            {
                                // Row s gets prev + step * (s + 1). In the 10 to 20 example that
                                // gives 15.
                                string val = GetUnitVal(prevVals[k] + intervalVals[k] * (s + 1), k);
                                datas.Add(val);
                            }
                            colIndex = 0;
                            row1 = sheet1.CreateRow(row);
                            foreach (string item in datas)
                            {
                                ICell cell = row1.CreateCell(colIndex);
                                // Column 0 holds the time as text. The other columns parse
                                // GetUnitVal's string back into a number, so the cell stores the
                                // value as GetUnitVal formatted it.
                                if (colIndex == 0)
                                {
                                    cell.SetCellType(CellType.String);
                                    cell.SetCellValue(item);
                                }
                                else
                                {
                                    cell.SetCellType(CellType.Numeric);
                                    cell.SetCellValue(double.Parse(item));
                                }
                                colIndex++;
                            }
                            row++;
                        }
                    }

                    datas.Clear();
                    prevVals.Clear();
                    row1 = sheet1.CreateRow(row);
                    // The real sample takes the last sub-slot, insertNum * intervalTimes. In the
                    // example that is slot start + 5,000 ticks, after the interpolated row.
                    prevTime = this.allData[stPack].dt.AddTicks(prevTimes + spaceTimes * sampleIndex + insertNum * intervalTimes).ToString(formatStr);

                    datas.Add(prevTime);
                    for (int s = 0; s < this.chanelNum; s++)
                    {
                        // The calibrated value is kept in prevVals so the next sample can
                        // interpolate from it.
                        prevVals.Add(this.calValByBDData(this.allData[i].data[j + s] - this.MutlZeroVals[s], s));
                        string dataStr = this.GetUnitVal(prevVals[s], s);
                        datas.Add(dataStr);
                    }

                    colIndex = 0;
                    foreach (string item in datas)
                    {
                        ICell cell = row1.CreateCell(colIndex);
                        if (colIndex == 0)
                        {
                            cell.SetCellType(CellType.String);
                            cell.SetCellValue(item);
                        }
                        else
                        {
                            cell.SetCellType(CellType.Numeric);
                            cell.SetCellValue(double.Parse(item));
                        }
                        colIndex++;
                    }
                    row++;
                }
                // prevTimes moves to the start of the next pack's slots, which is samples in this
                // pack times spaceTimes.
                prevTimes += this.allData[i].data.Length / this.chanelNum * spaceTimes;
                counter++;
                // The percentage is taken against totalCount, the pack count of the whole export,
                // so it reaches 100 only after the last file.
                this.worker.ReportProgress((int)(counter * 100) / totalCount);
            }

            // The workbook is serialized into memory first, and that buffer is then written to
            // disk.
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            workbook.Write(ms);
            workbook = null;     //清空workbook对应的内存;

            try
            {
                // FileMode.Create replaces an existing file of the same name.
                using (System.IO.FileStream fileStream = new System.IO.FileStream(filename, System.IO.FileMode.Create, System.IO.FileAccess.Write))
                {
                    byte[] data = ms.ToArray();
                    fileStream.Write(data, 0, data.Length);
                    fileStream.Flush();
                    res = true;
                }
            }
            catch (Exception)
            {
                // A failed write shows a message and leaves res false. The workbook content is
                // discarded.
                MessageBox.Show(filename + "保存失败，请检查文件是否被打开");
            }
            ms.Close();
            ms.Dispose();
            return res;
        }

        /// <summary>
        /// Starts the export after checking that verification has stopped and that captured data
        /// exists.
        /// </summary>
        private void bExportData_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.isJian)
            {
                MessageBox.Show("请先结束检定，再导出数据。");
                return;
            }

            if (this.allData.Count == 0)
            {
                MessageBox.Show("没有检定数据，请先进行数据检定。");
                return;
            }

            // The filter offers xlsx and csv. The chosen extension later selects which saver
            // writes each chunk.
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "Excel(*.xlsx)|*.xlsx|Excel(*.csv)|*.csv";
            sfd.FileName = "UsbData" + DateTime.Now.ToString("yyyyMMdd");
            if (sfd.ShowDialog() == false)
                return;

            // worker_DoWork reads the name from this field, so it must be set before the worker
            // starts.
            this.exportDataFileName = sfd.FileName;
            //是否支持进度报告
            worker.WorkerReportsProgress = true;
            // The worker starts before ShowDialog. ShowDialog blocks here until
            // worker_RunWorkerCompleted hides the dialog.
            worker.RunWorkerAsync();
            this.processDlg.PromptMsg = "正在导出数据，请稍候！";
            this.processDlg.Owner = Parent as Window;
            this.processDlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this.processDlg.ShowDialog();
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.processDlg.Hide();
            // Only an exception raised in worker's own DoWork is reported. The dialog is hidden
            // either way.
            if (e.Error != null && sender == worker)
            {
                MessageBox.Show("导出数据失败：" + e.Error.Message, "错误");
            }
        }

        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Maps the worker's percentage onto the progress dialog.
            this.processDlg.ProgressValue = e.ProgressPercentage;
        }

        //在worker_RunWorkerCompleted中可以进行一些善后工作，比如当后台异步调用完毕时更新UI等
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Splits the export into files of about one million raw values, reduced by the
            // interpolation factor. Example: insertNum 1 gives perTotal 500,000, and an average
            // pack of 2000 values gives 250 packs per file. With 600 packs that makes two full
            // files and a remainder of 100.
            int perTotal = 1000000 / (1 + this.insertNum);
            int samplePacks = Math.Min(100, this.allData.Count);
            int tmpTotal = 0;
            for (int i = 0; i < samplePacks; i++)
            {
                tmpTotal += this.allData[i].data.Length;
            }
            // The average pack size is taken from at most the first 100 packs, not from all of
            // them.
            int avgTotal = tmpTotal / samplePacks;
            int perPackNum = perTotal / avgTotal;
            int fullFiles = this.allData.Count / perPackNum;
            int restPacks = this.allData.Count % perPackNum;
            // The name is split at its last dot. Chunks are saved as name-0.ext, name-1.ext and so
            // on.
            int dotIndex = this.exportDataFileName.LastIndexOf('.');
            String[] nameParts = new String[] { this.exportDataFileName.Substring(0, dotIndex), this.exportDataFileName.Substring(dotIndex + 1) };

            uint counter = 0;
            for (int i = 0; i < fullFiles; i++)
            {
                // Only an extension exactly equal to "csv" goes to the CSV saver. Every other
                // extension is written as XLSX.
                if (nameParts[1] == "csv")
                    this.saveRangeData2csv(i * perPackNum, (i + 1) * perPackNum, nameParts[0] + "-" + i.ToString() +
                    "." + nameParts[1], ref counter, this.allData.Count);
                else
                    this.saveRangeData(i * perPackNum, (i + 1) * perPackNum, nameParts[0] + "-" + i.ToString() +
                    "." + nameParts[1], ref counter, this.allData.Count);
            }
            // Leftover packs go into one more numbered file. A remainder of a single pack fails
            // saveRangeData's range check and writes nothing.
            if (restPacks > 0)
            {
                if (nameParts[1] == "csv")
                    this.saveRangeData2csv(fullFiles * perPackNum, fullFiles * perPackNum + restPacks, nameParts[0] +
                    "-" + fullFiles.ToString() + "." + nameParts[1], ref counter, this.allData.Count);
                else
                    this.saveRangeData(fullFiles * perPackNum, fullFiles * perPackNum + restPacks, nameParts[0] +
                    "-" + fullFiles.ToString() + "." + nameParts[1], ref counter, this.allData.Count);
            }
        }

        /// <summary>
        /// Entries 0 and 1 of each channel's list are skipped. Only entries from index 2 onward get
        /// a chart mark, and only those have their data set in draw_DoWork. An entry whose sample
        /// draw_DoWork did not reach has no data and is skipped.
        /// </summary>
        private void markPeakAndValley()
        {
            for (int j = 0; j < this.chanelNum; j++)
            {
                // A channel whose list holds only the first pair has nothing to mark.
                if (PVMarkPointList[j].Count > 2)
                {
                    for (int i = 2; i < PVMarkPointList[j].Count; i++)
                    {
                        if (PVMarkPointList[j][i].data == null)
                            continue;
                        // The mark's x position is the sample time converted to an OLE Automation
                        // date, the same axis form the chart uses.
                        addMarkPoint(
                            Chart.ToOADatePrecise(PVMarkPointList[j][i].data.DateTime),
                            PVMarkPointList[j][i].data.Value, true);
                    }
                }
            }
        }

        /// <summary>
        /// Runs on drawWorker and fills the chart from packs [range[0], range[1]). It also turns the PV
        /// sample indices from AnalysisCycle into times and values.
        /// </summary>
        private void draw_DoWork(object sender, DoWorkEventArgs e)
        {
            // The argument is the two-element array passed by drawAllData.
            int[] range = e.Argument as int[];
            int startPack = range[0];
            int endPack = range[1];
            if ((endPack - startPack) < 2 || endPack > this.allData.Count)
                return;
            // Existing series data is cleared, so the chart shows only this range.
            this.Chart.clearData();

            // Spacing is derived as in saveRangeData, so chart times match the exported times.
            var interval = (this.allData[endPack - 1].dt.Ticks -
                this.allData[startPack].dt.Ticks);
            long points = 0;
            for (int i = startPack; i < endPack; i++)
            {
                points += this.allData[i].data.Length / this.chanelNum;
            }
            long spaceTimes = interval / points;
            long intervalTimes = spaceTimes / (1 + insertNum);

            long prevTimes = 0;
            long indexIndicator = 0;
            double[] vals = new double[this.chanelNum];
            // Counts every point the full path would add, inserted points included. Example:
            // 1,000,000 samples per channel on 2 channels with insertNum 0 gives 2,000,000, which
            // is not above the limit, so the full path runs.
            long totalPoint = points * this.chanelNum * (1 + insertNum);
            long pointLimit = 2000000;
            if (totalPoint > pointLimit)
                StringHelper.TraceLine("totalPoints:" + totalPoint.ToString() + ",go simple way", true);
            for (int i = startPack; i < endPack; i++)
            {
                for (int j = 0; j < this.chanelNum; j++)
                {
                    // Above the limit, each pack contributes only its first sample per channel,
                    // placed at the pack's own timestamp.
                    if (totalPoint > pointLimit)
                    {
                        //海量数据时不能进行插值
                        this.Chart.addData(j, this.calValByBDData(this.allData[i].data[j] - this.MutlZeroVals[j], j), this.allData[i].dt, false);
                    }
                    else
                    {
                        // kcou walks the samples of pack i for channel j.
                        for (int kcou = 0; kcou < this.allData[i].data.Length / this.chanelNum; kcou++)
                        {
                            double val = this.calValByBDData(this.allData[i].data[kcou * this.chanelNum + j] - this.MutlZeroVals[j], j);
                            // The very first sample of the range only seeds vals[j]. Nothing is
                            // plotted for it, and it cannot match a PV index.
                            if (i == startPack && kcou == 0)
                            {
                                vals[j] = val;
                            }
                            else
                            {
                                // Each later sample plots 1 + insertNum points that step from the
                                // previous value toward this one. From 10 to 20 with insertNum 1,
                                // the points are 10 and 15.
                                double gap = (val - vals[j]) / (1 + insertNum);
                                if (PVMarkPointList[j].Count > 2)
                                {
                                    for (int kk = 2; kk < PVMarkPointList[j].Count; kk++)
                                    {
                                        // indexIndicator + kcou is the sample's index counted from
                                        // startPack, the same numbering AnalysisCycle uses for its
                                        // indices. Only the first matching entry is filled,
                                        // because of the break.
                                        if (PVMarkPointList[j][kk].index == indexIndicator + kcou)
                                        {
                                            PVMarkPointList[j][kk].data = new MeasureModel();
                                            PVMarkPointList[j][kk].data.DateTime = allData[startPack].dt.AddTicks(prevTimes + spaceTimes * kcou);
                                            PVMarkPointList[j][kk].data.Value = val;
                                            break;
                                        }
                                    }
                                }
                                for (int k = 0; k < (1 + insertNum); k++)
                                {
                                    this.Chart.addData(j, vals[j] + gap * k,
                                        allData[startPack].dt.AddTicks(prevTimes + spaceTimes * kcou + k * intervalTimes), false);
                                }
                                vals[j] = val;
                            }
                        }
                    }
                    // Progress is reported once per channel for every pack.
                    drawWorker.ReportProgress(i * 100 / (int)this.chanelNum / (endPack - startPack));
                }
                // prevTimes advances by this pack's sample count times spaceTimes, matching the
                // offsets used in saveRangeData.
                prevTimes += this.allData[i].data.Length / this.chanelNum * spaceTimes;
                // Every channel counts its samples from startPack, so the index grows once a pack.
                indexIndicator += this.allData[i].data.Length / this.chanelNum;
            }

            //刷新图形
            this.Dispatcher.InvokeAsync(() =>
            {
                // This block runs on the UI thread, so it can touch the chart and the plot after
                // the worker has added the data.
                this.Chart.updateAxisAuto();
                // In run mode 1, a mark is first made to exist, then the peak and valley marks are
                // added.
                if (curRunMode == 1)
                {
                    if (markPoints.Count == 0) this.addMarkPoint(0, 0, false);
                    markPeakAndValley();
                }
                this.plot.Refresh();
            });
        }

        /// <summary>
        /// Fills the ten target-value boxes with fractions of lc. point must be 1 to 10. Boxes
        /// beyond point stay empty. Example: lc 100 with point 5 gives 20, 40, 60, 80 and 100.
        /// </summary>
        private void createJianTable(int lc, int point)
        {
            if (point <= 0 || point > 10) return;
            this.tbBiaoJD1.Text = "";
            this.tbBiaoJD2.Text = "";
            this.tbBiaoJD3.Text = "";
            this.tbBiaoJD4.Text = "";
            this.tbBiaoJD5.Text = "";
            this.tbBiaoJD6.Text = "";
            this.tbBiaoJD7.Text = "";
            this.tbBiaoJD8.Text = "";
            this.tbBiaoJD9.Text = "";
            this.tbBiaoJD10.Text = "";

            double[] fractions = null;
            if (point == 5)
            {
                fractions = new double[5] { 0.2, 0.4, 0.6, 0.8, 1 };
            }
            else if (point == 8)
            {
                // The eight-point set skips 0.7. lc 100 gives 10, 20, 30, 40, 50, 60, 80 and 100.
                fractions = new double[8] { 0.1, 0.2, 0.3, 0.4, 0.5, 0.6, 0.8, 1 };
            }
            else if (point == 10)
            {
                fractions = new double[10] { 0.1, 0.2, 0.3, 0.4, 0.5, 0.6, 0.7, 0.8, 0.9, 1 };
            }
            else
            {
                List<double> fractionList = new List<double>();
                // Rounding makes the steps inexact. For point = 3, step = 0.33, which gives 0.33,
                // 0.66 and then 1.0.
                double step = Math.Round(1.0 / point, 2);
                for (int i = 1; i <= point; i++)
                {
                    if (i == point)
                    {
                        fractionList.Add(1.0);
                    }
                    else
                    {
                        fractionList.Add(step * i);
                    }
                }
                fractions = fractionList.ToArray();
            }
            if (fractions != null)
            {
                for (int i = 0; i < fractions.Length; i++)
                {
                    // Boxes are looked up by name inside normalRecord. A box that is not found is
                    // skipped.
                    TextBox tb = UIHelper.FindChild<TextBox>(this.normalRecord, "tbBiaoJD" + (i + 1).ToString());
                    if (tb != null)
                    {
                        tb.Text = (lc * fractions[i]).ToString();
                    }
                }
            }
        }

        private void rbgFunSel_Checked(object sender, RoutedEventArgs e)
        {
            // Returns until both bottom panels are available.
            if (this.curveBottom == null || this.normalBottom == null)
                return;

            // Hidden keeps the inactive panel's layout space, where Collapsed would not.
            if (rgbCurv.IsChecked.Value)
            {
                this.curveBottom.Visibility = Visibility.Visible;
                this.normalBottom.Visibility = Visibility.Hidden;
            }
            else
            {
                this.curveBottom.Visibility = Visibility.Hidden;
                this.normalBottom.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Rebuilds the ten-point table from the text in tbCGLC. An empty text does nothing, and
        /// any exception from parsing or filling is swallowed.
        /// </summary>
        private void rbgMainInfoBDDS_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.tbCGLC.Text == "")
                {
                    return;
                }
                int lc = StringHelper.toInt(this.tbCGLC.Text);
                this.createJianTable(lc, 10);
            }
            catch (Exception)
            {
            }
        }

        private void tbCGLC_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The handler ignores its arguments, so passing nulls is enough to reuse it.
            this.rbgMainInfoBDDS_Checked(null, null);
        }

        /// <summary>
        /// index * space is split by chanelCount into a pack offset, counted from startPack + 1,
        /// and a sample within that pack. Example: index 5, space 2.0 and chanelCount 4 give 10, so
        /// the pack is startPack + 3 and the sample is 2.
        /// </summary>
        private int getValFromIndex(int startPack, int chanel, int index, double space, int chanelCount)
        {
            int perPack = (int)(index * space / chanelCount) + startPack + 1;
            int indexPack = (int)(index * space % chanelCount);
            return allData[perPack].data[indexPack * chanelNum + chanel];
        }

        private void drawAllData(int stPack, int endPack)
        {
            // The capture is drawn with one series for each of its channels. This clears the plot,
            // so the marks leave the list too; the draw adds the hover mark and peaks again.
            Chart.setSeriesNum(chanelNum, 10000);
            ClearAllMarkPoints();
            this.drawWorker.WorkerReportsProgress = true;
            // The range is passed as the worker argument, which draw_DoWork unpacks.
            this.drawWorker.RunWorkerAsync(new int[2] { stPack, endPack });

            this.processDlg.PromptMsg = "正在解析数据，请稍候！";
            this.processDlg.Owner = Parent as Window;
            this.processDlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // Blocks until the drawing worker's completion hides the dialog.
            this.processDlg.ShowDialog();
        }

        /// <summary>
        /// Returns the largest raw value, without zero offset or calibration, of one channel within
        /// one pack. An out-of-range pack or channel yields 0.
        /// </summary>
        private double getMaxPointInFrame(int packindex, int dataindex)
        {
            if (this.allData.Count <= packindex || dataindex >= this.chanelNum)
                return 0;
            // A pack with no complete frame returns Double.MinValue unchanged.
            double val = Double.MinValue;
            for (int i = 0; i < this.allData[packindex].data.Length / chanelNum; i++)
            {
                if (val < this.allData[packindex].data[i * chanelNum + dataindex])
                {
                    val = this.allData[packindex].data[i * chanelNum + dataindex];
                }
            }
            return val;
        }

        private double getMinPointInFrame(int packindex, int dataindex)
        {
            if (this.allData.Count <= packindex || dataindex >= this.chanelNum)
                return 0;
            // A pack with no complete frame returns Double.MaxValue unchanged.
            double val = Double.MaxValue;
            for (int i = 0; i < this.allData[packindex].data.Length / chanelNum; i++)
            {
                if (val > this.allData[packindex].data[i * chanelNum + dataindex])
                {
                    val = this.allData[packindex].data[i * chanelNum + dataindex];
                }
            }
            return val;
        }

        /// <summary>
        /// Finds peaks and valleys from per-pack averages and takes each extreme from the raw
        /// samples of the chosen pack. Summary figures are shown only for channels 0 and 1. Peaks
        /// and valleys are then compared over the middle cycles.
        /// </summary>
        private void AnalysisData(int stPack, int endPack)
        {
            if ((endPack - stPack) < 2 || endPack > this.allData.Count)
                return;

            //计算出每一包的平均值
            double[,] packAverages = new double[this.chanelNum, this.allData.Count];
            // Fpmax and Fvmin are only raised or lowered here, never reset, so they keep extremes
            // from earlier calls.
            for (int kk = 0; kk < this.chanelNum; kk++)
            {
                for (int i = stPack; i < endPack; i++)
                {
                    double aver = 0;
                    for (int j = 0; j < this.allData[i].data.Length / this.chanelNum; j++)
                    {
                        aver += this.allData[i].data[j * this.chanelNum + kk];
                        if (this.allData[i].data[j * this.chanelNum + kk] > Fpmax[kk])
                            Fpmax[kk] = this.allData[i].data[j * this.chanelNum + kk];
                        if (this.allData[i].data[j * this.chanelNum + kk] < Fvmin[kk])
                            Fvmin[kk] = this.allData[i].data[j * this.chanelNum + kk];
                    }
                    // The average covers raw values of one channel over the pack's complete
                    // frames.
                    packAverages[kk, i] = aver / (this.allData[i].data.Length / this.chanelNum);
                }
            }

            //查找波峰和波谷 0(波峰：递减)，1(波谷：递增)
            int prevType = 0;
            // Example with averages 1, 2, 3, 2, 1, 2 over six packs: valley from pack 0, peak at
            // pack 2, valley at pack 4, and a final peak from pack 5. prevType is 1 after a valley
            // and 2 after a peak. It is declared outside the channel loop, so a channel whose
            // first slope is flat keeps the previous channel's value.
            List<AnalysisP>[] datas = new List<AnalysisP>[this.chanelNum];
            for (int kk = 0; kk < this.chanelNum; kk++)
            {
                datas[kk] = new List<AnalysisP>();
                for (int i = stPack + 1; i < endPack; i++)
                {
                    // The first slope decides the starting point. Its extreme is read from pack
                    // stPack.
                    if (i == stPack + 1)
                    {
                        if (packAverages[kk, i] > packAverages[kk, i - 1])
                        {
                            double minVal = getMinPointInFrame(stPack, kk);
                            datas[kk].Add(new AnalysisP(1, minVal));
                            prevType = 1;
                        }
                        else if (packAverages[kk, i] < packAverages[kk, i - 1])
                        {
                            double maxVal = getMaxPointInFrame(stPack, kk);
                            datas[kk].Add(new AnalysisP(0, maxVal));
                            prevType = 2;
                        }
                        continue;
                    }

                    if (i < endPack - 1)
                    {
                        // A peak is a strict local maximum, or any fall toward the next pack right
                        // after a valley. The valley branch mirrors this, so alternation can be
                        // forced without a strict turn.
                        if ((packAverages[kk, i] > packAverages[kk, i - 1] && packAverages[kk, i] > packAverages[kk, i + 1])
                            || (packAverages[kk, i] > packAverages[kk, i + 1] && prevType == 1))
                        {
                            double maxVal = getMaxPointInFrame(i, kk);
                            datas[kk].Add(new AnalysisP(0, maxVal));
                            prevType = 2;
                            continue;
                        }
                        else if ((packAverages[kk, i] < packAverages[kk, i - 1] && packAverages[kk, i] < packAverages[kk, i + 1])
                               || (packAverages[kk, i] < packAverages[kk, i + 1] && prevType == 2))
                        {
                            double minVal = getMinPointInFrame(i, kk);
                            datas[kk].Add(new AnalysisP(1, minVal));
                            prevType = 1;
                            continue;
                        }
                    }
                    else
                    {
                        // The last pack is compared only with the one before it.
                        if (packAverages[kk, i] > packAverages[kk, i - 1])
                        {
                            // The final slope reads its extreme from pack endPack - 1.
                            double maxVal = getMaxPointInFrame(endPack - 1, kk);
                            datas[kk].Add(new AnalysisP(0, maxVal));
                        }
                        else if (packAverages[kk, i] < packAverages[kk, i - 1])
                        {
                            double minVal = getMinPointInFrame(endPack - 1, kk);
                            datas[kk].Add(new AnalysisP(1, minVal));
                        }
                    }
                }
                // A flat channel with no turning points still gets one valley and one peak, taken
                // from pack stPack.
                if (datas[kk].Count == 0)
                {
                    datas[kk].Add(new AnalysisP(1, getMinPointInFrame(stPack, kk)));
                    datas[kk].Add(new AnalysisP(0, getMaxPointInFrame(stPack, kk)));
                }
            }

            for (int kk = 0; kk < this.chanelNum; kk++)
            {
                double maxValley = Double.MinValue;
                double maxGap = Double.MinValue;
                double maxPeak = Double.MinValue;
                double minPeak = Double.MaxValue;
                double minGap = Double.MaxValue;
                double minValley = Double.MaxValue;

                double gap = 0;
                int firstIndex = 0;
                int lastIndex = 0;
                int totalPeaks = 0;
                // firstIndex is where the second peak is met, and lastIndex is where the count of
                // peaks reaches totalPeaks - 1. The first and last, which may be partial cycles, are
                // left out. With fewer than three peaks, both stay 0 and only entry 0 is used.
                int peakCount = 0;
                // Peaks are counted first so the second pass can find the second and the
                // next-to-last peak.
                for (int i = 0; i < datas[kk].Count; i++)
                {
                    if (datas[kk][i].pType == 0)
                        totalPeaks++;
                }
                peakCount = 0;
                for (int i = 0; i < datas[kk].Count; i++)
                {
                    if (datas[kk][i].pType == 0)
                        peakCount++;
                    if (peakCount == 2 && firstIndex == 0)
                        firstIndex = i;
                    if (peakCount == (totalPeaks - 1) && lastIndex == 0)
                        lastIndex = i;
                }

                // Example with entries V P V P V P V P: firstIndex is 3 and lastIndex is 5, so
                // only P V P is measured.
                for (int i = firstIndex; i <= lastIndex; i++)
                {
                    if (datas[kk][i].pType == 0)
                    {
                        if (minPeak > datas[kk][i].data)
                            minPeak = datas[kk][i].data;
                        if (i > firstIndex)
                        {

                            double curVal = calValByBDData(datas[kk][i].data - MutlZeroVals[kk], kk);
                            double prevVal = calValByBDData(datas[kk][i - 1].data - MutlZeroVals[kk], kk);
                            // A peak's swing is its calibrated value minus the calibrated entry
                            // before it. Example: a valley of 10 followed by a peak of 48 gives
                            // 38.
                            gap = curVal - prevVal;
                        }

                        if (maxPeak < datas[kk][i].data)
                            maxPeak = datas[kk][i].data;
                    }
                    else
                    {
                        if (maxValley < datas[kk][i].data)
                            maxValley = datas[kk][i].data;
                        if (i > firstIndex)
                        {

                            double curVal = calValByBDData(datas[kk][i].data - MutlZeroVals[kk], kk);
                            double prevVal = calValByBDData(datas[kk][i - 1].data - MutlZeroVals[kk], kk);
                            // A valley's swing is the calibrated entry before it minus the valley.
                            // Example: a peak of 50 followed by a valley of 10 gives 40.
                            gap = prevVal - curVal;
                        }
                        if (minValley > datas[kk][i].data)
                            minValley = datas[kk][i].data;
                    }

                    // The entry at firstIndex only opens the range, so swings begin with the entry
                    // after it.
                    if (i > firstIndex)
                    {
                        if (maxGap < gap)
                            maxGap = gap;
                        if (minGap > gap)
                            minGap = gap;
                    }
                }

                if (kk == 0)
                {
                    // Peak and valley extremes are raw values and are calibrated here. The swing
                    // values are already calibrated.
                    this.lbFPmin1.Content = GetUnitVal(calValByBDData(minPeak - this.MutlZeroVals[0], 0), 0);
                    this.lbFVmax1.Content = GetUnitVal(calValByBDData(maxValley - this.MutlZeroVals[0], 0), 0);
                    this.lbFPVmax1.Content = GetUnitVal(maxGap, 0);
                    this.lbFPVmin1.Content = GetUnitVal(minGap, 0);
                }
                else if (kk == 1)
                {
                    this.lbFPmin2.Content = GetUnitVal(calValByBDData(minPeak - this.MutlZeroVals[1], 1), 1);
                    this.lbFVmax2.Content = GetUnitVal(calValByBDData(maxValley - this.MutlZeroVals[1], 1), 1);
                    this.lbFPVmax2.Content = GetUnitVal(maxGap, 1);
                    this.lbFPVmin2.Content = GetUnitVal(minGap, 1);
                }

                if (kk == 0)
                {
                    this.lbFPmax1.Content = GetUnitVal(calValByBDData(maxPeak - this.MutlZeroVals[0], 0),0);
                    this.lbFVmin1.Content = GetUnitVal(calValByBDData(minValley - this.MutlZeroVals[0], 0), 0);
                }
                else if (kk == 1)
                {
                    this.lbFPmax2.Content = GetUnitVal(calValByBDData(maxPeak - this.MutlZeroVals[1], 1), 1);
                    this.lbFVmin2.Content = GetUnitVal(calValByBDData(minValley - this.MutlZeroVals[1], 1), 1);
                }

            }
        }

        /// <summary>
        /// Shows the count error as a percentage of the counted value. Example: set 1000 and
        /// counted 998 give (2 * 100) / 998, shown as 0.20%.
        /// </summary>
        private void AnalysisWC()
        {
            // An empty field or a literal "0" count stops the calculation before it divides.
            if (this.tbXHZQ.Text == "" || this.tbXHJS.Text == "" || this.tbXHJS.Text == "0")
                return;

            double setCount = StringHelper.toDouble(this.tbXHZQ.Text, -1);
            double counted = StringHelper.toDouble(this.tbXHJS.Text, -1);
            double errorPercent = (setCount - counted) * 100 / counted;
            this.tbJSWC.Text = StringHelper.toStringByDouble(errorPercent, 2) + "%";
        }

        /// <summary>
        /// Slots 0 to 11 map to six grid rows. An even slot fills the first column set of row i /
        /// 2, and an odd slot fills the second. Example: slot 5 goes to row 2, second set. Both
        /// sets use the decimal places of senorXSW[0].
        /// </summary>
        private void setDataGrid(int i, double min, double max)
        {
            if (i > 11)
                return;

            if (i % 2 == 0)
            {
                this.gridDatas[i / 2].Min1 = StringHelper.toStringByDouble(min, this.senorXSW[0]);
                this.gridDatas[i / 2].Max1 = StringHelper.toStringByDouble(max, this.senorXSW[0]);
                this.gridDatas[i / 2].Amp1 = StringHelper.toStringByDouble(max - min, this.senorXSW[0]);
            }
            else
            {
                this.gridDatas[i / 2].Min2 = StringHelper.toStringByDouble(min, this.senorXSW[0]);
                this.gridDatas[i / 2].Max2 = StringHelper.toStringByDouble(max, this.senorXSW[0]);
                this.gridDatas[i / 2].Amp2 = StringHelper.toStringByDouble(max - min, this.senorXSW[0]);
            }
        }

        /// <summary>
        /// Counts cycles against cycleThreshold. For each cycle it records the maximum and minimum
        /// and their sample indices, then fills the grid from channel 0.
        /// </summary>
        private void AnalysisCycle(int stPack, int endPack)
        {
            if ((endPack - stPack) < 2 || endPack > this.allData.Count)
                return;

            this.clearDataGrid();
            List<double>[] maxs = new List<double>[this.chanelNum];
            List<double>[] mins = new List<double>[this.chanelNum];
            // max, min and the threshold counters are not reset between channels. Later channels
            // carry over the previous channel's state. indexer counts each channel's samples from
            // 0, as draw_DoWork numbers them.
            double max = Double.MinValue;
            double min = Double.MaxValue;
            int minIndex = 0;
            int maxIndex = 0;
            int lessThreshold = 0;
            int greatThreshold = 0;
            // A cycle needs at least jumpWindow consecutive samples below the threshold followed
            // by jumpWindow consecutive samples above it.
            int jumpWindow = 6;

            for (int kk = 0; kk < this.chanelNum; kk++)
            {
                double val1 = this.allData[stPack].data[kk];
                int indexer = 0;
                // The marks list is rebuilt here, which discards data set by an earlier draw.
                PVMarkPointList[kk].Clear();
                maxs[kk] = new List<double>();
                mins[kk] = new List<double>();
                for (int i = stPack; i < endPack; i++)
                {
                    for (int j = 0; j < this.allData[i].data.Length / this.chanelNum; j++)
                    {
                        //AD标定
                        double val = this.calValByBDData(this.allData[i].data[j * this.chanelNum + kk] - MutlZeroVals[kk], kk);
                        if (val > max)
                        {
                            max = val;
                            maxIndex = indexer;
                        }
                        if (val < min)
                        {
                            min = val;
                            minIndex = indexer;
                        }
                        // Until enough low samples are seen, only the low run is counted. After
                        // that, only the high run is counted. A sample on the wrong side resets
                        // the active run.
                        if (lessThreshold >= jumpWindow)
                        {
                            if (val > cycleThreshold)
                                greatThreshold++;
                            else
                                greatThreshold = 0;
                        }
                        else
                        {
                            if (val < cycleThreshold)
                                lessThreshold++;
                            else
                                lessThreshold = 0;
                        }
                        // On completion, the extremes collected since the last cycle are stored
                        // and every counter restarts.
                        if ((lessThreshold >= jumpWindow) && (greatThreshold >= jumpWindow))
                        {
                            maxs[kk].Add(max);
                            mins[kk].Add(min);
                            // Each cycle appends its peak index, then its valley index. The first
                            // cycle's pair becomes entries 0 and 1, the pair that
                            // markPeakAndValley and draw_DoWork skip.
                            PVMarkPointList[kk].Add(new PVData() { index = maxIndex });
                            PVMarkPointList[kk].Add(new PVData() { index = minIndex });
                            max = Double.MinValue;
                            min = Double.MaxValue;
                            lessThreshold = 0;
                            greatThreshold = 0;
                        }
                        indexer++;
                    }
                }
            }

            // The first cycle is left out. Cycles 1 to 11 go into grid slots 0 to 10, and only
            // channel 0 is shown.
            if (maxs[0].Count > 1)
            {
                for (int i = 1; i < maxs[0].Count; i++)
                {
                    if (i > 11)
                    {
                        break;
                    }
                    setDataGrid(i - 1, mins[0][i], maxs[0][i]);
                }
            }
        }

        /// <summary>
        /// Toggles live preview. Starting clears the chart, the marks and the twelve per-channel
        /// buffers and resets the capture timing. Stopping only changes the state.
        /// </summary>
        private void bStartPreviewEvent(object sender, MouseButtonEventArgs e)
        {
            if (this.mIsConnect == false)
            {
                MessageBox.Show("没有检测到可用设备", "错误");
                return;
            }

            if (this.isJian)
            {
                showMsg("请先停止检定！");
                return;
            }
            // At least one of the two calibration files must be loaded.
            if (this.isLoadBiao[0] == false && this.isLoadBiao[1] == false)
            {
                MessageBox.Show("没有加载传感器标定文件", "错误");
                return;
            }
            tbManSetLCL.Focus();
            if (this.isPreview == false)
            {
                Chart.clearData();
                ClearAllMarkPoints();
                // Twelve entries are reset, so preVal and chartBuf must hold at least twelve.
                for (int i = 0; i < 12; i++)
                {
                    preVal[i] = 0;
                }
                this.catchBeginTime = DateTime.Now;
                this.preTime = this.catchTimeBase;
                this.preFlashTime = this.catchTimeBase;
                this.catchCount = 0;
                for (int i = 0; i < 12; i++)
                {
                    this.chartBuf[i].Clear();
                }
                this.btnPreview.Content = "停止预览";
                this.isPreview = true;
            }
            else
            {
                this.btnPreview.Content = "启动预览";
                this.isPreview = false;
            }

            // The new state is sent in both branches, so this call starts or stops the upload.
            this.requestDataUpload(this.isPreview);
        }

        /// <summary>
        /// Reads the row from a name of the form bJian{row}_{col} and returns the first cell of the
        /// next row. Example: bJian3_5 gives bJian4_1. After row 10 it wraps to bJian1_1.
        /// </summary>
        private Border getNextJianBorder(Border border)
        {
            string name = border.Name;
            name = name.Replace("bJian", "");
            string[] values = name.Split('_');
            if (values.Length == 2)
            {
                int row = StringHelper.toInt(values[0]);
                int col = StringHelper.toInt(values[1]);

                TextBox tb = null;
                // null is returned when the target row has no matching tbBiaoJD box, which stops
                // the selection from advancing.
                if (row + 1 > 10)
                {
                    tb = UIHelper.FindChild<TextBox>(this.normalRecord, "tbBiaoJD1");
                    if (tb == null) { return null; }

                    return biaoControls["bJian1_1"] as Border;
                }
                else
                {
                    tb = UIHelper.FindChild<TextBox>(this.normalRecord, "tbBiaoJD" + (row + 1).ToString());
                    if (tb == null) { return null; }

                    return biaoControls["bJian" + (row + 1).ToString() + "_1"] as Border;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Writes vals into the cell of the border's row at column index + 1. Example: border
        /// bJian4_2 with index 3 targets bJian4_4.
        /// </summary>
        private void setJianBorderVal(Border border, int index, string vals)
        {
            string name = border.Name;
            name = name.Replace("bJian", "");
            string[] values = name.Split('_');
            if (values.Length == 2)
            {
                int row = StringHelper.toInt(values[0]);
                int col = StringHelper.toInt(values[1]);

            // Only indices 0 to 7 are written, so each row has eight columns.
            if (index < 0 || index >= 8) return;
                Border b = biaoControls["bJian" + row.ToString() + "_" + (index+1).ToString()] as Border;
                TextBox tb = GetBiaoTextBox(b);
                if (tb != null)
                {
                    tb.Text = vals;
                }
            }
        }

        /// <summary>
        /// Moves down bBiao{row}_{col} until row reaches currPoint + 1, then to row 1 of the next
        /// column. Example with currPoint 5: bBiao3_2 gives bBiao4_2, bBiao6_1 gives bBiao1_2, and
        /// bBiao6_3 returns itself.
        /// </summary>
        private Border getNextBiaoBorder(Border border)
        {
            string name = border.Name;
            name = name.Replace("bBiao", "");
            string[] values = name.Split('_');
            if (values.Length == 2)
            {
                int row = StringHelper.toInt(values[0]);
                int col = StringHelper.toInt(values[1]);

                if (row < currPoint + 1)
                {
                    return biaoControls["bBiao" + (row + 1).ToString() + "_" + col.ToString()] as Border;
                }
                else if (col < 3)
                {
                    return biaoControls["bBiao" + 1.ToString() + "_" + (col + 1).ToString()] as Border;
                }
                else
                {
                    return border;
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
        /// Copies the analysis labels into the selected row, with channel 1 and channel 2 joined by
        /// a comma, then selects the next row.
        /// </summary>
        private void bJianReord_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (selectBorder != null)
            {
                setJianBorderVal(selectBorder, 0, this.lbFPmax1.Content + "," + this.lbFPmax2.Content);
                setJianBorderVal(selectBorder, 1, this.lbFPmin1.Content + "," + this.lbFPmin2.Content);
                setJianBorderVal(selectBorder, 2, this.lbFVmax1.Content + "," + this.lbFVmax2.Content);
                setJianBorderVal(selectBorder, 3, this.lbFVmin1.Content + "," + this.lbFVmin2.Content);
                setJianBorderVal(selectBorder, 4, this.lbFPVmax1.Content + "," + this.lbFPVmax2.Content);
                setJianBorderVal(selectBorder, 5, this.lbFPVmin1.Content + "," + this.lbFPVmin2.Content);
                // Column index 6 is not written, so whatever it holds stays.
                setJianBorderVal(selectBorder, 7, this.lbFHz1.Content + "," + this.lbFHz2.Content);
                // With no next row, the selection stays on the current row.
                Border next = getNextJianBorder(selectBorder);
                if (next != null)
                {
                    this.setBorderSelect(next);
                }
            }
        }
    }
}
