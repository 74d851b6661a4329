/*
 * Handles the device side of the force-measurement page, as one part of a partial Page class. Each
 * line the device sends reaches BluetoothLeService_receiveDataEvent, which sorts it by command
 * type and updates the live and peak readings, loading rate, zero offset, recording buffers,
 * chart, sensor list, battery, climate and settings controls. Connection handlers open either a
 * Bluetooth or a serial link and give it to deviceControlHelper, which then carries every later
 * command. The remaining handlers switch panels, pick units, check the unlock password and export
 * the calibration and verification tables to spreadsheet files. Shared fields such as
 * realDeviceVal, maxDeviceVal, zeroAD, collectState, senors and selectSenor tie these paths
 * together.
 */
using DaltaRen.Model;
using log4net;
using System;
using System.Collections.Generic;
using System.Media;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MsgBox = System.Windows.MessageBox;

namespace DaltaRen
{
    /// <summary>
    /// SmartForceWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SmartForceWindow : Page
    {
        #region 蓝牙委托 ========


        /// <summary>
        /// Called with one text line from the device. Every branch compares the command type from
        /// GetDeviceCMDType against a DeviceCMDType constant, so each line updates at most one
        /// group of controls. A type that matches no branch only gets traced.
        /// </summary>
        private void BluetoothLeService_receiveDataEvent(String data)
        {
            StringHelper.TraceLine("Comm << " + data, true);
            int state = deviceControlHelper.GetDeviceCMDType(data);
            if (state == DeviceCMDType.GET_SEN)
            {
                // A GET_SEN reply describes one sensor. getSenors clears senors before it sends
                // the query, so the list is rebuilt from these replies as they arrive.
                SenorMDL newSenor = SenorMDLGenerator.GenerateMaxSensor(data);
                // When the reply is for the sensor already selected, ChooseSenor gets the new
                // record so the selected sensor shows current data.
                if (newSenor != null && selectSenor != null && newSenor.Id == selectSenor.Id)
                {
                    ChooseSenor(newSenor);
                }

                if (newSenor != null)
                {
                    senors.Add(newSenor);
                }
            }
            else if (state == DeviceCMDType.GET_SEN_RAT)
            {
                // readDeviceCfg works as a one-shot request flag. It is reset before parsing, so
                // later GET_SEN_RAT lines are ignored until something sets it to 1 again.
                if (readDeviceCfg == 1)
                {
                    readDeviceCfg = 0;
                    KstringToData(deviceControlHelper.GetValDataString(data));
                }
            }
            else if (state == DeviceCMDType.ACK_SEN_BAS_SAV)
            {
                // On a positive acknowledgement the calibration message stream is stopped and the
                // sensor list is queried again, so the saved values come back through GET_SEN.
                if (deviceControlHelper.GetBoolData(data))
                {
                    deviceControlHelper.StopCalMessage();
                    showMsg("传感器保存成功");
                    getSenors();
                }
                else
                {
                    showMsg("ACK_SEN_BAS_SAV:保存失败");
                }
            }
            else if (state == DeviceCMDType.CAL_MEAS)
            {
                // CAL_MEAS carries a live force sample. The sample updates the readout, the peak,
                // the armed auto start, the loading rate, the recording buffers and the auto stop,
                // in that order.
                double val = deviceControlHelper.GetValData(data);
                // Timestamps lie on a timeline anchored at catchTimeBase: the time since
                // catchBeginTime is added to it. If catchBeginTime is 2 s ago, nowDt is
                // catchTimeBase plus 2 s.
                DateTime nowDt = catchTimeBase.AddTicks((DateTime.Now - catchBeginTime).Ticks);
                realAdVal = val;
                realDeviceVal = val;   //0.1234kn
                // Keeps the signed value with the larger magnitude. A stored peak of 1.5 and a
                // reading of -2.0 give -2.0, and the next step stores its absolute value, 2.0.
                maxDeviceVal = Math.Abs(maxDeviceVal) >= Math.Abs(realDeviceVal) ? maxDeviceVal : realDeviceVal;
                realDeviceVal = StringHelper.toDouble(realDeviceVal, senorXSW);
                maxDeviceVal = StringHelper.toDouble(Math.Abs(maxDeviceVal), senorXSW);
                lbRealVal.Content = GetUnitVal(realDeviceVal);
                lbRealMaxVal.Content = GetUnitVal(maxDeviceVal);
                // The later checks and the recorded samples use the number parsed back from the
                // label, which is the value shown in the chosen unit, not the device value.
                double lbRealValDouble = StringHelper.toDouble(lbRealVal.Content.ToString(), -1);
                // collectState 2 means recording is armed and waits for the start force. 1 means
                // samples are being recorded.
                if (collectState == 2)
                {
                    if (tbAutoStartForce.Text.Length > 0)
                    {

                        double startForce = StringHelper.toDouble(tbAutoStartForce.Text, -1);
                        // The tolerance is 1% of the span between the end and start forces. With a
                        // start of 10 and an end of 110, the span is 100, tolerance is 1, and recording
                        // starts once the reading is within 1 of 10. If both fields are equal, tolerance
                        // is 0 and the strict comparison can never match.
                        double span = StringHelper.toDouble(tbAutoEndForce.Text, -1) - StringHelper.toDouble(tbAutoStartForce.Text, -1);
                        double tolerance = span * 0.01;
                        // Switching to state 1 here lets the same reading fall into the recording
                        // block below, so the sample that met the start force is recorded first.
                        if (Math.Abs(lbRealValDouble - startForce) < tolerance)
                        {
                            lbStartCaiji.Content = "停止采集";
                            collectState = 1;
                        }
                    }
                }

                // The loading rate is recomputed only when more than 300 ms have passed since the
                // last rate point. oldVal and oldDt move only then, so the rate spans at least
                // that window.
                double timespan = (nowDt - oldDt).TotalMilliseconds;
                if (timespan > 300)
                {
                    // Rate per second: a change from 10 to 16 over 400 ms gives 6 × 1000 / 400 =
                    // 15. The value is then converted with GetUnitVal for display.
                    realJiaheVal = (realDeviceVal - oldVal) * 1000 / timespan;
                    oldVal = realDeviceVal;
                    oldDt = nowDt;//上一次的时间
                    lbRealLRate.Content = GetUnitVal(realJiaheVal);
                }

                // Every sample taken while recording goes to allData, which holds the full series,
                // and to chartBuf, which holds only the points not yet drawn.
                if (collectState == 1)
                {
                    packData sample;
                    sample.data = lbRealValDouble;
                    sample.dt = nowDt;
                    allData.Add(sample);
                    MeasureModel chartPoint = new MeasureModel();
                    chartPoint.Value = lbRealValDouble;
                    chartPoint.DateTime = nowDt;
                    chartBuf.Add(chartPoint);
                    // The chart is fed in batches, one batch when more than 50 ms have passed
                    // since the last redraw, so the plot is not refreshed on every sample.
                    timespan = (nowDt - freshDt).TotalMilliseconds;
                    if (timespan > 50)
                    {
                        if (chartBuf.Count > 1)
                        {
                            // Spreads the batch evenly between its first and last timestamps.
                            // Three points spanning 60 ms get avlen of 30 ms, so they land at +0,
                            // +30 and +60 ms. Integer division of ticks can leave the last point
                            // slightly early.
                            long len = (chartBuf[chartBuf.Count - 1].DateTime - chartBuf[0].DateTime).Ticks;
                            long avlen = len / (chartBuf.Count - 1);
                            for (int i = 0; i < chartBuf.Count; i++)
                            {
                                chartBuf[i].DateTime = chartBuf[0].DateTime.AddTicks(avlen * i);
                            }
                        }
                        // After the batch goes to series 0 and the plot is redrawn, freshDt starts
                        // the next 50 ms window and chartBuf is emptied for the next batch.
                        Chart.addRangeData(0, chartBuf, true, true);
                        plot.Refresh();
                        freshDt = nowDt;
                        chartBuf.Clear();
                    }
                    // collectMode 1 stops recording by itself at the end force. The tolerance is
                    // 1% of end minus start, so start 10 and end 110 stop at a reading between 109
                    // and 111. If the end force is below the start force, the tolerance is
                    // negative and this never matches.
                    if (collectMode == 1)
                    {

                        double endForce = StringHelper.toDouble(tbAutoEndForce.Text, -1);
                        double span = StringHelper.toDouble(tbAutoEndForce.Text, -1) - StringHelper.toDouble(tbAutoStartForce.Text, -1);
                        double tolerance = span * 0.01;
                        if (Math.Abs(lbRealValDouble - endForce) < tolerance)
                        {
                            endCaiji();
                        }
                    }
                }

            }
            else if (state == DeviceCMDType.STD_MEAS)
            {
                // STD_MEAS readings are shown relative to zeroAD. zeroAD is the raw value captured
                // when zero was set, so 105 with a zero of 100 shows 5, and -5 also shows 5
                // because of Math.Abs.
                double val = deviceControlHelper.GetValData(data);
                realAdVal = val;
                realDeviceVal = val - zeroAD;
                realDeviceVal = Math.Abs(realDeviceVal);
                // The peak here is a plain maximum of the magnitudes, shown as raw numbers without
                // GetUnitVal.
                maxDeviceVal = maxDeviceVal >= realDeviceVal ? maxDeviceVal : realDeviceVal;
                lbRealVal.Content = realDeviceVal.ToString();
                lbRealMaxVal.Content = maxDeviceVal.ToString();

                // The derived value is the device ratio times the reading. With a ratio of 0.5 and
                // a reading of 3 it is 1.5. Anything below the device data accuracy shows as 0,
                // and the rest is formatted to getDeviceDataBit decimals.
                double realDoubleLMD = DeviceHelper.getDeviceRatio() * realDeviceVal;
                if (realDoubleLMD < DeviceHelper.getDeviceDataAcc())
                {
                    realDoubleLMD = 0;
                }
                lbRealLMD.Content = StringHelper.toStringByDouble(StringHelper.toDouble(realDoubleLMD.ToString(), DeviceHelper.getDeviceDataBit()), DeviceHelper.getDeviceDataBit());
            }
            else if (state == DeviceCMDType.SAV_RATIO)
            {
                // SAV_RATIO returns "true", "false" or, for any other text, a new sensor id.
                newSenorId = deviceControlHelper.GetSenorId(data);
                if (newSenorId == "true")
                {
                    showMsg("传感器标定成功");
                }
                else if (newSenorId == "false")
                {
                    showMsg("传感器标定失败");
                }
                else
                {
                    // For a new id, the handler waits 200 ms and then saves the selected sensor's
                    // base record under that id. The device answers that save with SAV_SEN_BASE or
                    // ACK_SEN_BAS_SAV.
                    Thread.Sleep(200);
                    addSenorInfo(newSenorId);
                }
            }
            else if (state == DeviceCMDType.SET_ZERO)
            {
                // The device confirmed zeroing, so the latest raw value becomes the offset that
                // STD_MEAS subtracts. bSetZeroEvent sets the same offset when its command
                // succeeds.
                zeroAD = realAdVal;
            }
            else if (state == DeviceCMDType.ACK_SEN_CFG_SAV)
            {
                // Same sequence as the base-save acknowledgement: stop the calibration messages,
                // tell the user, then query the sensor list again.
                if (deviceControlHelper.GetBoolData(data))
                {
                    deviceControlHelper.StopCalMessage();
                    showMsg("ACK_SEN_CFG_SAV:保存成功");
                    getSenors();
                }
                else
                {
                    showMsg("ACK_SEN_CFG_SAV:保存失败");
                }
            }
            else if (state == DeviceCMDType.SAV_SEN_BASE)
            {
                // Reply to the base save that addSenorInfo starts. It is handled like
                // ACK_SEN_BAS_SAV.
                if (deviceControlHelper.GetBoolData(data))
                {
                    deviceControlHelper.StopCalMessage();
                    showMsg("传感器保存成功");
                    getSenors();
                }
                else
                {
                    showMsg("ACK_SEN_BAS_SAV:保存失败");
                }
            }
            else if (state == DeviceCMDType.BAT_LEV)
            {
                // The battery level is shown as the parsed number with a percent sign.
                double val = deviceControlHelper.GetValData(data);
                lbPower.Content = (val.ToString()) + "%";
            }
            else if (state == DeviceCMDType.SMART_FORCE_TMP)
            {
                // Expects "temperature,humidity". A payload without exactly two comma-separated
                // fields leaves both labels unchanged.
                string val = deviceControlHelper.GetValDataString(data);
                string[] _split = val.Split(',');
                if (_split.Length == 2) //是两个数据,温度和湿度
                {
                    lbTemperature.Content = StringHelper.toDouble(_split[0], 1);  //温度保留一位小数
                    lbHumidity.Content = StringHelper.toDouble(_split[1], 1);     //湿度保留一 位小数
                }
            }
            else if (state == DeviceCMDType.SMART_FORCE_READ_SETTING)
            {
                // Fills the settings controls from a '+'-separated reply with at least three
                // fields. "3+2+9600" selects sampleHigh, filter2 and the 9600 baud entry.
                string val = deviceControlHelper.GetValDataString(data);
                //02+01+115200 第一个采样xx 数据 单位 只且只有一位不含小数点
                string[] _split = val.Split('+');
                if (_split.Length > 2)
                {
                    // Only "3" and "2" select the high and middle rates. Any other first field
                    // falls back to sampleLow, and likewise any second field except "2" selects
                    // filter1.
                    if (_split[0] == "3")
                        sampleHigh.IsChecked = true;
                    else if (_split[0] == "2")
                        sampleMiddle.IsChecked = true;
                    else
                        sampleLow.IsChecked = true;

                    if (_split[1] == "2")
                        filter2.IsChecked = true;
                    else
                        filter1.IsChecked = true;

                    // The third field is matched against the combo box's SelectedValue, so it must
                    // equal one of its values exactly to select an entry.
                    baudSelCombox.SelectedValue = _split[2];
                }
            }
            else if (state == DeviceCMDType.SMART_FORCE_SETTING)
            {
                showMsg("参数设置成功！");
            }
        }
        #endregion




        /// <summary>
        /// Sends the selected sensor's CFG, or a new SenorCfgMDL when nothing is selected. On
        /// success the device's ACK_SEN_CFG_SAV reply is handled in the receive handler.
        /// </summary>
        private async void saveSenorCfg()
        {
            SenorCfgMDL mdl;
            if (selectSenor == null)
                mdl = new SenorCfgMDL();
            else
                mdl = selectSenor.CFG;
            bool status = await deviceControlHelper.SaveSensorCfgCMD(mdl);
            if (!status)
            {
                MsgBox.Show("saveSenorCfg:失败");
            }
        }

        /// <summary>
        /// Empties the sensor list before sending the find command, so the list holds only sensors
        /// reported after this call. Success clears the selection, so a sensor must be picked again
        /// from the new list.
        /// </summary>
        private async void getSenors()
        {
            //发送获取传感命令
            senors.Clear();
            bool status = await deviceControlHelper.SendFindSensorCmd();
            if (!status)
            {
                MsgBox.Show("传感器获取失败");
            }
            else
            {
                selectSenor = null;
            }
        }
        //打开设备
        private async void Border_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            // isConnectStatus is 0 when not connected, 1 while a connection is being opened and 2
            // when connected. Returning on 1 stops a second click from starting an overlapping
            // attempt.
            if (isConnectStatus == 1) {
                return;
            }
            DeviceMDL device = lvDevices.SelectedItem as DeviceMDL;
            SerialMDL serial = lvSerials.SelectedItem as SerialMDL;
            //选择蓝牙设备
            if (device != null && (connectDevice == null || connectDevice.Id != device.Id))
            {
                // The Bluetooth branch runs only for a device other than the one already
                // connected. Any open serial link is closed first, so only one transport is in
                // use.
                if (serialService.GetConnectStatus() == DeviceConnStatus.Connected)
                {
                    CleanConnectStatus();
                    serialService.DisConnect();
                }

                MainDeviceStatus.Content = "正在连接...";
                // The state is set to connecting before the await, and the catch block below
                // resets it to 0, so a failed attempt never stays stuck in state 1.
                isConnectStatus = 1;
                try
                {
                    bool connectStatu = await bluetoothLeService.Connect(device.Id);
                    if (connectStatu)
                    {
                        // The service must be given to deviceControlHelper before any command
                        // below, because StopCalMessage and getSenors send through it.
                        deviceControlHelper.SetService(bluetoothLeService);
                        isConnectStatus = 2;
                        connectDevice = device;
                        ConnectDeviceName.Content = connectDevice.Name;
                        device.AppConnected = true;
                        DeviceHelper.mCurDeviceName = connectDevice.Name;
                        // After the device name is recorded, command handling is switched to the
                        // new device. The calibration message stream is then stopped before the
                        // sensors are queried, so the replies are not mixed with measurement
                        // lines.
                        DeviceHelper.changeCmdForNewDev();

                        await deviceControlHelper.StopCalMessage();
                        getSenors();
                        MainDeviceStatus.Content = "已连接";
                        timeCounter.Text = "00:00.00s";
                        sensorChoose.Visibility = Visibility.Visible;
                        loadCellChoose.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        isConnectStatus = 0;
                        device.AppConnected = false;
                        MainDeviceStatus.Content = "未连接";
                        MsgBox.Show("连接失败");
                    }
                }
                catch (Exception)
                {
                    isConnectStatus = 0;
                    device.AppConnected = false;
                    MainDeviceStatus.Content = "未连接";
                    MsgBox.Show("连接失败");
                }




            }
            else if (serial != null)//选择串口设备
            {
                // The baud comes from baudSel, and any current serial link is closed before the
                // port is reopened with the new settings.
                connectSerial.Baud = baudSel.Text;
                CleanConnectStatus();
                serialService.DisConnect();
                //超过50ms就可以判断端口被关闭
                Thread.Sleep(700);
                connectSerial.Port = serial.Port;
                // The connection string is port and baud joined by a colon, for example
                // "COM3:115200".
                bool connectStatu = await serialService.Connect(connectSerial.Port + ":" + connectSerial.Baud);
                if (connectStatu)
                {
                    deviceControlHelper.SetService(serialService);
                    isConnectStatus = 2;
                    ConnectDeviceName.Content = connectSerial.Name;
                    DeviceHelper.mCurDeviceName = connectSerial.Name;
                    DeviceHelper.changeCmdForNewDev();
                    await deviceControlHelper.StopCalMessage();
                    getSenors();
                    MainDeviceStatus.Content = "已连接";
                    timeCounter.Text = "00:00.00s";
                    sensorChoose.Visibility = Visibility.Visible;
                    loadCellChoose.Visibility = Visibility.Hidden;
                }
                else
                {
                    isConnectStatus = 0;
                    MainDeviceStatus.Content = "未连接";
                    MsgBox.Show("连接失败");
                }
            }
            else
            {
                //已选中,再次点击,进入检定界面
                loadCellChoose.Visibility = Visibility.Hidden;
            }


        }

        //添加传感器信息
        private async void addSenorInfo(string id)
        {
            // Does nothing when no sensor is selected, so a new id from SAV_RATIO is then dropped.
            if (selectSenor != null)
            {
                getMainSenorInfo(selectSenor);
                // The selected sensor takes the id returned by the device, and the calibration
                // date, which the save command sends, is set to today in yyyy年MM月dd日 form.
                selectSenor.Id = id;
                selectSenor.BCBDRQ = DateTime.Now.ToString("yyyy年MM月dd日");

                // The device's reply to this save arrives as SAV_SEN_BASE and triggers a refresh
                // of the sensor list.
                await deviceControlHelper.SaveSensorBaseCmd(selectSenor);
            }
        }
        private void PasswordOkEvent(object sender, MouseButtonEventArgs e)
        {
            // The password panel is hidden whether or not the password matches.
            checkedPassword.Visibility = Visibility.Hidden;
            // Compared with the UnlockPassword app setting. If that key is missing, AppSettings
            // returns null and no entered password matches.
            if (txtPassword.Password == System.Configuration.ConfigurationManager.AppSettings["UnlockPassword"])
            {//解锁密码
                // passwordState records which protected action asked for the password: deleting a
                // sensor, ending verification or building the calibration table.
                if (passwordState == CheckPasswordState.SenorDel)
                {
                    delSenor();
                }
                else if (passwordState == CheckPasswordState.SenorEnd)
                {
                    endSenorJianDing();
                    labelButton.IsChecked = true;
                }
                else if (passwordState == CheckPasswordState.TableEnd)
                {
                    sensorChoose.Visibility = Visibility.Hidden;
                    labelButton.IsChecked = true;
                    // The sensor range is read from tbMainSenorLC as an integer. It then sizes the
                    // calibration table together with the points from getPointVal.
                    int senorLC = StringHelper.toInt(tbMainSenorLC.Text);
                    showBiaoMainSenorInfo(selectSenor);
                    createBiaoTable(senorLC, getPointVal());
                }
            }
            else
            {
                showMsg("密码错误");
            }
        }

        private void PasswordCancelEvent(object sender, MouseButtonEventArgs e)
        {
            checkedPassword.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Zeroes on the device first. Only a confirmed command captures the current raw value as
        /// zeroAD and resets the peak, which is shown as "--" until the next reading.
        /// </summary>
        private async void bSetZeroEvent(object sender, MouseButtonEventArgs e)
        {
            bool ret = await deviceControlHelper.SetZeroCMD();
            if (ret)
            {
                zeroAD = realAdVal;
                lbRealVal.Content = "--";
                maxDeviceVal = 0;
                lbRealMaxVal.Content = "--";
            }
            else
            {
                showMsg("清零失败");
            }
        }

        private void newPoint(object sender, EventArgs e)
        {
            Point thepoint = new Point(70, new Random().Next(30, 200));
            AddCurvePoint(thepoint);
        }

        private void mini_MouseEnter(object sender, MouseEventArgs e)
        {
            mouseOverMini.Visibility = Visibility.Visible;
        }

        private void normalMini_MouseDown(object sender, MouseButtonEventArgs e)
        {
            (this.Parent as Window).WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Closes the hosting window only after the user confirms with OK.
        /// </summary>
        private void close_MouseDown(object sender, MouseButtonEventArgs e)
        {
            MessageBoxResult result = MsgBox.Show("确定关闭程序", "提示", MessageBoxButton.OKCancel, MessageBoxImage.Question);
            if (result == MessageBoxResult.OK)
            {
                (this.Parent as Window).Close();
            }
        }

        //钩码单位切换
        private void bChangeUnitEvent(object sender, MouseButtonEventArgs e)
        {
            // Switches between kg (state 0) and N (state 1). With any other unitState neither
            // branch runs, and only the values below are redrawn.
            if (unitState == 0)
            {
                lbRealUnit.Content = "N";
                lbRealMaxValUnit.Content = "N";
                unitState = 1;
            }
            else if (unitState == 1)
            {
                lbRealUnit.Content = "kg";
                lbRealMaxValUnit.Content = "kg";
                unitState = 0;
            }
            // The stored device values are converted again through GetUnitVal, so the labels show
            // them in the unit now selected.
            lbRealVal.Content = GetUnitVal(realDeviceVal);
            lbRealMaxVal.Content = GetUnitVal(maxDeviceVal);
        }

        private void Border_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hover highlight for buttons drawn as Borders. Border_MouseLeave puts back a white
            // background.
            Border border = sender as Border;
            border.Background = (Brush)new BrushConverter().ConvertFromString("#CEE5FF");
        }

        private void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            Border border = sender as Border;
            border.Background = (Brush)new BrushConverter().ConvertFromString("#FFFFFF");

        }

        void AddCurvePoint(Point dataPoint)
        {

        }
        void DrawCurve()
        {

        }
        /// <summary>
        /// Opens the load-cell chooser panel.
        /// </summary>
        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            loadCellChoose.Visibility = Visibility.Visible;

        }

        //选择传感器
        private void Border_MouseDown_2(object sender, MouseButtonEventArgs e)
        {
            // Confirms the sensor choice by closing the chooser and copying the selected sensor's
            // fields into the header labels.
            sensorChoose.Visibility = Visibility.Hidden;
            if (selectSenor != null)
            {
                MainSenorBH.Content = selectSenor.BH;
                MainSenorXH.Content = selectSenor.XH;
                // Range and unit are joined with no separator: LC "50" and DW "kN" show "50kN".
                MainSenorLC.Content = selectSenor.LC + selectSenor.DW;
                MainSenorJSZB.Content = selectSenor.JSZB;
                // Verification is started only when the label tab is not already checked.
                if (!labelButton.IsChecked.GetValueOrDefault())
                {
                    startSenorJianDing();
                }
            }
        }

        //检查检定状态
        private void Border_MouseDown_3(object sender, MouseButtonEventArgs e)
        {
            // While verification runs, leaving it needs confirmation. Otherwise it is ended at
            // once and the sensor chooser reopens.
            if (isJian)
            {
                MessageBoxResult result = MsgBox.Show("系统正在检定状态,是否退出检定", "提示", MessageBoxButton.OKCancel, MessageBoxImage.Question);
                if (result == MessageBoxResult.OK)
                {
                    endSenorJianDing();
                    sensorChoose.Visibility = Visibility.Visible;
                }
            }
            else
            {
                endSenorJianDing();
                sensorChoose.Visibility = Visibility.Visible;
            }
        }



        #region RadioButton事件处理===========

        /// <summary>
        /// Attaches the tab guard and the panel switch to every child of radioButtonSp. The foreach
        /// cast throws if any child is not a RadioButton.
        /// </summary>
        private void addIsChecked()
        {
            foreach (RadioButton rb in radioButtonSp.Children)
            {//依次往里添加
                rb.PreviewMouseLeftButtonDown += Item_PreviewMouseLeftButtonDown;
                rb.Checked += radioButtonChecked;
            }
        }
        /// <summary>
        /// Runs on the preview event, before the radio button changes. Setting e.Handled cancels
        /// the click, so the current tab stays selected when the user declines to leave calibration
        /// or verification.
        /// </summary>
        private void Item_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            RadioButton rb = sender as RadioButton;
            if ("normalButton".Equals(rb.Name.ToString()))
            {
                if (isBiao)
                {
                    MessageBoxResult result = MsgBox.Show("系统正在标定状态,是否退出标定", "提示", MessageBoxButton.OKCancel, MessageBoxImage.Question);
                    if (result == MessageBoxResult.OK)
                    {
                        endSenorBiaoDing();
                        normalButton.IsChecked = true;
                    }
                    else
                    {
                        // The user chose to stay in calibration, so the click is swallowed and the
                        // tab does not change.
                        e.Handled = true;
                        return;
                    }
                }
            }
            if ("curveButton".Equals(rb.Name.ToString()))
            {
                if (isBiao)
                {
                    MessageBoxResult result = MsgBox.Show("系统正在标定状态,是否退出标定", "提示", MessageBoxButton.OKCancel, MessageBoxImage.Question);
                    if (result == MessageBoxResult.OK)
                    {
                        endSenorBiaoDing();
                        curveButton.IsChecked = true;
                    }
                    else
                    {
                        e.Handled = true;
                        return;
                    }
                }
            }
            // Clicking the label tab always restarts the sensor choice. A running verification
            // ends only after confirmation, and otherwise it ends immediately.
            if ("labelButton".Equals(rb.Name.ToString()))
            {
                if (isJian)
                {
                    MessageBoxResult result = MsgBox.Show("系统正在检定状态,是否退出检定", "提示", MessageBoxButton.OKCancel, MessageBoxImage.Question);
                    if (result == MessageBoxResult.OK)
                    {
                        endSenorJianDing();
                        sensorChoose.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        // Declining keeps the verification running and cancels the tab click.
                        e.Handled = true;
                    }
                }
                else
                {
                    endSenorJianDing();
                    sensorChoose.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Each tab name shows its own panels and sets formState. showPanel then runs once for
        /// every checked tab, whichever tab it is.
        /// </summary>
        private void radioButtonChecked(object sender, RoutedEventArgs e)
        {
            RadioButton rb = sender as RadioButton;
            if ("normalButton".Equals(rb.Name.ToString()))
            {//默认界面
                normalShow.Visibility = Visibility.Visible;
                normalBottom.Visibility = Visibility.Visible;
                curveBottom.Visibility = Visibility.Hidden;
                lableShow.Visibility = Visibility.Hidden;
                settingShow.Visibility = Visibility.Hidden;
                formState = MainFormState.Normal;
            }
            if ("curveButton".Equals(rb.Name.ToString()))
            {//曲线界面
                normalShow.Visibility = Visibility.Visible;
                normalBottom.Visibility = Visibility.Hidden;
                curveBottom.Visibility = Visibility.Visible;
                lableShow.Visibility = Visibility.Hidden;
                settingShow.Visibility = Visibility.Hidden;
                formState = MainFormState.Curve;
            }
            if ("labelButton".Equals(rb.Name.ToString()))
            {//标定/检定 界面
                normalShow.Visibility = Visibility.Hidden;
                curveBottom.Visibility = Visibility.Hidden;
                lableShow.Visibility = Visibility.Visible;
                settingShow.Visibility = Visibility.Hidden;
                formState = MainFormState.Label;
            }
            if ("settingButton".Equals(rb.Name.ToString()))
            {//传感器设置
                normalShow.Visibility = Visibility.Hidden;
                lableShow.Visibility = Visibility.Hidden;
                settingShow.Visibility = Visibility.Visible;
                formState = MainFormState.SensorSetting;
            }
            showPanel();
        }
        #endregion

        #region 导出数据

        /// <summary>
        /// Builds a verification export from the certificate text boxes, the main-sensor labels and
        /// the 10-row results table. isZheng is passed to ExportJianData unchanged and decides
        /// which export it makes.
        /// </summary>
        private void exportJianOrZheng(bool isZheng)
        {
            ExportDataMDL exportInfo = new ExportDataMDL();
            //检定证书基本信息
            exportInfo.CCBH = tbCGCCBH.Text;
            exportInfo.KHMC = tbCGKHMC.Text;
            exportInfo.YQMC = tbCGYQMC.Text;
            exportInfo.DJH = tbCGDJH.Text;
            exportInfo.XH = tbCGXH.Text;
            exportInfo.LC = tbCGLC.Text;
            exportInfo.SCCJ = tbCGSCCJ.Text;
            exportInfo.CCYJ = CBCGCCYJ.Text;
            exportInfo.CCDD = tbCGCCDD.Text;
            exportInfo.WD = tbCGWD.Text;
            exportInfo.SD = tbCGSD.Text;
            exportInfo.JDRQ = tbCGJDRQ.Text;
            exportInfo.MainSenorJDY = tbMainSenorJDY.Text;
            exportInfo.MainSenorHYY = tbMainSenorHYY.Text;
            exportInfo.JianLDXDWC = tbJianLDXDWC.Text;
            exportInfo.JianLDPY = tbJianLDPY.Text;
            //传感器基本信息

            exportInfo.MainSenorName = lbMainSenorName.Content.ToString(); ;
            // Each of these labels must hold content, because ToString is called on it directly.
            exportInfo.MainSenorLC = lbMainSenorLC.Content.ToString(); ;
            exportInfo.MainSenorBH = lbMainSenorBH.Content.ToString(); ;
            exportInfo.MainSenorXH = lbMainSenorXH.Content.ToString(); ;
            exportInfo.MainSenorZSYXRQ = lbMainSenorZSYXRQ.Content.ToString(); ;
            exportInfo.MainSenorJSZB = lbMainSenorJSZB.Content.ToString(); ;

            // Rows are found by control name in normalRecord. Row i uses tbBiaoJD{i} for its point
            // and bJian{i}_1 to bJian{i}_6 for its cells.
            List<JDData> data = new List<JDData>();
            for (int i = 1; i <= 10; i++)
            {
                JDData row = new JDData();
                TextBox pointBox = UIHelper.FindChild<TextBox>(normalRecord, "tbBiaoJD" + i.ToString());
                row.JDD = pointBox.Text;
                for (int j = 1; j <= 6; j++)
                {
                    // Each cell is a Border wrapping a TextBox. Columns 1 to 3 are the three
                    // readings, then JPZ, XDWC and CFXWC, so bJian3_5 fills row 3's XDWC.
                    Border cellBorder = UIHelper.FindChild<Border>(normalRecord, "bJian" + i.ToString() + "_" + j.ToString());
                    TextBox cellBox = cellBorder.Child as TextBox;
                    if (j == 1)
                    {
                        row.YQSZ1 = cellBox.Text;
                    }
                    else if (j == 2)
                    {
                        row.YQSZ2 = cellBox.Text;
                    }
                    else if (j == 3)
                    {
                        row.YQSZ3 = cellBox.Text;
                    }
                    else if (j == 4)
                    {
                        row.JPZ = cellBox.Text;
                    }
                    else if (j == 5)
                    {
                        row.XDWC = cellBox.Text;
                    }
                    else if (j == 6)
                    {
                        row.CFXWC = cellBox.Text;
                    }
                }
                data.Add(row);
            }
            // The ten rows are passed in table order together with the header data.
            ExportXlsHelper.ExportJianData(exportInfo, data, isZheng);
        }
        private void bJianRecordExportxls_Event(object sender, MouseButtonEventArgs e)
        {

            exportJianOrZheng(false);
        }


        /// <summary>
        /// Exports the calibration table: a new sensor model is filled from the form, stamped with
        /// today's date and prepared with initDic before export.
        /// </summary>
        private void ExportBiaoXlsEvent(object sender, MouseButtonEventArgs e)
        {

            SenorMDL senorMDL = new SenorMDL();
            getMainSenorInfo(senorMDL);
            senorMDL.BCBDRQ = DateTime.Now.ToString("yyyy年MM月dd日");
            senorMDL.initDic();

            List<BDData> data = new List<BDData>();
            // Reads 11 rows from tableBiao. Row i uses tbMainBiaoBDD{i} for its point and
            // bBiao{i}_1 to bBiao{i}_4 for the three readings and JPZ.
            for (int i = 1; i <= 11; i++)
            {
                BDData row = new BDData();
                TextBox pointBox = UIHelper.FindChild<TextBox>(tableBiao, "tbMainBiaoBDD" + i.ToString());
                row.BDD = pointBox.Text;
                for (int j = 1; j <= 4; j++)
                {
                    Border cellBorder = UIHelper.FindChild<Border>(tableBiao, "bBiao" + i.ToString() + "_" + j.ToString());
                    TextBox cellBox = cellBorder.Child as TextBox;
                    if (j == 1)
                    {
                        row.YQSZ1 = cellBox.Text;
                    }
                    else if (j == 2)
                    {
                        row.YQSZ2 = cellBox.Text;
                    }
                    else if (j == 3)
                    {
                        row.YQSZ3 = cellBox.Text;
                    }
                    else if (j == 4)
                    {
                        row.JPZ = cellBox.Text;
                    }
                }
                data.Add(row);
            }
            // The third argument is passed as null and the last as true.
            ExportXlsHelper.ExportBiaoData(senorMDL, data, null, true);
        }


        /// <summary>
        /// Lets the user pick the template file for verification exports.
        /// bZhengSelectExportxls_Event does the same for the certificate template.
        /// </summary>
        private void bJianSelectExportxls_Event(object sender, MouseButtonEventArgs e)
        {
            ExportXlsHelper.SelectJianTemplate();
        }

        /// <summary>
        /// Same export as the record button, with isZheng set to true.
        /// </summary>
        private void bZhengRecordExportxls_Event(object sender, MouseButtonEventArgs e)
        {
            exportJianOrZheng(true);
        }

        private void bZhengSelectExportxls_Event(object sender, MouseButtonEventArgs e)
        {

            ExportXlsHelper.SelectZhengTemplate();
        }

        #endregion


        /// <summary>
        /// Maps the checked unit radio button to a unitState code: force units use 1 to 6 and
        /// torque units use 11 to 17. An unmatched name leaves unitState as it was and clears the
        /// unit labels.
        /// </summary>
        private void rbgMainUnit_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton rb = sender as RadioButton;
            string name = "";
            if ("rbgMainUnit_N".Equals(rb.Name.ToString()))
            {
                name = "N";
                unitState = 1;
            }
            else if ("rbgMainUnit_kN".Equals(rb.Name.ToString()))
            {
                name = "kN";
                unitState = 2;
            }
            else if ("rbgMainUnit_MN".Equals(rb.Name.ToString()))
            {
                name = "MN";
                unitState = 3;
            }
            else if ("rbgMainUnit_kgf".Equals(rb.Name.ToString()))
            {
                name = "kgf";
                unitState = 4;
            }
            else if ("rbgMainUnit_tf".Equals(rb.Name.ToString()))
            {
                name = "tf";
                unitState = 5;
            }
            else if ("rbgMainUnit_gf".Equals(rb.Name.ToString()))
            {
                name = "gf";
                unitState = 6;
            }
            else if ("rbgMainUnit_Nm".Equals(rb.Name.ToString()))
            {
                name = "Nm";
                unitState = 11;
            }
            else if ("rbgMainUnit_kNm".Equals(rb.Name.ToString()))
            {
                name = "kNm";
                unitState = 12;
            }
            else if ("rbgMainUnit_Nmm".Equals(rb.Name.ToString()))
            {
                name = "Nmm";
                unitState = 13;
            }
            else if ("rbgMainUnit_kgm".Equals(rb.Name.ToString()))
            {
                name = "kgm";
                unitState = 14;
            }
            else if ("rbgMainUnit_kgcm".Equals(rb.Name.ToString()))
            {
                name = "kgcm";
                unitState = 15;
            }
            else if ("rbgMainUnit_lbin".Equals(rb.Name.ToString()))
            {
                name = "lbin";
                unitState = 16;
            }
            else if ("rbgMainUnit_lbft".Equals(rb.Name.ToString()))
            {
                name = "lbft";
                unitState = 17;
            }
            lbRealUnit.Content = name;
            lbRealMaxValUnit.Content = name;
            // The null checks let this handler run before these labels exist, for example when a
            // radio button is checked while the page is still loading.
            if (lbRealLRateUnit != null)
                lbRealLRateUnit.Content = name + "/s";

            // The rate, live and peak readings are converted again through GetUnitVal after
            // unitState changes, so the numbers match the new unit text.
            if (lbRealLRate != null)
                lbRealLRate.Content = GetUnitVal(realJiaheVal).ToString();

            lbRealVal.Content = GetUnitVal(realDeviceVal).ToString();
            lbRealMaxVal.Content = GetUnitVal(maxDeviceVal).ToString();
            // The table header follows the unit, for example "检定/校准点(kN)".
            if (lbTbUnit != null)
                lbTbUnit.Content = "检定/校准点(" + name + ")";
        }

        private void Border_MouseDown_4(object sender, MouseButtonEventArgs e)
        {
            // Closes the password panel without checking the password. Border_MouseDown_5 does the
            // same.
            checkedPassword.Visibility = Visibility.Hidden;
        }

        private void Border_MouseDown_5(object sender, MouseButtonEventArgs e)
        {
            checkedPassword.Visibility = Visibility.Hidden;
        }

        private void Border_MouseEnter_1(object sender, MouseEventArgs e)
        {
        }
        /// <summary>
        /// Hover highlight for Borders. The leave handlers below set back the Dark, Green or Blue
        /// background to match each button.
        /// </summary>
        private void Border_MouseEnter_2(object sender, MouseEventArgs e)
        {

            Border border = sender as Border;
            border.Background = (Brush)new BrushConverter().ConvertFromString("#CCCCCC");
        }

        private void Border_MouseLeave_1(object sender, MouseEventArgs e)
        {
            Border border = sender as Border;

            border.Background = (Brush)new BrushConverter().ConvertFromString(Dark);
        }

        private void Border_MouseLeave_2(object sender, MouseEventArgs e)
        {

            Border border = sender as Border;
            border.Background = (Brush)new BrushConverter().ConvertFromString(Green);
        }

        private void Border_MouseLeave_3(object sender, MouseEventArgs e)
        {
            Border border = sender as Border;
            border.Background = (Brush)new BrushConverter().ConvertFromString(Blue);
        }

        private void close_MouseEnter(object sender, MouseEventArgs e)
        {
            mouseOverClose.Visibility = Visibility.Visible;
        }


        private void Border_MouseDown_6(object sender, MouseButtonEventArgs e)
        {

        }

        private void rbgMainUnit_N_Checked(object sender, RoutedEventArgs e)
        {

        }
    }
}
