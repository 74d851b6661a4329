/*
 * Exchanges settings with a device and switches the page between its views. Parameters travel in
 * 200-byte frames: a head block, fields at fixed offsets, twelve ratios from offset 45, an end
 * block at offset 195 and a checksum byte at 199. These frames are written and read through the
 * CH375DLL endpoint calls and mapped to and from the settings controls. Calibration spreadsheets
 * fill JianBDData per sensor, and calValByBDData later uses those tables to turn raw readings into
 * values. The top radio buttons and a password overlay change panels: passwordState records which
 * protected view asked for the password, and formState records the current view so
 * switchBackByFormState can return to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Threading;
using ScottPlot;
using ScottPlot.Renderable;
using ScottPlot.Plottable;
using System.Data;
using System.Windows.Shell;
using System.Text.RegularExpressions;
using System.Windows.Resources;
using System.Security.Cryptography;
using System.Windows.Threading;
using NPOI.SS.Util;
using NPOI.SS.Formula;
using NPOI.HSSF.UserModel;
using System.Security.Policy;

namespace DaltaRen
{
    /// <summary>
    /// Interaction logic for UsbWindow.xaml
    /// </summary>
    public partial class UsbWindow : Page
    {
        //read chanel param and update ui
        private bool ReadParamAndUpdate()
        {
            // Builds the 200-byte request in mRecBuf, which also receives the reply, so the
            // request is overwritten. The head block goes at offset 0, the end block at 195, and
            // the frame length 0x00C8 (200) is stored big-endian in bytes 5 and 6.
            UInt32 mLen = 200;
            Array.Clear(mRecBuf, 0, (int)mLen);
            Array.Copy(ParaReqHead, mRecBuf, ParaReqHead.Length);
            Array.Copy(ParaReqEnd, 0, mRecBuf, 195, ParaReqEnd.Length);
            mRecBuf[5] = 0x00;
            mRecBuf[6] = 0xC8;
            // The checksum is the sum of bytes 0 to 198 wrapped to one byte by the cast. For
            // example, bytes adding up to 500 (0x1F4) give 0xF4.
            byte sum = 0;
            for (int i = 0; i < 199; i++)
            {
                sum = (byte)(sum + mRecBuf[i]);
            }
            mRecBuf[199] = sum;
            if (!CH375DLL.CH375WriteEndP(mIndex, 3u, mRecBuf, ref mLen))
            {
                StringHelper.TraceLine("Req param data not ok~~", true);
                return false;
            }
            //data from dev
            Thread.Sleep(50);
            // mLen is passed by ref to the write call, so it is set back to 200 before it is used
            // as the read size.
            mLen = 200;
            if (CH375DLL.CH375ReadEndP(mIndex, 3u, mRecBuf, ref mLen))
            {
                // Nothing from the reply reaches the UI unless isParamDataOK accepts the buffer;
                // otherwise the method traces and returns false.
                if (isParamDataOK(mRecBuf))
                {
                    // Reads the two-byte field at offset 5, the same bytes the request used for
                    // the frame length, as the packet size.
                    lbpackSize.Content = getArrayIntVal(0, 5, mRecBuf, 2);
                    // Byte 7 is a sample-rate code. The position j of the matching sampleRateList
                    // entry becomes SelectedIndex on both combo boxes, so their items must follow
                    // sampleRateList's order. If no entry matches, the selection and applied rate
                    // stay as they were.
                    int j = 0;
                    foreach (KeyValuePair<string, int> item in sampleRateList)
                    {
                        if (item.Value == mRecBuf[7])
                        {
                            cbSampleRate.SelectedIndex = j;
                            cbSampleRate1.SelectedIndex = j;
                            applySampleRate(transSampleRateFromStr(item.Key));
                            break;
                        }
                        j++;
                    }
                    // Byte 8 is the channel count. Only 12, 6 and 2 check a radio button, but
                    // chanelNum stores any value, and ParmSendEvent later uses chanelNum == 12 to
                    // choose per-channel ratios.
                    if (mRecBuf[8] == 12)
                    {
                        c12.IsChecked = true;
                    }
                    else if (mRecBuf[8] == 6)
                    {
                        c6.IsChecked = true;
                    }
                    else if (mRecBuf[8] == 2)
                    {
                        c2.IsChecked = true;
                    }
                    chanelNum = mRecBuf[8];
                    // Byte 9 is the data format and byte 11 the data length. When either
                    // assignment changes its control, Data_SelectionChanged or
                    // tbDataLen_TextChanged recomputes lbpackSize from them, replacing the value
                    // read at offset 5.
                    cbFormat.SelectedValue = (int)mRecBuf[9];
                    // Byte 10 is the width in bytes of each ratio field in the block at offset 45.
                    // ParmSendEvent always writes 3 here.
                    byte ratioBytes = mRecBuf[10];
                    tbDataLen.Text = mRecBuf[11].ToString();
                    // The device name is at most 18 bytes from offset 25 and ends at the first
                    // zero byte. Each byte becomes one char.
                    string devName = "";
                    for (int i = 0; i < 18; i++)
                    {
                        if (mRecBuf[25 + i] == 0x00) break;
                        devName += ((char)mRecBuf[25 + i]).ToString();
                    }
                    ConnectDeviceName.Content = devName;
                    for (uint i = 0; i < 12; i++)
                    {
                        
                        // Each ratio takes ratioBytes bytes from offset 45 and is stored as an
                        // integer scaled by 1e6. Example: 2500000 becomes 2.5.
                        int scaledRatio = getArrayIntVal(i,45, mRecBuf, ratioBytes);
                        ManSetRatios[i] = scaledRatio/1000000.0;
                        // Writing each tbRatio box fires tbRatios_TextChanged, which stores the
                        // parsed text back into ManSetRatios. Ratio 1 is also shown in the
                        // single-ratio box tbRatio.
                        TextBox mtxt = UIHelper.FindChild<TextBox>(Ratio12, "tbRatio" + (i + 1));
                        mtxt.Text = StringHelper.toStringByDouble(ManSetRatios[i], -1);
                        if(i==0) tbRatio.Text = StringHelper.toStringByDouble(ManSetRatios[i], -1);
                    }
                }
                else
                {
                    StringHelper.TraceLine("Rec param data not ok~~", true);
                    return false;
                }
            }
            else
                return false;

            return true;
        }


        /// <summary>
        /// Sets passwordState to 3 so PasswordOkEvent accepts only the parameter password, clears
        /// any earlier entry and shows the password overlay.
        /// </summary>
        private void ParmSettingEvent(object sender, MouseButtonEventArgs e)
        {
            passwordState = 3;
            txtPassword.Password = "";
            checkedPassword.Visibility = Visibility.Visible;
        }

        private void ParmSendEvent(object sender, MouseButtonEventArgs e)
        {
            // Sends the settings shown on the page as one parameter frame. Nothing is read back,
            // and the new sample rate is applied locally only when the write call succeeds.
            if (m_open)
            {
                //display warning
                if (isPreview || isJian || isBiao)
                {
                    // The frame is refused while isPreview, isJian or isBiao is set.
                    MessageBox.Show("请先停止预览或者检定、标定再设置参数", "错误");
                    return;
                }
                // Same layout as the request in ReadParamAndUpdate, but framed by ParaHead and
                // ParaEnd.
                UInt32 mLen = 200;
                Array.Clear(mSendBuf, 0, (int)mLen);
                Array.Copy(ParaHead, mSendBuf, ParaHead.Length);
                Array.Copy(ParaEnd, 0, mSendBuf, 195, ParaEnd.Length);
                // packSize is split big-endian over bytes 5 and 6. For example, 420 (0x01A4) gives
                // 0x01 and 0xA4.
                int packSize = StringHelper.toInt(lbpackSize.Content.ToString());
                // The rate is worked out now but passed to applySampleRate only after the write
                // succeeds.
                int newSampleRate = transSampleRateFromStr(((KeyValuePair<string, int>)cbSampleRate.SelectedValue).Key);
                mSendBuf[5] = (byte)(packSize >> 8);
                mSendBuf[6] = (byte)(packSize);
                mSendBuf[7] = (byte)(((KeyValuePair<string, int>)cbSampleRate.SelectedValue).Value);
                // Byte 8 comes from chanelSel, while the ratio branch below is chosen by
                // chanelNum, the count last read from the device.
                mSendBuf[8] = (byte)(chanelSel);
                // byte.Parse throws on text that is not a whole number from 0 to 255, and nothing
                // in this handler catches it.
                mSendBuf[9] = byte.Parse(cbFormat.SelectedValue.ToString());
                // The ratio width is fixed at 3 bytes, and both loops below take their width and
                // offsets from this byte.
                mSendBuf[10] = 3;
                mSendBuf[11] = byte.Parse(tbDataLen.Text);
                mSendBuf[43] = 0xF1;
                mSendBuf[44] = 0xF2;
                // With 12 channels, each tbRatio box supplies its own ratio. Otherwise the single
                // tbRatio value is copied into all twelve slots.
                if (chanelNum == 12)
                {
                    for (UInt32 i = 0; i < 12; i++)
                    {
                        TextBox mtxt = UIHelper.FindChild<TextBox>(Ratio12, "tbRatio" + (i + 1));
                        // A box whose text is not numeric keeps its previous ManSetRatios entry.
                        if (StringHelper.IsNumeric(mtxt.Text))
                        {
                            ManSetRatios[i] = StringHelper.toDouble(mtxt.Text, 6);
                        }
                        // The ratio is scaled by 1e6 and truncated, then its low 3 bytes are
                        // written most significant first. For example, 2.5 gives 2500000 =
                        // 0x2625A0, stored as 0x26 0x25 0xA0 at 45 + i*3. Only the low 24 bits are
                        // sent, so values up to 16777215 (a ratio of 16.777215) come back
                        // unchanged.
                        int scaledRatio = (int)(ManSetRatios[i] * 1000000);
                        byte[] scaledRatioBytes = BitConverter.GetBytes(scaledRatio);
                        int t = 0;
                        for (; t < mSendBuf[10]; t++)
                            mSendBuf[45 + i * mSendBuf[10] + t] = scaledRatioBytes[mSendBuf[10] - t - 1];

                    }
                }
                else
                {
                    // If tbRatio is not numeric, the ratio stays 0 and all twelve slots are sent
                    // and stored as 0.
                    double ratio = 0;
                    if (StringHelper.IsNumeric(tbRatio.Text))
                    {
                        ratio = StringHelper.toDouble(tbRatio.Text, 6);
                    }
                    int scaledRatio = (int)(ratio * 1000000);
                    byte[] scaledRatioBytes = BitConverter.GetBytes(scaledRatio);
                    for (uint i = 0; i < 12; i++)
                    {
                        ManSetRatios[i] = ratio;
                        for (int t = 0; t < mSendBuf[10]; t++)
                            mSendBuf[45 + i * mSendBuf[10] + t] = scaledRatioBytes[mSendBuf[10] - t - 1];
                    }
                }
                // Same one-byte wrapped sum over bytes 0 to 198 as in the request.
                byte sum = 0;
                for (int i = 0; i < 199; i++)
                {
                    sum = (byte)(sum + mSendBuf[i]);
                }
                mSendBuf[199] = sum;

                if (CH375DLL.CH375WriteEndP(mIndex, 3u, mSendBuf, ref mLen))
                {
                    //real time
                    applySampleRate(newSampleRate);
                    MessageBox.Show("发送成功", "提示");
                }
                else
                {
                    MessageBox.Show("发送失败", "错误");
                }
            }
            else
                MessageBox.Show("没有检测到可用设备", "错误");
        }

        /// <summary>
        /// The ratio slot comes from the digits in the control name: "tbRatio7" gives 7, which is
        /// slot 6. A name without digits gives 0 and is ignored, as is non-numeric text.
        /// </summary>
        private void tbRatios_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox mtxt = sender as TextBox;
            //只取数字 返回的text要大于0
            string res = Regex.Replace(mtxt.Name, @"[^0-9]+", "");
            int index1 = StringHelper.toInt(res);
            if (StringHelper.IsNumeric(mtxt.Text) && index1 > 0)
            {
                ManSetRatios[index1 - 1] = StringHelper.toDouble(mtxt.Text, -1);
            }
        }

        private void tbRatio_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// Enter triggers the OK path with null arguments, which PasswordOkEvent does not read.
        /// </summary>
        private void PasswordKeyEvent(object sender, KeyEventArgs e)
        {
            if (e.Source != null)
            {
                if (e.Key == Key.Return)
                {
                    PasswordOkEvent(null, null);
                }
            }
        }

        /// <summary>
        /// The overlay is hidden first in every case. A password counts only if it matches the
        /// literal for the current passwordState: 1 opens the ratio panel, 2 the calibration view,
        /// 3 the parameter panel. Any other combination shows a message and restores the previous
        /// view's radio button.
        /// </summary>
        private void PasswordOkEvent(object sender, MouseButtonEventArgs e)
        {
            checkedPassword.Visibility = Visibility.Hidden;
            if (txtPassword.Password == "RATIO_PASSWORD" && passwordState == 1)
            {
                RatioSetting.Visibility = Visibility.Hidden;
                RatioPanel.Visibility = Visibility.Visible;
            }
            else if (txtPassword.Password == "CALIBRATION_PASSWORD" && (passwordState == 2))
            {
                //切换到标定界面
                normalPanel.Visibility = Visibility.Visible;
                chartPanel.Visibility = Visibility.Hidden;
                normalShow.Visibility = Visibility.Hidden;
                lableShow.Visibility = Visibility.Visible;
                settingShow.Visibility = Visibility.Hidden;
                littleParamerPanel.Visibility = Visibility.Hidden;
                // formState becomes 3 only here, after a correct password. radioButtonChecked
                // leaves it unchanged for labelButton, so cancelling goes back to the view that
                // was open before.
                formState = 3;
                //标定时隐藏数据框，显示标定和量程
                Val1Panel.Visibility = Visibility.Collapsed;
                Val2Panel.Visibility = Visibility.Collapsed;
                spLMD.Visibility = Visibility.Visible;
                // bBeginBiao_MouseDown is called only when isBiao is false.
                if (!isBiao)
                    bBeginBiao_MouseDown(null, null);
                bdPreview.Visibility = Visibility.Hidden;
            }
            else if (txtPassword.Password == "PARAMETER_PASSWORD" && passwordState == 3)
            {
                ControlParmPanel.Visibility = Visibility.Visible;
                ParmSetting.Visibility = Visibility.Hidden;
                // Calls the preview and isJian handlers when their flags are set, because
                // ParmSendEvent refuses to send while either is set.
                if (isPreview) bStartPreviewEvent(null, null);
                if (isJian) bBeginJianDing_MouseDown(null, null);
            }
            else
            {
                showMsg("密码错误");
                switchBackByFormState();
            }
        }

        /// <summary>
        /// Hides the overlay and rechecks the radio button of the view recorded in formState.
        /// </summary>
        private void PasswordCancelEvent(object sender, MouseButtonEventArgs e)
        {
            checkedPassword.Visibility = Visibility.Hidden;
            switchBackByFormState();
        }
        /// <summary>
        /// Recomputes the average for the Border holding the edited box. A box whose parent is not
        /// a Border passes null to setBiaoAverageVal.
        /// </summary>
        private void Biao_TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox mtxt = sender as TextBox;
            Border mb = GetBorderByTextBox(mtxt);
            setBiaoAverageVal(mb);
        }

        /// <summary>
        /// Only the direct parent is checked, so a box nested deeper inside a Border gives null.
        /// </summary>
        private Border GetBorderByTextBox(TextBox textBox)
        {
            if (textBox.Parent is Border)
            {
                return textBox.Parent as Border;
            }
            else
            {
                return null;
            }
        }
        //library操作
        private double calValByBDData(double realVal, int sensorIndex)
        {
            // Applies a piecewise-linear table to |realVal|. Entry i covers the span from B[i-1]
            // to B[i] (0 to B[0] for entry 0) with slope K[i], and the spans up to the value are
            // added together. For example, with B = 0, 10, 20 and K = 0, 2, 3, the value 15 gives
            // 0 + 10*2 + 5*3 = 35. An empty table returns the input unchanged.
            if (JianBDData[sensorIndex].Count > 0)
            {
                double val = Math.Abs(realVal);
                double res = 0;
                int size = JianBDData[sensorIndex].Count;
                for (int i = 0; i < size; i++)
                {
                    if (JianBDData[sensorIndex][i].B > val)
                    {
                        if (i == 0)
                            res = val * JianBDData[sensorIndex][i].K;
                        else
                            res += (val - JianBDData[sensorIndex][i - 1].B) * JianBDData[sensorIndex][i].K;
                        break;
                    }
                    if (i == 0)
                    {
                        res += JianBDData[sensorIndex][i].B * JianBDData[sensorIndex][i].K;
                    }
                    else
                    {
                        res += (JianBDData[sensorIndex][i].B - JianBDData[sensorIndex][i - 1].B) * JianBDData[sensorIndex][i].K;
                    }
                }
                // Above the last breakpoint the last slope is carried on. With the table above, 25
                // gives 0 + 20 + 30 + 5*3 = 65.
                if (val > JianBDData[sensorIndex][size - 1].B)
                {
                    res += (val - JianBDData[sensorIndex][size - 1].B) * JianBDData[sensorIndex][size - 1].K;
                }
                // Negative inputs are mapped through the same curve by their magnitude, and the
                // sign is put back.
                if (realVal < 0) res = 0 - res;
                return res;
            }
            else
                return realVal;
        }
        /**importBiaoData - 导入标定数据
         **this - index:传感器对应下标，path:传感器标定文件全路径
         **Return - 无返回值
         **/
        private bool importBiaoData(int index, String path)
        {
            NPOI.SS.UserModel.IWorkbook workbook = null;
            workbook = new NPOI.XSSF.UserModel.XSSFWorkbook();

            // The file is always parsed as an HSSF workbook, so only the binary .xls format can be
            // loaded. The workbook is built inside the using block, and the stream is closed
            // before the sheet is read.
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                // 2003版本
                workbook = new NPOI.HSSF.UserModel.HSSFWorkbook(fs);
                fs.Close();
            }
            // Values come from fixed zero-based cells of the first sheet: (1,1), (2,1) and (1,4).
            // A missing row makes GetRow return null, and the following GetCell call then throws.
            NPOI.SS.UserModel.ISheet sheet = workbook.GetSheetAt(0);
            tbMainSenorXH.Text = sheet.GetRow(1).GetCell(1).ToString();
            tbMainSenorLC.Text = sheet.GetRow(2).GetCell(1).ToString();
            tbMainSenorBH.Text = sheet.GetRow(1).GetCell(4).ToString();
            //更新UI数据
            if (index == 0)
            {
                //更新传感器比号显示
                MainSenorBH1.Content = tbMainSenorBH.Text;
                MainSenorXH1.Content = tbMainSenorXH.Text;
                MainSenorLC1.Content = tbMainSenorLC.Text;
                //单位
                senorDW[0] = sheet.GetRow(3).GetCell(1).ToString();
                //小数位数
                senorXSW[0] = StringHelper.toInt(sheet.GetRow(3).GetCell(4).ToString());
                //判断显示单位
                if (senorDW[0] == "Nm" || senorDW[0] == "kNm" || senorDW[0] == "Nmm")
                {
                    curUnitList[0] = 1;
                }
                else
                {
                    curUnitList[0] = 0;
                }
                UnitCombo1.ItemsSource = unitLists[curUnitList[0]];
                UnitCombo1.SelectedValue = senorDW[0];
                UnitComboSmall1.ItemsSource = unitLists[curUnitList[0]];
                UnitComboSmall1.SelectedValue = senorDW[0];
                // Only sensor 0 changes the chart's Y-axis label and refreshes the plot.
                Chart.setYAxisLabel("单位(" + senorDW[0] + ")");
                plot.Refresh();
            }
            else if (index == 1)
            {
                MainSenorBH2.Content = tbMainSenorBH.Text;
                MainSenorXH2.Content = tbMainSenorXH.Text;
                MainSenorLC2.Content = tbMainSenorLC.Text;
                //单位
                senorDW[1] = sheet.GetRow(3).GetCell(1).ToString();
                //小数位数
                senorXSW[1] = StringHelper.toInt(sheet.GetRow(3).GetCell(4).ToString());
                // This assignment uses the old ItemsSource; the one after the list swap is matched
                // against the new list.
                UnitCombo2.SelectedValue = senorDW[1];
                //判断显示单位
                if (senorDW[1] == "Nm" || senorDW[1] == "kNm" || senorDW[1] == "Nmm")
                {
                    curUnitList[1] = 1;
                }
                else
                {
                    curUnitList[1] = 0;
                }
                UnitCombo2.ItemsSource = unitLists[curUnitList[1]];
                UnitCombo2.SelectedValue = senorDW[1];
            }

            // Row 18, column 1 is optional. A parsed value of 0 is replaced with 9.8m, and a
            // missing cell leaves defaultZLJSD unchanged.
            if (sheet.GetRow(18) != null && sheet.GetRow(18).GetCell(1) != null)
            {
                defaultZLJSD = StringHelper.toDecimal(sheet.GetRow(18).GetCell(1).ToString(), -1);
                if (defaultZLJSD == 0m) defaultZLJSD = 9.8m;
            }
            //保存列表数据
            JianBDData[index].Clear();
            // Keeps the breakpoint of the last loaded row so that defaultMaxVal can be derived
            // after the loop.
            double lastBreakpoint = 0;
            // At most 11 calibration rows are read, from spreadsheet rows 6 to 16. The first row
            // whose column 0 or column 4 is blank ends the table, so rows after a gap are ignored.
            for (int i = 0; i < 11; i++)
            {
                //计算理论电压
                String A = sheet.GetRow(i + 6)?.GetCell(0)?.ToString() ?? "";
                String L = sheet.GetRow(i + 6)?.GetCell(4)?.ToString() ?? "";
                if (A.Length == 0 || L.Length == 0)
                {
                    break;
                }
                BiaoDingData bdd = new BiaoDingData();
                bdd.A = StringHelper.toDouble(A, -1); bdd.L = StringHelper.toDouble(L, -1);
                // The first row gets K = 0 and no B assignment. Each later row's slope covers the
                // span from the previous row to itself.
                if (i == 0)
                    bdd.K = 0;
                else
                {
                    // The breakpoint works out to L / getDevRatio() / ManSetRatios[index]. For
                    // example, L = 10, a device ratio of 2 and a manual ratio of 2.5 give 2.
                    // Adding A = 100 after a row with L = 0 and A = 0 gives K = 100 / 2 = 50, so
                    // calValByBDData maps 2 to 100. A ratio of 0 makes the breakpoints infinite or
                    // NaN.
                    lastBreakpoint = bdd.L / (getDevRatio() * 1000000) * 1000000 / ManSetRatios[index];
                    double prevBreakpoint = JianBDData[index][i - 1].L / (getDevRatio() * 1000000) * 1000000 / ManSetRatios[index];
                    bdd.K = (bdd.A - JianBDData[index][i - 1].A) / (lastBreakpoint - prevBreakpoint);
                    bdd.B = lastBreakpoint;
                }
                JianBDData[index].Add(bdd);
            }
            // The maximum becomes 1.2 times the last breakpoint, so 2 gives 2.4. It is left
            // unchanged when only one row loads or the last breakpoint is not positive.
            if (lastBreakpoint > 0)
            {
                defaultMaxVal[index] = lastBreakpoint * 1.2;
            }
            return true;
        }

        //选择通道
        private void BiaoChanel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A selection index of -1, which a cleared selection gives, leaves curBiaoChanel
            // unchanged.
            ComboBox cb = sender as ComboBox;
            if (cb.SelectedIndex >= 0)
            {
                curBiaoChanel = cb.SelectedIndex;
            }
        }
        //更改砝码量纲场景
        private void dataType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only index 0 selects type 0; every other index, including -1, selects 1.
            ComboBox cb = sender as ComboBox;
            //0-lb 1:kg
            if (cb.SelectedIndex == 0)
                datashowType = 0;
            else
                datashowType = 1;
        }
        //选择sensor
        private void SensorSel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The sensor slot comes from the digits in the combo's name, so "SensorCombo1" and
            // "SensorComboSmall1" both map to slot 0. The selected index picks the file from
            // biaoFiles.
            ComboBox cb = sender as ComboBox;
            //只取数字 返回的text要大于0
            string res = Regex.Replace(cb.Name, @"[^0-9]+", "");
            int index1 = StringHelper.toInt(res);
            if (cb.SelectedIndex >= 0 && index1 > 0)
            {
                //读取传感器文件
                importBiaoData(index1 - 1, biaoFiles[cb.SelectedIndex].FullName);
                isLoadBiao[index1 - 1] = true;
            }
            // SelectionChanged fires only when the index really changes, so syncing the two
            // sensor-1 combos runs at most one extra round, importing the file once more.
            if (index1 == 1)
            {
                //改变小窗口combo
                SensorComboSmall1.SelectedIndex = cb.SelectedIndex;
                //同步大窗口combo
                SensorCombo1.SelectedIndex = cb.SelectedIndex;
            }
        }
        //选择单位
        private void UnitSel1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // setUnitState gets the unit position 1-based. Both sensor-1 unit combos are then kept
            // on the same index.
            ComboBox cb = sender as ComboBox;
            if (cb.SelectedIndex >= 0)
            {
                setUnitState(cb.SelectedIndex + 1, cb.SelectedItem.ToString(), 0);
            }
            //同步大窗口combo
            UnitCombo1.SelectedIndex = cb.SelectedIndex;
            UnitComboSmall1.SelectedIndex = cb.SelectedIndex;
        }

        //选择单位
        private void UnitSel2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            if (cb.SelectedIndex >= 0)
            {
                setUnitState(cb.SelectedIndex + 1, cb.SelectedItem.ToString(), 1);
            }
        }
        //选择小数位数
        private void DecSel1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Decimal places equal the selected index plus 1. The shown value is recomputed from
            // the raw reading minus its zero offset, passed through the calibration table and then
            // GetUnitVal.
            ComboBox cb = sender as ComboBox;
            if (cb.SelectedIndex >= 0)
            {
                senorXSW[0] = cb.SelectedIndex + 1;
                double realv = calValByBDData(realDeviceVals[0] - MutlZeroVals[0], 0);
                lbRealVal1.Content = GetUnitVal(realv, 0);
                lbRealValSmall1.Content = lbRealVal1.Content;
            }
            DecComboSmall1.SelectedIndex = cb.SelectedIndex;
            DecCombo1.SelectedIndex = cb.SelectedIndex;
        }
        //选择小数位数
        private void DecSel2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            if (cb.SelectedIndex >= 0)
            {
                senorXSW[1] = cb.SelectedIndex + 1;
                double realv = calValByBDData(realDeviceVals[1] - MutlZeroVals[1], 1);
                lbRealVal2.Content = GetUnitVal(realv, 1);
            }
        }
        //数据长度
        private void tbDataLen_TextChanged(object sender, TextChangedEventArgs e)
        {
            //数据格式改变，数据首地址跟着改变
            //只有数据格式和数据长度改变
            if (cbFormat != null && cbFormat.SelectedValue != null)
            {
                int format = (int)cbFormat.SelectedValue;
                // Packet size is format value times data length plus 20 bytes of framing. Example:
                // 4 * 100 + 20 = 420. An empty or non-numeric length counts as 0.
                int dataLen = StringHelper.toInt(tbDataLen.Text);
                lbpackSize.Content = format * dataLen + 20;
            }
        }

        //采集方式
        private void Collect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // insertNum depends on the rate only in mode 1 at 250000 or above: 4 from 1000000, 3
            // from 500000, otherwise 1. For example, 600000 gives 3. Every other case gives 0.
            ComboBox cb = sender as ComboBox;
            collectionMode = cb.SelectedIndex;
            if (collectionMode == 1 && sampleRate >= 250000)
            {
                if (sampleRate >= 1000000)
                    insertNum = 4;
                else if (sampleRate >= 500000)
                    insertNum = 3;
                else if (sampleRate >= 250000)
                    insertNum = 1;
            }
            else
                insertNum = 0;
        }

        //数据格式
        private void Data_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same packet-size formula as tbDataLen_TextChanged. The cast needs SelectedValue to
            // be a boxed int.
            if (cbFormat.SelectedValue != null && tbDataLen.Text != null)
            {
                int format = (int)cbFormat.SelectedValue;
                int dataLen = StringHelper.toInt(tbDataLen.Text);
                lbpackSize.Content = format * dataLen + 20;
            }
        }

        //FIR系数
        private void filter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // filterSize changes only for a positive value; 0 or less leaves the previous filter
            // size.
            ComboBox cb = sender as ComboBox;
            if (cb.SelectedValue != null)
            {
                int val = (int)cb.SelectedValue;
                if (val > 0)
                {
                    filterSize = val;
                }
            }
        }
        /**B_MouseDown - 点击边框
         **this - 事件对象
         **Return - 无返回值
         **/
        private void B_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The previously selected border is reset to white before the clicked border is passed
            // to setBorderSelect.
            if (selectBorder != null)
                selectBorder.Background = new BrushConverter().ConvertFromString("#FFFFFF") as SolidColorBrush;
            Border mb = sender as Border;
            setBorderSelect(mb);

        }
        /**TextBox_PreviewMouseLeftButtonDown - 点击输出框
         **this - 事件对象，位于TextBox对象之上
         **Return - 无返回值
         **/
        private void TextBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking a text box selects its parent border in the same way, but only when that
            // parent is a Border.
            TextBox mtxt = sender as TextBox;
            Border mb = GetBorderByTextBox(mtxt);
            if (mb != null)
            {
                if (selectBorder != null)
                    selectBorder.Background = new BrushConverter().ConvertFromString("#FFFFFF") as SolidColorBrush;
                setBorderSelect(mb);
            }
        }

        private void TextBox_FocusableChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            TextBox mtxt = sender as TextBox;
            Border mb = GetBorderByTextBox(mtxt);
            if (mb != null)
            {
                if (selectBorder != null)
                    selectBorder.Background = new BrushConverter().ConvertFromString("#FFFFFF") as SolidColorBrush;
                setBorderSelect(mb);
            }
        }

        //顶部按钮添加处理函数
        void addIsChecked()
        {
            // Every child of radioButtonSp must be a RadioButton, or the cast in the foreach
            // throws. Each call adds the handlers again, so calling it twice doubles them. The
            // preview handler runs before Checked and can stop the switch by setting e.Handled.
            foreach (RadioButton item in radioButtonSp.Children)
            {
                item.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(Item_PreviewMouseLeftButtonDown);
                item.Checked += new RoutedEventHandler(radioButtonChecked);
            }
        }
        /// <summary>
        /// Leaving calibration for the normal or curve view, or leaving isJian for the label or
        /// setting view, needs confirmation. OK ends the running mode and checks the target button;
        /// Cancel sets e.Handled, so the button is not checked. Without isJian, the label and
        /// setting branches still call endSenorJianDing.
        /// </summary>
        private void Item_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            RadioButton rd = sender as RadioButton;
            if ("normalButton".Equals(rd.Name.ToString()))
            {
                if (isBiao)
                {
                    MessageBoxResult result = MessageBox.Show("系统正在标定状态,是否退出标定", "提示", MessageBoxButton.OKCancel, MessageBoxImage.Question);
                    if (result == MessageBoxResult.OK)
                    {
                        endSenorBiaoDing();
                        normalButton.IsChecked = true;
                        bdPreview.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        e.Handled = true;
                        return;
                    }
                }
          
                else
                    bdPreview.Visibility = Visibility.Visible;
            }
            if ("curveButton".Equals(rd.Name.ToString()))
            {
                if (isBiao)
                {
                    MessageBoxResult result = MessageBox.Show("系统正在标定状态,是否退出标定", "提示", MessageBoxButton.OKCancel, MessageBoxImage.Question);
                    if (result == MessageBoxResult.OK)
                    {
                        endSenorBiaoDing();
                        curveButton.IsChecked = true;
                        bdPreview.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        e.Handled = true;
                        return;
                    }
                }
                else
                    bdPreview.Visibility = Visibility.Visible;
            }
            if ("labelButton".Equals(rd.Name.ToString()))
            {
                if (isJian)
                {
                    MessageBoxResult result = MessageBox.Show("系统正在检定状态,是否退出检定", "提示", MessageBoxButton.OKCancel, MessageBoxImage.Question);
                    if (result == MessageBoxResult.OK)
                    {
                        bBeginJianDing_MouseDown(null, null);
                        labelButton.IsChecked = true;
                    }
                    else
                    {
                        e.Handled = true;
                        return;
                    }
                }
                else
                {
                    endSenorJianDing();
                }
            }
            if ("settingButton".Equals(rd.Name.ToString()))
            {
                if (isJian)
                {
                    MessageBoxResult result = MessageBox.Show("系统正在检定状态,是否退出检定", "提示", MessageBoxButton.OKCancel, MessageBoxImage.Question);
                    if (result == MessageBoxResult.OK)
                    {
                        bBeginJianDing_MouseDown(null, null);
                        settingButton.IsChecked = true;
                        bdPreview.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        e.Handled = true;
                    }
                }
                else
                {
                    endSenorJianDing();
                    bdPreview.Visibility = Visibility.Hidden;
                }
            }

        }

        /// <summary>
        /// Maps formState 1 to 4 to its radio button; other values do nothing. Checking a button
        /// raises radioButtonChecked, which shows that view's panels again.
        /// </summary>
        private void switchBackByFormState()
        {
            if (formState == 1)
                normalButton.IsChecked = true;
            else if (formState == 2)
                curveButton.IsChecked = true;
            else if (formState == 3)
                labelButton.IsChecked = true;
            else if (formState == 4)
                settingButton.IsChecked = true;
        }
        //单选框选中事件
        private void radioButtonChecked(object sender, RoutedEventArgs e)
        {
            // The label button does not switch panels here. It only sets passwordState to 2 and
            // opens the password overlay, while formState keeps the previous view until the
            // password is accepted.
            RadioButton rd = sender as RadioButton;
            if ("normalButton".Equals(rd.Name.ToString()))
            {
                normalPanel.Visibility = Visibility.Visible;
                chartPanel.Visibility = Visibility.Hidden;
                normalShow.Visibility = Visibility.Visible;
                lableShow.Visibility = Visibility.Hidden;
                settingShow.Visibility = Visibility.Hidden;
                littleParamerPanel.Visibility = Visibility.Visible;
                formState = 1;
            }

            if ("curveButton".Equals(rd.Name.ToString()))
            {
                normalPanel.Visibility = Visibility.Hidden;
                chartPanel.Visibility = Visibility.Visible;
                littleParamerPanel.Visibility = Visibility.Visible;
                formState = 2;
            }
            if ("labelButton".Equals(rd.Name.ToString()))
            {
                passwordState = 2;
                checkedPassword.Visibility = Visibility.Visible;
                txtPassword.Password = "";

            }
            if ("settingButton".Equals(rd.Name.ToString()))
            {
                normalPanel.Visibility = Visibility.Visible;
                chartPanel.Visibility = Visibility.Hidden;
                normalShow.Visibility = Visibility.Hidden;
                lableShow.Visibility = Visibility.Hidden;
                settingShow.Visibility = Visibility.Visible;
                RatioSetting.Visibility = Visibility.Visible;
                RatioPanel.Visibility = Visibility.Hidden;
                ControlParmPanel.Visibility = Visibility.Hidden;
                ParmSetting.Visibility = Visibility.Visible;
                littleParamerPanel.Visibility = Visibility.Hidden;
                formState = 4;
            }
            // The normal and curve views reapply the current function type and collapse spLMD,
            // which the calibration view shows.
            if (formState == 1 || formState == 2)
            {
                funType_SelectionChanged(comboxFunType, null);
                spLMD.Visibility = Visibility.Collapsed;
            }
        }

        private void mini_MouseEnter(object sender, MouseEventArgs e)
        {
            mouseOverMini.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The page must be the direct content of a Window, or Parent is not a Window and the call
        /// throws.
        /// </summary>
        private void normalMini_MouseDown(object sender, MouseButtonEventArgs e)
        {
            (this.Parent as Window).WindowState = WindowState.Minimized;
        }

        private void mini_MouseLeave(object sender, MouseEventArgs e)
        {
            mouseOverMini.Visibility = Visibility.Hidden;
        }

        private void close_MouseLeave(object sender, MouseEventArgs e)
        {
            mouseOverClose.Visibility = Visibility.Hidden;
        }

        private void close_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // After confirmation the device is closed first, then processDlg, then the hosting
            // window.
            MessageBoxResult result = MessageBox.Show("确定关闭程序", "提示", MessageBoxButton.OKCancel, MessageBoxImage.Question);
            if (result == MessageBoxResult.OK)
            {
                OnCloseCH375Device();
                processDlg.Close();
                (this.Parent as Window).Close();
            }
        }

        private void close_MouseEnter(object sender, MouseEventArgs e)
        {
            mouseOverClose.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Hover turns a border grey. Each leave handler sets its own fixed colour, whatever the
        /// border's colour was before the hover.
        /// </summary>
        private void Border_MouseEnter_2(object sender, MouseEventArgs e)
        {
            Border mb = sender as Border;
            mb.Background = new BrushConverter().ConvertFromString("#CCCCCC") as SolidColorBrush;
        }

        private void Border_MouseLeave_1(object sender, MouseEventArgs e)
        {
            Border mb = sender as Border;
            mb.Background = new BrushConverter().ConvertFromString("#4D6077") as SolidColorBrush;
        }

        private void Border_MouseLeave_2(object sender, MouseEventArgs e)
        {
            Border mb = sender as Border;
            mb.Background = new BrushConverter().ConvertFromString("#3AD450") as SolidColorBrush;
        }

        private void Border_MouseLeave_3(object sender, MouseEventArgs e)
        {
            Border mb = sender as Border;
            mb.Background = new BrushConverter().ConvertFromString("#3F53F3") as SolidColorBrush;
        }
    }
}
