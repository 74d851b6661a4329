/*
 * Connects the page to a measuring device over Bluetooth LE or a serial port, turns the text it
 * sends into display, chart, calibration and sensor-list updates, and handles the page's buttons,
 * mode and unit selectors, password prompt and spreadsheet export. Both services deliver received
 * text to SerialService_receiveDataEvent. It buffers chunks until a newline and then, on the UI
 * thread, passes each complete line to BluetoothLeService_receiveDataEvent, which dispatches it by
 * command type. deviceControlHelper sends commands through whichever service Border_MouseDown_1
 * last connected; initBluetoothService builds that helper from serialService, so initSerialService
 * should already have run. isConnectStatus (0 idle, 1 connecting, 2 connected), selectSenor,
 * senors and realDeviceVal are shared by the connection handlers, the line dispatcher and the UI
 * handlers.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using WifiConnect;
using System.Linq;
using ScottPlot;
using DaltaRen.Model;
using System.Windows.Threading;
using System.Runtime.InteropServices.WindowsRuntime;

namespace DaltaRen
{
    /// <summary>
    /// Force3CHWindow.xaml 的交互逻辑
    /// </summary>
    public partial class Force3CHWindow : Page
    {
        /// <summary>
        /// Only the Disconnected state is acted on, with a modal message box; other socket states
        /// are ignored.
        /// </summary>
        private void SocketHelper_socketConnectStateEvent(SocketConnStatus state)
        {
            if (state == SocketConnStatus.Disconnected) 
            {
                MessageBox.Show("Socket连接失败");
            }
        }

        /// <summary>
        /// Takes the shared SerialService instance and routes its received text and state changes
        /// to the same handlers the Bluetooth service uses, so both links share one parsing and
        /// cleanup path.
        /// </summary>
        private void initSerialService()
        {
            serialService = SerialService.GetInstance();
            serialService.receiveDataEvent += new ReceiveDataEvent(SerialService_receiveDataEvent);
            serialService.deviceConnectStateEvent += new DeviceConnectStateEvent(BluetoothLeService_deviceConnectStateEvent);
        }

        /// <summary>
        /// Both links are closed; only the Bluetooth service is unsubscribed here. The serial
        /// subscriptions are left in place.
        /// </summary>
        private void disConnect()
        {
            serialService.DisConnect();
            if (bluetoothLeService != null)
            {
                bluetoothLeService.DisConnect();
                // Removing with a new delegate instance works because delegate equality compares
                // target and method, so it matches the one added in initBluetoothService.
                bluetoothLeService.receiveDataEvent -= new ReceiveDataEvent(SerialService_receiveDataEvent);
                bluetoothLeService.deviceConnectStateEvent -= new DeviceConnectStateEvent(BluetoothLeService_deviceConnectStateEvent);
            }
        }

        /// <summary>
        /// Gets the Bluetooth singleton and creates the command helper. If Bluetooth is available,
        /// it subscribes the shared handlers, binds the device list to the service's Devices
        /// collection and starts scanning. When GetInstance returns null, only the helper is
        /// created and the list stays unbound.
        /// </summary>
        private void initBluetoothService()
        {
            bluetoothLeService = BluetoothLeService.GetInstance();
            // The helper starts on serialService; Border_MouseDown_1 later repoints it with
            // SetService to whichever link actually connects.
            deviceControlHelper = new MultiDeviceControlHelper(serialService);
            if (bluetoothLeService != null) 
            {
                bluetoothLeService.receiveDataEvent += new ReceiveDataEvent(SerialService_receiveDataEvent);
                bluetoothLeService.deviceConnectStateEvent += new DeviceConnectStateEvent(BluetoothLeService_deviceConnectStateEvent);
                lvDevices.ItemsSource = bluetoothLeService.Devices;
                bluetoothLeService.StartScan();
            }
        }

        /// <summary>
        /// Resets everything tied to the current device: the connected device, the selected sensor
        /// and its panel, the sensor list and the status label. Returning isConnectStatus to 0 lets
        /// the next connect click through.
        /// </summary>
        private void CleanConnectStatus() 
        {
            connectDevice = null;
            selectSenor = null;
            showSenorInfo(selectSenor);
            senors.Clear();
            isConnectStatus = 0;
            MainDeviceStatus.Content = "未连接";
        }

        /// <summary>
        /// Both services raise this handler; on Disconnected the page state is cleared and a
        /// message is shown, other states are ignored.
        /// </summary>
        private void BluetoothLeService_deviceConnectStateEvent(DeviceConnStatus state)
        {
            if (state == DeviceConnStatus.Disconnected) 
            {
                CleanConnectStatus();
                showMsg("蓝牙连接断开");
            }
        }

        /// <summary>
        /// Passes this channel's entry from each of the four per-channel arrays, plus the value, to
        /// UnitHelper; chIndex indexes them directly, and callers pass 0 to 3.
        /// </summary>
        private string GetUnitVal(int chIndex, double value)
        {
            return UnitHelper.GetUnitVal(senorXSW[chIndex], DefaultSenorDW[chIndex], unitState[chIndex], DefaultZLJSD[chIndex], value);
        }

        /// <summary>
        /// 串口数据
        /// </summary>
        /// <param name="data">接收到的数据</param>
        private void SerialService_receiveDataEvent(string data)
        {
            // Serial chunks can split a line anywhere, so text builds up here until the buffer
            // ends with a newline. Only then is it taken, cleared and handed to the UI thread as
            // whole lines, so text arriving later waits for its own newline.
            SerialData += data;
            if (SerialData.EndsWith("\n"))
            {
                string buffered = SerialData;
                SerialData = string.Empty;
                // The lambda reads the copy in buffered, so SerialData can be reset at once and
                // new chunks accumulate without touching the lines already queued.
                this.Dispatcher.InvokeAsync(() =>
                {

                    // Example: "A\n" has one newline and is passed on as "A". "A\nB\n" has two; it
                    // splits into "A", "B" and a trailing empty string, and the empty piece is
                    // skipped. A carriage return before a newline is not removed and stays in the
                    // line.
                    int lineCount = buffered.Count(f => f == '\n');
                    if (lineCount == 1)
                    {
                        string line = buffered.Replace("\n", string.Empty);
                        BluetoothLeService_receiveDataEvent(line);
                    }
                    else
                    {
                        string[] lines = buffered.Split('\n');
                        foreach (string line in lines)
                        {
                            if (!line.Equals(string.Empty))
                            {
                                BluetoothLeService_receiveDataEvent(line);
                            }
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Dispatches one complete line by the command type deviceControlHelper reads from it.
        /// Lines matching no branch are only logged by the trace at the top. It is reached through
        /// the dispatcher queue, so it writes labels and the chart directly.
        /// </summary>
        private void BluetoothLeService_receiveDataEvent(string data)
        {
            StringHelper.TraceLine(("Comm << " + data), true);
            int dataType = deviceControlHelper.GetDeviceCMDType(data);
            if (dataType == DeviceCMDType.GET_SEN) 
            {
                // A parsed sensor whose Id matches the current selection is chosen again so the
                // panel shows its fresh data. Each non-null reply is appended to senors, which
                // getSenors clears before asking again.
                SenorMDL senor = SenorMDLGenerator.GenerateMulSensor(data);
                if (selectSenor != null && senor != null && senor.Id == selectSenor.Id) 
                {
                    ChooseSenor(senor);
                }
                if (senor != null) 
                {
                    this.senors.Add(senor);
                }
            }
            else if (dataType == DeviceCMDType.GET_SEN_RAT)
            {
                // readDeviceCfg works as a one-shot flag: it is reset before the calibration
                // string is loaded, so later GET_SEN_RAT lines are ignored until something sets it
                // to 1 again.
                if (readDeviceCfg == 1)
                {
                    readDeviceCfg = 0;
                    //获取标定数据
                    KstringToData(deviceControlHelper.GetValDataString(data));
                }
            }
            else if (dataType == DeviceCMDType.ACK_SEN_BAS_SAV)
            {
                if (deviceControlHelper.GetBoolData(data))
                {
                    deviceControlHelper.StopCalMessage();
                    this.showMsg("传感器保存成功");
                    getSenors();
                }
                else
                {
                    this.showMsg("ACK_SEN_BAS_SAV:保存失败");
                }
            }
            else if (dataType == DeviceCMDType.FOECE_3H_MEAS || dataType == DeviceCMDType.SENSITIVITY_3H_MEAS)
            {
                // valData must split on '+' into exactly four values, the three channels and the
                // total at index 3. For example, "1.2+3.4+5.6+10.2" fills realDeviceVal[0..3] and
                // writes chCtrls[0], [2], [4] and [6]. Any other count is only logged.
                string valData = deviceControlHelper.GetValDataString(data);
                string[] strValues = valData.Split('+');
                if (strValues.Length == 4)
                {
                    for (int i = 0; i < 4; i++) 
                    {
                        if (isSensivityMode)
                        {
                            // 灵敏度
                            realDeviceVal[i] = StringHelper.toDouble(strValues[i], -1) * ADTOLMD;
                            chCtrls[(i * 2)].Content = StringHelper.toStringByDouble(realDeviceVal[i], 5);
                        }
                        else
                        {
                            // 测量力
                            realDeviceVal[i] = StringHelper.toDouble(strValues[i], this.senorXSW[i]);
                            // The total is formatted only when all three channels share one unit
                            // state; with mixed units its label is set to 0 rather than a sum over
                            // different units.
                            if (i == 3)
                            {
                                // 总和
                                if (unitState[0] == unitState[1] && unitState[1] == unitState[2])
                                    chCtrls[(i * 2)].Content = GetUnitVal(i, realDeviceVal[i]);
                                else
                                    chCtrls[(i * 2)].Content = 0;
                            }
                            else
                            {
                                chCtrls[(i * 2)].Content = GetUnitVal(i, realDeviceVal[i]);
                            }
                        }
                        // All four values are charted with the current time in both modes, and the
                        // plot is redrawn once after the loop.
                        this.Chart.addData(i, realDeviceVal[i], DateTime.Now, true, true);
                    }
                    this.plot.Refresh();
                }
                else
                {
                    StringHelper.TraceLine("Force3CH wrong data : " + data, true);
                }
            }
            else if (dataType == DeviceCMDType.CONCENTRICITY_MEAS)
            {
                string valData = deviceControlHelper.GetValDataString(data);
                string[] strValues = valData.Split('+');
                // Concentricity lines carry three values, which are shown with units but not
                // charted; any other count is logged as wrong data.
                if (strValues.Length == 3)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        realDeviceVal[i] = StringHelper.toDouble(strValues[i], this.senorXSW[i]);
                        chCtrls[(i * 2)].Content = GetUnitVal(i, realDeviceVal[i]);
                    }
                }
                else
                {
                    StringHelper.TraceLine("Force3CH wrong data : " + data, true);
                }
            }
            else if (dataType == DeviceCMDType.STD_MEAS)
            {
                // Single-channel AD reading. The raw value is kept in realAdVal for later zeroing,
                // and the distance from zeroAD is taken as a magnitude and scaled by the device
                // ratio. Example: raw 1050, zeroAD 1000 and ratio 0.02 give |50| × 0.02 = 1.0. A
                // load below getDeviceDataAcc is shown as 0.
                double adVal = deviceControlHelper.GetValData(data);
                this.realAdVal = adVal;
                realDeviceVal[0] = adVal - this.zeroAD;
                realDeviceVal[0] = Math.Abs(realDeviceVal[0]);
                double load = DeviceHelper.getDeviceRatio() * realDeviceVal[0];
                if (load < DeviceHelper.getDeviceDataAcc()) 
                {
                    load = 0;
                }
                this.lbRealLMD.Content = StringHelper.toStringByDouble(StringHelper.toDouble(load.ToString(), DeviceHelper.getDeviceDataBit()), DeviceHelper.getDeviceDataBit());
            }
            else if (dataType == DeviceCMDType.SAV_RATIO)
            {
                // The reply value is the text "true", the text "false" or a new sensor Id; only
                // the Id case goes on to save the sensor base info.
                this.newSenorId = deviceControlHelper.GetSenorId(data);
                if (this.newSenorId == "true")//是否保存成功
                {
                    this.showMsg("传感器标定成功");
                }
                else if (this.newSenorId == "false")
                {
                    this.showMsg("传感器标定失败");
                }
                else //说明保存成功并返回了ID
                {
                    // Blocks the UI thread for 200 ms before addSenorInfo sends the save command.
                    System.Threading.Thread.Sleep(200);
                    addSenorInfo(this.newSenorId);
                }
            }
            else if (dataType == DeviceCMDType.SET_ZERO)
            {
                // The new zero is realAdVal as last stored by the STD_MEAS branch, that is, the
                // most recent raw reading.
                this.zeroAD = this.realAdVal;
            }
            else if (dataType == DeviceCMDType.ACK_SEN_CFG_SAV)
            {
                // Same outcome as the base-save acknowledgement, but here getSenors is called
                // before StopCalMessage.
                if (deviceControlHelper.GetBoolData(data))
                {
                    getSenors();
                    deviceControlHelper.StopCalMessage();
                    this.showMsg("ACK_SEN_CFG_SAV:保存成功");
                }
                else
                {
                    this.showMsg("ACK_SEN_CFG_SAV:保存失败");
                }
            }
            else if (dataType == DeviceCMDType.SAV_SEN_BASE)
            {
                // Handled like ACK_SEN_BAS_SAV, including the same failure text.
                if (deviceControlHelper.GetBoolData(data))
                {
                    deviceControlHelper.StopCalMessage();
                    this.showMsg("传感器保存成功");
                    getSenors();
                }
                else
                {
                    this.showMsg("ACK_SEN_BAS_SAV:保存失败");
                }
            }else if(dataType == DeviceCMDType.BAT_LEV)
            {
                // Shows the number followed by a percent sign, e.g. 87 gives "87%".
                double dl = deviceControlHelper.GetValData(data);
                lbPower.Content = dl.ToString() + "%";
            }
        }


        /// <summary>
        /// Saves the selected sensor's CFG, or a new default SenorCfgMDL when nothing is selected.
        /// Being async void, callers cannot await it, and only a false result is reported to the
        /// user.
        /// </summary>
        private async void saveSenorCfg()
        {
            SenorCfgMDL mdl;
            if (this.selectSenor == null)
                mdl = new SenorCfgMDL();
            else
                mdl = selectSenor.CFG;
            bool status = await deviceControlHelper.SaveSensorCfgCMD(mdl);
            if (!status)
                MessageBox.Show("saveSenorCfg:失败");
        }

        private async void getSenors() 
        {
            // The list is cleared before the find command goes out, because replies come back
            // asynchronously as GET_SEN lines and get appended, some maybe during the await.
            this.senors.Clear();
            bool status = await deviceControlHelper.SendFindSensorCmd();
            if (!status) 
            {
                MessageBox.Show("传感器获取失败");
            }
            else 
            {
                // After a successful send the selection is dropped, so GET_SEN replies handled
                // from here on no longer re-choose a sensor.
                selectSenor = null;
            }
        }

     

        /// <summary>
        /// Connect handler. It returns at once while an attempt is in progress (isConnectStatus 1).
        /// A selected Bluetooth device that is not already connected takes priority over a selected
        /// serial port. With neither selected, only the load-cell chooser is hidden.
        /// </summary>
        private async void  Border_MouseDown_1(object sender, MouseButtonEventArgs e)
        {

            if (isConnectStatus == 1) return;

            DeviceMDL device = lvDevices.SelectedItem as DeviceMDL;
            SerialMDL serial = lvSerials.SelectedItem as SerialMDL;
            if(device!= null && (connectDevice == null || connectDevice.Id != device.Id))
            {
                // 先关闭串口
                if(serialService.GetConnectStatus() == DeviceConnStatus.Connected)
                {
                    CleanConnectStatus();
                    serialService.DisConnect();
                }
                // 再进行蓝牙连接
                MainDeviceStatus.Content = "正在连接...";
                // While the value is 1, further clicks return early; the attempt ends with 2 on
                // success or 0 on failure.
                isConnectStatus = 1;
                try
                {
                    bool connectStatu = await bluetoothLeService.Connect(device.Id);
                    if (connectStatu)
                    {
                        // Commands go over Bluetooth from here on. DeviceHelper.mCurDeviceName is
                        // set before changeCmdForNewDev is called.
                        deviceControlHelper.SetService(bluetoothLeService);
                        isConnectStatus = 2;
                        connectDevice = device;

                        ConnectDeviceName.Content = connectDevice.Name;
                        device.AppConnected = true;

                        DeviceHelper.mCurDeviceName = connectDevice.Name;
                        DeviceHelper.changeCmdForNewDev();

                        // 连接成功后，发送停止测量
                        await deviceControlHelper.StopCalMessage();

                        //找到这个设备上安装的传感器
                        getSenors();
                        // getSenors is not awaited, so the status shows connected while sensor
                        // replies may still be arriving.
                        MainDeviceStatus.Content = "已连接";

                        sensorChoose.Visibility = Visibility.Visible;
                        loadCellChoose.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        isConnectStatus = 0;
                        device.AppConnected = false;
                        MainDeviceStatus.Content = "未连接";
                        MessageBox.Show("连接失败");
                    }
                }
                catch (Exception ex)
                {
                    // An exception from Connect or from the follow-up commands resets the same
                    // state as a false result.
                    isConnectStatus = 0;
                    device.AppConnected = false;
                    MainDeviceStatus.Content = "未连接";
                    MessageBox.Show("连接失败");
                }
            }
            else if(serial!= null)
            {
                // The serial branch always clears page state and closes the serial port first,
                // even when the same port is chosen again. It then blocks the UI thread for 700 ms
                // before reopening.
                CleanConnectStatus();
                serialService.DisConnect();

                System.Threading.Thread.Sleep(700);

                connectSerial.Port = serial.Port;
                // The connection string is port and baud joined by a colon, e.g. "COM3:115200".
                // Only Port comes from the selection; Baud and Name are taken from connectSerial.
                bool connectStatu = await serialService.Connect(connectSerial.Port + ":" + connectSerial.Baud);
                if (connectStatu)
                {
                    deviceControlHelper.SetService(serialService);
                    isConnectStatus = 2;
                    ConnectDeviceName.Content = connectSerial.Name;

                    DeviceHelper.mCurDeviceName = connectSerial.Name;
                    DeviceHelper.changeCmdForNewDev();

                    // 连接成功后，发送停止测量
                    await deviceControlHelper.StopCalMessage();

                    //找到这个设备上安装的传感器
                    getSenors();
                    MainDeviceStatus.Content = "已连接";

                    sensorChoose.Visibility = Visibility.Visible;
                    loadCellChoose.Visibility = Visibility.Hidden;
                }
                else
                {
                    // Failure resets the status only; unlike the Bluetooth branch, there is no
                    // AppConnected flag to clear.
                    isConnectStatus = 0;
                    MainDeviceStatus.Content = "未连接";
                    MessageBox.Show("连接失败");
                }
            }
            else
            {
                loadCellChoose.Visibility = Visibility.Hidden;
            }
        }


        /// <summary>
        /// Runs after a SAV_RATIO reply carries a new Id. It fills the selected sensor from the
        /// main sensor form, assigns the Id and today's date in a year-month-day form, then sends
        /// the base-info save; both save acknowledgement branches call getSenors on success.
        /// Nothing happens when no sensor is selected.
        /// </summary>
        private async void addSenorInfo(string id)
        {
            if (this.selectSenor != null) 
            {
                getMainSenorInfo(this.selectSenor);
                selectSenor.Id = id;
                selectSenor.BCBDRQ = DateTime.Now.ToString("yyyy年MM月dd日");

                await deviceControlHelper.SaveSensorBaseCmd(selectSenor);
            }
        }


        #region 密码验证方法
        /// <summary>
        /// The prompt is hidden in every case, and passwordState picks the action. With 1 it calls
        /// delSenor. With 2 it calls endSenorJianDing and checks labelButton. With 3 it hides
        /// sensorChoose, checks labelButton and builds the table with createBiaoTable from the
        /// range text and getPointVal. Any other value does nothing.
        /// </summary>
        private void PasswordOkEvent(object sender, MouseButtonEventArgs e)
        {
            checkedPassword.Visibility = Visibility.Hidden;
            // PasswordBox.Password is never null, so a missing UnlockPassword setting, read as
            // null, matches no input.
            if (txtPassword.Password == System.Configuration.ConfigurationManager.AppSettings["UnlockPassword"])
            {
                if (passwordState == 1)
                {
                    delSenor();
                }else if(passwordState == 2)
                {
                    endSenorJianDing();
                    labelButton.IsChecked = true;
                }
                else if (passwordState == 3)
                {
                    sensorChoose.Visibility = Visibility.Hidden;
                    
                    labelButton.IsChecked = true;
                    int lc = StringHelper.toInt(tbMainSenorLC.Text);
                    int BDResultNum = StringHelper.toInt(tbMainSenorBDDS_0.Text);
                    showBiaoMainSenorInfo(selectSenor);
                    createBiaoTable(lc,getPointVal());
                    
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
        #endregion


        #region 清零
        /// <summary>
        /// Each zero button sends SetCHZero with its 0-based channel index. On success it shows
        /// "--" in that channel's value label until the next reading overwrites it.
        /// </summary>
        private async void bSetZeroEvent1(object sender, MouseButtonEventArgs e)
        {
            bool status = await deviceControlHelper.SetCHZero(0);
            if (status)
            {
                lbCH1Val.Content = "--";
            }
            else
            {
                showMsg("清零失败");
            }
        }

        private async void bSetZeroEvent2(object sender, MouseButtonEventArgs e)
        {
            bool status = await deviceControlHelper.SetCHZero(1);
            if (status)
            {
                lbCH2Val.Content = "--";
            }
            else
            {
                showMsg("清零失败");
            }
        }

        private async void bSetZeroEvent3(object sender, MouseButtonEventArgs e)
        {
            bool status = await deviceControlHelper.SetCHZero(2);
            if (status)
            {
                lbCH3Val.Content = "--";
            }
            else
            {
                showMsg("清零失败");
            }
        }

        /// <summary>
        /// 标定 零值设定
        /// </summary>
        private async void bSetADZeroEvent(object sender, MouseButtonEventArgs e)
        {
            // Unlike the SET_ZERO reply path, this sets the zero locally from the last raw reading
            // and sends nothing to the device.
            zeroAD = this.realAdVal;
        }
        #endregion

        #region Curve飞线
#pragma warning disable CA1416 // 验证平台兼容性
        private void newPoint(object sender, EventArgs e)
        {
            // x is fixed at 70 and y is random from 30 to 199, because the upper bound of
            // Random.Next is exclusive.
            Point p = new Point(70, new Random().Next(30, 200));
            AddCurvePoint(p);
        }
#pragma warning restore CA1416 // 验证平台兼容性

        #endregion

        #region 头部最小化 关闭
        private void mini_MouseEnter(object sender, MouseEventArgs e)
        {
            mouseOverMini.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Minimizes the Window that is this page's direct Parent.
        /// </summary>
        private void normalMini_MouseDown(object sender, MouseButtonEventArgs e)
        {
            (this.Parent as Window).WindowState = WindowState.Minimized;
        }

        private void close_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The hosting Window closes only after the user confirms with OK.
            MessageBoxResult r = MessageBox.Show("确定关闭程序", "提示", MessageBoxButton.OKCancel, MessageBoxImage.Question);
            if (r == MessageBoxResult.OK)
            {
                (this.Parent as Window).Close();
            }
                
        }
        #endregion

        #region 更改单位
        //转换单位事件
        private void bChangeUnitEvent(object sender, MouseButtonEventArgs e)
        {
        }
        #endregion


        #region 首页动效

        private void Border_MouseEnter(object sender, MouseEventArgs e)
        {
            Border b = sender as Border;
            // Hover highlight; Border_MouseLeave puts the background back to white.
            b.Background = (Brush)new System.Windows.Media.BrushConverter().ConvertFromString("#CEE5FF");
        }

        private void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            Border b = sender as Border;
            b.Background = (Brush)new System.Windows.Media.BrushConverter().ConvertFromString("#FFFFFF");
        }
        #endregion

        #region 查看曲线
        private void AddCurvePoint(Point dataPoint)
        {
        }

        private void DrawCurve()
        {
        }
        #endregion

        #region 页面切换
        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            loadCellChoose.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Hides the sensor chooser. When a sensor is selected, it calls startSenorJianDing unless
        /// the label tab is checked or auto mode is on.
        /// </summary>
        private void Border_MouseDown_2(object sender, MouseButtonEventArgs e)
        {
            sensorChoose.Visibility = Visibility.Hidden;
            if (selectSenor != null)
            {
                if (!(labelButton.IsChecked ?? false) && !autoRun)
                {
                    startSenorJianDing();
                }
            }
        }

        /// <summary>
        /// While isJian is set the user must confirm first; the chooser reappears only after
        /// endSenorJianDing has run.
        /// </summary>
        private void Border_MouseDown_3(object sender, MouseButtonEventArgs e)
        {
            if (isJian)
            {
                MessageBoxResult r = MessageBox.Show("系统正在检定状态,是否退出检定", "提示", MessageBoxButton.OKCancel, MessageBoxImage.Question);
                if (r == MessageBoxResult.OK)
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

        /// <summary>
        /// Every child of radioButtonSp must be a RadioButton, since foreach casts each one. Each
        /// gets both the preview mouse-down guard and the Checked handler.
        /// </summary>
        private void addIsChecked()
        {
            foreach (RadioButton b in radioButtonSp.Children)
            {
                b.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(Item_PreviewMouseLeftButtonDown);
                b.Checked += new RoutedEventHandler(radioButtonChecked);
            }
        }

        /// <summary>
        /// Runs on preview mouse-down, before the button becomes checked. Setting e.Handled cancels
        /// the click when the user declines to leave the isBiao or isJian state, so
        /// radioButtonChecked does not run for that click.
        /// </summary>
        private void Item_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            RadioButton b = sender as RadioButton;
            if ("normalButton".Equals(b.Name.ToString()))
            {
                if (isBiao)
                {
                    MessageBoxResult r = MessageBox.Show("系统正在标定状态,是否退出标定", "提示", MessageBoxButton.OKCancel, MessageBoxImage.Question);
                    if (r == MessageBoxResult.OK)
                    {
                        endSenorBiaoDing();
                        normalButton.IsChecked = true;
                        
                    }
                    else
                    {
                        e.Handled = true;
                        return;
                    }
                }
            }
            if ("curveButton".Equals(b.Name.ToString()))
            {
                if (isBiao)
                {
                    MessageBoxResult r = MessageBox.Show("系统正在标定状态,是否退出标定", "提示", MessageBoxButton.OKCancel, MessageBoxImage.Question);
                    if (r == MessageBoxResult.OK)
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
            if ("labelButton".Equals(b.Name.ToString()))
            {
                if (isJian)
                {
                    MessageBoxResult r = MessageBox.Show("系统正在检定状态,是否退出检定", "提示", MessageBoxButton.OKCancel, MessageBoxImage.Question);
                    if (r == MessageBoxResult.OK)
                    {
                        endSenorJianDing();
                        sensorChoose.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        e.Handled = true;
                        return ;
                    }
                }
                else
                {
                    // Outside isJian, choosing the label tab still calls endSenorJianDing and
                    // shows the sensor chooser.
                    endSenorJianDing();
                    sensorChoose.Visibility = Visibility.Visible;
                }
            }
        }
        /// <summary>
        /// Shows the panels for the chosen button by name and sets formState to 1, 2 or 3 before
        /// showPanel runs. The label branch leaves normalBottom as it was.
        /// </summary>
        void radioButtonChecked(object sender, RoutedEventArgs e)
        {
            RadioButton b = sender as RadioButton;
            if ("normalButton".Equals(b.Name.ToString()))
            {
                normalShow.Visibility = Visibility.Visible;
                normalBottom.Visibility = Visibility.Visible;
                curveBottom.Visibility = Visibility.Hidden;
                lableShow.Visibility = Visibility.Hidden;
                formState = 1;
            }
            if ("curveButton".Equals(b.Name.ToString()))
            {
                normalShow.Visibility = Visibility.Visible;
                normalBottom.Visibility = Visibility.Hidden;
                curveBottom.Visibility = Visibility.Visible;
                lableShow.Visibility = Visibility.Hidden;
                formState = 2;
            }
            if ("labelButton".Equals(b.Name.ToString()))
            {
                normalShow.Visibility = Visibility.Hidden;
                curveBottom.Visibility = Visibility.Hidden;
                lableShow.Visibility = Visibility.Visible;
                formState = 3;

            }
            showPanel();
        }
        #endregion

        /// <summary>
        /// Copies the header fields and a 10-row grid from normalRecord into the export model. Row
        /// r reads tbBiaoJD r, the text box inside bJianFH r, and cells bJian r_1 to r_6 in that
        /// order into YQSZ1, YQSZ2, YQSZ3, JPZ, XDWC and CFXWC. isZheng is passed straight to the
        /// exporter.
        /// </summary>
        private void exportJianOrZheng(bool isZheng)
        {
            ExportDataMDL data = new ExportDataMDL();
            data.CCBH = tbCGCCBH.Text.ToString();
            data.KHMC = tbCGKHMC.Text.ToString();
            data.YQMC = tbCGYQMC.Text.ToString();
            data.DJH = tbCGDJH.Text.ToString();
            data.XH = tbCGXH.Text.ToString();
            data.LC = tbCGLC.Text.ToString();
            data.SCCJ = tbCGSCCJ.Text.ToString();
            data.CCYJ = CBCGCCYJ.Text.ToString();
            data.CCDD = tbCGCCDD.Text.ToString();
            data.WD = tbCGWD.Text.ToString();
            data.SD = tbCGSD.Text.ToString();
            data.JDRQ = tbCGJDRQ.Text.ToString();
            data.MainSenorJDY = tbMainSenorJDY.Text.ToString();
            data.MainSenorHYY = tbMainSenorHYY.Text.ToString();
            data.JianLDXDWC = tbJianLDXDWC.Text.ToString();
            data.JianLDPY = tbJianLDPY.Text.ToString();
            data.MainSenorMJ = tbMainSenorMJ.Text.ToString();
            data.MainSenorName = lbMainSenorName.Content.ToString();
            data.MainSenorLC = lbMainSenorLC.Content.ToString();
            data.MainSenorBH = lbMainSenorBH.Content.ToString();
            data.MainSenorXH = lbMainSenorXH.Content.ToString();
            data.MainSenorZSYXRQ = lbMainSenorZSYXRQ.Content.ToString();
            data.MainSenorJSZB = lbMainSenorJSZB.Content.ToString();

            List<JDData> jDatas = new List<JDData>();
            for (int r = 1; r <= 10; r++)
            {
                JDData jdData = new JDData();
                // Controls are looked up by name, e.g. row 3 uses tbBiaoJD3, bJianFH3 and bJian3_1
                // to bJian3_6, so renaming them in XAML breaks this lookup.
                TextBox tbJD = UIHelper.FindChild<TextBox>(normalRecord, "tbBiaoJD" + r.ToString());
                jdData.JDD = tbJD.Text;
                Border bj = UIHelper.FindChild<Border>(normalRecord, "bJianFH" + r.ToString());
                TextBox tbLL = GetBiaoTextBox(bj);
                jdData.LLZH = tbLL.Text;

                for (int c = 1; c <= 6; c++)
                {
                    Border b = UIHelper.FindChild<Border>(normalRecord, "bJian" + r.ToString() + "_" + c.ToString());
                    TextBox t = b.Child as TextBox;
                    if (c == 1)
                    {
                        jdData.YQSZ1 = t.Text;
                    }
                    else if (c == 2)
                    {
                        jdData.YQSZ2 = t.Text;
                    }
                    else if (c == 3)
                    {
                        jdData.YQSZ3 = t.Text;
                    }
                    else if (c == 4)
                    {
                        jdData.JPZ = t.Text;
                    }
                    else if (c == 5)
                    {
                        jdData.XDWC = t.Text;
                    }
                    else if (c == 6)
                    {
                        jdData.CFXWC = t.Text;
                    }
                }
                jDatas.Add(jdData);

            }
            ExportXlsHelper.Export3CHJianData(data, jDatas,isZheng);
        }
        private void bJianRecordExportxls_Event(object sender, MouseButtonEventArgs e)
        {
            exportJianOrZheng(false);
        }

        /// <summary>
        /// Exports 11 rows from tableBiao. Each row holds the point text and cells bBiao r_1 to r_4
        /// as YQSZ1 to YQSZ3 and JPZ, alongside the main sensor info dated today.
        /// </summary>
        private void ExportBiaoXlsEvent(object sender, MouseButtonEventArgs e)
        {
            SenorMDL mdl = new SenorMDL();
            getMainSenorInfo(mdl);
            mdl.BCBDRQ = DateTime.Now.ToString("yyyy年MM月dd日");
            mdl.initDic();
            List<BDData> biaoData = new List<BDData>();
            for (int r = 1; r <= 11; r++)
            {
                BDData bdData = new BDData();
                TextBox tbJD = UIHelper.FindChild<TextBox>(tableBiao, "tbMainBiaoBDD" + r.ToString());
                bdData.BDD = tbJD.Text;
                Border b = UIHelper.FindChild<Border>(tableBiao, "bBiao" + r.ToString() + "_1");
                TextBox t = b.Child as TextBox;
                bdData.YQSZ1 = t.Text;
                b = UIHelper.FindChild<Border>(tableBiao, "bBiao" + r.ToString() + "_2");
                t = b.Child as TextBox;
                bdData.YQSZ2 = t.Text;
                b = UIHelper.FindChild<Border>(tableBiao, "bBiao" + r.ToString() + "_3");
                t = b.Child as TextBox;
                bdData.YQSZ3 = t.Text;
                b = UIHelper.FindChild<Border>(tableBiao, "bBiao" + r.ToString() + "_4");
                t = b.Child as TextBox;
                bdData.JPZ = t.Text;
                biaoData.Add(bdData);
            }
            ExportXlsHelper.ExportBiaoData(mdl,biaoData, null, true);
        }

        /// <summary>
        /// After a template is chosen, the point column is filled from the template's point list.
        /// When the template gives a positive MJ, the MJ text box and each row's load are set as
        /// point × MJ / 10; e.g. point 20 with MJ 5 gives 10. Rows without matching controls are
        /// skipped by the null checks.
        /// </summary>
        private void bJianSelectExportxls_Event(object sender, MouseButtonEventArgs e)
        {
            if (ExportXlsHelper.Select3CHJianTemplate())
            {
                double mj = ExportXlsHelper.Get3CHJianMJ();
                if (mj > 0)            
                    tbMainSenorMJ.Text = mj.ToString();
                this.JCDZList = ExportXlsHelper.Get3CHJianJCDList();
                //获取结果
                for (int i = 0; i < this.JCDZList.Count; i++)
                {
                    TextBox tbL = UIHelper.FindChild<TextBox>(normalRecord, "tbBiaoJD" + (i + 1).ToString());
                    if(tbL != null)
                        tbL.Text = this.JCDZList[i].ToString();
                    if (mj > 0)//计算理论值
                    {
                        Border bj = UIHelper.FindChild<Border>(normalRecord, "bJianFH" + (i + 1).ToString());
                        TextBox tbLL = GetBiaoTextBox(bj);
                        if (tbLL != null)
                        {
                            tbLL.Text = (this.JCDZList[i] * mj / 10).ToString();
                        }
                    }

                }
            }
        }

        private void bZhengRecordExportxls_Event(object sender, MouseButtonEventArgs e)
        {
            // Same export as the Jian record, with isZheng true.
            exportJianOrZheng(true);
        }

        private void bZhengSelectExportxls_Event(object sender, MouseButtonEventArgs e)
        {
            ExportXlsHelper.Select3CHZhengTemplate();
        }

        /// <summary>
        /// 设置单位
        /// </summary>
        /// <param name="unit"></param>
        /// <param name="unitIndex"></param>
        private void setUnitState(string unit,int unitIndex)
        {
            // unitIndex 0 to 2 is a channel and 3 is the total. The label array alternates value
            // and unit, so index 1 writes the unit to labels[3] (lbCH2Unit) and the reformatted
            // current value to labels[2] (lbCH2Val).
            if (unitIndex > 3 || unitIndex < 0)
                return;
            unitState[unitIndex] = UnitHelper.getUnitState(unit);
            Label[] labels = { lbCH1Val, lbCH1Unit, lbCH2Val, lbCH2Unit, lbCH3Val, lbCH3Unit, lbTotalVal, lbTotalUnit };
            labels[unitIndex * 2 + 1].Content = unit;
            labels[unitIndex * 2].Content = GetUnitVal(unitIndex, realDeviceVal[unitIndex]);
        }


        /// <summary>
        /// Handles mode indexes 0 to 3, which map to table tabs 0, 1, 1 and 2. Auto mode (1) needs
        /// a Wi-Fi connection; it calls endSenorJianDing and starts the socket connect thread if
        /// not yet connected. Without Wi-Fi, autoRun and the panels stay as before while the combo
        /// shows the new index.
        /// </summary>
        private void runMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox b = sender as ComboBox;
            switch (b.SelectedIndex)
            {
                case 0:
                    // 测试模式
                    autoRun = false;
                    holdTimePanel.Visibility = Visibility.Hidden;
                    bReleasePress.Visibility = Visibility.Collapsed;
                    recordType.Visibility = Visibility.Hidden;
                    switchTableTab(0);
                    break;
                case 1:
                    // 自动模式
                    if (wifiHelper.isWifiConnect())
                    {
                        autoRun = true;
                        endSenorJianDing();
                        holdTimePanel.Visibility = Visibility.Visible;
                        bReleasePress.Visibility = Visibility.Visible;
                        recordType.Visibility = Visibility.Hidden;
                        // 自动建立链接
                        if (!socketHelper.isConnect()) socketHelper.StartConnectThread();
                        switchTableTab(1);
                    }
                    else
                    {
                        MessageBox.Show("请先连接Wifi:ForceCALLETOR");
                    }
                    break;
                case 2:
                    // 灵敏度模式
                    autoRun = false;
                    holdTimePanel.Visibility = Visibility.Hidden;
                    bReleasePress.Visibility = Visibility.Collapsed;
                    recordType.Visibility = Visibility.Visible;
                    switchTableTab(1);
                    break;
                case 3:
                    // 同心度模式
                    autoRun = false;
                    holdTimePanel.Visibility = Visibility.Hidden;
                    bReleasePress.Visibility = Visibility.Collapsed;
                    recordType.Visibility = Visibility.Hidden;
                    switchTableTab(2);
                    break;
            }
        }

        private void UnitSel1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox b = sender as ComboBox;
            // A null selection is ignored; otherwise the selected string becomes channel 0's unit.
            // The other two selectors do the same for channels 1 and 2.
            if (b.SelectedValue != null)
            {
                setUnitState(b.SelectedValue as string, 0);
            }
        }

        private void UnitSel2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox b = sender as ComboBox;
            if (b.SelectedValue != null)
            {
                setUnitState(b.SelectedValue as string, 1);
            }
        }

        private void UnitSel3_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox b = sender as ComboBox;
            if (b.SelectedValue != null)
            {
                setUnitState(b.SelectedValue as string, 2);
            }
        }

        private void Border_MouseDown_4(object sender, MouseButtonEventArgs e)
        {
            // Both borders just close the password prompt without acting on it.
            checkedPassword.Visibility = Visibility.Hidden;
        }

        private void Border_MouseDown_5(object sender, MouseButtonEventArgs e)
        {
            checkedPassword.Visibility = Visibility.Hidden;
        }

        private void Border_MouseEnter_1(object sender, MouseEventArgs e)
        {
        }

        private void Border_MouseEnter_2(object sender, MouseEventArgs e)
        {
            Border b = sender as Border;
            // Grey hover background; no handler here restores it.
            b.Background = (Brush)new System.Windows.Media.BrushConverter().ConvertFromString("#CCCCCC");
        }
    }
}
