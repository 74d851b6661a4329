/*
 * Builds the whole visual tree of this page in code and connects its controls to the page's event
 * handlers. Every control is a field created when the page object is constructed. BuildLayout
 * first names each control after its field. It then nests them with small static helpers into a
 * title bar, a left column, the live-value panels, three tab bodies stacked in one cell and two
 * floating dialogs, and finally sets the page Content. Several steps find controls by their field
 * name, either through Name or through reflection, so renaming a field changes the layout.
 * InitializeLayout attaches handlers to the same field instances, and HookButton gives bordered
 * buttons their shared hover and press wiring.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DaltaRen {
    public partial class ForceProSWindow : Page {
        // 标题栏
        internal Label MainDeviceStatus = new Label();
        internal Label lbPower = new Label();
        internal Border mini = new Border();
        /// <summary>
        /// Both images are stacked with a text glyph inside mini; the mouse-over image starts
        /// Hidden, so only the glyph and the normal image show at first.
        /// </summary>
        internal Image normalMini = new Image();
        internal Image mouseOverMini = new Image();
        internal Border close = new Border();
        internal Image normalClose = new Image();
        internal Image mouseOverClose = new Image();
        internal Label ConnectDeviceName = new Label();
        /// <summary>
        /// Holds the whole title row; its MouseDown goes to Border_MouseDown, which is what the
        /// title caption invites the user to press.
        /// </summary>
        internal Border titleBorder = new Border();

        // 传感器信息
        internal Label MainSenorBH1 = new Label();
        internal Label MainSenorXH1 = new Label();
        internal Label MainSenorLC1 = new Label();
        internal Label MainSenorJSZB1 = new Label();
        internal Label MainSenorBH2 = new Label();
        internal Label MainSenorXH2 = new Label();
        internal Label MainSenorLC2 = new Label();
        internal Label MainSenorJSZB2 = new Label();
        /// <summary>
        /// The items are a fixed string array, so each test type's position in the array is its
        /// SelectedIndex.
        /// </summary>
        internal ComboBox comboxFunType = new ComboBox();
        internal ComboBox comboxDataType = new ComboBox();
        internal Border SerialConBorder = new Border();
        internal Label SerialConBtn = new Label();
        internal Border importFreqBDBorder = new Border();
        /// <summary>
        /// Shows each item through its Port property, so objects put into this list must expose
        /// Port.
        /// </summary>
        internal ComboBox seriesList = new ComboBox();
        /// <summary>
        /// The three tab radio buttons share this one parent panel, so WPF treats them as a single
        /// group and checking one unchecks the others.
        /// </summary>
        internal StackPanel radioButtonSp = new StackPanel();
        internal RadioButton normalButton = new RadioButton();
        internal RadioButton labelButton = new RadioButton();
        internal RadioButton settingButton = new RadioButton();
        /// <summary>
        /// Holds the live-value panels above the stacked tab bodies, and is itself wrapped in a
        /// horizontally scrolling ScrollViewer.
        /// </summary>
        internal Border normal = new Border();
        internal StackPanel normalPanel = new StackPanel();

        // 通道1
        internal WrapPanel Val1Panel = new WrapPanel();
        internal StackPanel Val1 = new StackPanel();
        internal Label lbRealVal1 = new Label();
        internal Label lbRealUnit1 = new Label();
        internal Label lbFPmax1 = new Label();
        internal Label lbFPmin1 = new Label();
        internal Label lbFVmax1 = new Label();
        internal Label lbFVmin1 = new Label();
        internal Label lbFPVmax1 = new Label();
        internal Label lbFPVmin1 = new Label();
        internal Label lbFPr1 = new Label();
        internal Label lbFHz1 = new Label();
        internal Border setZeroBorder1 = new Border();
        internal ComboBox SensorCombo1 = new ComboBox();
        internal ComboBox UnitCombo1 = new ComboBox();
        internal ComboBox DecCombo1 = new ComboBox();
        /// <summary>
        /// A compact horizontal strip for channel 1 with its own sensor, unit and decimal combos
        /// and zero button, wired to the same handlers as the large channel 1 panel.
        /// </summary>
        internal StackPanel Val1Small = new StackPanel();
        internal Label lbRealValSmall1 = new Label();
        internal Label lbRealUnitSmall1 = new Label();
        internal ComboBox SensorComboSmall1 = new ComboBox();
        internal ComboBox UnitComboSmall1 = new ComboBox();
        internal ComboBox DecComboSmall1 = new ComboBox();
        internal Label lbSFHz1 = new Label();
        internal Border setZeroSmallBorder1 = new Border();

        // 通道2
        internal WrapPanel Val2Panel = new WrapPanel();
        internal StackPanel Val2 = new StackPanel();
        internal Label lbRealVal2 = new Label();
        internal Label lbRealUnit2 = new Label();
        internal Label lbFPmax2 = new Label();
        internal Label lbFPmin2 = new Label();
        internal Label lbFVmax2 = new Label();
        internal Label lbFVmin2 = new Label();
        internal Label lbFPVmax2 = new Label();
        internal Label lbFPVmin2 = new Label();
        internal Label lbFPr2 = new Label();
        internal Label lbFHz2 = new Label();
        internal Border setZeroBorder2 = new Border();
        internal ComboBox SensorCombo2 = new ComboBox();
        internal ComboBox UnitCombo2 = new ComboBox();
        internal ComboBox DecCombo2 = new ComboBox();

        /// <summary>
        /// Starts Collapsed, so it takes no layout space until its Visibility is changed.
        /// </summary>
        internal WrapPanel spLMD = new WrapPanel();
        internal Label lbRealLMD = new Label();
        internal ComboBox BiaoChanelCombo = new ComboBox();
        internal Border setBiaoZeroBorder = new Border();
        /// <summary>
        /// Columns are added by hand and bound by property name, so row objects need Index1, Max1,
        /// Min1, Amp1 and the same four names ending in 2.
        /// </summary>
        internal DataGrid dataGrid = new DataGrid();

        internal StackPanel XHLCalcPanel = new StackPanel();
        internal Label lbFWWC = new Label();
        internal Label lbFWCFX = new Label();
        internal Label lbFZWC = new Label();
        internal Label lbFZCFX = new Label();
        /// <summary>
        /// Stacked with BDXPanel and JSQPanel in one Grid cell; their Visibility alone decides
        /// which one the user sees.
        /// </summary>
        internal StackPanel XHLPanel = new StackPanel();
        internal TextBox tbCJZQ = new TextBox();
        internal TextBox tbCJSJ = new TextBox();
        internal StackPanel BDXPanel = new StackPanel();
        internal Label lbFZBDX = new Label();
        internal Label lbFWBDX = new Label();
        internal StackPanel JSQPanel = new StackPanel();
        internal TextBox tbXHZQ = new TextBox();
        internal TextBox tbXHPL = new TextBox();
        internal TextBox tbXHJS = new TextBox();
        internal TextBox tbJSWC = new TextBox();

        // 鉴定信息
        internal StackPanel normalShow = new StackPanel();
        internal TextBox tbCGKHMC = new TextBox();
        internal TextBox tbCGYQMC = new TextBox();
        internal TextBox tbCGJDRQ = new TextBox();
        internal TextBox tbCGXH = new TextBox();
        internal TextBox tbCGLC = new TextBox();
        internal TextBox tbCGCCBH = new TextBox();
        internal TextBox tbCGSCCJ = new TextBox();
        /// <summary>
        /// Made editable, so the user can type a basis that is not among its items.
        /// </summary>
        internal ComboBox CBCGCCYJ = new ComboBox();
        internal TextBox tbCGCCDD = new TextBox();
        internal TextBox tbCGWD = new TextBox();
        internal TextBox tbCGSD = new TextBox();
        internal RadioButton rbMainInfoJDXZ_JD = new RadioButton();
        internal RadioButton rbMainInfoJDXZ_XZ = new RadioButton();
        internal TextBox tbCollectNum = new TextBox();
        internal Border bBeginJianDing = new Border();
        internal Label lbStartJianDing = new Label();
        internal Border bExportData = new Border();
        internal Border bJianDingBack = new Border();
        internal Border bJianReord = new Border();
        internal Border jianRecordExportBorder = new Border();
        internal Border jianSelectExportBorder = new Border();
        internal Border zhengRecordExportBorder = new Border();
        internal Border zhengSelectExportBorder = new Border();
        internal Border bdPreview = new Border();
        internal Label btnPreview = new Label();
        internal Border bdSelectFile = new Border();
        internal Label btnSelectFile = new Label();
        internal Border bClearJianDingData = new Border();
        internal Label lbClearJianDingData = new Label();
        internal Label lbCaijiTime = new Label();
        /// <summary>
        /// Peak and valley are editable text boxes feeding one shared handler, while the difference
        /// is a read-only label.
        /// </summary>
        internal TextBox cfPeak = new TextBox();
        internal Label cfRange = new Label();
        internal TextBox cfValley = new TextBox();

        // 曲线
        internal RadioButton rgbCurv = new RadioButton();
        internal RadioButton rgbRec = new RadioButton();
        internal WrapPanel curveBottom = new WrapPanel();
        /// <summary>
        /// A ScottPlot WpfPlot given a fixed 900 by 320 size, so it does not stretch with the
        /// window.
        /// </summary>
        internal ScottPlot.WpfPlot plot = new ScottPlot.WpfPlot();
        internal TextBox tbManSetLCL = new TextBox();
        internal TextBox tbManSetLCH = new TextBox();
        internal Border chartLCSetBorder = new Border();
        internal Border clearChartBorder = new Border();
        internal Border saveChartBorder = new Border();
        internal Border allChartBorder = new Border();
        internal Border zoomChartBorder = new Border();
        internal TextBox tbStartTime = new TextBox();
        internal TextBox tbEndTime = new TextBox();
        internal StackPanel normalBottom = new StackPanel();

        // 鉴定表格
        internal Grid normalRecord = new Grid();
        internal Label lbTbUnit = new Label();
        internal TextBox tbBiaoJD1 = new TextBox();
        /// <summary>
        /// Each bJianR_C is the cell at table row R and column C, with R from 1 to 10 and C from 1
        /// to 8; the layout finds them by building this name, so the pattern must stay intact.
        /// </summary>
        internal Border bJian1_1 = new Border(), bJian1_2 = new Border(), bJian1_3 = new Border(), bJian1_4 = new Border(),
            bJian1_5 = new Border(), bJian1_6 = new Border(), bJian1_7 = new Border(), bJian1_8 = new Border();
        internal TextBox tbBiaoJD2 = new TextBox();
        internal Border bJian2_1 = new Border(), bJian2_2 = new Border(), bJian2_3 = new Border(), bJian2_4 = new Border(),
            bJian2_5 = new Border(), bJian2_6 = new Border(), bJian2_7 = new Border(), bJian2_8 = new Border();
        internal TextBox tbBiaoJD3 = new TextBox();
        internal Border bJian3_1 = new Border(), bJian3_2 = new Border(), bJian3_3 = new Border(), bJian3_4 = new Border(),
            bJian3_5 = new Border(), bJian3_6 = new Border(), bJian3_7 = new Border(), bJian3_8 = new Border();
        internal TextBox tbBiaoJD4 = new TextBox();
        internal Border bJian4_1 = new Border(), bJian4_2 = new Border(), bJian4_3 = new Border(), bJian4_4 = new Border(),
            bJian4_5 = new Border(), bJian4_6 = new Border(), bJian4_7 = new Border(), bJian4_8 = new Border();
        internal TextBox tbBiaoJD5 = new TextBox();
        internal Border bJian5_1 = new Border(), bJian5_2 = new Border(), bJian5_3 = new Border(), bJian5_4 = new Border(),
            bJian5_5 = new Border(), bJian5_6 = new Border(), bJian5_7 = new Border(), bJian5_8 = new Border();
        internal TextBox tbBiaoJD6 = new TextBox();
        internal Border bJian6_1 = new Border(), bJian6_2 = new Border(), bJian6_3 = new Border(), bJian6_4 = new Border(),
            bJian6_5 = new Border(), bJian6_6 = new Border(), bJian6_7 = new Border(), bJian6_8 = new Border();
        internal TextBox tbBiaoJD7 = new TextBox();
        internal Border bJian7_1 = new Border(), bJian7_2 = new Border(), bJian7_3 = new Border(), bJian7_4 = new Border(),
            bJian7_5 = new Border(), bJian7_6 = new Border(), bJian7_7 = new Border(), bJian7_8 = new Border();
        internal TextBox tbBiaoJD8 = new TextBox();
        internal Border bJian8_1 = new Border(), bJian8_2 = new Border(), bJian8_3 = new Border(), bJian8_4 = new Border(),
            bJian8_5 = new Border(), bJian8_6 = new Border(), bJian8_7 = new Border(), bJian8_8 = new Border();
        internal TextBox tbBiaoJD9 = new TextBox();
        internal Border bJian9_1 = new Border(), bJian9_2 = new Border(), bJian9_3 = new Border(), bJian9_4 = new Border(),
            bJian9_5 = new Border(), bJian9_6 = new Border(), bJian9_7 = new Border(), bJian9_8 = new Border();
        internal TextBox tbBiaoJD10 = new TextBox();
        internal Border bJian10_1 = new Border(), bJian10_2 = new Border(), bJian10_3 = new Border(), bJian10_4 = new Border(),
            bJian10_5 = new Border(), bJian10_6 = new Border(), bJian10_7 = new Border(), bJian10_8 = new Border();
        /// <summary>
        /// The three bJian11 borders and the two text boxes between them make up row 11, the
        /// summary row under the ten point rows.
        /// </summary>
        internal Border bJian11_1 = new Border();
        internal TextBox tbJianLDXDWC = new TextBox();
        internal Border bJian11_2 = new Border();
        internal TextBox tbJianLDPY = new TextBox();
        /// <summary>
        /// Placed at row 11, column 4 with no child set in the layout.
        /// </summary>
        internal Border bJian11_3 = new Border();

        // 标定
        internal StackPanel lableShow = new StackPanel();
        internal Border bBeginBiao = new Border();
        internal Label lbStartBiaoDing = new Label();
        internal Border bBiaoBack = new Border();
        internal Border bBiaoSave = new Border();
        internal Border bBiaoSetRecord = new Border();
        internal Border bExportBiaoXls = new Border();
        internal Border readBiaoFileBorder = new Border();
        internal Border exportDeviceBiaoBorder = new Border();
        internal TextBox tbMainSenorXH = new TextBox();
        internal TextBox tbMainSenorLC = new TextBox();
        internal TextBox tbMainSenorBH = new TextBox();
        internal TextBox tbMainSenorZLXS = new TextBox();
        internal RadioButton rbBiaoMainSenorDW_N = new RadioButton();
        internal RadioButton rbBiaoMainSenorDW_kN = new RadioButton();
        internal RadioButton rbBiaoMainSenorDW_MN = new RadioButton();
        internal RadioButton rbBiaoMainSenorDW_Nm = new RadioButton();
        internal RadioButton rbBiaoMainSenorDW_kNm = new RadioButton();
        internal RadioButton rbBiaoMainSenorDW_Nmm = new RadioButton();
        internal RadioButton rbBiaooFX_Y = new RadioButton();
        internal RadioButton rbBiaooFX_L = new RadioButton();
        internal RadioButton rbgMainSenorBDDS_5 = new RadioButton();
        internal RadioButton rbgMainSenorBDDS_8 = new RadioButton();
        internal RadioButton rbgMainSenorBDDS_0 = new RadioButton();
        internal TextBox tbMainSenorBDDS_0 = new TextBox();
        internal Label lbMainSenorBDDS = new Label();
        internal RadioButton rbgSenorXSW_1 = new RadioButton();
        internal RadioButton rbgSenorXSW_2 = new RadioButton();
        internal RadioButton rbgSenorXSW_3 = new RadioButton();
        internal RadioButton rbgSenorXSW_4 = new RadioButton();
        internal TextBox tbMainSenorBDXSAY = new TextBox();
        internal TextBox tbMainSenorBDXSBY = new TextBox();
        internal TextBox tbMainSenorBDXSAL = new TextBox();
        internal TextBox tbMainSenorBDXSBL = new TextBox();

        // 标定表格
        internal Grid tableBiao = new Grid();
        internal TextBox tbMainBiaoBDD1 = new TextBox(), tbMainBiaoBDD2 = new TextBox(), tbMainBiaoBDD3 = new TextBox(),
            tbMainBiaoBDD4 = new TextBox(), tbMainBiaoBDD5 = new TextBox(), tbMainBiaoBDD6 = new TextBox(),
            tbMainBiaoBDD7 = new TextBox(), tbMainBiaoBDD8 = new TextBox(), tbMainBiaoBDD9 = new TextBox(),
            tbMainBiaoBDD10 = new TextBox(), tbMainBiaoBDD11 = new TextBox();
        /// <summary>
        /// Each bBiaoR_C border wraps the text box tbBiaoValR_C with the same R and C. Both are
        /// found by building their names, so the two naming patterns must match.
        /// </summary>
        internal Border bBiao1_1 = new Border(), bBiao2_1 = new Border(), bBiao3_1 = new Border(), bBiao4_1 = new Border(),
            bBiao5_1 = new Border(), bBiao6_1 = new Border(), bBiao7_1 = new Border(), bBiao8_1 = new Border(),
            bBiao9_1 = new Border(), bBiao10_1 = new Border(), bBiao11_1 = new Border();
        internal TextBox tbBiaoVal1_1 = new TextBox(), tbBiaoVal2_1 = new TextBox(), tbBiaoVal3_1 = new TextBox(),
            tbBiaoVal4_1 = new TextBox(), tbBiaoVal5_1 = new TextBox(), tbBiaoVal6_1 = new TextBox(),
            tbBiaoVal7_1 = new TextBox(), tbBiaoVal8_1 = new TextBox(), tbBiaoVal9_1 = new TextBox(),
            tbBiaoVal10_1 = new TextBox(), tbBiaoVal11_1 = new TextBox();
        internal Border bBiao1_2 = new Border(), bBiao2_2 = new Border(), bBiao3_2 = new Border(), bBiao4_2 = new Border(),
            bBiao5_2 = new Border(), bBiao6_2 = new Border(), bBiao7_2 = new Border(), bBiao8_2 = new Border(),
            bBiao9_2 = new Border(), bBiao10_2 = new Border(), bBiao11_2 = new Border();
        internal TextBox tbBiaoVal1_2 = new TextBox(), tbBiaoVal2_2 = new TextBox(), tbBiaoVal3_2 = new TextBox(),
            tbBiaoVal4_2 = new TextBox(), tbBiaoVal5_2 = new TextBox(), tbBiaoVal6_2 = new TextBox(),
            tbBiaoVal7_2 = new TextBox(), tbBiaoVal8_2 = new TextBox(), tbBiaoVal9_2 = new TextBox(),
            tbBiaoVal10_2 = new TextBox(), tbBiaoVal11_2 = new TextBox();
        internal Border bBiao1_3 = new Border(), bBiao2_3 = new Border(), bBiao3_3 = new Border(), bBiao4_3 = new Border(),
            bBiao5_3 = new Border(), bBiao6_3 = new Border(), bBiao7_3 = new Border(), bBiao8_3 = new Border(),
            bBiao9_3 = new Border(), bBiao10_3 = new Border(), bBiao11_3 = new Border();
        internal TextBox tbBiaoVal1_3 = new TextBox(), tbBiaoVal2_3 = new TextBox(), tbBiaoVal3_3 = new TextBox(),
            tbBiaoVal4_3 = new TextBox(), tbBiaoVal5_3 = new TextBox(), tbBiaoVal6_3 = new TextBox(),
            tbBiaoVal7_3 = new TextBox(), tbBiaoVal8_3 = new TextBox(), tbBiaoVal9_3 = new TextBox(),
            tbBiaoVal10_3 = new TextBox(), tbBiaoVal11_3 = new TextBox();
        internal Border bBiao1_4 = new Border(), bBiao2_4 = new Border(), bBiao3_4 = new Border(), bBiao4_4 = new Border(),
            bBiao5_4 = new Border(), bBiao6_4 = new Border(), bBiao7_4 = new Border(), bBiao8_4 = new Border(),
            bBiao9_4 = new Border(), bBiao10_4 = new Border(), bBiao11_4 = new Border();
        internal TextBox tbBiaoVal1_4 = new TextBox(), tbBiaoVal2_4 = new TextBox(), tbBiaoVal3_4 = new TextBox(),
            tbBiaoVal4_4 = new TextBox(), tbBiaoVal5_4 = new TextBox(), tbBiaoVal6_4 = new TextBox(),
            tbBiaoVal7_4 = new TextBox(), tbBiaoVal8_4 = new TextBox(), tbBiaoVal9_4 = new TextBox(),
            tbBiaoVal10_4 = new TextBox(), tbBiaoVal11_4 = new TextBox();

        // 参数设置
        internal Grid settingShow = new Grid();
        internal StackPanel ControlParmPanel = new StackPanel();
        internal ComboBox cbSampleRate = new ComboBox();
        internal ComboBox cbFirstPeakRate = new ComboBox();
        internal ComboBox cbPeakRate = new ComboBox();
        internal Border ParmSend = new Border();
        internal Border ParmSetting = new Border();
        internal Border RatioSetting = new Border();
        internal StackPanel RatioPanel = new StackPanel();
        internal WrapPanel Ratio1 = new WrapPanel();
        internal TextBox tbRatio = new TextBox();
        internal Border ratioSendBorder = new Border();
        /// <summary>
        /// A scrolling list of twelve per-channel coefficient boxes that shares a grid cell with
        /// RatioPanel.
        /// </summary>
        internal ScrollViewer Ratio12 = new ScrollViewer();
        internal TextBox tbRatio1 = new TextBox(), tbRatio2 = new TextBox(), tbRatio3 = new TextBox(),
            tbRatio4 = new TextBox(), tbRatio5 = new TextBox(), tbRatio6 = new TextBox(),
            tbRatio7 = new TextBox(), tbRatio8 = new TextBox(), tbRatio9 = new TextBox(),
            tbRatio10 = new TextBox(), tbRatio11 = new TextBox(), tbRatio12 = new TextBox();
        internal WrapPanel littleParamerPanel = new WrapPanel();
        internal TextBox tbPDYZ = new TextBox();
        internal ComboBox FilterSel = new ComboBox();
        internal ComboBox cbSampleRate1 = new ComboBox();
        internal Border littleParamSendBorder = new Border();

        // 设备选择
        internal Grid loadCellChoose = new Grid();
        internal ListView lvSerials = new ListView();
        /// <summary>
        /// Shows each item through its Name property, as lvSenor does.
        /// </summary>
        internal ListView netDevices = new ListView();
        internal Border bDeviceConnect = new Border();
        internal Border bDeviceDisConnect = new Border();

        // 传感器选择
        internal Grid sensorChoose = new Grid();
        internal Border reSearchSenorBorder = new Border();
        internal Border exportSenorBorder = new Border();
        internal Label lbExportPrompt = new Label();
        internal ListView lvSenor = new ListView();
        internal Border sensorChooseCloseBorder = new Border();

        // 密码验证
        internal Grid checkedPassword = new Grid();
        /// <summary>
        /// Its KeyDown goes to PasswordKeyEvent, in addition to the OK and cancel borders.
        /// </summary>
        internal PasswordBox txtPassword = new PasswordBox();
        internal Border passwordOkBorder = new Border();
        internal Border passwordCancelBorder = new Border();

        /// <summary>
        /// 把上面的控件放进页面：每个控件以字段名命名，表格单元格（Border）内放 TextBox，
        /// 各选项卡内容叠放在同一格内由可见性切换，设备、传感器和密码窗口浮在页面上。
        /// </summary>
        private void BuildLayout() {
            // 名称即字段名：处理函数与表格按名称查找控件
            foreach (FieldInfo f in GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance)) {
                // GetFields with NonPublic and Instance returns the internal fields above, so
                // every one holding a FrameworkElement gets its field name as Name; for example,
                // the field rbgSenorXSW_3 becomes Name "rbgSenorXSW_3". Null fields and values
                // that are not elements fail the pattern test and are skipped. This loop must run
                // before the unit and decimal radio captions further down, which are cut out of
                // these names.
                if (f.GetValue(this) is FrameworkElement fe && !(fe is Window)) {
                    fe.Name = f.Name;
                }
            }

            // 标题栏
            mini.Child = Overlay(Caption("－"), normalMini, mouseOverMini);
            close.Child = Overlay(Caption("×"), normalClose, mouseOverClose);
            mouseOverMini.Visibility = mouseOverClose.Visibility = System.Windows.Visibility.Hidden;
            // A Border with a null Background ignores mouse hits on its empty area; the
            // Transparent brush makes the whole 30-wide button respond.
            mini.Width = close.Width = 30;
            mini.Background = close.Background = Brushes.Transparent;
            // Both labels start by saying that no device is connected.
            MainDeviceStatus.Content = "未连接";
            ConnectDeviceName.Content = "未连接设备";
            titleBorder.Background = Brush("#4D6077");
            // Title row order, left to right: caption, connection status, device name, power
            // label, minimise, close.
            titleBorder.Child = Row(Caption("ForceProS  (点击标题栏选择设备)"), MainDeviceStatus, ConnectDeviceName, lbPower, mini, close);

            // 左栏：传感器信息、模式、频率计、选项卡与设备选择
            comboxFunType.ItemsSource = new[] { "疲劳试验", "循环力试验", "变动性试验", "计数器试验" };
            comboxDataType.ItemsSource = new[] { "瞬时值", "平均值" };
            // The frequency counter port list and the network device list display the Port and
            // Name properties of their items.
            seriesList.DisplayMemberPath = "Port";
            normalButton.Content = "测量";
            labelButton.Content = "标定";
            settingButton.Content = "设置";
            radioButtonSp.Children.Add(normalButton);
            radioButtonSp.Children.Add(labelButton);
            radioButtonSp.Children.Add(settingButton);
            netDevices.DisplayMemberPath = "Name";
            // The device chooser sits at the bottom of the left column. It holds the serial and
            // network lists and the connect and disconnect buttons, and its Visibility is not
            // changed in this layout.
            loadCellChoose.Children.Add(Col(Caption("选择设备"), lvSerials, netDevices,
                Row(Btn(bDeviceConnect, "连接", "#3AD450"), Btn(bDeviceDisConnect, "断开", "#4D6077"))));
            // The left column stacks eight caption and value rows for the two channels' sensor
            // number, model, range and calculation, then the mode combos, the counter port and its
            // buttons, the tab radio buttons and the device chooser.
            StackPanel left = Col(Cap("通道1编号", MainSenorBH1), Cap("通道1型号", MainSenorXH1), Cap("通道1量程", MainSenorLC1),
                Cap("通道1计算", MainSenorJSZB1), Cap("通道2编号", MainSenorBH2), Cap("通道2型号", MainSenorXH2),
                Cap("通道2量程", MainSenorLC2), Cap("通道2计算", MainSenorJSZB2), Cap("试验类型", comboxFunType),
                Cap("显示方式", comboxDataType), Cap("频率计串口", seriesList), Btn(SerialConBorder, SerialConBtn, "#3AD450"),
                Btn(importFreqBDBorder, "导入频率标定", "#3AD450"), radioButtonSp, loadCellChoose);
            // SerialConBtn is a Label, so Btn keeps it as the border's child and turns it white
            // instead of creating a TextBlock caption.
            SerialConBtn.Content = "连接";
            left.Width = 220;

            // 实时值：通道1（大/小显示）、通道2、灵敏度、小参数
            Val1.Children.Add(Row(lbRealVal1, lbRealUnit1));
            Val1Panel.Children.Add(Val1);
            // Labels pair with captions by position. lbFPmax1 gets peak maximum, lbFPr1 gets peak
            // ratio and lbFHz1, the eighth, gets frequency in Hz.
            AddStats(Val1Panel, lbFPmax1, lbFPmin1, lbFVmax1, lbFVmin1, lbFPVmax1, lbFPVmin1, lbFPr1, lbFHz1);
            AddChildren(Val1Panel, Btn(setZeroBorder1, "置零", "#4D6077"), Cap("标定文件", SensorCombo1), Cap("单位", UnitCombo1),
                Cap("小数位", DecCombo1));
            AddChildren(Val1Small, lbRealValSmall1, lbRealUnitSmall1, Cap("标定文件", SensorComboSmall1), Cap("单位", UnitComboSmall1),
                Cap("小数位", DecComboSmall1), Cap("频率(Hz)", lbSFHz1), Btn(setZeroSmallBorder1, "置零", "#4D6077"));
            Val1Small.Orientation = Orientation.Horizontal;
            Val2.Children.Add(Row(lbRealVal2, lbRealUnit2));
            Val2Panel.Children.Add(Val2);
            AddStats(Val2Panel, lbFPmax2, lbFPmin2, lbFVmax2, lbFVmin2, lbFPVmax2, lbFPVmin2, lbFPr2, lbFHz2);
            AddChildren(Val2Panel, Btn(setZeroBorder2, "置零", "#4D6077"), Cap("标定文件", SensorCombo2), Cap("单位", UnitCombo2),
                Cap("小数位", DecCombo2));
            // The three large readouts and the sensitivity readout start at font size 28 showing
            // "--".
            foreach (Label l in new[] { lbRealVal1, lbRealValSmall1, lbRealVal2, lbRealLMD }) {
                l.FontSize = 28;
                l.Content = "--";
            }
            // The sensitivity readout in mV/V sits with the calibration channel combo and its own
            // zero button.
            AddChildren(spLMD, Cap("灵敏度(mV/V)", lbRealLMD), Cap("标定通道", BiaoChanelCombo), Btn(setBiaoZeroBorder, "置零", "#4D6077"));
            spLMD.Visibility = System.Windows.Visibility.Collapsed;
            // The judgement threshold text starts at "0"; its edits go through both TextChanged
            // and LostFocus handlers.
            tbPDYZ.Text = "0";
            AddChildren(littleParamerPanel, Cap("判断阈值", tbPDYZ), Cap("滤波点数", FilterSel), Cap("采样率", cbSampleRate1),
                Btn(littleParamSendBorder, "发送", "#3AD450"));

            // 试验结果：周期表、循环力误差、各试验的输入
            dataGrid.AutoGenerateColumns = false;
            // Each pair is a header and a binding path. For example, {"最大", "Max1"} adds a column
            // titled 最大 (maximum) bound to Max1.
            foreach (string[] c in new[] { new[] { "序号", "Index1" }, new[] { "最大", "Max1" }, new[] { "最小", "Min1" }, new[] { "幅值", "Amp1" },
                new[] { "序号", "Index2" }, new[] { "最大", "Max2" }, new[] { "最小", "Min2" }, new[] { "幅值", "Amp2" } }) {
                dataGrid.Columns.Add(new DataGridTextColumn { Header = c[0], Binding = new System.Windows.Data.Binding(c[1]) });
            }
            AddChildren(XHLCalcPanel, Cap("峰谷值误差", lbFWWC), Cap("峰谷值重复性", lbFWCFX), Cap("峰值误差", lbFZWC), Cap("峰值重复性", lbFZCFX));
            // Default cyclic-force inputs are a collection of 10 cycles over 60 seconds.
            tbCJZQ.Text = "10";
            tbCJSJ.Text = "60";
            AddChildren(XHLPanel, Cap("采集周期", tbCJZQ), Cap("采集时间(s)", tbCJSJ));
            AddChildren(BDXPanel, Cap("峰值变动性", lbFZBDX), Cap("峰谷值变动性", lbFWBDX));
            AddChildren(JSQPanel, Cap("设定次数", tbXHZQ), Cap("循环频率", tbXHPL), Cap("计数次数", tbXHJS), Cap("计数误差", tbJSWC));
            // The cycle table, the cyclic-force error results and the three stacked test input
            // panels sit side by side.
            StackPanel tests = Row(dataGrid, XHLCalcPanel, Overlay(XHLPanel, BDXPanel, JSQPanel));
            // Top-to-bottom order of the live area: channel 1 large, channel 1 compact, channel 2,
            // sensitivity, small parameters, then test results.
            AddChildren(normalPanel, Val1Panel, Val1Small, Val2Panel, spLMD, littleParamerPanel, tests);

            // 测量选项卡：检定信息、曲线与检定表
            CBCGCCYJ.IsEditable = true;
            rbMainInfoJDXZ_JD.Content = "检定";
            rbMainInfoJDXZ_XZ.Content = "校准";
            lbStartJianDing.Content = "启动采集";
            btnPreview.Content = "启动预览";
            btnSelectFile.Content = "选择模板";
            lbClearJianDingData.Content = "清空表格";
            lbCaijiTime.Content = "采集时间：0:00";
            rgbCurv.Content = "曲线";
            rgbRec.Content = "记录表";
            // The inspection information fields wrap to the page width. The inspection and
            // calibration radio buttons share their own Row, so they form one group.
            WrapPanel info = new WrapPanel();
            AddChildren(info, Cap("送检单位", tbCGKHMC), Cap("仪器名称", tbCGYQMC), Cap("检定日期", tbCGJDRQ), Cap("型号规格", tbCGXH),
                Cap("量程", tbCGLC), Cap("出厂编号", tbCGCCBH), Cap("制造厂", tbCGSCCJ), Cap("检定依据", CBCGCCYJ), Cap("地点", tbCGCCDD),
                Cap("温度", tbCGWD), Cap("湿度", tbCGSD), Row(rbMainInfoJDXZ_JD, rbMainInfoJDXZ_XZ), Cap("采集次数", tbCollectNum),
                Cap("峰值", cfPeak), Cap("谷值", cfValley), Cap("峰谷差", cfRange));
            // rgbCurv and rgbRec are the only radio buttons in this panel, so they form one group.
            // Checking either one raises Checked into rbgFunSel_Checked.
            WrapPanel buttons = new WrapPanel();
            AddChildren(buttons, Btn(bdPreview, btnPreview, "#3AD450"), Btn(bBeginJianDing, lbStartJianDing, "#4D6077"),
                Btn(bJianReord, "记录", "#3AD450"), Btn(bClearJianDingData, lbClearJianDingData, "#4D6077"),
                Btn(bExportData, "导出数据", "#4D6077"), Btn(bJianDingBack, "返回", "#4D6077"), Btn(bdSelectFile, btnSelectFile, "#3AD450"),
                Btn(jianRecordExportBorder, "导出检定记录", "#3AD450"), Btn(jianSelectExportBorder, "选择检定模板", "#3AD450"),
                Btn(zhengRecordExportBorder, "导出证书", "#3AD450"), Btn(zhengSelectExportBorder, "选择证书模板", "#3AD450"),
                lbCaijiTime, rgbCurv, rgbRec);
            plot.Width = 900;
            plot.Height = 320;
            AddChildren(curveBottom, plot, Cap("量程下限", tbManSetLCL), Cap("量程上限", tbManSetLCH), Btn(chartLCSetBorder, "设置量程", "#3F53F3"),
                Btn(clearChartBorder, "清空曲线", "#4D6077"), Btn(saveChartBorder, "保存图片", "#3F53F3"), Btn(allChartBorder, "全部数据", "#3F53F3"),
                Cap("开始(s)", tbStartTime), Cap("结束(s)", tbEndTime), Btn(zoomChartBorder, "缩放", "#3F53F3"));
            lbTbUnit.Content = "检定/校准点";
            // The eight column headings, in order: peak maximum, peak minimum, valley maximum,
            // valley minimum, peak-to-valley maximum, peak-to-valley minimum, mean and frequency.
            string[] jianHeads = { "峰值最大", "峰值最小", "谷值最大", "谷值最小", "峰谷差最大", "峰谷差最小", "平均", "频率(Hz)" };
            TextBox[] jianPoints = { tbBiaoJD1, tbBiaoJD2, tbBiaoJD3, tbBiaoJD4, tbBiaoJD5, tbBiaoJD6, tbBiaoJD7, tbBiaoJD8, tbBiaoJD9, tbBiaoJD10 };
            // The unit caption takes the top-left corner, and the heading for column c is
            // jianHeads[c - 1].
            Cell(normalRecord, lbTbUnit, 0, 0);
            for (int c = 1; c <= 8; c++) {
                Cell(normalRecord, Caption(jianHeads[c - 1]), 0, c);
            }
            // For each point row r from 1 to 10, column 0 gets tbBiaoJDr and columns 1 to 8 get
            // the matching bordered cells. For example, r = 3 and c = 5 places bJian3_5 at row 3,
            // column 5, under peak-to-valley minimum.
            for (int r = 1; r <= 10; r++) {
                Cell(normalRecord, jianPoints[r - 1], r, 0);
                for (int c = 1; c <= 8; c++) {
                    // GetField returns null for a name that does not exist, and GetValue on that
                    // null throws. Every bJianR_C must therefore exist for R from 1 to 10 and C
                    // from 1 to 8.
                    Border b = (Border)GetType().GetField("bJian" + r + "_" + c, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this);
                    // These 80 cell text boxes are created here and are not fields, so code can
                    // reach them only through the border's Child.
                    b.Child = new TextBox { Width = 90 };
                    Cell(normalRecord, b, r, c);
                }
            }
            // Row 11 alternates captions and values: relative error, its box, offset, its box,
            // then the empty bJian11_3.
            bJian11_1.Child = Caption("相对误差");
            bJian11_2.Child = Caption("偏移");
            Cell(normalRecord, bJian11_1, 11, 0);
            Cell(normalRecord, tbJianLDXDWC, 11, 1);
            Cell(normalRecord, bJian11_2, 11, 2);
            Cell(normalRecord, tbJianLDPY, 11, 3);
            Cell(normalRecord, bJian11_3, 11, 4);
            // normalBottom starts Hidden. Hidden, unlike Collapsed, still takes layout space, so
            // the overlay with curveBottom is sized to the larger of the two.
            normalBottom.Children.Add(normalRecord);
            normalBottom.Visibility = System.Windows.Visibility.Hidden;
            // The curve view starts selected. If InitializeLayout has already run, this assignment
            // raises Checked into rbgFunSel_Checked; if not, no handler sees it.
            rgbCurv.IsChecked = true;
            AddChildren(normalShow, info, buttons, Overlay(curveBottom, normalBottom));

            // 标定选项卡
            lbStartBiaoDing.Content = "开始标定";
            // Each caption is the name suffix after the last underscore. For example,
            // rbBiaoMainSenorDW_kNm gives "kNm" and rbgSenorXSW_2 gives "2", which needs Name to
            // have been set by the loop at the start.
            foreach (RadioButton rb in new[] { rbBiaoMainSenorDW_N, rbBiaoMainSenorDW_kN, rbBiaoMainSenorDW_MN, rbBiaoMainSenorDW_Nm,
                rbBiaoMainSenorDW_kNm, rbBiaoMainSenorDW_Nmm, rbgSenorXSW_1, rbgSenorXSW_2, rbgSenorXSW_3, rbgSenorXSW_4 }) {
                rb.Content = rb.Name.Substring(rb.Name.LastIndexOf('_') + 1);
            }
            // Direction choices are compression and tension; the point count choices are 5, 8 or
            // custom.
            rbBiaooFX_Y.Content = "压向";
            rbBiaooFX_L.Content = "拉向";
            rbgMainSenorBDDS_5.Content = "5点";
            rbgMainSenorBDDS_8.Content = "8点";
            rbgMainSenorBDDS_0.Content = "自定义";
            lbMainSenorBDDS.Content = "点";
            // The custom point count box and its unit label start Hidden, so they keep their space
            // in the row.
            tbMainSenorBDDS_0.Visibility = lbMainSenorBDDS.Visibility = System.Windows.Visibility.Hidden;
            // The gravitational acceleration field starts at 9.8.
            tbMainSenorZLXS.Text = "9.8";
            WrapPanel biaoInfo = new WrapPanel();
            // Units, direction, point count and decimal places each sit in their own Row panel, so
            // they form four independent radio groups.
            AddChildren(biaoInfo, Cap("型号", tbMainSenorXH), Cap("量程", tbMainSenorLC), Cap("编号", tbMainSenorBH), Cap("重力加速度", tbMainSenorZLXS),
                Cap("单位", Row(rbBiaoMainSenorDW_N, rbBiaoMainSenorDW_kN, rbBiaoMainSenorDW_MN, rbBiaoMainSenorDW_Nm, rbBiaoMainSenorDW_kNm, rbBiaoMainSenorDW_Nmm)),
                Cap("方向", Row(rbBiaooFX_Y, rbBiaooFX_L)),
                Cap("标定点数", Row(rbgMainSenorBDDS_5, rbgMainSenorBDDS_8, rbgMainSenorBDDS_0, tbMainSenorBDDS_0, lbMainSenorBDDS)),
                Cap("小数位", Row(rbgSenorXSW_1, rbgSenorXSW_2, rbgSenorXSW_3, rbgSenorXSW_4)),
                Cap("系数AY", tbMainSenorBDXSAY), Cap("系数BY", tbMainSenorBDXSBY), Cap("系数AL", tbMainSenorBDXSAL), Cap("系数BL", tbMainSenorBDXSBL));
            WrapPanel biaoButtons = new WrapPanel();
            AddChildren(biaoButtons, Btn(bBeginBiao, lbStartBiaoDing, "#4D6077"), Btn(bBiaoSetRecord, "记录", "#3AD450"),
                Btn(bBiaoSave, "保存标定", "#3F53F3"), Btn(bExportBiaoXls, "导出标定", "#3AD450"), Btn(readBiaoFileBorder, "读取标定文件", "#3F53F3"),
                Btn(exportDeviceBiaoBorder, "导出设备传感器", "#3F53F3"), Btn(bBiaoBack, "返回", "#4D6077"));
            // The eleven calibration point boxes fill column 0 of rows 1 to 11.
            TextBox[] biaoPoints = { tbMainBiaoBDD1, tbMainBiaoBDD2, tbMainBiaoBDD3, tbMainBiaoBDD4, tbMainBiaoBDD5, tbMainBiaoBDD6,
                tbMainBiaoBDD7, tbMainBiaoBDD8, tbMainBiaoBDD9, tbMainBiaoBDD10, tbMainBiaoBDD11 };
            // The headings are calibration point, three instrument readings and the mean.
            string[] biaoHeads = { "标定点", "仪器示值1", "仪器示值2", "仪器示值3", "平均值" };
            for (int c = 0; c <= 4; c++) {
                Cell(tableBiao, Caption(biaoHeads[c]), 0, c);
            }
            // For rows 1 to 11 and columns 1 to 4, border bBiaoR_C gets field tbBiaoValR_C as its
            // child. For example, r = 11 and c = 4 puts tbBiaoVal11_4 under the mean heading at
            // row 11, column 4. Both names must resolve, or GetValue on a null field throws.
            for (int r = 1; r <= 11; r++) {
                Cell(tableBiao, biaoPoints[r - 1], r, 0);
                for (int c = 1; c <= 4; c++) {
                    Border b = (Border)GetType().GetField("bBiao" + r + "_" + c, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this);
                    b.Child = (TextBox)GetType().GetField("tbBiaoVal" + r + "_" + c, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this);
                    ((TextBox)b.Child).Width = 110;
                    Cell(tableBiao, b, r, c);
                }
            }
            AddChildren(lableShow, biaoInfo, biaoButtons, tableBiao);

            // 设置选项卡
            foreach (ComboBox cb in new[] { cbSampleRate, cbFirstPeakRate, cbPeakRate }) {
                cb.Width = 100;
            }
            AddChildren(ControlParmPanel, Cap("采样率", cbSampleRate), Cap("首峰采样率", cbFirstPeakRate), Cap("峰值采样率", cbPeakRate),
                Btn(ParmSend, "发送参数", "#3F53F3"));
            AddChildren(Ratio1, Cap("系数", tbRatio), Btn(ratioSendBorder, "发送", "#3F53F3"));
            // The twelve coefficient boxes are listed in channel order, so index i belongs to
            // channel i + 1.
            TextBox[] ratios = { tbRatio1, tbRatio2, tbRatio3, tbRatio4, tbRatio5, tbRatio6, tbRatio7, tbRatio8, tbRatio9, tbRatio10, tbRatio11, tbRatio12 };
            StackPanel ratio12Panel = new StackPanel();
            // Each row is captioned with its channel. For example, i = 0 gives the caption for
            // channel 1 paired with tbRatio1.
            for (int i = 0; i < 12; i++) {
                ratio12Panel.Children.Add(Cap("通道" + (i + 1) + "系数", ratios[i]));
            }
            Ratio12.Content = ratio12Panel;
            // The fixed height of 300 makes the ScrollViewer scroll once the twelve rows are
            // taller than that.
            Ratio12.Height = 300;
            AddChildren(RatioPanel, Ratio1);
            // The parameter panel, the single coefficient panel and the twelve-channel list all
            // start Hidden.
            ControlParmPanel.Visibility = RatioPanel.Visibility = Ratio12.Visibility = System.Windows.Visibility.Hidden;
            // Setting tab layout: row 0 holds the two mode buttons, row 1 the control parameters,
            // and row 2 both RatioPanel and Ratio12 in the same cell.
            Cell(settingShow, Row(Btn(ParmSetting, "参数设置", "#3F53F3"), Btn(RatioSetting, "系数设置", "#3F53F3")), 0, 0);
            Cell(settingShow, ControlParmPanel, 1, 0);
            Cell(settingShow, RatioPanel, 2, 0);
            // 12 通道的系数框不经密码显示（RatioSetEvent），所以不放在隐藏着的 RatioPanel 里
            Cell(settingShow, Ratio12, 2, 0);

            // Only the measurement tab starts visible. Because Hidden keeps layout size, the tabs
            // grid is as large as the largest of the three tab bodies.
            lableShow.Visibility = settingShow.Visibility = System.Windows.Visibility.Hidden;
            Grid tabs = Overlay(normalShow, lableShow, settingShow);
            // The live-value panels stay above the tab bodies whichever tab is shown.
            normal.Child = Col(normalPanel, tabs);

            // 浮动窗口：传感器选择与密码
            lvSenor.DisplayMemberPath = "Name";
            lvSenor.Height = 200;
            sensorChoose.Children.Add(Dialog(Caption("设备传感器"), lvSenor, lbExportPrompt,
                Row(Btn(reSearchSenorBorder, "刷新", "#3AD450"), Btn(exportSenorBorder, "导出", "#3AD450"), Btn(sensorChooseCloseBorder, "关闭", "#4D6077"))));
            txtPassword.Width = 160;
            checkedPassword.Children.Add(Dialog(Caption("请输入密码"), txtPassword,
                Row(Btn(passwordOkBorder, "确定", "#3AD450"), Btn(passwordCancelBorder, "取消", "#4D6077"))));
            // Both floating dialogs start Hidden.
            sensorChoose.Visibility = checkedPassword.Visibility = System.Windows.Visibility.Hidden;
            // 半透明底色挡住下面的页面，窗口关闭前不能操作其它控件
            sensorChoose.Background = checkedPassword.Background = Brush("#80000000");

            // Row 0 auto-sizes to the title bar, and row 1 takes all remaining height for the
            // body.
            Grid root = new Grid();
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            root.RowDefinitions.Add(new RowDefinition());
            // Root has no column definitions yet, so this Cell call adds one Auto-width column.
            Cell(root, titleBorder, 0, 0);
            DockPanel body = new DockPanel();
            // The left column docks to the left. The ScrollViewer, as the DockPanel's last child,
            // fills the rest because LastChildFill defaults to true.
            DockPanel.SetDock(left, Dock.Left);
            body.Children.Add(left);
            body.Children.Add(new ScrollViewer { Content = normal, HorizontalScrollBarVisibility = ScrollBarVisibility.Auto });
            Cell(root, body, 1, 0);
            // Each dialog grid starts in row 0 and spans both rows, covering title and body. Added
            // after body, it is drawn on top.
            foreach (Grid g in new[] { sensorChoose, checkedPassword }) {
                Cell(root, g, 0, 0);
                Grid.SetRowSpan(g, 2);
            }
            // Replaces the page content with the assembled root grid.
            Content = root;
        }

        /// <summary>
        /// Parses a hex color string such as "#4D6077" or the eight-digit "#80000000" through
        /// BrushConverter, creating a new brush on each call.
        /// </summary>
        private static SolidColorBrush Brush(string color) {
            return (SolidColorBrush)new BrushConverter().ConvertFromString(color);
        }

        /// <summary>
        /// Creates a vertically centred TextBlock with a 4-unit margin, used for every caption and
        /// text button in the layout.
        /// </summary>
        private static TextBlock Caption(string text) {
            return new TextBlock { Text = text, Margin = new Thickness(4), VerticalAlignment = VerticalAlignment.Center };
        }

        /// <summary>
        /// Adds children in argument order. An element already inside another panel cannot be added
        /// again, so each control may be passed only once across the whole layout.
        /// </summary>
        private static void AddChildren(Panel panel, params UIElement[] children) {
            foreach (UIElement c in children) panel.Children.Add(c);
        }

        /// <summary>
        /// Lays children out left to right in a new horizontal StackPanel.
        /// </summary>
        private static StackPanel Row(params UIElement[] children) {
            StackPanel p = new StackPanel { Orientation = Orientation.Horizontal };
            AddChildren(p, children);
            return p;
        }

        /// <summary>
        /// Lays children out top to bottom in a new vertical StackPanel.
        /// </summary>
        private static StackPanel Col(params UIElement[] children) {
            StackPanel p = new StackPanel();
            AddChildren(p, children);
            return p;
        }

        // 叠放在同一格内，由可见性决定显示哪一个
        private static Grid Overlay(params UIElement[] children) {
            // With no row or column definitions, every child lands in cell 0,0, and later children
            // draw over earlier ones.
            Grid g = new Grid();
            AddChildren(g, children);
            return g;
        }

        /// <summary>
        /// Text boxes and combo boxes get a minimum width of 90; labels and other elements size to
        /// their content.
        /// </summary>
        private static StackPanel Cap(string caption, FrameworkElement e) {
            if (e is TextBox || e is ComboBox) e.MinWidth = 90;
            return Row(Caption(caption), e);
        }

        /// <summary>
        /// Sets each label to "--" and pairs it with the caption at the same index. Callers pass at
        /// most eight labels, in caption order; a ninth would index past caps.
        /// </summary>
        private static void AddStats(Panel panel, params Label[] stats) {
            string[] caps = { "峰值最大", "峰值最小", "谷值最大", "谷值最小", "峰谷差最大", "峰谷差最小", "峰值比", "频率(Hz)" };
            for (int i = 0; i < stats.Length; i++) {
                stats[i].Content = "--";
                panel.Children.Add(Cap(caps[i], stats[i]));
            }
        }

        private static Border Btn(Border b, object content, string color) {
            // A string becomes a new Caption TextBlock; any other content is used as the child as
            // given. Each call replaces the border's previous child.
            b.Child = content is string s ? Caption(s) : (UIElement)content;
            b.Background = Brush(color);
            b.Margin = new Thickness(4);
            b.Padding = new Thickness(6, 2, 6, 2);
            b.Cursor = Cursors.Hand;
            // A Label is made white directly. Any other content must already be a TextBlock here,
            // so callers pass either a string or a Label.
            if (content is Label l) l.Foreground = Brushes.White;
            else ((TextBlock)b.Child).Foreground = Brushes.White;
            // Returns the same border, so Btn can be nested inside Row, Col and AddChildren calls.
            return b;
        }

        /// <summary>
        /// Grows the grid's Auto-sized row and column definitions only as far as needed, then
        /// places the element. For example, Cell(g, e, 11, 4) on a fresh grid adds 12 rows and 5
        /// columns, and later calls at smaller indexes add none.
        /// </summary>
        private static void Cell(Grid g, UIElement e, int row, int col) {
            while (g.RowDefinitions.Count <= row) g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            while (g.ColumnDefinitions.Count <= col) g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            Grid.SetRow(e, row);
            Grid.SetColumn(e, col);
            g.Children.Add(e);
        }

        /// <summary>
        /// Wraps the children in a white, grey-bordered box centred in its parent, which for both
        /// dialogs is a full-page overlay grid.
        /// </summary>
        private static Border Dialog(params UIElement[] children) {
            return new Border {
                Child = Col(children), Background = Brushes.White, BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1),
                Padding = new Thickness(10), HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center
            };
        }

        /// <summary>
        /// Wires every interactive control to its handler. Because handlers attach to the field
        /// objects themselves, this works whether or not BuildLayout has run first, except for the
        /// Checked event that BuildLayout raises on rgbCurv.
        /// </summary>
        private void InitializeLayout() {
            mini.MouseEnter += mini_MouseEnter;
            mini.MouseDown += normalMini_MouseDown;
            mini.MouseLeave += mini_MouseLeave;
            close.MouseDown += close_MouseDown;
            close.MouseEnter += close_MouseEnter;
            close.MouseLeave += close_MouseLeave;
            titleBorder.MouseDown += Border_MouseDown;

            // The test type and display mode combos each drive their own selection handler.
            comboxFunType.SelectionChanged += funType_SelectionChanged;
            comboxDataType.SelectionChanged += dataType_SelectionChanged;
            // The leave handler follows the border's color from BuildLayout: borders drawn in
            // #4D6077 get Border_MouseLeave_1, #3AD450 get _2 and #3F53F3 get _3.
            HookButton(SerialConBorder, Border_MouseLeave_2, ConnectSerialEvent);
            HookButton(importFreqBDBorder, Border_MouseLeave_2, ImportFreqBDFile);

            // The two channel 1 sensor combos and the channel 2 sensor combo share one drop-down
            // handler and one selection handler, so those handlers must tell channels apart
            // through the sender.
            foreach (ComboBox combo in new[] { SensorCombo1, SensorComboSmall1, SensorCombo2 }) {
                combo.DropDownOpened += SensorSelDropDown;
                combo.SelectionChanged += SensorSel_SelectionChanged;
            }
            UnitCombo1.SelectionChanged += UnitSel1_SelectionChanged;
            DecCombo1.SelectionChanged += DecSel1_SelectionChanged;
            // The compact channel 1 unit and decimal combos share the large channel 1 handlers, so
            // either view's choice reaches the same code.
            UnitComboSmall1.SelectionChanged += UnitSel1_SelectionChanged;
            DecComboSmall1.SelectionChanged += DecSel1_SelectionChanged;
            UnitCombo2.SelectionChanged += UnitSel2_SelectionChanged;
            DecCombo2.SelectionChanged += DecSel2_SelectionChanged;
            HookButton(setZeroBorder1, Border_MouseLeave_1, bSetZeroEvent1);
            // Both channel 1 zero buttons call bSetZeroEvent1.
            HookButton(setZeroSmallBorder1, Border_MouseLeave_1, bSetZeroEvent1);
            HookButton(setZeroBorder2, Border_MouseLeave_1, bSetZeroEvent2);

            BiaoChanelCombo.SelectionChanged += BiaoChanel_SelectionChanged;
            HookButton(setBiaoZeroBorder, Border_MouseLeave_1, bSetBiaoZeroEvent);

            // The cyclic-force inputs and the range field react on every text change, including
            // each typed character.
            tbCJZQ.TextChanged += tbCJZQ_TextChanged;
            tbCJSJ.TextChanged += tbCJSJ_TextChanged;
            tbCGLC.TextChanged += tbCGLC_TextChanged;

            // Inspection buttons: start, export, back and clear use the #4D6077 leave handler;
            // record, the four template and export actions, preview and template selection use the
            // #3AD450 one.
            HookButton(bBeginJianDing, Border_MouseLeave_1, bBeginJianDing_MouseDown);
            HookButton(bExportData, Border_MouseLeave_1, bExportData_MouseDown);
            HookButton(bJianDingBack, Border_MouseLeave_1, bJianDingBack_MouseDown);
            HookButton(bJianReord, Border_MouseLeave_2, bJianReord_MouseDown);
            HookButton(jianRecordExportBorder, Border_MouseLeave_2, bJianRecordExportxls_Event);
            HookButton(jianSelectExportBorder, Border_MouseLeave_2, bJianSelectExportxls_Event);
            HookButton(zhengRecordExportBorder, Border_MouseLeave_2, bZhengRecordExportxls_Event);
            HookButton(zhengSelectExportBorder, Border_MouseLeave_2, bZhengSelectExportxls_Event);
            HookButton(bdPreview, Border_MouseLeave_2, bStartPreviewEvent);
            HookButton(bdSelectFile, Border_MouseLeave_2, bSelectFileEvent);
            HookButton(bClearJianDingData, Border_MouseLeave_1, bClearJianDingData_MouseDown);

            // Peak and valley edits both run cfPV_TextChanged.
            cfPeak.TextChanged += cfPV_TextChanged;
            cfValley.TextChanged += cfPV_TextChanged;
            // Both view radio buttons run rbgFunSel_Checked. Checked fires only on the button
            // becoming checked, so one selection raises one call.
            rgbCurv.Checked += rbgFunSel_Checked;
            rgbRec.Checked += rbgFunSel_Checked;

            plot.MouseMove += PlotMouseMove;
            plot.MouseLeftButtonDown += PlotMouseLDown;
            // PreviewMouseRightButtonDown tunnels from the root down, so PlotPrivewRDown sees
            // right presses before the plot control handles them.
            plot.PreviewMouseRightButtonDown += PlotPrivewRDown;
            HookButton(chartLCSetBorder, Border_MouseLeave_3, ChartLCSetEvent);
            HookButton(clearChartBorder, Border_MouseLeave_1, ClearChartDataEvent);
            HookButton(saveChartBorder, Border_MouseLeave_3, SaveChartPNGEvent);
            HookButton(allChartBorder, Border_MouseLeave_3, AllChartEvent);
            HookButton(zoomChartBorder, Border_MouseLeave_3, ZoomChartEvent);

            HookButton(bBeginBiao, Border_MouseLeave_1, bBeginBiao_MouseDown);
            // The calibration back border gets hover handlers but no MouseDown here.
            bBiaoBack.MouseEnter += Border_MouseEnter_2;
            bBiaoBack.MouseLeave += Border_MouseLeave_1;
            HookButton(bBiaoSave, Border_MouseLeave_3, bBiaoSave_MouseDown);
            HookButton(bBiaoSetRecord, Border_MouseLeave_2, SetBiaoRecordEvent);
            HookButton(bExportBiaoXls, Border_MouseLeave_2, ExportBiaoXlsEvent);
            HookButton(readBiaoFileBorder, Border_MouseLeave_3, bReadBiaoFileEvent);
            HookButton(exportDeviceBiaoBorder, Border_MouseLeave_3, bExportDeviceBiaoEvent);

            tbMainSenorXH.TextChanged += TbMainSenorXH_TextChanged;
            tbMainSenorLC.TextChanged += tbMainSenorLC_TextChanged;
            tbMainSenorBH.TextChanged += TbMainSenorBH_TextChanged;
            // The gravity field runs a handler on every edit and another when it loses focus.
            tbMainSenorZLXS.TextChanged += TbMainSenorZLXS_TextChanged;
            tbMainSenorZLXS.LostFocus += ZLXS_lostFocus;
            // All three point count radios share rbgMainSenorBDDS_Checked.
            rbgMainSenorBDDS_5.Checked += rbgMainSenorBDDS_Checked;
            rbgMainSenorBDDS_8.Checked += rbgMainSenorBDDS_Checked;
            rbgMainSenorBDDS_0.Checked += rbgMainSenorBDDS_Checked;
            tbMainSenorBDDS_0.TextChanged += tbMainSenorBDDS_0_TextChanged;
            // PreviewTextInput fires before typed text is inserted, so tb_PreviewTextInput can
            // reject characters by marking the event handled.
            tbMainSenorBDDS_0.PreviewTextInput += tb_PreviewTextInput;

            // cbSampleRate here and cbSampleRate1 in the small parameter strip share
            // SampleRate_SelectionChanged.
            cbSampleRate.SelectionChanged += SampleRate_SelectionChanged;
            cbFirstPeakRate.SelectionChanged += FirstRate_SelectionChanged;
            cbPeakRate.SelectionChanged += PeakRate_SelectionChanged;
            // ParmSend, ratioSendBorder and littleParamSendBorder all call ParmSendEvent, so it
            // serves three different send buttons.
            HookButton(ParmSend, Border_MouseLeave_3, ParmSendEvent);
            HookButton(ParmSetting, Border_MouseLeave_3, ParmSettingEvent);
            HookButton(RatioSetting, Border_MouseLeave_3, RatioSetEvent);
            tbRatio.TextChanged += tbRatio_TextChanged;
            HookButton(ratioSendBorder, Border_MouseLeave_3, ParmSendEvent);
            // All twelve channel coefficient boxes share tbRatios_TextChanged.
            foreach (TextBox ratio in new[] { tbRatio1, tbRatio2, tbRatio3, tbRatio4, tbRatio5, tbRatio6,
                tbRatio7, tbRatio8, tbRatio9, tbRatio10, tbRatio11, tbRatio12 }) {
                ratio.TextChanged += tbRatios_TextChanged;
            }
            // The threshold box runs one handler per edit and another on leaving the field.
            tbPDYZ.LostFocus += tbPDYZ_LostFocus;
            tbPDYZ.TextChanged += tbPDYZ_TextChanged;
            FilterSel.SelectionChanged += filter_SelectionChanged;
            cbSampleRate1.SelectionChanged += SampleRate_SelectionChanged;
            HookButton(littleParamSendBorder, Border_MouseLeave_2, ParmSendEvent);

            // The device, sensor dialog and password buttons get only MouseDown, with no hover
            // handlers.
            bDeviceConnect.MouseDown += Border_MouseDown_1;
            bDeviceDisConnect.MouseDown += bDeviceDisConnect_Event;

            reSearchSenorBorder.MouseDown += btnReSearchSenorEvent;
            exportSenorBorder.MouseDown += btnExportSenorEvent;
            sensorChooseCloseBorder.MouseDown += Border_MouseDown_2;

            // The password box runs PasswordKeyEvent on each key press, alongside the OK and
            // cancel borders.
            txtPassword.KeyDown += PasswordKeyEvent;
            passwordOkBorder.MouseDown += PasswordOkEvent;
            passwordCancelBorder.MouseDown += PasswordCancelEvent;
        }

        /// <summary>
        /// 按钮边框的悬停与点击事件
        /// </summary>
        private void HookButton(Border border, MouseEventHandler leave, MouseButtonEventHandler down) {
            // Every hooked border shares Border_MouseEnter_2 on enter, while the leave handler and
            // the MouseDown handler are chosen per button. MouseDown fires for any mouse button,
            // not only the left one.
            border.MouseEnter += Border_MouseEnter_2;
            border.MouseLeave += leave;
            border.MouseDown += down;
        }
    }
}
