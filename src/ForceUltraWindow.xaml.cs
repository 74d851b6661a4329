/*
 * Runs a WPF page that talks to a twelve-channel force device over a serial port, or over a TCP
 * link with a UDP listener, using text frames of the form code:field+field+...+checksum. Event
 * handlers build outgoing commands, calCRC appends the checksum and SendData sends them. Incoming
 * text from any open transport is handed to HandleReceiveData on the UI thread, which checks the
 * checksum and dispatches on the code. Live '10' frames update per-channel labels, shown raw or
 * converted through piecewise-linear tables that importBiaoData builds from Excel files chosen per
 * channel. A shared 11-row Biao table holds standard values, three readings and an average per
 * row, and can be exported, imported, saved to the device or read back. Selector choices and the
 * device address persist in the application's appSettings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Timers;
using System.Windows.Threading;
using WifiConnect;

using DaltaRen.Model;
using Microsoft.Win32;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;

using System.Windows.Controls.Primitives;

namespace DaltaRen
{
    /// <summary>
    /// ForceUltraWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ForceUltraWindow : Page
    {
        private TcpClientHelper tcpClient;
        private UdpServer udpServer;
        /// <summary>
        /// Shared instance from SerialService.GetInstance. Its connection status decides in
        /// SendData whether the serial port or TCP carries a frame.
        /// </summary>
        private BaseService serialService = null; 
        /// <summary>
        /// Per-channel unit state from UnitHelper.getUnitState. It is set on import and on a unit
        /// combo change, and is passed into GetUnitVal.
        /// </summary>
        private int[] unitState = new int[12];
        /// <summary>
        /// Current view: 1 normal, 2 curve, 3 after the JianDing password, 4 settings or ADFix.
        /// switchBackByFormState uses it to re-check the matching radio button.
        /// </summary>
        private int formState = 2;
        private bool isJian = false;
        private bool isBiao = false;
        private bool isPreview = false;
        /// <summary>
        /// Set per channel once a file from S1..S12 is imported. bBeginJianDing_MouseDown checks
        /// only the first two entries.
        /// </summary>
        private bool[] isLoadBiao = new bool[12];
        private bool startCatch = false;
        /// <summary>
        /// Label slots filled by SwitchChannelNum. HandleReceiveData and the unit handlers write
        /// through these instead of looking labels up by name.
        /// </summary>
        private Label[] MutlRealVals = new Label[12];
        private Label[] MutlMaxVals = new Label[12];
        private Label[] MutlRealUnits = new Label[12];
        private Label[] MutlMaxUnits = new Label[12];
        /// <summary>
        /// Largest absolute raw reading per channel since the last reset. Resets store
        /// Double.MinValue, so the first frame's absolute value always replaces it.
        /// </summary>
        private double[] MaxVals = new double[12];
        /// <summary>
        /// Offsets subtracted from the raw and max values before display; initView sets them all to
        /// 0.
        /// </summary>
        private double[] MutlZeroVals = new double[12];
  
        /// <summary>
        /// Latest raw value per channel from the most recent '10' frame.
        /// </summary>
        private double[] realDeviceVals=new double[12];
        /// <summary>
        /// Zero-based channel used by the Biao table, zeroing and mode commands; the wire format
        /// adds 1.
        /// </summary>
        private int curBiaoChanel = 0;
        /// <summary>
        /// Decimal digits per channel for GetUnitVal, replaced by row 3, column 4 of an imported
        /// file.
        /// </summary>
        private int[] senorXSW = new int[] { 2,2, 2,2, 2, 2, 2, 2, 2, 2, 2, 2 };
        /// <summary>
        /// Shared by all channels. Each import overwrites it from row 18, column 1, with 0 mapped
        /// back to 9.80, so the last imported file wins.
        /// </summary>
        private double defaultZLJSD = 9.8;
        /// <summary>
        /// Per-channel upper value. It stays double.MaxValue until an import sets it to 1.2 times
        /// the last breakpoint, e.g. a breakpoint of 2.5 gives 3.0.
        /// </summary>
        private double[] defaultMaxVal = new double[12];
        /// <summary>
        /// Unit text per channel. Imported files replace it, and rbgFunSel_Checked falls back to it
        /// when a unit combo has no selection.
        /// </summary>
        private string[] senorDW = new string[] { "N", "N" ,"N","N","N","N","N","N","N","N","N","N"};
        /// <summary>
        /// One dialog instance reused by every all-channel run. OnProcessTimer only hides it, and
        /// close_MouseDown closes it on exit.
        /// </summary>
        private ProcessDlg processDlg = new ProcessDlg();
        private DispatcherTimer processTimer = new DispatcherTimer();
        /// <summary>
        /// Chooses what OnProcessTimer sends on each tick: filter settings or a mode-1 switch.
        /// </summary>
        private ProcessFun processFunction = 0;
        /// <summary>
        /// Channel index of the next timed send. The starting handler sends channel 0 itself and
        /// resets this to 0.
        /// </summary>
        private int processCounter = 0;
        /// <summary>
        /// Highest point index of the Biao table: rows 1..currPoint+1 are filled before
        /// getNextBiaoBorder moves to the next column. createBiaoTable and ResetTotalPoint set it,
        /// and clearBiaoData zeroes it.
        /// </summary>
        private int currPoint = 0;
        private List<double> BDDZList = new List<double>();
        /// <summary>
        /// Files of the template folder from the last freshBiaoFileList call, shared by all twelve
        /// selectors. SensorSel_SelectionChanged indexes it with a combo's SelectedIndex, which
        /// lines up because every list is filled from the same folder.
        /// </summary>
        private System.IO.FileInfo[] biaoFiles;
        private Border selectBorder = null;
        /// <summary>
        /// Biao table cells keyed by name, e.g. "bBiao3_2" for row 3, column 2. It is filled once
        /// in initBiaoBorder; the dictionary's Add would throw if that ran twice.
        /// </summary>
        private Dictionary<string, FrameworkElement> biaoControls = new Dictionary<string, FrameworkElement>();
        /// <summary>
        /// Scale between device counts and displayed values. A count times DevRatio gives the value
        /// shown, and SaveDeviceFixEvent divides by it to send counts.
        /// </summary>
        private double DevRatio = 2.956E-6;
        /// <summary>
        /// Per-channel divisor applied to file readings when importBiaoData computes breakpoints.
        /// All entries are 1 here, so breakpoints equal the readings.
        /// </summary>
        private double[] ManSetRatios = { 1, 1, 1, 1 ,1 ,1 ,1 ,1 ,1 ,1 ,1 ,1};
        /// <summary>
        /// One observable file-name list per selector S1..S12. They hold the same names but are
        /// refreshed one at a time, when a selector opens.
        /// </summary>
        private ObservableCollection<string>[] biaoFileList = new ObservableCollection<string>[12];
        private int[] curUnitList = new int[12];
        protected BackgroundWorker drawWorker = new BackgroundWorker();
        /// <summary>
        /// Which password prompt is open: 2 from labelButton, 3 from btnSetFixEvent.
        /// PasswordOkEvent accepts a password only together with its matching state.
        /// </summary>
        private int passwordState = 0;

        /// <summary>
        /// Display texts for cbSpeedSel, paired by index with the codes in speedVal.
        /// </summary>
        private ObservableCollection<string> speeds =new ObservableCollection<string>( new List<string>
        { "3500Hz",
        "1750Hz",
        "880Hz",
        "440Hz",
        "220Hz",
        "110Hz",
        "55Hz",
        "27.5Hz",
        "13.75Hz",
        "6.875Hz"});

        /// <summary>
        /// Device code for each speeds entry; e.g. index 3 ("440Hz") sends 4. The '31' reply maps a
        /// code back to its index by searching this array.
        /// </summary>
        private int[] speedVal = new int[] { 1,2, 3, 4, 5, 6, 7, 8, 9, 15 };

        /// <summary>
        /// Choices for cbFilterSel; the selected index itself is sent as the filter field.
        /// </summary>
        private ObservableCollection<string> filters = new ObservableCollection<string>(new List<string>
        { "数字滤波1",
        "数字滤波2",
        "数字滤波3"});

        /// <summary>
        /// 6 or 12. It picks which panel's labels and unit controls SwitchChannelNum,
        /// GetChannelUnitCombo and GetChannelUnitLabel use.
        /// </summary>
        private int curShowValNum = 12;

        /// <summary>
        /// One point of a channel's conversion table. A is the standard value from column 0 and L
        /// the average reading from column 4. B is the breakpoint, L divided by the channel's
        /// ManSetRatios entry, and K is the slope from the previous point to this one.
        /// </summary>
        private struct BiaoDingData{
                    public double A;
                    public double L;
                    public double K;
                    public double B;
                    public BiaoDingData(double a, double l,double k,double b){
                        A = a;
                        L = l;
                        K = k;
                        B = b;
                    }
        }

        /// <summary>
        /// Values of processFunction; ModeSet switches each channel to mode 1.
        /// </summary>
        private enum ProcessFun
        {
            FilterSet = 1,
            ModeSet = 2
        }

        /// <summary>
        /// Per-channel point lists built by importBiaoData and read by calValByBDData; an empty
        /// list leaves values unconverted. initView creates all twelve.
        /// </summary>
        private List<BiaoDingData>[] JianBDData = new List<BiaoDingData>[12];

        private List<double> lmdBufs = new List<double>();

        /// <summary>
        /// Bound to seriesList, with one entry per port name the OS reports.
        /// </summary>
        public ObservableCollection<SerialMDL> SerialDevices = new ObservableCollection<SerialMDL>();
        /// <summary>
        /// Rebuilds the list from SerialPort.GetPortNames. An empty result leaves no selection, and
        /// ConnectSerialEvent then does nothing.
        /// </summary>
        private void initSerialList()
        {
            SerialDevices.Clear();
            string[] serialPorts = System.IO.Ports.SerialPort.GetPortNames();
            foreach (var sp in serialPorts)
            {
                SerialDevices.Add(new SerialMDL(sp));
            }
        }
        /// <summary>
        /// Holds serial text until a chunk ending in a newline arrives.
        /// </summary>
        private string SerialData = string.Empty;

        

        /// <summary>
        /// Set by the TCP connect and disconnect events. UDP data is dropped while it is false, and
        /// SendData uses TCP only when the serial port is not connected.
        /// </summary>
        private bool isNetConnect = false;
        /// <summary>
        /// Number of channels the timed all-channel runs cover.
        /// </summary>
        private int realChannelNum = 12;

        /// <summary>
        /// Radio button handlers are attached right after InitializeComponent; the rest of the
        /// setup waits for Loaded.
        /// </summary>
        public ForceUltraWindow()
        {
            InitializeComponent();

            this.Loaded += MainWindow_Loaded;
            this.Unloaded += MainWindow_Unloaded;
            addIsChecked();
        }

        

        private void MainWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            
        }

        
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
		{ 
            // Unsubscribing first makes the setup run only once even if the page is loaded again.
            // Rerunning initBiaoBorder would throw on duplicate biaoControls keys and attach
            // duplicate handlers.
            this.Loaded -= MainWindow_Loaded;
            // initView runs before initSerialService, so selection changes raised during it see a
            // null serialService and BiaoChanel_SelectionChanged sends nothing.
            initView();
            initSerialService();
            initSerialList();
            seriesList.ItemsSource = SerialDevices;
            if(SerialDevices.Count>0)seriesList.SelectedIndex = 0;

            tcpClient = new TcpClientHelper();
            tcpClient.Connected += TcpClient_Connected;
            tcpClient.Disconnected += TcpClient_Disconnected;
            tcpClient.DataReceived += TcpClient_DataReceived;

            udpServer = new UdpServer();
            udpServer.DataReceived += UdpServer_DataReceived;
            udpServer.ServerStopped += UdpServer_ServerStopped;

            
            // One tick per second; each tick in OnProcessTimer handles one channel.
            processTimer.Interval = TimeSpan.FromSeconds(1);
            processTimer.Tick += OnProcessTimer;
            
        }

        
        /// <summary>
        /// Ticks send to channels 1..realChannelNum-1 after the starting handler has sent channel
        /// 0. With 12 channels, tick 3 sends channel index 3 and shows 25%; tick 12 stops the timer
        /// and hides the dialog without sending.
        /// </summary>
        private void OnProcessTimer(object sender, EventArgs e){
            processCounter += 1;
            if (processCounter >= realChannelNum){
                processTimer.Stop();
                processDlg.Hide();
                return ;
            }
            
           processDlg.ProgressValue = processCounter * 1.0 /realChannelNum *100;
            if (processFunction == ProcessFun.FilterSet){
                SendFilterData(processCounter);
            }else if(processFunction == ProcessFun.ModeSet){
                SwitchChannelMode(processCounter, 1);
            }
        }

        private void UdpServer_ServerStopped()
        {
            StringHelper.TraceLine("Udp server stop",true);
        }

        /// <summary>
        /// UDP packets are handled only while the TCP link is up. The text is decoded here, and the
        /// handling is posted to the UI thread because HandleReceiveData touches controls; '10'
        /// frames are not traced.
        /// </summary>
        private void UdpServer_DataReceived(byte[] data, IPEndPoint point)
        {
            if (isNetConnect)
            {
                string message = Encoding.UTF8.GetString(data);
                this.Dispatcher.InvokeAsync(() =>
                {
                    if (!message.StartsWith("10:"))StringHelper.TraceLine("Udp data:" + message,true);
                    HandleReceiveData(message);
                });
            }
        }

        
        /// <summary>
        /// TCP text takes the same HandleReceiveData path on the UI thread and is always traced.
        /// </summary>
        private void TcpClient_DataReceived(string data)
        {
            StringHelper.TraceLine("Tcp receive data:"+data, true);
            this.Dispatcher.InvokeAsync(() =>
            {
                HandleReceiveData(data);
            });
        }


        private void TcpClient_Disconnected()
        {
            StringHelper.TraceLine("tcp disconnected",true);
            isNetConnect = false;
            this.Dispatcher.InvokeAsync(() =>
            {
                NetConBtn.Content = "连接";
            });
        }

        /// <summary>
        /// The flag is set at once for SendData and the UDP filter, while the button caption is
        /// changed on the UI thread.
        /// </summary>
        private void TcpClient_Connected()
        { 
            StringHelper.TraceLine("tcp connected",true);
            isNetConnect = true;
            this.Dispatcher.InvokeAsync(() =>
            {
                NetConBtn.Content = "断开";
            });
        }

        /// <summary>
        /// Subscribes the page to the shared serial service; text chunks arrive in
        /// SerialService_receiveDataEvent.
        /// </summary>
        private void initSerialService()
        {
            serialService = SerialService.GetInstance();
            serialService.receiveDataEvent += SerialService_receiveDataEvent;
        }

        /// <summary>
        /// Chunks that arrive while the service reports anything other than Connected are dropped
        /// without touching the buffer.
        /// </summary>
        private void SerialService_receiveDataEvent(string data)
        {
            if (DeviceConnStatus.Connected == serialService.GetConnectStatus())
            {
                SerialData += data;
                // Chunks are gathered until one ends with a newline. A chunk that stops mid-line
                // is held until the rest arrives. The buffer is taken and emptied before the
                // dispatched callback, so later text waits for its own newline.
                if (SerialData.EndsWith("\n"))
                {
                    string buffered = SerialData;
                    SerialData = string.Empty;
                    this.Dispatcher.InvokeAsync(() =>
                    {
                        // One newline means one whole line, which is passed on without it. Several
                        // lines in one chunk are split, and empty pieces, such as the one after
                        // the final newline, are skipped.
                        int count = buffered.Count(f => f == '\n');
                        if (count == 1)
                        {
                            buffered = buffered.Replace("\n", string.Empty);
                            if(!buffered.StartsWith("10:"))StringHelper.TraceLine("Comm data:" + buffered,true);
                            HandleReceiveData(buffered);
                        }
                        else
                        {
                            string[] lines = buffered.Split('\n');
                            foreach (var line in lines)
                            {
                                if (!line.Equals(string.Empty))
                                {
                                    if (!line.StartsWith("10:")) StringHelper.TraceLine("Comm data:" + line, true);
                                    HandleReceiveData(line);
                                }
                            }
                        }
                    });
                }
            }
        }


        /// <summary>
        /// Checksum of a frame: the sum of each character's low byte. With isRemoveCrcStr false the
        /// whole string is summed, which is how senders sign a frame ending in '+'. With true the
        /// sum stops after the last '+', so a received frame is checked without its own digits.
        /// Example: "0:1+" sums 48+58+49+43 = 198 and is sent as "0:1+198"; checking "0:1+198"
        /// gives 198 again.
        /// </summary>
        private int calCRC(string data,bool isRemoveCrcStr){
                int i, plusCount, plusTotal, sum;
				plusCount = 0;
                for (i = 0; i < data.Length; i++){ 
					if (data[i] == '+'){
						plusCount++;
                    }
                }
                plusTotal = plusCount;
                plusCount = 0;
				sum = 0;
				for (i = 0; i < data.Length; i++){
					if (data[i] == '+')	plusCount++;
					// The byte cast keeps only the low 8 bits of each UTF-16 code unit, so a
					// character above 255 adds only its low byte.
					sum += (byte)(data[i]);
					// plusTotal holds the total number of '+' characters, so this break fires on the last
					// '+' and leaves the checksum digits out of the sum.
					if (plusCount == plusTotal && isRemoveCrcStr)	break;
				}

                return sum;
        }

        /// <summary>
        /// Entry point for every received line. Lines without exactly one ':' are dropped silently.
        /// Otherwise the last '+' field must equal calCRC over the text up to the last '+'. The
        /// code then selects '10' live values, '31' channel parameters, '33'/'53' stored table data
        /// or '100' address acknowledgement.
        /// </summary>
        private void HandleReceiveData(string str){
            string[] parseStr = str.Split(':');
            if (parseStr.Length == 2)
            {
                string[] datas = parseStr[1].Split('+');
                int crc = StringHelper.toInt(datas[datas.Length - 1]);
                int computedCrc = calCRC(str, true);
                if (crc == computedCrc)
                {
                    if (parseStr[0] == "10")
                    {
                        // A '10' frame needs a leading field, twelve channel values and the
                        // checksum, so at least 14 fields; field i+1 belongs to channel i.
                        if (datas.Length < 14)
                        {
                            StringHelper.TraceLine("Data length error,ignore:" + str, true);
                            return;
                        }
                        for (int i = 0; i < 12; i++)
                        {
                            realDeviceVals[i] = StringHelper.toDouble(datas[i + 1]);
                            // The max tracks the largest absolute raw value, so a reading of -3.2
                            // after 2.0 stores 3.2.
                            if (MaxVals[i] < Math.Abs(realDeviceVals[i])) MaxVals[i] = Math.Abs(realDeviceVals[i]);
                            CheckBox cb = UIHelper.FindChild<CheckBox>(SelChGroup, "cbCh" + (i + 1).ToString()) as CheckBox;
                            // With rgbForce checked, the zero-corrected values go through the
                            // channel's conversion table and GetUnitVal. Otherwise they show as
                            // raw numbers with 6 decimals. Unchecked channels show "--".
                            if (rgbForce.IsChecked.Value){
                                if (cb != null){
                                    MutlRealVals[i].Content = (cb.IsChecked == true) ? GetUnitVal(calValByBDData(realDeviceVals[i]-MutlZeroVals[i],i), i) : "--";
                                    MutlMaxVals[i].Content = (cb.IsChecked == true) ?GetUnitVal(calValByBDData(MaxVals[i] - MutlZeroVals[i],i),i):"--";
                                }
                            }else{
                                if (cb != null){
                                    MutlRealVals[i].Content = (cb.IsChecked == true) ? StringHelper.toStringByDouble(realDeviceVals[i] - MutlZeroVals[i], 6) : "--";
                                    MutlMaxVals[i].Content = (cb.IsChecked == true) ? StringHelper.toStringByDouble(MaxVals[i] - MutlZeroVals[i], 6) : "--";
                                }
                            }
                        }
                        // lbRealLMD shows the raw, uncorrected field text of the current Biao
                        // channel; SetBiaoRecordEvent copies it into the table.
                        lbRealLMD.Content = datas[curBiaoChanel + 1];
                    }
                    else if (parseStr[0] == "31"){//参数设置
                        // Expected fields are channel, speed code, filter index, three filter
                        // values, three more fields and the checksum, the layout SendFilterData
                        // writes. Replies for a channel other than the one selected in
                        // cbSettingChannel are ignored.
                        if (datas.Length == 10){
                           int chIndex = StringHelper.toInt(datas[0]);
                            if (cbSettingChannel.SelectedIndex + 1 != chIndex) return;
                            int speedCode = StringHelper.toInt(datas[1]);
                            // Speed codes not found in speedVal leave cbSpeedSel unchanged.
                            for (int i2 = 0; i2 < speedVal.Length; i2++){
                                if (speedCode == speedVal[i2]){
                                    cbSpeedSel.SelectedIndex = i2;
                                    break;
                                }
                            }
                            int filterIndex = StringHelper.toInt(datas[2]);
                            cbFilterSel.SelectedIndex = filterIndex;
                            tbFilter1.Text = datas[3];
                            tbFilter2.Text = datas[4];
                            tbFilter3.Text = datas[5];

                        }
                    }else if (parseStr[0] == "33" || parseStr[0] == "53"){//检定数据回传
                        // Fields come in (count, ratio) pairs starting at field 1. Up to ten rows
                        // are filled, stopping at a zero count or when a pair would run past the
                        // fields. Column 1 gets count × DevRatio and the standard box gets ratio ×
                        // count × DevRatio, which reverses what SaveDeviceFixEvent sent.
                        for (int i = 0; i < 10; i++){
                            if (i * 2 + 2 >= datas.Length){
                                break;
                            }
                            int rawCount = StringHelper.toInt(datas[i * 2 + 1]);
                            double ratio = StringHelper.toDouble(datas[i * 2 + 2]);
                            if (rawCount == 0){
                                break;
                            }
                            Border b = UIHelper.FindChild<Border>(tableBiao, "bBiao" + (i + 1).ToString() + "_" + (1).ToString()) as Border;
                            if (b != null){
                                TextBox cellBox = GetBiaoTextBox(b);
                                cellBox.Text = StringHelper.toStringByDouble(rawCount * DevRatio, 6);
                            }

                            TextBox tb = UIHelper.FindChild<TextBox>(tableBiao, "tbMainBiaoBDD" + (i + 1).ToString()) as TextBox;
                            if (tb != null){
                                tb.Text = StringHelper.toStringByDouble(ratio * rawCount * DevRatio,6);
                            }
                        }
                    }else if (parseStr[0] == "100"){
                        Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                        configuration.AppSettings.Settings["ForceUltraIP"].Value = tbDevIP.Text + ":" + tbDevPort.Text;
                        configuration.Save(ConfigurationSaveMode.Modified);
                        ConfigurationManager.RefreshSection("appSettings");
                        lbSetResult.Content = "设置成功";
                    }
                    else
                    {
                        StringHelper.TraceLine("Not handle data:" + str, true);
                    }
                }
                else
                {
                    StringHelper.TraceLine("CRC fail,ignore:" + str, true);
                }
            }
        }

        //发送数据
        private void SendData(string data)
        {
            // Serial takes priority when connected. Otherwise TCP is used if it is up, and with
            // neither open the frame is dropped without a message.
            if (serialService.GetConnectStatus() == DeviceConnStatus.Connected)
            {
                serialService.WriteData(data);
            }else if (isNetConnect)
            {
                tcpClient.SendData(data);
            }
        }

        /// <summary>
        /// Builds a '10' start frame from the channel check boxes: the count of checked boxes, then
        /// 1 or 0 for each box found. With channels 1 and 3 checked this is
        /// "10:2+1+0+1+0+0+0+0+0+0+0+0+0+" followed by its checksum.
        /// </summary>
        private void StartTestEvent(object sender, MouseButtonEventArgs e)
        {
            string sendContent = "";
            int num = 0;
            for (int i = 1; i <= 12; i++)
            {
                CheckBox cb = UIHelper.FindChild<CheckBox>(SelChGroup, "cbCh" + i.ToString()) as CheckBox;
                if (cb != null)
                {
                    if (cb.IsChecked == true)
                    {
                        sendContent += "1+";
                        num++;
                    }
                    else
                    {
                        sendContent += "0+";
                    }
                }
            }

            sendContent = "10:" + num + "+" + sendContent;
            int crc = calCRC(sendContent, false);
            sendContent += crc;
            SendData(sendContent);
        }

        


        /// <summary>
        /// Toggles the serial link. On connect, max values are reset, the baud is set to 115200 and
        /// the network panel is hidden while the port is open; on disconnect it is shown again.
        /// With no port selected nothing happens.
        /// </summary>
        private async void ConnectSerialEvent(object sender, MouseButtonEventArgs e)
        {
            if(serialService.GetConnectStatus() == DeviceConnStatus.Connected)
            {
                serialService.DisConnect();
                SerialConBtn.Content = "连接";
                NetConBorder.Visibility = System.Windows.Visibility.Visible;
                return;
            }

            SerialMDL serial = seriesList.SelectedItem as SerialMDL;
            if (serial != null)
            {
                for(int i = 0; i < 12; i++)
                {
                    MaxVals[i]  = Double.MinValue;
                }
                serial.Baud = "115200";
                // The service takes "port:baud". Awaiting keeps the UI responsive, and the handler
                // resumes on the UI thread to update the controls.
                var connectStatu = await serialService.Connect(serial.Port + ":" + serial.Baud);
                if (connectStatu)
                {
                    SerialConBtn.Content = "断开";
                    NetConBorder.Visibility = System.Windows.Visibility.Hidden;
                    return;
                }
                else
                {
                    MessageBox.Show("连接失败");
                }
            }
        }

        //设置IP
        private void SetIPEvent(object sender, MouseButtonEventArgs e)
        {
            // Sends the new device address as "100:ip:port+" plus checksum once both parts
            // validate. lbSetResult is cleared here and filled only when the device answers '100'.
            string ip = tbDevIP.Text;
            if (!StringHelper.IsCorrectIP(ip))
            {
                MessageBox.Show("IP地址不合法");
                return;
            }
            if (!StringHelper.IsCorrectPort(tbDevPort.Text))
            {
                MessageBox.Show("端口号不合法");
                return;
            }

            lbSetResult.Content = "";

            string sendContent = "100:" + ip + ":" + tbDevPort.Text + "+";
            int crc = calCRC(sendContent, false);
            sendContent += crc.ToString();
            SendData(sendContent);
        }

        /// <summary>
        /// Toggles the network link. Disconnecting stops UDP and TCP and shows the serial panel
        /// again; the caption and flag change later in TcpClient_Disconnected. Connecting uses one
        /// port number for both the TCP client and the UDP server.
        /// </summary>
        private void ConnectNetEvent(object sender, MouseButtonEventArgs e)
		{
            if (isNetConnect)
            {
                SerialConBorder.Visibility = System.Windows.Visibility.Visible;
                udpServer.Stop();
                tcpClient.Disconnect();
            }
            else
            {
                int port = 0;
                if (StringHelper.IsCorrectPort(tbNetPort.Text))
                {
                    port = StringHelper.toInt(tbNetPort.Text);
                    // Ports outside 1..65535 are rejected even when IsCorrectPort accepts the
                    // text.
                    if (port < 1 || port > 65535)
                    {
                        MessageBox.Show("端口号不合法");
                        return;
                    }
                }
                if (!StringHelper.IsCorrectIP(tbNetIP.Text))
                {
                    MessageBox.Show("IP地址不合法");
                    return;
                }
                SerialConBorder.Visibility = System.Windows.Visibility.Hidden;
                tcpClient.Connect(tbNetIP.Text, port);
                udpServer.SetPort(port);
                udpServer.Start();
            }
        }

        /// <summary>
        /// Sets up the 11×4 Biao grid. Columns 1–3 hold readings that take clicks and recompute the
        /// row average on edit; column 4 holds the average and is only registered. The eleven
        /// standard-value borders put focus in their text box on click.
        /// </summary>
        private void initBiaoBorder(){
            for(int i=1;i<=4;i++){
              for(int j = 1; j <= 11; j++){
                 Border b = UIHelper.FindChild<Border>(tableBiao, "bBiao" + j.ToString() + "_" + i.ToString()) as Border;
                    if(b!=null){
                        b.Background = (Brush)new BrushConverter().ConvertFromString("#FFFFFF");
                        if (i != 4) { 
                            b.MouseDown += B_MouseDown;
                            TextBox tbt = GetBiaoTextBox(b);
                            tbt.PreviewMouseLeftButtonDown += TextBox_PreviewMouseLeftButtonDown;
                            tbt.TextChanged += Biao_TextBox_TextChanged;
                        }
                        biaoControls.Add("bBiao" + j.ToString() + "_" + i.ToString(), b);
                    }
                }
            }

            for (int i = 1; i <= 11; i++)
            {
                Border b = UIHelper.FindChild<Border>(tableBiao, "bBDD" + i.ToString()) as Border;
                if (b != null)
                {
                    b.Background = (Brush)new BrushConverter().ConvertFromString("#FFFFFF");
                    b.MouseDown += BBD_MouseDown;
                   
                }
            }
        }

        /// <summary>
        /// Clicking a standard-value border focuses its text box without making it the selected
        /// reading cell.
        /// </summary>
        private void BBD_MouseDown(object sender, MouseButtonEventArgs e){
            Border b = sender as Border;
            TextBox tb = GetBiaoTextBox(b);
            if (tb != null){
                tb.Focus();
            }
        }


        /// <summary>
        /// Refreshes a selector's file list when it opens. The channel comes from the digits in the
        /// control name, e.g. "S3" refreshes list 2.
        /// </summary>
        private void SensorSelDropDown(object sender, EventArgs e){
            ComboBox cb = sender as ComboBox;
            string selName = cb.Name;
            string selNum = Regex.Replace(selName, @"[^0-9]+", "");
            int sen = StringHelper.toInt(selNum);
            if (sen > 0) {
                freshBiaoFileList(sen - 1);
            }
        }

        /// <summary>
        /// Binds the label slots and channel combos to the 6- or 12-channel layout. All twelve
        /// slots first point at the 12-channel panel and all check boxes are hidden. For 6, slots
        /// 0–5 are rebound to the 6-channel panel and only boxes 1–6 are shown. Setting
        /// SelectedIndex also raises BiaoChanel_SelectionChanged.
        /// </summary>
        private void SwitchChannelNum(int num){
            for (int i = 0; i < 12; i++){
                MutlRealVals[i] = UIHelper.FindChild<Label>(channel12Panel, "TRealVal12_" + (i + 1).ToString()) as Label;
                MutlMaxVals[i] = UIHelper.FindChild<Label>(channel12Panel, "TMaxVal12_" + (i + 1).ToString()) as Label;
                MutlRealUnits[i] = UIHelper.FindChild<Label>(channel12Panel, "TRealUnit12_" + (i + 1).ToString()) as Label;
                MutlMaxUnits[i] = UIHelper.FindChild<Label>(channel12Panel, "TMaxValUnit12_" + (i + 1).ToString()) as Label;
                CheckBox cb = UIHelper.FindChild<CheckBox>(SelChGroup, "cbCh" + (i + 1).ToString()) as CheckBox;
                if (cb != null)cb.Visibility = Visibility.Collapsed;
            }
            if (num == 6){
                channel6Panel.Visibility = Visibility.Visible;
                channel12Panel.Visibility = Visibility.Collapsed;
                BiaoChanelCombo.ItemsSource = new List<int> { 1,2,3,4,5,6};
                BiaoChanelCombo.SelectedIndex = 0;
                cbSettingChannel.ItemsSource = new ObservableCollection<string> { "通道1", "通道2", "通道3", "通道4", "通道5","通道6"};

                for (int i = 0; i < 6; i++){
                    MutlRealVals[i] = UIHelper.FindChild<Label>(channel6Panel, "TRealVal6_" + (i + 1).ToString()) as Label;
                    MutlMaxVals[i] = UIHelper.FindChild<Label>(channel6Panel, "TMaxVal6_" + (i + 1).ToString()) as Label;
                    MutlRealUnits[i] = UIHelper.FindChild<Label>(channel6Panel, "TRealUnit6_" + (i + 1).ToString()) as Label;
                    MutlMaxUnits[i] = UIHelper.FindChild<Label>(channel6Panel, "TMaxValUnit6_" + (i + 1).ToString()) as Label;
                    CheckBox cb = UIHelper.FindChild<CheckBox>(SelChGroup, "cbCh" + (i + 1).ToString()) as CheckBox;
                    if (cb != null) cb.Visibility = Visibility.Visible;
                }
            }else{
                BiaoChanelCombo.ItemsSource = new List<int> { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 };
                BiaoChanelCombo.SelectedIndex = 0;
                cbSettingChannel.ItemsSource = new ObservableCollection<string> { "通道1", "通道2", "通道3", "通道4", "通道5", "通道6","通道7","通道8","通道9","通道10","通道11","通道12"};
                for (int i = 1; i <= 12; i++){
                    CheckBox cb = UIHelper.FindChild<CheckBox>(SelChGroup, "cbCh" + i.ToString()) as CheckBox;
                    if (cb != null) cb.Visibility = Visibility.Visible;
                }
                channel6Panel.Visibility = Visibility.Collapsed;
                channel12Panel.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Order matters here. Label slots must exist before units are written, and file lists must
        /// be filled before GetPreSaveData restores selections. JianBDData lists must exist before
        /// those restored selections trigger importBiaoData.
        /// </summary>
        private void initView()
        {
            initBiaoBorder();
            SwitchChannelNum(curShowValNum);
            for (int i = 0; i < 12; i++)
            {
                MutlMaxUnits[i].Content = senorDW[i];
                MutlRealUnits[i].Content = senorDW[i];
                biaoFileList[i] = new ObservableCollection<string>();
                freshBiaoFileList(i);
            }
            S1.ItemsSource = biaoFileList[0];
            S2.ItemsSource = biaoFileList[1];
            S3.ItemsSource = biaoFileList[2];
            S4.ItemsSource = biaoFileList[3];
            S5.ItemsSource = biaoFileList[4];
            S6.ItemsSource = biaoFileList[5];
            S7.ItemsSource = biaoFileList[6];
            S8.ItemsSource = biaoFileList[7];
            S9.ItemsSource = biaoFileList[8];
            S10.ItemsSource = biaoFileList[9];
            S11.ItemsSource = biaoFileList[10];
            S12.ItemsSource = biaoFileList[11];
           for (int i = 0; i < 12; i++) { 
               JianBDData[i] = new List<BiaoDingData>();
               MutlZeroVals[i] = 0;
               defaultMaxVal[i] = double.MaxValue;
           }
            cbSpeedSel.ItemsSource = speeds;
            cbFilterSel.ItemsSource = filters;
    
            this.checkedPassword.IsVisibleChanged += CheckedPassword_IsVisibleChanged;;

            // Restoring saved selector indexes raises SensorSel_SelectionChanged, which imports
            // the chosen files right away.
            GetPreSaveData();

        }

        /// <summary>
        /// Fills one selector's list with the file names of the template folder; the shared
        /// biaoFiles array is replaced each time.
        /// </summary>
        private void freshBiaoFileList(int listFlag)
        {
            // The folder is resolved against the working directory at start, not the executable
            // location; a file dialog may change the current one later.
            System.IO.DirectoryInfo TheFolder = new System.IO.DirectoryInfo(ExportXlsHelper.BaseDir + ExportXlsHelper.ForceUltraBiaoTemplateExportPath);
            biaoFiles = TheFolder.GetFiles();
            biaoFileList[listFlag].Clear();
            foreach (System.IO.FileInfo file in biaoFiles) {
                biaoFileList[listFlag].Add(file.Name);
            }
        }

        /// <summary>
        /// Focus is posted at Render priority so the password box receives it after the prompt has
        /// become visible.
        /// </summary>
        private void CheckedPassword_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (checkedPassword.Visibility == Visibility.Visible) { 
               this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render,new Action(() => this.txtPassword.Focus()));
            } 
        }

        /// <summary>
        /// Enter in the password box acts like the OK button.
        /// </summary>
        private void PasswordKeyEvent(object sender, KeyEventArgs e){
            if (e.Source != null){
                if (e.Key == Key.Return) {
                    PasswordOkEvent(null, null);
                }
            }
        }

        /// <summary>
        /// The prompt closes first. State 2 with its password enters the Biao mode: formState 3,
        /// channel mode 1, Biao panels shown. State 3 with its password enters the ADFix mode:
        /// formState 4, mode 2, ADFix panels shown. State 1 with its password has no effect, and
        /// both mode entries clear the table. Anything else shows an error and re-checks the button
        /// of the previous formState.
        /// </summary>
        private void PasswordOkEvent(object sender, MouseButtonEventArgs e)
        {
            checkedPassword.Visibility = Visibility.Hidden;
            if (txtPassword.Password == "<SERVICE_PASSWORD>" && passwordState==1)
            {
            }
            else if(txtPassword.Password=="<CALIBRATION_PASSWORD>" && passwordState == 2)
            {
                SwitchChannelMode(curBiaoChanel, 1);
                normalPanel.Visibility = Visibility.Visible;
                chartPanel.Visibility = Visibility.Hidden;
                lableShow.Visibility = Visibility.Visible;
                settingShow.Visibility = Visibility.Hidden;
                BiaoBtnPanel.Visibility = Visibility.Visible;
                BiaoGridPanel.Visibility = Visibility.Visible;
                ADFixBtnPanel.Visibility = Visibility.Collapsed;
                ADFixSetPanel.Visibility = Visibility.Collapsed;
                formState = 3;
                spLMD.Visibility = Visibility.Visible;
                clearBiaoData();
            }else if (txtPassword.Password == "<FIX_PASSWORD>" && passwordState ==3)
            {
                SwitchChannelMode(curBiaoChanel, 2);
                normalPanel.Visibility = Visibility.Visible;
                chartPanel.Visibility = Visibility.Hidden;
                lableShow.Visibility = Visibility.Visible;
                settingShow.Visibility = Visibility.Hidden;
                BiaoBtnPanel.Visibility = Visibility.Collapsed;
                BiaoGridPanel.Visibility = Visibility.Collapsed;
                ADFixBtnPanel.Visibility = Visibility.Visible;
                ADFixSetPanel.Visibility = Visibility.Visible;
                formState = 4;
                spLMD.Visibility = Visibility.Visible;
                clearBiaoData();
            }
            else
            {
                showMsg("密码错误");
                switchBackByFormState();
            }
        }

        private void PasswordCancelEvent(object sender, MouseButtonEventArgs e)
        {
            checkedPassword.Visibility = Visibility.Hidden;
            switchBackByFormState();
        }

        /// <summary>
        /// Editing a reading cell recomputes its row average. Column 4 has no such handler, so
        /// writing the average does not loop.
        /// </summary>
        private void Biao_TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            Border bd = GetBorderByTextBox(tb);
            setBiaoAverageVal(bd);
        }

        /// <summary>
        /// Returns null when the box is not directly inside a Border.
        /// </summary>
        private Border GetBorderByTextBox(TextBox textBox)
        {
            if (textBox.Parent is Border)
            {
                return textBox.Parent as Border;
            }
            else
            { return null; }
        }

       
        /// <summary>
        /// Converts a raw reading through the channel's piecewise-linear table, symmetric in sign.
        /// Whole segments below |value| add (B_i − B_{i−1})·K_i, the segment containing the value
        /// adds its partial run, and values beyond the last breakpoint extend along the last slope.
        /// With an empty table the input comes back unchanged.
        /// </summary>
        private double calValByBDData(double realVal,int sensorIndex){
            if(JianBDData[sensorIndex].Count>0){
                double value = Math.Abs(realVal);
                double val = 0;
                int num = JianBDData[sensorIndex].Count;
                for (int i = 0; i < num; i++){
                    // Example with points (A, B) = (0,0), (100,1.0), (200,2.1): K1 = 100 and K2 ≈
                    // 90.91. For 1.5, point 0 adds 0, point 1 adds 1.0×100, and point 2 has B =
                    // 2.1 > 1.5 so it adds 0.5×90.91, giving ≈145.45. For 3.0, both segments add
                    // 100 each and the extension adds 0.9×90.91 ≈ 81.8, giving ≈281.8.
                    if(JianBDData[sensorIndex][i].B > value){
                        if (i == 0){
                            val = value * JianBDData[sensorIndex][i].K;
                        }else{
                            val += (value - JianBDData[sensorIndex][i-1].B) * JianBDData[sensorIndex][i].K;
                        }
                        break;
                    }
                        if (i == 0){
                            val += JianBDData[sensorIndex][i].B * JianBDData[sensorIndex][i].K;
                        }else{
                            val += (JianBDData[sensorIndex][i].B - JianBDData[sensorIndex][i-1].B) * JianBDData[sensorIndex][i].K;
                        }
                }

                // Reached with a positive excess only when the loop never broke, i.e. the value
                // lies above every breakpoint.
                if(value>JianBDData[sensorIndex][num-1].B){
                     val += (value - JianBDData[sensorIndex][num-1].B) * JianBDData[sensorIndex][num-1].K;
                }
                // The table works on |realVal|, so -1.5 returns about -145.45 in the example
                // above.
                if (realVal < 0) val = -val;
                return val;
            }else return realVal;
		}


        /// <summary>
        /// Loads a channel's conversion data from an .xls file read as HSSF. Model, range and
        /// number go into the shared sensor text boxes, unit and decimal digits into the channel,
        /// gravity into defaultZLJSD, and the points come from rows 6–16. Indexes outside 0–11
        /// return false.
        /// </summary>
        private bool importBiaoData(int index, string path)
        {
            if (index < 0 || index > 11) return false;
            IWorkbook workbook = new XSSFWorkbook();
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                workbook = new HSSFWorkbook(fs);
                fs.Close();
            }
            // 传感器基础数据
            ISheet sheetINSpection = workbook.GetSheetAt(0);
            tbMainSenorXH.Text = sheetINSpection.GetRow(1).GetCell(1).ToString();
            tbMainSenorLC.Text = sheetINSpection.GetRow(2).GetCell(1).ToString();
            tbMainSenorBH.Text = sheetINSpection.GetRow(1).GetCell(4).ToString();

            
            senorDW[index] = sheetINSpection.GetRow(3).GetCell(1).ToString();
            senorXSW[index] = StringHelper.toInt(sheetINSpection.GetRow(3).GetCell(4).ToString());

            // The unit combo is refilled with the units UnitHelper offers for the file's unit,
            // which is then preselected. This raises Units_SelectionChanged when the selection
            // changes.
            ComboBox unitCombo = GetChannelUnitCombo(index);
            if (unitCombo != null)
            {
                unitCombo.ItemsSource = new ObservableCollection<string>(UnitHelper.getUnitsFromUnit(senorDW[index]));
                unitCombo.SelectedValue = senorDW[index];
            }
            
            unitState[index] = UnitHelper.getUnitState(senorDW[index]);

            MutlRealUnits[index].Content = senorDW[index];
            MutlMaxUnits[index].Content = senorDW[index];
            if (sheetINSpection.GetRow(18) != null && sheetINSpection.GetRow(18).GetCell(1) != null){
                defaultZLJSD = StringHelper.toDouble(sheetINSpection.GetRow(18).GetCell(1).ToString());
                if (defaultZLJSD == 0) defaultZLJSD = 9.80;
            }
            // Points are read until the first row whose column 0 or column 4 is empty or missing,
            // so a file gives at most eleven points.
            JianBDData[index].Clear();
            double breakpoint = 0;
            for (int i = 0; i < 11; i++){ 
                string standardText = sheetINSpection.GetRow(i+6)?.GetCell(0)?.ToString() ?? "";
                string averageText = sheetINSpection.GetRow(i + 6)?.GetCell(4)?.ToString() ?? "";
                if (standardText.Length == 0 || averageText.Length == 0) {
                    break;
                }
                BiaoDingData point =new BiaoDingData();
                point.A =StringHelper.toDouble(standardText);
                point.L =StringHelper.toDouble (averageText);
                // The first point keeps K = 0 and B = 0, anchoring the table at zero. Each later
                // point's slope is the change in A over the change in breakpoint: A going 0→100
                // with readings 0→1.0 gives K = 100 and B = 1.0.
                if (i == 0) point.K = 0;
                else {
                    breakpoint = point.L/ManSetRatios[index];
                    double prevBreakpoint = JianBDData[index][i - 1].L /ManSetRatios[index];
                    point.K = (point.A - JianBDData[index][i - 1].A) / (breakpoint - prevBreakpoint);
                    point.B = breakpoint ;
                }
                JianBDData[index].Add(point);
            }

            // defaultMaxVal changes only when the last breakpoint read is positive, which needs at
            // least two points.
            if(breakpoint>0){
                defaultMaxVal[index] = breakpoint*1.2;
            }

            return true;
        }

        /// <summary>
        /// Tracks the zero-based Biao channel and tells the device its mode: 2 while the ADFix
        /// panel is visible, 1 otherwise. serialService is still null during initView, which keeps
        /// the startup selection from sending.
        /// </summary>
        private void BiaoChanel_SelectionChanged(object sender, SelectionChangedEventArgs e){
            ComboBox cb = sender as ComboBox;
            if (cb.SelectedIndex >= 0)
            {
                curBiaoChanel = cb.SelectedIndex;
            }
            if(serialService!=null){
                if(ADFixSetPanel.IsVisible) SwitchChannelMode(curBiaoChanel, 2);else SwitchChannelMode(curBiaoChanel, 1);
            }
        }

        /// <summary>
        /// Imports the chosen file for the channel named by the combo's digits. It then saves every
        /// selector's index to appSettings as a comma list, e.g.
        /// "0,-1,2,-1,-1,-1,-1,-1,-1,-1,-1,-1", with -1 for a combo that is not found.
        /// </summary>
        private void SensorSel_SelectionChanged(object sender, SelectionChangedEventArgs e){
            ComboBox cb = sender as ComboBox;
            string selName = cb.Name;
            string selNum = Regex.Replace(selName, @"[^0-9]+", "");
            int sen = StringHelper.toInt(selNum);
            if (cb.SelectedIndex >= 0 && sen > 0) {
                importBiaoData(sen - 1,  biaoFiles[cb.SelectedIndex].FullName);
                isLoadBiao[sen - 1] = true;
            }  
            string param = "";
            for(int i = 0; i < 12; i++){
                ComboBox cmb = UIHelper.FindChild<ComboBox>(SensorSelPanel, "S" + (i + 1).ToString()) as ComboBox;
                if(cmb!=null) param += cmb.SelectedIndex + ",";
                else param += "-1,";
            }
            //去掉末尾逗号 
            param = param.Substring(0, param.Length - 1);
            Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            configuration.AppSettings.Settings["ForceUltraSel"].Value = param;
            configuration.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
        }

        /// <summary>
        /// Clicking a reading cell makes it the selected cell; setBorderSelect also clears the
        /// previous highlight.
        /// </summary>
        private void B_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (selectBorder != null) selectBorder.Background = (Brush)new BrushConverter().ConvertFromString("#FFFFFF");
            Border border = sender as Border;
            setBorderSelect(border);
        }

        /// <summary>
        /// Clicks on the text box itself are caught in the preview phase, so selection works
        /// whether the border or its box is hit.
        /// </summary>
        private void TextBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBox tb = sender as TextBox;
            Border border = GetBorderByTextBox(tb);
            if (border != null){
                if (selectBorder != null) selectBorder.Background = (Brush)new BrushConverter().ConvertFromString("#FFFFFF");
                setBorderSelect(border);
            }
        }

      

        /// <summary>
        /// Every child of radioButtonSp must be a RadioButton, or the cast in the foreach throws.
        /// </summary>
        private void addIsChecked()
        {
            foreach (RadioButton radioButton in radioButtonSp.Children)
            {
                radioButton.PreviewMouseLeftButtonDown += Item_PreviewMouseLeftButtonDown;
                radioButton.Checked += radioButtonChecked;
            }
        }

        /// <summary>
        /// Runs before the button becomes checked. Leaving while isBiao or isJian is set asks
        /// first. Cancel sets e.Handled so the click does not go through; OK ends the running state
        /// and checks the button directly.
        /// </summary>
        private void Item_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            RadioButton radioButton = sender as RadioButton;

            if ("normalButton".Equals(radioButton.Name))
            {
                if(isBiao){
                    MessageBoxResult msgResult= MessageBox.Show("系统正在标定状态,是否退出标定", "提示", MessageBoxButton.OKCancel, MessageBoxImage.Question);
                    if(msgResult == MessageBoxResult.OK){
                        endSenorBiaoDing();
                        normalButton.IsChecked = true;
                    }else{
                        e.Handled = true;
                        return;
                    }
                }
            }

            if ("curveButton".Equals(radioButton.Name))
            {
                if(isBiao){
                    MessageBoxResult msgResult= MessageBox.Show("系统正在标定状态,是否退出标定", "提示", MessageBoxButton.OKCancel, MessageBoxImage.Question);
                    if(msgResult == MessageBoxResult.OK){
                        endSenorBiaoDing();
                        curveButton.IsChecked = true;
                    }else{
                        e.Handled = true;
                        return;
                    }
                }
            }

            if ("labelButton".Equals(radioButton.Name))
            {
                if(isJian){
                    MessageBoxResult msgResult= MessageBox.Show("系统正在检定状态,是否退出检定", "提示", MessageBoxButton.OKCancel, MessageBoxImage.Question);
                    if(msgResult == MessageBoxResult.OK){
                        bBeginJianDing_MouseDown(null,null);
                        labelButton.IsChecked = true;
                    }else{
                        e.Handled = true;
                        return;
                    }
                }else{
                    endSenorJianDing();
                }
            }

            if ("settingButton".Equals(radioButton.Name))
            {
                if(isJian){
                    MessageBoxResult msgResult= MessageBox.Show("系统正在检定状态,是否退出检定", "提示", MessageBoxButton.OKCancel, MessageBoxImage.Question);
                    if(msgResult == MessageBoxResult.OK){
                        bBeginJianDing_MouseDown(null,null);
                        settingButton.IsChecked = true;
                    }else{
                        e.Handled = true;
                    }
                }else{
                    endSenorJianDing();
                }
            }
        }

        /// <summary>
        /// Switches panels for the newly checked button and records formState. labelButton only
        /// opens the password prompt; its panels and formState change in PasswordOkEvent. spLMD is
        /// hidden in states 1 and 2.
        /// </summary>
        private void radioButtonChecked(object sender, RoutedEventArgs e)
        {
            RadioButton radioButton = sender as RadioButton;

            if ("normalButton".Equals(radioButton.Name))
            {
                normalPanel.Visibility = Visibility.Visible;
                chartPanel.Visibility = Visibility.Hidden;
                lableShow.Visibility = Visibility.Hidden;
                settingShow.Visibility = Visibility.Hidden;
                formState = 1;
            }

            if ("curveButton".Equals(radioButton.Name))
            {
                normalPanel.Visibility = Visibility.Hidden;
                chartPanel.Visibility = Visibility.Visible;
                formState = 2;
            }


            if ("labelButton".Equals(radioButton.Name))
            {
                passwordState = 2;
                checkedPassword.Visibility = Visibility.Visible;
                txtPassword.Password = "";
            }

            if ("settingButton".Equals(radioButton.Name))
            {
                normalPanel.Visibility = Visibility.Visible;
                spLMD.Visibility = Visibility.Visible;
                chartPanel.Visibility = Visibility.Hidden;
                lableShow.Visibility = Visibility.Hidden;
                settingShow.Visibility = Visibility.Visible;
                formState = 4;
            }

            if(formState==1||formState==2){
                spLMD.Visibility = Visibility.Collapsed;
            }
        }

        private void mini_MouseEnter(object sender, MouseEventArgs e)
		{
            mouseOverMini.Visibility = Visibility.Visible;
        }

		/// <summary>
		/// Works only when the page is the direct content of a Window, since Parent is cast and
		/// used without a check.
		/// </summary>
		private void normalMini_MouseDown(object sender, MouseButtonEventArgs e)
		{
            (this.Parent as Window).WindowState= WindowState.Minimized;
        }

		private void mini_MouseLeave(object sender, MouseEventArgs e)
		{
            mouseOverMini.Visibility = Visibility.Hidden;
        }

        private void close_MouseLeave(object sender, MouseEventArgs e)
		{
            mouseOverClose.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// After confirmation, an open network link is torn down through ConnectNetEvent, the
        /// reused progress dialog is closed, and then the hosting window.
        /// </summary>
        private void close_MouseDown(object sender, MouseButtonEventArgs e)
        {
            MessageBoxResult msgBox = MessageBox.Show("确定关闭程序", "提示", MessageBoxButton.OKCancel, MessageBoxImage.Question);
            if(msgBox == MessageBoxResult.OK)
            {
                if (isNetConnect) ConnectNetEvent(null, null);
                processDlg.Close();
                (this.Parent as Window).Close();
            }
        }

        private void close_MouseEnter(object sender, MouseEventArgs e)
		{
            mouseOverClose.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Hover colours: entering sets the hover grey, and each MouseLeave variant restores its
        /// own base colour.
        /// </summary>
        private void Border_MouseEnter_2(object sender, MouseEventArgs e)
        {
            Border border = sender as Border;
            border.Background = (Brush)new BrushConverter().ConvertFromString("#CCCCCC");
        }

        private void Border_MouseLeave_1(object sender, MouseEventArgs e)
        {
            Border border = sender as Border;
            border.Background = (Brush)new BrushConverter().ConvertFromString("#4D6077");
        }

        private void Border_MouseLeave_2(object sender, MouseEventArgs e)
        {
            Border border = sender as Border;
            border.Background = (Brush)new BrushConverter().ConvertFromString("#3AD450");
        }

        private void Border_MouseLeave_3(object sender, MouseEventArgs e)
        {
            Border border = sender as Border;
            border.Background = (Brush)new BrushConverter().ConvertFromString("#3F53F3");
        }
		/// <summary>
		/// Formats a converted value for display from the channel's decimal digits, unit and unit
		/// state and the shared gravity value.
		/// </summary>
		private string GetUnitVal(double value,int chIndex)
        {
            return UnitHelper.GetUnitVal(senorXSW[chIndex], senorDW[chIndex],unitState[chIndex], defaultZLJSD, value);
        }
		/// <summary>
		/// Sends "0:&lt;channel&gt;+" with checksum for the current Biao channel, e.g. "0:1+198"
		/// for the first channel. It also resets that channel's max and blanks the live label until
		/// the next frame.
		/// </summary>
		private void bSetBiaoZeroEvent(object sender, MouseButtonEventArgs e)
        {
            MaxVals[curBiaoChanel] = Double.MinValue;
            string sendContent = "0:"+(curBiaoChanel+1).ToString() + "+";
            int crc = calCRC(sendContent, false);
            sendContent += crc;
            SendData(sendContent);
            lbRealLMD.Content = "--";
		}

        /// <summary>
        /// Highlights b as the only selected cell and moves focus into its text box; null is
        /// ignored.
        /// </summary>
        private void setBorderSelect(Border b){
            if (b == null) return;
            if (selectBorder != null) selectBorder.Background = (Brush)new BrushConverter().ConvertFromString("#FFFFFF");
            b.Background = (Brush)new BrushConverter().ConvertFromString("#CEE5FF");
            selectBorder = b;
            TextBox tb = GetBiaoTextBox(b);
            if (tb != null){
                tb.Focus();
            }
        }

		//标定
		private void bBeginJianDing_MouseDown(object sender, MouseButtonEventArgs e)
		{
            // Needs a file loaded for channel 1 or 2. Each click toggles startCatch. Starting also
            // calls startSenorJianDing, which selects bBiao1_1 and sets isJian; stopping clears
            // isJian.
            if(isLoadBiao[0]==true||isLoadBiao[1]==true){
                  if(startCatch){
                        endSenorJianDing();
                        startCatch = false;
                   }else{
                        if(isPreview){
                            bStartPreviewEvent(null,null);
                        }else{
                           startCatch = true;
                         if(!isJian) startSenorJianDing();
                        }
                    }
            }else MessageBox.Show("没有加载传感器标定文件", "错误");
		}

        private void startSenorJianDing(){
            Border b = biaoControls["bBiao1_1"] as Border;
            setBorderSelect(b);
            isJian = true;
        }

        private void endSenorJianDing(){
            isJian = false;
        }

		private void bStartPreviewEvent(object sender, MouseButtonEventArgs e)
		{
           
		}

        /// <summary>
        /// Finds the next cell for recording: down the column until row currPoint+1, then row 1 of
        /// the next column, while the bottom of column 3 returns itself. With currPoint 5, bBiao6_1
        /// leads to bBiao1_2 and bBiao6_3 stays put. Names not shaped like "bBiaoR_C" give null.
        /// </summary>
        private Border getNextBiaoBorder(Border border){

            string cellName = border.Name;
            cellName = cellName.Replace("bBiao", "");
            string[] parts = cellName.Split('_');
            if(parts.Length==2){
                int row = StringHelper.toInt(parts[0]);
                int col = StringHelper.toInt(parts[1]);
                if (row < currPoint+1){
                    return biaoControls["bBiao" + (row + 1).ToString() + "_" + col.ToString()] as Border;
                }else{
                    if (col >= 3) { 
                        return border;
                    }
                    return biaoControls["bBiao" + (1).ToString() + "_" + (col + 1).ToString()] as Border;
                } 
            }else{
                return null;
            }
        }

        /// <summary>
        /// Handles per-channel zero buttons named "btnClrZ_&lt;n&gt;": it resets channel n's max
        /// and sends "0:&lt;n&gt;+" with checksum. Names without a positive number after '_' send
        /// nothing.
        /// </summary>
        private void btnTClearZeroEvent(object sender, MouseButtonEventArgs e){
            Border b = sender as Border;
            string name = b.Name;
            if(name.StartsWith("btnClrZ")){
                var btNames = name.Split('_');
                if(btNames.Length>1){
                   int idx= StringHelper.toInt(btNames[1]);
                    StringHelper.TraceLine("Set zero " + idx.ToString() +" click", true);
                   if(idx>0){
                       MaxVals[idx - 1] = Double.MinValue;
                        string sendContent = "0:" + (idx).ToString() + "+";
                        int crc = calCRC(sendContent, false);
                        sendContent += crc;
                        SendData(sendContent);
                   }
                }
            }
            
        }

		/// <summary>
		/// Returns the border's child only when it is a TextBox, otherwise null.
		/// </summary>
		private TextBox GetBiaoTextBox(Border border)
        {
            if (border.Child is TextBox)
            {
                return border.Child as TextBox;
            }
            else { return null; }
        }

		private void endSenorBiaoDing()
        {
        }

		private void startSenorBiaoDing()
        {
        }

        //标定数据记录开始结束
        private void bBeginBiao_MouseDown(object sender, MouseButtonEventArgs e)
		{
            if(isBiao){
                endSenorBiaoDing();
            }else{
                startSenorBiaoDing();
            }
        }

        

        /// <summary>
        /// Writes the mean of the row's columns 1–3 into column 4 with 6 decimals, using decimal
        /// arithmetic. If no cell holds a number, the average is left as it was.
        /// </summary>
        private void setBiaoAverageVal(Border border){
              string cellName = border.Name;
             cellName = cellName.Replace("bBiao", "");
             
             string[] parts = cellName.Split('_');
             if (parts.Length == 2){
                   int row = StringHelper.toInt(parts[0]);
                   decimal sum;
                   sum = new decimal();
                   int count=0;
                   // Only non-empty reading cells count toward the average. For example, 1.0, 1.2
                   // and an empty cell give 1.1. Non-numeric text is skipped like an empty cell.
                   for (int i = 1; i <= 3; i++){
                       Border cell = biaoControls["bBiao" + row.ToString() + "_" + i.ToString()] as Border;
                       TextBox tb = GetBiaoTextBox(cell);
                       decimal cellVal;
                       if (tb != null && tb.Text !="" && decimal.TryParse(tb.Text, out cellVal)){
                           sum += cellVal;
                           count += 1;
                       }                       
                   }
                   Border avgBorder = biaoControls["bBiao" + row.ToString() + "_" + 4.ToString()] as Border;
                   TextBox avgBox = GetBiaoTextBox(avgBorder);
                   if(avgBox!=null && count!=0){
                       avgBox.Text = StringHelper.toStringByDecimal(sum / count, 6);
                   }
             }
        }

        /// <summary>
        /// Sets currPoint from the standard-value boxes: the first empty box k gives k−2. So boxes
        /// 1–6 filled and box 7 empty give 5, and rows 1–6 are recorded. If all eleven are filled,
        /// currPoint is left unchanged.
        /// </summary>
        private void ResetTotalPoint(){
            for (int k = 1; k <= 11; k++){
                var pointBox = UIHelper.FindChild<TextBox>(tableBiao, "tbMainBiaoBDD" + k.ToString()) as TextBox;
                    if (pointBox == null || pointBox.Text.Length == 0){
                        currPoint = k-2;
                        break;
                    }
            }
            
        }

        /// <summary>
        /// Copies the live text from lbRealLMD into the selected cell with every '-' removed, then
        /// updates the average and moves on. After zeroing the label shows "--", which becomes
        /// empty, is not numeric, and is recorded as "0".
        /// </summary>
        private void SetBiaoRecordEvent(object sender, MouseButtonEventArgs e){
            if(selectBorder!=null){
                ResetTotalPoint();
               TextBox tb=GetBiaoTextBox(selectBorder);
               if(tb!=null){
                    string lmd = lbRealLMD.Content.ToString();
                    lmd = lmd.Replace("-","");
                    tb.Text = StringHelper.IsNumeric(lmd)?lmd:"0";
               }
                setBiaoAverageVal(selectBorder);
                Border nextBorder=getNextBiaoBorder(selectBorder);
                if(nextBorder!=null)setBorderSelect(nextBorder);
            }
        }

        /// <summary>
        /// Reads the sensor form into senorMDL. Decimal digits fall back to "1" when no option is
        /// checked; the unit is left unchanged when none of the six is checked.
        /// </summary>
        private void getMainSenorInfo(SenorMDL senorMDL){
            senorMDL.ZLXS = tbMainSenorZLXS.Text;
            senorMDL.LC = tbMainSenorLC.Text;
            senorMDL.BH = tbMainSenorBH.Text;
            senorMDL.XH = tbMainSenorXH.Text;

            if (rbgSenorXSW_1.IsChecked.GetValueOrDefault()){
                senorMDL.XSW = "1";
            }
            else if (rbgSenorXSW_2.IsChecked.GetValueOrDefault()){
                senorMDL.XSW = "2";
            }
            else if (rbgSenorXSW_3.IsChecked.GetValueOrDefault()){
                senorMDL.XSW = "3";
            }
            else if (rbgSenorXSW_4.IsChecked.GetValueOrDefault()){
                senorMDL.XSW = "4";
            }
            else{
                senorMDL.XSW = "1";
            }


            if (rbBiaoMainSenorDW_N.IsChecked.GetValueOrDefault()){
                senorMDL.DW = "N";
            }else if (rbBiaoMainSenorDW_kN.IsChecked.GetValueOrDefault()){
                senorMDL.DW = "kN";
            }else if (rbBiaoMainSenorDW_MN.IsChecked.GetValueOrDefault()){
                senorMDL.DW = "MN";
            }else if (rbBiaoMainSenorDW_Nm.IsChecked.GetValueOrDefault()){
                senorMDL.DW = "Nm";
            }else if (rbBiaoMainSenorDW_kNm.IsChecked.GetValueOrDefault()){
                senorMDL.DW = "kNm";
            }else if (rbBiaoMainSenorDW_Nmm.IsChecked.GetValueOrDefault()){
                senorMDL.DW = "Nmm";
            }
        }

        /// <summary>
        /// Re-checks the radio button of the current formState. This raises radioButtonChecked and
        /// restores its panels when that button was not already checked.
        /// </summary>
        private void switchBackByFormState()
        {
            if (formState == 1)
                normalButton.IsChecked = true;
            else  if (formState == 2)
                curveButton.IsChecked = true;
            else if (formState == 3)
            labelButton.IsChecked = true;
            else if (formState == 4)
                settingButton.IsChecked = true;
        }


        //导出标定数据 
        private void ExportBiaoXlsEvent(object sender, MouseButtonEventArgs e){
            // Collects the sensor header and all eleven table rows and passes them to
            // ExportXlsHelper for the folder that freshBiaoFileList lists, so a new file appears
            // in the selectors on their next drop-down. Each row's standard box and four cells
            // must exist, as they are used without checks.
            SenorMDL senorMDL = new SenorMDL();
            getMainSenorInfo(senorMDL);
            // The date is written as year, month and day with Chinese unit characters.
            senorMDL.BCBDRQ= DateTime.Now.ToString("yyyy年MM月dd日");
            senorMDL.initDic();

            List<BDData> BDDL = new List<BDData>();
            for (int k = 1; k <= 11; k++){
                BDData rowData = new BDData();
                var pointBox = UIHelper.FindChild<TextBox>(tableBiao, "tbMainBiaoBDD" + k.ToString()) as TextBox;
                rowData.BDD = pointBox.Text;

                Border b = UIHelper.FindChild<Border>(tableBiao, "bBiao" + k.ToString() + "_1") as Border;

                TextBox cellBox = b.Child as TextBox;

                rowData.YQSZ1 = cellBox.Text;

                b = UIHelper.FindChild<Border>(tableBiao, "bBiao" + k.ToString() + "_2") as Border;
                cellBox = b.Child as TextBox;
                rowData.YQSZ2 = cellBox.Text;

                b =  UIHelper.FindChild<Border>(tableBiao, "bBiao" + k.ToString() + "_3") as Border;
                cellBox = b.Child as TextBox;
                rowData.YQSZ3 = cellBox.Text;

                b = UIHelper.FindChild<Border>(tableBiao, "bBiao" + k.ToString() + "_4") as Border;
                cellBox = b.Child as TextBox;
                rowData.JPZ = cellBox.Text;

                BDDL.Add(rowData);
            }
            ExportXlsHelper.ExportBiaoData(senorMDL, BDDL, ExportXlsHelper.ForceUltraBiaoTemplateExportPath,true);
        }

        //导入检定Xls文件导入数据
        //导入检定Excel
        private void bReadBiaoFileEvent(object sender, MouseButtonEventArgs e){
            // Fills the form and table from a chosen workbook, reading .xlsx as XSSF and anything
            // else as HSSF. The layout matches importBiaoData: rows 1–3 hold the header and rows
            // 6–16 the points, with columns 0–4 being standard value, three readings and average.
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Multiselect = true;
            // Several files can be picked, but only FileName, the first one, is read.
            openFileDialog.Title = "请选择文件";
            openFileDialog.Filter = "Excel(*.xls)|*.xls|Excel(*.xlsx)|*.xlsx";

            if (openFileDialog.ShowDialog().GetValueOrDefault()){
                List<BDData> BDDL = new List<BDData>();
                IWorkbook workbook = new XSSFWorkbook();
                using (FileStream fs = new FileStream(openFileDialog.FileName, FileMode.Open, FileAccess.Read))
                {
                    if (Path.GetExtension(openFileDialog.FileName).ToLower() == ".xlsx") workbook = new XSSFWorkbook(fs);
                    else workbook = new HSSFWorkbook(fs);
                    fs.Close();
                }
                // 传感器基础数据
                ISheet sheetINSpection = workbook.GetSheetAt(0);

                tbMainSenorXH.Text = sheetINSpection.GetRow(1).GetCell(1).ToString();
                tbMainSenorLC.Text = sheetINSpection.GetRow(2).GetCell(1).ToString();
                tbMainSenorBH.Text = sheetINSpection.GetRow(1).GetCell(4).ToString();
                if (sheetINSpection.GetRow(18) != null && sheetINSpection.GetRow(18).GetCell(1) != null)
                    tbMainSenorZLXS.Text = sheetINSpection.GetRow(18).GetCell(1).ToString();
                string dw = sheetINSpection.GetRow(3).GetCell(1).ToString();
                // Unknown unit or digit texts leave the current radio choice unchanged.
                if (dw == "N"){
                    rbBiaoMainSenorDW_N.IsChecked = true;
                }else if (dw == "kN"){
                    rbBiaoMainSenorDW_kN.IsChecked = true;
                }else if (dw == "MN"){
                    rbBiaoMainSenorDW_MN.IsChecked = true;
                }else if (dw == "Nm"){
                    rbBiaoMainSenorDW_Nm.IsChecked = true;
                }else if (dw == "kNm"){
                    rbBiaoMainSenorDW_kNm.IsChecked = true;
                }else if (dw == "Nmm"){
                    rbBiaoMainSenorDW_Nmm.IsChecked = true;
                }

                string digits = sheetINSpection.GetRow(3).GetCell(4).ToString();
                if (digits == "1"){
                    rbgSenorXSW_1.IsChecked = true;
                }else if (digits == "2"){
                    rbgSenorXSW_2.IsChecked = true;
                }else if (digits == "3"){
                    rbgSenorXSW_3.IsChecked = true;
                }
                else if (digits == "4"){
                    rbgSenorXSW_4.IsChecked = true;
                }
                // Rows 6–16 fill table rows 1–11.
                for (int i = 6; i < 17; i++){
                    BDData rowData = new BDData();
                    rowData.BDD = sheetINSpection.GetRow(i)?.GetCell(0)?.ToString() ?? "";
                    rowData.YQSZ1 = sheetINSpection.GetRow(i)?.GetCell(1)?.ToString() ?? "";
                    rowData.YQSZ2 = sheetINSpection.GetRow(i)?.GetCell(2)?.ToString() ?? "";
                    rowData.YQSZ3 = sheetINSpection.GetRow(i)?.GetCell(3)?.ToString() ?? "";
                    rowData.JPZ = sheetINSpection.GetRow(i)?.GetCell(4)?.ToString() ?? "";
                    BDDL.Add(rowData);
                }
                // Writing the reading cells raises Biao_TextBox_TextChanged, so averages are
                // recomputed as readings arrive and are then overwritten by column 4 from the
                // file.
                for (int k = 0; k < BDDL.Count; k++){
                    int row = k+1;
                    var pointBox = UIHelper.FindChild<TextBox>(tableBiao, "tbMainBiaoBDD"+ row.ToString()) as TextBox;
                    if(pointBox!=null){
                        pointBox.Text = BDDL[k].BDD;
                    }

                    Border b = UIHelper.FindChild<Border>(tableBiao, "bBiao" + (row).ToString() + "_" + 1.ToString()) as Border;
                    TextBox cellBox = b.Child as TextBox;

                    cellBox.Text = BDDL[k].YQSZ1;

                    b = UIHelper.FindChild<Border>(tableBiao, "bBiao" + (row).ToString() + "_" + 2.ToString()) as Border;
                    cellBox = b.Child as TextBox;
                    cellBox.Text = BDDL[k].YQSZ2;

                    b = UIHelper.FindChild<Border>(tableBiao, "bBiao" + (row).ToString() + "_" + 3.ToString()) as Border;
                    cellBox = b.Child as TextBox;
                    cellBox.Text = BDDL[k].YQSZ3;

                    b = UIHelper.FindChild<Border>(tableBiao, "bBiao" + (row).ToString() + "_" + 4.ToString()) as Border;
                    cellBox = b.Child as TextBox;
                    cellBox.Text = BDDL[k].JPZ;
                }
            }
        }

        private void bReadDeviceBiaoEvent(object sender, MouseButtonEventArgs e)
        {
        }

        private void TbMainSenorXH_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Text failing IsWordOrNum is cleared entirely rather than trimmed, and the caret goes
            // to the start.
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
            // Same clearing rule with IsNumeric; an empty or zero gravity is reported separately
            // when the box loses focus.
            if (!StringHelper.IsNumeric(tbMainSenorZLXS.Text))
            {
                tbMainSenorZLXS.Text = "";
                tbMainSenorZLXS.SelectionStart = 0;
            }
        }

        /// <summary>
        /// Rebuilds the table for a custom point count; createBiaoTable ignores counts outside
        /// 1–10.
        /// </summary>
        private void tbMainSenorBDDS_0_TextChanged(object sender, TextChangedEventArgs e)
        {
            int lc = StringHelper.toInt(tbMainSenorLC.Text);

            int point = StringHelper.toInt(tbMainSenorBDDS_0.Text);

            createBiaoTable(lc, point);
        }

        private void ZLXS_lostFocus(object sender, RoutedEventArgs e){
            TextBox textBox = (TextBox)sender;
            if (textBox.Text == "" || textBox.Text == "0") MessageBox.Show("重力加速度不能为0或者空");
        }

        /// <summary>
        /// Reapplies the point-count choice: custom shows the count entry, while 5 or 8 build the
        /// table from the range. A blank range does nothing, and any exception is swallowed.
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
            catch
            { }
        }

        /// <summary>
        /// Fills the standard boxes with range × fraction for points+1 rows and records the values
        /// in BDDZList. 5 and 8 points use fixed fraction sets; 8 runs in tenths to 0.6, then 0.8
        /// and 1. Other counts use a step rounded to two decimals, with the last fraction forced to
        /// 1.
        /// </summary>
        private void createBiaoTable(int lc,int point)
        {
            if (point <= 0 || point > 10) return;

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
            
            BDDZList.Clear();
            double[] fractions=null;
            if (point == 5){
                fractions = new double[] { 0, 0.2, 0.4, 0.6, 0.8, 1 };
            }else if (point == 8){
                fractions = new double[] { 0, 0.1, 0.2, 0.3, 0.4, 0.5,0.6, 0.8, 1 };
            }else if (point == 10){
                fractions = new double[] { 0, 0.1, 0.2, 0.3, 0.4, 0.5, 0.6, 0.7, 0.8, 0.9, 1 };
            }else { 
                List<double> fractionList =new List<double>();
                fractionList.Add(0);
                // Example: 3 points gives step 0.33 and fractions 0, 0.33, 0.66, 1, i.e. values 0,
                // 165, 330 and 500 for a range of 500. For 7 points the step is 0.14 and the
                // fractions reach 0.84 before 1.
                double step = Math.Round(1.0 / point, 2);
                for (int i = 1; i <= point; i++){
                    if (i == point) fractionList.Add(1);
                    else fractionList.Add(step * i);
                }
                fractions = fractionList.ToArray();
            }
            if (fractions != null){
                for (int i = 0; i < fractions.Length; i++){
                    var pointBox = UIHelper.FindChild<TextBox>(tableBiao, "tbMainBiaoBDD" + (i + 1).ToString()) as TextBox;
                    if (pointBox != null){
                        pointBox.Text = (lc * fractions[i]).ToString();
                        BDDZList.Add(lc * fractions[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Clears non-numeric range text, then rebuilds the table for the selected point count.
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

        /// <summary>
        /// Rejects typed text that contains anything other than the digits 0–9.
        /// </summary>
        private void tb_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex nonDigits = new Regex("[^0-9]+");
            e.Handled = nonDigits.IsMatch(e.Text);
        }

        private void showMsg(string str)
        {
            MessageBox.Show(str);
        }

        /// <summary>
        /// Creates missing settings with defaults and restores saved ones. A saved selector index
        /// is restored only if it lies within that channel's file list, and each restore imports
        /// the file through SensorSel_SelectionChanged. The saved address fills both the
        /// device-setting and the connect fields.
        /// </summary>
        private void GetPreSaveData()
        {
            var savedSelection = ConfigurationManager.AppSettings["ForceUltraSel"];
            if (savedSelection == null)
            {
                Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                configuration.AppSettings.Settings.Add("ForceUltraSel","-1,-1,-1,-1,-1,-1,-1,-1,-1,-1,-1,-1");
                configuration.Save(ConfigurationSaveMode.Modified);
                ConfigurationManager.RefreshSection("appSettings");
            }else{
                if (savedSelection.Length > 0){
                      string[] idList = savedSelection.Split(',');
                      for(int i = 0; i < idList.Length; i++){
                          ComboBox cmb = UIHelper.FindChild<ComboBox>(SensorSelPanel, "S" + (i + 1).ToString()) as ComboBox;
                          int fileIndex = StringHelper.toInt(idList[i]);
                          // The bound is the number of files in this channel's list.
                          if(cmb!=null && fileIndex>=0 && biaoFileList[i].Count>fileIndex){
                              cmb.SelectedIndex = fileIndex;
                          }
                      }
                }
            }

            var savedAddress = ConfigurationManager.AppSettings["ForceUltraIP"];
            if (savedAddress == null){
                Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                configuration.AppSettings.Settings.Add("ForceUltraIP", "192.168.3.251:8083");
                configuration.Save(ConfigurationSaveMode.Modified);
                ConfigurationManager.RefreshSection("appSettings");
                tbDevIP.Text="192.168.3.251";
                tbDevPort.Text="8083";
                tbNetIP.Text="192.168.3.251";
                tbNetPort.Text="8083";
            }else{
                if (savedAddress.Length > 0){
                      string[] ips = savedAddress.Split(':');
                      // A saved value without ':' leaves all four fields unchanged.
                      if(ips.Length>1){
                          tbDevIP.Text=ips[0];
                          tbDevPort.Text=ips[1];
                          tbNetIP.Text=ips[0];
                          tbNetPort.Text=ips[1];
                      }
                }
            }
        }
        




        /// <summary>
        /// Applies the select-all state to every channel box, hidden ones included.
        /// </summary>
        private void AllChanelEvent(object sender, RoutedEventArgs e){
            bool flag = cbSelAll.IsChecked.GetValueOrDefault();
            for (int i = 1; i <= 12; i++){
                CheckBox cb = UIHelper.FindChild<CheckBox>(SelChGroup, "cbCh" + i.ToString()) as CheckBox;
                if (cb != null){
                    cb.IsChecked = flag;
                }
            }
        }

        //切换通道模式时发送该命令
        private void SwitchChannelMode(int channel,int mode){
            // Sends "4:<channel+1>+<mode>+" with checksum; channels of 12 or more and modes of 3
            // or more are ignored. Mode 1 is used for normal and Biao work, and mode 2 for the
            // ADFix panel.
            if (channel >= 12 || mode >= 3) return;
            string sendContent = "4:" + (channel + 1).ToString() + "+"+mode.ToString()+"+";
            int crc = calCRC(sendContent, false);
            sendContent += crc;
            SendData(sendContent);
        }

        /// <summary>
        /// Unit controls are looked up in the panel curShowValNum selects, e.g. "TS12_3" for
        /// channel index 2.
        /// </summary>
        private ComboBox GetChannelUnitCombo(int index)
        {
            if (curShowValNum == 6) return UIHelper.FindChild<ComboBox>(channel6Panel, "TS6_" + (index + 1).ToString()) as ComboBox;
            else return UIHelper.FindChild<ComboBox>(channel12Panel, "TS12_" + (index + 1).ToString()) as ComboBox;
        }

        private Label GetChannelUnitLabel(int index)
        {
            if (curShowValNum == 6) return UIHelper.FindChild<Label>(channel6Panel, "TUnitLab6_" + (index + 1).ToString()) as Label;
            else return UIHelper.FindChild<Label>(channel12Panel, "TUnitLab12_" + (index + 1).ToString()) as Label;
        }

        //标定切换显示模式或者力转换
        private void rbgFunSel_Checked(object sender, RoutedEventArgs e)
        {
            // This can fire before SwitchChannelNum fills the slots, hence the null check. In
            // force mode each channel shows its chosen unit, or the file unit, along with the unit
            // controls. Otherwise units read "mV/V" and those controls are hidden.
            if (MutlMaxUnits[0] == null) return;
            for (int i = 0; i < 12; i++){
                string senorDWS = "mV/V";
                ComboBox unitCombo = GetChannelUnitCombo(i);
                if(unitCombo!=null){
                    if (rgbForce.IsChecked.Value){
                        if (unitCombo.SelectedValue == null) senorDWS = senorDW[i]; else senorDWS = unitCombo.SelectedValue.ToString();
                        unitCombo.Visibility = Visibility.Visible;
                    }else unitCombo.Visibility = Visibility.Hidden;
                }
                Label unitLabel = GetChannelUnitLabel(i);
                if (unitLabel != null) unitLabel.Visibility = rgbForce.IsChecked.Value ? Visibility.Visible : Visibility.Hidden;

                MutlMaxUnits[i].Content = senorDWS;
                MutlRealUnits[i].Content = senorDWS;
            }
        }

        /// <summary>
        /// Asks the device for a channel's parameters with "31:&lt;n&gt;+" and checksum; the reply
        /// fills the speed, filter and parameter controls.
        /// </summary>
        private void Channel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox channel = sender as ComboBox;
            string sendContent = "31:" + (channel.SelectedIndex + 1).ToString() + "+";
            int crc = calCRC(sendContent, false);
            sendContent += crc;
            SendData(sendContent);
        }

        private void Speed_SelectionChanged(object sender, SelectionChangedEventArgs e){
        }

        private void Filter_SelectionChanged(object sender, SelectionChangedEventArgs e){
        }

        private void tbFilter_TextChanged(object sender, TextChangedEventArgs e){

        }

        /// <summary>
        /// All three filter values must be numeric before anything is sent.
        /// </summary>
        private void btnSendSelEvent(object sender, MouseButtonEventArgs e){
            if (!(StringHelper.IsNumeric(tbFilter1.Text)&& StringHelper.IsNumeric(tbFilter2.Text)&& StringHelper.IsNumeric(tbFilter3.Text)))
            { showMsg("滤波器参数只能为数字"); return; }
            SendFilterData(cbSettingChannel.SelectedIndex);
        }

        /// <summary>
        /// Writes "30:" with channel, speed code, filter index, three filter values and three zero
        /// fields. For example, channel index 0, "440Hz", the second filter and values 5, 10, 20
        /// give "30:1+4+1+5+10+20+0+0+0+" plus checksum.
        /// </summary>
        private void SendFilterData(int channel){
            string sendContent = "30:" + (channel + 1).ToString() + "+" + speedVal[cbSpeedSel.SelectedIndex].ToString() + "+" + cbFilterSel.SelectedIndex.ToString() + "+" + tbFilter1.Text + "+" + tbFilter2.Text + "+" + tbFilter3.Text + "+" + "0+0+0+";
            int crc = calCRC(sendContent, false);
            sendContent += crc;
            SendData(sendContent);
        }

        /// <summary>
        /// Sends channel 0 at once, then starts the one-second timer before ShowDialog, which
        /// blocks this handler. OnProcessTimer sends channels 1–11 and hides the dialog, and every
        /// channel gets the same control values.
        /// </summary>
        private void btnSendAllEvent(object sender, MouseButtonEventArgs e){
           if (!(StringHelper.IsNumeric(tbFilter1.Text) && StringHelper.IsNumeric(tbFilter2.Text) && StringHelper.IsNumeric(tbFilter3.Text)))
            { showMsg("滤波器参数只能为数字"); return; }
            SendFilterData(0);
            processCounter = 0;
            processDlg.ProgressValue = 0;
            processFunction = ProcessFun.FilterSet;
            processTimer.Start();
            processDlg.PromptMsg = "正在设置所有通道，请稍候！";
            processDlg.Owner = this.Parent as Window;
            processDlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            processDlg.ShowDialog();
        }

        /// <summary>
        /// Opens the password prompt in state 3; the ADFix panels appear only after PasswordOkEvent
        /// accepts the password.
        /// </summary>
        private void btnSetFixEvent(object sender, MouseButtonEventArgs e){
            passwordState = 3;
            txtPassword.Password = "";
            checkedPassword.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Clears every row's cells in column order 1 to 4, so the average is emptied after the
        /// reading edits that re-trigger averaging. It then clears the standard boxes and resets
        /// currPoint to 0.
        /// </summary>
        private void clearBiaoData(){
            for (int i = 1; i <= 11; i++){ 
                for (int j = 1; j <= 4; j++){
                    Border b = UIHelper.FindChild<Border>(tableBiao, "bBiao" + i.ToString() + "_" + j.ToString()) as Border;
                    if (b != null){
                        TextBox tbOb = GetBiaoTextBox(b);
                        tbOb.Text = "";
                    }
                }
                TextBox tb = UIHelper.FindChild<TextBox>(tableBiao, "tbMainBiaoBDD" + i.ToString()) as TextBox;
                if (tb != null){
                    tb.Text = "";
                }
            }
            currPoint = 0;
        }

       private void ClearBiaoTableEvent(object sender, MouseButtonEventArgs e){
            clearBiaoData();
        }

        /// <summary>
        /// Sends table rows 1–10 to the device: "32:" when rbFixPositive is checked, "52:"
        /// otherwise, then the channel. For each row it sends the average as a whole count (average
        /// / DevRatio) and the standard value divided by the average with 6 decimals. Row 11 is not
        /// sent.
        /// </summary>
        private void SaveDeviceFixEvent(object sender, MouseButtonEventArgs e){
            string sendContent = rbFixPositive.IsChecked.GetValueOrDefault() ? "32:" : "52:";
            sendContent += (curBiaoChanel+1).ToString() + "+";
            for (int i = 0; i < 10; i++){
               double average = 0d;
               Border b = UIHelper.FindChild<Border>(tableBiao, "bBiao"+ (i+1).ToString() + "_"+4.ToString()) as Border;
                if (b != null){
                    TextBox tbOb = GetBiaoTextBox(b);
                    if (tbOb.Text.Length > 0 && StringHelper.IsNumeric(tbOb.Text)){
                        average = StringHelper.toDouble(tbOb.Text);
                        // Example: an average of 1.5 and a standard of 100 send a count of about
                        // 507442 and a ratio of 66.666667, and the '33' reply turns these back
                        // into about 1.5 and 100.
                        sendContent += StringHelper.toStringByDouble(average / DevRatio, 0) + "+";
                    }
                    else sendContent += "0+";
               }

                 TextBox tb = UIHelper.FindChild<TextBox>(tableBiao, "tbMainBiaoBDD" + (i+1).ToString()) as TextBox;
                 if (tb != null){
                      // The standard force is sent as its ratio to this row's average. The
                      // device's "33"/"53" reply multiplies back by the count to restore it. A row
                      // without an average sends a zero ratio.
                      if (tb.Text.Length > 0 && StringHelper.IsNumeric(tb.Text) && average != 0) sendContent += StringHelper.toStringByDouble(StringHelper.toDouble(tb.Text) / average, 6) + "+";
                      else sendContent +="0.000000+";
                 }
            }

            int crc = calCRC(sendContent, false);
            sendContent += crc;
            SendData(sendContent);
        }

        
        /// <summary>
        /// Clears the table, then requests the stored data for the current channel with "33:" or
        /// "53:" to match rbFixPositive. HandleReceiveData refills readings and standards from the
        /// reply.
        /// </summary>
        private void ReadDeviceFixEvent(object sender, MouseButtonEventArgs e)
        {
            clearBiaoData();
            string sendContent = rbFixPositive.IsChecked.GetValueOrDefault() ? "33:" : "53:";
            sendContent += (curBiaoChanel + 1).ToString() + "+";
            int crc = calCRC(sendContent, false);
            sendContent += crc;
            SendData(sendContent);
        }

		/// <summary>
		/// Scales the readings in columns 1–3 of rows 1–10 by 1 + offset/100, so an offset of 2
		/// turns 1.5 into 1.53. Each column stops at its first empty or non-numeric cell, and every
		/// edit updates that row's average.
		/// </summary>
		private void bOffsetAllEvent(object sender, MouseButtonEventArgs e)
        {
            if (tbOffset.Text.Length == 0 || !StringHelper.IsNumeric(tbOffset.Text))
            {
                showMsg("偏移量不能为空或者非数字"); return;
            }
            double factor = 1 + StringHelper.toDouble(tbOffset.Text) / 100;
            for (int i = 0; i < 3; i++){
                for (int j = 0; j < 10; j++){
                    Border b = UIHelper.FindChild<Border>(tableBiao, "bBiao" + (j + 1).ToString() + "_" + (i + 1).ToString()) as Border;
                    if (b != null){
                        TextBox tbOb = GetBiaoTextBox(b);
                        if(tbOb.Text.Length>0 && StringHelper.IsNumeric(tbOb.Text)){
                            tbOb.Text = StringHelper.toStringByDouble(StringHelper.toDouble(tbOb.Text) * factor,6);
                        }else{
                            break;
                        } 
                    }
                }
            }
        }

        /// <summary>
        /// Unit combos are named like "TS12_3", where the number after '_' is the one-based
        /// channel. The new unit's state and label text replace the channel's.
        /// </summary>
        private void Units_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            if(cb!=null){
                string[] nameParts= cb.Name.Split('_');
                if(nameParts.Length>1 && cb.SelectedValue!=null){
                    string index=nameParts[1];
                    int idx=StringHelper.toInt(index)-1;
                    unitState[idx] = UnitHelper.getUnitState(cb.SelectedValue.ToString());
                    MutlRealUnits[idx].Content = cb.SelectedValue.ToString();
                    MutlMaxUnits[idx].Content = cb.SelectedValue.ToString();
                }
            }
        }


		/// <summary>
		/// Returns every channel to mode 1: channel 0 now, and the rest one per second through
		/// OnProcessTimer while the progress dialog is modal.
		/// </summary>
		private void ExitFixEvent(object sender, MouseButtonEventArgs e)
        {
            SwitchChannelMode(0, 1);
            processCounter = 0;
            processDlg.ProgressValue = 0;
            processFunction = ProcessFun.ModeSet;
            processTimer.Start();
            processDlg.PromptMsg = "正在设置所有通道，请稍候！";
            processDlg.Owner = this.Parent as Window;
            processDlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            processDlg.ShowDialog();
        }
    }
}
