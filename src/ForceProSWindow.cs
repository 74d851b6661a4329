/*
 * Turns raw device sample frames into calibrated readings for a WPF window, and sets up and drives
 * the window's controls. HandleData takes each frame and updates per-channel peak and valley
 * counts. It subtracts the zero offsets (MutlZeroVals) and maps counts to engineering values
 * through the piecewise table in JianBDData, which calValByBDData applies. In calibration mode it
 * shows a ratio-scaled average instead. FilterData, processData, preProcessData and CountCycle
 * reduce, clean and count cycles in the sample arrays, and CountFFT turns the cycle counts into a
 * frequency. initView must run before frames arrive, because it allocates the per-channel lists
 * that HandleData and calValByBDData index; importBiaoData fills those tables from spreadsheet
 * files chosen in the sensor combos.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using log4net;
using log4net.Config;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DaltaRen;

namespace DaltaRen
{
    partial class ForceProSWindow
    {
        /// <summary>
        /// Only the first chanelNum values of data are read, one per channel, so data must hold at
        /// least chanelNum values. Which labels and buffers are updated depends on formState.
        /// </summary>
        void HandleData(Int32[] data, DateTime t)
        {
            // An empty frame changes no state; it is only traced.
            if (data.Length > 0)
            {
                for (int j = 0; j < chanelNum; j++)
                {
                    realDeviceVals[j] = data[j];
                    // Peak and valley are kept in raw counts, before zero offset and calibration,
                    // and only grow outward until reset elsewhere; conversion happens each time
                    // they are displayed.
                    if (data[j] > Fpmax[j]) Fpmax[j] = data[j];
                    if (data[j] < Fvmin[j]) Fvmin[j] = data[j];
                }

                // NORMAL mode refreshes the measurement labels. Only channels 1 and 2 have labels
                // here, even when chanelNum is larger.
                if (formState == FormState.NORMAL)
                {
                    lbFPmax1.Content = GetUnitVal(calValByBDData(Fpmax[0] - MutlZeroVals[0], 0), 0);
                    lbFVmin1.Content = GetUnitVal(calValByBDData(Fvmin[0] - MutlZeroVals[0], 0), 0);
                    double val = calValByBDData(data[0] - MutlZeroVals[0], 0);
                    realBufs1.Add(val);
                    // The value is added first and the oldest is dropped once the count reaches
                    // avgNum, so the window holds at most avgNum − 1 values. For example, with
                    // avgNum 5 the fifth add removes one, leaving 4.
                    if (realBufs1.Count >= avgNum) realBufs1.RemoveAt(0);
                    // datashowType 0 shows the latest calibrated value; any other type shows the
                    // mean of the rolling window.
                    if (datashowType == 0) lbRealVal1.Content = GetUnitVal(val, 0);
                    else
                    {
                        double sum = 0;
                        foreach (double v in realBufs1)
                        {
                            sum += v;
                        }
                        lbRealVal1.Content = GetUnitVal(sum / realBufs1.Count, 0);
                    }
                    // The compact view mirrors the channel 1 text instead of recomputing it.
                    lbRealValSmall1.Content = lbRealVal1.Content;

                    if (chanelNum > 1)
                    {
                        lbFPmax2.Content = GetUnitVal(calValByBDData(Fpmax[1] - MutlZeroVals[1], 1), 1);
                        lbFVmin2.Content = GetUnitVal(calValByBDData(Fvmin[1] - MutlZeroVals[1], 1), 1);
                        val = calValByBDData(data[1] - MutlZeroVals[1], 1);
                        realBufs2.Add(val);
                        // Channel 2 keeps its own window, with the same avgNum − 1 bound as
                        // channel 1.
                        if (realBufs2.Count >= avgNum) realBufs2.RemoveAt(0);
                        if (datashowType == 0) lbRealVal2.Content = GetUnitVal(val, 1);
                        else
                        {
                            double sum = 0;
                            foreach (double v in realBufs2)
                            {
                                sum += v;
                            }
                            lbRealVal2.Content = GetUnitVal(sum / realBufs2.Count, 1);
                        }
                    }
                    // During preview or verification, the chart buffers for channels 1 and 2 are
                    // pushed to the chart and emptied only once a calibration file has been loaded
                    // for that channel (isLoadBiao). Other buffers are left untouched here, and
                    // the plot is redrawn once for all channels.
                    if (isPreview || isJian)
                    {
                        for (int i = 0; i < chanelNum; i++)
                        {
                            if ((isLoadBiao[0] && i == 0) || (isLoadBiao[1] && i == 1))
                            {
                                Chart.addRangeData(i, chartBuf[i], true, true);
                                chartBuf[i].Clear();
                            }
                        }
                        plot.Refresh();
                    }

                    // preTime marks the start of the current frequency window and moves only when
                    // a window closes.
                    double msDuration = (t - preTime).TotalMilliseconds;
                    if (!isSerialConnected)//未连接设备则手动使用定时器统计刷新
                    {
                        // A window closes after more than 1000 ms. It yields a frequency only if
                        // it is under 1200 ms; a longer gap, such as 1500 ms, just restarts the
                        // window without updating the frequency labels.
                        if (msDuration > 1000)
                        {
                            preTime = t;
                            if (msDuration < 1200)
                            {
                                CountFFT(msDuration);
                            }
                        }
                    }
                }
                else if (formState == FormState.LITTLE_PARAMEN)
                {
                    // In calibration mode the selected channel's value is ManSetRatios × per-count
                    // voltage × (raw − zeroADs). For example, with DataBytes 3, a ratio of 1 and
                    // 1,000,000 counts above zero, that gives 1.138. It uses realDeviceVals, which
                    // the loop above has just set.
                    double curval = ManSetRatios[curBiaoChanel] * getDevRatio() * (realDeviceVals[curBiaoChanel] - zeroADs[curBiaoChanel]);
                    lmdBufs.Add(curval);
                    // Same add-then-trim window as the measurement buffers, so at most avgNum − 1
                    // values are averaged.
                    if (lmdBufs.Count >= avgNum)
                    {
                        lmdBufs.RemoveAt(0);
                    }
                    double sum = 0;
                    foreach (double v in lmdBufs)
                    {
                        sum += v;
                    }
                    // The mean is formatted with DataBit decimal places.
                    lbRealLMD.Content = StringHelper.toStringByDouble(sum / lmdBufs.Count, DataBit);
                }
            }
            else
            {
                StringHelper.TraceLine("Recive wrong data,size = " + data.Length, true);
            }
        }

        /// <summary>
        /// 每个 AD 计数对应的电压，随每点字节数 DataBytes 变化
        /// </summary>
        double getDevRatio()
        {
            // Any DataBytes value other than 2 or 3 keeps this default per-count value.
            double per = 2.956e-6;
            if (DataBytes == 3)
                per = 1.138e-6;
            else if (DataBytes == 2)
                per = 0.000152588;
            return per;
        }

        /// <summary>
        /// 由 CountCycle 在 msDuration 内数到的周期数计算通道1的循环频率，经频率标定表换算后取最近
        /// avgNum 次的平均显示；计数器试验时同时显示次数与频率。
        /// </summary>
        void CountFFT(double msDuration)
        {
            // The cycle rate is (cycles since last window) × 1000 / window length in ms; for
            // example, 50 new cycles in 1000 ms gives 50 before calFreqByBDData maps it. Only
            // channel 1's counter is used.
            double freq = calFreqByBDData((cycleCount[0] - oldCycleCount[0]) * 1000.0 / msDuration);
            oldCycleCount[0] = cycleCount[0];
            FFTBufs[0].Add(freq);
            // This trim uses >, so the frequency history keeps up to avgNum values, one more than
            // the HandleData windows.
            if (FFTBufs[0].Count > avgNum) FFTBufs[0].RemoveAt(0);
            double avg = 0;
            foreach (double f in FFTBufs[0]) avg += f;
            lbFHz1.Content = StringHelper.toStringByDouble(avg / FFTBufs[0].Count, 2);
            lbSFHz1.Content = lbFHz1.Content;
            // The channel 2 frequency label shows the same channel 1 result.
            lbFHz2.Content = lbFHz1.Content;
            // In run mode 3 during verification, the raw cycle count and the averaged frequency
            // are also copied into the text boxes.
            if (curRunMode == 3 && isJian)
            {
                tbXHJS.Text = cycleCount[0].ToString();
                tbXHPL.Text = lbFHz1.Content.ToString();
            }
        }

        /// <summary>
        /// data is interleaved by channel (sample i of channel j sits at i × chanelNum + j) and
        /// must hold DataSize × chanelNum values. Any sample above the channel's defaultMaxVal is
        /// replaced with that channel's previous kept sample. preVal lives across calls, so the
        /// first sample of a frame can take the last value of the previous frame. defaultMaxVal
        /// starts at double.MaxValue in initView, so nothing is replaced until importBiaoData sets
        /// a limit.
        /// </summary>
        void preProcessData(ref UInt32[] data)
        {
            for (int j = 0; j < chanelNum; j++)
            {
                for (int i = 0; i < DataSize; i++)
                {
                    if (data[i * chanelNum + j] > defaultMaxVal[j])
                    {
                        data[i * chanelNum + j] = preVal[j];
                    }
                    preVal[j] = data[i * chanelNum + j];
                }
            }
        }
        /// <summary>
        /// Sorts data in place, drops the lowest and highest quarter (integer division) and returns
        /// the truncated integer mean of the middle values. For example, with 8 values cutLength is
        /// 2 and sorted elements 2 to 5 are averaged over 4; with 3 values cutLength is 0 and all 3
        /// are averaged.
        /// </summary>
        int processData(Int32[] data)
        {
            Array.Sort(data);
            int cutLength = data.Length / 4;
            int total = 0;
            for (int i = cutLength; i < data.Length - cutLength; i++)
            {
                total += data[i];
            }
            return total / (data.Length - 2 * cutLength);
        }

        /// <summary>
        /// Decimates by filterSize: each output value is the trimmed mean (processData) of
        /// filterSize consecutive samples of one channel, and the output stays interleaved. For
        /// example, with 2 channels, filterSize 4 and 80 input values, the output has 20 values, or
        /// 10 per channel. Trailing samples that do not fill a whole group are dropped.
        /// </summary>
        Int32[] FilterData(Int32[] data)
        {
            Int32[] buffer = new Int32[filterSize];
            Int32[] out_buffer = new Int32[data.Length / filterSize];
            for (int i = 0; i < out_buffer.Length / chanelNum; i++)
            {
                for (int s = 0; s < chanelNum; s++)
                {
                    for (int j = 0; j < filterSize; j++)
                    {
                        // buffer is reused for every channel and group; it is fully overwritten
                        // before each processData call, so the in-place sort does no harm.
                        buffer[j] = data[i * filterSize * chanelNum + j * chanelNum + s];
                    }
                    out_buffer[i * chanelNum + s] = processData(buffer);
                }
            }
            return out_buffer;
        }

        /// <summary>
        /// Counts a cycle on one channel of interleaved data once more than findCount (7 or more)
        /// consecutive calibrated values fall below cycleThreshold and are then followed by more
        /// than findCount consecutive values above it. bFindSmallCount and bFindBigCount are
        /// fields, so a cycle can span several frames.
        /// </summary>
        void CountCycle(int chanel, ref Int32[] data)
        {
            double curVal = 0;
            double capVal = 0;
            int findCount = 6;
            for (int i = 0; i < data.Length / chanelNum; ++i)
            {
                double val = calValByBDData(data[i * chanelNum + chanel] - MutlZeroVals[chanel], chanel);

                // Once the low run is complete, only the high run is tracked; a value at or under
                // the threshold restarts the high run without losing the completed low run.
                if (bFindSmallCount > findCount)
                {
                    if (val > cycleThreshold) bFindBigCount++;
                    else bFindBigCount = 0;
                    capVal = val;
                }
                else
                {
                    // Until then, any value at or above the threshold restarts the low run.
                    if (val < cycleThreshold) bFindSmallCount++;
                    else bFindSmallCount = 0;
                    curVal = val;
                }
                // Both runs complete means one full low-then-high cycle; both counters reset so
                // the next cycle must again start low. For example, 7 low values then 7 high
                // values count exactly once.
                if (bFindSmallCount > findCount && bFindBigCount > findCount)
                {
                    cycleCount[chanel]++;
                    bFindSmallCount = 0;
                    bFindBigCount = 0;
                }
            }
        }

        void initBiaoBorder()
        {
            // The calibration table cells are named bBiao{row}_{column}, with rows 1 to 11 and
            // columns 1 to 4. Names that are not found are skipped, so the loop bounds only need
            // to cover the layout.
            for (int i = 1; i <= 4; i++)
            {
                for (int j = 1; j <= 11; j++)
                {
                    Border b = UIHelper.FindChild<Border>(this.tableBiao, "bBiao" + j + "_" + i);
                    if (b != null)
                    {
                        b.Background = (Brush)new BrushConverter().ConvertFromString("#FFFFFF");
                        // Column 4 cells get no click or edit handlers, so they cannot be selected
                        // or typed into through these handlers.
                        if (i != 4)
                        {
                            b.MouseDown += new System.Windows.Input.MouseButtonEventHandler(B_MouseDown);
                            TextBox box = GetBiaoTextBox(b);
                            box.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(TextBox_PreviewMouseLeftButtonDown);
                            // Only the calibration table recomputes its average when a cell's text
                            // changes; the record table below does not.
                            box.TextChanged += new TextChangedEventHandler(Biao_TextBox_TextChanged);
                        }
                        biaoControls.Add("bBiao" + j + "_" + i, b);
                    }
                }
            }

            // The record table uses bJian{row}_{column}, with rows 1 to 10 and columns 1 to 8. As
            // in the table above, column 4 gets no click handlers.
            for (int i = 1; i <= 8; i++)
            {
                for (int j = 1; j <= 10; j++)
                {
                    Border b = UIHelper.FindChild<Border>(this.normalRecord, "bJian" + j + "_" + i);
                    if (b != null)
                    {
                        b.Background = (Brush)new BrushConverter().ConvertFromString("#FFFFFF");
                        if (i != 4)
                        {
                            b.MouseDown += new System.Windows.Input.MouseButtonEventHandler(B_MouseDown);
                            TextBox box = GetBiaoTextBox(b);
                            box.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(TextBox_PreviewMouseLeftButtonDown);
                        }
                        biaoControls.Add("bJian" + j + "_" + i, b);
                        // Record cells have their text box margin and padding cleared; a missing
                        // text box is tolerated here.
                        TextBox tb = GetBiaoTextBox(b);
                        if (tb != null)
                        {
                            tb.Margin = new Thickness(0);
                            tb.Padding = new Thickness(0);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The digits in the combo's name give the 1-based channel. For example, SensorComboSmall1
        /// yields 1, so list 0 is refreshed each time the dropdown opens. The index &gt; 0 check
        /// skips names that yield no positive number.
        /// </summary>
        void SensorSelDropDown(object sender, EventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            string noStr = System.Text.RegularExpressions.Regex.Replace(cb.Name, "[^0-9]+", "");
            int index = StringHelper.toInt(noStr);
            if (index > 0)
            {
                freshBiaoFileList(index - 1);
            }
        }

        /// <summary>
        /// Selects the position of key in sampleRateList, which holds only if the combo is bound to
        /// that same list. With no match the selection is left as it was.
        /// </summary>
        void setFilterCbSelByKey(ComboBox cb, string key)
        {
            int i = 0;
            foreach(KeyValuePair<string, int> pair in sampleRateList)
            {
                if (pair.Key == key)
                {
                    cb.SelectedIndex = i;
                    break;
                }
                ++i;
            }
        }

        /// <summary>
        /// Same lookup as setFilterCbSelByKey, but it matches the device value instead of the
        /// display key.
        /// </summary>
        void setFilterCbSelByVal(ComboBox cb, int val)
        {
            int i = 0;
            foreach (KeyValuePair<string, int> pair in sampleRateList)
            {
                if (pair.Value == val)
                {
                    cb.SelectedIndex = i;
                    break;
                }
                ++i;
            }
        }

        void initView()
        {
            // The table cells are wired first; the other steps here only touch lists, combos and
            // workers.
            initBiaoBorder();

            Chart.setSeriesNum(2, 10000);
            // Twelve file-list slots are created, but only the first two are bound to sensor
            // combos below.
            for (int i = 0; i < 12; i++)
            {
                biaoFileList[i] = new ObservableCollection<string>();
                
            }

            SensorCombo1.ItemsSource = biaoFileList[0];
            SensorComboSmall1.ItemsSource = biaoFileList[0];
            SensorCombo2.ItemsSource = biaoFileList[1];

            BiaoChanelCombo.ItemsSource = new List<int>() { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10,11,12 };

            // Each of the 12 channel slots starts with an empty calibration table, so
            // calValByBDData passes raw values through. Each also starts with a zero offset and
            // with no upper limit for preProcessData.
            for (int i = 0; i < 12; i++)
            {
                JianBDData[i] = new List<BiaoDingData>();
                MutlZeroVals[i] = 0;
                FFTBufs[i] = new List<double>();
                FFTAvgs[i] = new List<double>();
                defaultMaxVal[i] = double.MaxValue;
                preVal[i] = 0;
                chartBuf[i] = new List<MeasureModel>();
            }

            FilterSel.ItemsSource = filterList;
            FilterSel.SelectedValue = filterSize;


            UnitCombo1.ItemsSource = unitLists[0];
            // Every unit combo starts on the first unit list with kgf; importBiaoData later
            // switches lists per channel.
            UnitCombo1.SelectedValue = "kgf";
            UnitComboSmall1.ItemsSource = unitLists[0];
            UnitComboSmall1.SelectedValue = "kgf";
            UnitCombo2.ItemsSource = unitLists[0];
            UnitCombo2.SelectedValue = "kgf";

            DecCombo1.ItemsSource = xswList;
            DecCombo2.ItemsSource = xswList;
            DecComboSmall1.ItemsSource = xswList;


            cbSampleRate.ItemsSource = sampleRateList;
            cbSampleRate.DisplayMemberPath = "Key";

            cbSampleRate1.ItemsSource = sampleRateList;
            cbSampleRate1.DisplayMemberPath = "Key";

            cbFirstPeakRate.ItemsSource = sampleRateList;
            cbFirstPeakRate.DisplayMemberPath = "Key";

            cbPeakRate.ItemsSource = sampleRateList;
            cbPeakRate.DisplayMemberPath = "Key";

            // The default sample-rate selection is found by its display key.
            setFilterCbSelByKey(cbSampleRate, "250k");


            tbCGJDRQ.Text = DateTime.Now.ToLongDateString();

            // The two background workers share the progress and completion handlers, so those
            // handlers serve both the work and drawing tasks.
            worker.DoWork += new System.ComponentModel.DoWorkEventHandler(worker_DoWork);
            worker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(worker_ProgressChanged);
            worker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);

            drawWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(draw_DoWork);
            drawWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(worker_ProgressChanged);
            drawWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);

            checkedPassword.IsVisibleChanged += new DependencyPropertyChangedEventHandler(CheckedPassword_IsVisibleChanged);

            freshBiaoFileList(0);
            freshBiaoFileList(1);

            // Six rows hold two records each: row i gets indices 2i+1 and 2i+2. The last
            // right-hand cell is labelled as the average instead of 12, so the grid has 11 records
            // plus an average.
            for (int i = 0; i < 6; i++)
            {
                gridDatas.Add(new DaltaRen.Model.GridData()
                {
                    Index1 = (i * 2 + 1).ToString(),
                    Max1 = "",
                    Min1 = "",
                    Amp1 = "",

                    Index2 = i == 5 ? "平均" : (i * 2 + 2).ToString(),
                    Max2 = "",
                    Min2 = "",
                    Amp2 = ""
                });
            }

            dataGrid.ItemsSource = gridDatas;

            freshYJFileList();
            CBCGCCYJ.ItemsSource = YJFileList;
            // The first standard file is preselected only when one exists; otherwise the combo
            // stays empty.
            if (YJFileList.Count > 0)
            {
                CBCGCCYJ.SelectedValue = YJFileList[0];
            }
            initParameterDic();
            GetPreSaveData();

            // One list for each of the 12 channel slots, as the device may report more channels later.
            PVMarkPointList = new List<PVData>[12];
            for(int i = 0; i < 12; ++i)
            {
                PVMarkPointList[i] = new List<PVData>();
            }




            lvSenor.ItemsSource = sensors;

            initNetList();
        }

        /// <summary>
        /// Clears before adding, so calling it again leaves one entry built from mDeviceIP.
        /// </summary>
        void initNetList()
        {
            NetDevices.Clear();
            NetDevices.Add(new DaltaRen.Model.NetMDL(mDeviceIP, "1001"));
            netDevices.ItemsSource = NetDevices;
        }

        void freshYJFileList()
        {
            // The list is refilled in place, so the same instance stays bound to CBCGCCYJ.
            YJFileList.Clear();
            List<string> list = ExportXlsHelper.GetBZList(ExportXlsHelper.ForceProSBZListFile);
            for (int i = 0; i < list.Count; i++) YJFileList.Add(list[i]);
        }

        /// <summary>
        /// Clears only the values and keeps the index labels; it relies on the six rows created in
        /// initView.
        /// </summary>
        void clearDataGrid()
        {
            for (int i = 0; i < 6; i++)
            {
                gridDatas[i].Amp1 = "";
                gridDatas[i].Amp2 = "";
                gridDatas[i].Max1 = "";
                gridDatas[i].Max2 = "";
                gridDatas[i].Min1 = "";
                gridDatas[i].Min2 = "";
            }
        }
        /// <summary>
        /// Lists every file in the template folder into the chosen channel's list. biaoFiles is
        /// overwritten on each call, and SensorSel_SelectionChanged indexes it by the combo's
        /// selected index, so both lists must come from the same folder listing.
        /// </summary>
        void freshBiaoFileList(int listFlag)
        {
            System.IO.DirectoryInfo root = new System.IO.DirectoryInfo(ExportXlsHelper.BaseDir + ExportXlsHelper.ForceProSBiaoTemplateExportPath);
            biaoFiles = root.GetFiles();
            biaoFileList[listFlag].Clear();
            foreach (System.IO.FileInfo f in biaoFiles)
            {
                biaoFileList[listFlag].Add(f.Name);
            }
        }

        void CheckedPassword_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (checkedPassword.Visibility == System.Windows.Visibility.Visible)
            {
                // Focus is deferred to Render priority so the password box is laid out and visible
                // before it is focused.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new Action(() => txtPassword.Focus()));
            }
        }

        void RatioSetEvent(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // passwordState tells PasswordOkEvent which panel a correct password opens; 1 means
            // the ratio panel.
            passwordState = 1;
            txtPassword.Password = "";
            // With 12 channels, all ratio boxes are filled from ManSetRatios and shown directly,
            // without the password prompt; other channel counts go through the prompt.
            if (chanelNum == 12)
            {
                for (uint i = 0; i < 12; i++)
                {
                    TextBox tb = UIHelper.FindChild<TextBox>(Ratio12, "tbRatio" + (i + 1));
                    tb.Text = StringHelper.toStringByDouble(ManSetRatios[i], 6);
                }

                tbRatio.Text = StringHelper.toStringByDouble(ManSetRatios[0], 6);
                Ratio12.Visibility = System.Windows.Visibility.Visible;
                Ratio1.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                checkedPassword.Visibility = System.Windows.Visibility.Visible;
                Ratio1.Visibility = System.Windows.Visibility.Visible;
                Ratio12.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        void setCatchTime(int sampleRateIndex)
        {
            // Sample-rate positions 0 and 3, and any above 20, use 120; every other position uses
            // 300.
            if (sampleRateIndex == 0 || sampleRateIndex == 3
                || sampleRateIndex > 20) catchTime = 120;
            else catchTime = 300;
        }
        void ParmSettingEvent(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // State 3 makes PasswordOkEvent open the parameter panel.
            passwordState = 3;
            txtPassword.Password = "";
            checkedPassword.Visibility = System.Windows.Visibility.Visible;
        }

        void ParmSendEvent(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (mIsConnect)
            {
                // Parameters are refused while preview, verification or calibration is running.
                if (isPreview || isJian || isBiao)
                {
                    MessageBox.Show("请先停止预览或者检定、标定再设置参数", "错误");
                }
                else
                {
                    //2Byte 类型 3Byte 基本参数 4Byte 加速度值 ID高 5Byte 加速度值 ID低 6Byte设置值
                    byte[] buffer = new byte[] { 0xA5, 0x5A, 0x05, 0x00, 0x03, 0x01, 0x07, 0x09, 0x05 };
                    // Byte 6 is replaced by the device value of the selected sample rate; the cast
                    // keeps only its low 8 bits.
                    buffer[6] = (byte)((KeyValuePair<string, int>)cbSampleRate.SelectedValue).Value;
                    tcpClient.SendData(buffer);
                    // The success message follows SendData returning; no device reply is read
                    // here.
                    MessageBox.Show("发送成功", "提示");
                }
            }
            else MessageBox.Show("没有检测到可用设备", "错误");
        }

        void tbRatios_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            // The channel comes from the digits in the box name, so tbRatio3 sets ManSetRatios[2].
            // Text that is not numeric leaves the previous ratio in place.
            string noStr = System.Text.RegularExpressions.Regex.Replace(tb.Name, "[^0-9]+", "");
            int index = StringHelper.toInt(noStr);
            if (StringHelper.IsNumeric(tb.Text) && index > 0)
            {
                ManSetRatios[index - 1] = StringHelper.toDouble(tb.Text, -1);
            }
        }

        void tbRatio_TextChanged(object sender, TextChangedEventArgs e)
        {
            // 单个系数框即通道1的系数（RatioSetEvent 以 ManSetRatios[0] 填入）
            if (StringHelper.IsNumeric(tbRatio.Text)) ManSetRatios[0] = StringHelper.toDouble(tbRatio.Text, -1);
        }

        void PasswordKeyEvent(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Source != null)
            {
                // Enter in the password box acts like the OK button.
                if (e.Key == System.Windows.Input.Key.Return)
                {
                    PasswordOkEvent(null, null);
                }
            }
        }
        void PasswordOkEvent(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The prompt is hidden first, and each password opens its panel only together with the
            // matching passwordState.
            checkedPassword.Visibility = System.Windows.Visibility.Hidden;
            if ((txtPassword.Password == "<RATIO_PASSWORD>") && passwordState == 1)
            {
                RatioSetting.Visibility = System.Windows.Visibility.Hidden;
                RatioPanel.Visibility = System.Windows.Visibility.Visible;
            }
            else if ((txtPassword.Password == "<CALIBRATION_PASSWORD>") && passwordState == 2)
            {
                normalPanel.Visibility = System.Windows.Visibility.Visible;
                normalShow.Visibility = System.Windows.Visibility.Hidden;
                lableShow.Visibility = System.Windows.Visibility.Visible;

                settingShow.Visibility = System.Windows.Visibility.Hidden;
                littleParamerPanel.Visibility = System.Windows.Visibility.Hidden;
                // formState LITTLE_PARAMEN switches HandleData to its calibration branch;
                // calibration is started here if it is not already running.
                formState = FormState.LITTLE_PARAMEN;
                Val1Panel.Visibility = System.Windows.Visibility.Collapsed;
                Val2Panel.Visibility = System.Windows.Visibility.Collapsed;
                spLMD.Visibility = System.Windows.Visibility.Visible;
                if (!isBiao) bBeginBiao_MouseDown(null, null);

                bdPreview.Visibility = System.Windows.Visibility.Hidden;
            }
            else if ((txtPassword.Password == "<PARAMETER_PASSWORD>") && (passwordState == 3))
            {
                ControlParmPanel.Visibility = System.Windows.Visibility.Visible;
                ParmSetting.Visibility = System.Windows.Visibility.Hidden;
                // ParmSendEvent refuses to send while isPreview or isJian is set; here their
                // button handlers are invoked when those flags are set.
                if (isPreview) bStartPreviewEvent(null, null);
                if (isJian) bBeginJianDing_MouseDown(null, null);
            }
            else
            {
                showMsg("密码错误");
                // A wrong password restores the view that matches the current formState.
                switchBackByFormState();
            }
        }

        void PasswordCancelEvent(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            checkedPassword.Visibility = System.Windows.Visibility.Hidden;
            switchBackByFormState();
        }

        void Biao_TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox box = sender as TextBox;
            Border b = GetBorderByTextBox(box);
            // Any edit in a calibration cell passes the cell's Border to setBiaoAverageVal.
            setBiaoAverageVal(b);
        }

        /// <summary>
        /// Returns null when the text box is not placed directly in a Border.
        /// </summary>
        Border GetBorderByTextBox(TextBox textBox)
        {
            if (textBox.Parent is Border)
            {
                return (textBox.Parent as Border);
            }
            return null;
        }
      

        /// <summary>
        /// Maps a raw value through the piecewise-linear table: breakpoints B are in counts and
        /// must rise, and slope K applies on the segment ending at its B. Past the last breakpoint,
        /// the last slope extrapolates. The sign is stripped and restored. For example, with B =
        /// [100, 300] and K = [2, 0.5], 250 gives 200 + 150 × 0.5 = 275, 400 gives 200 + 100 + 100
        /// × 0.5 = 350, and −250 gives −275. An empty table returns realVal unchanged.
        /// </summary>
        double calValByBDData(double realVal, int sensorIndex)
        {
            
            if (JianBDData[sensorIndex].Count > 0)
            {
                double val = Math.Abs(realVal);
                double ret = 0;
                int count = JianBDData[sensorIndex].Count;
                for (int i = 0; i < count; i++)
                {
                    if (JianBDData[sensorIndex][i].B > val)
                    {
                        if (i == 0) ret = val * JianBDData[sensorIndex][i].K;
                        else ret += ((val - JianBDData[sensorIndex][i - 1].B) * JianBDData[sensorIndex][i].K);
                        break;
                    }
                    // Whole segments below val are added in full before the loop moves on.
                    if (i == 0) ret += JianBDData[sensorIndex][i].B * JianBDData[sensorIndex][i].K;
                    else ret += ((JianBDData[sensorIndex][i].B - JianBDData[sensorIndex][i - 1].B) * JianBDData[sensorIndex][i].K);
                }
                if (val > JianBDData[sensorIndex][count - 1].B)
                {
                    ret += ((val - JianBDData[sensorIndex][count - 1].B) * JianBDData[sensorIndex][count - 1].K);
                }
                if (realVal < 0) ret = -ret;
                return ret;
            }
            else return realVal;
        }

        bool importBiaoData(int index,string path)
        {
            NPOI.SS.UserModel.IWorkbook workbook = null;
            workbook = new NPOI.XSSF.UserModel.XSSFWorkbook();

            // The file is opened read-only and read as an .xls workbook; only the first sheet is
            // used.
            using (System.IO.FileStream fsRead = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                workbook = new NPOI.HSSF.UserModel.HSSFWorkbook(fsRead);
                fsRead.Close();
            }
            NPOI.SS.UserModel.ISheet sheet = workbook.GetSheetAt(0);

            // Rows and columns are zero-based: row 1 column 1, row 2 column 1 and row 1 column 4
            // fill the shared text boxes.
            tbMainSenorXH.Text = sheet.GetRow(1).GetCell(1).ToString();
            tbMainSenorLC.Text = sheet.GetRow(2).GetCell(1).ToString();
            tbMainSenorBH.Text = sheet.GetRow(1).GetCell(4).ToString();

            if (index == 0)
            {
                MainSenorBH1.Content = tbMainSenorBH.Text;
                MainSenorXH1.Content = tbMainSenorXH.Text;
                MainSenorLC1.Content = tbMainSenorLC.Text;
                // Row 3 gives the unit in column 1 and the decimal places in column 4.
                senorDW[0] = sheet.GetRow(3).GetCell(1).ToString();
                senorXSW[0] = StringHelper.toInt(sheet.GetRow(3).GetCell(4).ToString());

                // The torque units Nm, kNm and Nmm select unit list 1; any other unit selects list
                // 0. Only channel 1 also relabels the chart's Y axis.
                if (senorDW[0] == "Nm" || senorDW[0] == "kNm" || senorDW[0] == "Nmm") curUnitList[0] = 1;
                else curUnitList[0] = 0;

                UnitCombo1.ItemsSource = unitLists[curUnitList[0]];
                UnitCombo1.SelectedValue = senorDW[0];
                UnitComboSmall1.ItemsSource = unitLists[curUnitList[0]];
                UnitComboSmall1.SelectedValue = senorDW[0];
                Chart.setYAxisLabel("单位(" + senorDW[0] + ")");
                plot.Refresh();
            }
            else if (index == 1)
            {
                MainSenorBH2.Content = tbMainSenorBH.Text;
                MainSenorXH2.Content = tbMainSenorXH.Text;
                MainSenorLC2.Content = tbMainSenorLC.Text;
                senorDW[1] = sheet.GetRow(3).GetCell(1).ToString();
                senorXSW[1] = StringHelper.toInt(sheet.GetRow(3).GetCell(4).ToString());
                UnitCombo2.SelectedValue = senorDW[1];
                if (senorDW[1] == "Nm" || senorDW[1] == "kNm" || senorDW[1] == "Nmm") curUnitList[1] = 1;
                else curUnitList[1] = 0;


                UnitCombo2.ItemsSource = unitLists[curUnitList[1]];
                UnitCombo2.SelectedValue = senorDW[1];
            }
            if (sheet.GetRow(18) != null && sheet.GetRow(18).GetCell(1) != null)
            {
                defaultZLJSD = StringHelper.toDecimal(sheet.GetRow(18).GetCell(1).ToString(), -1);
                // A value of 0 here falls back to 9.8.
                if (defaultZLJSD == 0) defaultZLJSD = 9.8M;
            }
            JianBDData[index].Clear();
            double maxVal = 0;
            // Points come from rows 6 to 16: column 0 is the applied value and column 4 the
            // reading. Reading stops at the first blank cell, so at most 11 points are loaded.
            for (int i = 0; i < 11; i++)
            {
                NPOI.SS.UserModel.IRow row = sheet.GetRow(i + 6);
                if (row == null || row.GetCell(0) == null || row.GetCell(4) == null)
                {
                    break;
                }
                string a = row.GetCell(0).ToString();
                string l = row.GetCell(4).ToString();
                if (a.Length == 0 || l.Length == 0)
                {
                    break;
                }
                BiaoDingData item = new BiaoDingData();
                item.A = StringHelper.toDouble(a, -1);
                item.L = StringHelper.toDouble(l, -1);
                if (i == 0) item.K = 0;
                else
                {
                    // Each reading L becomes counts: L / (per-count voltage × ManSetRatios). K is
                    // the applied-value step over the count step, and B is the point's counts. For
                    // example, with DataBytes 2, a ratio of 1, L = 1.52588 and A = 50 after a
                    // previous point of 0 and 0, the counts are 10000, K = 0.005 and B = 10000.
                    // DataBytes and the ratio are fixed into the table at import, so changing them
                    // later needs a reimport.
                    maxVal = item.L / (getDevRatio() * 1000000) * 1000000 / ManSetRatios[index];
                    double lastVal = JianBDData[index][i - 1].L / (getDevRatio() * 1000000) * 1000000 / ManSetRatios[index];
                    item.K = (item.A - JianBDData[index][i - 1].A) / (maxVal - lastVal);
                    item.B = maxVal;
                }
                JianBDData[index].Add(item);

            }
            if (maxVal > 0)
            {
                // The preProcessData limit becomes 1.2 times the last point's counts, for example
                // 12000 for 10000. If no point after the first loads, the limit stays as it was.
                defaultMaxVal[index] = maxVal * 1.2;
            }
            return true;
        }

        void BiaoChanel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            if (cb.SelectedIndex >= 0)
            {
                // The 0-based channel read by HandleData's calibration branch; a cleared selection
                // (−1) keeps the previous channel.
                curBiaoChanel = cb.SelectedIndex;
            }
        }
        void dataType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            // Index 0 shows instantaneous values; any other index, including −1, shows the
            // averaged value.
            if (cb.SelectedIndex == 0) datashowType = 0;
            else datashowType = 1;
        }


        void SensorSel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            string noStr = System.Text.RegularExpressions.Regex.Replace(cb.Name, "[^0-9]+", "");
            int index = StringHelper.toInt(noStr);
            if (cb.SelectedIndex >= 0)
            {
                if (index > 0)
                {
                    // Loading the file sets isLoadBiao, which lets HandleData start pushing this
                    // channel's chart buffer.
                    importBiaoData(index - 1, biaoFiles[cb.SelectedIndex].FullName);
                    isLoadBiao[index - 1] = true;
                }
            }
            // The two channel 1 combos are kept on the same selection.
            if (index == 1)
            {
                // Setting the other combo raises its own SelectionChanged, which imports the same
                // file again. Setting an index a combo already has raises no event, so the chain
                // stops there.
                SensorComboSmall1.SelectedIndex = cb.SelectedIndex;
                SensorCombo1.SelectedIndex = cb.SelectedIndex;
            }
        }

        void UnitSel1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            if (cb.SelectedIndex >= 0)
            {
                // setUnitState receives a 1-based unit position, the unit text and the 0-based
                // channel.
                setUnitState(cb.SelectedIndex + 1, cb.SelectedItem.ToString(), 0);
            }
            // Both channel 1 unit combos are kept on the same position.
            UnitCombo1.SelectedIndex = cb.SelectedIndex;
            UnitComboSmall1.SelectedIndex = cb.SelectedIndex;
        }
        void UnitSel2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            if (cb.SelectedIndex >= 0)
            {
                setUnitState(cb.SelectedIndex + 1, cb.SelectedItem.ToString(), 1);             
            }
        }

        void DecSel1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            if (cb.SelectedIndex >= 0)
            {
                // The decimal places are position + 1, and the current reading is redisplayed at
                // once from realDeviceVals instead of waiting for the next frame.
                senorXSW[0] = (cb.SelectedIndex + 1);
                double val = calValByBDData(realDeviceVals[0] - MutlZeroVals[0], 0);
                lbRealVal1.Content = GetUnitVal(val, 0);
                lbRealValSmall1.Content = lbRealVal1.Content;
            }
            DecComboSmall1.SelectedIndex = cb.SelectedIndex;
            DecCombo1.SelectedIndex = cb.SelectedIndex;
        }
        void DecSel2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            if (cb.SelectedIndex >= 0)
            {
                senorXSW[1] = (cb.SelectedIndex + 1);
                double val = calValByBDData(realDeviceVals[1] - MutlZeroVals[1], 1);
                lbRealVal2.Content = GetUnitVal(val, 1);
            }
        }

        void Collect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            collectionMode = cb.SelectedIndex;
            // insertNum becomes 4 only in collection mode 1 with sampleRate at or above 250000,
            // using the sampleRate in effect at the moment of selection.
            if (collectionMode == 1 && sampleRate >= 250000) insertNum = 4;
            else insertNum = 0;
        }

        void filter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            if (cb.SelectedValue != null)
            {
                int val = (int)cb.SelectedValue;
                // Only positive sizes are accepted, since FilterData divides by filterSize.
                if (val > 0)
                {
                    filterSize = val;
                }
            }
        }

        void B_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The previously selected cell is reset to white before the new one is marked, so only
            // one cell looks selected.
            if (selectBorder != null) selectBorder.Background = (Brush)new BrushConverter().ConvertFromString("#FFFFFF");
            Border b = sender as Border;
            setBorderSelect(b);
        }
        /// <summary>
        /// Runs in the tunnelling phase, before the TextBox takes the press, so clicking inside a
        /// cell's text box still selects the cell.
        /// </summary>
        void TextBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBox box = sender as TextBox;
            Border b = GetBorderByTextBox(box);
            if (b != null)
            {
                if (selectBorder != null) selectBorder.Background = (Brush)new BrushConverter().ConvertFromString("#FFFFFF");
                setBorderSelect(b);
            }            
        }

        void TextBox_FocusableChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            TextBox box = sender as TextBox;
            Border b = GetBorderByTextBox(box);
            if (b != null)
            {
                if (selectBorder != null) selectBorder.Background = (Brush)new BrushConverter().ConvertFromString("#FFFFFF");
                setBorderSelect(b);
            }
        }
    }
}
