/*
 * Drives two grids of Border cells: the Biao grid (11 columns, rows 1-3 readings, row 4 average)
 * and the Jian grid (10 columns, rows 1-3 readings, then average, error and repeatability rows).
 * Each cell wraps a TextBox and is registered in biaoControls under its name, "bBiao{col}_{row}"
 * or "bJian{col}_{row}". The computation methods find a column's other cells through that name.
 * selectBorder holds the single highlighted cell. Start and stop handlers send device commands
 * through deviceControlHelper, then flip isBiao or isJian and reset realAdVal, realDeviceVal and
 * maxDeviceVal. Record buttons write the current reading into the selected cell, recompute that
 * column and move the selection on. The Biao save handler rebuilds senorDataList from the grid,
 * derives one slope per segment and sends them to the device as a '+'-joined string.
 */
#pragma warning disable CS4014
using DaltaRen.Model;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DaltaRen
{
    /// <summary>
    /// SmartForceWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SmartForceWindow : Page
    {
        /// <summary>
        /// 初始化标定页面样式
        /// </summary>
        private void initBiaoBorder()
        {
            // i is the row (1-4) and j the column (1-11), so the name reads column first, then
            // row, e.g. "bBiao3_2" is column 3, row 2.
            for (int i = 1; i <= 4; i++)
            {
                for (int j = 1; j <= 11; j++)
                {
                    // FindChild yields null for cells the layout does not contain, and those names
                    // are simply never registered.
                    Border myBorder = UIHelper.FindChild<Border>(this.tableBiao, "bBiao" + j.ToString() + "_" + i.ToString());
                    if (myBorder != null)
                    {
                        myBorder.Background = (System.Windows.Media.Brush)new BrushConverter().ConvertFromString("#FFFFFF");
                        // Row 4 holds the column average, so it gets no click or text handlers and
                        // is only registered for lookup.
                        if (i != 4)
                        {
                            myBorder.MouseDown += B_MouseDown;
                            // tb is used without a null check, so every cell in rows 1-3 is
                            // expected to have a TextBox as its direct Child.
                            TextBox tb = GetBiaoTextBox(myBorder);
                            tb.PreviewMouseLeftButtonDown += TextBox_PreviewMouseLeftButtonDown;
                            tb.TextChanged += Biao_TextBox_TextChanged;
                        }
                        // All later reads of a cell by name go through biaoControls, so a cell
                        // missing here cannot take part in averages, errors or selection.
                        biaoControls.Add("bBiao" + j.ToString() + "_" + i.ToString(), myBorder);
                    }
                }
            }

            //将检定记录表格加入进biaoControls中
            for (int i = 1; i <= 6; i++)
            {
                // The Jian grid uses 10 columns and 6 rows: rows 1-3 are readings stored as
                // "value;temperature", row 4 the average, row 5 the error and row 6 the
                // repeatability.
                for (int j = 1; j <= 10; j++)
                {
                    Border myBorder = UIHelper.FindChild<Border>(this.normalRecord, "bJian" + j.ToString() + "_" + i.ToString());
                    if (myBorder != null)
                    {
                        myBorder.Background = (System.Windows.Media.Brush)new BrushConverter().ConvertFromString("#FFFFFF");
                        // Only row 4 is excluded, so rows 5 and 6 also get the text handler.
                        // Writing the error or repeatability text therefore runs
                        // Jian_TextBox_TextChanged again for the same column.
                        if (i != 4)
                        {
                            myBorder.MouseDown += B_MouseDown;
                            //添加Textbox鼠标点击事件
                            TextBox tb = GetBiaoTextBox(myBorder);
                            tb.PreviewMouseLeftButtonDown += TextBox_PreviewMouseLeftButtonDown;
                            tb.TextChanged += Jian_TextBox_TextChanged;
                        }
                        biaoControls.Add("bJian" + j.ToString() + "_" + i.ToString(), myBorder);
                        //设置表格上距离上下左右为0
                        TextBox textBox = GetBiaoTextBox(myBorder);
                        if (textBox != null)
                        {
                            textBox.Margin = new System.Windows.Thickness(0);
                            textBox.Padding = new System.Windows.Thickness(0);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 标定页，3个测量值的更新监听方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Biao_TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any text change triggers this, including writes made by SetBiaoRecordEvent and
            // clearBiaoData, so the row 4 average always follows rows 1-3 of that column.
            TextBox textBox = sender as TextBox;
            Border myBorder = GetBorderByTextBox(textBox);
            setBiaoAverageVal(myBorder);
        }

        /// <summary>
        /// 检定页，3个测量值的更新监听方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Jian_TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            // An emptied cell does not trigger a recompute, so clearing a reading leaves the old
            // average, error and repeatability in place.
            if (textBox != null && textBox.Text != "")
            {
                Border myBorder = GetBorderByTextBox(textBox);
                // The order matters: setJianSZWC and setJianCFL both read the row 4 average that
                // setJianAverageVal writes first.
                setJianAverageVal(myBorder);
                setJianSZWC(myBorder);
                setJianCFL(myBorder);
            }
        }

        /// <summary>
        /// 标定/检定记录点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // PreviewMouseLeftButtonDown tunnels before the TextBox handles the click, so the cell
            // is highlighted as soon as the press starts.
            TextBox senderTextBox = sender as TextBox;
            Border clickedBorder = GetBorderByTextBox(senderTextBox);
            if (clickedBorder != null)
            {
                //取消上一个选中表格的选中状态
                if (this.selectBorder != null) this.selectBorder.Background = (System.Windows.Media.Brush)new BrushConverter().ConvertFromString("#FFFFFF");
                //设置新选的表格状态为选中状态
                setBorderSelect(clickedBorder);
            }
        }

        /// <summary>
        /// 标定/检定记录焦点变化事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_FocusableChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Same selection logic as the click handler, run when the TextBox's Focusable property
            // changes.
            TextBox senderTextBox = sender as TextBox;
            Border clickedBorder = GetBorderByTextBox(senderTextBox);
            if (clickedBorder != null)
            {
                //取消上一个选中表格的选中状态
                if (this.selectBorder != null) this.selectBorder.Background = (System.Windows.Media.Brush)new BrushConverter().ConvertFromString("#FFFFFF");
                //设置新选的表格状态为选中状态
                setBorderSelect(clickedBorder);
            }
        }

        //获取TextBox所在的border
        private Border GetBorderByTextBox(TextBox textBox)
        {
            // Only the direct parent is checked. A TextBox nested inside another element yields
            // null, and callers then skip selection.
            if ((textBox.Parent is Border))
            {
                return textBox.Parent as Border;
            }
            else
            {
                return null;
            }
        }

        //获取border所对应的TextBox
        private TextBox GetBiaoTextBox(Border border)
        {
            // Returns null when the Border's Child is not itself a TextBox.
            if ((border.Child is TextBox))
            {
                return border.Child as TextBox;
            }
            else
            {
                return null;
            }
        }

        //标定表格被点击事件
        private void B_MouseDown(object sender, MouseButtonEventArgs e)
        {
            //取消上一个选中表格的选中状态
            if (this.selectBorder != null) this.selectBorder.Background = (System.Windows.Media.Brush)new BrushConverter().ConvertFromString("#FFFFFF");
            //设置新选的表格状态为选中状态
            setBorderSelect(sender as Border);
        }


        #region "传感器标定体"
        //释放传感器
        private async void endSenorBiaoDing()
        {
            //断开传感器
            bool statue = await deviceControlHelper.StopCalMessage();
            // State is reset only when the device confirms the stop. On failure isBiao stays true,
            // so the next button press tries to stop again.
            if (statue)
            {
                this.lbRealVal.Content = "---";
                this.lbRealMaxVal.Content = "---";
                this.lbRealLMD.Content = "---";
                // The live readings are zeroed so a later session does not start from old values.
                realAdVal = 0f;
                realDeviceVal = 0f;
                maxDeviceVal = 0f;
                this.isBiao = false;
                this.lbStartBiaoDing.Content = "开始标定";
            }
            else
            {
                showMsg("停止标定失败");
            }
        }

        //开始传感器标定
        private async void startSenorBiaoDing()
        {
            //开始采样数据
            bool status = await deviceControlHelper.StartSendMessageCmd();
            if (status)
            {
                // A new session always starts with the first Biao cell, column 1 row 1, selected.
                Border firstBorder = UIHelper.FindChild<Border>(this.tableBiao, "bBiao1_1");
                setBorderSelect(firstBorder);
                this.lbStartBiaoDing.Content = "停止标定";
                realAdVal = 0f;
                realDeviceVal = 0f;
                maxDeviceVal = 0f;
                // isBiao decides in bBeginBiao_MouseDown whether the next press starts or stops.
                this.isBiao = true;
            }
            else
            {
                showMsg("开始标定传感器失败");
            }

        }
        #endregion

        #region "传感器检定体"
        //释放传感器
        private async void endSenorJianDing()
        {
            //断开传感器
            await deviceControlHelper.StopCalMessage();
            // Unlike endSenorBiaoDing, the result of StopCalMessage is ignored here and the UI and
            // isJian are reset in any case.
            this.lbRealVal.Content = "---";
            this.lbRealMaxVal.Content = "---";
            this.lbStartJianDing.Content = "开始检定";
            realAdVal = 0f;
            realDeviceVal = 0f;
            maxDeviceVal = 0f;
            this.isJian = false;
        }
        //开始传感器检定
        private async void startSenorJianDing()
        {
            // The sensor is selected on the device first. The result is not checked, and
            // Thread.Sleep then blocks the thread running this continuation for 200 ms before the
            // start command.
            await deviceControlHelper.SelectSensorCmd(selectSenor.Id);
            Thread.Sleep(200);
            bool statue = await deviceControlHelper.StartCalMessage();
            if (statue)
            {
                // The decimal-place count, ZLXS and unit are copied from selectSenor so the
                // displays and unit buttons match the chosen sensor.
                DefaultSenorXSW = StringHelper.toInt(selectSenor.XSW);
                defaultZLJSD = StringHelper.toDecimal(selectSenor.ZLXS, -1);
                DefaultSenorDW = selectSenor.DW;
                UnitHelper.checkUnitButton(this.UnitPanel, DefaultSenorDW);
                //修改测量值中的默认单位
                this.lbRealUnit.Content = DefaultSenorDW;
                this.lbRealMaxValUnit.Content = DefaultSenorDW;
                // The Jian column header shows the sensor unit inside its label text.
                this.lbTbUnit.Content = "检定/校准点("+DefaultSenorDW+")" ;
                this.lbStartJianDing.Content = "停止检定";
                // The indexer needs "bJian1_1" to have been registered by initBiaoBorder, so that
                // method must run before verification starts.
                Border firstBorder = biaoControls["bJian1_1"] as Border;
                setBorderSelect(firstBorder);
                //设置标定系数
                setXiShu();
                senorXSW = StringHelper.toInt(selectSenor.XSW);
                realAdVal = 0f;
                realDeviceVal = 0f;
                maxDeviceVal = 0f;
                this.isJian = true;
            }
            else
            {
                showMsg("开始检定失败");
            }
        }
        //开始停止检定事件
        private async void bBeginJianDing_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Without a selected sensor the button does nothing.
            if (selectSenor != null)
            {
                if (!isJian)
                {
                    // The async void methods are started without awaiting, so this handler returns
                    // before the device replies.
                    startSenorJianDing();
                }
                else
                {
                    endSenorJianDing();
                }
            }
        }

        //检定记录页标定点，退回上一步
        private void bJianDingBack_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        //将数据保存到检定记录页中
        private void bJianReord_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Nothing happens unless a cell is selected. The name must split into exactly column
            // and row after removing "bJian".
            if (selectBorder != null)
            {
                TextBox selectTextBox = GetBiaoTextBox(selectBorder);
                string jiandingname = selectBorder.Name;
                jiandingname = jiandingname.Replace("bJian", ""); //格式为 列_行
                String[] list = jiandingname.Split('_');
                if (list.Length == 2)
                {
                    if (selectTextBox != null)
                    {
                        // The cell stores "reading;temperature" using the absolute device value.
                        // The temperature label is used only when numeric, otherwise "0.0", e.g.
                        // "12.5;23.1".
                        selectTextBox.Text = GetUnitVal(Math.Abs(realDeviceVal)) + ";" + (StringHelper.IsNumeric(lbTemperature.Content.ToString()) ? this.lbTemperature.Content.ToString() : "0.0");
                    }
                    // Setting Text above already fires Jian_TextBox_TextChanged, which runs these
                    // same three steps. They run again here in the same order.
                    setJianAverageVal(selectBorder);
                    setJianSZWC(selectBorder);
                    setJianCFL(selectBorder);

                    //设置选择下一个备选点
                    Border nexSBorder = getNextJianBorder(selectBorder);
                    if (nexSBorder != null)
                    {
                        setBorderSelect(nexSBorder);
                    }
                }
            }
        }
        #endregion

        #region 计时器功能
        /// <summary>
        /// 重设计时器
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bTimerReset_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The reset only acts when isConnectStatus equals 2. It restarts the counted time
            // without stopping or starting counterTimer.
            if (isConnectStatus == 2)
            {
                timeCounter.Text = "00:00.00s";
                this.counterStartTime = DateTime.Now;
            }
        }

        /// <summary>
        /// 停止计时器
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bTimerStop_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Stopping has no connection check, so the timer can be halted in any state.
            counterTimer.Stop();
        }

        /// <summary>
        /// 开始计时器
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bTimerStart_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Starting also resets counterStartTime and the display, so each start counts from
            // zero rather than resuming.
            if (isConnectStatus == 2)
            {
                this.counterStartTime = DateTime.Now;
                this.timeCounter.Text = "00:00.00s";
                this.counterTimer.Start();
            }
        }
        #endregion

        #region 设置界面保存 读取 页面搭建
        private async void bSendSetting_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Sample rate is encoded as 1, 2 or 3: high gives 3, low gives 1, and 2 is used when
            // neither is checked.
            int sample = 2;
            if (sampleHigh.IsChecked == true) sample = 3;
            else if (sampleLow.IsChecked == true) sample = 1;

            // Filter is 1 unless filter2 is checked, which gives 2.
            int filter = 1;
            if (filter2.IsChecked == true) filter = 2;
            // Fields are joined with '+' and end in a fixed "00", e.g. high rate, filter2 and baud
            // text "9600" give "3+2+9600+00".
            string settings = sample.ToString() + "+" + filter.ToString() + "+" + baudSelCombox.Text + "+00";
            await deviceControlHelper.SendSttings(settings);
        }

        private async void bReadSetting_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only the read command is sent and awaited here. Nothing in this handler uses the
            // settings that come back.
            await deviceControlHelper.ReadSttings();
        }

        #endregion
        //设置选中border样式
        private void setBorderSelect(Border border)
        {
            // A null border is ignored and the current selection is kept.
            if (border == null) return;
            if (selectBorder != null) selectBorder.Background = (System.Windows.Media.Brush)new BrushConverter().ConvertFromString("#FFFFFF");
            // The previous cell is repainted white before the new one gets the highlight colour,
            // so at most one cell in either grid is highlighted.
            border.Background = (System.Windows.Media.Brush)new BrushConverter().ConvertFromString("#CEE5FF");
            selectBorder = border;

            TextBox selectTextBox = GetBiaoTextBox(border);
            if (selectTextBox != null)
            {
                // Moving keyboard focus into the cell lets the user type straight into the newly
                // selected cell.
                selectTextBox.Focus();
            }
        }

        #region "示值记录按钮"
        //标定示值记录
        private void SetBiaoRecordEvent(object sender, MouseButtonEventArgs e)
        {
            // Records into the selected Biao cell. The name must split into exactly column and row
            // after removing "bBiao".
            if (selectBorder != null)
            {
                TextBox selectTextBox = GetBiaoTextBox(selectBorder);
                string biaoname = selectBorder.Name;
                biaoname = biaoname.Replace("bBiao", ""); //格式为 列_行
                String[] list = biaoname.Split('_');
                // The reading is scaled by the device ratio. Anything below getDeviceDataAcc() is
                // stored as 0, which also zeroes negative readings whenever that threshold is
                // positive.
                double yValue = DeviceHelper.getDeviceRatio() * realDeviceVal;
                if (yValue < DeviceHelper.getDeviceDataAcc())
                {
                    yValue = 0;
                }
                if (list.Length == 2)
                {
                    SenorBDData senorBDData = new SenorBDData();
                    // The column picks the reference value from BDDZList, e.g. column 1 uses
                    // BDDZList[0].
                    senorBDData.BDD = BDDZList[StringHelper.toInt(list[0]) - 1];
                    // Record is first rounded to the device data bit count and then, when the cell
                    // has a TextBox, replaced by the same value rounded to 6 digits.
                    senorBDData.Record = StringHelper.toDouble(yValue.ToString(), DeviceHelper.getDeviceDataBit());
                    if (selectTextBox != null)
                    {
                        selectTextBox.Text = StringHelper.toStringByDouble(StringHelper.toDouble(yValue.ToString(), DeviceHelper.getDeviceDataBit()), DeviceHelper.getDeviceDataBit());
                        senorBDData.Record = StringHelper.toDouble(yValue.ToString(), 6);
                    }
                    setBiaoAverageVal(selectBorder);
                    // saveSenorDataList clears and rebuilds senorDataList from the grid before
                    // saving, so entries appended here are replaced at save time.
                    senorDataList.Add(senorBDData);
                    // The next cell is chosen by getNextBiaoBorder, which walks across the active
                    // columns and then down the rows.
                    Border nexSBorder = getNextBiaoBorder(selectBorder);
                    if (nexSBorder != null) setBorderSelect(nexSBorder);
                }
            }
        }

        //计算平均值
        private void setBiaoAverageVal(Border border)
        {
            // The column is taken from the cell's own name, so any of the column's cells can be
            // passed in.
            string biaoname = border.Name;
            biaoname = biaoname.Replace("bBiao", ""); //格式为 列_行
            String[] list = biaoname.Split('_');
            if (list.Length == 2)
            {
                int count = 0;
                decimal sum = 0;
                int col = StringHelper.toInt(list[0]);
                int row = StringHelper.toInt(list[1]);
                // Only rows 1-3 count, and empty or non-numeric cells are skipped. For example
                // "1.0", "" and "2.0" give 3.0 / 2 = 1.5.
                for (int i = 1; i <= 3; i++)
                {
                    Border currentBorder = biaoControls["bBiao" + col.ToString() + "_" + i.ToString()] as Border;
                    TextBox currentTextBox = GetBiaoTextBox(currentBorder);
                    // Text that is not numeric is skipped like an empty cell.
                    decimal cellVal;
                    if (currentTextBox != null && currentTextBox.Text.ToString() != "" && decimal.TryParse(currentTextBox.Text, out cellVal))
                    {
                        sum += cellVal;
                        count++;
                    }
                }
                Border avgBorder = biaoControls["bBiao" + col.ToString() + "_" + 4.ToString()] as Border;
                TextBox avgTextBox = GetBiaoTextBox(avgBorder);
                // When no reading is usable, the previous average text is left as it was.
                if (avgTextBox != null && count != 0)
                {
                    // Decimal division is shown without rounding, e.g. 1, 0 and 0 give
                    // 0.3333333333333333333333333333.
                    avgTextBox.Text = (sum / count).ToString();
                }
            }
        }
        #endregion

        #region "检定记录页逻辑"
        //检定记录点后，计算示值误差
        private void setJianSZWC(Border border)
        {
            // One decimal place unless rbJianXSW_2 is checked, in which case two are used. The
            // repeatability method picks its precision the same way.
            int decimalPlaces = 1;//小数位
            if (rbJianXSW_1.IsChecked ?? false)
            {
                decimalPlaces = 1;
            }
            else if (rbJianXSW_2.IsChecked ?? false)
            {
                decimalPlaces = 2;
            }
            string jiandingname = border.Name;
            jiandingname = jiandingname.Replace("bJian", ""); //格式为 列_行
            String[] list = jiandingname.Split('_');
            if (list.Length == 2)
            {
                int col = StringHelper.toInt(list[0]);

                //取得示值对应的标准值
                TextBox tbBD = UIHelper.FindChild<TextBox>(this.normalRecord, "tbBiaoJD" + col.ToString());
                if (tbBD != null)
                {
                    double standardVal = StringHelper.toDouble(tbBD.Text, decimalPlaces);
                    Border avgBorder = biaoControls["bJian" + col.ToString() + "_" + 4.ToString()] as Border;
                    TextBox avgTextBox = GetBiaoTextBox(avgBorder);
                    if (avgTextBox != null)
                    {
                        string avgText = avgTextBox.Text.ToString();
                        // The average cell holds "avg;temp", so only the part before ';' is used.
                        string[] valueParts = avgTextBox.Text.ToString().Split(';');
                        if (valueParts.Length > 1)
                            avgText = valueParts[0];
                        double avgVal = StringHelper.toDouble(avgText, -1);
                        string szwcVal = "0";
                        // A zero average gives "0" instead of dividing by zero.
                        if (avgVal == 0)
                        {
                            szwcVal = "0";
                        }
                        else
                        {
                            // Error = (standard - average) / average * 100. For example standard
                            // 100 and average 98 give 2.0408…, formatted to decimalPlaces.
                            szwcVal = StringHelper.toStringByDouble((standardVal - avgVal) / avgVal * 100, decimalPlaces);
                        }
                        Border szwcBorder = biaoControls["bJian" + col.ToString() + "_" + 5.ToString()] as Border;
                        TextBox szwcTextBox = GetBiaoTextBox(szwcBorder);
                        if (szwcTextBox != null)
                        {
                            szwcTextBox.Text = szwcVal + "%";
                        }
                    }
                }

            }
        }



        //检定记录点后，计算重复性
        private void setJianCFL(Border border)
        {
            int decimalPlaces = 1;//小数位
            if (rbJianXSW_1.IsChecked ?? false)
            {
                decimalPlaces = 1;
            }
            else if (rbJianXSW_2.IsChecked ?? false)
            {
                decimalPlaces = 2;
            }
            string jiandingname = border.Name;
            jiandingname = jiandingname.Replace("bJian", ""); //格式为 列_行
            String[] list = jiandingname.Split('_');
            if (list.Length == 2)
            {
                int col = StringHelper.toInt(list[0]);
                // Max and min of the column's readings give the spread used for repeatability.
                double sMaxVal = 0;
                double sMinVal = 0;
                int validCount = 0;
                //第1，2，3行为测量值，validCount为有效记录个数，至少为2个点
                for (int i = 1; i <= 3; i++)
                {
                    Border currentBorder = biaoControls["bJian" + col.ToString() + "_" + i.ToString()] as Border;
                    TextBox currentTextBox = GetBiaoTextBox(currentBorder);
                    // Only the reading part before ';' is compared. The temperature is ignored.
                    if (currentTextBox != null && currentTextBox.Text.ToString() != "")
                    {
                        string currentTextBoxText = currentTextBox.Text.ToString();
                        string[] valueParts = currentTextBox.Text.ToString().Split(';');
                        if (valueParts.Length > 1) currentTextBoxText = valueParts[0];
                        validCount++;
                        double value = StringHelper.toDouble(currentTextBoxText, -1);
                        // The first row seeds both max and min, and later rows widen them.
                        if (i == 1)
                        {
                            sMaxVal = value;
                            sMinVal = value;
                        }
                        else
                        {
                            if (value > sMaxVal) sMaxVal = value;
                            if (value < sMinVal) sMinVal = value;
                        }
                    }
                }
                // Fewer than two readings cannot show a spread, so "0%" is written.
                if (validCount < 2)
                {
                    Border currentBorder = biaoControls["bJian" + col.ToString() + "_" + 6.ToString()] as Border;
                    TextBox currentTextBox = GetBiaoTextBox(currentBorder);
                    if (currentTextBox != null)
                    {
                        currentTextBox.Text = 0.ToString() + "%";
                    }
                }
                else
                {
                    Border currentBorder = biaoControls["bJian" + col.ToString() + "_" + 4.ToString()] as Border;
                    TextBox currentTextBox = GetBiaoTextBox(currentBorder);
                    if (currentTextBox != null)
                    {
                        // The average cell holds "avg;temp", so only the part before ';' is the
                        // average.
                        double avgVal = StringHelper.toDouble(currentTextBox.Text.Split(';')[0], decimalPlaces);
                        double cflVal = 0;
                        // A zero average gives 0 instead of dividing by zero.
                        if (avgVal == 0)
                        {
                            cflVal = 0;
                        }
                        else
                        {
                            // Repeatability = (max - min) / average * 100. For example readings
                            // 9.9, 10.2 and 10.0 with average 10.0 give 0.3 / 10.0 * 100 ≈ 3,
                            // rounded to decimalPlaces.
                            cflVal = StringHelper.toDouble((((sMaxVal - sMinVal) / avgVal) * 100), decimalPlaces);
                        }
                        currentBorder = biaoControls["bJian" + col.ToString() + "_" + 6.ToString()] as Border;
                        TextBox currentcflTextBox = GetBiaoTextBox(currentBorder);
                        if (currentcflTextBox != null)
                        {
                            currentcflTextBox.Text = cflVal + "%";
                        }
                    }
                }
            }
        }
        #endregion

        #region TextBox取值赋值块
        //设置检定记录点数据后的3组数据平均值
        private void setJianAverageVal(Border border)
        {
            // The output precision copies the fractional length of the last reading that contains
            // a '.', e.g. "10.25" gives 2 places.
            int DecimalCount = 0;
            string jiandingname = border.Name;
            jiandingname = jiandingname.Replace("bJian", ""); //格式为 列_行
            String[] list = jiandingname.Split('_');
            if (list.Length == 2)
            {
                int col = StringHelper.toInt(list[0]);
                double sum = 0;
                double sumtem = 0;
                int count = 0;
                for (int i = 1; i <= 3; i++)
                {
                    Border currentBorder = biaoControls["bJian" + col.ToString() + "_" + i.ToString()] as Border;
                    TextBox currentTextBox = GetBiaoTextBox(currentBorder);
                    if (currentTextBox != null && currentTextBox.Text.ToString() != "")
                    {
                        string currentTextBoxText = currentTextBox.Text.ToString();
                        string[] valueParts = currentTextBox.Text.ToString().Split(';');
                        // Cells without a ';' part add to the reading sum and the count, but not
                        // to the temperature sum.
                        if (valueParts.Length > 1)
                        {
                            currentTextBoxText = valueParts[0];
                            sumtem += StringHelper.toDouble(valueParts[1], -1);
                        }
                        if (currentTextBoxText.Split('.').Length > 1)
                        {
                            DecimalCount = currentTextBoxText.Split('.')[1].Length;
                        }
                        sum += StringHelper.toDouble(currentTextBoxText, -1);
                        count++;
                    }
                }
                Border sumBorder = biaoControls["bJian" + col.ToString() + "_" + 4.ToString()] as Border;
                TextBox sumTextBox = GetBiaoTextBox(sumBorder);
                if (sumTextBox != null)
                {
                    // Writes "avg;avgTemp". For example "10.0;20.5" and "10.2;21.5" give (20.2 /
                    // 2, 42 / 2), shown as "10.1;21.0".
                    sumTextBox.Text = StringHelper.toStringByDouble(sum / count, DecimalCount) + ";" + StringHelper.toStringByDouble(sumtem / count, 1);
                }


            }
        }

        //获取下一个建立点
        private Border getNextBiaoBorder(Border border)
        {
            // The Biao cell name is parsed back into column and row to find where the selection
            // goes next.
            string biaoname = border.Name;
            biaoname = biaoname.Replace("bBiao", ""); //格式为 列_行
            String[] list = biaoname.Split('_');
            if (list.Length == 2)
            {
                int col = StringHelper.toInt(list[0]);
                int row = StringHelper.toInt(list[1]);
                // Within a row the selection moves right up to column currPoint + 1. For example
                // with currPoint 4, "bBiao3_1" moves to "bBiao4_1".
                if (col < (currPoint + 1))
                {
                    return biaoControls["bBiao" + (col + 1).ToString() + "_" + row.ToString()] as Border;
                }
                else
                {
                    // At the last active column the selection wraps to column 1 of the next row.
                    // On row 3 it stays put, so "bBiao5_3" with currPoint 4 returns itself.
                    if (row >= 3)
                    {
                        return border;
                    }
                    else
                    {
                        return biaoControls["bBiao" + 1.ToString() + "_" + (row + 1).ToString()] as Border;
                    }
                }
            }
            else
            {
                return null;
            }
        }

        //获取下一个检定参考点
        private Border getNextJianBorder(Border border)
        {
            // The Jian cell name is parsed the same way to find the next reading cell.
            string jiandingname = border.Name;
            jiandingname = jiandingname.Replace("bJian", "");
            String[] list = jiandingname.Split('_');
            if (list.Length == 2)
            {
                int col = StringHelper.toInt(list[0]);
                int row = StringHelper.toInt(list[1]);
                // Column 10, row 3 is the final reading cell, so it returns itself.
                if (col == 10 && row == 3)
                {
                    return border;
                }
                else
                {
                    TextBox nextText;
                    // Past column 10 the selection wraps to column 1 of the next row, but only if
                    // the header box "tbBiaoJD1" exists.
                    if ((col + 1) > 10)
                    {
                        nextText = UIHelper.FindChild<TextBox>(this.normalRecord, "tbBiaoJD1");
                        if (nextText == null)
                        {
                            return null;
                        }
                        else
                        {
                            return biaoControls["bJian" + 1.ToString() + "_" + (row + 1).ToString()] as Border;
                        }
                    }
                    else
                    {
                        // Otherwise it moves one column right, and returns null when that column's
                        // header box "tbBiaoJD{col+1}" is absent, leaving the selection unchanged.
                        nextText = UIHelper.FindChild<TextBox>(this.normalRecord, "tbBiaoJD" + (col + 1).ToString());
                        if (nextText == null)
                        {
                            return null;
                        }
                        else
                        {
                            return biaoControls["bJian" + (col + 1).ToString() + "_" + row.ToString()] as Border;
                        }
                    }
                }
            }
            else
            {
                return null;
            }
        }
        #endregion

        #region 传感器标定按钮
        private async void bBeginBiao_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Both the model and the range boxes must be filled before the Biao session can start
            // or stop.
            if (this.tbMainSenorXH.Text.Length == 0 || this.tbMainSenorLC.Text.Length == 0)
            {
                showMsg("传感器型号或者量程不能为空！");
                return;
            }
            // isBiao decides whether this press stops or starts the session.
            if (isBiao)
            {
                endSenorBiaoDing();
            }
            else
            {

                startSenorBiaoDing();
            }
        }


        //保存到数据列表
        private void saveSenorDataList()
        {
            // The list is rebuilt from the grid. It stops at the first column whose reference box
            // "tbMainBiaoBDD{i}" is missing or empty, so points after a gap are ignored.
            senorDataList.Clear();
            for (int i = 1; i <= 11; i++)
            {
                TextBox tbBiaoBD = UIHelper.FindChild<TextBox>(this.tableBiao, "tbMainBiaoBDD" + i.ToString());
                if (tbBiaoBD == null || tbBiaoBD.Text == "")
                {
                    break;
                }
                //取平均值列
                SenorBDData pointData = new SenorBDData();
                Border avgBorder = UIHelper.FindChild<Border>(this.tableBiao, "bBiao" + i.ToString() + "_" + 4.ToString());
                TextBox avgTextBox = avgBorder.Child as TextBox;
                // The stored Record divides the shown average by the device ratio, reversing the
                // scaling applied when the reading was recorded.
                pointData.Record = StringHelper.toDouble(avgTextBox.Text, -1) / DeviceHelper.getDeviceRatio();
                pointData.BDD = StringHelper.toDouble(tbBiaoBD.Text, -1);
                senorDataList.Add(pointData);
            }
            // Sorting uses SenorBDData's own comparison. bBiaoSave_MouseDown then requires element
            // 0 to have BDD 0.
            senorDataList.Sort();
        }

        

        //标定页，保存并发送数据标定参数，计算参考值参，发送到设备
        private async void bBiaoSave_MouseDown(object sender, MouseButtonEventArgs e)
        {

            // The list must be rebuilt first, because every check and slope below reads
            // senorDataList.
            saveSenorDataList();
            int dataSize = this.senorDataList.Count;
            // At least two points are needed to form one slope segment.
            if (dataSize < 2)
            {
                showMsg("请先记录三组数据");
                return;
            }
            if (senorDataList[0].BDD != 0)
            {
                showMsg("请先记录0值");
                return;
            }

            // Model, range and serial number must all be filled before anything is sent.
            if (this.tbMainSenorXH.Text == ""
              || this.tbMainSenorLC.Text == ""
              || this.tbMainSenorBH.Text == "")
            {
                showMsg("型号、量程或者出厂编号都不能为空");
                return;
            }

            bool isAvgEmpty = true;
            bool isBDEmpty = true;
            // All 11 reference boxes and average cells are read here. The save is rejected when
            // every reference is "0" or empty, or every average is empty.
            for (int i = 1; i <= 11; i++)
            {
                TextBox tbBiaoBD = UIHelper.FindChild<TextBox>(this.tableBiao, "tbMainBiaoBDD" + i.ToString());
                if (tbBiaoBD.Text == "0" || tbBiaoBD.Text == "")
                {
                }
                else
                    isBDEmpty = false;

                Border avgBorder = UIHelper.FindChild<Border>(this.tableBiao, "bBiao" + i.ToString() + "_" + 4);
                TextBox tb = avgBorder.Child as TextBox;
                if (tb.Text == "")
                {
                }
                else
                    isAvgEmpty = false;

            }
            if (isAvgEmpty | isBDEmpty)
            {
                showMsg("标定点不能全为0，平均值不能全为空");
                return;
            }

            string Kstring = "";
            // Each segment's slope is K = ΔBDD / ΔRecord. For example points (0,0), (100,5000) and
            // (200,10100) give 0.02 and 0.0196…, sent as "5000+0.02+10100+0.0196…".
            for (int i = 1; i < senorDataList.Count; i++)
            {
                double K = (senorDataList[i].BDD - senorDataList[i - 1].BDD) / (senorDataList[i].Record - senorDataList[i - 1].Record);
                senorDataList[i].K = K;
                // The last pair is written without a trailing '+', so the string starts and ends
                // with a value.
                if (i == dataSize - 1)
                {
                    Kstring += StringHelper.toInt(senorDataList[i].Record) + "+" + senorDataList[i].K;
                }
                else
                {
                    Kstring += StringHelper.toInt(senorDataList[i].Record) + "+" + senorDataList[i].K + "+";
                }
            }

            // Exporting is optional. The slopes are sent to the device whether or not OK is
            // chosen.
            MessageBoxResult dr = MessageBox.Show("是否保存标定数据", "提示", MessageBoxButton.OKCancel, MessageBoxImage.Question);
            if (dr == MessageBoxResult.OK)
            {
                ExportBiaoXlsEvent(null, null);
            }
            bool status = await deviceControlHelper.SaveSensorRatioCmd(Kstring);
            if (!status)
            {
                showMsg("发送标定数据失败");
            }
        }

        #endregion
        #region 传感器选择，显示，
        //传感器列表选择
        private void LvSenor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection yields null, which ChooseSenor ignores.
            SenorMDL senorMDL = this.lvSenor.SelectedItem as SenorMDL;
            ChooseSenor(senorMDL);
        }

        /// <summary>
        /// 设置标定系数
        /// </summary>
        private void setXiShu()
        {
            // The four coefficient fields are parsed from the selected sensor into xishu_a1,
            // xishu_b1, xishu_a2 and xishu_b2.
            xishu_a1 = StringHelper.toDouble(selectSenor.BDXSAY, -1);
            xishu_b1 = StringHelper.toDouble(selectSenor.BDXSBY, -1);
            xishu_a2 = StringHelper.toDouble(selectSenor.BDXSAL, -1);
            xishu_b2 = StringHelper.toDouble(selectSenor.BDXSBL, -1);
        }

        private async void ChooseSenor(SenorMDL senorMDL)
        {
            if (senorMDL != null)
            {
                // The start button becomes visible before the device confirms the selection.
                bBeginJianDing.Visibility = Visibility.Visible;
                bool status = await deviceControlHelper.SelectSensorCmd(senorMDL.Id);
                if (status)
                {
                    // selectSenor, the info panels and the Biao grid change only after the device
                    // accepts the selection.
                    selectSenor = senorMDL;
                    showSenorInfo(senorMDL);
                    showBiaoMainSenorInfo(senorMDL);
                    clearBiaoData();
                }
                else
                {
                    showMsg("选择传感器失败");
                }

            }
        }

        //清除标定页面的所有表格数据
        private void clearBiaoData()
        {

            // Clears all four rows of every column. Clearing rows 1-3 fires the average handler,
            // but row 4 is cleared last, so the averages still end up empty.
            for (int i = 1; i <= 4; i++)
            {
                for (int j = 1; j <= 11; j++)
                {
                    Border currentBorder = UIHelper.FindChild<Border>(this.tableBiao, "bBiao" + j.ToString() + "_" + i.ToString());
                    if (currentBorder != null)
                    {
                        TextBox currentTextBox = GetBiaoTextBox(currentBorder);
                        currentTextBox.Text = "";

                    }
                }
            }
        }
        #endregion

        #region 增加删除传感器功能块
        private void btnDelSenorEvent(object sender, MouseButtonEventArgs e)
        {
            // Deletion is deferred: this only arms passwordState and shows the checkedPassword
            // panel with an empty password box.
            if (selectSenor != null)
            {
                //删除传感器
                passwordState = CheckPasswordState.SenorDel;
                txtPassword.Password = "";
                checkedPassword.Visibility = Visibility.Visible;
            }
            else
            {
                showMsg("请先选择传感器");
            }
        }

        //删除传感器
        private async void delSenor()
        {
            // The list entry is captured before the await so that the same item is removed from
            // senors once the device confirms.
            SenorMDL listSelection = this.lvSenor.SelectedItem as SenorMDL;
            bool status = await deviceControlHelper.DelSensorCmd(selectSenor.Id);
            if (status)
            {
                senors.Remove(listSelection);
                selectSenor = null;
                // Blank SenorMDL instances clear both info displays.
                showBiaoMainSenorInfo(new SenorMDL());
                showSenorInfo(new SenorMDL());
                showMsg("删除传感器成功");
            }
            else
            {
                showMsg("删除传感器失败");
            }
        }
        #endregion
        #region "发送传感器基础信息"
        private async void btnSaveSenor_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // ZLXS must be neither "0" nor empty. Other spellings such as "0.0" pass this check.
            if (this.tbSenorZLXS.Text.Equals("0") || this.tbSenorZLXS.Text.Equals(""))
            {
                MessageBox.Show("重力加速度不能为空或者0");
                return;
            }
            if (selectSenor != null)
            {
                // getSenorInfo is called with selectSenor just before that same object is sent to
                // the device.
                getSenorInfo(selectSenor);
                bool status = await deviceControlHelper.SaveSensorBaseCmd(selectSenor);
                if (!status)
                {
                    showMsg("保存传感器信息失败");
                }
            }
        }
        #endregion

        #region 标定点增加功能块
        //点击备选增加，主传感器的标定点点数。
        private void rbgMainSenorBDDS_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Without a range no table can be built, so the handler returns.
                if (this.tbMainSenorLC.Text == "")
                {
                    return;
                }
                int senorLC = StringHelper.toInt(this.tbMainSenorLC.Text);

                // Option 0 shows the custom count box instead of building a table. Options 5 and 8
                // build the table at once.
                if (rbgMainSenorBDDS_0.IsChecked == true)
                {
                    this.tbMainSenorBDDS_0.Visibility = Visibility.Visible;
                    this.lbMainSenorBDDS.Visibility = Visibility.Visible;
                }
                else if (rbgMainSenorBDDS_5.IsChecked == true)
                {
                    createBiaoTable(senorLC, 5);
                }
                else if (rbgMainSenorBDDS_8.IsChecked == true)
                {
                    createBiaoTable(senorLC, 8);
                }
            }
            catch
            {

            }
        }
        private void tb_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Any non-digit in the typed text marks the input handled, which blocks it. "5" is
            // accepted, while "." or "-" are rejected.
            Regex regex = new Regex(@"[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }
        //输入0，1，2个整数点的判断
        private void tbMainSenorBDDS_0_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The table is rebuilt on every change to the custom count, using the current range
            // and the typed number of points.
            int senorLC = StringHelper.toInt(this.tbMainSenorLC.Text);
            int BDD = StringHelper.toInt(this.tbMainSenorBDDS_0.Text);
            createBiaoTable(senorLC, BDD);
        }

        #endregion
    }
}
