/*
 * A WPF page for force measurement over three channels. The constructor builds the XAML tree,
 * subscribes to Loaded and creates a ScottChart over the page's plot surface. The fields keep the
 * shared state: connection mode and services, per-slot sensor settings, calibration and check
 * lists, and DispatcherTimers for the automatic run. initSerialList refills the bindable
 * SerialDevices collection from the operating system's port names. switchTableTab relabels the
 * result table and direction buttons for three-channel measurement, hydraulic-device checks or
 * torque-multiplier tests.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using DaltaRen.Model;
using WifiConnect;
using NPOI;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.Util;
using log4net;
using System.Windows.Threading;
using System.Drawing;
using Microsoft.Win32;
using System.Collections.ObjectModel;
using System.Windows.Markup;
using System.Media;
using ScottPlot;
using System.Reflection.Emit;

namespace DaltaRen
{
    /// <summary>
    /// Force3CHWindow.xaml 的交互逻辑
    /// </summary>
    public partial class Force3CHWindow : Page
    {
        #region 变量定义
        private BaseService bluetoothLeService;
        private BaseService serialService;
        private MultiDeviceControlHelper deviceControlHelper;
        private ScottChart Chart;

        private System.Collections.Generic.List<System.Windows.Point> dataPoints = new System.Collections.Generic.List<System.Windows.Point>();
        private System.Windows.Media.PointCollection coordinatePoints = new System.Windows.Media.PointCollection();
        private System.Windows.Threading.DispatcherTimer newPointTimer = new System.Windows.Threading.DispatcherTimer();

        /// <summary>
        /// Holds the same number as ADTOLMD below, since 2.956e-06 equals 2.956e-6. The two fields
        /// are separate, so changing one leaves the other as it is.
        /// </summary>
        private Double adTolmd = 2.956e-06;
        private log4net.ILog _log = log4net.LogManager.GetLogger("TicketFace");
        private int formState = 1; // 1:曲线界面显示，2:标签界面显示
        private WifiHelper wifiHelper = new WifiHelper();
        private SocketHelper socketHelper = new SocketHelper();

        private SenorMDL selectSenor = null;
        private List<SenorMDL> selectSenors = new List<SenorMDL>();

        private DeviceMDL connectDevice = null;
        private SerialMDL connectSerial = new SerialMDL("");
        private int isConnectStatus = 0; // 0未连接，1有线连接，2无线连接
        private System.Windows.Controls.Label[] chCtrls;
        private System.Windows.Controls.ComboBox[] comboxs;
        /// <summary>
        /// Each of these per-slot arrays has four entries. The defaults give every slot 2 for
        /// DefaultSenorXSW, 9.8 for DefaultZLJSD and "N" for DefaultSenorDW.
        /// </summary>
        private int[] unitState = { 1, 1, 1, 1 };
        private int[] senorXSW = { 2, 2, 2, 2 };
        private int[] DefaultSenorXSW = { 2, 2, 2, 2 };
        private double[] DefaultZLJSD = { 9.8, 9.8, 9.8, 9.8 };
        private string[] DefaultSenorDW = { "N", "N", "N", "N" };
        /// <summary>
        /// Sized to four so that it lines up with the other per-slot arrays.
        /// </summary>
        private double[] realDeviceVal = new double[4];
        private double realAdVal = 0.0;
        private Dictionary<string, System.Windows.FrameworkElement> biaoControls = new Dictionary<string, System.Windows.FrameworkElement>();
        private Border selectBorder = null;
        private int currPoint = 0; // 标定的点数
        private List<SenorBDData> senorDataList = new List<SenorBDData>(); // 传感器的600点的数据
        private List<Double> BDDZList = new List<double>(); // 标定的数据list
        private List<Double> JCDZList = new List<double>(); // 检测的数据list
        private string newSenorId = "";
        private ObservableCollection<SenorMDL> senors = new ObservableCollection<SenorMDL>();
        private int passwordState = 0; // 0验证默认密码 1已验证密码

        private Double zeroAD = 0.0;

        // 检定标志， 检定操作指令只能在两种模式下进行
        private bool isJian = false; // 标志检定状态
        private bool isBiao = false; // 标志校准状态

        private int readDeviceCfg = 0; // 记录当前加载的传感器配置项

        // 串口定义
        public ObservableCollection<SerialMDL> SerialDevices = new ObservableCollection<SerialMDL>();
        private string SerialData = string.Empty;

        // 自动检定
        private int autoRunCount = 0;
        private int autoRunTimes = 0;
        /// <summary>
        /// Each DispatcherTimer raises Tick on the UI dispatcher thread, so its handlers can touch
        /// page controls directly.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer checkPressTimer = new System.Windows.Threading.DispatcherTimer();
        private System.Windows.Threading.DispatcherTimer holdPressTimer = new System.Windows.Threading.DispatcherTimer();
        private System.Windows.Threading.DispatcherTimer delayPressTimer = new System.Windows.Threading.DispatcherTimer();
        private System.Windows.Threading.DispatcherTimer delayStopTimer = new System.Windows.Threading.DispatcherTimer();
        private int delayPressType = 1;
        private double realPress = 0;
        private bool autoRun = false;
        /// <summary>
        /// The list has four entries while switchTableTab knows three modes, so an entry's position
        /// here is not always the mode number passed there.
        /// </summary>
        private ObservableCollection<string> RunModeList = new ObservableCollection<string>() { "3路测量", "液压器自动检定", "液压器手动检定", "扭矩倍增器" };
        #endregion
        #region 页面加载
        // 界面加载
        public Force3CHWindow()
        {
            // Must run before plot is used on the next lines, because plot is a XAML-named element
            // and stays null until the tree is built.
            InitializeComponent();
            // The handler runs once the page is loaded into the visual tree, not inside the
            // constructor.
            this.Loaded += MainWindow_Loaded;
            addIsChecked();
            Chart = new ScottChart(plot.Plot);

        }
        // 加载之前查询所有串口设备
        private void initSerialList()
        {
            // Clearing first means calling this again replaces the list instead of adding the same
            // ports twice. Because SerialDevices is an ObservableCollection, any bound control
            // updates as it changes.
            SerialDevices.Clear();
            // 获取所有可用的串口名称
            string[] ports = System.IO.Ports.SerialPort.GetPortNames();
            // If no ports exist the array is empty and SerialDevices stays empty.
            foreach (var port in ports)
            {
                SerialDevices.Add(new SerialMDL(port));
            }
        }

        // 切换表格表头，0:3路测量，1:液压器检定，2:扭矩倍增器
        private void switchTableTab(int mode)
        {
            // Any mode other than 0, 1 or 2 matches no branch and leaves every label as it was.
            if (mode == 0)
            {
                tbTbUnit.Text = "检定/校准点";
                lbTbLoad.Content = "理论负荷(kN)";
                tbTbResult.Text = "检定/校准结果";
                lbArea.Content = "面积";
                rbMainSenorFX_Y.Content = "压向";
                rbMainSenorFX_L.Content = "拉向";
                col1Name.Text = "CH1";
                col2Name.Text = "CH2";
                col3Name.Text = "CH3";
                col4Name.Text = "TOTAL";
                col5Name.Text = "";
                col6Name.Text = "";
                lbAreaUnit.Visibility = Visibility.Visible;
            }
            else if (mode == 1)
            {
                tbTbUnit.Text = "检定/校准点";
                lbTbLoad.Content = "理论负荷(kN)";
                tbTbResult.Text = "检定/校准结果";
                lbArea.Content = "面积";
                rbMainSenorFX_Y.Content = "压向";
                rbMainSenorFX_L.Content = "拉向";
                // Mode 1 keeps the mode 0 header texts, but its columns become three repeat
                // readings, their mean, the indication error and the repeatability in percent.
                col1Name.Text = "1";
                col2Name.Text = "2";
                col3Name.Text = "3";
                col4Name.Text = "平均值";
                col5Name.Text = "示值误差(%)";
                col6Name.Text = "重复性(%)";
                lbAreaUnit.Visibility = Visibility.Visible;
            }
            else if (mode == 2)
            {
                // Torque-multiplier mode swaps the load and area headers for torque readings and
                // magnification ratios, and relabels the direction buttons as clockwise and
                // counter-clockwise.
                tbTbUnit.Text = "输出端扭矩示值(Nm)";
                lbTbLoad.Content = "实测放大倍率";
                tbTbResult.Text = "输入端扭矩示值(Nm)";
                lbArea.Content = "标称倍率";
                rbMainSenorFX_Y.Content = "顺时针";
                rbMainSenorFX_L.Content = "逆时针";
                col1Name.Text = "1";
                col2Name.Text = "2";
                col3Name.Text = "3";
                col4Name.Text = "平均值";
                col5Name.Text = "放大倍率相对误差(%)";
                col6Name.Text = "输入端扭矩示值重复性(%)";
                // Hidden keeps the area unit's layout space, so the other controls do not shift
                // when switching between modes.
                lbAreaUnit.Visibility = Visibility.Hidden;
            }
        }
        #endregion

        #region 数据处理方法
        private bool isSensivityMode = false;
        private Double ADTOLMD = 2.956e-6; // Ad信息转化为载荷信息的变换系数
        #endregion
    }
}
