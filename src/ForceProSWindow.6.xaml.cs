using System.Windows.Controls;
using System.Windows.Input;

namespace DaltaRen {
    public partial class ForceProSWindow : Page {
        // 标题栏
        internal Label MainDeviceStatus = new Label();
        internal Label lbPower = new Label();
        internal Border mini = new Border();
        internal Image normalMini = new Image();
        internal Image mouseOverMini = new Image();
        internal Border close = new Border();
        internal Image normalClose = new Image();
        internal Image mouseOverClose = new Image();
        internal Label ConnectDeviceName = new Label();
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
        internal ComboBox comboxFunType = new ComboBox();
        internal ComboBox comboxDataType = new ComboBox();
        internal Border SerialConBorder = new Border();
        internal Label SerialConBtn = new Label();
        internal Border importFreqBDBorder = new Border();
        internal ComboBox seriesList = new ComboBox();
        internal StackPanel radioButtonSp = new StackPanel();
        internal RadioButton normalButton = new RadioButton();
        internal RadioButton labelButton = new RadioButton();
        internal RadioButton settingButton = new RadioButton();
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

        internal WrapPanel spLMD = new WrapPanel();
        internal Label lbRealLMD = new Label();
        internal ComboBox BiaoChanelCombo = new ComboBox();
        internal Border setBiaoZeroBorder = new Border();
        internal DataGrid dataGrid = new DataGrid();

        internal StackPanel XHLCalcPanel = new StackPanel();
        internal Label lbFWWC = new Label();
        internal Label lbFWCFX = new Label();
        internal Label lbFZWC = new Label();
        internal Label lbFZCFX = new Label();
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
        internal TextBox cfPeak = new TextBox();
        internal Label cfRange = new Label();
        internal TextBox cfValley = new TextBox();

        // 曲线
        internal RadioButton rgbCurv = new RadioButton();
        internal RadioButton rgbRec = new RadioButton();
        internal WrapPanel curveBottom = new WrapPanel();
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
        internal Border bJian11_1 = new Border();
        internal TextBox tbJianLDXDWC = new TextBox();
        internal Border bJian11_2 = new Border();
        internal TextBox tbJianLDPY = new TextBox();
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
        internal PasswordBox txtPassword = new PasswordBox();
        internal Border passwordOkBorder = new Border();
        internal Border passwordCancelBorder = new Border();

        /// <summary>
        /// Only attaches event handlers to the controls created above and sets no values. It must
        /// run exactly once, because a second run would subscribe every handler again and each
        /// event would fire its handler twice.
        /// </summary>
        private void InitializeLayout() {
            mini.MouseEnter += mini_MouseEnter;
            mini.MouseDown += normalMini_MouseDown;
            mini.MouseLeave += mini_MouseLeave;
            close.MouseDown += close_MouseDown;
            close.MouseEnter += close_MouseEnter;
            close.MouseLeave += close_MouseLeave;
            titleBorder.MouseDown += Border_MouseDown;

            // The function type and data type boxes each have their own SelectionChanged handler.
            comboxFunType.SelectionChanged += funType_SelectionChanged;
            comboxDataType.SelectionChanged += dataType_SelectionChanged;
            HookButton(SerialConBorder, Border_MouseLeave_2, ConnectSerialEvent);
            HookButton(importFreqBDBorder, Border_MouseLeave_2, ImportFreqBDFile);

            // The large and small channel 1 sensor boxes and the channel 2 box share both
            // handlers, so SensorSelDropDown and SensorSel_SelectionChanged have to tell the
            // channels apart by the sender.
            foreach (ComboBox combo in new[] { SensorCombo1, SensorComboSmall1, SensorCombo2 }) {
                combo.DropDownOpened += SensorSelDropDown;
                combo.SelectionChanged += SensorSel_SelectionChanged;
            }
            UnitCombo1.SelectionChanged += UnitSel1_SelectionChanged;
            DecCombo1.SelectionChanged += DecSel1_SelectionChanged;
            // The small channel 1 unit and decimal boxes reuse the channel 1 handlers, so a change
            // in either view goes to the same channel 1 setting.
            UnitComboSmall1.SelectionChanged += UnitSel1_SelectionChanged;
            DecComboSmall1.SelectionChanged += DecSel1_SelectionChanged;
            UnitCombo2.SelectionChanged += UnitSel2_SelectionChanged;
            DecCombo2.SelectionChanged += DecSel2_SelectionChanged;
            HookButton(setZeroBorder1, Border_MouseLeave_1, bSetZeroEvent1);
            // The small zero button is wired to the same bSetZeroEvent1 as the large one, so both
            // zero channel 1.
            HookButton(setZeroSmallBorder1, Border_MouseLeave_1, bSetZeroEvent1);
            HookButton(setZeroBorder2, Border_MouseLeave_1, bSetZeroEvent2);

            // BiaoChanelCombo and the zero button for it drive the channel used in the 标定 readout.
            BiaoChanelCombo.SelectionChanged += BiaoChanel_SelectionChanged;
            HookButton(setBiaoZeroBorder, Border_MouseLeave_1, bSetBiaoZeroEvent);

            // These handlers run on every text change, including changes made from code.
            tbCJZQ.TextChanged += tbCJZQ_TextChanged;
            tbCJSJ.TextChanged += tbCJSJ_TextChanged;
            tbCGLC.TextChanged += tbCGLC_TextChanged;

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

            // The peak and valley boxes share one handler, so it runs whenever either of them
            // changes.
            cfPeak.TextChanged += cfPV_TextChanged;
            cfValley.TextChanged += cfPV_TextChanged;
            // Both view options share rbgFunSel_Checked, which fires only for the option being
            // checked, never for the one being cleared.
            rgbCurv.Checked += rbgFunSel_Checked;
            rgbRec.Checked += rbgFunSel_Checked;

            plot.MouseMove += PlotMouseMove;
            plot.MouseLeftButtonDown += PlotMouseLDown;
            // The Preview (tunnelling) event runs before the plot control handles the right button
            // itself, so this handler sees the press first.
            plot.PreviewMouseRightButtonDown += PlotPrivewRDown;
            HookButton(chartLCSetBorder, Border_MouseLeave_3, ChartLCSetEvent);
            HookButton(clearChartBorder, Border_MouseLeave_1, ClearChartDataEvent);
            HookButton(saveChartBorder, Border_MouseLeave_3, SaveChartPNGEvent);
            HookButton(allChartBorder, Border_MouseLeave_3, AllChartEvent);
            HookButton(zoomChartBorder, Border_MouseLeave_3, ZoomChartEvent);

            HookButton(bBeginBiao, Border_MouseLeave_1, bBeginBiao_MouseDown);
            // bBiaoBack gets only the hover handlers here and no MouseDown.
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
            tbMainSenorZLXS.TextChanged += TbMainSenorZLXS_TextChanged;
            // The ZLXS box reacts both on every keystroke and again on losing focus, so work that
            // should wait until editing ends belongs in ZLXS_lostFocus.
            tbMainSenorZLXS.LostFocus += ZLXS_lostFocus;
            // The three point-count options share one Checked handler, and the custom count box
            // below has its own handlers.
            rbgMainSenorBDDS_5.Checked += rbgMainSenorBDDS_Checked;
            rbgMainSenorBDDS_8.Checked += rbgMainSenorBDDS_Checked;
            rbgMainSenorBDDS_0.Checked += rbgMainSenorBDDS_Checked;
            tbMainSenorBDDS_0.TextChanged += tbMainSenorBDDS_0_TextChanged;
            tbMainSenorBDDS_0.TextInput += tb_PreviewTextInput;

            cbSampleRate.SelectionChanged += SampleRate_SelectionChanged;
            cbFirstPeakRate.SelectionChanged += FirstRate_SelectionChanged;
            cbPeakRate.SelectionChanged += PeakRate_SelectionChanged;
            HookButton(ParmSend, Border_MouseLeave_3, ParmSendEvent);
            HookButton(ParmSetting, Border_MouseLeave_3, ParmSettingEvent);
            HookButton(RatioSetting, Border_MouseLeave_3, RatioSetEvent);
            tbRatio.TextChanged += tbRatio_TextChanged;
            // The ratio send button and littleParamSendBorder below also call ParmSendEvent, so
            // one handler sends parameters from three places and must work whichever panel is
            // showing.
            HookButton(ratioSendBorder, Border_MouseLeave_3, ParmSendEvent);
            // All twelve ratio boxes share one TextChanged handler, which must find the edited box
            // from the sender.
            foreach (TextBox ratio in new[] { tbRatio1, tbRatio2, tbRatio3, tbRatio4, tbRatio5, tbRatio6,
                tbRatio7, tbRatio8, tbRatio9, tbRatio10, tbRatio11, tbRatio12 }) {
                ratio.TextChanged += tbRatios_TextChanged;
            }
            // As with ZLXS, tbPDYZ has one handler for each keystroke and one for when focus
            // leaves the box.
            tbPDYZ.LostFocus += tbPDYZ_LostFocus;
            tbPDYZ.TextChanged += tbPDYZ_TextChanged;
            FilterSel.SelectionChanged += filter_SelectionChanged;
            // This second sample rate box shares SampleRate_SelectionChanged with cbSampleRate, so
            // both drive the same setting.
            cbSampleRate1.SelectionChanged += SampleRate_SelectionChanged;
            HookButton(littleParamSendBorder, Border_MouseLeave_2, ParmSendEvent);

            // The device, sensor and password borders below are hooked only for MouseDown, with no
            // hover handlers.
            bDeviceConnect.MouseDown += Border_MouseDown_1;
            bDeviceDisConnect.MouseDown += bDeviceDisConnect_Event;

            reSearchSenorBorder.MouseDown += btnReSearchSenorEvent;
            exportSenorBorder.MouseDown += btnExportSenorEvent;
            sensorChooseCloseBorder.MouseDown += Border_MouseDown_2;

            // The password can be confirmed from the keyboard through PasswordKeyEvent as well as
            // with the OK border.
            txtPassword.KeyDown += PasswordKeyEvent;
            passwordOkBorder.MouseDown += PasswordOkEvent;
            passwordCancelBorder.MouseDown += PasswordCancelEvent;
        }

        /// <summary>
        /// 按钮边框的悬停与点击事件
        /// </summary>
        private void HookButton(Border border, MouseEventHandler leave, MouseButtonEventHandler down) {
            border.MouseEnter += Border_MouseEnter_2;
            border.MouseLeave += leave;
            border.MouseDown += down;
        }
    }
}
