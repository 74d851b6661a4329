/*
 * Runs a WPF page that takes measurement packets from a USB or serial instrument, shows live
 * values and curves, and records cyclic-force results. The first Loaded event builds the views and
 * services, wires two dispatcher timers and starts a background thread that drains orgDataQueue.
 * That thread hands each packet to the UI thread with Dispatcher.InvokeAsync, so the page fields
 * are read and written there, with isJian, isPreview and curRunMode choosing what happens.
 * onCatchTimer counts capture seconds and ends runs by calling bBeginJianDing_MouseDown, and
 * onDelayTimer calls that handler once after a half-second wait.
 */
using DaltaRen.Model;
using Microsoft.Win32;
using NPOI.HPSF;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.Util;
using ScottPlot;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Media;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace DaltaRen
{
    public partial class UsbWindow : Page
    {
        #region 基础数据

        private Thread threadUSBRead;//该线程用于USB进行数据读写

        private static CH375DLL.mPCH375_NOTIFY_ROUTINE NOTIFY_ROUTINE;//事件响应返回值

        private DateTime preTime = System.DateTime.Now;
        private DateTime preFlashTime = System.DateTime.Now;
        private DateTime preDt = System.DateTime.Now;
        private const int ChartMaxValNum = 1000;
        //标定记录查询列表

        private System.IO.FileInfo[] biaoFiles = null;

        //CH375 设备
        private uint mIndex = 0;    //设备序号0,1,2...
        private bool m_open = false;
        /// <summary>
        /// Starts as -1, the Win32 invalid-handle value, so no device counts as open until a real
        /// handle is stored here.
        /// </summary>
        private IntPtr DevHandle = new IntPtr(-1);
        private byte[] mRecBuf = new byte[32768];//接收数据
        private byte[] mSendBuf = new byte[200];//发送参数
        // Frame markers of the parameter and data packets: a 5-byte head and a 4-byte end (see
        // ReadParamAndUpdate, ParmSendEvent, isParamDataOK and isRecDataOK). The first commit's code
        // doesn't hold them: these bytes are chosen and must match the instrument's firmware.
        private byte[] ParaReqHead = { 0xA5, 0x5A, 0x01, 0x00, 0x00 };
        private byte[] ParaReqEnd = { 0x5A, 0xA5, 0x01, 0x0D };
        /// <summary>
        /// The third byte of each head and end tells the three packet kinds apart: 1 for the
        /// parameter request, 2 for parameters, 3 for data.
        /// </summary>
        private byte[] ParaHead = { 0xA5, 0x5A, 0x02, 0x00, 0x00 };
        private byte[] ParaEnd = { 0x5A, 0xA5, 0x02, 0x0D };
        private byte[] DataHead = { 0xA5, 0x5A, 0x03, 0x00, 0x00 };
        private byte[] DataEnd = { 0x5A, 0xA5, 0x03, 0x0D };
        /// <summary>
        /// chanelNum and DataSize set how ProcessCountThread walks a packet: samples are read at
        /// stride chanelNum, and DataSize / filterSize of them per packet.
        /// </summary>
        private uint PackSize = 200;
        private uint chanelNum = 2;
        private int chanelSel = 2;
        private uint DataSize = 60;
        private byte DataBytes = 3;
        private int packCounter = -1;
        private int catchCount = 0;
        private int dropCount = 2;
        /// <summary>
        /// Maps each rate label shown to the user to the code it stands for, from 1 for "1k" up to
        /// 10 for "1M".
        /// </summary>
        private List<KeyValuePair<string, int>> sampleRateList = new List<KeyValuePair<string, int>>()
        {
            new KeyValuePair<string, int>("1k", 1), new KeyValuePair<string, int>("2k", 2),
            new KeyValuePair<string, int>("5k", 3), new KeyValuePair<string, int>("10k", 4),
            new KeyValuePair<string, int>("20k", 5), new KeyValuePair<string, int>("50k", 6),
            new KeyValuePair<string, int>("100k", 7), new KeyValuePair<string, int>("250k", 8),
            new KeyValuePair<string, int>("500k", 9), new KeyValuePair<string, int>("1M", 10)
        };
        private List<int> packDataFormatList = new List<int>() { 2, 3, 4 };
        private List<int> filterList = new List<int>() { 1, 2, 4, 5, 10 };
        private List<string> collectList = new List<string>() { "普通采集", "插值采集" };
        private List<int> xswList = new List<int>() { 1, 2, 3, 4, 5 };
        /// <summary>
        /// Entry 0 holds force units and entry 1 torque units, so a channel's list is picked by
        /// index.
        /// </summary>
        private ObservableCollection<string>[] unitLists = {
            new ObservableCollection<string>() { "N", "kN", "MN", "kgf", "tf", "gf" },
            new ObservableCollection<string>() { "Nm", "kNm", "Nmm", "kgm", "kgcm", "lbin", "lbft" } };
        /// <summary>
        /// The default of 250000 matches the "250k" entry of sampleRateList.
        /// </summary>
        private int sampleRate = 250000;
        private int collectionMode = 0;
        private int insertNum = 0;
        private int filterSize = 1;
        private int catchTime = 300;
        private DateTime catchTimeBase = new DateTime(2023, 12, 1);
        /// <summary>
        /// Hands packets from the reading side to ProcessCountThread, whose GetConsumingEnumerable
        /// blocks while the queue is empty and ends only once adding is marked complete.
        /// </summary>
        private BlockingCollection<packData> orgDataQueue = new BlockingCollection<packData>();
        /// <summary>
        /// Filled only while isJian is set, on the UI thread, one entry per packet.
        /// </summary>
        private List<packData> allData = new List<packData>();
        /// <summary>
        /// Entries are null until created, yet ProcessCountThread clears entry i for each channel
        /// below chanelNum, so those lists must exist before a preview or capture begins.
        /// </summary>
        private List<MeasureModel>[] chartCurvData = new List<MeasureModel>[12];
        private int curvDataCounter = 0;

        //页面状态
        private int formState = 1;
        private int passwordState = 0;
        private int curRunMode = 0;
        private int preRunMode = 0;
        private int datashowType = 0;
        private bool isPreview = false;
        private bool isJian = false;
        private bool isBiao = false;
        private bool startCatch = false;
        private bool isReverseSignal = false;
        private bool isSerialConnected = false;
        private string SerialData = string.Empty;
        public ObservableCollection<SerialMDL> SerialDevices = new ObservableCollection<SerialMDL>();

        //通道数据
        private int[] realDeviceVals = new int[12];
        /// <summary>
        /// Subtracted from a raw sample before it is calibrated, as ProcessCountThread does for
        /// channel 0.
        /// </summary>
        private double[] MutlZeroVals = new double[12];
        private double[] zeroADs = new double[12];
        private int[] Fpmax = new int[12];
        private int[] Fpmin = new int[12];
        private int[] Fvmax = new int[12];
        private int[] Fvmin = new int[12];
        private int[] Fpvmax = new int[12];
        private int[] Fpvmin = new int[12];
        private uint[] preVal = new uint[12];
        private double[] defaultMaxVal = new double[12];
        private double[] ManSetRatios = { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 };
        private List<double> realBufs1 = new List<double>();
        private List<double> realBufs2 = new List<double>();
        private List<double> lmdBufs = new List<double>();
        private int avgNum = 10;
        private int DataBit = 5;
        private Label[] MutlRealVals = new Label[12];
        private Label[] MutlMaxVals = new Label[12];

        //传感器与单位
        private string[] senorDW = { "N", "N", "N", "N", "N", "N", "N", "N", "N", "N", "N", "N" };
        /// <summary>
        /// senorXSW[0] is passed to MarkPoint.Add with every mark put on the chart.
        /// </summary>
        private int[] senorXSW = { 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2 };
        private int[] unitState = new int[12];
        private int[] curUnitList = new int[12];
        private decimal defaultZLJSD = 9.8m;
        /// <summary>
        /// Only channels whose entry is true are drawn on the live chart.
        /// </summary>
        private bool[] isLoadBiao = new bool[12];
        private int curBiaoChanel = 0;
        private List<BiaoDingData>[] JianBDData = new List<BiaoDingData>[12];
        private List<BiaoDingData> FreqBDData = new List<BiaoDingData>();
        private ObservableCollection<string>[] biaoFileList = new ObservableCollection<string>[12];
        private ObservableCollection<string> YJFileList = new ObservableCollection<string>();

        //标定与检定表格
        private Dictionary<string, FrameworkElement> biaoControls = new Dictionary<string, FrameworkElement>();
        private Dictionary<string, Control> parameterDic = new Dictionary<string, Control>();
        private Border selectBorder = null;
        private int currPoint = 0;
        private List<double> BDDZList = new List<double>();
        private List<SenorBDData> senorDataList = new List<SenorBDData>();

        //循环分析
        private ObservableCollection<GridData> gridDatas = new ObservableCollection<GridData>();
        /// <summary>
        /// Indexed [run, row, column], with the columns holding peak, valley and range;
        /// recordGridDatas fills the rows.
        /// </summary>
        private double[,,] recordGridData = new double[2, 11, 3];
        private bool[] isDataRecord = new bool[2];
        /// <summary>
        /// recordGridDatas writes entries 4 to 7, and only for run 0.
        /// </summary>
        private double[] xhldata = new double[8];
        private double cycleThreshold = 0;
        private int collectCycle = 10;
        private int collectTime = 60;
        private int[] cycleCount = new int[12];
        private int[] oldCycleCount = new int[12];
        private bool[] cycleFindSmall = new bool[12];
        /// <summary>
        /// When true, the next value ProcessCountThread sees resets cycleMax and cycleMin, and the
        /// flag is then cleared.
        /// </summary>
        private bool cycleRecalc = false;
        private int cycleRecordTime = 0;
        private double cycleMax = 0, cycleMin = 0;
        private List<MarkPoint> markPoints = new List<MarkPoint>();

        private DispatcherTimer catchTimer = new DispatcherTimer();
        private DispatcherTimer delayTimer = new DispatcherTimer();
        private BackgroundWorker worker = new BackgroundWorker();
        private BackgroundWorker drawWorker = new BackgroundWorker();
        private ProcessDlg processDlg = new ProcessDlg();

        /// <summary>
        /// Only the chart wrapper is built here; the rest of the setup waits for Loaded, when the
        /// named controls and the page are in place.
        /// </summary>
        public UsbWindow()
        {
            InitializeComponent();
            Chart = new ScottChart(plot.Plot);
            this.Loaded += UsbWindow_Loaded;
        }

        private bool isLoaded = false;

        /// <summary>
        /// Sets the page up on its first Loaded only; coming back to the page loads it again.
        /// </summary>
        private void UsbWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Guards against setting up twice, which would add duplicate timer handlers and start
            // a second consumer thread on the same queue.
            if (isLoaded) return;
            isLoaded = true;
            addIsChecked();
            initView();
            initSerialService();
            initSerialList();
            seriesList.ItemsSource = SerialDevices;
            // With no ports found, nothing is selected.
            if (SerialDevices.Count > 0) seriesList.SelectedIndex = 0;
            catchTimer.Interval = TimeSpan.FromSeconds(1);
            catchTimer.Tick += onCatchTimer;
            delayTimer.Interval = TimeSpan.FromMilliseconds(500);
            delayTimer.Tick += onDelayTimer;
            // A background thread, so this endless consumer loop does not keep the process alive
            // after the windows close.
            processCountThread = new Thread(ProcessCountThread);
            processCountThread.IsBackground = true;
            processCountThread.Start();
            // The USB service is started last, after the consumer thread is already waiting on
            // orgDataQueue.
            initUsbService();
        }

        private void initSerialList()
        {
            SerialDevices.Clear();
            // One entry per port name the system reports; with no ports the list stays empty.
            foreach (string port in SerialPort.GetPortNames())
            {
                SerialDevices.Add(new SerialMDL(port));
            }
        }

        #endregion

        #region 采集数据相关 包括实时曲线和实时数值显示

        private DateTime catchBeginTime = System.DateTime.Now;

        private int catchTimeCounter = 0;

        private BaseService serialService;

        private ScottChart Chart;

        List<PVData>[] PVMarkPointList = null;

        #endregion

        #region 将接收到数据分析数据数

        private Thread processCountThread = null;

        /// <summary>
        /// Takes the packets the read thread queued and hands each to the UI thread: stored in
        /// allData and counted while capturing, shown as live values, and drawn while previewing
        /// or capturing.
        /// </summary>
        private void ProcessCountThread()
        {
            // Blocks between packets, so this loop lasts for the life of the thread.
            foreach (packData pack in orgDataQueue.GetConsumingEnumerable())
            {
                // Queues the work on the UI thread without waiting, so packets are handled there
                // in the order they were taken and the fields below are only touched on that
                // thread.
                Dispatcher.InvokeAsync(new Action(() =>
                {
                    // data is passed by ref to CountCycle, so the steps after it use whatever
                    // array CountCycle leaves in it.
                    int[] data = pack.data;
                    if (isJian)
                    {
                        allData.Add(pack);
                        for (int i = 0; i < chanelNum; i++)
                            CountCycle(i, ref data);
                        // The counter run shows channel 1's cycle count, which AnalysisWC compares
                        // with the set number of cycles.
                        if (curRunMode == (int)RunModeState.RUN_WEICHUAN)
                            tbXHJS.Text = cycleCount[0].ToString();
                        // The variability run keeps channel 1's calibrated peak and valley of each
                        // minute in grid row cycleRecordTime; cycleRecalc starts a new minute's.
                        if (curRunMode == (int)RunModeState.RUN_PINLV)
                        {
                            // With DataSize 60, filterSize 1 and chanelNum 2, k runs 0..59 and
                            // reads data[0], data[2], ... data[118], the interleaved samples of
                            // channel 0.
                            for (int k = 0; k < DataSize / filterSize; k++)
                            {
                                double value = calValByBDData(data[k * chanelNum] - MutlZeroVals[0], 0);
                                // Example: with cycleRecalc set and values 5, 7, 3, the first
                                // value sets both to 5, then max becomes 7 and min 3.
                                cycleMax = cycleRecalc ? value : Math.Max(cycleMax, value);
                                cycleMin = cycleRecalc ? value : Math.Min(cycleMin, value);
                                cycleRecalc = false;
                            }
                            // Called once per packet with the running values, so the current
                            // minute's row keeps updating during the minute.
                            setDataGrid(cycleRecordTime, cycleMin, cycleMax);
                        }
                    }
                    // Runs for every packet, whether or not a capture or preview is on.
                    UsbService_receiveData(data, pack.dt);
                    if (isPreview || isJian)
                    {
                        for (int i = 0; i < chanelNum; i++)
                        {
                            // Only the first two channels are charted live.
                            if (i < 2 && isLoadBiao[i])
                                Chart.addRangeData(i, chartCurvData[i], true, true);
                            // Cleared for every channel, charted or not, so buffered points do not
                            // pile up between packets.
                            chartCurvData[i].Clear();
                        }
                        // One redraw per packet, after all channels have added their points.
                        plot.Refresh();
                    }
                }));
            }
        }

        #endregion

        #region FFT分析相关

        private Thread FFTThread = null;

        private string exportDataFileName = "";

        #endregion

        #region 记录表格与曲线标记

        private void recordGridDatas(int index)
        {
            // Only the two runs, 0 (cyclic force) and 1 (its variability), have storage.
            if (index < 0 || index > 1)
                return;
            // Row 0 holds the set peak, valley and range; text that does not parse is stored as -1.
            recordGridData[index, 0, 0] = StringHelper.toDouble(cfPeak.Text, -1);
            recordGridData[index, 0, 1] = StringHelper.toDouble(cfValley.Text, -1);
            recordGridData[index, 0, 2] = StringHelper.toDouble(cfRange.Content.ToString(), -1);
            // Rows 1..10 hold five grid rows, two cycles each: row i*2+1 for the first, i*2+2 for
            // the second.
            for (int i = 0; i < 5; i++)
            {
                // Assumes gridDatas already holds at least five rows.
                GridData data = gridDatas[i];
                recordGridData[index, i * 2 + 1, 0] = StringHelper.toDouble(data.Max1, -1);
                recordGridData[index, i * 2 + 1, 1] = StringHelper.toDouble(data.Min1, -1);
                recordGridData[index, i * 2 + 1, 2] = StringHelper.toDouble(data.Amp1, -1);

                recordGridData[index, i * 2 + 2, 0] = StringHelper.toDouble(data.Max2, -1);
                recordGridData[index, i * 2 + 2, 1] = StringHelper.toDouble(data.Min2, -1);
                recordGridData[index, i * 2 + 2, 2] = StringHelper.toDouble(data.Amp2, -1);
            }
            // The percentages are recorded for the first run only, without their '%'.
            if (index == 0)
            {
                xhldata[4] = StringHelper.toDouble(this.lbFWWC.Content.ToString().TrimEnd('%'), -1);
                xhldata[5] = StringHelper.toDouble(this.lbFWCFX.Content.ToString().TrimEnd('%'), -1);
                xhldata[6] = StringHelper.toDouble(this.lbFZWC.Content.ToString().TrimEnd('%'), -1);
                xhldata[7] = StringHelper.toDouble(this.lbFZCFX.Content.ToString().TrimEnd('%'), -1);
            }
        }

        // 添加标定点到图表上
        private void addMarkPoint(double x, double y, bool visible = true)
        {
            // Each returned mark is kept in markPoints so ClearAllMarkPoints can take them off the
            // chart later.
            markPoints.Add(MarkPoint.Add(plot.Plot, x, y, visible, senorXSW[0]));
        }

        //清除所有标定点
        private void ClearAllMarkPoints()
        {
            MarkPoint.RemoveAll(plot.Plot, markPoints);
        }

        //初始化参数字典表
        private void initParameterDic()
        {
            // Keys are the field codes of the template's "{code}value" cells.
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

        #endregion

        #region 定时器事件

        private void onCatchTimer(object sender, EventArgs e)
        {
            catchTimeCounter++;
            // Shows minutes and zero-padded seconds; for example, a count of 125 reads "2:05".
            lbCaijiTime.Content = "采集时间：" + (catchTimeCounter / 60) + ":" + (catchTimeCounter % 60).ToString("D2");
            // Ticks once a second. The automatic run stops at the set collect time.
            if (curRunMode == (int)TestType.AUTO_COLLECT && catchTimeCounter >= collectTime)
            {
                catchTimer.Stop();
                if (isJian)
                {
                    // Called with null arguments, so that handler must not rely on its sender or
                    // event arguments.
                    bBeginJianDing_MouseDown(null, null);
                    showMsg("采集时间已经达到，停止检定！");
                }
            }
            // The manual run counts cycles per minute.
            if (curRunMode == (int)TestType.MANUAL_COLLECT && catchTimeCounter % 60 == 0)
            {
                // Only channel 0's counts are reset, starting the next minute's count from zero.
                cycleCount[0] = 0;
                oldCycleCount[0] = 0;
                cycleRecalc = true;
                // Moves on to the next grid row, which ProcessCountThread passes to setDataGrid.
                cycleRecordTime++;
            }
            // Every other run stops at the longest capture time.
            if (catchTimeCounter > catchTime && curRunMode != (int)TestType.MANUAL_COLLECT)
            {
                catchTimer.Stop();
                if (isJian)
                {
                    bBeginJianDing_MouseDown(null, null);
                    showMsg("最长采集时间已经达到，停止检定！");
                }
            }
        }

        /// <summary>
        /// Starts the capture that bBeginJianDing_MouseDown put off while the preview was stopping.
        /// </summary>
        private void onDelayTimer(object sender, EventArgs e)
        {
            // Stopped first so the delayed start happens only once per Start of the timer.
            delayTimer.Stop();
            bBeginJianDing_MouseDown(null, null);
        }

        #endregion
    }
}
