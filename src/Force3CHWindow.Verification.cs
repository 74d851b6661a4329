/*
 * Drives the verification side of the three-channel force page: it builds the calibration and
 * verification point tables from a sensor's range, moves sensor records between SenorMDL objects
 * and the form fields, and keeps the device and serial lists in step. Readings go into a grid of
 * bJian{point}_{pass} cells, three passes per point, and each write recomputes the row mean first
 * and then the statistics that read it. In automatic mode a socket link sets a force target, a 300
 * ms timer polls the pressure, and SocketHelper_receiveDataEvent starts a hold timer once the
 * target is reached. onHoldTimer then records the reading and advances autoRunCount and
 * autoRunTimes. Release and re-zeroing between passes run through delayPressTimer, and
 * delayStopTimer ends the run; all timers and socket events are wired in MainWindow_Loaded, which
 * has to run before this flow can work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using DaltaRen.Model;
using ScottPlot;
using WifiConnect;

namespace DaltaRen
{
    /// <summary>
    /// Force3CHWindow.xaml 的交互逻辑
    /// </summary>
    public partial class Force3CHWindow : Page
    {
        /// <summary>
        /// Fills the calibration table with point+1 load values from 0 up to lc and mirrors them
        /// into BDDZList. For lc 1000 and point 5 the cells read 0, 200, 400, 600, 800, 1000. A
        /// point outside 1 to 10 returns before anything changes, so currPoint, the cells and
        /// BDDZList keep their old contents.
        /// </summary>
        private void createBiaoTable(int lc,int point)
        {
            if (point <= 0 || point > 10)
            {
                return;
            }
            currPoint = point;
            // All eleven cells are cleared first, so a shorter table leaves no values behind from
            // a longer one.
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

            // BDDZList is rebuilt from scratch and gets one entry per cell actually found, in the
            // same order as the cells.
            BDDZList.Clear();
            double[] pointValues = null;
            if (point == 5)
            {
                pointValues = new double[] {0.0,0.2,0.4,0.6,0.8,1.0};
            }
            else if (point == 8)
            {
                pointValues = new double[] { 0, 0.1, 0.2, 0.3, 0.4,0.5,0.6,0.8, 1.0 };
            }
            else if (point == 10)
            {
                pointValues = new double[] { 0, 0.1, 0.2, 0.3, 0.4, 0.5, 0.6, 0.7,0.8,0.9, 1.0 };
            }
            else
            {
                // Other counts use an even step rounded to two decimals, with the last point
                // forced to exactly 1.0; for point 3 the step is 0.33, giving 0, 0.33, 0.66, 1.0.
                List<double> points = new List<double>();
                points.Add(0);
                double step = Math.Round(1.0/point,2);
                for(int i=1;i<=point;i++)
                {
                    if(i==point)
                    {
                        points.Add(1.0);
                    }
                    else
                    {
                        points.Add(step*i);
                    }
                }
                pointValues = points.ToArray();
            }
            if (pointValues != null)
            {
                for (int i = 0; i < pointValues.Length; i++)
                {
                    // Cell i+1 holds fraction i; when a cell is not found, its value is also left
                    // out of BDDZList.
                    TextBox tb = UIHelper.FindChild<TextBox>(tableBiao, "tbMainBiaoBDD" + (i + 1).ToString());
                    if (tb != null)
                    {
                        tb.Text = (lc * pointValues[i]).ToString();
                        BDDZList.Add(lc * pointValues[i]);
                    }
                }
        }
        }
        /// <summary>
        /// Builds the verification rows: nominal values from lc go into tbBiaoJD1..n, with no zero
        /// row, unlike createBiaoTable. When an MJ value is entered and the run mode is not index
        /// 3, the expected value also goes into each bJianFH cell. A point outside 1 to 10 returns
        /// without clearing anything.
        /// </summary>
        private void createJianTable(int lc, int point)
        {
            if(point<=0 || point>10)
            {
                return;
            }
            // Only the ten nominal cells are cleared; bJianFH cells keep their old text unless the
            // condition below rewrites them.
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
            double[] pointValues = null;
            if (point == 5)
            {
                pointValues = new double[] { 0.2, 0.4, 0.6, 0.8, 1.0 };
            }
            else if (point == 8)
            {
                pointValues = new double[] { 0.1, 0.2, 0.3, 0.4, 0.5, 0.6, 0.8, 1.0 };
            }
            else if (point == 10)
            {
                pointValues = new double[] { 0.1, 0.2, 0.3, 0.4, 0.5, 0.6, 0.7, 0.8, 0.9, 1.0 };
            }
            else
            {
                // Uses the same even-step rule as createBiaoTable, but without the leading zero;
                // for point 4 the step 0.25 gives 0.25, 0.5, 0.75, 1.0.
                List<double> points = new List<double>();
                double step = Math.Round(1.0 / point, 2);
                for (int i = 1; i <= point; i++)
                {
                    if (i == point)
                    {
                        points.Add(1.0);
                    }
                    else
                    {
                        points.Add(step * i);
                    }
                }
                pointValues = points.ToArray();
            }
            if (pointValues != null)
            {
                for (int i = 0; i < pointValues.Length; i++)
                {
                    TextBox tb = UIHelper.FindChild<TextBox>(normalRecord, "tbBiaoJD" + (i + 1).ToString());
                    Border fhBorder = UIHelper.FindChild<Border>(normalRecord, "bJianFH" + (i + 1).ToString());
                    // GetBiaoTextBox takes the editable box out of the bJianFH border; the result
                    // is null-checked before use below.
                    TextBox fhTextBox = GetBiaoTextBox(fhBorder);
                    if (tb != null)
                    {
                         tb.Text = (lc * pointValues[i]).ToString();
                    }
                    if (fhTextBox != null && tbMainSenorMJ.Text !=string.Empty && runModeCombo.SelectedIndex!=3)
                    {
                        // Expected value = nominal × MJ / 10; for lc 100, fraction 0.2 and MJ 5
                        // this is 20 × 5 / 10 = 10.
                        fhTextBox.Text = (lc * pointValues[i] * StringHelper.toDouble(tbMainSenorMJ.Text, -1)/10).ToString();
                    }
                }
            }
        }
        //显示表部分主传感器的信息
        private void showBiaoMainSenorInfo(SenorMDL senorMDL)
        {
            // Copies a sensor record into the calibration panel, where ZLXS is shown in two
            // places. An XSW other than 1 to 4 leaves the decimal radio buttons as they were.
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
            if (senorMDL.XSW == "1") rbgSenorXSW_1.IsChecked = true;
            else if (senorMDL.XSW == "2") rbgSenorXSW_2.IsChecked = true;
            else if (senorMDL.XSW == "3") rbgSenorXSW_3.IsChecked = true;
            else if (senorMDL.XSW == "4") rbgSenorXSW_4.IsChecked = true;
        }
        /// <summary>
        /// Reverse of showBiaoMainSenorInfo for the fields edited on the calibration panel; the
        /// BDXS coefficients are not read back. With no decimal radio checked, XSW defaults to 1.
        /// </summary>
        private void getMainSenorInfo(SenorMDL senorMDL)
        {
            senorMDL.ZLXS = tbMainSenorZLXS.Text;
            senorMDL.LC = tbMainSenorLC.Text;
            senorMDL.BH = tbMainSenorBH.Text;
            senorMDL.XH = tbMainSenorXH.Text;
            if (rbgSenorXSW_1.IsChecked==true) senorMDL.XSW = "1";
            else if (rbgSenorXSW_2.IsChecked == true) senorMDL.XSW = "2";
            else if (rbgSenorXSW_3.IsChecked == true) senorMDL.XSW = "3";
            else if (rbgSenorXSW_4.IsChecked == true) senorMDL.XSW = "4";
            else
            {
                senorMDL.XSW = "1";
            }
            senorMDL.DW = UnitHelper.getSelUnit(bdMainUnitPanel);
        }
        private void setMainSenorInfo(int index,SenorMDL senorMDL)
        {
            // Only slots 0, 1 and 2 have labels, with names ending in 1 to 3. A null record, or an
            // index of 3 or more, leaves the panel as it is. The range is shown as LC followed by
            // the unit DW.
            if(senorMDL != null && index<3)
            {
                Label lb = UIHelper.FindChild<Label>(InfoPanel, "MainSenorBH"+ (index + 1).ToString());
                lb.Content = senorMDL.BH;
                lb = UIHelper.FindChild<Label>(InfoPanel, "MainSenorXH" + (index + 1).ToString());
                lb.Content = senorMDL.XH;
                lb = UIHelper.FindChild<Label>(InfoPanel, "MainSenorLC" + (index + 1).ToString());
                lb.Content = senorMDL.LC+senorMDL.DW;
                lb = UIHelper.FindChild<Label>(InfoPanel, "MainSenorJSZB" + (index + 1).ToString());
                lb.Content = senorMDL.JSZB;
            }
        }
        private void showSenorInfo(SenorMDL senorMDL)
        {
            // A record fills both the sensor form and the main-sensor labels. Null blanks the same
            // text fields and labels but leaves the unit, the decimal radios and the date as they
            // are.
            if(senorMDL!=null)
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
                UnitHelper.checkUnitButton(bdUnitPanel, senorMDL.DW);
                if (senorMDL.XSW == "1") rbSenorXSW_1.IsChecked = true;
                else if (senorMDL.XSW == "2") rbSenorXSW_2.IsChecked = true;
                else if (senorMDL.XSW == "3") rbSenorXSW_3.IsChecked = true;
                else if (senorMDL.XSW == "4") rbSenorXSW_4.IsChecked = true;
                // The verification date is defaulted to today only when empty, so a date the user
                // typed survives reselecting a sensor.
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
        /// Copies the sensor form into the record and stamps BCBDRQ with today's date as
        /// yyyy-MM-dd. Unlike getMainSenorInfo, XSW keeps its previous value when no decimal radio
        /// is checked.
        /// </summary>
        private void getSenorInfo(SenorMDL senorMDL)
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

            if (rbSenorXSW_1.IsChecked == true) senorMDL.XSW = "1";
            else
            if (rbSenorXSW_2.IsChecked == true) senorMDL.XSW = "2";else
            if (rbSenorXSW_3.IsChecked == true) senorMDL.XSW = "3"; else
            if (rbSenorXSW_4.IsChecked == true) senorMDL.XSW = "4"; 
        }


        /// <summary>
        /// Starts calibrating a new, unsaved sensor. The select command with id "0" is sent three
        /// times, and only the last reply decides success.
        /// </summary>
        private async void btnAddSenorEvent(object sender, MouseButtonEventArgs e)
        {
            bool status = await deviceControlHelper.SelectSensorCmd("0");
            // Thread.Sleep runs on the UI thread here, so the page does not respond during each
            // 100 ms pause.
            System.Threading.Thread.Sleep(100);
            status = await deviceControlHelper.SelectSensorCmd("0");
            System.Threading.Thread.Sleep(100);
            status = await deviceControlHelper.SelectSensorCmd("0");

            if (status ==true)
            {
                sensorChoose.Visibility = Visibility.Hidden;
                labelButton.IsChecked = true;

                // The new record has a blank model, range and number and ZLXS 9.7883; it becomes
                // selectSenor before it is shown.
                SenorMDL senorMDL = new SenorMDL();
                senorMDL.XH = "";
                senorMDL.LC = "";
                senorMDL.BH = "";
                senorMDL.ZLXS = "9.7883";
                selectSenor = senorMDL;
                showBiaoMainSenorInfo(senorMDL);
                // The table is built from the range text now on the panel and the point count from
                // getPointVal.
                int lc = StringHelper.toInt(tbMainSenorLC.Text);
                createBiaoTable(lc, getPointVal()); ;
            }
            else
            {
                showMsg("开始标定传感器失败");
            }
        }

        /// <summary>
        /// Recalibrating an existing sensor requires the model and range to be filled in and a
        /// sensor to be selected. After a successful select command it does not calibrate directly;
        /// it opens the password prompt with passwordState 3.
        /// </summary>
        private async void btnBiaoSenorEvent(object sender, MouseButtonEventArgs e)
        {
            if(tbSenorXH.Text.Length==0 || tbSenorLC.Text.Length == 0)
            {
                showMsg("传感器型号或者量程不能为空！");
                return;
            }
            if(selectSenor==null)
            {
                showMsg("请先选择传感器");
                return;
            }

            bool status = await deviceControlHelper.SelectSensorCmd(selectSenor.Id);
            if (status == true)
            {
                passwordState = 3;
                checkedPassword.Visibility = Visibility.Visible;
                txtPassword.Password = "";
            }
            else
            {
                showMsg("开始标定传感器失败");
            }
        }
        /// <summary>
        /// Point count from the radio group: the custom box, 5 or 8. It returns 0 when none is
        /// checked, which makes createBiaoTable and createJianTable return early. Ten points can
        /// only come through the custom box.
        /// </summary>
        private int getPointVal()
        {
            int res = 0;
            if (rbgMainSenorBDDS_0.IsChecked.Value)
            {
                res = StringHelper.toInt(tbMainSenorBDDS_0.Text);
            }
            else if (rbgMainSenorBDDS_5.IsChecked.Value)
            {
                res = 5;
            }
            else if (rbgMainSenorBDDS_8.IsChecked.Value)
            {
                res = 8;
            }
            return res;
        }

        /// <summary>
        /// A device row's checkbox selects the device whose Id equals its Tag; that selection then
        /// runs LvDevices_SelectionChanged, which sets the IsCheck flags. If several ids match, the
        /// last one stays selected.
        /// </summary>
        private void lbDeviceCheck_Event(object sender,RoutedEventArgs e)
        {
            CheckBox checkbox = sender as CheckBox;
            string tag = checkbox.Tag.ToString();
            foreach(DeviceMDL deviceMDL in bluetoothLeService.Devices)
            {
                if(deviceMDL.Id==tag)
                {
                    lvDevices.SelectedItem = deviceMDL;
                }
            }
        }

        /// <summary>
        /// Device and serial selections exclude each other. Clearing lvSerials here first runs
        /// LvSerials_SelectionChanged, which shows deviceSelPanel, so the hide at the end of this
        /// handler has to come after it.
        /// </summary>
        private void LvDevices_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lvDevices.SelectedItem != null) lvSerials.SelectedItems.Clear();
            // All IsCheck flags are reset before the selected one is set, so at most one device
            // shows as checked.
            foreach(DeviceMDL deviceMDL in bluetoothLeService.Devices)
            {
                deviceMDL.IsCheck = false;
            }
            DeviceMDL selectedDevice = lvDevices.SelectedItem as DeviceMDL;
            if(selectedDevice!=null)
            {
                selectedDevice.IsCheck = true;
            }
            deviceSelPanel.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Selecting a serial port clears the device list, which runs LvDevices_SelectionChanged
        /// and hides deviceSelPanel; showing it afterwards leaves it visible.
        /// </summary>
        private void LvSerials_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lvSerials.SelectedItem != null) lvDevices.SelectedItems.Clear();
            deviceSelPanel.Visibility = Visibility.Visible;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Set up once: SelectPage going forward to this page again loads it again.
            this.Loaded -= MainWindow_Loaded;
            // The serial service comes first: initBluetoothService binds the control helper to it.
            initSerialService();
            initBluetoothService();
            initView();
            loadCellChoose.Visibility = Visibility.Visible;
            // The socket connect thread starts only if Wi-Fi is connected at load time.
            wifiHelper.initial();
            socketHelper.socketConnectStateEvent +=SocketHelper_socketConnectStateEvent;
            socketHelper.receiveDataEvent += SocketHelper_receiveDataEvent;
            if (wifiHelper.isWifiConnect() == true)
            {
                socketHelper.StartConnectThread();
            }

            // Timer ticks are wired only here, and checkPressTimer polls the force every 300 ms
            // while an automatic run is active. The hold and delay-press intervals set here are
            // defaults that the handlers below replace.
            checkPressTimer.Interval = TimeSpan.FromMilliseconds(300);
            checkPressTimer.Tick += onCheckTimer;

            holdPressTimer.Interval = TimeSpan.FromSeconds(5);
            holdPressTimer.Tick += onHoldTimer;

            delayPressTimer.Interval = TimeSpan.FromSeconds(3);
            delayPressTimer.Tick += onDelayTimer;

            delayStopTimer.Interval = TimeSpan.FromSeconds(5);
            delayStopTimer.Tick += onDelayStopTimer;

        }

        /// <summary>
        /// Repeatability for the row named by border, shown with a percent sign: (max - min) of the
        /// filled readings in columns 1 to 3, divided by the row mean in column 4, times 100. Fewer
        /// than two filled readings give 0%. setJianAverageVal has to run first so that column 4 is
        /// current.
        /// </summary>
        private void setJianCFL(Border border)
        {
            int jingdu = 1;
            if(rbJianXSW_1.IsChecked==true)
            {
                jingdu = 1;
            }
            else if (rbJianXSW_2.IsChecked == true)
            {
                jingdu = 2;
            }

            // The row index is the part before the underscore: "bJian3_2" becomes "3_2" and gives
            // jdIndex 3. A name of any other shape is ignored.
            string name =border.Name; //比如 bJian1_1 bJian2_1
            name = name.Replace("bJian", "");
            string[] items = name.Split('_');
            if (items.Length == 2)
            {
                int jdIndex = StringHelper.toInt(items[0]);
                double maxVal = 0;
                double minVal = 0;
                int filledCount = 0;
                for (int i = 1; i <= 3; i++)
                {
                    Border b = biaoControls["bJian" + jdIndex.ToString() + "_" + i.ToString()] as Border;
                    TextBox tb = GetBiaoTextBox(b);
                    if(tb!=null)
                    {
                        if(tb.Text.ToString()!="")
                        {
                            filledCount++;
                            double reading = StringHelper.toDouble(tb.Text, -1);
                            // Column 1 seeds both extremes, and later columns only widen them.
                            if (i == 1)
                            {
                                maxVal = reading;
                                minVal = reading;
                            }
                            else
                            {
                                if (reading > maxVal)
                                {
                                    maxVal = reading;
                                }
                                if (reading < minVal)
                                {
                                    minVal = reading;
                                }
                            }
                        }
                    }
                }
                 if (filledCount <= 1)
                {
                    Border b = biaoControls["bJian" + jdIndex.ToString() + "_" + 6.ToString()] as Border;
                    TextBox tb1 = GetBiaoTextBox(b);
                    if (tb1 != null)
                    {
                        tb1.Text = 0.ToString()+"%";
                    }
                }
                else
                {
                    Border b = biaoControls["bJian" + jdIndex.ToString() + "_" + 4.ToString()] as Border;
                    TextBox tb4 = GetBiaoTextBox(b);
                    if (tb4 != null)
                    {
                        double average = StringHelper.toDouble(tb4.Text,jingdu);
                        double repeatability = 0;
                        // A zero mean gives 0% instead of dividing by zero. Example: readings
                        // 10.0, 10.2 and 10.1 with mean 10.1 give 0.2 / 10.1 × 100 ≈ 1.98 before
                        // jingdu is applied.
                        if(average==0)
                        {
                            repeatability = 0;
                        }
                        else
                        {
                            repeatability = StringHelper.toDouble((maxVal - minVal) / average * 100, jingdu);
                        }
                        b = biaoControls["bJian" + jdIndex.ToString() + "_" + 6.ToString()] as Border;
                        TextBox tb1 = GetBiaoTextBox(b);
                        if (tb1 != null)
                        {
                            tb1.Text = repeatability.ToString() + "%";
                        }
                    }
                }
                

            }
        }
        /// <summary>
        /// Row mean (_4) of the filled readings. The number of decimals comes from the last filled
        /// reading, so "10.25" gives a mean shown with 2 decimals. If no reading is filled, filledCount
        /// is 0 and the mean is NaN.
        /// </summary>
        private void setJianAverageVal(Border border)
        {
            int jingdu = 0;
            string name = border.Name; //比如 bJian1_1 bJian2_1
            name = name.Replace("bJian", "");
            string[] items = name.Split('_');
            if (items.Length == 2)
            {
                int jdIndex = StringHelper.toInt(items[0]);
                double total = 0;
                int filledCount = 0;
                for (int i = 1; i <= 3; i++)
                {
                    Border b = biaoControls["bJian" + jdIndex.ToString() + "_" + i.ToString()] as Border;
                    TextBox tb = GetBiaoTextBox(b);
                    if (tb != null)
                    {
                        if (tb.Text.ToString() != "")
                        {
                            if(tb.Text.ToString().Split('.').Length>1)
                            {
                                jingdu = tb.Text.ToString().Split('.')[1].Length;
                            }
                            total += StringHelper.toDouble(tb.Text, -1);
                            filledCount++;
                        }
                    }
                }
                // Column 4 holds the row mean that setJianCFL, setFDBL and setNJCFX read back as
                // text, so this method must run before them.
                Border bd = biaoControls["bJian" + jdIndex.ToString() + "_" + 4.ToString()] as Border;
                TextBox tb1 = GetBiaoTextBox(bd);
                if (tb1 != null)
                {
                    tb1.Text = StringHelper.toStringByDouble(total/ filledCount,jingdu);
                }
            }
        }
        /// <summary>
        /// Load ratio: the nominal point value (tbBiaoJD) divided by the row mean, shown with as
        /// many decimals as the mean. It is written to the bJianFH cell, which createJianTable had
        /// filled with the expected value.
        /// </summary>
        private void setFDBL(Border border)
        {
            string name = border.Name; //比如 bJian1_1 bJian2_1
            name = name.Replace("bJian", "");
            string[] items = name.Split('_');
            if (items.Length == 2)
            {
                int jdIndex = StringHelper.toInt(items[0]);
                TextBox levelTB = UIHelper.FindChild<TextBox>(normalRecord, "tbBiaoJD" + jdIndex.ToString());
                // Example: nominal 200 and mean 199.5 give 200 / 199.5 ≈ 1.0025, formatted with
                // the mean's one decimal.
                double pointVal = StringHelper.toDouble(levelTB.Text, -1);
                Border b2 = biaoControls["bJian" + jdIndex.ToString() + "_" + 4.ToString()] as Border;
                string avgText = GetBiaoTextBox(b2).Text;
                int decimals = 0;
                if (avgText.Contains('.')) decimals = avgText.Split('.')[1].Length;
                double avgVal = StringHelper.toDouble(avgText, -1);
                double fhbl = pointVal / avgVal;
                // This overwrites the expected value in bJianFH. setFDBLWC reads the cell next, so
                // it must run after this.
                Border b3 = UIHelper.FindChild<Border>(normalRecord, "bJianFH" + jdIndex.ToString());
                TextBox tb = b3.Child as TextBox;
                tb.Text = StringHelper.toStringByDouble(fhbl,decimals);
            }
        }
        /// <summary>
        /// Error of the load ratio in percent, (MJ - FH) / FH × 100, written to column 5 with
        /// jingdu decimals; for example, MJ 1.0 and FH 1.0025 give about -0.25.
        /// </summary>
        private void setFDBLWC(Border border)
        {
            int jingdu = 1;
            if (rbJianXSW_1.IsChecked == true)
            {
                jingdu = 1;
            }
            else if (rbJianXSW_2.IsChecked == true)
            {
                jingdu = 2;
            }
            string name = border.Name; //比如 bJian1_1 bJian2_1
            name = name.Replace("bJian", "");
            string[] items = name.Split('_');
            if (items.Length == 2)
            {
                int jdIndex = StringHelper.toInt(items[0]);
                Border b3 = UIHelper.FindChild<Border>(normalRecord, "bJianFH" + jdIndex.ToString());
                TextBox tb = b3.Child as TextBox;
                double fhVal = StringHelper.toDouble(tb.Text, -1);
                double mj = StringHelper.toDouble(tbMainSenorMJ.Text, -1);
                double wc = (mj - fhVal) / fhVal * 100;
                Border b4 = biaoControls["bJian" + jdIndex.ToString() + "_" + 5.ToString()] as Border;
                TextBox tb2 = GetBiaoTextBox(b4);
                tb2.Text = StringHelper.toStringByDouble(wc,jingdu);
            }
        }
        /// <summary>
        /// Repeatability written to column 6 without a percent sign: the range of the filled
        /// readings over the column 4 mean, times 100. The extremes start at double.MinValue and
        /// double.MaxValue, so any subset of filled columns works, and no filled reading gives a
        /// range of 0.
        /// </summary>
        private void setNJCFX(Border border)
        {
            int jingdu = 1;
            if (rbJianXSW_1.IsChecked == true)
            {
                jingdu = 1;
            }
            else if (rbJianXSW_2.IsChecked == true)
            {
                jingdu = 2;
            }
            string name = border.Name; //比如 bJian1_1 bJian2_1
            name = name.Replace("bJian", "");
            string[] items = name.Split('_');
            if (items.Length == 2)
            {
                int jdIndex = StringHelper.toInt(items[0]);
                int filledCount = 0;
                double maxVal = double.MinValue;
                double minVal = double.MaxValue;
                double range = 0;
                for (int i = 1; i <= 3; i++)
                {
                    Border b = biaoControls["bJian" + jdIndex.ToString() + "_" + i.ToString()] as Border;
                    string strVal = GetBiaoTextBox(b).Text;
                    if (strVal.Length > 0)
                    {
                        double value = StringHelper.toDouble(strVal, -1);
                        if (value > maxVal) maxVal = value;
                        if (value < minVal) minVal = value;
                        filledCount++;
                    }
                }
                if (filledCount > 0) range = maxVal -  minVal;

                //均值
                Border b2 = biaoControls["bJian" + jdIndex.ToString() + "_" + 4.ToString()] as Border;
                String strVal2 = GetBiaoTextBox(b2).Text;
                double jz = StringHelper.toDouble(strVal2, -1);
                // A zero mean leaves column 6 unchanged.
                if (jz == 0) return;
                double repeatability = range / jz * 100;

                Border b3 = biaoControls["bJian" + jdIndex.ToString() + "_" + 6.ToString()] as Border;
                TextBox tb2 = GetBiaoTextBox(b3);
                tb2.Text = StringHelper.toStringByDouble(repeatability,jingdu);
            }
        }
        /// <summary>
        /// One-shot end of an automatic run, started by onHoldTimer after the third pass. It
        /// finishes the verification through endSenorJianDing and then tells the user.
        /// </summary>
        private void onDelayStopTimer(object sender, EventArgs e)
        {
            delayStopTimer.Stop();
            endSenorJianDing();
            MessageBox.Show("自动检定已经完成。");
        }
        /// <summary>
        /// Two-step pause after pressure has been released. In phase 1 (delayPressType 1, set by
        /// SocketHelper_receiveDataEvent) it zeroes channel 3 and rearms itself for 2 seconds. In
        /// phase 2 it stops and sends the first target again to begin the next pass.
        /// </summary>
        private void onDelayTimer(object sender, EventArgs e)
        {
            //自动检完，延迟三秒开始等力到零
            if (delayPressType == 1)
            {
                delayPressType = 2;
                delayPressTimer.Interval = TimeSpan.FromSeconds(2);

                deviceControlHelper.SetCHZero(3);
            }
            else
            {
                delayPressTimer.Stop();
                //开始第二次自动计量
                socketHelper.setMaxForce((int)(JCDZList[0]*10));
            }
        }
        /// <summary>
        /// Each tick asks for the current force; the reply arrives as a frame in
        /// SocketHelper_receiveDataEvent.
        /// </summary>
        private void onCheckTimer(object sender,EventArgs e)
        {
            socketHelper.checkForce();
        }
        /// <summary>
        /// Runs once the target has been held for holdTimeVal seconds. A pressure more than 5% off
        /// the target aborts the run: for target 50, a reading below 47.5 or above 52.5 stops
        /// polling, releases force and asks for pump calibration.
        /// </summary>
        private void onHoldTimer(object sender, EventArgs e)
        {
            holdPressTimer.Stop();
            if(Math.Abs(realPress-JCDZList[autoRunCount])> JCDZList[autoRunCount]*0.05)
            {
                checkPressTimer.Stop();
                socketHelper.adjustForceSpeed(SocketHelper.ForceLevel.ReleaseForce);
                MessageBox.Show("油泵压力超差，请标定油泵压力！");
            }
            else
            {
                // Otherwise the reading is the CH2 value scaled by target / CH1. For example, CH1
                // 49.8, CH2 100.4 and target 50 give about 100.80, stored with 3 decimals in cell
                // bJian{point+1}_{pass+1}.
                double ch1Val = StringHelper.toDouble(lbCH1Val.Content.ToString(), -1);
                double ch2Val = StringHelper.toDouble(lbCH2Val.Content.ToString(), -1);
                double forceProVal = ch2Val * JCDZList[autoRunCount] / ch1Val;;

                Border b = UIHelper.FindChild<Border>(normalRecord, "bJian" + (autoRunCount + 1).ToString()+ "_" + (autoRunTimes + 1).ToString());
                setBorderSelect(b);
                TextBox tb = GetBiaoTextBox(b);
                tb.Text = StringHelper.toStringByDouble(forceProVal,3);

                setJianAverageVal(b);
                setJianCFL(b);
                // Moves to the next point with a new target. After the last point it releases
                // force and starts the next pass, which restarts through the release path in
                // SocketHelper_receiveDataEvent and onDelayTimer. After pass 3, polling stops and
                // delayStopTimer ends the run five seconds later.
                if (autoRunCount < JCDZList.Count - 1)
                {
                    autoRunCount++;
                    socketHelper.setMaxForce((int)(JCDZList[autoRunCount] * 10));
                }
                else
                {
                    socketHelper.adjustForceSpeed(SocketHelper.ForceLevel.ReleaseForce);
                    autoRunCount = 0;
                    if (autoRunTimes < 2)
                    {
                        autoRunTimes++;
                    }
                    else
                    {
                        checkPressTimer.Stop();//自动检定已经完成。
                        delayStopTimer.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Counts the tbBiaoJD cells that are present and non-empty, stopping at the first gap.
        /// With rows 1 to 5 filled it returns 5, and it never returns more than 10.
        /// </summary>
        private int getJCDNumber()
        {
            int index = 1;
            while (index <= 10)
            {
                TextBox tbBiao = UIHelper.FindChild<TextBox>(normalRecord, "tbBiaoJD" + (index).ToString());
                if (tbBiao != null && tbBiao.Text.Length>0)
                {
                }
                else
                {
                    break;
                }

                index++;
            }
            return index - 1;
        }
        /// <summary>
        /// Manual torque recording: the CH2 text goes into the current cell, then the mean, load
        /// ratio, ratio error and repeatability are updated in that order, because the later steps
        /// read the mean and ratio written by the earlier ones. The cursor walks through the points
        /// first and then the passes, wrapping to point 1, pass 1 after the third pass.
        /// </summary>
        private void recordTorqueData()
        {
            if (!isJian)
            {
                MessageBox.Show("请先开始检定！");
                return;
            }
            Border b = UIHelper.FindChild<Border>(normalRecord, "bJian" + (autoRunCount+1).ToString() + "_" + (autoRunTimes+1).ToString());
            setBorderSelect(b);
            TextBox tb = GetBiaoTextBox(b);
            tb.Text = lbCH2Val.Content.ToString();

            setJianAverageVal(b);
            setFDBL(b);
            setFDBLWC(b);
            setNJCFX(b);

            if (autoRunCount < getJCDNumber() - 1)
            {
                autoRunCount++;
            }
            else
            {
                autoRunCount = 0;
                if (autoRunTimes < 2)
                {
                    autoRunTimes++;
                }
                else
                {
                    autoRunTimes = 0;
                }
            }
        }
        /// <summary>
        /// Manual force recording against JCDZList. recordType 0 stores the raw CH2 text; any other
        /// choice stores CH2 × target / CH1 with 3 decimals. The cursor advances as in
        /// recordTorqueData but over JCDZList.Count points, and only the mean and setJianCFL
        /// repeatability are updated.
        /// </summary>
        private void recordForceData()
        {
            if (!isJian)
            {
                MessageBox.Show("请先开始检定！");
                return;
            }
            double ch1Val = StringHelper.toDouble(lbCH1Val.Content.ToString(), -1);
            double ch2Val = StringHelper.toDouble(lbCH2Val.Content.ToString(), -1);
            double forceProVal = ch2Val * JCDZList[autoRunCount] / ch1Val; ;

            Border b = UIHelper.FindChild<Border>(normalRecord, "bJian" + (autoRunCount + 1).ToString() + "_" + (autoRunTimes + 1).ToString());
            setBorderSelect(b);
            TextBox tb = GetBiaoTextBox(b);
            if (recordType.SelectedIndex == 0)
                tb.Text = lbCH2Val.Content.ToString();
            else tb.Text = StringHelper.toStringByDouble(forceProVal,3);

            setJianAverageVal(b);
            setJianCFL(b);
            if (autoRunCount < JCDZList.Count - 1)
            {
                autoRunCount++;
            }
            else
            {
                autoRunCount = 0;
                if (autoRunTimes < 2)
                {
                    autoRunTimes++;
                }
                else
                {
                    autoRunTimes = 0;
                }
            }
        }
        private void SocketHelper_receiveDataEvent(byte[] data)
        {
            int val = 0;

            // Frames beginning 1, 3, 2 carry the pressure as a big-endian 16-bit value in bytes 3
            // and 4, in tenths: bytes 0x01 0xF4 give 500, so realPress is 50.0.
            if (data[0] == 1 && data[1] == 3 && data[2] == 2)
            {
                val = data[3] << 8 | data[4];
                realPress = (double)val / 10;

                //释放压力阶段的逻辑
                if (socketHelper.getCurForceLevel() == SocketHelper.ForceLevel.ReleaseForce)
                {
                    //当大于1Mpa的时候不进行下一步操作
                    if (realPress > 1)
                    {
                    }
                    else
                    {
                        // While releasing, the first reading at or below 1 starts delayPressTimer
                        // in phase 1; the IsEnabled check keeps later readings from restarting it.
                        if (delayPressTimer.IsEnabled == false)
                        {
                            delayPressTimer.Interval = TimeSpan.FromSeconds(3);
                            delayPressTimer.Start();
                            delayPressType = 1;
                        }
                    }
                   
                }
                else
                {
                    // While loading, reaching the current target starts the hold timer with the
                    // seconds in holdTimeVal. A running timer is not restarted, so the hold time
                    // counts from the first reading at the target.
                    if (realPress >= JCDZList[autoRunCount])
                    {
                        if (holdPressTimer.IsEnabled == false)
                        {
                            StringHelper.TraceLine("holdPressTimer.Start",true);
                            int seconds = StringHelper.toInt(holdTimeVal.Text);
                            holdPressTimer.Interval = TimeSpan.FromSeconds(seconds);
                            holdPressTimer.Start();
                        }
                    }
                }
            

            }
            else
            {
                // Other frames carry a code in byte 3 and a big-endian value in bytes 4 and 5.
                val = data[4] << 8 | data[5];
                switch (data[3])
                {
                    // Code 101 switches to high-speed loading; codes 102, 104, 105 and 106 are
                    // accepted with no action.
                    case 101:
                        socketHelper.adjustForceSpeed(SocketHelper.ForceLevel.HSpeedForce);
                        break;
                    case 102:
                        break;
                    case 103:
                        // Code 103 with value 0x1111 starts an automatic run: the first target
                        // goes out in tenths, so 50 becomes 500, and pressure polling begins.
                        if (val == 0x1111)
                        {
                            socketHelper.setMaxForce((int)(JCDZList[0] * 10));
                            checkPressTimer.Start();
                        }
            
                        break;
                    case 104:
                        break;
                    case 105:

                        break;
                    case 106:
                        break;
                }
            }

        }
    }
}
