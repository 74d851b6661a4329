/*
 * Connects to a measuring device over a serial port or Bluetooth LE, lists the sensors it reports,
 * and turns its text replies into live readings, a chart and two editable grids.
 * SerialService_receiveDataEvent joins fragments into lines, and
 * BluetoothLeService_receiveDataEvent classifies each line and updates realDeviceVal,
 * maxDeviceVal, realAdVal and zeroAD, which recording, zeroing and charting read. Grid cells live
 * in biaoControls under "bBiao{row}_{column}" or "bJian{row}_{column}"; recording fills
 * selectBorder, recomputes the row's derived columns and moves the selection on. MainWindow_Loaded
 * creates the services before initView, because the view and the command handlers depend on them.
 */
using log4net;
using Microsoft.Win32;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using DaltaRen.Model;

namespace DaltaRen
{
    public partial class MainWindow : Page
    {
        private List<Point> dataPoints = new List<Point>();
        private PointCollection coordinatePoints = new PointCollection();
        private DispatcherTimer newPointTimer = new DispatcherTimer();

        /// <summary>
        /// Both links share the BaseService type. deviceControlHelper sends its commands through
        /// whichever service SetService last received; initBluetoothService builds it on
        /// serialService, and Border_MouseDown_1 switches it to the link that actually connected.
        /// </summary>
        private BaseService bluetoothLeService;
        private BaseService serialService;
        private DeviceControlHelper deviceControlHelper;
        /// <summary>
        /// Holds the port, baud text and device name chosen in the connection panel;
        /// Border_MouseDown_1 passes "port:baud" to serialService.Connect, for example "COM3:9600".
        /// </summary>
        private SerialMDL connectSerial = new SerialMDL("");
        /// <summary>
        /// Set to 0 when idle, to 1 only while a Bluetooth connect is pending (Border_MouseDown_1
        /// ignores clicks in that state), and to 2 once either link connects. CleanConnectStatus
        /// and bDeviceDisConnect_Event set it back to 0.
        /// </summary>
        private int isConnectStatus = 0;

        private ScottChart Chart;
        /// <summary>
        /// Wall-clock start of a checking run. refreshChart adds the time elapsed since this moment
        /// to catchTimeBase, so chart times count from the start of the run.
        /// </summary>
        private DateTime catchBeginTime;
        /// <summary>
        /// Synthetic time of the last chart flush, on the same catchTimeBase timeline.
        /// startSenorJianDing resets it to catchTimeBase, so the first flush happens once more than
        /// 50 ms of run time has passed.
        /// </summary>
        private DateTime preFreshTime;
        private Thread threadSimData;

        /// <summary>
        /// Bound to lvSenor. Each GET_SEN reply adds one entry; getSenors and CleanConnectStatus
        /// empty it, so a re-list starts from an empty list and is filled again by the replies.
        /// </summary>
        private ObservableCollection<SenorMDL> senors = new ObservableCollection<SenorMDL>();

        //传感器AD当量值
        private double adTolmd = 0.000002956;

        private ILog _log = LogManager.GetLogger("TicketFace");

        //控件区域状态1显示实时值，显示峰值，显示零点偏移、调零和清峰值不可见；2：力值视图；3：灵敏度视图
        private int formState = 1;
        /// <summary>
        /// The sensor the device last confirmed through SelectSensorCmd, or a new unsaved SenorMDL
        /// created by btnAddSenorEvent. Many handlers read selectSenor.Id directly, so they must
        /// run only while it is set.
        /// </summary>
        private SenorMDL selectSenor = null;
        private DeviceMDL connectDevice;

        //设备实时测量值
        private double realDeviceVal = 0.0;
        /// <summary>
        /// Latest raw STD_MEAS value, before zeroAD is subtracted. Both SET_ZERO replies and
        /// bSetZeroEvent copy it into zeroAD, which makes the current reading the new zero.
        /// </summary>
        private double realAdVal = 0.0;
        /// <summary>
        /// Peak shown beside the live value. HIGH_SPEED_DATA and CAL_MEAS2 take it from the device,
        /// CAL_MEAS tracks it locally, and zeroing or starting a mode resets it to 0.
        /// </summary>
        private double maxDeviceVal = 0.0;

        /// <summary>
        /// Filled once by initBiaoBorder with every grid Border found by name. The indexer throws
        /// KeyNotFoundException for a name that was never added, so row and column arithmetic
        /// elsewhere must stay within 11×4 for bBiao and 10×6 for bJian.
        /// </summary>
        private Dictionary<string, FrameworkElement> biaoControls = new Dictionary<string, FrameworkElement>();
        /// <summary>
        /// The single highlighted cell. Recording handlers write into it, and setBorderSelect
        /// repaints it white before it moves the highlight to another cell.
        /// </summary>
        private Border selectBorder = null;

        /// <summary>
        /// Index of the last nonzero point row, set by createBiaoTable. The bBiao table then uses
        /// rows 1 to currPoint+1, because row 1 holds the zero point; getNextBiaoBorder uses this
        /// value to wrap to the next column.
        /// </summary>
        private int currPoint = 0;
        /// <summary>
        /// Point/record pairs used for the slope calculation. SetBiaoRecordEvent appends to it, but
        /// saveSenorDataList clears it and rebuilds it from the average column before
        /// bBiaoSave_MouseDown computes anything.
        /// </summary>
        private List<SenorBDData> senorDataList = new List<SenorBDData>();
        /// <summary>
        /// Point values in table row order as createBiaoTable produced them. SetBiaoRecordEvent
        /// reads entry row-1, so a table must have been built before recording.
        /// </summary>
        private List<double> BDDZList = new List<double>();

        /// <summary>
        /// Last SAV_RATIO reply text, when it was neither "true" nor "false"; that text is used as
        /// the new sensor's Id.
        /// </summary>
        private string newSenorId = "";
        /// <summary>
        /// Selects what PasswordOkEvent does after a correct password: 1 deletes the selected
        /// sensor, 2 ends checking, 3 opens the bBiao page for selectSenor. Whoever shows
        /// checkedPassword sets this value first.
        /// </summary>
        private int passwordState = 0;

        /// <summary>
        /// Subtracted from every STD_MEAS value. zeroAD stays 0.0 until a zero command succeeds.
        /// </summary>
        private double zeroAD = 0.0;
        private double xishu_a1 = 0.0;
        private double xishu_a2 = 0.0;
        private double xishu_b1 = 0.0;
        private double xishu_b2 = 0.0;

        //当前组合精度
        private int senorXSW = 2;
        /// <summary>
        /// Loaded from selectSenor.XSW when checking starts; senorXSW gets the same value there and
        /// is the one passed to rounding and to UnitHelper.GetUnitVal.
        /// </summary>
        private int DefaultSenorXSW = 2;

        //当前设置的重力加速度
        private double defaultZLJSD = 9.8;
        /// <summary>
        /// Unit text of the selected sensor. UnitHelper.GetUnitVal receives it together with
        /// unitState and defaultZLJSD to format every displayed value.
        /// </summary>
        private string DefaultSenorDW = "N";

        private bool isJian = false;
        private bool isBiao = false;

        /// <summary>
        /// Passed to UnitHelper.GetUnitVal. bChangeUnitEvent toggles it between 0 and 1, and
        /// rbgMainUnit_Checked sets it from UnitHelper.getUnitState for the chosen unit.
        /// </summary>
        private int unitState = 0;

        /// <summary>
        /// One-shot gate for GET_SEN_RAT replies. bReadDeviceBiaoEvent sets it to 1 before
        /// requesting; the first matching reply clears it and fills the table, and any other such
        /// reply is ignored.
        /// </summary>
        private int readDeviceCfg = 0;

        public ObservableCollection<SerialMDL> SerialDevices = new ObservableCollection<SerialMDL>();

        /// <summary>
        /// Accumulates received text until it ends with "\n". It is written by every receive
        /// callback, including the simData loop thread.
        /// </summary>
        private string SerialData = string.Empty;
        /// <summary>
        /// Item source of CBCGCCYJ. freshYJFileList loads it from ExportXlsHelper.JianBZListFile,
        /// and ImportExcelDataToUI adds values it finds in a workbook.
        /// </summary>
        ObservableCollection<string> YJFileList = new ObservableCollection<string>();

        /// <summary>
        /// Only work that needs no device runs here. Service creation and view binding wait for
        /// Loaded, while addIsChecked hooks the menu radio buttons so page switching is intercepted
        /// from the start.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            this.Loaded += MainWindow_Loaded;

            addIsChecked();
            Chart = new ScottChart(plot.Plot);
        }

        /// <summary>
        /// Background loop that feeds synthetic replies into the normal receive path while isSim is
        /// true, and otherwise polls every 500 ms. num sweeps by 1.1 and reverses once it passes
        /// ±30: from 29.7 it goes to 30.8, then 30.8 &gt; 30 flips ratio, giving 29.7, 28.6 and so
        /// on down past −30.
        /// </summary>
        private void simData()
        {
            double num = 0;
            double ratio = 1.1;
            while (true)
            {
                if (isSim)
                {
                    if (num > 30.0)
                        ratio = -1.1;
                    if (num < -30.0)
                        ratio = 1.1;
                    num += ratio;
                    // The eight calls together build one line. SerialService_receiveDataEvent only
                    // dispatches when the buffer ends with "\n", so the first seven fragments wait
                    // in SerialData until the "+2333\n" piece arrives.
                    SerialService_receiveDataEvent("122:"+StringHelper.toStringByDouble(num, 6));
                    SerialService_receiveDataEvent("+" + StringHelper.toStringByDouble(30.0, 6));
                    SerialService_receiveDataEvent("+672843");
                    SerialService_receiveDataEvent("+12.3");
                    SerialService_receiveDataEvent("+0.0");
                    SerialService_receiveDataEvent("+0.0");
                    SerialService_receiveDataEvent("+0.0");
                    SerialService_receiveDataEvent("+2333\n");
                    // A 10 ms pause between synthetic lines gives roughly a hundred lines a
                    // second, so refreshChart gathers several samples per 50 ms flush.
                    Thread.Sleep(10);
                }
                else
                    Thread.Sleep(500);
            }
        }

        /// <summary>
        /// Clears the list before re-adding, so calling it again from reSearchDeviceEvent reflects
        /// the ports present now without duplicates.
        /// </summary>
        private void initSerialList()
        {
            SerialDevices.Clear();
            string[] serials = SerialPort.GetPortNames();
            foreach (var port in serials)
            {
                SerialDevices.Add(new SerialMDL(port));
            }
        }

        /// <summary>
        /// Runs after both services exist. bluetoothLeService may be null, so its list is bound
        /// only when present. ItemsSource of CBCGCCYJ and initParameterDic must both be set before
        /// GetPreSaveData, because ImportExcelDataToUI looks up parameterDic and adds values to
        /// that combo's ObservableCollection.
        /// </summary>
        private void initView()
        {
            // One chart series; the 10000 is passed straight to ScottChart.setSeriesNum.
            Chart.setSeriesNum(1, 10000);
            plot.Refresh();
            initBiaoBorder();
            if (bluetoothLeService != null)
            {
                lvDevices.ItemsSource = bluetoothLeService.Devices;
                lvDevices.SelectionChanged += LvDevices_SelectionChanged;
            }
            lvSenor.ItemsSource = senors;
            lvSenor.SelectionChanged += LvSenor_SelectionChanged;

            initSerialList();
            lvSerials.ItemsSource = SerialDevices;
            lvSerials.SelectionChanged += LvSerials_SelectionChanged;
            showPanel(formState);

            checkedPassword.IsVisibleChanged += CheckedPassword_IsVisibleChanged;
            freshYJFileList();
            CBCGCCYJ.ItemsSource = YJFileList;
            // Preselects the first stored entry; with an empty list the combo stays blank, and
            // bJianRecordExportxls_Event then refuses to export.
            if (YJFileList.Count > 0)
            {
                CBCGCCYJ.SelectedValue = YJFileList[0];
            }
            UnitHelper.addUnitButton(bdUnitPanel, "rbSenorDW_");
            UnitHelper.addUnitButton(bdMainUnitPanel, "rbBiaoMainSenorDW_");
            initParameterDic();
            GetPreSaveData();
        }

        /// <summary>
        /// Reads the "SelectExcelFile" app setting. A missing key is created with
        /// ExportXlsHelper.JianTemplateFile and saved to the exe config without importing anything
        /// this run; a non-empty value imports that workbook's fields and makes it the template; an
        /// empty value does nothing.
        /// </summary>
        private void GetPreSaveData()
        {
            string savePath = ConfigurationManager.AppSettings["SelectExcelFile"];
            if (savePath == null)
            {
                Configuration configFile = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                configFile.AppSettings.Settings.Add("SelectExcelFile", ExportXlsHelper.JianTemplateFile);
                configFile.Save(ConfigurationSaveMode.Modified);
                // Refreshing the section makes later ConfigurationManager.AppSettings reads see
                // the value just saved, so bJianSelectExportxls_Event can index the key directly.
                ConfigurationManager.RefreshSection("appSettings");
            }
            else
            {
                if (savePath.Length > 0)
                {
                    ImportExcelDataToUI(savePath);
                    ExportXlsHelper.SetJianTemplate(savePath);
                }
            }
        }

        /// <summary>
        /// Focus is queued at Render priority so it runs after the overlay's visibility change has
        /// been processed; this lets a user type the password without clicking the box first.
        /// </summary>
        void CheckedPassword_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (checkedPassword.Visibility == Visibility.Visible)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() => txtPassword.Focus()));
            }
        }

        /// <summary>
        /// Toggles the measurement area for a view state. States 1 and 2 give the same layout; 3
        /// and 4 differ only in whether enlargeBorder and bigVal2SwitchBorder are visible; 0 hides
        /// both value panels and leaves lbMainSSZ unchanged. Any other number changes nothing.
        /// </summary>
        public void showPanel(int showState)
        {
            if (showState == 1||showState ==2)
            {
                lbMainSSZ.Content = "实时值";
                spFengZhi.Visibility = Visibility.Visible;
                spShiShi.Visibility = Visibility.Visible;
                spLMD.Visibility = Visibility.Collapsed;
                SUnit.Visibility = Visibility.Visible;
                enlargeBorder.Visibility = Visibility.Visible;
                bigVal2SwitchBorder.Visibility = Visibility.Visible;
            }
            else if (showState == 3)
            {
                lbMainSSZ.Content = "AD值";
                spFengZhi.Visibility = Visibility.Collapsed;
                spShiShi.Visibility = Visibility.Collapsed;
                SUnit.Visibility = Visibility.Collapsed;
                spLMD.Visibility = Visibility.Visible;
                lbRealUnit.Content = "";
                lbRealMaxValUnit.Content = "";
                enlargeBorder.Visibility = Visibility.Hidden;
                bigVal2SwitchBorder.Visibility = Visibility.Hidden;
            }else if (showState == 4)
            {
                lbMainSSZ.Content = "AD值";
                spFengZhi.Visibility = Visibility.Collapsed;
                spShiShi.Visibility = Visibility.Collapsed;
                SUnit.Visibility = Visibility.Collapsed;
                spLMD.Visibility = Visibility.Visible;
                lbRealUnit.Content = "";
                lbRealMaxValUnit.Content = "";
                enlargeBorder.Visibility = Visibility.Visible;
                bigVal2SwitchBorder.Visibility = Visibility.Visible;
            }
            else if (showState == 0)
            {
                spFengZhi.Visibility = Visibility.Collapsed;
                spShiShi.Visibility = Visibility.Collapsed;
                SUnit.Visibility = Visibility.Visible;
                spLMD.Visibility = Visibility.Collapsed;
                enlargeBorder.Visibility = Visibility.Visible;
                bigVal2SwitchBorder.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Registers every grid cell once. bBiao has 11 rows by 4 columns and bJian 10 rows by 6,
        /// and column 4 (the row average) gets no click or edit handlers in either table. A second
        /// call would throw, because Dictionary.Add rejects a name that is already present.
        /// </summary>
        private void initBiaoBorder()
        {
            for (int i = 1; i <= 4; i++)
                for (int j = 1; j <= 11; j++)
                {
                    var v = UIHelper.FindChild<Border>(tableBiao, "bBiao" + j + "_" + i);
                    if (v != null)
                    {
                        v.Background = new BrushConverter().ConvertFromString("#FFFFFF") as Brush;
                        if (i != 4)
                        {
                            // Cells outside column 4 must wrap a TextBox, since tb is used without
                            // a null check.
                            v.MouseDown += B_MouseDown;
                            TextBox tb = GetBiaoTextBox(v);
                            tb.PreviewMouseLeftButtonDown += TextBox_PreviewMouseLeftButtonDown;
                            tb.TextChanged += Biao_TextBox_TextChanged;
                        }
                        biaoControls.Add("bBiao" + j + "_" + i, v);
                    }
                }
            for (int i = 1; i <= 6; i++)
                for (int j = 1; j <= 10; j++)
                {
                    var v = UIHelper.FindChild<Border>(normalRecord, "bJian" + j + "_" + i);
                    if (v != null)
                    {
                        v.Background = new BrushConverter().ConvertFromString("#FFFFFF") as Brush;
                        if (i != 4)
                        {
                            v.MouseDown += B_MouseDown;
                            TextBox tb = GetBiaoTextBox(v);
                            tb.PreviewMouseLeftButtonDown += TextBox_PreviewMouseLeftButtonDown;
                            tb.TextChanged += Jian_TextBox_TextChanged;
                        }
                        biaoControls.Add("bJian" + j + "_" + i, v);

                        // bJian cells lose their text margin and padding so values fit the
                        // narrower six-column layout.
                        var t = GetBiaoTextBox(v);
                        if (t != null)
                        {
                            t.Margin = new Thickness(0);
                            t.Padding = new Thickness(0);
                        }
                    }
                }
        }

        /// <summary>
        /// Any edit of a reading cell, typed or written by code, recomputes that row's average in
        /// column 4.
        /// </summary>
        private void Biao_TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            Border border = GetBorderByTextBox(textBox);
            setBiaoAverageVal(border);
        }

        /// <summary>
        /// An emptied cell triggers no recalculation, so clearing a value leaves the row's average
        /// and both percentage cells as they were until another cell changes.
        /// </summary>
        private void Jian_TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox != null && textBox.Text != "")
            {
                Border border = GetBorderByTextBox(textBox);
                setJianAverageVal(border);
                setJianSZWC(border);
                setJianCFL(border);
            }
        }

        /// <summary>
        /// A click inside a TextBox selects its parent Border too, which keeps selectBorder in step
        /// with the cell the user is editing.
        /// </summary>
        private void TextBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            Border border = GetBorderByTextBox(textBox);
            if (border != null)
            {
                if (selectBorder != null)
                    selectBorder.Background = new BrushConverter().ConvertFromString("#FFFFFF") as Brush;
                setBorderSelect(border);
            }
        }

        private void TextBox_FocusableChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            Border border = GetBorderByTextBox(textBox);
            if (border != null)
            {
                if (selectBorder != null)
                    selectBorder.Background = new BrushConverter().ConvertFromString("#FFFFFF") as Brush;
                setBorderSelect(border);
            }
        }

        /// <summary>
        /// Returns null when the TextBox is not directly inside a Border. Every grid cell is a
        /// Border wrapping a single TextBox.
        /// </summary>
        private Border GetBorderByTextBox(TextBox textBox)
        {
            if (textBox.Parent is Border)
            {
                return textBox.Parent as Border;
            }
            return null;
        }

        /// <summary>
        /// Returns null when the Border holds anything other than a TextBox; callers that may meet
        /// such cells check for null.
        /// </summary>
        private TextBox GetBiaoTextBox(Border border)
        {
            if (border.Child is TextBox)
            {
                return border.Child as TextBox;
            }
            return null;
        }

        private void B_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (selectBorder != null)
                selectBorder.Background = new BrushConverter().ConvertFromString("#FFFFFF") as Brush;
            Border border = sender as Border;
            setBorderSelect(border);
        }

        /// <summary>
        /// Resets the readings and leaves bBiao mode only when the device acknowledges
        /// StopCalMessage. On failure isBiao stays true, so the next click tries to stop again.
        /// </summary>
        private async void endSenorBiaoDing()
        {
            bool statue = await deviceControlHelper.StopCalMessage();
            if (statue)
            {
                lbRealVal.Content = "---";
                lbRealMaxVal.Content = "---";
                lbRealLMD.Content = "---";
                realAdVal = 0.0;
                realDeviceVal = 0.0;
                maxDeviceVal = 0.0;
                isBiao = false;
                lbStartBiaoDing.Content = "开始标定";
            }
            else
            {
                showMsg("停止标定失败");
            }
        }

        /// <summary>
        /// StartSendMessageCmd puts the device into the STD_MEAS stream used here; on success the
        /// first reading cell is selected and the values restart from 0.
        /// </summary>
        private async void startSenorBiaoDing()
        {
            bool status = await deviceControlHelper.StartSendMessageCmd();
            if (status)
            {
                Border border = UIHelper.FindChild<Border>(tableBiao, "bBiao1_1");
                setBorderSelect(border);
                lbStartBiaoDing.Content = "停止标定";
                realAdVal = 0.0;
                realDeviceVal = 0.0;
                maxDeviceVal = 0.0;
                isBiao = true;
            }
            else
            {
                showMsg("开始标定传感器失败");
            }
        }
        /// <summary>
        /// Redraws the half-open range [stPack, endPack) of allData. It returns without touching
        /// the chart when fewer than two samples are requested or endPack exceeds allData.Count;
        /// for example endSenorJianDing with one stored sample leaves the live chart as it is.
        /// </summary>
        private void drawAllData(int stPack,int endPack)
        {
            if (endPack-stPack<2||endPack>allData.Count)
                return;
            Chart.clearData();
            for (int i = stPack;i< endPack;i++)
            {
                Chart.addData(allData[i].Value, allData[i].DateTime, false, false);
            }
            Chart.updateAxisAuto();
            plot.Refresh();
        }
        /// <summary>
        /// Resets the display and flags whatever StopCalMessage returns, unlike endSenorBiaoDing.
        /// Because several handlers call it even when no checking is running, a stop command can be
        /// sent while idle.
        /// </summary>
        private async void endSenorJianDing()
        {
            bool statue = await deviceControlHelper.StopCalMessage();
            lbRealVal.Content = "---";
            lbRealMaxVal.Content = "---";
            lbStartJianDing.Content = "开始检定";
            lbChartJianDing.Content = "开始检定";
            realAdVal = 0.0;
            realDeviceVal = 0.0;
            maxDeviceVal = 0.0;
            isJian = false;
            startCatch = false;
            // Replaces the thinned live chart with every sample stored in allData since the run
            // started.
            drawAllData(0, allData.Count);
        }

        /// <summary>
        /// Selects the sensor on the device, waits 200 ms on the UI thread, then starts
        /// measurement. Only the StartCalMessage result decides success. On success the unit,
        /// digits and chart state come from selectSenor, which must be set.
        /// </summary>
        private async void startSenorJianDing()
        {
            bool status = await deviceControlHelper.SelectSensorCmd(selectSenor.Id);
            Thread.Sleep(200);
            bool statue = await deviceControlHelper.StartCalMessage();
            if (statue)
            {
                DefaultSenorXSW = StringHelper.toInt(selectSenor.XSW);
                defaultZLJSD = StringHelper.toDouble(selectSenor.ZLXS, -1);
                DefaultSenorDW = selectSenor.DW;
                UnitHelper.checkUnitButton(UnitPanel, DefaultSenorDW);
                lbRealUnit.Content = DefaultSenorDW;
                lbRealMaxValUnit.Content = DefaultSenorDW;
                lbTbUnit.Content = "检定/校准点(" + DefaultSenorDW + ")";
                lbStartJianDing.Content = "停止检定";
                lbChartJianDing.Content = "停止检定";
                Border border = biaoControls["bJian1_1"] as Border;
                setBorderSelect(border);
                setXiShu();
                senorXSW = StringHelper.toInt(selectSenor.XSW);
                realAdVal = 0.0;
                realDeviceVal = 0.0;
                maxDeviceVal = 0.0;
                Chart.clearData();
                allData.Clear();
                chartBuf.Clear();
                // With catchBeginTime at now and preFreshTime at catchTimeBase, the first sample
                // is stamped just after catchTimeBase and the first flush comes once more than 50
                // ms of run time has passed.
                catchBeginTime= DateTime.Now;
                preFreshTime = catchTimeBase;
                // startCatch makes refreshChart keep every sample in allData for the full redraw
                // at the end of the run.
                startCatch = true;
                isJian = true;
            }
            else { showMsg("开始检定失败"); }
        }  

        /// <summary>
        /// Toggles checking for the selected sensor and does nothing when no sensor is selected.
        /// </summary>
        private async void bBeginJianDing_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (selectSenor != null)
            {
                if (!isJian)
                {
                    startSenorJianDing();
                }
                else
                {
                    endSenorJianDing();
                }
            }
        }

        private void bJianDingBack_MouseDown(object sender, MouseButtonEventArgs e)
        {
           
        }

        /// <summary>
        /// Writes the current value into the selected bJian cell. With showLMDSwitch set it copies
        /// lbRealLMD's text; otherwise maxMode index 2 records |realDeviceVal| and any other index
        /// records the peak, both formatted by GetUnitVal. The row is then recomputed and the
        /// selection moves to the next point.
        /// </summary>
        private void bJianReord_MouseDown(object sender, MouseButtonEventArgs e)
        {
            //写入数据到表格
            if (selectBorder != null)
            {
                TextBox textBox = GetBiaoTextBox(selectBorder);
                string val = selectBorder.Name;
                val = val.Replace("bJian", "");
                string[] vals = val.Split('_');
                if (vals.Length == 2)
                {
                    if (textBox != null)
                    {
                        if (showLMDSwitch)
                            textBox.Text = lbRealLMD.Content.ToString();
                        else
                        {
                            if (maxMode.SelectedIndex == 2)
                                textBox.Text = GetUnitVal(Math.Abs(realDeviceVal));
                            else
                                textBox.Text = GetUnitVal(maxDeviceVal);
                        }
                    }
                    setJianAverageVal(selectBorder);
                    setJianSZWC(selectBorder);
                    setJianCFL(selectBorder);

                    // getNextJianBorder returns the same cell at the table's end and null when the
                    // next point box is missing; the highlight stays put in both of those cases.
                    Border nextBorder = getNextJianBorder(selectBorder);
                    if (nextBorder != null)
                    {
                        setBorderSelect(nextBorder);
                    }
                }
            }
        }

        /// <summary>
        /// Null is ignored. The previous cell is repainted white and the new one highlighted with
        /// #CEE5FF. Focusing its TextBox routes keystrokes into the selected cell.
        /// </summary>
        private void setBorderSelect(Border b)
        {
            if (b == null)
                return;
            if (selectBorder != null)
                selectBorder.Background = new BrushConverter().ConvertFromString("#FFFFFF") as Brush;
            b.Background = new BrushConverter().ConvertFromString("#CEE5FF") as Brush;
            selectBorder = b;
            TextBox tb = GetBiaoTextBox(b);
            if (tb != null)
            {
                tb.Focus();
            }
        }

        /// <summary>
        /// Records the current value into the selected bBiao cell. tempValue is getDeviceRatio() ×
        /// realDeviceVal, and anything below getDeviceDataAcc() becomes 0. For example, ratio 0.002
        /// and realDeviceVal 1000 give 2, while 0.004 against an accuracy of 0.01 gives 0.
        /// </summary>
        private void SetBiaoRecordEvent(object sender, MouseButtonEventArgs e)
        {
            if (selectBorder != null)
            {
                TextBox textBox = GetBiaoTextBox(selectBorder);
                string val = selectBorder.Name;
                val = val.Replace("bBiao", "");
                string[] vals = val.Split('_');

                double tempValue = DeviceHelper.getDeviceRatio() * realDeviceVal;
                if (tempValue < DeviceHelper.getDeviceDataAcc())
                {
                    tempValue = 0;
                }

                //写入数据到表格
                if (vals.Length == 2)
                {
                    SenorBDData d = new SenorBDData();

                    // The point value comes from BDDZList by row number, so row 3 uses entry 2;
                    // the list must have been built by createBiaoTable.
                    d.BDD = BDDZList[StringHelper.toInt(vals[0]) - 1];
                    d.Record = StringHelper.toDouble(tempValue.ToString(), DeviceHelper.getDeviceDataBit());
                    if (textBox != null)
                    {
                        // The cell shows the value rounded to getDeviceDataBit() digits, and its
                        // TextChanged handler recomputes the row average.
                        textBox.Text = StringHelper.toStringByDouble(StringHelper.toDouble(tempValue.ToString(), DeviceHelper.getDeviceDataBit()), DeviceHelper.getDeviceDataBit());
                        d.Record = StringHelper.toDouble(tempValue.ToString(), 6);
                    }

                    setBiaoAverageVal(selectBorder);
                    // This entry is discarded at save time, because saveSenorDataList rebuilds
                    // senorDataList from the average column.
                    senorDataList.Add(d);
                    Border nextBorder = getNextBiaoBorder(selectBorder);
                    if (nextBorder != null)
                        setBorderSelect(nextBorder);
                }
            }
        }

        /// <summary>
        /// Averages, as decimals, the parsable texts in columns 1–3 of the row and writes the
        /// result to column 4. For example "1.2", "1.4" and an empty cell give 2.6 / 2 = 1.3. When
        /// no cell parses, column 4 keeps its previous text.
        /// </summary>
        private void setBiaoAverageVal(Border border)
        {
            string val = border.Name;
            val = val.Replace("bBiao", "");
            string[] vals = val.Split('_');
            if (vals.Length == 2)
            {
                int x = StringHelper.toInt(vals[0]);

                Decimal avgVal = new Decimal();
                int cnt = 0;

                for (int i = 1; i <= 3; i++)
                {
                    Border b = biaoControls["bBiao" + x + "_" + i] as Border;
                    TextBox cellBox = GetBiaoTextBox(b);
                    decimal cellVal;
                    if (cellBox != null && cellBox.Text != "" && decimal.TryParse(cellBox.Text, out cellVal))
                    {
                        avgVal += cellVal;
                        cnt++;
                    }
                }
                Border cellBorder = biaoControls["bBiao" + x + "_" + 4] as Border;
                var avgBox = GetBiaoTextBox(cellBorder);
                if (avgBox != null && cnt != 0)
                {
                    avgBox.Text = (avgVal / cnt).ToString();
                }
            }
        }

        /// <summary>
        /// Fills column 5 with (point − average) / average × 100 followed by "%", formatted with 1
        /// or 2 digits according to rbJianXSW_1 and rbJianXSW_2 (default 1). For point 100 and
        /// average 98 this is about 2.04 before formatting. A zero average gives "0%".
        /// </summary>
        private void setJianSZWC(Border border)
        {
            int bit = 1;
            if (rbJianXSW_1.IsChecked.GetValueOrDefault())
            {
                bit = 1;
            }
            else if (rbJianXSW_2.IsChecked.GetValueOrDefault())
            {
                bit = 2;
            }

            string val = border.Name;
            val = val.Replace("bJian", "");
            string[] vals = val.Split('_');
            if (vals.Length == 2)
            {
                int x = StringHelper.toInt(vals[0]);

                // The point value for row x lives outside the grid in the TextBox "tbBiaoJD{x}";
                // without that box column 5 is not updated.
                TextBox jdz = UIHelper.FindChild<TextBox>(normalRecord, "tbBiaoJD" + x);
                if (jdz != null)
                {
                    double jdzv = StringHelper.toDouble(jdz.Text, bit);

                    Border cellBorder = biaoControls["bJian" + x + "_" + 4] as Border;
                    var avgBox = GetBiaoTextBox(cellBorder);
                    if (avgBox != null)
                    {
                        double pjz = StringHelper.toDouble(avgBox.Text, -1);
                        string res = "0";
                        if (pjz == 0)
                        {
                            res = "0";
                        }
                        else
                        {
                            res = StringHelper.toStringByDouble((jdzv - pjz) / pjz * 100, bit);
                        }

                        cellBorder = biaoControls["bJian" + x + "_" + 5] as Border;
                        TextBox resultBox = GetBiaoTextBox(cellBorder);
                        if (resultBox != null)
                        {
                            resultBox.Text = res + "%";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills column 6 with (max − min) / average × 100 over the non-empty readings in columns
        /// 1–3. For readings 99, 101 and 100 with average 100 this gives 2 → "2%". With one reading
        /// or none, or with a zero average, it writes "0%".
        /// </summary>
        private void setJianCFL(Border border)
        {
            int bit = 1;
            if (rbJianXSW_1.IsChecked.GetValueOrDefault())
            {
                bit = 1;
            }
            else if (rbJianXSW_2.IsChecked.GetValueOrDefault())
            {
                bit = 2;
            }

            string val = border.Name;
            val = val.Replace("bJian", "");
            string[] vals = val.Split('_');
            if (vals.Length == 2)
            {
                int x = StringHelper.toInt(vals[0]);
                double max = 0;
                double min = 0;
                int m = 0;
                for (int i = 1; i <= 3; i++)
                {
                    Border b = biaoControls["bJian" + x + "_" + i] as Border;
                    TextBox cellBox = GetBiaoTextBox(b);
                    if (cellBox != null && cellBox.Text != "")
                    {
                        m++;
                        double v = StringHelper.toDouble(cellBox.Text, -1);
                        if (i == 1)
                        {
                            max = v;
                            min = v;
                        }
                        else
                        {
                            if (v > max)
                            {
                                max = v;
                            }

                            if (v < min)
                            {
                                min = v;
                            }
                        }
                    }
                }
                // m counts non-empty readings; a spread needs at least two.
                if (m <= 1)
                {
                    Border b = biaoControls["bJian" + x + "_" + 6] as Border;
                    TextBox cellBox = GetBiaoTextBox(b);
                    if (cellBox != null)
                    {
                        cellBox.Text = "0" + "%";
                    }
                }
                else
                {
                    Border cellBorder = biaoControls["bJian" + x + "_" + 4] as Border;
                    var avgBox = GetBiaoTextBox(cellBorder);
                    if (avgBox != null)
                    {
                        double pjz = StringHelper.toDouble(avgBox.Text, bit);
                        double res = 0.0;
                        if (pjz == 0)
                        {
                            res = 0;
                        }
                        else
                        {
                            res = StringHelper.toDouble((max - min) / pjz * 100, bit);
                        }

                        cellBorder = biaoControls["bJian" + x + "_" + 6] as Border;
                        TextBox resultBox = GetBiaoTextBox(cellBorder);
                        if (resultBox != null)
                        {
                            resultBox.Text = res + "%";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Averages the non-empty readings in columns 1–3 into column 4, using as digit count the
        /// fraction length of the last reading that contains a '.'. For "10.25", "10.3" and "10.2"
        /// the average 10.25 is formatted with 1 digit, because "10.2" is the last such reading.
        /// </summary>
        private void setJianAverageVal(Border border)
        {
            int bit = 0;
            string val = border.Name;
            val = val.Replace("bJian", "");
            string[] vals = val.Split('_');
            if (vals.Length == 2)
            {
                int x = StringHelper.toInt(vals[0]);
                double allVal = 0.0;
                int cnt = 0;

                for (int i = 1; i <= 3; i++)
                {
                    Border b = biaoControls["bJian" + x + "_" + i] as Border;
                    TextBox cellBox = GetBiaoTextBox(b);
                    if (cellBox != null && cellBox.Text != "")
                    {
                        if (cellBox.Text.Split('.').Length > 1)
                        {
                            bit = cellBox.Text.Split('.')[1].Length;
                        }
                        allVal += StringHelper.toDouble(cellBox.Text, -1);
                        cnt++;
                    }
                }

                Border cellBorder = biaoControls["bJian" + x + "_" + 4] as Border;
                var avgBox = GetBiaoTextBox(cellBorder);
                if (avgBox != null)
                {
                    avgBox.Text = StringHelper.toStringByDouble(allVal / cnt, bit);
                }
            }
        }

        /// <summary>
        /// Moves down the current column through rows 1 to currPoint+1, then to row 1 of the next
        /// column, and after column 3 returns the same cell. With currPoint 5, bBiao6_1 leads to
        /// bBiao1_2 and bBiao6_3 stays on bBiao6_3.
        /// </summary>
        private Border getNextBiaoBorder(Border border)
        {
            string val = border.Name;
            val = val.Replace("bBiao", "");
            string[] vals = val.Split('_');
            if (vals.Length == 2)
            {
                int x = StringHelper.toInt(vals[0]);
                int y = StringHelper.toInt(vals[1]);

                if (x < currPoint + 1)
                {
                    return biaoControls["bBiao" + (x + 1) + "_" + y] as Border;
                }
                else if (y < 3)
                {
                    return biaoControls["bBiao" + 1 + "_" + (y + 1)] as Border;
                }
                else
                {
                    return border;
                }
            }
            return null;
        }

        /// <summary>
        /// Moves down the column through rows 1 to 10, then to row 1 of the next column, and
        /// returns the same cell at bJian10_3. It only checks that the next tbBiaoJD box exists,
        /// not that it holds a point value, so the selection passes through empty rows as well.
        /// </summary>
        private Border getNextJianBorder(Border border)
        {
            string val = border.Name;
            val = val.Replace("bJian", "");
            string[] vals = val.Split('_');
            if (vals.Length == 2)
            {
                int x = StringHelper.toInt(vals[0]);
                int y = StringHelper.toInt(vals[1]);

                if (x == 10 && y == 3)
                {
                    return border;
                }

                TextBox di = null;

                if (x + 1 > 10)
                {
                    di = UIHelper.FindChild<TextBox>(normalRecord, "tbBiaoJD" + (1));
                    if (di == null)
                        return null;

                    return biaoControls["bJian" + (1) + "_" + (y + 1)] as Border;
                }

                di = UIHelper.FindChild<TextBox>(normalRecord, "tbBiaoJD" + (x + 1));
                if (di == null)
                    return null;

                return biaoControls["bJian" + (x + 1) + "_" + y] as Border;
            }
            return null;
        }

        /// <summary>
        /// Model and range must both be filled before bBiao mode can start or stop; the click then
        /// toggles the mode according to isBiao.
        /// </summary>
        private async void bBeginBiao_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if(tbMainSenorXH.Text.Length==0 || tbMainSenorLC.Text.Length == 0)
            {
                showMsg("传感器型号或者量程不能为空！");
                return;
            }                
            if (isBiao)
            {
                endSenorBiaoDing();
            }
            else
            {
                startSenorBiaoDing();
            }
        }

        /// <summary>
        /// Rebuilds senorDataList from the average column. Rows are read from 1 until the first
        /// empty point box, and each record is the average divided by getDeviceRatio(), which
        /// undoes the scaling in SetBiaoRecordEvent. For example, average 2 with ratio 0.002 gives
        /// a record of 1000. The list is then sorted with SenorBDData's own comparison.
        /// </summary>
        private void saveSenorDataList()
        {
            senorDataList.Clear();
            for (int i = 1; i <= 11; i++)
            {
                var xz = UIHelper.FindChild<TextBox>(tableBiao, "tbMainBiaoBDD" + i);
                if (xz == null || xz.Text == "")
                {
                    break;
                }

                for (int j = 4; j <= 4; j++)
                {
                    SenorBDData data = new SenorBDData();

                    var b = UIHelper.FindChild<Border>(tableBiao, "bBiao" + i + "_" + j);
                    TextBox t = b.Child as TextBox;

                    double val = StringHelper.toDouble(t.Text, -1) / DeviceHelper.getDeviceRatio();
                    data.Record = val;
                    data.BDD = StringHelper.toDouble(xz.Text, -1);
                    senorDataList.Add(data);
                }
            }

            senorDataList.Sort();
        }

        /// <summary>
        /// Checks the table, builds the slope string and sends it. Saving needs at least two rows,
        /// a first point of 0 after sorting, model, range and serial text, at least one nonzero
        /// point and at least one average.
        /// </summary>
        private async void bBiaoSave_MouseDown(object sender, MouseButtonEventArgs e)
        {
            saveSenorDataList();

            int dataSize = senorDataList.Count;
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
            if (tbMainSenorXH.Text == "" || tbMainSenorLC.Text == "" || tbMainSenorBH.Text == "")
            {
                showMsg("型号、量程或者出厂编号都不能为空");
                return;
            }

            bool isAvgEmpty = true;
            bool isBDEmpty = true;
            for (int i = 1; i <= 11; i++)
            {
                var tbBiaoBD = UIHelper.FindChild<TextBox>(tableBiao, "tbMainBiaoBDD" + i);
                if (tbBiaoBD.Text != "0" && tbBiaoBD.Text != "")
                    isBDEmpty = false;
                var bb = UIHelper.FindChild<Border>(tableBiao, "bBiao" + i + "_" + 4);
                var tb = bb.Child as TextBox;
                if (tb.Text == "")
                    continue;
                else
                    isAvgEmpty = false;
            }
            if (isAvgEmpty || isBDEmpty)
            {
                showMsg("标定点不能全为0，平均值不能全为空");
                return;
            }

            string Kstring = "";
            for (int i = 1; i < senorDataList.Count; i++)
            {
                // Each slope is the rise in point divided by the rise in record between
                // neighbouring entries. For entries (0, 0), (100, 1000) and (200, 2100), K1 = 100
                // / 1000 = 0.1 and K2 = 100 / 1100 ≈ 0.0909.
                var K = (senorDataList[i].BDD - senorDataList[i - 1].BDD) / (senorDataList[i].Record - senorDataList[i - 1].Record);
                senorDataList[i].K = K;
                if (i == dataSize - 1)
                {
                    // The string alternates integer record and slope, for example
                    // "1000+0.1+2100+0.0909…". The zero entry adds nothing, and only the last pair
                    // omits the trailing "+". KstringToData parses this same layout back.
                    Kstring = Kstring + StringHelper.toInt(senorDataList[i].Record) + "+" + senorDataList[i].K;
                }
                else
                {
                    Kstring = Kstring + StringHelper.toInt(senorDataList[i].Record) + "+" + senorDataList[i].K + "+";
                }
            }

            // The export prompt comes before the device command. Cancel only skips the spreadsheet
            // export; the slopes are still sent.
            MessageBoxResult dr = System.Windows.MessageBox.Show("是否保存标定数据", "提示", MessageBoxButton.OKCancel, MessageBoxImage.Question);
            // 如果用户选择Yes   
            if (dr == MessageBoxResult.OK)
            {
                ExportBiaoXlsEvent(null, null);
            }

            bool status = await deviceControlHelper.SaveSensorRatioCmd(Kstring);
            if (!status)
            {
                showMsg("发送标定数据失败");
            }

            // After a table was loaded from a file, the selected sensor's base info is saved as
            // well, with a 200 ms pause between commands.
            if (isImport && selectSenor != null)
            {
                // The flag is cleared before the awaits, so a second save click does not send the
                // base info again.
                isImport = false;
                addSenorInfo(selectSenor.Id);
                Thread.Sleep(200);
                await deviceControlHelper.SaveSensorBaseCmd(selectSenor);
            }
        }

        private void LvSenor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes, including the clearing caused by senors.Clear(), go through
            // ChooseSenor, which ignores null.
            SenorMDL senorMDL = lvSenor.SelectedItem as SenorMDL;
            ChooseSenor(senorMDL);
        }

        /// <summary>
        /// Parses four text properties of selectSenor into the xishu fields; selectSenor must be
        /// set.
        /// </summary>
        private void setXiShu()
        {
            xishu_a1 = StringHelper.toDouble(selectSenor.BDXSAY, -1);
            xishu_b1 = StringHelper.toDouble(selectSenor.BDXSBY, -1);
            xishu_a2 = StringHelper.toDouble(selectSenor.BDXSAL, -1);
            xishu_b2 = StringHelper.toDouble(selectSenor.BDXSBL, -1);
        }

        /// <summary>
        /// The device must confirm the selection before selectSenor changes and both sensor panels
        /// are filled; the bBiao table is then cleared for the new sensor. The begin-checking
        /// button is shown before that confirmation arrives.
        /// </summary>
        private async void ChooseSenor(SenorMDL senorMDL)
        {
            if (senorMDL != null)
            {
                bBeginJianDing.Visibility = Visibility.Visible;
                bool status = await deviceControlHelper.SelectSensorCmd(senorMDL.Id);
                if (status)
                {
                    selectSenor = senorMDL;
                    showSenorInfo(senorMDL);
                    showBiaoMainSenorInfo(senorMDL);
                    clearBiaoData();
                }
                else { showMsg("选择传感器失败"); }
            }
        }

        /// <summary>
        /// Columns are cleared in order 1 to 4. The reading columns empty first, so their
        /// TextChanged recalculations find nothing to parse and leave column 4 alone, and column 4
        /// is then cleared last.
        /// </summary>
        private void clearBiaoData()
        {
            for (int i = 1; i <= 4; i++)
                for (int j = 1; j <= 11; j++)
                {
                    var v = UIHelper.FindChild<Border>(tableBiao, "bBiao" + j + "_" + i);
                    if (v != null)
                    {
                        TextBox tb = GetBiaoTextBox(v);
                        tb.Text = "";
                    }
                }
        }
        /// <summary>
        /// Deletion is password-gated. This only arms passwordState 1 and shows the overlay, and
        /// PasswordOkEvent performs the deletion.
        /// </summary>
        private void btnDelSenorEvent(object sender, MouseButtonEventArgs e)
        {
            if (selectSenor != null)
            {
                passwordState = 1;
                txtPassword.Password = "";
                checkedPassword.Visibility = Visibility.Visible;
            }
            else
            {
                showMsg("请先选择传感器");
            }
        }

        /// <summary>
        /// The device command uses selectSenor.Id, while the list removal uses the list's selected
        /// item; the two normally match because choosing a list entry sets selectSenor. After
        /// success both sensor panels are reset from an empty SenorMDL.
        /// </summary>
        private async void delSenor()
        {
            SenorMDL senorMDL = lvSenor.SelectedItem as SenorMDL;
            bool status = await deviceControlHelper.DelSensorCmd(selectSenor.Id);
            if (status)
            {
                senors.Remove(senorMDL);
                selectSenor = null;
                showBiaoMainSenorInfo(new SenorMDL());
                showSenorInfo(new SenorMDL());
                showMsg("删除传感器成功");
            }
            else
            {
                showMsg("删除传感器失败");
            }
        }

        /// <summary>
        /// Rejects an empty or "0" value in tbSenorZLXS, then copies the form into selectSenor and
        /// sends it. The positive outcome is handled by the SAV_SEN_BASE or ACK_SEN_BAS_SAV reply,
        /// which re-lists the sensors.
        /// </summary>
        private async void btnSaveSenor_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (tbSenorZLXS.Text.Equals("0") || tbSenorZLXS.Text.Equals(""))
            {
                System.Windows.MessageBox.Show("重力加速度不能为空或者0");
                return;
            }
            if (selectSenor != null)
            {
                getSenorInfo(selectSenor);
                bool status = await deviceControlHelper.SaveSensorBaseCmd(selectSenor);
                if (!status)
                {
                    showMsg("保存传感器信息失败");
                }
            }
        }

        /// <summary>
        /// Rebuilds the bBiao point column from the range when the 5 or 8 preset is checked. The
        /// custom choice only reveals tbMainSenorBDDS_0, whose TextChanged handler builds the
        /// table. An empty range returns early, and any exception is swallowed, leaving the table
        /// as it was.
        /// </summary>
        private void rbgMainSenorBDDS_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (tbMainSenorLC.Text == "")
                {
                    return;
                }
                int lc = StringHelper.toInt(tbMainSenorLC.Text);

                if (rbgMainSenorBDDS_0.IsChecked.Value)
                {
                    tbMainSenorBDDS_0.Visibility = Visibility.Visible;
                    lbMainSenorBDDS.Visibility = Visibility.Visible;
                }
                else if (rbgMainSenorBDDS_5.IsChecked.Value)
                {
                    createBiaoTable(lc, 5);
                }
                else if (rbgMainSenorBDDS_8.IsChecked.Value)
                {
                    createBiaoTable(lc, 8);
                }
            }
            catch { }
        }

        /// <summary>
        /// Blocks any typed text that contains a non-digit, so "-" and "." are rejected as well as
        /// letters.
        /// </summary>
        private void tb_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex re = new Regex("[^0-9]+");
            e.Handled = re.IsMatch(e.Text);
        }

        private void tbMainSenorBDDS_0_TextChanged(object sender, TextChangedEventArgs e)
        {
            int lc = StringHelper.toInt(tbMainSenorLC.Text);
            int point = StringHelper.toInt(tbMainSenorBDDS_0.Text);
            createBiaoTable(lc, point);
        }

        /// <summary>
        /// Fills the bBiao point boxes with range × fraction for 1 to 10 points; other counts are
        /// ignored. Row 1 is always 0. The presets 5, 8 and 10 use fixed tables, and the 8-point
        /// table has no 0.7. Other counts use steps of round(1/point, 2) and force the last to 1:
        /// point 3 and range 300 give roughly 0, 99, 198, 300.
        /// </summary>
        private void createBiaoTable(int lc, int point)
        {
            if (point <= 0 || point > 10)
            {
                return;
            }
            // currPoint set here bounds getNextBiaoBorder, so the selection only walks rows that
            // have points.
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
            // BDDZList is rebuilt together with the boxes, so its indexes always match the rows
            // shown.
            BDDZList.Clear();

            double[] tb = null;
            if (point == 5)
            {
                tb = new double[] { 0, 0.2, 0.4, 0.6, 0.8, 1 };
            }
            else if (point == 8)
            {
                tb = new double[] { 0, 0.1, 0.2, 0.3, 0.4, 0.5, 0.6, 0.8, 1 };
            }
            else if (point == 10)
            {
                tb = new double[] { 0, 0.1, 0.2, 0.3, 0.4, 0.5, 0.6, 0.7, 0.8, 0.9, 1 };
            }
            else
            {
                var tbl = new List<double>();
                tbl.Add(0);
                double step = Math.Round(1.0 / point, 2);
                for (int i = 1; i <= point; i++)
                {
                    if (i == point)
                    {
                        tbl.Add(1);
                    }
                    else
                    {
                        tbl.Add(step * i);
                    }
                }
                tb = tbl.ToArray();
            }

            if (tb != null)
            {
                for (int i = 0; i < tb.Length; i++)
                {
                    var bdd = UIHelper.FindChild<TextBox>(tableBiao, "tbMainBiaoBDD" + (i + 1));
                    if (bdd != null)
                    {
                        bdd.Text = (lc * tb[i]).ToString();
                        BDDZList.Add(lc * tb[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Same fractions as createBiaoTable without the zero row, written into the ten tbBiaoJD
        /// boxes. currPoint and BDDZList are left untouched, since the bJian table does not use
        /// them.
        /// </summary>
        private void createJianTable(int lc, int point)
        {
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

            double[] tb = null;
            if (point == 5)
            {
                tb = new double[] { 0.2, 0.4, 0.6, 0.8, 1 };
            }
            else if (point == 8)
            {
                tb = new double[] { 0.1, 0.2, 0.3, 0.4, 0.5, 0.6, 0.8, 1 };
            }
            else if (point == 10)
            {
                tb = new double[] { 0.1, 0.2, 0.3, 0.4, 0.5, 0.6, 0.7, 0.8, 0.9, 1 };
            }
            else
            {
                var tbl = new List<double>();
                double step = Math.Round(1.0 / point, 2);
                for (int i = 1; i <= point; i++)
                {
                    if (i == point)
                    {
                        tbl.Add(1);
                    }
                    else
                    {
                        tbl.Add(step * i);
                    }
                }
                tb = tbl.ToArray();
            }

            if (tb != null)
            {
                for (int i = 0; i < tb.Length; i++)
                {
                    var di = UIHelper.FindChild<TextBox>(normalRecord, "tbBiaoJD" + (i + 1));
                    if (di != null)
                    {
                        di.Text = (lc * tb[i]).ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Copies a sensor into the bBiao header fields. The XSW radio is checked only for "1" to
        /// "4"; any other value leaves the previous radio state as it was.
        /// </summary>
        private void showBiaoMainSenorInfo(SenorMDL senorMDL)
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
        /// Reverse of showBiaoMainSenorInfo for the fields it writes back, with XSW falling back to
        /// "1" when no radio is checked and DW taken from the checked unit button.
        /// </summary>
        private void getMainSenorInfo(SenorMDL senorMDL)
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
        /// Rebuilds UnitPanel with one radio button per unit UnitHelper returns for the sensor's
        /// unit. Each is named "rbgMainUnit_&lt;unit&gt;", which rbgMainUnit_Checked splits on '_'
        /// to recover the unit. A null list leaves the old buttons in place.
        /// </summary>
        private void addUnitGroupButton(string unit)
        {
            string[] alDataList = UnitHelper.getUnitsFromUnit(unit);
            if (alDataList != null)
            {
                UnitPanel.Children.Clear();
                for (var i = 0; i < alDataList.Length; i++)
                {
                    RadioButton radioButtonItem = new RadioButton();
                    radioButtonItem.Content = alDataList[i];
                    radioButtonItem.Name = "rbgMainUnit_" + alDataList[i];
                    radioButtonItem.Click += this.rbgMainUnit_Checked;
                    UnitPanel.Children.Add(radioButtonItem);
                }
            }
        }

        /// <summary>
        /// Fills the settings form, the header labels and the main-page labels from one sensor, or
        /// blanks them all for null. The date box tbCGJDRQ is filled with today's date only when it
        /// is empty, so a date typed by the user survives a sensor change.
        /// </summary>
        private void showSenorInfo(SenorMDL senorMDL)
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
                MainSenorLC.Content = senorMDL.LC + senorMDL.DW;
                MainSenorJSZB.Content = senorMDL.JSZB;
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
            else {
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
        /// Copies the settings form back into the sensor and stamps BCBDRQ with today's date. XSW
        /// stays unchanged when no radio is checked.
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
            // This date uses "yyyy-MM-dd"; addSenorInfo and ExportBiaoXlsEvent stamp the same
            // property with a different pattern.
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
        /// Sends SelectSensorCmd("0") three times with 100 ms pauses, and only the last result
        /// counts. On success it opens the bBiao page with a fresh SenorMDL that has no Id and ZLXS
        /// "9.7883". The Id arrives later in a SAV_RATIO reply and is stored by addSenorInfo.
        /// </summary>
        private async void btnAddSenorEvent(object sender, MouseButtonEventArgs e)
        {
            //传感器切换
            bool status = await deviceControlHelper.SelectSensorCmd("0");
            Thread.Sleep(100);
            status = await deviceControlHelper.SelectSensorCmd("0");
            Thread.Sleep(100);
            status = await deviceControlHelper.SelectSensorCmd("0");
            if (status)
            {
                sensorChoose.Visibility = Visibility.Hidden;
                labelButton.IsChecked = true;

                SenorMDL senorMDL = new SenorMDL();
                senorMDL.XH = "";
                senorMDL.LC = "";
                senorMDL.BH = "";
                senorMDL.ZLXS = "9.7883";
                selectSenor = senorMDL;
                showBiaoMainSenorInfo(senorMDL);

                int lc = StringHelper.toInt(tbMainSenorLC.Text);
                // getPointVal returns 0 when no point radio is checked, and createBiaoTable
                // ignores 0, so the table may stay empty until the user chooses a count.
                createBiaoTable(lc, getPointVal());
            }
            else
            {
                showMsg("开始标定传感器失败");
            }
        }

        /// <summary>
        /// Needs model and range text and a selected sensor. After the device confirms the
        /// selection, it arms passwordState 3 so the password overlay decides whether the bBiao
        /// page opens.
        /// </summary>
        private async void btnBiaoSenorEvent(object sender, MouseButtonEventArgs e)
        {
            if (tbSenorXH.Text.Length == 0 || tbSenorLC.Text.Length == 0 )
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
        /// Returns the custom count, 5, 8 or 0 when nothing is checked.
        /// </summary>
        private int getPointVal()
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
        /// The CheckBox's Tag carries the device Id; finding that device turns the click into a
        /// list selection, which LvDevices_SelectionChanged then handles.
        /// </summary>
        private void lbDeviceCheck_Event(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            string deviceId = checkBox.Tag.ToString();
            foreach (DeviceMDL mdl in bluetoothLeService.Devices)
            {
                if (mdl.Id == deviceId)
                {
                    lvDevices.SelectedItem = mdl;
                }
            }
        }

        /// <summary>
        /// Bluetooth and serial selections are exclusive. Clearing the serial selection raises
        /// LvSerials_SelectionChanged, which shows deviceSelPanel, so hiding the panel last keeps
        /// it hidden for a Bluetooth choice. IsCheck ends true on at most the one selected device.
        /// </summary>
        private void LvDevices_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lvDevices.SelectedItem != null) lvSerials.SelectedItem = null;
            foreach (DeviceMDL mdl in bluetoothLeService.Devices)
            {
                mdl.IsCheck = false;
            }
            var v = lvDevices.SelectedItem as DeviceMDL;
            if (v != null)
            {
                v.IsCheck = true;
            }
            deviceSelPanel.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Clearing the Bluetooth selection runs LvDevices_SelectionChanged first, which hides
        /// deviceSelPanel; showing it afterwards leaves the port settings visible for a serial
        /// choice.
        /// </summary>
        private void LvSerials_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lvSerials.SelectedItem != null) lvDevices.SelectedItem = null;
            deviceSelPanel.Visibility = Visibility.Visible;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // A Page raises Loaded again each time it re-enters the visual tree, and running
            // initView twice would throw on the duplicate Dictionary.Add keys in initBiaoBorder
            // and initParameterDic.
            this.Loaded -= MainWindow_Loaded;
            initSerialService();
            initBluetoothService();
            initView();
            loadCellChoose.Visibility = Visibility.Visible;
        }

        private void initSerialService()
        {
            // GetInstance returns the shared serial service. Its disconnect event goes to the same
            // handler as the Bluetooth one, so losing either link clears the sensor state.
            serialService = SerialService.GetInstance();
            serialService.receiveDataEvent += SerialService_receiveDataEvent;
            serialService.deviceConnectStateEvent += BluetoothLeService_deviceConnectStateEvent;
        }

        /// <summary>
        /// Both links are closed, but only the Bluetooth handlers are removed; initBluetoothService
        /// adds them again, which is why bDeviceDisConnect_Event calls it right after.
        /// </summary>
        private void disConnect()
        {
            serialService.DisConnect();
            if (bluetoothLeService != null)
            {
                bluetoothLeService.DisConnect();

                bluetoothLeService.receiveDataEvent -= SerialService_receiveDataEvent;
                bluetoothLeService.deviceConnectStateEvent -= BluetoothLeService_deviceConnectStateEvent;
            }
        }

        /// <summary>
        /// Creates a new DeviceControlHelper on serialService every time, so after a reconnect
        /// commands go to the serial link until Border_MouseDown_1 switches them. Without Bluetooth
        /// support only the serial path remains.
        /// </summary>
        private void initBluetoothService()
        {
            bluetoothLeService = BluetoothLeService.GetInstance();
            deviceControlHelper = new DeviceControlHelper(serialService);

            if (bluetoothLeService != null)
            {
                bluetoothLeService.receiveDataEvent += SerialService_receiveDataEvent;
                bluetoothLeService.deviceConnectStateEvent += BluetoothLeService_deviceConnectStateEvent;
                lvDevices.ItemsSource = bluetoothLeService.Devices;

                bluetoothLeService.StartScan();
            }
        }

        /// <summary>
        /// Forgets the connected device and selected sensor, blanks the sensor panels and empties
        /// the sensor list.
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
        /// Only a disconnect is handled; other state changes are ignored here.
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
        /// All displayed values go through UnitHelper.GetUnitVal with the current digits, sensor
        /// unit, unitState and defaultZLJSD.
        /// </summary>
        private string GetUnitVal(double vv)
        {
            return UnitHelper.GetUnitVal(senorXSW, DefaultSenorDW, unitState,defaultZLJSD, vv);
        }

        /// <summary>
        /// Fragments are appended until the buffer ends with "\n", then one or more complete lines
        /// are parsed on the UI thread, and empty pieces between newlines are skipped. The buffer
        /// is taken and cleared before that UI callback, so later text waits for its own newline.
        /// </summary>
        private void SerialService_receiveDataEvent(string data)
        {
            SerialData = SerialData + data;
            if (SerialData.EndsWith("\n"))
            {
                // The text is copied and the buffer cleared before the UI callback is queued,
                // because the lambda runs later while receive callbacks, possibly on other
                // threads, may keep appending.
                string buffered = SerialData;
                SerialData = string.Empty;
                this.Dispatcher.InvokeAsync(() =>
                {
                    int cnt = buffered.Count(f => f == '\n');
                    // A single line is passed on with its newline removed. With several lines, for
                    // example "A\nB\n", Split gives "A", "B" and a trailing "", and the empty
                    // piece is skipped.
                    if (cnt == 1)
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
        /// Samples waiting for the next chart flush; refreshChart clears it after each one.
        /// </summary>
        List<MeasureModel> chartBuf = new List<MeasureModel>();
        /// <summary>
        /// Fixed origin of the chart timeline. Each sample is stamped with this date plus the time
        /// since catchBeginTime.
        /// </summary>
        DateTime catchTimeBase = new DateTime(2000, 12, 1);
        //采集数据
        List<MeasureModel> allData = new List<MeasureModel>();
        /// <summary>
        /// When true, refreshChart also keeps every sample in allData so the whole run can be
        /// redrawn by drawAllData.
        /// </summary>
        bool startCatch = false;
        bool isSim = false;
        /// <summary>
        /// Set after bReadBiaoFileEvent loads a table; bBiaoSave_MouseDown then also saves the
        /// selected sensor's base info and clears the flag.
        /// </summary>
        bool isImport = false;
        /// <summary>
        /// Stamps each displayed value and adds it to the chart in batches. When more than 50 ms
        /// has passed since preFreshTime, the buffered samples are spread evenly between the first
        /// and last timestamps, so lines delivered together do not share one instant. For example,
        /// five samples spanning 60 ms are placed at 0, 15, 30, 45 and 60 ms.
        /// </summary>
        private void refreshChart()
        {
           DateTime ctime= catchTimeBase.AddTicks((DateTime.Now - catchBeginTime).Ticks);
            if (startCatch)
            {
                // allData gets its own MeasureModel, so the later respacing of chartBuf does not
                // change the stored timestamps.
                allData.Add(new MeasureModel() { Value = realDeviceVal, DateTime = ctime });
            }
            chartBuf.Add(new MeasureModel() { Value = realDeviceVal, DateTime =ctime });
            if (ctime-preFreshTime > TimeSpan.FromMilliseconds(50))
            {
                preFreshTime = ctime;
                if (chartBuf.Count > 1)
                {
                    long spanTicks = (chartBuf[chartBuf.Count-1].DateTime - chartBuf[0].DateTime).Ticks;
                    long stepTicks = spanTicks / (chartBuf.Count-1);
                    for (int i = 0; i < chartBuf.Count; i++)
                    {
                        chartBuf[i].DateTime = chartBuf[0].DateTime.AddTicks(stepTicks * i);
                    }
                }
                Chart.addRangeData(0, chartBuf, true, true);
                plot.Refresh();
                chartBuf.Clear();
            }
        }

        private float HexStrToFloat(string hexStr)
        {
            byte[] bytes = Enumerable.Range(0, hexStr.Length)
                    .Where(x => x % 2 == 0)
                    .Select(x => Convert.ToByte(hexStr.Substring(x, 2), 16))
                    .ToArray();
            return BitConverter.ToSingle(bytes, 0);
        }
        /// <summary>
        /// Updates the main labels and the enlarged pair. bigValSwitch decides which big label
        /// shows the peak. Every reading that reaches the chart passes through here via
        /// refreshChart.
        /// </summary>
        private void showVal(string realval,string maxval,string angelval)
        {
            lbRealVal.Content = realval;
            lbRealMaxVal.Content = maxval;
            lbAngelVal.Content = angelval;
            bigVal1.Content = bigValSwitch ? lbRealMaxVal.Content : lbRealVal.Content;
            bigVal2.Content = bigValSwitch ? lbRealVal.Content : lbRealMaxVal.Content;
            autoAdjustValSize(bigVal1B, bigVal1,240);
            autoAdjustValSize(bigVal2B,bigVal2,80);
            refreshChart();
        }
        bool bigValSwitch = false;
        bool showLMDSwitch = false;
        /// <summary>
        /// Dispatches one complete reply line on the UI thread by its command type. Measurement
        /// replies update the shared value fields and labels, while save replies report the result
        /// and re-list the sensors.
        /// </summary>
        private void BluetoothLeService_receiveDataEvent(string data)
        {
            StringHelper.TraceLine("Comm << "+data,true);
            int resType = deviceControlHelper.GetDeviceCMDType(data);
            // Each GET_SEN reply describes one sensor. If it matches the selected Id, ChooseSenor
            // selects it again on the device and refreshes the panels. It is then appended to the
            // list.
            if (resType == DeviceCMDType.GET_SEN)
            {
                SenorMDL senor = SenorMDLGenerator.GenerateMaxSensor(data);
                if (senor != null && selectSenor != null && senor.Id == selectSenor.Id)
                {
                    ChooseSenor(senor);
                }
                if (senor != null)
                {
                    senors.Add(senor);
                }
            }
            else if (resType == DeviceCMDType.GET_SEN_RAT)
            {
                if (readDeviceCfg == 1)
                {
                    readDeviceCfg = 0;
                    // The reply payload is the same "record+slope+…" string that
                    // bBiaoSave_MouseDown sends, so KstringToData rebuilds the table from it.
                    KstringToData(deviceControlHelper.GetValDataString(data));
                }
            }
            else if (resType == DeviceCMDType.ACK_SEN_BAS_SAV)
            {
                bool saved = deviceControlHelper.GetBoolData(data);
                if (saved)
                {
                    // StopCalMessage is not awaited. getSenors then re-lists the sensors and
                    // clears selectSenor once the request is sent.
                    deviceControlHelper.StopCalMessage();
                    showMsg("传感器保存成功");
                    getSenors();
                }
                else { showMsg("ACK_SEN_BAS_SAV:保存失败"); }
            }
            else if (resType == DeviceCMDType.HIGH_SPEED_DATA)
            {
                string payload = deviceControlHelper.GetValDataString(data);
                // The payload must be exactly 18 characters. Characters 0–8 are the live value,
                // characters 9–16 the peak body, which takes its sign from character 0, and
                // character 17 is ignored. Any other length leaves the display unchanged.
                if (payload.Length == 18)
                {
                    string realText = payload.Substring(0, 9);
                    string peakText = payload.Substring(9, 8);
                    peakText = payload.Substring(0, 1) + peakText;
                    realDeviceVal = StringHelper.toDouble(realText, senorXSW);
                    maxDeviceVal = StringHelper.toDouble(peakText, senorXSW);
                    showVal(GetUnitVal(realDeviceVal), GetUnitVal(maxDeviceVal), "");
                }
            }
            else if (resType == DeviceCMDType.CAL_MEAS)
            {
                realDeviceVal = deviceControlHelper.GetValData(data);
                // The peak is tracked locally by keeping the value with the larger magnitude and
                // then storing its absolute value. With a peak of 5 and a reading of −7, the peak
                // becomes 7, and a later 6 leaves it at 7.
                maxDeviceVal = Math.Abs(maxDeviceVal) >= Math.Abs(realDeviceVal) ? maxDeviceVal : realDeviceVal;
                realDeviceVal = StringHelper.toDouble(realDeviceVal, senorXSW);
                maxDeviceVal = StringHelper.toDouble(Math.Abs(maxDeviceVal), senorXSW);
                showVal(GetUnitVal(realDeviceVal), GetUnitVal(maxDeviceVal), "");
            }
            else if (resType == DeviceCMDType.CAL_MEAS2)
            {
                string payload = deviceControlHelper.GetValDataString(data);
                string[] fields = payload.Split('+');
                // At least four "+"-separated fields are needed. Field 0 is the live value, field
                // 1 the peak and field 3 goes to the angle label; field 2 is not used.
                if (fields.Length > 3)
                {
                    realDeviceVal = StringHelper.toDouble(fields[0], senorXSW);
                    maxDeviceVal = StringHelper.toDouble(fields[1], senorXSW);
                    showVal(GetUnitVal(realDeviceVal), GetUnitVal(maxDeviceVal), fields[3]);
                }
            }
            else if (resType == DeviceCMDType.STD_MEAS)
            {
                double adVal = deviceControlHelper.GetValData(data);
                realAdVal = adVal;

                // realDeviceVal holds |AD − zeroAD| here, and SetBiaoRecordEvent scales it with
                // the same ratio as lmdVal.
                realDeviceVal = adVal - zeroAD;

                realDeviceVal = Math.Abs(realDeviceVal);


                // lmdVal is ratio × |AD − zero|, with values below the device accuracy shown as 0.
                // For example, AD 1050, zero 50 and ratio 0.002 give 2.0.
                double lmdVal = DeviceHelper.getDeviceRatio() *Math.Abs(realAdVal-zeroAD);
                if (lmdVal < DeviceHelper.getDeviceDataAcc())
                {
                    lmdVal = 0;
                }
                lbRealLMD.Content = StringHelper.toStringByDouble(StringHelper.toDouble(lmdVal.ToString(), DeviceHelper.getDeviceDataBit()), DeviceHelper.getDeviceDataBit());

                bigVal3.Content = lbRealLMD.Content.ToString();
                autoAdjustValSize(bigVal3B, bigVal3, 240);
            }
            else if (resType == DeviceCMDType.SAV_RATIO)
            {
                // A "true" or "false" reply only reports the outcome. Any other text is taken as
                // the Id assigned to the sensor, and after a 200 ms pause on the UI thread
                // addSenorInfo saves the header info under that Id.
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
                    Thread.Sleep(200);
                    addSenorInfo(newSenorId);
                }
            }
            else if (resType == DeviceCMDType.SET_ZERO)
            {
                // The device confirmed zeroing, so the latest raw value becomes the offset for
                // later STD_MEAS readings.
                zeroAD = realAdVal;
            }
            else if (resType == DeviceCMDType.ACK_SEN_CFG_SAV)
            {
                bool saved = deviceControlHelper.GetBoolData(data);
                if (saved)
                {
                    deviceControlHelper.StopCalMessage();
                    showMsg("ACK_SEN_CFG_SAV:保存成功");
                    getSenors();
                }
                else { showMsg("ACK_SEN_CFG_SAV:保存失败"); }
            }
            else if (resType == DeviceCMDType.SAV_SEN_BASE)
            {
                bool saved = deviceControlHelper.GetBoolData(data);
                if (saved)
                {
                    deviceControlHelper.StopCalMessage();
                    showMsg("传感器保存成功");
                    getSenors();
                }
                else { showMsg("ACK_SEN_BAS_SAV:保存失败"); }
            }else if (resType == DeviceCMDType.BAT_LEV)
            {
                double d = deviceControlHelper.GetValData(data);
                lbPower.Content = d.ToString() + "%";
            }
        }

        private async void saveSenorCfg()
        {
            SenorCfgMDL senorCfgMDL;
            if(selectSenor==null)
                senorCfgMDL = new SenorCfgMDL();
            else
                senorCfgMDL = selectSenor.CFG;
            bool status = await deviceControlHelper.SaveSensorCfgCMD(senorCfgMDL);
            if (!status)
            {
                System.Windows.MessageBox.Show("saveSenorCfg:失败");
            }
        }

        /// <summary>
        /// The list is emptied before the request so the GET_SEN replies rebuild it from scratch. A
        /// successful send also clears selectSenor, so the user must choose again.
        /// </summary>
        private async void getSenors()
        {
            senors.Clear();
            bool s = await deviceControlHelper.SendFindSensorCmd();
            if (!s)
            {
                System.Windows.MessageBox.Show("传感器获取失败");
            }
            else
            {
                selectSenor = null;
            }
        }

        /// <summary>
        /// Connects to the chosen link. A click while a Bluetooth connect is pending is ignored. A
        /// Bluetooth device is used only when it differs from the one already connected; otherwise
        /// a selected port is used, and with neither the device panel just closes. After either
        /// link connects, streaming is stopped and the sensors are listed.
        /// </summary>
        private async void Border_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            if (isConnectStatus == 1)
                return;

            DeviceMDL d = lvDevices.SelectedItem as DeviceMDL;
            SerialMDL s = lvSerials.SelectedItem as SerialMDL;
            if (d != null && (connectDevice == null || connectDevice.Id != d.Id))
            {
                // An open serial link is closed first so replies do not arrive from two links at
                // once.
                if (serialService.GetConnectStatus() == DeviceConnStatus.Connected)
                {
                    CleanConnectStatus();
                    serialService.DisConnect();
                }

                MainDeviceStatus.Content = "正在连接...";
                isConnectStatus = 1;
                try
                {
                    bool connectStatu = await bluetoothLeService.Connect(d.Id);
                    if (connectStatu)
                    {

                        deviceControlHelper.SetService(bluetoothLeService);
                        isConnectStatus = 2;
                        connectDevice = d;

                        ConnectDeviceName.Content = connectDevice.Name;
                        d.AppConnected = true;
                        DeviceHelper.mCurDeviceName = connectDevice.Name;
                        // DeviceHelper.mCurDeviceName must be set before changeCmdForNewDev, which
                        // runs with the newly set device name.
                        DeviceHelper.changeCmdForNewDev();

                        await deviceControlHelper.StopCalMessage();
                        getSenors();
                        MainDeviceStatus.Content = "已连接";
                        sensorChoose.Visibility = Visibility.Visible;
                        loadCellChoose.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        isConnectStatus = 0;
                        d.AppConnected = false;
                        MainDeviceStatus.Content = "未连接";
                        System.Windows.MessageBox.Show("连接失败");
                    }
                }
                catch (Exception)
                {
                    isConnectStatus = 0;
                    d.AppConnected = false;
                    MainDeviceStatus.Content = "未连接";
                    System.Windows.MessageBox.Show("连接失败");
                }
            }else if (s!=null)
            {
                // The serial path always cleans up and disconnects first, then waits 700 ms on the
                // UI thread before reopening the port.
                connectSerial.Baud = baudSel.Text;
                CleanConnectStatus();
                serialService.DisConnect();
                Thread.Sleep(700);
                connectSerial.Port = s.Port;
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
                    sensorChoose.Visibility = Visibility.Visible;
                    loadCellChoose.Visibility = Visibility.Hidden;
                }
                else
                {
                    isConnectStatus = 0;
                    MainDeviceStatus.Content = "未连接";
                    System.Windows.MessageBox.Show("连接失败");
                }
            }else
            {
                loadCellChoose.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Saves the bBiao header under a device-assigned Id. The header fields are copied into
        /// selectSenor, and the date is stamped in "yyyy年MM月dd日" form. The result is not checked
        /// here, since the save reply is handled in BluetoothLeService_receiveDataEvent.
        /// </summary>
        private async void addSenorInfo(string id)
        {
            if (selectSenor != null)
            {
                getMainSenorInfo(selectSenor);
                selectSenor.Id = id;
                selectSenor.BCBDRQ = DateTime.Now.ToString("yyyy年MM月dd日");
                bool status = await deviceControlHelper.SaveSensorBaseCmd(selectSenor);
            }
        }

        /// <summary>
        /// The overlay closes before the check. The password is compared with the "UnlockPassword"
        /// app setting; a missing setting reads as null, which no typed password equals.
        /// passwordState then selects the gated action.
        /// </summary>
        private void PasswordOkEvent(object sender, MouseButtonEventArgs e)
        {
            checkedPassword.Visibility = Visibility.Hidden;

            if (txtPassword.Password == ConfigurationManager.AppSettings["UnlockPassword"])
            {
                if (passwordState == 1)
                {
                    delSenor();
                }
                else if (passwordState == 2)
                {
                    endSenorJianDing();
                    labelButton.IsChecked = true;
                }
                else if (passwordState == 3)
                {
                    //传感器切换
                    sensorChoose.Visibility = Visibility.Hidden;
                    // For state 3 the bBiao page opens with selectSenor's header and a point
                    // column built from its range and the chosen point count.
                    labelButton.IsChecked = true;

                    int lc = StringHelper.toInt(tbMainSenorLC.Text);
                    showBiaoMainSenorInfo(selectSenor);
                    createBiaoTable(lc, getPointVal());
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
        /// status is known once the await finishes. A worker thread waits 100 ms and then marshals
        /// the label update back through Dispatcher.Invoke, so the UI thread is not blocked during
        /// that pause.
        /// </summary>
        private async void bSetZeroAngelEvent(object sender, MouseButtonEventArgs e)
        {
            bool status = await deviceControlHelper.SetZeroAngelCMD();
            Thread sub = new Thread(() =>
            {
                Thread.Sleep(100);
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (status)
                    {
                        lbAngelVal.Content = "---";
                    }
                    else { showMsg("清零失败"); }
                }));
            });
            sub.Start();
        }

        /// <summary>
        /// Same delayed pattern as bSetZeroAngelEvent. On success realAdVal, read about 100 ms
        /// after the command returns, becomes zeroAD and the peak resets; a SET_ZERO reply sets
        /// zeroAD the same way.
        /// </summary>
        private async void bSetZeroEvent(object sender, MouseButtonEventArgs e)
        {
            bool status = await deviceControlHelper.SetZeroCMD();
            Thread sub = new Thread(() =>
            {
                Thread.Sleep(100);
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (status)
                    {
                        zeroAD = realAdVal;
                        lbRealVal.Content = "--";
                        maxDeviceVal = 0.0;
                        lbRealMaxVal.Content = "--";
                    }
                    else { showMsg("清零失败"); }
                }));
            });
            sub.Start();
        }

        /// <summary>
        /// 模拟生成新的数据点
        /// </summary>
        private void newPoint(object sender, EventArgs e)
        {
            Point newDataPoint = new Point(70, new Random().Next(30, 200));
            AddCurvePoint(newDataPoint);
        }

        private void mini_MouseEnter(object sender, MouseEventArgs e)
        {
            mouseOverMini.Visibility = Visibility.Visible;
        }

        private void normalMini_MouseDown(object sender, MouseButtonEventArgs e)
        {
            (this.Parent as Window).WindowState = WindowState.Minimized;
        }

        private void close_MouseDown(object sender, MouseButtonEventArgs e)
        {
            MessageBoxResult messageBoxResult = System.Windows.MessageBox.Show("确定关闭程序", "提示", MessageBoxButton.OKCancel, MessageBoxImage.Question);
            if (messageBoxResult == MessageBoxResult.OK)
            {
                (this.Parent as Window).Close();
            }
        }

        /// <summary>
        /// Toggles the display unit between the values 0 and 1 and reformats both readings. Any
        /// other unitState value, set through rbgMainUnit_Checked, leaves the state and labels
        /// unchanged but still reformats.
        /// </summary>
        private void bChangeUnitEvent(object sender, MouseButtonEventArgs e)
        {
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
            lbRealVal.Content = GetUnitVal(realDeviceVal);
            lbRealMaxVal.Content = GetUnitVal(maxDeviceVal);
        }

        private void Border_MouseEnter(object sender, MouseEventArgs e)
        {
            Border border = sender as Border;
            border.Background = new BrushConverter().ConvertFromString("#CEE5FF") as Brush;
        }

        private void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            Border border = sender as Border;
            border.Background = new BrushConverter().ConvertFromString("#FFFFFF") as Brush;
        }

        private void AddCurvePoint(Point dataPoint)
        {
        }

        private void DrawCurve()
        {
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            loadCellChoose.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Closes the sensor chooser and copies the selected sensor into the header labels. On any
        /// page but the bBiao page, labelButton, it calls startSenorJianDing without checking
        /// isJian, so confirming again restarts collection and clears the chart.
        /// </summary>
        private void Border_MouseDown_2(object sender, MouseButtonEventArgs e)
        {
            sensorChoose.Visibility = Visibility.Hidden;
            if (selectSenor != null)
            {
                MainSenorBH.Content = selectSenor.BH;
                MainSenorXH.Content = selectSenor.XH;
                MainSenorLC.Content = selectSenor.LC + selectSenor.DW;
                MainSenorJSZB.Content = selectSenor.JSZB;
                if (!labelButton.IsChecked.GetValueOrDefault())
                {
                    startSenorJianDing();
                }
            }
        }

        /// <summary>
        /// While checking, the chooser reopens only after the user confirms ending the run. When
        /// idle, endSenorJianDing still runs and sends its stop command.
        /// </summary>
        private void Border_MouseDown_3(object sender, MouseButtonEventArgs e)
        {
            if (isJian)
            {
                MessageBoxResult messageBoxResult = System.Windows.MessageBox.Show("系统正在检定状态,是否退出检定", "提示", MessageBoxButton.OKCancel, MessageBoxImage.Question);
                if (messageBoxResult == MessageBoxResult.OK)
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

        private void addIsChecked()
        {
            // Every child of radioButtonSp must be a RadioButton, because the foreach cast throws
            // on anything else.
            foreach (RadioButton sp in radioButtonSp.Children)
            {
                sp.PreviewMouseLeftButtonDown += Item_PreviewMouseLeftButtonDown;
                sp.Checked += radioButtonChecked;
            }
        }

        //菜单点击前事件，用于拦截界面切换
        private void Item_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Runs before the radio button becomes checked, so setting e.Handled cancels the page
            // change. Leaving the bBiao page for normalButton or curveButton during bBiao mode
            // asks for confirmation. Going to labelButton asks only while checking; in every other
            // case it ends checking and shows the sensor chooser.
            RadioButton val = sender as RadioButton;
            if ("normalButton".Equals(val.Name.ToString()))
            {
                if (isBiao)
                {
                    MessageBoxResult messageBoxResult = System.Windows.MessageBox.Show("系统正在标定状态,是否退出标定", "提示", MessageBoxButton.OKCancel, MessageBoxImage.Question);
                    if (messageBoxResult == MessageBoxResult.OK)
                    {
                        endSenorBiaoDing();
                        this.normalButton.IsChecked = true;
                    }
                    else
                    {
                        e.Handled = true;
                        return;
                    }
                }
            }
            if ("curveButton".Equals(val.Name.ToString()))
            {
                if (isBiao)
                {
                    MessageBoxResult messageBoxResult = System.Windows.MessageBox.Show("系统正在标定状态,是否退出标定", "提示", MessageBoxButton.OKCancel, MessageBoxImage.Question);
                    if (messageBoxResult == MessageBoxResult.OK)
                    {
                        endSenorBiaoDing();
                        this.curveButton.IsChecked = true;
                    }
                    else
                    {
                        e.Handled = true;
                        return;
                    }
                }
            }
            if ("labelButton".Equals(val.Name.ToString()))
            {
                if (isJian)
                {
                    MessageBoxResult messageBoxResult = System.Windows.MessageBox.Show("系统正在检定状态,是否退出检定", "提示", MessageBoxButton.OKCancel, MessageBoxImage.Question);
                    if (messageBoxResult == MessageBoxResult.OK)
                    {
                        endSenorJianDing();
                        sensorChoose.Visibility = Visibility.Visible;

                    }
                    else
                    {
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
        /// Maps the checked menu button to formState 1, 2 or 3 and lets showPanel adjust the
        /// measurement area.
        /// </summary>
        private void radioButtonChecked(object sender, RoutedEventArgs e)
        {
            RadioButton val = sender as RadioButton;
            if ("normalButton".Equals(val.Name.ToString()))
            {
                normalShow.Visibility = Visibility.Visible;
                normalBottom.Visibility = Visibility.Visible;
                curveBottom.Visibility = Visibility.Hidden;
                lableShow.Visibility = Visibility.Hidden;
                formState = 1;
            }
            if ("curveButton".Equals(val.Name.ToString()))
            {
                normalShow.Visibility = Visibility.Visible;
                normalBottom.Visibility = Visibility.Hidden;
                curveBottom.Visibility = Visibility.Visible;
                lableShow.Visibility = Visibility.Hidden;
                formState = 2;
            }
            if ("labelButton".Equals(val.Name.ToString()))
            {
                normalShow.Visibility = Visibility.Hidden;
                curveBottom.Visibility = Visibility.Hidden;
                lableShow.Visibility = Visibility.Visible;
                formState = 3;
            }
            showPanel(formState);
        }

        //Excel对应控件名称
        Dictionary<string,Control> parameterDic = new Dictionary<string, Control>();
        /// <summary>
        /// Keys are the placeholder names ImportExcelDataToUI finds as "{KEY}value" cells, and the
        /// values are the controls that receive them. "D1" to "D10" map to the tbBiaoJD boxes.
        /// Calling this twice would throw on duplicate keys.
        /// </summary>
        private void initParameterDic()
        {
            //存贮Excel输入点位置位置对应的控件名
            parameterDic.Add("SJDW",tbCGKHMC);
            parameterDic.Add("YQMC", tbCGYQMC);
            parameterDic.Add("XHGG", tbCGXH);
            parameterDic.Add("CCBH", tbCGCCBH);
            parameterDic.Add("ZZC", tbCGSCCJ);
            parameterDic.Add("WD", tbCGWD);
            parameterDic.Add("SD", tbCGSD);
            parameterDic.Add("JDYJ", CBCGCCYJ);
            parameterDic.Add("DD", tbCGCCDD);
            parameterDic.Add("JZY", tbMainSenorJDY);
            parameterDic.Add("HYY", tbMainSenorHYY);
            for (int i = 1; i <= 10; i++)
            {
                 var t = UIHelper.FindChild<TextBox>(normalRecord,"tbBiaoJD"+i);
                parameterDic.Add("D" + i, t);
            }
        }

        /// <summary>
        /// Gathers the header texts and all ten bJian rows and passes them to
        /// ExportXlsHelper.ExportJianData. isZheng is handed through unchanged. Every tbBiaoJD box
        /// and bJian cell must exist, since they are read without null checks.
        /// </summary>
        private void exportJianOrZheng(bool isZheng)
        {
            //写入基本信息
            ExportDataMDL msgMDL = new ExportDataMDL();

            msgMDL.CCBH = tbCGCCBH.Text.ToString();
            msgMDL.KHMC = tbCGKHMC.Text.ToString();
            msgMDL.YQMC = tbCGYQMC.Text.ToString();
            msgMDL.DJH = tbCGDJH.Text.ToString();
            msgMDL.XH = tbCGXH.Text.ToString();
            msgMDL.LC = tbCGLC.Text.ToString();
            msgMDL.SCCJ = tbCGSCCJ.Text.ToString();
            msgMDL.CCYJ = CBCGCCYJ.Text.ToString();
            msgMDL.CCDD = tbCGCCDD.Text.ToString();
            msgMDL.WD = tbCGWD.Text.ToString();
            msgMDL.SD = tbCGSD.Text.ToString();
            msgMDL.JDRQ = tbCGJDRQ.Text.ToString();
            msgMDL.MainSenorJDY = tbMainSenorJDY.Text.ToString();
            msgMDL.MainSenorHYY = tbMainSenorHYY.Text.ToString();
            msgMDL.JianLDXDWC = tbJianLDXDWC.Text.ToString();
            msgMDL.JianLDPY = tbJianLDPY.Text.ToString();
            msgMDL.DW = lbRealUnit.Content.ToString();

            msgMDL.MainSenorName = lbMainSenorName.Content.ToString();
            msgMDL.MainSenorLC = lbMainSenorLC.Content.ToString();
            msgMDL.MainSenorBH = lbMainSenorBH.Content.ToString();
            msgMDL.MainSenorXH = lbMainSenorXH.Content.ToString();
            msgMDL.MainSenorZSYXRQ = lbMainSenorZSYXRQ.Content.ToString();
            msgMDL.MainSenorJSZB = lbMainSenorJSZB.Content.ToString();
            // The exported direction text is whichever of the two radio labels is checked;
            // ImportExcelDataToUI may have replaced those labels from an "LX" cell.
            msgMDL.FX = rbMainSenorFX_Y.IsChecked.GetValueOrDefault() ? rbMainSenorFX_Y.Content.ToString() : rbMainSenorFX_L.Content.ToString();
            

            //写入检定点数据
            List<Model.JDData> jds = new List<Model.JDData>();
            for (int j = 1; j <= 10;j++)
            {
                Model.JDData jd = new Model.JDData();
                var txJ= UIHelper.FindChild<TextBox>(normalRecord, "tbBiaoJD" + j);
                jd.JDD = txJ.Text;
                for (int i = 1; i <= 6; i++)
                {
                    var b = UIHelper.FindChild<Border>(normalRecord, "bJian" + j + "_" + i);
                    TextBox cellBox = b.Child as TextBox;
                    if (i == 1)
                    {
                        jd.YQSZ1 = cellBox.Text;
                    }
                    else if (i == 2)
                    {
                        jd.YQSZ2 = cellBox.Text;
                    } else if (i == 3)
                    {
                        jd.YQSZ3 = cellBox.Text;
                    } else if (i == 4)
                    {
                        jd.JPZ = cellBox.Text;
                    }
                    else if (i == 5)
                    {
                        jd.XDWC = cellBox.Text;
                    }
                    else if (i == 6)
                    {
                        jd.CFXWC = cellBox.Text;
                    }
                }
                jds.Add(jd);
            }

            ExportXlsHelper.ExportJianData(msgMDL, jds, isZheng);
        }

        private void bJianRecordExportxls_Event(object sender, MouseButtonEventArgs e)
        {
            // An empty CBCGCCYJ text stops the export with a message.
            if(CBCGCCYJ.Text.Length == 0)
            {
                showMsg("请先选记录表");
                return;
            }
            exportJianOrZheng(false);
        }

        /// <summary>
        /// Exports the bBiao header through a temporary SenorMDL, so selectSenor is not modified,
        /// together with all 11 rows including empty ones.
        /// </summary>
        private void ExportBiaoXlsEvent(object sender, MouseButtonEventArgs e)
        {
            SenorMDL headMDL = new SenorMDL();
            getMainSenorInfo(headMDL);
            headMDL.BCBDRQ = DateTime.Now.ToString("yyyy年MM月dd日");
            headMDL.initDic();
            List<Model.BDData> ds = new List<Model.BDData>();
            for (int i = 1; i <= 11; i++)
            {
                Model.BDData dd = new Model.BDData();
                var bdXz = UIHelper.FindChild<TextBox>(tableBiao, "tbMainBiaoBDD" + i);
                dd.BDD = bdXz.Text.ToString();
                var b = UIHelper.FindChild<Border>(tableBiao, "bBiao" + i + "_1");
                TextBox cellBox = b.Child as TextBox;
                dd.YQSZ1 = cellBox.Text;
                b = UIHelper.FindChild<Border>(tableBiao, "bBiao" + i + "_2");
                cellBox = b.Child as TextBox;
                dd.YQSZ2 = cellBox.Text;
                b = UIHelper.FindChild<Border>(tableBiao, "bBiao" + i + "_3");
                cellBox = b.Child as TextBox;
                dd.YQSZ3 = cellBox.Text;
                b = UIHelper.FindChild<Border>(tableBiao, "bBiao" + i + "_4");
                cellBox = b.Child as TextBox;
                dd.JPZ = cellBox.Text;
                ds.Add(dd);
            }

            ExportXlsHelper.ExportBiaoData(headMDL, ds, null, true);
        }

        /// <summary>
        /// Fills the header fields from "{KEY}value" cells on the workbook's second sheet; a
        /// missing file or a one-sheet workbook changes nothing. For example, "{WD}23" sets tbCGWD
        /// to "23". The file is always opened as an .xls workbook with HSSFWorkbook.
        /// </summary>
        private void ImportExcelDataToUI(string fileName)
        {
            if (File.Exists(fileName) == false)
                return;

            IWorkbook wk = null;
            using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                wk = new HSSFWorkbook(stream);
                stream.Close();
            }
            if (wk.NumberOfSheets > 1)
            {
                ISheet sheet = wk.GetSheetAt(1);
                for (int i = 0; i <= sheet.LastRowNum; i++)
                {
                    if (sheet.GetRow(i) == null) continue;
                    for (int j = 0; j < sheet.GetRow(i).LastCellNum; j++)
                    {
                        if (sheet.GetRow(i).GetCell(j) == null) continue;
                        string val = sheet.GetRow(i).GetCell(j).ToString();
                        if (val.ToString().IndexOf('{') == 0)
                        {
                            int cnt=val.IndexOf('}');
                            if (cnt != -1)
                            {
                                bool isMatch = false;
                                string param = val.Substring(1,cnt-1);
                                string value = val.Substring(cnt+1);
                                foreach (var p in parameterDic)
                                {
                                    if (p.Key.Equals(param))
                                    {
                                        isMatch = true;
                                        // The exact type is compared, so only ComboBox and TextBox
                                        // controls receive values. A combo value not yet in its
                                        // list is appended, and for CBCGCCYJ the list is saved so
                                        // it reappears next run.
                                        if (p.Value.GetType()== typeof(ComboBox))
                                        {
                                            ComboBox combox = p.Value as ComboBox;
                                            ObservableCollection<String> list = combox.ItemsSource as ObservableCollection<String>;
                                            if (!list.Contains(value))
                                            {
                                                list.Add(value);
                                                if (combox == CBCGCCYJ)
                                                    ExportXlsHelper.SaveBZList(ExportXlsHelper.JianBZListFile, list.ToList());
                                            }
                                            combox.Text = value;
                                        }else if (p.Value.GetType() == typeof(TextBox))
                                        {
                                            TextBox textBox = p.Value as TextBox;
                                            textBox.Text = value;
                                        }                                            
                                    break;
                                    }
                                }
                                if (!isMatch)
                                {
                                    // "LX" has no control of its own: "W" selects one pair of
                                    // direction labels and any other value the other pair.
                                    if (param.Equals("LX"))
                                    {
                                        rbMainSenorFX_Y.Content = value.Equals("W") ? "压向" : "顺时针";
                                        rbMainSenorFX_L.Content = value.Equals("W") ? "拉向" : "逆时针";
                                    }
                                }
                            }
                        }
                    }
                }
                // If this radio was not already checked, checking it raises
                // rbgMainInfoBDDS_Checked, which rebuilds the tbBiaoJD boxes from tbCGLC when both
                // tbCGLC and tbMainInfoBDDS_0 hold text.
                rbgMainInfoBDDS_0.IsChecked = true;
            }
        }

        /// <summary>
        /// Imports the chosen template and stores its path. The "SelectExcelFile" key can be
        /// indexed directly because GetPreSaveData creates it when the page loads.
        /// </summary>
        private void bJianSelectExportxls_Event(object sender, MouseButtonEventArgs e)
        {
            string fileN = ExportXlsHelper.SelectJianTemplate();
            ImportExcelDataToUI(fileN);
            Configuration configFile = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            configFile.AppSettings.Settings["SelectExcelFile"].Value = fileN;
            configFile.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
        }

        private void bZhengRecordExportxls_Event(object sender, MouseButtonEventArgs e)
        {
            exportJianOrZheng(true);
        }
        private void bZhengSelectExportxls_Event(object sender, MouseButtonEventArgs e)
        {
            ExportXlsHelper.SelectZhengTemplate();
        }
        /// <summary>
        /// Recovers the unit from the button name, for example "rbgMainUnit_kg" gives "kg", and
        /// reformats every reading label and unit label. A name without '_' leaves the unit text
        /// empty and unitState unchanged.
        /// </summary>
        private void rbgMainUnit_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton r = sender as RadioButton;
            string val = "";
            string[] vs = r.Name.Split('_');
            if (vs.Length > 1)
            {
                val = vs[1];
                unitState = UnitHelper.getUnitState(val);
            }
            lbRealUnit.Content = val;
            lbRealMaxValUnit.Content = val;
            lbRealVal.Content = GetUnitVal(realDeviceVal).ToString();
            lbRealMaxVal.Content = GetUnitVal(maxDeviceVal).ToString();
            // bigValSwitch decides which big label pairs with the peak, mirroring showVal.
            if(bigVal1Unit != null && bigVal2Unit != null && bigVal1 != null && bigVal2 != null)
            {
                bigVal1Unit.Content = bigValSwitch ? lbRealMaxValUnit.Content : lbRealUnit.Content;
                bigVal2Unit.Content = bigValSwitch ? lbRealUnit.Content : lbRealMaxValUnit.Content;
                bigVal1.Content = bigValSwitch ? lbRealMaxVal.Content : lbRealVal.Content;
                bigVal2.Content = bigValSwitch ? lbRealVal.Content : lbRealMaxVal.Content;
            }
            
            if (lbTbUnit != null)
            {
                lbTbUnit.Content = "检定/校准点(" + val + ")";
            }
        }

        private void Border_MouseDown_4(object sender, MouseButtonEventArgs e)
        {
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
            Border border = sender as Border;
            border.Background = new BrushConverter().ConvertFromString("#CCCCCC") as Brush;
        }

        private void Border_MouseLeave_1(object sender, MouseEventArgs e)
        {
            Border border = sender as Border;
            border.Background = new BrushConverter().ConvertFromString("#4D6077") as Brush;
        }

        private void Border_MouseLeave_2(object sender, MouseEventArgs e)
        {
            Border border = sender as Border;
            border.Background = new BrushConverter().ConvertFromString("#3AD450") as Brush;
        }

        private void Border_MouseLeave_3(object sender, MouseEventArgs e)
        {
            Border border = sender as Border;
            border.Background = new BrushConverter().ConvertFromString("#3F53F3") as Brush;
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

        /// <summary>
        /// After confirmation empties all 60 bJian cells, including the averages and percentages; a
        /// missing cell or TextBox is skipped.
        /// </summary>
        private void bClearJianDingData_MouseDown(object sender, MouseButtonEventArgs e)
        {
            MessageBoxResult messageBoxResult = System.Windows.MessageBox.Show("确定清空表格吗？", "提示", MessageBoxButton.OKCancel, MessageBoxImage.Question);
            if (messageBoxResult == MessageBoxResult.OK)
            {
                for (int i = 1; i <= 6; i++)
                    for (int j = 1; j <= 10; j++)
                    {
                        var v = UIHelper.FindChild<Border>(normalRecord, "bJian" + j + "_" + i);
                        if (v != null)
                        {
                            TextBox tb = GetBiaoTextBox(v);
                            if (tb != null)
                            {
                                tb.Text = "";
                            }
                        }
                    }
            }
        }

        /// <summary>
        /// Builds the tbBiaoJD points from tbCGLC and the custom count; createJianTable ignores
        /// counts outside 1 to 10.
        /// </summary>
        private void tbMainInfoBDDS_0_TextChanged(object sender, TextChangedEventArgs e)
        {
            int lc = StringHelper.toInt(tbCGLC.Text);
            int point = StringHelper.toInt(tbMainInfoBDDS_0.Text);
            createJianTable(lc, point);
        }

        /// <summary>
        /// Same as rbgMainSenorBDDS_Checked but for the bJian points, with an extra 10-point
        /// preset. The custom choice rebuilds at once when tbMainInfoBDDS_0 already holds a count.
        /// Exceptions are swallowed.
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

                if (rbgMainInfoBDDS_0.IsChecked.Value)
                {
                    tbMainInfoBDDS_0.Visibility = Visibility.Visible;
                    lbMainInfoBDDS.Visibility = Visibility.Visible;
                    if (tbMainInfoBDDS_0.Text != "")
                    {
                        createJianTable(lc, StringHelper.toInt(tbMainInfoBDDS_0.Text));
                    }
                }
                else if (rbgMainInfoBDDS_5.IsChecked.Value)
                {
                    createJianTable(lc, 5);
                }
                else if (rbgMainInfoBDDS_8.IsChecked.Value)
                {
                    createJianTable(lc, 8);
                }
                else if (rbgMainInfoBDDS_10.IsChecked.Value)
                {
                    createJianTable(lc, 10);
                }
            }
            catch { }
        }

        private void btnReSearchSenorEvent(object sender, MouseButtonEventArgs e)
        {
            getSenors();
        }

        /// <summary>
        /// Disconnects both links, clears the sensor state and runs initBluetoothService again,
        /// which re-adds the Bluetooth handlers that disConnect removed and points
        /// deviceControlHelper back at serialService.
        /// </summary>
        private void bDeviceDisConnect_Event(object sender, MouseButtonEventArgs e)
        {
            isConnectStatus = 0;
            connectDevice = null;
            disConnect();
            CleanConnectStatus();
            initBluetoothService();
        }

        /// <summary>
        /// Refreshes the port list and restarts the Bluetooth device watcher when that service
        /// exists.
        /// </summary>
        private void reSearchDeviceEvent(object sender, MouseButtonEventArgs e)
        {
            initSerialList();
            bluetoothLeService?.IninDeviceWatcher();
        }

        private void tbCGYQMC_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any edit of tbCGYQMC rebuilds the tbBiaoJD points from the current range and point
            // choice.
            rbgMainInfoBDDS_Checked(null, null);
        }

        /// <summary>
        /// Non-numeric text is wiped out entirely rather than trimmed, and the bBiao points are
        /// rebuilt from whatever range remains.
        /// </summary>
        private void tbMainSenorLC_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!StringHelper.IsNumeric(tbMainSenorLC.Text))
            {
                tbMainSenorLC.Text = "";
                tbMainSenorLC.SelectionStart = 0;
            }
            rbgMainSenorBDDS_Checked(null, null);
        }

        private void ClearChartDataEvent(object sender, MouseButtonEventArgs e)
        {
            Chart.clearData();
            plot.Refresh();
        }
        private void SaveChartPNGEvent(object sender, MouseButtonEventArgs e)
        {
            Chart.saveImage();
        }
        /// <summary>
        /// Loads a saved bBiao table from a workbook. Multiselect is enabled, but only
        /// dialog.FileName, the first chosen file, is read; the extension decides between
        /// XSSFWorkbook for .xlsx and HSSFWorkbook otherwise.
        /// </summary>
        private void bReadBiaoFileEvent(object sender, MouseButtonEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Multiselect = true;//该值确定是否可以选择多个文件
            dialog.Title = "请选择文件";
            dialog.Filter = "Excel(*.xls)|*.xls|Excel(*.xlsx)|*.xlsx";
            if (dialog.ShowDialog().GetValueOrDefault())
            {
                List<Model.BDData> ds = new List<Model.BDData>();
                IWorkbook wk = null;

                using (FileStream stream = new FileStream(dialog.FileName, FileMode.Open, FileAccess.Read))
                {
                    if (Path.GetExtension(dialog.FileName).ToLower() == ".xlsx")
                        wk = new XSSFWorkbook(stream);
                    else
                        wk = new HSSFWorkbook(stream);
                    stream.Close();
                }
                // Fixed layout: model at B2, range at B3, serial number at E2, unit at B4, decimal
                // digits at E4, and points in rows 7 to 17 with point, three readings and average
                // in columns A to E.
                var v = wk.GetSheetAt(0);
                tbMainSenorXH.Text = v.GetRow(1).GetCell(1).ToString();
                // Setting the range raises tbMainSenorLC_TextChanged, which may rebuild the point
                // column from the range; the rows written below then overwrite those points with
                // the file's values.
                tbMainSenorLC.Text = v.GetRow(2).GetCell(1).ToString();
                tbMainSenorBH.Text = v.GetRow(1).GetCell(4).ToString();
                string val1 = v.GetRow(3).GetCell(1).ToString();
                UnitHelper.checkUnitButton(bdMainUnitPanel, val1);
                val1 = v.GetRow(3).GetCell(4).ToString();
                if (val1 == "1")
                {
                    rbgSenorXSW_1.IsChecked = true;
                }
                else if (val1 == "2")
                {
                    rbgSenorXSW_2.IsChecked = true;
                }
                else if (val1 == "3")
                {
                    rbgSenorXSW_3.IsChecked = true;
                }
                else if (val1 == "4")
                {
                    rbgSenorXSW_4.IsChecked = true;
                }
                // Zero-based rows 6 to 16 give 11 table rows. Missing rows or cells become empty
                // strings rather than throwing.
                for (int i = 6; i < 17; i++)
                {
                    Model.BDData dd = new Model.BDData();
                    dd.BDD = v.GetRow(i)?.GetCell(0)?.ToString() ?? "";
                    dd.YQSZ1 = v.GetRow(i)?.GetCell(1)?.ToString() ?? "";
                    dd.YQSZ2 = v.GetRow(i)?.GetCell(2)?.ToString() ?? "";
                    dd.YQSZ3 = v.GetRow(i)?.GetCell(3)?.ToString() ?? "";
                    dd.JPZ = v.GetRow(i)?.GetCell(4)?.ToString() ?? "";
                    ds.Add(dd);
                }
                for (int i = 0; i < ds.Count; i++)
                {
                    var bdXz = UIHelper.FindChild<TextBox>(tableBiao, "tbMainBiaoBDD" + (i + 1));
                    if (bdXz != null)
                    {
                        bdXz.Text = ds[i].BDD;
                    }
                    // Columns are written 1 to 4. Each reading write recomputes the row average,
                    // and the file's own average written last is what remains in column 4.
                    var b = UIHelper.FindChild<Border>(tableBiao, "bBiao" + (i + 1) + "_" + 1);
                    TextBox cellBox = b.Child as TextBox;
                    cellBox.Text = ds[i].YQSZ1;
                    b = UIHelper.FindChild<Border>(tableBiao, "bBiao" + (i + 1) + "_" + 2);
                    cellBox = b.Child as TextBox;
                    cellBox.Text = ds[i].YQSZ2;
                    b = UIHelper.FindChild<Border>(tableBiao, "bBiao" + (i + 1) + "_" + 3);
                    cellBox = b.Child as TextBox;
                    cellBox.Text = ds[i].YQSZ3;
                    b = UIHelper.FindChild<Border>(tableBiao, "bBiao" + (i + 1) + "_" + 4);
                    cellBox = b.Child as TextBox;
                    cellBox.Text = ds[i].JPZ;
                }
                isImport = true;
            }
        }
        /// <summary>
        /// Parses the "record+slope" pairs of a device reply back into the bBiao table. A zero row
        /// is added first. Each point is (B_i − B_{i−1}) × K_i + previous point:
        /// "1000+0.1+2100+0.0909" gives points 0, 100 and about 199.99, and each average is B ×
        /// getDeviceRatio().
        /// </summary>
        private void KstringToData(string kstring)
        {
            string[] vs = kstring.Split('+');
            int cnt = 0;
            List<Model.BDData> ds = new List<Model.BDData>();
            // 增加0点数据
            Model.BDData dd = new Model.BDData();
            dd.B = 0;
            dd.K = 0;
            ds.Add(dd);
            dd = new Model.BDData();
            for (int i = 0; i < vs.Length; i++)
            {
                cnt++;
                // cnt pairs the values: the first of each pair becomes B and the second K. A
                // trailing unpaired value is dropped.
                if (cnt == 1)
                {
                    dd.B = StringHelper.toDecimalKeXue(vs[i]);
                }
                if (cnt == 2)
                {
                    dd.K = StringHelper.toDecimalKeXue(vs[i]);
                    ds.Add(dd);
                    dd = new Model.BDData();
                    cnt = 0;
                }
            }

            for (int i = 0; i < ds.Count; i++)
            {
                if (i == 0)
                {
                    ds[i].BDD = (ds[i].B * ds[i].K).ToString();
                }
                else
                {
                    ds[i].BDD = ((ds[i].B - ds[i - 1].B) * ds[i].K+StringHelper.toDecimal(ds[i-1].BDD,-1)).ToString();
                }
            }
            // All 11 rows are blanked first so rows left over from a longer earlier table do not
            // survive.
            for (int i = 0; i < 11; i++)
            {
                var bdXz = UIHelper.FindChild<TextBox>(tableBiao, "tbMainBiaoBDD" + (i + 1));
                if (bdXz != null)
                {
                    bdXz.Text = "";
                }
                var b = UIHelper.FindChild<Border>(tableBiao, "bBiao" + (i + 1) + "_" + 1);
                TextBox cellBox = b.Child as TextBox;
                cellBox.Text = "";
                b = UIHelper.FindChild<Border>(tableBiao, "bBiao" + (i + 1) + "_" + 2);
                cellBox = b.Child as TextBox;
                cellBox.Text = "";
                b = UIHelper.FindChild<Border>(tableBiao, "bBiao" + (i + 1) + "_" + 3);
                cellBox = b.Child as TextBox;
                cellBox.Text = "";
                b = UIHelper.FindChild<Border>(tableBiao, "bBiao" + (i + 1) + "_" + 4);
                cellBox = b.Child as TextBox;
                cellBox.Text = "";
            }

            for (int i = 0; i < ds.Count; i++)
            {
                var bdXz = UIHelper.FindChild<TextBox>(tableBiao, "tbMainBiaoBDD" + (i + 1));
                if (bdXz != null)
                {
                    bdXz.Text = StringHelper.toStringByDouble(StringHelper.toDouble(ds[i].BDD, 2), -1);
                }
                var b = UIHelper.FindChild<Border>(tableBiao, "bBiao" + (i + 1) + "_" + 4);
                TextBox cellBox = b.Child as TextBox;
                cellBox.Text = StringHelper.toStringByDouble(StringHelper.toDouble((ds[i].B*Convert.ToDecimal(DeviceHelper.getDeviceRatio())), DeviceHelper.getDeviceDataBit()), DeviceHelper.getDeviceDataBit());
            }
        }

        /// <summary>
        /// The request is not awaited. readDeviceCfg is set first so the GET_SEN_RAT reply is
        /// accepted when it arrives.
        /// </summary>
        private void bReadDeviceBiaoEvent(object sender, MouseButtonEventArgs e)
        {
            if (selectSenor != null)
            {
                readDeviceCfg = 1;
                deviceControlHelper.GetSensorRATCmd(selectSenor.Id);
            }
        }

        private void TbSenorXH_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Wipes the whole box when the text fails StringHelper.IsWordOrNum and moves the caret
            // to the start.
            if (!StringHelper.IsWordOrNum(tbSenorXH.Text))
            {
                tbSenorXH.Text = "";
                tbSenorXH.SelectionStart = 0;
            }
        }

        private void TbSenorLC_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!StringHelper.IsNumeric(tbSenorLC.Text))
            {
                tbSenorLC.Text = "";
                tbSenorLC.SelectionStart = 0;
            }
        }

        private void TbSenorBH_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!StringHelper.IsWordOrNum(tbSenorBH.Text))
            {
                tbSenorBH.Text = "";
                tbSenorBH.SelectionStart = 0;
            }
        }

        private void TbSenorZLXS_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!StringHelper.IsNumeric(tbSenorZLXS.Text))
            {
                tbSenorZLXS.Text = "";
                tbSenorZLXS.SelectionStart = 0;
            }
        }

        private void RbgDeviceSel_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton rb = sender as RadioButton;
            // The radio's content becomes connectSerial.Device; the port and baud are taken later
            // in Border_MouseDown_1.
            connectSerial.Device = rb.Content.ToString();
        }

        private void TbMainSenorXH_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!StringHelper.IsWordOrNum(tbMainSenorXH.Text))
            {
                tbMainSenorXH.Text = "";
                tbMainSenorXH.SelectionStart = 0;
            }
        }             


        private void TbMainSenorBH_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!StringHelper.IsWordOrNum(tbMainSenorBH.Text))
            {
                tbMainSenorBH.Text = "";
                tbMainSenorBH.SelectionStart = 0;
            }
        }

        private void TbMainSenorZLXS_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!StringHelper.IsNumeric(tbMainSenorZLXS.Text))
            {
                tbMainSenorZLXS.Text = "";
                tbMainSenorZLXS.SelectionStart = 0;
            }
        }
        /// <summary>
        /// 重力加速度
        /// </summary>
        private void ZLXS_lostFocus(object sender, RoutedEventArgs e)
        {
            // Only warns; the empty or "0" text stays in the box, and btnSaveSenor_MouseDown
            // checks tbSenorZLXS again before saving.
            TextBox textBox=(TextBox)sender;
            if (textBox.Text == "" || textBox.Text == "0")
                MessageBox.Show("重力加速度不能为0或者空");
        }

        /// <summary>
        /// Rebuilds YJFileList in place, so CBCGCCYJ, which is bound to this same collection,
        /// updates without rebinding.
        /// </summary>
        private void freshYJFileList()
        {
            YJFileList.Clear();
            List<string> lsv = ExportXlsHelper.GetBZList(ExportXlsHelper.JianBZListFile);
            for (int i = 0; i < lsv.Count; i++)
                YJFileList.Add(lsv[i]);
        }

        private void CBCGCCYJDropDown(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Fits the label's text to the border width by changing the font one point at a time:
        /// shrinking stops at 5, and growing stops once the text reaches the width or exceeds
        /// defFonSize. A net change under 1.5 points is undone. For example, 40 pt shrinking to 39
        /// snaps back to 40.
        /// </summary>
        private void autoAdjustValSize(Border border,Label lab,double defFonSize)
        {
            // Measuring with infinite space gives the text's natural width, which is compared with
            // border.ActualWidth; before layout ActualWidth is 0, so the label shrinks to 5.
            lab.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));//注意:设置大小
            System.Windows.Size size = lab.DesiredSize;
            double curFSize = lab.FontSize;
            double maxWidth = border.ActualWidth;
            if (size.Width > maxWidth)
            {
                while (size.Width > maxWidth)
                {
                    lab.FontSize -= 1;
                    lab.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
                    size = lab.DesiredSize;
                    if (lab.FontSize < 5)
                    {
                        lab.FontSize = 5;
                        break;
                    }
                        
                }
            }else if(size.Width< maxWidth)
            {
                while (size.Width < maxWidth)
                {
                    lab.FontSize += 1;
                    lab.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
                    size = lab.DesiredSize;
                    if (lab.FontSize > defFonSize)
                    {
                        lab.FontSize = defFonSize;
                        break;
                    }
                }
            }
            //误差矫正
            if(Math.Abs(lab.FontSize- curFSize) < 1.5)
            {
                lab.FontSize = curFSize;
            }
        }
        
        /// <summary>
        /// runMode index 0 sends false and any other index true. The maxMode index is sent as is,
        /// and index 2 also makes bJianReord_MouseDown record the live value instead of the peak.
        /// </summary>
        private async void bSendMode_Event(object sender, MouseButtonEventArgs e)
        {
            await deviceControlHelper.SendRunMode(runMode.SelectedIndex != 0);
            await deviceControlHelper.SendMaxMode(maxMode.SelectedIndex);
        }

        /// <summary>
        /// Toggles the enlarged value panel. Showing it uses showPanel(0); hiding it returns to
        /// state 3 or 1 according to showLMDSwitch.
        /// </summary>
        private void bEnlargeShow_Event(object sender, MouseButtonEventArgs e)
        {
            if(ValueShowPanel.Visibility == Visibility.Visible)
            {
                ValueShowPanel.Visibility = Visibility.Hidden;
                enlargeLabel.Content = "放大显示界面";
                if(showLMDSwitch)
                    showPanel(3);
                else
                    showPanel(1);
            }
            else
            {
                ValueShowPanel.Visibility = Visibility.Visible;
                enlargeLabel.Content = "测量记录界面";
                showPanel(0);
            }
        }

        /// <summary>
        /// Flips bigValSwitch and swaps the titles' content plus the foreground brushes of the
        /// title, value and unit labels. The value labels' content swaps on the next showVal, and
        /// the unit labels' content on the next rbgMainUnit_Checked.
        /// </summary>
        private void bSwitchShow_Event(object sender, MouseButtonEventArgs e)
        {
            bigValSwitch = !bigValSwitch;
            Label tempLabel = bigVal1Title;
            Label temp = bigVal2Title;
            Brush brush = bigVal2Title.Foreground;
            Brush brushT = bigVal1Title.Foreground;
            tempLabel.Foreground = brush;
            temp.Foreground = brushT;
            tempLabel = bigVal1Title;
            Label tempLabel1 = bigVal2Title;
            object tempObj = bigVal2Title.Content;
            object tempObj1 = bigVal1Title.Content;
            tempLabel.Content = tempObj;
            tempLabel1.Content = tempObj1;
            tempLabel = bigVal1;
            Label tempLabel2 = bigVal2;
            brushT = bigVal2.Foreground;
            brush = bigVal1.Foreground;
            tempLabel.Foreground = brushT;
            tempLabel2.Foreground = brush;
            tempLabel = bigVal1Unit;
            Label tempLabel3 = bigVal2Unit;
            brush = bigVal2Unit.Foreground;
            brushT = bigVal1Unit.Foreground;
            tempLabel.Foreground = brush;
            tempLabel3.Foreground = brushT;
        }

        /// <summary>
        /// Switches between the two device streams. When showLMDSwitch turns on,
        /// StartSendMessageCmd starts the STD_MEAS stream that fills lbRealLMD; when it turns off,
        /// StartCalMessage starts the measurement stream. The results are not checked, and the
        /// layout changes only when the enlarged panel is hidden.
        /// </summary>
        private async void bLMDShow_Event(object sender, MouseButtonEventArgs e)
        {
            showLMDSwitch = !showLMDSwitch;
            if (showLMDSwitch)
            {
                bigVal2Switch.Content = "力值显示";
                await deviceControlHelper.StartSendMessageCmd();
                bigValBDPanel.Visibility = Visibility.Visible;
                bigValJDPanel.Visibility = Visibility.Hidden;
            }
            else
            {
                bigVal2Switch.Content = "灵敏度显示";
                await deviceControlHelper.StartCalMessage();
                bigValBDPanel.Visibility = Visibility.Hidden;
                bigValJDPanel.Visibility = Visibility.Visible;
            }
            if (ValueShowPanel.Visibility != Visibility.Visible)
            {
                if (showLMDSwitch)
                    showPanel(4);
                else
                    showPanel(1);
            }
        }

        private void close_MouseLeave(object sender, MouseEventArgs e)
        {
            mouseOverClose.Visibility = Visibility.Hidden;
        }

        private void mini_MouseLeave(object sender, MouseEventArgs e)
        {
            mouseOverMini.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Uses one shared overlay, so a new message replaces the text of any message still
        /// showing.
        /// </summary>
        private void showMsg(string str)
        {
            msgText.Content = str;
            msgBox.Visibility = Visibility.Visible;
        }

        private void MsgBoxOk(object sender, MouseButtonEventArgs e)
        {
            msgBox.Visibility = Visibility.Hidden;
        }
    }
}
