/*
 * Code-behind for a WPF page that shows force readings, a live chart and lists of Bluetooth
 * devices, sensors and serial ports. The constructor hooks the Loaded event, builds the chart
 * wrapper over the plot control and sets up a 30 ms dispatcher timer that redraws an elapsed-time
 * label. initView binds each list and combo box to its collection, subscribes to their selection
 * changes and then calls showPanel. showPanel switches captions, unit labels and panel visibility
 * from formState and unitState, so it has to run again after either of them changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using System.Windows.Threading;
using DaltaRen.Model;
using log4net;
using NPOI.HPSF;
using ScottPlot;


namespace DaltaRen
{
    public partial  class SmartForceWindow : Page
    {
        /// <summary>
        /// Both services start as null; initView binds lvDevices only if bluetoothLeService has
        /// been assigned before it runs.
        /// </summary>
        private BaseService bluetoothLeService = null;
        private BaseService serialService = null;
        private DeviceControlHelper deviceControlHelper = null;
        private DeviceMDL connectDevice = null;
        private ScottChart Chart; //坐标
        private DateTime catchBeginTime;
        #region 有关点的变量
        private List<Point> dataPoints = new List<Point>();
        #endregion
        #region 有关线的变量
        private PointCollection coordinatePoints = new PointCollection();//坐标点集合
        #endregion
        #region 定时器
        private System.Windows.Threading.DispatcherTimer counterTimer = new System.Windows.Threading.DispatcherTimer();

        /// <summary>
        /// The elapsed-time label is measured from this value, so it must be reset to DateTime.Now
        /// for the counter to start again from 00:00.00s.
        /// </summary>
        private DateTime counterStartTime = DateTime.Now;

        #endregion
        // 0 未连接 1已连接
        int isConnectStatus = 0;
        SerialMDL connectSerial = new SerialMDL("");
        private ObservableCollection<SenorMDL> senors = new ObservableCollection<SenorMDL>();
        private double adTolmd = 0.000002956;
        private ILog _log = LogManager.GetLogger("TicketFace");
        /// <summary>
        /// Starting in Normal means the first showPanel call shows the real-time layout with units.
        /// </summary>
        private int formState = MainFormState.Normal;
        private SenorMDL selectSenor = null;
        private double realJiaheVal = 0d;
        private double realDeviceVal = 0d;
        private double realAdVal = 0d;
        private double maxDeviceVal = 0d;
        private Dictionary<string, FrameworkElement> biaoControls = new Dictionary<string, FrameworkElement>();
        private Border selectBorder = null;
        private int currPoint = 0;
        private List<SenorBDData> senorDataList = new List<SenorBDData>();
        private List<double> BDDZList = new List<double>();
        private string newSenorId = "";
        private int passwordState = 0;
        private double zeroAD = 0d;
        private double xishu_a1 = 0d;
        private double xishu_a2 = 0d;
        private double xishu_b1 = 0d;
        private double xishu_b2 = 0d;
        private int senorXSW = 2;
        private int DefaultSenorXSW = 2;
        private decimal defaultZLJSD = 9.8m;
        private string DefaultSenorDW = "N";
        private bool isJian = false;
        private bool isBiao = false;
        /// <summary>
        /// showPanel reads this value: 0 shows "kg" and 1 shows "N". Any other value leaves the
        /// unit labels as they were.
        /// </summary>
        private int unitState = 0;
        private int readDeviceCfg = 0;
        public ObservableCollection<SerialMDL> SerialDevices = new ObservableCollection<SerialMDL>();
        private ObservableCollection<string> CollectModeList = new ObservableCollection<string>() { "手动模式", "自动模式" };
        /// <summary>
        /// These are strings, so the selected value must match one of them exactly; see the
        /// "115200" selection in initView.
        /// </summary>
        private ObservableCollection<string> baudList = new ObservableCollection<string>() { "9600", "19200", "115200", "256000" };
        private int collectMode = 0;
        private int collectState = 0;
        private List<double> rangeList = new List<double>();
        private string SerialData = string.Empty;
        private List<packData> allData = new List<packData>();
        private double oldVal = 0d;
        private double simDataAdder = 0d;
        private List<MeasureModel> chartBuf = new List<MeasureModel>();
        private DateTime catchTimeBase = new DateTime(2023, 12, 1);
        private DateTime oldDt = new DateTime(2023, 12, 1);
        private DateTime freshDt = new DateTime(2023, 12, 1);

        /// <summary>
        /// 构造方法
        /// </summary>
        public SmartForceWindow()
        {
            // This must come before InitBasicLineChart, because plot is created by
            // InitializeComponent and the chart wraps plot.Plot.
            InitializeComponent();
            this.Loaded += MainWindow_Loaded;
            addIsChecked();
            InitBasicLineChart();
            // At 30 ms the label updates about 33 times a second. Tick only fires once the timer
            // has been started, which does not happen here.
            counterTimer.Interval = TimeSpan.FromMilliseconds(30);
            counterTimer.Tick += onCounterTimer;
        }

        private void onCounterTimer(object sender, EventArgs e)
        {
            TimeSpan deltaTime = DateTime.Now - counterStartTime;

            // Shows minutes, seconds and hundredths elapsed since counterStartTime; Milliseconds / 10
            // turns 0..999 ms into 00..99, so 1234 ms reads "00:01.23s". Minutes wraps at 60
            // because only the Minutes component is used, not TotalMinutes.
            timeCounter.Text = $"{deltaTime.Minutes:D2}:{deltaTime.Seconds:D2}.{(deltaTime.Milliseconds / 10):D2}s";
        }

        private void InitBasicLineChart()
        {
            Chart = new ScottChart(plot.Plot);
        }

        private void initSerialList()
        {
            // Clearing first means a repeated call replaces the list instead of duplicating ports.
            // Because SerialDevices is observable, lvSerials refreshes in place, and the list is
            // left empty if no ports exist.
            SerialDevices.Clear();
            string[] portNames = SerialPort.GetPortNames();
            foreach (var port in portNames)
            {
                SerialDevices.Add(new SerialMDL(port));
            }
        }

        // 初始化控件
        private  void initView()
        {
            /* 初始化坐标系 */
            Chart.setSeriesNum(1, 10000);
            // Redraws the plot so the new series setup shows at once.
            plot.Refresh();
            initBiaoBorder();
            if (this.bluetoothLeService != null) { 
                //将device绑定到列表
                this.lvDevices.ItemsSource = this.bluetoothLeService.Devices;
                this.lvDevices.SelectionChanged += this.LvDevices_SelectionChanged;
            }
            // 选择传感器
            lvSenor.ItemsSource = senors;
            // Handlers are added with +=; initView runs once, from the page's first Loaded.
            lvSenor.SelectionChanged += LvSenor_SelectionChanged;
            // 自动模式和手动模式选择
            cbCollectMode.ItemsSource = CollectModeList;
            // The handler is attached before SelectedIndex is set, so moving the selection from -1
            // to 0 raises CollectModeSel_SelectionChanged once during setup.
            cbCollectMode.SelectionChanged += CollectModeSel_SelectionChanged;
            cbCollectMode.SelectedIndex = 0;
            baudSelCombox.ItemsSource = baudList;
            // This selects an item only because "115200" matches an entry in baudList exactly. A
            // string not in the list would leave nothing selected.
            baudSelCombox.SelectedValue = "115200";
            // 所有的串口
            initSerialList();
            // 所有的串口
            lvSerials.ItemsSource = SerialDevices;
            lvSerials.SelectionChanged += LvSerials_SelectionChanged;
            // 按钮组初始化
            showPanel();
            // 管理员密码验证
            checkedPassword.IsVisibleChanged += CheckedPassword_IsVisibleChanged;
            // Both unit panels are filled the same way; the different name prefixes keep their
            // buttons distinct.
            UnitHelper.addUnitButton(bdUnitPanel, "rbSenorDW_");
            UnitHelper.addUnitButton(bdMainUnitPanel, "rbBiaoMainSenorDW_");
        }

        private void CheckedPassword_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Focus is posted at Render priority so it runs after the visibility change has been
            // laid out. Calling Focus directly here may not take effect on a control that has not
            // yet been rendered.
            if (checkedPassword.Visibility == Visibility.Visible)
            {
                // 密码框获取焦点
                this.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() => txtPassword.Focus()));
            }
        }

        /* 设置页面显示 */
        public void showPanel()
        {
            // Normal and Curve share the same layout. Label switches to the AD layout, and any
            // other formState leaves the panel unchanged.
            if (formState == MainFormState.Normal || formState == MainFormState.Curve)
            {
                lbMainSSZ.Content = "实时值";
                spFengZhi.Visibility = Visibility.Visible;
                spShiShi.Visibility = Visibility.Visible;
                spLMD.Visibility = Visibility.Collapsed;
                SUnit.Visibility = Visibility.Visible;
                if (unitState == 0)
                {
                    lbRealUnit.Content = "kg";
                    lbRealMaxValUnit.Content = "kg";
                }
                else if (unitState == 1)
                {
                    lbRealUnit.Content = "N";
                    lbRealMaxValUnit.Content = "N";
                }
            }
            else if (formState == MainFormState.Label)
            {
                lbMainSSZ.Content = "AD值";
                spFengZhi.Visibility = Visibility.Collapsed;
                spShiShi.Visibility = Visibility.Collapsed;
                SUnit.Visibility = Visibility.Collapsed;
                spLMD.Visibility = Visibility.Visible;
                // In Label mode the readings are raw values, so both unit labels are cleared.
                lbRealUnit.Content = "";
                lbRealMaxValUnit.Content = "";
            }
        }
    }
}
