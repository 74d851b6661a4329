/*
 * Builds the sensor calibration tables and moves sensor data between the page's controls and
 * SenorMDL objects. It also converts force and torque readings into the selected display unit, and
 * wires the serial and Bluetooth services to this page. createBiaoTable and createJianTable turn a
 * capacity and a point count into load values; getPointVal supplies the count from the radio
 * buttons. MainWindow_Loaded starts the serial service before the Bluetooth service and builds the
 * view once. Incoming text from both links is buffered into whole lines and then handed on to the
 * UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using log4net;
using DaltaRen.Model;
using ScottPlot;
using static DaltaRen.DeviceControlHelper;
using Brushes = System.Windows.Media.Brushes;
using CheckBox = System.Windows.Controls.CheckBox;
using Timer = System.Timers.Timer;
using System.Runtime.CompilerServices;
using System.Windows.Media.Animation;

namespace DaltaRen
{
    public partial class SmartForceWindow : Page
    {

        /// <summary>
        /// 根据力值，力值精度创建表格上的数据
        /// </summary>
        void createBiaoTable(int lc, int point)
        {
            // Only counts from 1 to 10 are built, which gives at most 11 points counting zero and
            // matches the eleven tbMainBiaoBDD boxes. A count of 0, such as the one getPointVal
            // returns when no option is checked, leaves the table and BDDZList untouched.
            if (point <= 0 || point > 10)
            {
                return;
            }

            // currPoint is recorded before any box is cleared, so it always matches the table
            // being built.
            currPoint = point;
            tbMainBiaoBDD1.Text = "";
            tbMainBiaoBDD2.Text = "";
            tbMainBiaoBDD3.Text = "";
            tbMainBiaoBDD4.Text = "";
            tbMainBiaoBDD5.Text = "";
            tbMainBiaoBDD6.Text = "";
            tbMainBiaoBDD7.Text = "";
            tbMainBiaoBDD8.Text = "";
            tbMainBiaoBDD9.Text = "";
            tbMainBiaoBDD10.Text = "";
            tbMainBiaoBDD11.Text = "";
            // BDDZList is rebuilt in step with the boxes, so index i of the list holds the load
            // shown in tbMainBiaoBDD(i+1).
            BDDZList.Clear();

            double[] ratios = null;
            // The 5, 8 and 10 point sets are fixed. The eight-point set jumps from 0.6 to 0.8, so
            // it has nine entries including zero.
            if (point == 5)
            {
                ratios = new double[] { 0, 0.2, 0.4, 0.6, 0.8, 1 };
            }
            else if (point == 8)
            {
                ratios = new double[] { 0, 0.10, 0.20, 0.30, 0.40, 0.50, 0.60, 0.80, 1 };
            }
            else if (point == 10)
            {
                ratios = new double[] { 0, 0.1, 0.2, 0.3, 0.4, 0.5, 0.6, 0.7, 0.8, 0.9, 1 };
            }
            else
            {
                List<double> ratioList = new List<double>();
                ratioList.Add(0);
                // The step is rounded to two decimals, and the last point is forced to exactly 1
                // so the table always ends at full capacity. Example: point 3 gives step 0.33 and
                // ratios 0, 0.33, 0.66, 1; point 7 gives step 0.14 and ratios 0, 0.14, …, 0.84, 1.
                double step = Math.Round(1.0 / point, 2);
                for (int i = 1; i <= point; i++)
                {
                    if (i == point)
                    {
                        ratioList.Add(1);
                    }
                    else
                    {
                        ratioList.Add(step * i);
                    }
                }
                ratios = ratioList.ToArray();
            }

            if (ratios != null)
            {
                for (int i = 0; i < ratios.Length; i++)
                {
                    // Boxes are looked up by name inside tableBiao. A box that is not found is
                    // skipped, and its load is then also left out of BDDZList.
                    TextBox pointBox = UIHelper.FindChild<TextBox>(tableBiao, "tbMainBiaoBDD" + (i + 1));
                    if (pointBox != null)
                    {
                        // The capacity is an int, so lc * ratios[i] is a double. The rounded steps
                        // can therefore show fractional loads, such as 100 * 0.33 = 33.
                        pointBox.Text = (lc * ratios[i]).ToString();
                        BDDZList.Add((lc * ratios[i]));
                    }
                }
            }

        }

        /// <summary>
        /// Builds the same load points as createBiaoTable but without the zero point, so this table
        /// has ten boxes and the ratio at index i fills tbBiaoJD(i+1). currPoint stays the
        /// calibration table's count.
        /// </summary>
        void createJianTable(int lc, int point)
        {
            // Uses the same 1 to 10 range as createBiaoTable, so all ten tbBiaoJD boxes can be
            // filled when the count is 10.
            if (point <= 0 || point > 10)
            {
                return;
            }

            tbBiaoJD1.Text = "";
            tbBiaoJD2.Text = "";
            tbBiaoJD3.Text = "";
            tbBiaoJD4.Text = "";
            tbBiaoJD5.Text = "";
            tbBiaoJD6.Text = "";
            tbBiaoJD7.Text = "";
            tbBiaoJD8.Text = "";
            tbBiaoJD9.Text = "";
            tbBiaoJD10.Text = "";

            double[] ratios = null;
            if (point == 5)
            {
                ratios = new double[] { 0.2, 0.4, 0.6, 0.8, 1 };
            }
            else if (point == 8)
            {
                ratios = new double[] { 0.10, 0.20, 0.30, 0.40, 0.50, 0.60, 0.80, 1 };
            }
            else if (point == 10)
            {
                ratios = new double[] { 0.1, 0.2, 0.3, 0.4, 0.5, 0.6, 0.7, 0.8, 0.9, 1 };
            }
            else
            {
                List<double> ratioList = new List<double>();
                // Each point is the same as in createBiaoTable but without the leading zero. Point
                // 3 therefore yields 0.33, 0.66, 1.
                double step = Math.Round(1.0 / point, 2);
                for (int i = 1; i <= point; i++)
                {
                    if (i == point)
                    {
                        ratioList.Add(1);
                    }
                    else
                    {
                        ratioList.Add(step * i);
                    }
                }
                ratios = ratioList.ToArray();
            }

            if (ratios != null)
            {
                for (int i = 0; i < ratios.Length; i++)
                {
                    // Boxes are searched inside normalRecord, not tableBiao, and no load list is
                    // kept for this table.
                    TextBox pointBox = UIHelper.FindChild<TextBox>(normalRecord, "tbBiaoJD" + (i + 1));
                    if (pointBox != null)
                    {
                        pointBox.Text = (lc * ratios[i]).ToString();
                    }
                }
            }
        }


        /// <summary>
        /// Fills the calibration page from a sensor model. ZLXS goes to both the tbMainZLXS and
        /// tbMainSenorZLXS boxes. An XSW outside "1" to "4" leaves the precision radio buttons as
        /// they were.
        /// </summary>
        void showBiaoMainSenorInfo(SenorMDL senorMDL)
        {
            tbMainZLXS.Text = senorMDL.ZLXS;
            tbMainSenorZLXS.Text = senorMDL.ZLXS;
            tbMainSenorLC.Text = senorMDL.LC;
            tbMainSenorBH.Text = senorMDL.BH;
            tbMainSenorXH.Text = senorMDL.XH;
            tbMainSenorBDXSAY.Text = senorMDL.BDXSAY;
            tbMainSenorBDXSBY.Text = senorMDL.BDXSBY;
            tbMainSenorBDXSAL.Text = senorMDL.BDXSAL;
            tbMainSenorBDXSBL.Text = senorMDL.BDXSBL;

            UnitHelper.checkUnitButton(bdMainUnitPanel, senorMDL.DW);

            if (senorMDL.XSW == "1")
            {
                rbgSenorXSW_1.IsChecked = true;
            }
            else if (senorMDL.XSW == "2")
            {
                rbgSenorXSW_2.IsChecked = true;
            }
            else if (senorMDL.XSW == "3")
            {
                rbgSenorXSW_3.IsChecked = true;
            }
            else if (senorMDL.XSW == "4")
            {
                rbgSenorXSW_4.IsChecked = true;
            }


        }
        /// <summary>
        /// Reads back only ZLXS, LC, BH, XH, the precision and the unit from the calibration page;
        /// the BDXS boxes are not copied. When no precision button is checked, XSW falls back to
        /// "1".
        /// </summary>
        void getMainSenorInfo(SenorMDL senorMDL)
        {
            senorMDL.ZLXS = tbMainSenorZLXS.Text;
            senorMDL.LC = tbMainSenorLC.Text;
            senorMDL.BH = tbMainSenorBH.Text;
            senorMDL.XH = tbMainSenorXH.Text;

            if (rbgSenorXSW_1.IsChecked.GetValueOrDefault())
            {
                senorMDL.XSW = "1";
            }
            else if (rbgSenorXSW_2.IsChecked.GetValueOrDefault())
            {
                senorMDL.XSW = "2";
            }
            else if (rbgSenorXSW_3.IsChecked.GetValueOrDefault())
            {
                senorMDL.XSW = "3";
            }
            else if (rbgSenorXSW_4.IsChecked.GetValueOrDefault())
            {
                senorMDL.XSW = "4";
            }
            else
            {
                senorMDL.XSW = "1";
            }


            senorMDL.DW = UnitHelper.getSelUnit(bdMainUnitPanel);
        }

        /// <summary>
        /// Replaces the buttons in UnitPanel with one radio button per unit in the same group as
        /// the given unit. Every button shares the rbgMainUnit_Checked click handler. When the
        /// helper returns null, the existing buttons stay.
        /// </summary>
        void addUnitGroupButton(string unit)
        {
            string[] units = UnitHelper.getUnitsFromUnit(unit);
            if (units != null)
            {
                // The old buttons are cleared only after a unit list is found, so an unknown unit
                // keeps the previous choices.
                UnitPanel.Children.Clear();
                for (int i = 0; i < units.Length; i++)
                {
                    RadioButton button = new RadioButton();
                    button.Content = units[i];
                    button.Name = "rbgMainUnit_" + units[i];
                    button.Click += rbgMainUnit_Checked;
                    UnitPanel.Children.Add(button);
                }
            }
        }

        /// <summary>
        /// Shows a sensor on the settings page, the device header labels and the main calibration
        /// labels. With null, every text box and label is blanked, but the unit buttons, precision
        /// radios and tbCGJDRQ keep their values.
        /// </summary>
        void showSenorInfo(SenorMDL senorMDL)
        {
            if (senorMDL != null)
            {
                tbSenorXH.Text = senorMDL.XH;
                tbSenorLC.Text = senorMDL.LC;
                tbSenorBH.Text = senorMDL.BH;
                tbSenorSCCJ.Text = senorMDL.SCCJ;
                tbSenorZSH.Text = senorMDL.ZSH;
                tbSenorJSZB.Text = senorMDL.JSZB;
                tbSenorZLXS.Text = senorMDL.ZLXS;
                tbSenorZSYXRQ.Text = senorMDL.ZSYXRQ;
                tbSenorBDXSAY.Text = senorMDL.BDXSAY;
                tbSenorBDXSBY.Text = senorMDL.BDXSBY;
                tbSenorBDXSAL.Text = senorMDL.BDXSAL;
                tbSenorBDXSBL.Text = senorMDL.BDXSBL;

                MainSenorBH.Content = senorMDL.BH;
                MainSenorXH.Content = senorMDL.XH;
                // The capacity label joins LC and DW with no separator. For example, "500" and "N"
                // show as "500N".
                MainSenorLC.Content = senorMDL.LC + senorMDL.DW;
                MainSenorJSZB.Content = senorMDL.JSZB;


                // Rebuilds the unit buttons before checkUnitButton marks the sensor's unit in
                // bdUnitPanel.
                addUnitGroupButton(senorMDL.DW);

                UnitHelper.checkUnitButton(bdUnitPanel, senorMDL.DW);

                if (senorMDL.XSW == "1")
                {
                    rbSenorXSW_1.IsChecked = true;
                }
                else if (senorMDL.XSW == "2")
                {
                    rbSenorXSW_2.IsChecked = true;
                }
                else if (senorMDL.XSW == "3")
                {
                    rbSenorXSW_3.IsChecked = true;
                }
                else if (senorMDL.XSW == "4")
                {
                    rbSenorXSW_4.IsChecked = true;
                }


                // The date box is filled with today's date only when it is empty, so a date the
                // user typed survives a later call.
                if (string.IsNullOrEmpty(tbCGJDRQ.Text))
                {
                    tbCGJDRQ.Text = DateTime.Now.ToString("yyyy-MM-dd");
                }


                lbMainSenorName.Content = senorMDL.Name;
                lbMainSenorLC.Content = senorMDL.LC;
                lbMainSenorBH.Content = senorMDL.BH;
                lbMainSenorXH.Content = senorMDL.XH;
                lbMainSenorZSYXRQ.Content = senorMDL.ZSYXRQ;
                lbMainSenorJSZB.Content = senorMDL.JSZB;


                lbMainSenorLC.Content = senorMDL.LC;
                tbMainSenorBDXSAY.Text = senorMDL.BDXSAY;
                tbMainSenorBDXSBY.Text = senorMDL.BDXSBY;
                tbMainSenorBDXSAL.Text = senorMDL.BDXSAL;
                tbMainSenorBDXSBL.Text = senorMDL.BDXSBL;

            }
            else
            {
                tbSenorXH.Text = "";
                tbSenorLC.Text = "";
                tbSenorBH.Text = "";
                tbSenorSCCJ.Text = "";
                tbSenorZSH.Text = "";
                tbSenorJSZB.Text = "";
                tbSenorZLXS.Text = "";
                tbSenorZSYXRQ.Text = "";
                tbSenorBDXSAY.Text = "";
                tbSenorBDXSBY.Text = "";
                tbSenorBDXSAL.Text = "";
                tbSenorBDXSBL.Text = "";

                MainSenorBH.Content = "";
                MainSenorXH.Content = "";
                MainSenorLC.Content = "";
                MainSenorJSZB.Content = "";

                lbMainSenorName.Content = "";
                lbMainSenorLC.Content = "";
                lbMainSenorBH.Content = "";
                lbMainSenorXH.Content = "";
                lbMainSenorZSYXRQ.Content = "";
                lbMainSenorJSZB.Content = "";
                lbMainSenorLC.Content = "";
                tbMainSenorBDXSAY.Text = "";
                tbMainSenorBDXSBY.Text = "";
                tbMainSenorBDXSAL.Text = "";
                tbMainSenorBDXSBL.Text = "";

            }






        }

        /// <summary>
        /// Copies the settings page back into the model. BCBDRQ is set to today's date on every
        /// call, as "yyyy-MM-dd". Unlike getMainSenorInfo, XSW is left unchanged when no precision
        /// button is checked.
        /// </summary>
        void getSenorInfo(SenorMDL senorMDL)
        {
            senorMDL.XH = tbSenorXH.Text;
            senorMDL.LC = tbSenorLC.Text;
            senorMDL.BH = tbSenorBH.Text;
            senorMDL.SCCJ = tbSenorSCCJ.Text;
            senorMDL.ZSH = tbSenorZSH.Text;
            senorMDL.JSZB = tbSenorJSZB.Text;
            senorMDL.ZLXS = tbSenorZLXS.Text;
            senorMDL.ZSYXRQ = tbSenorZSYXRQ.Text;
            senorMDL.BDXSAY = tbSenorBDXSAY.Text;
            senorMDL.BDXSBY = tbSenorBDXSBY.Text;
            senorMDL.BDXSAL = tbSenorBDXSAL.Text;
            senorMDL.BDXSBL = tbSenorBDXSBL.Text;
            senorMDL.BCBDRQ = DateTime.Now.ToString("yyyy-MM-dd");
            senorMDL.DW = UnitHelper.getSelUnit(bdUnitPanel);

            if (rbSenorXSW_1.IsChecked.GetValueOrDefault())
            {
                senorMDL.XSW = "1";
            }
            else if (rbSenorXSW_2.IsChecked.GetValueOrDefault())
            {
                senorMDL.XSW = "2";
            }
            else if (rbSenorXSW_3.IsChecked.GetValueOrDefault())
            {
                senorMDL.XSW = "3";
            }
            else if (rbSenorXSW_4.IsChecked.GetValueOrDefault())
            {
                senorMDL.XSW = "4";
            }

        }



        /// <summary>
        /// Starts calibrating a new sensor by sending sensor "0" three times with 100 ms pauses.
        /// Only the result of the third send decides success.
        /// </summary>
        private async void btnAddSenorEvent(object sender, MouseButtonEventArgs e)
        {
            bool status = await deviceControlHelper.SelectSensorCmd("0");
            System.Threading.Thread.Sleep(100);
            status = await deviceControlHelper.SelectSensorCmd("0");
            System.Threading.Thread.Sleep(100);
            status = await deviceControlHelper.SelectSensorCmd("0");

            if (status)
            {
                sensorChoose.Visibility = Visibility.Hidden;
                labelButton.IsChecked = true;

                // The fresh model has empty model, capacity and number fields and a preset ZLXS.
                // It becomes selectSenor before the table is built.
                SenorMDL senorMDL = new SenorMDL();
                senorMDL.XH = "";
                senorMDL.LC = "";
                senorMDL.BH = "";
                senorMDL.ZLXS = "9.7883";
                selectSenor = senorMDL;
                showBiaoMainSenorInfo(senorMDL);
                // The capacity is read back from the box that showBiaoMainSenorInfo has just
                // filled, and the table is built from the point count chosen on the page.
                int lc = StringHelper.toInt(tbMainSenorLC.Text);
                createBiaoTable(lc, getPointVal());
            }
            else
            {
                showMsg("开始标定传感器失败");
            }

        }

        /// <summary>
        /// Calibrating an existing sensor needs a model and a capacity in the settings boxes and a
        /// selected sensor. It then selects that sensor on the device by its Id.
        /// </summary>
        private async void btnBiaoSenorEvent(object sender, MouseButtonEventArgs e)
        {
            if (tbSenorXH.Text.Length == 0 || tbSenorLC.Text.Length == 0)
            {
                showMsg("传感器型号或者量程不能为空！");
                return;
            }


            if (selectSenor == null)
            {
                showMsg("请先选择传感器");
                return;
            }

            bool status = await deviceControlHelper.SelectSensorCmd(selectSenor.Id);
            if (status)
            {
                // On success the TableEnd state is stored and the password panel is shown with an
                // empty field.
                passwordState = CheckPasswordState.TableEnd;
                checkedPassword.Visibility = Visibility.Visible;
                txtPassword.Password = "";
            }
            else
            {
                showMsg("开始标定传感器失败");
            }


        }

        /// <summary>
        /// Gives the calibration point count. A custom count comes from tbMainSenorBDDS_0, and the
        /// 5 and 8 options are fixed. The result is 0 when none of the three is checked.
        /// </summary>
        int getPointVal()
        {
            int point = 0;
            if (rbgMainSenorBDDS_0.IsChecked.Value)
            {
                point = StringHelper.toInt(tbMainSenorBDDS_0.Text);
            }
            else if (rbgMainSenorBDDS_5.IsChecked.Value)
            {
                point = 5;
            }
            else if (rbgMainSenorBDDS_8.IsChecked.Value)
            {
                point = 8;
            }
            return point;
        }



        /// <summary>
        /// The check box's Tag holds a device Id. The matching device becomes the list's selection,
        /// which runs LvDevices_SelectionChanged.
        /// </summary>
        private void lbDeviceCheck_Event(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            string devideID = cb.Tag.ToString();
            foreach (var item in bluetoothLeService.Devices)
            {
                if (item.Id == devideID)
                {
                    lvDevices.SelectedItem = item;
                }
            }
        }

        /// <summary>
        /// Stores the combo box index directly as collectMode. The value is -1 while nothing is
        /// selected.
        /// </summary>
        private void CollectModeSel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            collectMode = cb.SelectedIndex;
        }

        /// <summary>
        /// Selecting a Bluetooth device clears any serial selection, so only one link is chosen at
        /// a time.
        /// </summary>
        private void LvDevices_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            if (lvDevices.SelectedItem != null) lvSerials.SelectedItems.Clear();


            // Every device is unflagged first, so at most the selected one keeps IsCheck set.
            foreach (var item in bluetoothLeService.Devices)
            {
                item.IsCheck = false;
            }

            DeviceMDL device = lvDevices.SelectedItem as DeviceMDL;
            if (device != null)
            {
                device.IsCheck = true;
            }

            deviceSelPanel.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Selecting a serial port clears the Bluetooth selection and shows deviceSelPanel, which
        /// the Bluetooth handler hides.
        /// </summary>
        private void LvSerials_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lvSerials.SelectedItem != null) lvDevices.SelectedItems.Clear();

            deviceSelPanel.Visibility = Visibility.Visible;

        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler unsubscribes itself, so the services are set up once even if the page
            // loads again.
            this.Loaded -= MainWindow_Loaded;
            initSerialService();
            initBluetoothService();
            initView();
            loadCellChoose.Visibility = Visibility.Visible;

            // Runs the range handler once directly, passing null for both the sender and the event
            // args.
            Range_Changed(null, null);
        }

        /// <summary>
        /// The serial service is a shared instance. Its data and connect-state events feed the same
        /// handlers as the Bluetooth service.
        /// </summary>
        void initSerialService()
        {
            this.serialService = SerialService.GetInstance();
            this.serialService.receiveDataEvent += SerialService_receiveDataEvent;
            this.serialService.deviceConnectStateEvent += BluetoothLeService_deviceConnectStateEvent;

        }

        /// <summary>
        /// Closes both links. Only the Bluetooth handlers are detached here; the serial
        /// subscriptions stay attached.
        /// </summary>
        private void disConnect()
        {
            serialService.DisConnect();
            if (this.bluetoothLeService != null)
            {
                this.bluetoothLeService.DisConnect();
                this.bluetoothLeService.receiveDataEvent -= SerialService_receiveDataEvent;
                this.bluetoothLeService.deviceConnectStateEvent -= BluetoothLeService_deviceConnectStateEvent;
            }
        }

        void initBluetoothService()
        {
            this.bluetoothLeService = BluetoothLeService.GetInstance();
            // DeviceControlHelper is given serialService, which initSerialService sets up first
            // in MainWindow_Loaded; a connect later points it at the connected service.
            this.deviceControlHelper = new DeviceControlHelper(serialService);
            // Device list binding and scanning happen only when GetInstance returns a service.
            if (this.bluetoothLeService != null)
            {
                this.bluetoothLeService.receiveDataEvent += SerialService_receiveDataEvent;
                this.bluetoothLeService.deviceConnectStateEvent += BluetoothLeService_deviceConnectStateEvent;
                this.lvDevices.ItemsSource = this.bluetoothLeService.Devices;
                this.bluetoothLeService.StartScan();
            }
        }



        /// <summary>
        /// Resets the page to the disconnected state. Because selectSenor is set to null before
        /// showSenorInfo runs, that call takes its clearing branch.
        /// </summary>
        private void CleanConnectStatus()
        {
            connectDevice = null;
            selectSenor = null;
            showSenorInfo(selectSenor);

            senors.Clear();
            isConnectStatus = 0;
            MainDeviceStatus.Content = "未连接";
            timeCounter.Text = "请连接仪表";

        }
        /// <summary>
        /// Serial and Bluetooth both report here. Only Disconnected is acted on; any other state is
        /// ignored.
        /// </summary>
        private void BluetoothLeService_deviceConnectStateEvent(DeviceConnStatus state)
        {

            switch (state)
            {
                case DeviceConnStatus.Disconnected:
                    {
                        CleanConnectStatus();
                        this.showMsg("蓝牙连接断开");
                        break;
                    }
            }
        }

        /// <summary>
        /// Converts a reading from the sensor's base unit DefaultSenorDW into the unit chosen by
        /// unitState, where force uses 1 to 6 and torque uses 11 to 16. It returns text with a
        /// matching number of decimals.
        /// </summary>
        string GetUnitVal(double value)
        {
            // A zero defaultZLJSD is replaced before any division, so the branches that divide by
            // it never divide by zero.
            if (defaultZLJSD == 0)
            {
                defaultZLJSD = 9.8M;
            }

            decimal Val = Convert.ToDecimal(value);
            // xsw starts at the sensor's decimal count. Each branch shifts it by the power of ten
            // of the conversion and clamps it at 0 when it goes negative.
            int xsw = senorXSW;
            // This unformatted text is returned when DefaultSenorDW or unitState matches no
            // branch, for example a torque unitState on a force sensor.
            string val = Val.ToString();

            if (DefaultSenorDW.ToUpper() == "N")
            {
                if (unitState == 1)  // [N]
                {
                    val = StringHelper.toStringByDecimal(Val, xsw);
                }
                else if (unitState == 2) //[kN]
                {

                    // Example: 1234.5 N shown in kN at xsw 2 becomes 1.2345, formatted with 5
                    // decimals, so no digit of the reading is lost.
                    xsw = xsw + 3;
                    val = StringHelper.toStringByDecimal(Val / 1000, xsw);
                }
                else if (unitState == 3) ////[MN]
                {

                    xsw += 6;
                    val = StringHelper.toStringByDecimal(Val / 1000 / 1000, xsw);
                }
                else if (unitState == 4)  //[kgf]
                {
                    xsw++;
                    val = StringHelper.toStringByDecimal(Val / defaultZLJSD, xsw);
                }
                else if (unitState == 5)  //[tf]
                {
                    xsw += 4;
                    val = StringHelper.toStringByDecimal(Val / defaultZLJSD / 1000, xsw);
                }
                else if (unitState == 6)  //[g]
                {
                    // For grams the value is multiplied by 1000 and the extra decimal for dividing
                    // by defaultZLJSD is added, so xsw falls by 2. Example: xsw 1 is clamped from
                    // -1 to 0.
                    xsw = xsw + 1 - 3;
                    xsw = xsw < 0 ? 0 : xsw;
                    val = StringHelper.toStringByDecimal(Val / defaultZLJSD * 1000, xsw);
                }
            }
            else if (DefaultSenorDW.ToUpper() == "KN")
            {
                if (unitState == 1)  // [N]
                {

                    xsw = xsw - 3;
                    xsw = xsw < 0 ? 0 : xsw;
                    val = StringHelper.toStringByDecimal(Val * 1000, xsw);
                }
                else if (unitState == 2) //[kN]
                {
                    val = StringHelper.toStringByDecimal(Val, xsw);
                }
                else if (unitState == 3) ////[MN]
                {

                    xsw += 3;
                    val = StringHelper.toStringByDecimal(Val / 1000, xsw);
                }
                else if (unitState == 4)  //[kgf]
                {
                    // kN to kgf scales by 1000 and divides by defaultZLJSD, so xsw changes by -3 +
                    // 1. Example: xsw 3 becomes 1.
                    xsw = xsw - 3 + 1;
                    xsw = xsw < 0 ? 0 : xsw;
                    val = StringHelper.toStringByDecimal(Val * 1000 / defaultZLJSD, xsw);
                }
                else if (unitState == 5)  //[tf]
                {
                    xsw++;
                    val = StringHelper.toStringByDecimal(Val * 1000 / defaultZLJSD / 1000, xsw);
                }
                else if (unitState == 6)  //[g]
                {
                    xsw = xsw + 1 - 3 - 3;
                    xsw = xsw < 0 ? 0 : xsw;
                    val = StringHelper.toStringByDecimal(Val * 1000 * 1000 / defaultZLJSD, xsw);
                }
            }
            else if (DefaultSenorDW.ToUpper() == "MN")
            {
                if (unitState == 1)  // [N]
                {
                    // MN to N multiplies by a million, so six decimals are dropped. Example: xsw 2
                    // clamps to 0.
                    xsw -= 6;
                    xsw = xsw < 0 ? 0 : xsw;
                    val = StringHelper.toStringByDecimal(Val * 1000 * 1000, xsw);
                }
                else if (unitState == 2) //[kN]
                {
                    xsw -= 3;
                    xsw = xsw < 0 ? 0 : xsw;
                    val = StringHelper.toStringByDecimal(Val * 1000, xsw);
                }
                else if (unitState == 3) ////[MN]
                {
                    val = StringHelper.toStringByDecimal(Val, xsw);
                }
                else if (unitState == 4)  //[kgf]
                {
                    xsw = xsw - 6 + 1;
                    xsw = xsw < 0 ? 0 : xsw;
                    val = StringHelper.toStringByDecimal(Val * 1000 * 1000 / defaultZLJSD, xsw);
                }
                else if (unitState == 5)  //[tf]
                {
                    xsw = xsw - 3 + 1;
                    xsw = xsw < 0 ? 0 : xsw;
                    val = StringHelper.toStringByDecimal(Val * 1000 * 1000 / defaultZLJSD / 1000, xsw);
                }
                else if (unitState == 6)  //[g]
                {
                    xsw = xsw - 6 + 1 - 3;
                    xsw = xsw < 0 ? 0 : xsw;
                    val = StringHelper.toStringByDecimal(Val * 1000 * 1000 * 1000 / defaultZLJSD, xsw);
                }
            }
            else if (DefaultSenorDW.ToUpper() == "NM")
            {
                if (unitState == 11)  // [N.M]
                {
                    val = StringHelper.toStringByDecimal(Val, xsw);
                }
                else if (unitState == 12) //[kN.m]
                {
                    xsw += 3;
                    val = StringHelper.toStringByDecimal(Val / 1000, xsw);
                }
                else if (unitState == 13) //[N.mm]
                {
                    xsw -= 3;
                    xsw = xsw < 0 ? 0 : xsw;
                    val = StringHelper.toStringByDecimal(Val * 1000, xsw);

                }
                else if (unitState == 14)  //[kgf.m]
                {
                    xsw++;
                    val = StringHelper.toStringByDecimal(Val / defaultZLJSD, xsw);
                }
                else if (unitState == 15)  //[kgf.cm]
                {

                    // The kgf.cm and lbf.in branches both move xsw by -2 + 1, even though their
                    // factors are 100 and 86.7962.
                    xsw = xsw - 2 + 1;
                    xsw = xsw < 0 ? 0 : xsw;
                    val = StringHelper.toStringByDecimal(Val * 100 / defaultZLJSD, xsw);
                }
                else if (unitState == 16)  //[lbf.in]
                {
                    xsw = xsw - 2 + 1;
                    xsw = xsw < 0 ? 0 : xsw;
                    val = StringHelper.toStringByDecimal(Val * 86.7962M / defaultZLJSD, xsw);
                }
            }
            else if (DefaultSenorDW.ToUpper() == "KNM")
            {
                if (unitState == 11)  // [N.M]
                {
                    xsw = xsw - 3;
                    xsw = xsw < 0 ? 0 : xsw;
                    val = StringHelper.toStringByDecimal(Val * 1000, xsw);

                }
                else if (unitState == 12) //[kN.m]
                {
                    val = StringHelper.toStringByDecimal(Val, xsw);
                }
                else if (unitState == 13) //[N.mm]
                {
                    xsw -= 6;
                    xsw = xsw < 0 ? 0 : xsw;
                    val = StringHelper.toStringByDecimal(Val * 1000 * 1000, xsw);

                }
                else if (unitState == 14)  //[kgf.m]
                {
                    xsw = xsw - 3 + 1;
                    xsw = xsw < 0 ? 0 : xsw;
                    val = StringHelper.toStringByDecimal(Val * 1000 / defaultZLJSD, xsw);

                }
                else if (unitState == 15)  //[kgf.cm]
                {

                    // kN.m to kgf.cm combines ×1000 and ×100, so xsw changes by -5 + 1. Example:
                    // xsw 4 becomes 0.
                    xsw = xsw - 5 + 1;
                    xsw = xsw < 0 ? 0 : xsw;
                    val = StringHelper.toStringByDecimal(Val * 100 * 1000 / defaultZLJSD, xsw);



                }
                else if (unitState == 16)  //[lbf.in]
                {
                    xsw = xsw - 5 + 1;
                    xsw = xsw < 0 ? 0 : xsw;
                    val = StringHelper.toStringByDecimal(Val * 86.7962M * 1000 / defaultZLJSD, xsw);
                }
            }
            else if (DefaultSenorDW.ToUpper() == "NMM")
            {
                if (unitState == 11)  // [N.M]
                {
                    xsw += 3;
                    val = StringHelper.toStringByDecimal(Val / 1000, xsw);
                }
                else if (unitState == 12) //[kN.m]
                {
                    xsw += 6;
                    val = StringHelper.toStringByDecimal(Val / 1000 / 1000, xsw);

                }
                else if (unitState == 13) //[N.mm]
                {
                    val = StringHelper.toStringByDecimal(Val, xsw);
                }
                else if (unitState == 14)  //[kgf.m]
                {
                    // N.mm to kgf.m divides by 1000 and by defaultZLJSD, so xsw grows by 3 + 1.
                    // Example: xsw 0 becomes 4.
                    xsw = xsw + 1 + 3;
                    val = StringHelper.toStringByDecimal(Val / defaultZLJSD / 1000, xsw);
                }
                else if (unitState == 15)  //[kgf.cm]
                {

                    xsw = xsw - 2 + 1 + 3;
                    xsw = xsw < 0 ? 0 : xsw;
                    val = StringHelper.toStringByDecimal(Val * 100 / defaultZLJSD / 1000, xsw);


                }
                else if (unitState == 16)  //[lbf.in]
                {
                    xsw = xsw - 2 + 1 + 3;
                    xsw = xsw < 0 ? 0 : xsw;
                    val = StringHelper.toStringByDecimal(Val * 86.7962M / defaultZLJSD / 1000, xsw);
                }
            }



            return val;
        }


        /// <summary>
        /// Serial and Bluetooth data both arrive here in chunks, and they are buffered until a
        /// newline is seen so that a line is never split. The buffer is taken and cleared before
        /// the dispatcher call, so data appended later waits for its own newline.
        /// </summary>
        void SerialService_receiveDataEvent(string data)
        {
            // Chunks may come from another thread. Text without a trailing newline stays in
            // SerialData until a later chunk completes it.
            SerialData += data;

            if (SerialData.EndsWith("\n"))
            {
                string buffered = SerialData;
                SerialData = string.Empty;
                // Parsing is posted to the UI dispatcher, so BluetoothLeService_receiveDataEvent
                // can touch controls.
                this.Dispatcher.InvokeAsync(() =>
                {

                    int newlineCount = buffered.Count(f => f == '\n');
                    // With exactly one newline it must be the trailing one, since the buffer ends
                    // with "\n", so removing it gives the whole line.
                    if (newlineCount == 1)
                    {
                        string line = buffered.Replace("\n", string.Empty);
                        BluetoothLeService_receiveDataEvent(line);
                    }
                    else
                    {
                        // Several lines are split apart and empty pieces are dropped. Example:
                        // "a\nb\n" yields "a", "b" and a trailing "", and only "a" and "b" are
                        // handled.
                        string[] lines = buffered.Split(new char[] { '\n' });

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



    }
}
