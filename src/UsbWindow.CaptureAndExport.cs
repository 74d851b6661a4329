/*
 * Turns calibrated channel readings into display strings, zeroes channels, starts and stops a
 * capture with analysis afterwards, redraws or zooms the chart, and exports the captured packets
 * to xlsx or csv files on a background worker. Every displayed or exported value goes through
 * GetUnitVal, which uses senorDW, senorXSW and the unitState codes that setUnitState builds.
 * Starting a capture clears allData, the per-channel extremes and the cycle counters. Stopping
 * runs AnalysisData and then mode-specific analysis chosen by curRunMode. Export splits allData
 * into chunks of at most maxSize packets, writes each with interpolated rows, and reports progress
 * through one counter shared by all files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.IO;
using Microsoft.Win32;
using System.ComponentModel;
using System.Security.Cryptography;

using log4net;
using log4net.Repository.Hierarchy;
using System.Text.RegularExpressions;
using NPOI;
using NPOI.SS.UserModel;
using NPOI.HSSF.UserModel;
using NPOI.XSSF.UserModel;
using System.Windows.Controls.Primitives;

using SeriesPoint = System.Collections.Generic.KeyValuePair<double, double>;
using System.Diagnostics.Eventing.Reader;
using ScottPlot;
using ScottPlot.Plottables;
using System.Windows.Media.Effects;
using System.Drawing.Imaging;
using System.Drawing;
using System.Windows.Media.Media3D;

namespace DaltaRen
{
    /// <summary>
    /// UsbWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UsbWindow : System.Windows.Controls.Page
    {
        /// <summary>
        /// Converts a calibrated value in the sensor's base unit (senorDW) into the display unit
        /// chosen by unitState, formatted to a decimal count based on senorXSW. Force states are 1
        /// to 6 and torque states are 11 to 17; any other combination falls back to value.ToString().
        /// </summary>
        private string GetUnitVal(double value, int index)
        {
            // A zero defaultZLJSD is replaced by 9.8 before any branch divides by it. The
            // replacement is kept in the field for later calls.
            if (defaultZLJSD == 0) defaultZLJSD = 9.8m;   //重力加速度
            decimal decVal;
            // Doubles outside decimal's range (about ±7.9e28) are clamped to decimal.MaxValue or
            // MinValue so Convert.ToDecimal is not handed them. NaN fails both comparisons and
            // still reaches Convert.ToDecimal, which throws OverflowException for it.
            if (value > (double)decimal.MaxValue) decVal = decimal.MaxValue;
            else if (value < (double)decimal.MinValue) decVal = decimal.MinValue;
            else decVal = Convert.ToDecimal(value);
            // digits is the channel's configured decimal count. Each branch shifts it by the same
            // power of ten it scales the value by, so resolution is kept. Example: base unit N,
            // state 2, digits 2 and value 1234.5 give 1.2345 with 5 decimals.
            int digits = senorXSW[index];
            // Used when the base unit or the state matches no case: the double's default text,
            // with no clamping or digit control.
            string result = value.ToString();
            // Upper-casing makes the match case-insensitive, so "kN", "Kn" and "KN" all select the
            // KN block.
            string dw = senorDW[index].ToUpper();
            // For a given state, every force block scales to the same target. State 2 from N
            // divides by 1000, from KN passes through, and from MN multiplies by 1000.
            if (dw == "N")
            {
                switch (unitState[index])
                {
                    case 1:
                        result = StringHelper.toStringByDecimal(decVal, digits);
                        break;
                    case 2:
                        digits += 3;
                        result = StringHelper.toStringByDecimal(decVal / 1000m, digits);
                        break;
                    case 3:
                        digits += 6;
                        result = StringHelper.toStringByDecimal(decVal / 1000m / 1000m, digits);
                        break;
                    case 4:
                        digits++;
                        result = StringHelper.toStringByDecimal(decVal / defaultZLJSD, digits);
                        break;
                    case 5:
                        digits += 4;
                        result = StringHelper.toStringByDecimal(decVal / defaultZLJSD / 1000m, digits);
                        break;
                    case 6:
                        // Multiplying by 1000 removes three decimals, and Math.Max keeps the count
                        // from going negative. Example: digits 1 gives max(1 + 1 - 3, 0) = 0.
                        digits = Math.Max(digits + 1 - 3, 0);
                        result = StringHelper.toStringByDecimal(decVal / defaultZLJSD * 1000m, digits);
                        break;
                }
            }
            else if (dw == "KN")
            {
                switch (unitState[index])
                {
                    case 1:
                        // KN to state 1 multiplies by 1000, so three decimals are dropped, floored
                        // at zero.
                        digits = Math.Max(digits - 3, 0);
                        result = StringHelper.toStringByDecimal(decVal * 1000m, digits);
                        break;
                    case 2:
                        result = StringHelper.toStringByDecimal(decVal, digits);
                        break;
                    case 3:
                        digits += 3;
                        result = StringHelper.toStringByDecimal(decVal / 1000m, digits);
                        break;
                    case 4:
                        digits = Math.Max(digits - 3 + 1, 0);
                        result = StringHelper.toStringByDecimal(decVal * 1000m / defaultZLJSD, digits);
                        break;
                    case 5:
                        digits++;
                        result = StringHelper.toStringByDecimal(decVal * 1000m / defaultZLJSD / 1000m, digits);
                        break;
                    case 6:
                        // Two factors of 1000 remove six decimals and the division by defaultZLJSD
                        // adds one back, so digits 8 gives 3.
                        digits = Math.Max(digits + 1 - 3 - 3, 0);
                        result = StringHelper.toStringByDecimal(decVal * 1000m * 1000m / defaultZLJSD, digits);
                        break;
                }
            }
            else if (dw == "MN")
            {
                switch (unitState[index])
                {
                    case 1:
                        // MN to state 1 multiplies by a million. Example: digits 3 gives max(3 -
                        // 6, 0) = 0 decimals.
                        digits = Math.Max(digits - 6, 0);
                        result = StringHelper.toStringByDecimal(decVal * 1000m * 1000m, digits);
                        break;
                    case 2:
                        digits = Math.Max(digits - 3, 0);
                        result = StringHelper.toStringByDecimal(decVal * 1000m, digits);
                        break;
                    case 3:
                        result = StringHelper.toStringByDecimal(decVal, digits);
                        break;
                    case 4:
                        digits = Math.Max(digits - 6 + 1, 0);
                        result = StringHelper.toStringByDecimal(decVal * 1000m * 1000m / defaultZLJSD, digits);
                        break;
                    case 5:
                        digits = Math.Max(digits - 3 + 1, 0);
                        result = StringHelper.toStringByDecimal(decVal * 1000m * 1000m / defaultZLJSD / 1000m, digits);
                        break;
                    case 6:
                        // Three factors of 1000 remove nine decimals and one is added back for the
                        // division, floored at zero.
                        digits = Math.Max(digits - 6 + 1 - 3, 0);
                        result = StringHelper.toStringByDecimal(decVal * 1000m * 1000m * 1000m / defaultZLJSD, digits);
                        break;
                }
            }
            else if (dw == "NM")
            {
                // Torque codes run 11 to 17 because setUnitState adds ten times curUnitList. State
                // 11 passes through for NM, 12 for KNM and 13 for NMM.
                switch (unitState[index])
                {
                    case 11:
                        result = StringHelper.toStringByDecimal(decVal, digits);
                        break;
                    case 12:
                        digits += 3;
                        result = StringHelper.toStringByDecimal(decVal / 1000m, digits);
                        break;
                    case 13:
                        digits = Math.Max(digits - 3, 0);
                        result = StringHelper.toStringByDecimal(decVal * 1000m, digits);
                        break;
                    case 14:
                        digits++;
                        result = StringHelper.toStringByDecimal(decVal / defaultZLJSD, digits);
                        break;
                    case 15:
                        digits = Math.Max(digits - 2 + 1, 0);
                        result = StringHelper.toStringByDecimal(decVal * 100m / defaultZLJSD, digits);
                        break;
                    case 16:
                        digits = Math.Max(digits - 2 + 1, 0);
                        // States 16 and 17 use the fixed multipliers 86.7962 and 7.2330 before
                        // dividing by defaultZLJSD. The KNM and NMM blocks apply the same factors
                        // scaled by 1000 or 1/1000.
                        result = StringHelper.toStringByDecimal(decVal * 86.7962m / defaultZLJSD, digits);
                        break;
                    case 17:
                        result = StringHelper.toStringByDecimal(decVal * 7.2330m / defaultZLJSD, digits);
                        break;
                }
            }
            else if (dw == "KNM")
            {
                switch (unitState[index])
                {
                    case 11:
                        digits = Math.Max(digits - 3, 0);
                        result = StringHelper.toStringByDecimal(decVal * 1000m, digits);
                        break;
                    case 12:
                        result = StringHelper.toStringByDecimal(decVal, digits);
                        break;
                    case 13:
                        digits = Math.Max(digits - 6, 0);
                        result = StringHelper.toStringByDecimal(decVal * 1000m * 1000m, digits);
                        break;
                    case 14:
                        digits = Math.Max(digits - 3 + 1, 0);
                        result = StringHelper.toStringByDecimal(decVal * 1000m / defaultZLJSD, digits);
                        break;
                    case 15:
                        // The factor 100 * 1000 removes five decimals and one is added back for
                        // the division, floored at zero.
                        digits = Math.Max(digits - 5 + 1, 0);
                        result = StringHelper.toStringByDecimal(decVal * 100m * 1000m / defaultZLJSD, digits);
                        break;
                    case 16:
                        digits = Math.Max(digits - 5 + 1, 0);
                        result = StringHelper.toStringByDecimal(decVal * 86.7962m * 1000m / defaultZLJSD, digits);
                        break;
                    case 17:
                        digits = Math.Max(digits - 3, 0);
                        result = StringHelper.toStringByDecimal(decVal * 7.2330m * 1000m / defaultZLJSD, digits);
                        break;
                }
            }
            else if (dw == "NMM")
            {
                switch (unitState[index])
                {
                    case 11:
                        digits += 3;
                        result = StringHelper.toStringByDecimal(decVal / 1000m, digits);
                        break;
                    case 12:
                        digits += 6;
                        result = StringHelper.toStringByDecimal(decVal / 1000m / 1000m, digits);
                        break;
                    case 13:
                        result = StringHelper.toStringByDecimal(decVal, digits);
                        break;
                    case 14:
                        // In the NMM branches that only divide, digits can only grow, so no
                        // Math.Max floor is needed.
                        digits = digits + 1 + 3;
                        result = StringHelper.toStringByDecimal(decVal / defaultZLJSD / 1000m, digits);
                        break;
                    case 15:
                        // Multiplying by 100 removes two decimals, while the divisions by
                        // defaultZLJSD and 1000 add four back. Example: digits 2 gives 5.
                        digits = Math.Max(digits - 2 + 1 + 3, 0);
                        result = StringHelper.toStringByDecimal(decVal * 100m / defaultZLJSD / 1000m, digits);
                        break;
                    case 16:
                        digits = Math.Max(digits - 2 + 1 + 3, 0);
                        result = StringHelper.toStringByDecimal(decVal * 86.7962m / defaultZLJSD / 1000m, digits);
                        break;
                    case 17:
                        digits += 3;
                        result = StringHelper.toStringByDecimal(decVal * 7.2330m / defaultZLJSD / 1000m, digits);
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Stores the combined code state + 10 * curUnitList[index]; state 2 with curUnitList 1
        /// becomes 12 and selects a torque block in GetUnitVal. It then redraws the live value in
        /// the new unit straight away. Only channels 0 and 1 have labels here.
        /// </summary>
        void setUnitState(int state, string unit, int index) {
            unitState[index] = state + curUnitList[index] * 10;
            if (index == 0)
            {
                lbRealUnit1.Content = unit;
                lbRealUnitSmall1.Content = unit;
                // Recomputes from the latest raw reading minus the zero offset, so the label
                // changes unit without waiting for the next sample.
                double realVal = calValByBDData(realDeviceVals[0] - MutlZeroVals[0], 0);
                lbRealVal1.Content = GetUnitVal(realVal, 0);
                // The small label copies the already formatted text instead of formatting again.
                lbRealValSmall1.Content = lbRealVal1.Content;
            }
            else if (index == 1)
            {
                lbRealUnit2.Content = unit;
                double realVal = calValByBDData(realDeviceVals[1] - MutlZeroVals[1], 1);
                lbRealVal2.Content = GetUnitVal(realVal, 1);
            }
            // Guarded because lbTbUnit can be null when this runs.
            if (lbTbUnit != null) lbTbUnit.Content = "检定/校准点(" + unit + ")";
        }

        private void rbgChanelSet_Checked(object sender, RoutedEventArgs e)
        {
            // A name matching none of the prefixes leaves chanelSel unchanged. "c12" does not
            // start with "c2", so the first test cannot catch it.
            RadioButton rdoBtn = sender as RadioButton;
            if (rdoBtn.Name.StartsWith("c2"))
            {
                chanelSel = 2;
            }
            else if (rdoBtn.Name.StartsWith("c6"))
            {
                chanelSel = 6;
            }
            else if (rdoBtn.Name.StartsWith("c12"))
            {
                chanelSel = 12;
            }
        }
        private void bSetZeroEvent1(object sender, MouseButtonEventArgs e)
        {
            // The current raw reading becomes channel 1's offset, which is subtracted before
            // calValByBDData wherever values are shown or exported. The extremes are reset to
            // opposite sentinels so the first new sample replaces both max and min.
            MutlZeroVals[0] = realDeviceVals[0];
            Fpmax[0] = Int32.MinValue;
            Fpmin[0] = Int32.MaxValue;
            Fvmax[0] = Int32.MinValue;
            Fvmin[0] = Int32.MaxValue;
            Fpvmax[0] = Int32.MinValue;
            Fpvmin[0] = Int32.MaxValue;
            lbRealVal1.Content = "--";
            lbRealValSmall1.Content = "--";
            lbFPmax1.Content = "--";
            lbFPmin1.Content = "--";
            lbFVmax1.Content = "--";
            lbFVmin1.Content = "--";
            lbFPVmax1.Content = "--";
            lbFPVmin1.Content = "--";

            // Drops the channel's buffered live samples taken before zeroing.
            realBufs1.Clear();
        }
        private void bSetZeroEvent2(object sender, MouseButtonEventArgs e)
        {
            // Same steps as bSetZeroEvent1 for channel 2, except that channel 2 has no small value
            // label.
            MutlZeroVals[1] = realDeviceVals[1];
            Fpmax[1] = Int32.MinValue;
            Fpmin[1] = Int32.MaxValue;
            Fvmax[1] = Int32.MinValue;
            Fvmin[1] = Int32.MaxValue;
            Fpvmax[1] = Int32.MinValue;
            Fpvmin[1] = Int32.MaxValue;
            lbRealVal2.Content = "--";
            lbFPmax2.Content = "--";
            lbFPmin2.Content = "--";
            lbFVmax2.Content = "--";
            lbFVmin2.Content = "--";
            lbFPVmax2.Content = "--";
            lbFPVmin2.Content = "--";
            realBufs2.Clear();
        }

        private void bSetBiaoZeroEvent(object sender, MouseButtonEventArgs e)
        {
            // The zero for the calibration channel curBiaoChanel goes into zeroADs, which is
            // separate from the MutlZeroVals offsets used by the live display and export.
            zeroADs[curBiaoChanel] = realDeviceVals[curBiaoChanel];
            lbRealLMD.Content = "--";
            lmdBufs.Clear();
        }

        private void ClearChartDataEvent(object sender, MouseButtonEventArgs e)
        {
            // Clears the series and refreshes the ScottPlot control so the empty chart shows at
            // once.
            Chart.clearData();
            plot.Refresh();
        }
        private void ChartLCSetEvent(object sender, MouseButtonEventArgs e)
        {
            // Both bounds must be non-empty and numeric, or nothing changes. They are passed in
            // the order typed.
            if (tbManSetLCL.Text.Length > 0 && StringHelper.IsNumeric(tbManSetLCL.Text)
                && tbManSetLCH.Text.Length > 0 && StringHelper.IsNumeric(tbManSetLCH.Text))
                Chart.setAxisYRange(StringHelper.toDouble(tbManSetLCL.Text), StringHelper.toDouble(tbManSetLCH.Text));
        }

        private void SaveChartPNGEvent(object sender, MouseButtonEventArgs e)
        {
            Chart.saveImage();
        }

        private void AllChartEvent(object sender, MouseButtonEventArgs e)
        {
            // Covers the same packet range form that ZoomChartEvent uses when the end time lies
            // past the data.
            drawAllData(0, allData.Count);
        }

        private void ZoomChartEvent(object sender, MouseButtonEventArgs e)
        {
            // Times are whole seconds from the first packet. Any decimal point is rejected before
            // parsing.
            if (tbStartTime.Text.Contains('.') || tbEndTime.Text.Contains('.'))
            {
                System.Windows.MessageBox.Show("输入时间不能为小数", "错误");
            }
            else
            {
                double stT = StringHelper.toDouble(tbStartTime.Text);
                double endT = StringHelper.toDouble(tbEndTime.Text);
                // Equal start and end times are accepted.
                if (stT > endT)
                {
                    System.Windows.MessageBox.Show("结束时间不能小于开始时间", "错误");
                }
                else
                {
                    // The first packet at or after each time is used. If no packet is that late,
                    // the index stays -1; an end time past the last packet draws up to the end.
                    int stPack = -1, endPack = -1;
                    for (int i = 0; i < allData.Count; i++)
                    {
                        // Seconds elapsed since the first packet's timestamp. Example: packets at
                        // 0, 0.5, 1.0 and 1.5 s with start 1 and end 1 give stPack 2 and endPack
                        // 2.
                        double sec = (allData[i].dt - allData[0].dt).TotalSeconds;
                        if (sec >= stT && stPack == -1) stPack = i;
                        if (sec >= endT && endPack == -1) endPack = i;
                    }
                    // With no data, or a start time later than every packet, both indexes stay -1
                    // and are passed on unchanged.
                    if (endPack == -1 && stPack != -1) endPack = allData.Count;
                    drawAllData(stPack, endPack);
                }
            }
        }

        /// <summary>
        /// Single-selection highlight. The previous border goes back to white, the new one is
        /// tinted and stored in selectBorder, and its text box, if GetBiaoTextBox returns one, gets
        /// focus. A null border leaves the current selection as it is.
        /// </summary>
        private void setBorderSelect(Border border)
        {
            if (border == null) return;
            if (selectBorder != null) selectBorder.Background = (System.Windows.Media.Brush)new BrushConverter().ConvertFromString("#FFFFFF");
            border.Background = (System.Windows.Media.Brush)new BrushConverter().ConvertFromString("#CEE5FF");
            selectBorder = border;
            var textBox = GetBiaoTextBox(border);
            if (textBox != null)
            {
                textBox.Focus();
            }
        }

        /// <summary>
        /// Overwrites the file and writes one line per v1 element, with the pair separated by five
        /// spaces. v2 needs at least v1.Length elements, otherwise indexing v2 throws
        /// IndexOutOfRangeException.
        /// </summary>
        public void SaveDouble2Txt(double[] v1, double[] v2, string path_Name)  //定义保存txt文件的方法
        {
            StreamWriter sw = new StreamWriter(path_Name, false); //创建一个StreamWriter类
            for (int i = 0; i < v1.Length; i++)
            {
                sw.Write(v1[i].ToString() + "     " + v2[i].ToString());//写入文件
                sw.WriteLine();  //换行
            }
            sw.Flush(); //清空
            sw.Close(); //关闭
            sw.Dispose(); //释放资源
        }



        private void bBeginJianDing_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Start/stop toggle, usable once a calibration file is loaded for channel 1 or 2.
            // Stopping halts catchTimer, clears isJian and analyses allData according to
            // curRunMode. Starting resets earlier results, data, timing and cycle counters before
            // setting startCatch.
            if (isLoadBiao[0] || isLoadBiao[1])
            {//已加载传感器文件才可操作
                tbManSetLCL.Focus();
                if (startCatch)
                {
                    catchTimer.Stop();
                    endSenorJianDing();
                    startCatch = false;
                    // Analysis runs only when packets were captured. AnalysisData always covers
                    // the full range. Slow mode then runs AnalysisCycle before AnalysisBDX,
                    // frequency mode runs only AnalysisBDX, and RUN_WEICHUAN runs AnalysisWC.
                    if (allData.Count > 0)
                    {
                        AnalysisData(0, allData.Count);

                        if (curRunMode == (int)RunModeState.RUN_SLOW)
                        {
                            AnalysisCycle(0, allData.Count);
                            AnalysisBDX();
                        }
                        else if (curRunMode == (int)RunModeState.RUN_PINLV)
                            AnalysisBDX();
                        else if (curRunMode == (int)RunModeState.RUN_WEICHUAN)
                            AnalysisWC();
                    }
                    Chart.SetXAxisVisible(true);
                    // Frequency mode clears the chart instead of redrawing the whole capture.
                    if (!(curRunMode == (int)RunModeState.RUN_PINLV))
                    {
                        drawAllData(0, allData.Count);
                    }
                    else
                    {
                        Chart.clearData();
                    }
                    lbStartJianDing.Content = "启动采集";
                }
                else
                {
                    // In the HMI display type, capture can start only in dynamic mode; otherwise
                    // the user is only shown a message.
                    if (datashowType == (int)DataShowType.DATASHOW_HMI && curRunMode != (int)RunModeState.RUN_DONGTAI)
                    {
                        showMsg("请先切换到动态模式！");
                    }
                    else if (isPreview)
                    {
                        // While preview is on, this click calls bStartPreviewEvent with null
                        // sender and args and starts delayTimer. It does not begin capturing
                        // itself.
                        bStartPreviewEvent(null, null);
                        delayTimer.Start();
                    }
                    else
                    {
                        Chart.SetXAxisVisible(false);
                        // The curve buffers of all chanelNum channels are emptied and the result
                        // labels blanked before allData is cleared.
                        for (int i = 0; i < chanelNum; i++) chartCurvData[i].Clear();
                        curvDataCounter = 0;
                        tbXHJS.Text = "";
                        tbJSWC.Text = "";
                        lbFWCFX.Content = "";
                        lbFZCFX.Content = "";
                        lbFZWC.Content = "";
                        lbFWWC.Content = "";
                        allData.Clear();
                        lbStartJianDing.Content = "停止采集";
                        catchCount = 0;

                        catchTimer.Start();
                        // catchBeginTime is taken right after the timer starts, and preTime and
                        // preFlashTime restart from catchTimeBase.
                        catchBeginTime = DateTime.Now;
                        preTime = catchTimeBase;
                        preFlashTime = catchTimeBase;
                        // Cycle bookkeeping is reset for all 12 slots whatever chanelNum is, and
                        // cycleRecalc is raised.
                        for (int i = 0; i < 12; i++)
                        {
                            cycleCount[i] = 0;
                            oldCycleCount[i] = 0;
                            cycleFindSmall[i] = false;
                        }
                        cycleRecalc = true;
                        clearDataGrid();

                        catchTimeCounter = 0;
                        cycleRecordTime = 0;

                        // startCatch is set only after every reset. startSenorJianDing, which sets
                        // isJian, is skipped when isJian is already set.
                        startCatch = true;
                        if (!isJian) startSenorJianDing();

                    }
                }
            }
            else
            {
                System.Windows.MessageBox.Show("没有加载传感器标定文件", "错误");
            }
        }
        void AnalysisBDX()
        {
            // Minimum and maximum trackers start at opposite extremes, so the first result read
            // sets both of them.
            double fmax = Double.MinValue, //幅值
                   fmin = Double.MaxValue,
                   pmax = Double.MinValue,
                   pmin = Double.MaxValue;
            double sumF = 0, //求和
                   sumP = 0,
                   sumS = 0;
            int index = 0;
            // Up to 12 results are stored two per row in the first six gridDatas rows. Even
            // indexes read Max1/Min1/Amp1 of row index/2 and odd ones read the "2" fields, so
            // index 3 reads gridDatas[1].Max2. Reading stops at the first empty Max, and index
            // ends as the count read.
            for (index = 0; index < 12; index++)
            {
                string maxStr = index % 2 == 0 ? gridDatas[index / 2].Max1 : gridDatas[index / 2].Max2;
                if (maxStr == "")
                {
                    break;
                }

                double curPmax = StringHelper.toDouble(index % 2 == 0 ? gridDatas[index / 2].Max1 : gridDatas[index / 2].Max2);
                double curPmin = StringHelper.toDouble(index % 2 == 0 ? gridDatas[index / 2].Min1 : gridDatas[index / 2].Min2);
                double curF = StringHelper.toDouble(index % 2 == 0 ? gridDatas[index / 2].Amp1 : gridDatas[index / 2].Amp2);
                if (fmax < curF) fmax = curF;
                if (fmin > curF) fmin = curF;
                if (pmax < curPmax) pmax = curPmax;
                // pmax and pmin are both taken over the Max column.
                if (pmin > curPmax) pmin = curPmax;
                sumF += curF;
                sumP += curPmax;
                sumS += curPmin;
            }


            // Both spreads are divided by the mean amplitude aveF. Example: amplitudes 10, 10.2
            // and 9.8 give aveF 10 and bdxF (10.2 - 9.8) * 100 / 10 = 4%.
            if (index > 0)
            {
                double aveF = sumF / index;   //幅值平均值
                double aveP = sumP / index;
                double bdxF = (fmax - fmin) * 100 / aveF;
                double bdxP = (pmax - pmin) * 100 / aveF;
                lbFZBDX.Content = StringHelper.toStringByDouble(bdxP) + "%";
                lbFWBDX.Content = StringHelper.toStringByDouble(bdxF) + "%";
                // The same two percentages are shown on a second pair of labels.
                lbFWCFX.Content = lbFWBDX.Content;
                lbFZCFX.Content = lbFZBDX.Content;



                double wczF = 0, wczP = 0;
                double aveS = sumS / index;
                // Second pass over the same leading run of results. It keeps the signed deviation
                // from the mean with the largest magnitude, for peaks and for amplitudes.
                for (index = 0; index < 12; index++)
                {
                    string maxStr = index % 2 == 0 ? gridDatas[index / 2].Max1 : gridDatas[index / 2].Max2;
                    if (maxStr == "")
                    {
                        break;
                    }

                    double curP = StringHelper.toDouble(index % 2 == 0 ? gridDatas[index / 2].Max1 : gridDatas[index / 2].Max2);
                    double curF = StringHelper.toDouble(index % 2 == 0 ? gridDatas[index / 2].Amp1 : gridDatas[index / 2].Amp2);
                    if (Math.Abs(curP - aveP) > Math.Abs(wczP)) wczP = curP - aveP;
                    if (Math.Abs(curF - aveF) > Math.Abs(wczF)) wczF = curF - aveF;
                }
                if (index > 0)
                {
                    // A numeric cfPeak is reported as its offset from the mean peak, as a
                    // percentage of aveF. Example: cfPeak 10.5, aveP 10 and aveF 10 give 5%.
                    if (StringHelper.IsNumeric(cfPeak.Text))
                    {//设置了告警测试最大值

                        double maxP = StringHelper.toDouble(cfPeak.Text);
                        lbFZWC.Content = StringHelper.toStringByDouble((maxP - aveP) * 100 / aveF) + "%";
                    }
                    // cfRange is a label, so its Content is turned into text before the numeric
                    // check.
                    if (StringHelper.IsNumeric(cfRange.Content.ToString()))
                    {//设置了告警范围值
                        double maxF = StringHelper.toDouble(cfRange.Content.ToString());
                        lbFWWC.Content = StringHelper.toStringByDouble((maxF - aveF) * 100 / aveF) + "%";
                    }
                }
                // Passes row 11 to setDataGrid with aveS, the mean of the Min column, and aveP,
                // the mean of the Max column.
                setDataGrid(11, aveS, aveP); //计算结果平均值
            }
        }
        private void startSenorJianDing()
        {
            // Resets the Fp, Fv and Fpv max and min trackers for all 12 channels to opposite
            // sentinels and sets preVal to 0. It then clears the chart and its mark points before
            // setting isJian.
            for (int i = 0; i < 12; i++)
            {
                Fpmax[i] = Int32.MinValue;
                Fpmin[i] = Int32.MaxValue;
                Fvmax[i] = Int32.MinValue;
                Fvmin[i] = Int32.MaxValue;
                Fpvmax[i] = Int32.MinValue;
                Fpvmin[i] = Int32.MaxValue;
                preVal[i] = 0;
            }
            Chart.clearData();
            ClearAllMarkPoints();
            isJian = true;
        }
        private void endSenorJianDing()
        {

            // Only clears isJian. Chart and data stay in place, and export is allowed again once
            // this flag is false.
            isJian = false;

        }

        int transSampleRateFromStr(string rateStr)
        {
            // Splits the text into digits and letters. Example: "10k" gives 10 * 1000 = 10000,
            // "2M" gives 2000000, and "500" gives 500. Only lowercase k and exact M are
            // recognised; any other letter leaves the multiplier at 1.
            string strDigal = Regex.Replace(rateStr, "[a-z]", "", RegexOptions.IgnoreCase);
            string strChar = Regex.Replace(rateStr, "[0-9]", "", RegexOptions.IgnoreCase);
            int power = 1;
            if (strChar == "M")
                power = 1000000;
            else if (strChar == "k")
                power = 1000;
            return StringHelper.toInt(strDigal) * power;
        }

        private Boolean saveRangeData2csv(int stPack, int endPack, string filename, ref uint counter, int totalCount)
        {
            // Writes packets stPack up to endPack (exclusive), one row per data unit plus
            // insertNum interpolated rows between consecutive units. It returns false and writes
            // nothing when fewer than two packets are requested or endPack exceeds allData.Count.
            if (endPack - stPack < 2 || endPack > allData.Count) return false;
            StreamWriter sw = new StreamWriter(filename, false);
            var head = new List<string>() { "Time" };  //用于表头

            for (int i = 0; i < chanelNum; i++)
            {
                head.Add((i + 1).ToString() + " way");
            }

            // Every field, including the last, is followed by a comma.
            foreach (string h in head)
                sw.Write(h + ",");
            sw.WriteLine();

            // The time keeps only as many fraction digits as the rate needs: 5000 or less gives
            // three, exactly 10000 gives four, any other rate six. The full-width comma before the
            // fraction is not the ASCII field separator, so the time stays in one CSV column.
            string pattern = "mm:ss，ffffff";
            if (sampleRate <= 5000) pattern = "mm:ss，fff";
            else if (sampleRate == 10000) pattern = "mm:ss，ffff";
            // Units per packet are DataSize reduced by filterSize. Each unit holds one value per
            // channel.
            int unitsPerPack = (int)DataSize / filterSize;
            long totalTicks = allData[endPack - 1].dt.Ticks - allData[stPack].dt.Ticks;  //要导出的数据总时间

            // Only packets carry timestamps, so unit times are spread evenly from the first to the
            // last exported packet. Example: 10 packets of 100 units over 9,000,000 ticks give
            // tickSpan 9000, and insertNum 2 gives tickSpanInser 3000.
            long tickSpan = totalTicks / ((endPack - stPack) * unitsPerPack);   //要导出的数据总的数据单元之间的时间间隔
            long tickSpanInser = tickSpan / (1 + insertNum);   //每一个数据单元之间插值之间的时间间隔

            long pastTicks = 0;   //截止上一数据包的时间

            List<double> preVals = new List<double>();
            List<double> spanVals = new List<double>();   //数据单元的增量
            string rowTime = null;   //上一个数据单元插值前的时间
            List<string> oData = new List<string>();
            for (int i = stPack; i < endPack; i++)
            {
                // index walks the flat packet buffer in strides of chanelNum, so data[index + j]
                // is channel j of one data unit, over all DataSize / filterSize units of the packet.
                for (uint index = 0; index < DataSize / filterSize * chanelNum; index += chanelNum)   //遍历一个数据包里面的各个数据单元
                {
                    uint curPosi = index / chanelNum;   //数据单元的序号
                    // No interpolation happens before the file's first unit, because rowTime is
                    // still null then. After that it is non-null for the rest of the file.
                    if (insertNum > 0 && rowTime != null)  //做数据插值
                    {
                        spanVals.Clear();
                        for (int j = 0; j < preVals.Count; j++)   //遍历各个通道，获取各通道插值的增量
                        {
                            // Each channel's step is (current calibrated value - previous) / (1 +
                            // insertNum). Example: insertNum 2, previous 10 and current 16 give
                            // step 2, so rows 12 and 14 come before the real 16.
                            double tmpVal = calValByBDData(allData[i].data[index + j] - MutlZeroVals[j], j) - preVals[j];
                            spanVals.Add(tmpVal / (1 + insertNum));
                        }

                        for (int j = 0; j < insertNum; j++)   //依次将插值的数据点写入csv文件
                        {

                            oData.Clear();
                            // Interpolated rows sit j * tickSpanInser past the unit's slot start,
                            // and the real unit follows at insertNum * tickSpanInser. With
                            // tickSpan 9000 and insertNum 2 the rows fall at +0, +3000 and +6000.
                            rowTime = allData[stPack].dt.AddTicks(pastTicks + tickSpan * curPosi + j * tickSpanInser)
                                .ToString(pattern);   //时间插值
                            oData.Add(rowTime);
                            for (int k = 0; k < chanelNum; k++)   //各个通道的数值插值
                            {
                                string str_val2 = GetUnitVal(preVals[k] + spanVals[k] * (j + 1), k);   //数值插值
                                oData.Add(str_val2);
                            }

                            foreach (string d in oData)
                            {
                                sw.Write(d + ",");   //依次按通道顺序保存数据
                            }
                            sw.WriteLine();   //回车换行
                        }
                    }

                    oData.Clear();
                    // preVals is rebuilt from this unit and becomes the start of the next
                    // interpolation, including across packet boundaries.
                    preVals.Clear();

                    rowTime = allData[stPack].dt.AddTicks(pastTicks + tickSpan * curPosi + insertNum * tickSpanInser)
                        .ToString(pattern);  //数据正值时的时间
                    oData.Add(rowTime);


                    for (int j = 0; j < chanelNum; j++)
                    {
                        // The raw sample minus the channel's zero offset goes through
                        // calValByBDData, and the result is formatted in the channel's display
                        // unit.
                        preVals.Add(calValByBDData(allData[i].data[index + j] - MutlZeroVals[j], j));

                        string str_val2 = GetUnitVal(preVals[j], j);    //数据正置时的各个通道的数据
                        oData.Add(str_val2);
                    }
                    foreach (string d in oData)
                    {
                        sw.Write(d + ",");
                    }
                    sw.WriteLine();
                }
                // Advances by a full packet of unit slots, so unit times stay continuous from
                // packet to packet.
                pastTicks += unitsPerPack * tickSpan;
                counter++;
                // counter is shared by reference across every file of one export, so the
                // percentage is over the whole allData.Count and not just this file.
                worker.ReportProgress((int)(counter * 100) / totalCount);

            }
            sw.Flush(); //清空
            sw.Close(); //关闭
            sw.Dispose(); //释放资源
            return true;
        }

        private Boolean saveRangeData(int stPack, int endPack, string filename, ref uint counter, int totalCount)
        {
            // Same range check, row layout, timing and interpolation as saveRangeData2csv, but
            // written to an xlsx sheet. Time cells are text; value cells are numbers parsed back
            // from GetUnitVal's text with double.Parse. Returns true only when the file write
            // succeeds.
            if (endPack - stPack < 2 || endPack > allData.Count) return false;
            bool result = false;
            IWorkbook workbook = null; //新建IWorkbook对象
            // SXSSFWorkbook is NPOI's streaming workbook, which keeps only a window of rows in
            // memory while the sheet grows.
            workbook = new NPOI.XSSF.Streaming.SXSSFWorkbook();

            NPOI.SS.UserModel.ISheet sheet = workbook.CreateSheet("Usb数据");  //新建工作表
            NPOI.SS.UserModel.IRow headerRow = sheet.CreateRow(0); //新建当前工作表行数为0的行
            // Width is counted in 1/256 of a character, so 3000 is about 11.7 characters for the
            // time column.
            sheet.SetColumnWidth(0, 3000);
            List<string> headers = new List<string>() { "时间" };  //用于表头

            for (int i = 0; i < chanelNum; i++)
            {
                headers.Add((i + 1).ToString() + "路");
            }

            int index1 = 0;
            foreach (string h in headers)
            {   //表头
                ICell cell = headerRow.CreateCell(index1);
                cell.SetCellType(CellType.String);
                cell.SetCellValue(h);
                index1++;
            }

            // Here a dot separates the fraction, unlike the CSV writer's full-width comma, because
            // the time goes into a text cell.
            string pattern = "mm:ss.ffffff";
            if (sampleRate <= 5000) pattern = "mm:ss.fff";
            else if (sampleRate == 10000) pattern = "mm:ss.ffff";
            int unitsPerPack = (int)DataSize / filterSize;
            long totalTicks = allData[endPack - 1].dt.Ticks - allData[stPack].dt.Ticks;  //要导出的数据总时间

            long tickSpan = totalTicks / ((endPack - stPack) * unitsPerPack);   //要导出的数据总的数据单元之间的时间间隔
            long tickSpanInser = tickSpan / (1 + insertNum);   //每一个数据单元之间插值之间的时间间隔

            long pastTicks = 0;   //截止上一数据包的时间

            List<double> preVals = new List<double>();  //用于做数值插值的上一个数据点
            List<double> spanVals = new List<double>();   //数据单元的增量
            string rowTime = null;   //上一个数据单元插值前的时间
            List<string> oData = new List<string>();
            int rowIndex = 1;  //数据行序号
            for (int i = stPack; i < endPack; i++)
            {
                for (uint index = 0; index < DataSize / filterSize * chanelNum; index += chanelNum)   //遍历一个数据包里面的各个数据单元
                {
                    uint curPosi = index / chanelNum;   //数据单元的序号
                    if (insertNum > 0 && rowTime != null)  //做数据插值
                    {
                        spanVals.Clear();
                        for (int j = 0; j < preVals.Count; j++)   //遍历各个通道，获取各通道插值的增量
                        {
                            double tmpVal = calValByBDData(allData[i].data[index + j] - MutlZeroVals[j], j) - preVals[j];
                            spanVals.Add(tmpVal / (1 + insertNum));
                        }

                        for (int j = 0; j < insertNum; j++)   //依次将插值的数据点写入表格
                        {

                            oData.Clear();
                            rowTime = allData[stPack].dt.AddTicks(pastTicks + tickSpan * curPosi + j * tickSpanInser)
                                .ToString(pattern);   //时间插值
                            oData.Add(rowTime);
                            for (int k = 0; k < chanelNum; k++)   //各个通道的数值插值
                            {
                                string str_val2 = GetUnitVal(preVals[k] + spanVals[k] * (j + 1), k);   //数值插值
                                oData.Add(str_val2);
                            }
                            index1 = 0;
                            // headerRow is reused as the current row for each data row.
                            headerRow = sheet.CreateRow(rowIndex);

                            foreach (string d in oData)
                            {   //输出数据
                                ICell cell = headerRow.CreateCell(index1);
                                if (index1 == 0)
                                {   //时间
                                    cell.SetCellType(CellType.String);
                                    cell.SetCellValue(d);
                                }
                                else
                                {
                                    cell.SetCellType(CellType.Numeric);  //double
                                    cell.SetCellValue(double.Parse(d));
                                }
                                index1++;
                            }
                            rowIndex++;
                        }
                    }

                    oData.Clear();
                    preVals.Clear();

                    rowTime = allData[stPack].dt.AddTicks(pastTicks + tickSpan * curPosi + insertNum * tickSpanInser)
                        .ToString(pattern);  //数据正值时的时间
                    oData.Add(rowTime);


                    for (int j = 0; j < chanelNum; j++)
                    {
                        preVals.Add(calValByBDData(allData[i].data[index + j] - MutlZeroVals[j], j));

                        string str_val2 = GetUnitVal(preVals[j], j);    //数据正置时的各个通道的数据
                        oData.Add(str_val2);
                    }
                    index1 = 0;
                    headerRow = sheet.CreateRow(rowIndex);
                    foreach (string d in oData)
                    {   //输出数据
                        ICell cell = headerRow.CreateCell(index1);
                        if (index1 == 0)
                        {   //时间
                            cell.SetCellType(CellType.String);
                            cell.SetCellValue(d);
                        }
                        else
                        {
                            cell.SetCellType(CellType.Numeric);  //double
                            cell.SetCellValue(double.Parse(d));
                        }
                        index1++;
                    }
                    rowIndex++;
                }
                pastTicks += unitsPerPack * tickSpan;
                counter++;
                worker.ReportProgress((int)(counter * 100) / totalCount);

            }
            // The whole workbook is serialised to memory first. Only the file copy is inside try,
            // so a file that cannot be opened, for example because another program holds it, gives
            // a message and false.
            MemoryStream ms = new MemoryStream();
            workbook.Write(ms);
            workbook = null;

            try
            {
                using (FileStream fs = new FileStream(filename, FileMode.Create, FileAccess.Write))
                {
                    byte[] data = ms.ToArray();
                    fs.Write(data, 0, data.Length);
                    fs.Flush();
                    result = true;
                }
            }
            catch (Exception)
            {
                MessageBox.Show(filename + "保存失败，请检查文件是否被打开");
            }

            ms.Close();
            ms.Dispose();
            return result;
        }

        private void bExportData_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Export is refused while a run is active or when nothing was captured. The default
            // name is UsbData plus the date as yyyyMMdd, and xlsx is the first filter.
            if (isJian)
            {
                System.Windows.MessageBox.Show("请先结束检定，再导出数据。");
                return;
            }
            if (allData.Count == 0)
            {
                MessageBox.Show("没有检定数据，请先进行数据检定。");
                return;
            }

            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = "Excel(*.xlsx)|*.xlsx|Excel(*.csv)|*.csv";
            dialog.FileName = "UsbData" + System.DateTime.Now.ToString("yyyyMMdd");
            if (dialog.ShowDialog() == false)
            {
                return;
            }
            // worker_DoWork reads this field, since the worker takes no argument.
            exportDataFileName = dialog.FileName;

            worker.WorkerReportsProgress = true;
            // RunWorkerAsync must come before ShowDialog, because the modal ShowDialog blocks this
            // handler until the dialog closes.
            worker.RunWorkerAsync();
            processDlg.PromptMsg = "正在导出数据，请稍候！";
            processDlg.Owner = this.Parent as Window;
            processDlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            processDlg.ShowDialog();


            
        }
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Hides the progress dialog whatever the outcome. Exceptions thrown in worker_DoWork
            // arrive here in e.Error.
            processDlg.Hide();
            if (e.Error != null && sender == worker)
            {
                MessageBox.Show("导出数据失败：" + e.Error.Message, "错误");
            }
        }
        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Receives the percentages that the writers compute from the shared counter.
            processDlg.ProgressValue = e.ProgressPercentage;
        }
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Each packet yields about (1 + insertNum) rows per unit, which keeps a file near one
            // million rows, under the 1,048,576-row xlsx sheet limit. Example: insertNum 1 and 100
            // units per packet give maxPackNum 500000 and maxSize 5000 packets.
            int maxPackNum = 1000000 / (1 + insertNum);     //每个文件最多保存的记录数
            int maxSize = maxPackNum / ((int)DataSize / filterSize);
            // allSheetCount full files come first, then one more holds the lastCount remainder.
            // Example: 12,345 packets with maxSize 5000 give files -0 and -1 of 5000 packets and
            // -2 of 2345.
            int allSheetCount = allData.Count / maxSize;   //可保存成几个数据文件
            int lastCount = allData.Count % maxSize;    //最后分表剩余多少数据包
            // The name is split at its last dot only, so earlier dots stay in split[0]:
            // "data.v2.xlsx" becomes "data.v2" and "xlsx".
            int dotPos = exportDataFileName.LastIndexOf('.');
            string[] split = dotPos < 0 ? exportDataFileName.Split('.')
                : new string[] { exportDataFileName.Substring(0, dotPos), exportDataFileName.Substring(dotPos + 1) };
            uint counter = 0;

            for (int i = 0; i < allSheetCount; i++)
            {
                // Any extension other than "csv" goes to the NPOI writer, including the ".xlsx" the
                // dialog offers. Every file name gets a "-n" suffix, even when only one file is
                // produced.
                if (split[1] == "csv") saveRangeData2csv(i * maxSize, (i + 1) * maxSize, split[0] + "-" + i.ToString() + "." + split[1], ref counter, allData.Count);
                else saveRangeData(i * maxSize, (i + 1) * maxSize, split[0] + "-" + i.ToString() + "." + split[1], ref counter, allData.Count);
            }

            // A remainder of one packet produces no file, because both writers refuse ranges
            // shorter than two packets.
            if (lastCount > 0)
            {
                if (split[1] == "csv") saveRangeData2csv(allSheetCount * maxSize, allSheetCount * maxSize + lastCount, split[0] + "-" + allSheetCount.ToString() + "." + split[1],
                    ref counter, allData.Count);
                else saveRangeData(allSheetCount * maxSize, allSheetCount * maxSize + lastCount, split[0] + "-" + allSheetCount.ToString() + "." + split[1], ref counter, allData.Count);
            }
        }

    }
}
