/*
 * Code-behind for a measurement page that keeps per-channel acquisition state in fixed 12-slot
 * arrays, together with a TCP client, a chart wrapper and three DispatcherTimers. The constructor
 * builds the layout, wraps the plot in a chart, subscribes to the TCP client's connection and data
 * events and sets the timer intervals. The Loaded handler then runs the remaining initialisation
 * once. catchTimer counts elapsed seconds and, depending on curRunMode, either ends a timed run or
 * resets cycle counting every minute. recordGridDatas copies the peak, valley and range values
 * shown on screen into one of two numeric snapshot slots.
 */
using DaltaRen.Model;
using Microsoft.Win32;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using ScottPlot.Plottable;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using WifiConnect;
namespace DaltaRen
{
    /// <summary>
    /// Interaction logic for ForceProSWindow.xaml
    /// </summary>
    public partial class ForceProSWindow : Page
    {
        //TCP连接
        TcpClientByte tcpClient = null;

        UdpServer udpServer = null;
        DateTime preTime;
        DateTime preFlashTime;
        DateTime preDt;
        FileInfo[] biaoFiles;
        DateTime catchBeginTime;
        /// <summary>
        /// Number of one-second catchTimer ticks, so elapsed seconds; onCatchTimer compares it with
        /// collectTime and catchTime.
        /// </summary>
        int catchTimeCounter = 0;

        BaseService serialService = null;
        ScottChart Chart = null;

        /// <summary>
        /// Both lists are created empty, so indexes 0 and 1 are never null.
        /// </summary>
        private List<PVData>[] PVMarkPointList = { new List<PVData>(), new List<PVData>() };

        private string exportDataFileName = "";

        // 采集数据
        List<packData> allData = new List<packData>();
        uint chanelNum = 2;         // 通道数，由数据包更新
        uint DataSize = 0;          // 每包每通道的点数
        byte DataBytes = 3;         // 每点的字节数
        int DataBit = 6;            // 灵敏度显示的小数位
        /// <summary>
        /// Sized 12 like the other per-channel arrays here, so valid channel indexes are 0 to 11.
        /// </summary>
        int[] realDeviceVals = new int[12];
        // 峰谷值从整型极值开始，第一个采样即替换
        int[] Fpmax = Enumerable.Repeat(int.MinValue, 12).ToArray(), Fvmax = Enumerable.Repeat(int.MinValue, 12).ToArray(),
            Fpvmax = Enumerable.Repeat(int.MinValue, 12).ToArray();
        int[] Fpmin = Enumerable.Repeat(int.MaxValue, 12).ToArray(), Fvmin = Enumerable.Repeat(int.MaxValue, 12).ToArray(),
            Fpvmin = Enumerable.Repeat(int.MaxValue, 12).ToArray();
        double[] MutlZeroVals = new double[12];
        double[] ManSetRatios = { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 };
        double[] zeroADs = new double[12];
        double[] defaultMaxVal = new double[12];
        uint[] preVal = new uint[12];
        /// <summary>
        /// The array holds 12 null references; each element must be assigned a list before it is
        /// used.
        /// </summary>
        List<BiaoDingData>[] JianBDData = new List<BiaoDingData>[12];
        List<BiaoDingData> FreqBDData = new List<BiaoDingData>();
        /// <summary>
        /// Same as JianBDData: these arrays start with null elements.
        /// </summary>
        List<double>[] FFTBufs = new List<double>[12];
        List<double>[] FFTAvgs = new List<double>[12];
        List<MeasureModel>[] chartBuf = new List<MeasureModel>[12];
        List<double> realBufs1 = new List<double>(), realBufs2 = new List<double>(), lmdBufs = new List<double>();
        int avgNum = 10;

        // 运行状态
        int formState = FormState.NORMAL;
        /// <summary>
        /// onCatchTimer gives mode 1 a collectTime limit, exempts mode 2 from the catchTime limit
        /// and resets cycle counts every minute in mode 2.
        /// </summary>
        int curRunMode = 0, preRunMode = 0;
        int datashowType = 0;
        int curBiaoChanel = 0;
        int passwordState = 0;
        int insertNum = 0;
        int filterSize = 1;
        int collectionMode = 0;
        int sampleRate = 250000;
        /// <summary>
        /// Measured in catchTimer ticks (seconds): with 300, every mode except 2 stops at tick 301.
        /// </summary>
        int catchTime = 300;
        /// <summary>
        /// Mode 1 stops once the counter reaches this value, so 60 ends the run after one minute.
        /// </summary>
        int collectTime = 60;
        int collectCycle = 10;
        int catchCount = 0;
        double cycleThreshold = 0;
        /// <summary>
        /// Only index 0 is reset by onCatchTimer in mode 2.
        /// </summary>
        int[] cycleCount = new int[12], oldCycleCount = new int[12];
        int bFindSmallCount = 0, bFindBigCount = 0;
        bool cycleRecalc = false;
        int cycleRecordTime = 0;
        double cycleMax = 0, cycleMin = 0;
        bool isPreview = false, isJian = false, isBiao = false, startCatch = false;
        bool mIsConnect = false, isSerialConnected = false;
        bool[] isLoadBiao = new bool[12];
        DateTime catchTimeBase = new DateTime(2000, 1, 1);
        DispatcherTimer catchTimer = new DispatcherTimer(), delayTimer = new DispatcherTimer(), exportSensorTimer = new DispatcherTimer();
        System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
        System.ComponentModel.BackgroundWorker drawWorker = new System.ComponentModel.BackgroundWorker();
        ProcessDlg processDlg = new ProcessDlg();

        // 单位、小数位与采样率
        List<KeyValuePair<string, int>> sampleRateList = new List<KeyValuePair<string, int>>
        {
            new KeyValuePair<string, int>("1k", 0), new KeyValuePair<string, int>("2k", 1), new KeyValuePair<string, int>("5k", 2),
            new KeyValuePair<string, int>("10k", 3), new KeyValuePair<string, int>("50k", 4), new KeyValuePair<string, int>("100k", 5),
            new KeyValuePair<string, int>("200k", 6), new KeyValuePair<string, int>("250k", 7), new KeyValuePair<string, int>("500k", 8),
            new KeyValuePair<string, int>("1M", 9)
        };
        /// <summary>
        /// Powers of two from 1 to 16; the default filterSize of 1 is the first entry.
        /// </summary>
        List<int> filterList = new List<int> { 1, 2, 4, 8, 16 };
        List<int> xswList = new List<int> { 1, 2, 3, 4, 5, 6 };
        // 索引+1 即 GetUnitVal 的单位编号：力 1-6，扭矩 11-16
        List<string>[] unitLists = { new List<string> { "N", "kN", "MN", "kgf", "tf", "mV/V" },
            new List<string> { "Nm", "kNm", "Nmm", "kgm", "kgcm", "lbin" } };
        /// <summary>
        /// These three arrays hold one entry per channel, starting as unit "N", 2 decimals and unit
        /// state 1.
        /// </summary>
        string[] senorDW = { "N", "N", "N", "N", "N", "N", "N", "N", "N", "N", "N", "N" };
        int[] senorXSW = { 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2 };
        int[] unitState = { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 };
        int[] curUnitList = new int[12];
        decimal defaultZLJSD = 9.8M;

        // 标定与检定表格
        ObservableCollection<string>[] biaoFileList = new ObservableCollection<string>[12];
        Dictionary<string, FrameworkElement> biaoControls = new Dictionary<string, FrameworkElement>();
        Border selectBorder = null;
        int currPoint = 0;
        List<SenorBDData> senorDataList = new List<SenorBDData>();
        List<double> BDDZList = new List<double>();
        ObservableCollection<GridData> gridDatas = new ObservableCollection<GridData>();
        /// <summary>
        /// Dimensions are [slot 0/1, row 0-10, column max/min/range]. Row 0 holds the cf labels,
        /// and grid row i fills rows 2i+1 and 2i+2, so grid row 2 lands in rows 5 and 6.
        /// </summary>
        double[,,] recordGridData = new double[2, 11, 3];
        /// <summary>
        /// recordGridDatas writes only entries 4 to 7, and only for slot 0.
        /// </summary>
        double[] xhldata = new double[8];
        /// <summary>
        /// One flag for each of the two recordGridData slots.
        /// </summary>
        bool[] isDataRecord = new bool[2];
        /// <summary>
        /// Filled by initParameterDic, which maps short codes to input controls.
        /// </summary>
        Dictionary<string, Control> parameterDic = new Dictionary<string, Control>();
        ObservableCollection<string> YJFileList = new ObservableCollection<string>();
        List<MarkPoint> markPoints = new List<MarkPoint>();

        // 设备与传感器
        string mDeviceIP = System.Configuration.ConfigurationManager.AppSettings["ForceProSIP"] ?? "127.0.0.1";
        ObservableCollection<NetMDL> NetDevices = new ObservableCollection<NetMDL>();
        ObservableCollection<SerialMDL> SerialDevices = new ObservableCollection<SerialMDL>();
        string SerialData = string.Empty;
        ObservableCollection<SenorMDL> sensors = new ObservableCollection<SenorMDL>();
        Dictionary<SenorMDL, string> sensorKStrings = new Dictionary<SenorMDL, string>();   // 传感器的标定串
        int curExportSensorIndex = 0;

        public ForceProSWindow()
        {
            BuildLayout();
            // 只连接一次事件，重复调用会使每个事件触发两次
            InitializeLayout();
            // Runs after the layout calls; it reads plot.Plot, so plot must already exist here.
            Chart = new ScottChart(plot.Plot);
            tcpClient = new TcpClientByte();
            tcpClient.Connected += TcpClient_Connected;
            tcpClient.Disconnected += TcpClient_Disconnected;
            tcpClient.DataReceived += TcpClient_DataReceived;
            // The one-second interval is what makes catchTimeCounter a count of seconds.
            catchTimer.Interval = TimeSpan.FromSeconds(1);
            catchTimer.Tick += onCatchTimer;
            delayTimer.Interval = TimeSpan.FromMilliseconds(500);
            delayTimer.Tick += onDelayTimer;
            exportSensorTimer.Interval = TimeSpan.FromMilliseconds(300);
            exportSensorTimer.Tick += onExportSensorTimer;
            // The remaining initialisation waits until the page is loaded rather than running in
            // the constructor.
            this.Loaded += ForceProSWindow_Loaded;
        }

        private void ForceProSWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // 页面每次导航回来都会触发 Loaded，初始化只做一次
            this.Loaded -= ForceProSWindow_Loaded;
            initSerialService();
            initView();
            addIsChecked();
            // The default selections are made only after the service and view initialisation
            // above.
            comboxFunType.SelectedIndex = 0;
            comboxDataType.SelectedIndex = 0;
            normalButton.IsChecked = true;
            loadCellChoose.Visibility = Visibility.Visible;
        }

        // 预览停止后再启动检定
        private void onDelayTimer(object sender, EventArgs e)
        {
            // The timer is stopped first so each Start leads to exactly one call after 500 ms, not
            // a repeat every half second.
            delayTimer.Stop();
            bBeginJianDing_MouseDown(null, null);
        }



        #region 记录表格设置


        private void recordGridDatas(int index)
        {
            // Only slots 0 and 1 exist in recordGridData; any other index returns without writing.
            if (index < 0 || index > 1)
                return;
            //记录每个通道时间内最大值与最小值

            recordGridData[index, 0, 0] = StringHelper.toDouble(cfPeak.Text, -1);
            recordGridData[index, 0, 1] = StringHelper.toDouble(cfValley.Text, -1);
            recordGridData[index, 0, 2] = StringHelper.toDouble(cfRange.Content.ToString(), -1);
            // Reads gridDatas[0] to [4], so gridDatas must hold at least five rows or the indexer
            // throws.
            for (int i = 0; i < 5; i++)
            {
                GridData data = gridDatas[i];
                // The odd row stores the Max1/Min1/Amp1 column group and the next even row stores
                // Max2/Min2/Amp2.
                recordGridData[index, i * 2 + 1, 0] = StringHelper.toDouble(data.Max1, -1);
                recordGridData[index, i * 2 + 1, 1] = StringHelper.toDouble(data.Min1, -1);
                recordGridData[index, i * 2 + 1, 2] = StringHelper.toDouble(data.Amp1, -1);

                recordGridData[index, i * 2 + 2, 0] = StringHelper.toDouble(data.Max2, -1);
                recordGridData[index, i * 2 + 2, 1] = StringHelper.toDouble(data.Min2, -1);
                recordGridData[index, i * 2 + 2, 2] = StringHelper.toDouble(data.Amp2, -1);

            }

            if (index == 0)
            {
                // The trailing '%' is stripped before conversion, so a label reading "0.25%" is
                // converted from "0.25".
                xhldata[4] = StringHelper.toDouble(this.lbFWWC.Content.ToString().TrimEnd('%'), -1);
                xhldata[5] = StringHelper.toDouble(this.lbFWCFX.Content.ToString().TrimEnd('%'), -1);
                xhldata[6] = StringHelper.toDouble(this.lbFZWC.Content.ToString().TrimEnd('%'), -1);
                xhldata[7] = StringHelper.toDouble(this.lbFZCFX.Content.ToString().TrimEnd('%'), -1);
            }
        }

        #endregion



        // 添加标定点到图表上
        private void addMarkPoint(double x, double y, bool visible)
        {
            // Each created point is kept in markPoints so ClearAllMarkPoints can remove them; the
            // label precision comes from channel 0's decimal places.
            markPoints.Add(MarkPoint.Add(plot.Plot, x, y, visible, senorXSW[0]));
        }

        //清楚所有标定点
        private void ClearAllMarkPoints()
        {
            // Passes the whole tracked list so every point added through addMarkPoint is removed
            // from the plot.
            MarkPoint.RemoveAll(plot.Plot, markPoints);
        }



        //初始化参数字典表
        private void initParameterDic()
        {
            // Dictionary.Add throws ArgumentException on a duplicate key, so this method can run
            // only once per instance.
            parameterDic.Add("SJDW", tbCGKHMC);
            parameterDic.Add("YQMC", tbCGYQMC);
            parameterDic.Add("XHGG", tbCGXH);
            parameterDic.Add("CCBH", tbCGCCBH);
            parameterDic.Add("ZZC", tbCGSCCJ);
            parameterDic.Add("WD", tbCGWD);
            parameterDic.Add("SD", tbCGSD);
            parameterDic.Add("JDYJ", CBCGCCYJ);
            parameterDic.Add("DD", tbCGCCDD);

        }



        #region 定时器事件


        private void onSimTimer(object sender, EventArgs e)
        {
            // Adds a value in [0, 1) to series 0 at the current time, then refreshes the control
            // so the point is drawn.
            Chart.addData(0, new Random().NextDouble(), DateTime.Now, true, true);
            plot.Refresh();

        }

        private void onChartTimer(object sender, EventArgs e)
        {
        }

        private void onCatchTimer(object sender, EventArgs e)
        {
            // Advances by one on each one-second tick, and every check below reads the updated
            // value.
            catchTimeCounter++;
            // Shows minutes:seconds with the seconds zero-padded: 75 gives "1:15" and 65 gives
            // "1:05".
            lbCaijiTime.Content = "采集时间：" + (catchTimeCounter / 60) + ":" + ((catchTimeCounter % 60 >= 10) ? ((catchTimeCounter % 60) + "") : ("0" + (catchTimeCounter % 60)));
            // Uses >=, so a collectTime of 60 stops the timer on the 60th tick.
            if (curRunMode == 1 && catchTimeCounter >= collectTime)
            {

                catchTimer.Stop();
                // The handler is called with null arguments, and the message is shown only when
                // isJian is set.
                if (isJian)
                {
                    bBeginJianDing_MouseDown(null, null);
                    showMsg("采集时间已经达到，停止检定！");
                }

            }

            // In mode 2, every 60th tick clears channel 0's cycle counts, flags a recalculation
            // and advances cycleRecordTime, which therefore counts minutes.
            if (curRunMode == 2 && catchTimeCounter % 60 == 0)
            {
                cycleCount[0] = 0;
                oldCycleCount[0] = 0;
                cycleRecalc = true;
                cycleRecordTime++;
            }


            // Uses a strict >, so with catchTime 300 this fires on tick 301; mode 2 is never
            // stopped by this check.
            if (catchTimeCounter > catchTime && curRunMode != 2)
            {
                catchTimer.Stop();
                if (isJian)
                {

                    bBeginJianDing_MouseDown(null, null);
                    showMsg("最长采集时间已经达到，停止检定！");
                }
            }

        }

        #endregion
    }
}
