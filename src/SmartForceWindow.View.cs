/*
 * Builds the whole page in code: InitializeComponent creates each control held in the internal
 * fields and attaches handlers defined elsewhere in the partial class. It then names every control
 * after its field and arranges the page. The layout helpers at the end each set a few properties
 * on the element passed in and return that same element, so the layout reads as nested calls. The
 * page is a grid with a title bar, a device bar, a column of tab buttons and a scroll area where
 * the live values sit above four stacked tab panels. Four hidden overlays span the whole page.
 * Fields must be assigned before the naming loop runs, because it skips any field whose value is
 * null.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Numerics;
using System.Reflection;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using NPOI.HPSF;
using NPOI.HSSF.UserModel;
using NPOI.OpenXml4Net.OPC;
using NPOI.POIFS.FileSystem;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using ScottPlot;
using Brush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using Label = System.Windows.Controls.Label;
using VerticalAlignment = System.Windows.VerticalAlignment;

namespace DaltaRen
{
    /// <summary>
    /// SmartForceWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SmartForceWindow : System.Windows.Controls.Page
    {
        /// <summary>
        /// Starts with white text at the left of the title bar, next to lbPower.
        /// </summary>
        internal System.Windows.Controls.Label MainDeviceStatus;
        internal System.Windows.Controls.Label lbPower;
        /// <summary>
        /// mini and close are transparent 30 px squares, each holding a glyph label and two images;
        /// the mouse-over image starts Hidden.
        /// </summary>
        internal System.Windows.Controls.Border mini;
        internal System.Windows.Controls.Image normalMini;
        internal System.Windows.Controls.Image mouseOverMini;
        internal System.Windows.Controls.Border close;
        internal System.Windows.Controls.Image normalClose;
        internal System.Windows.Controls.Image mouseOverClose;
        /// <summary>
        /// Starts empty in the device bar, just before the connect button wired to
        /// Border_MouseDown.
        /// </summary>
        internal System.Windows.Controls.Label ConnectDeviceName;
        internal System.Windows.Controls.Label MainSenorBH;
        internal System.Windows.Controls.Label MainSenorXH;
        internal System.Windows.Controls.Label MainSenorLC;
        internal System.Windows.Controls.Label MainSenorJSZB;
        /// <summary>
        /// Holds exactly the four tab buttons in group "menu", with normalButton checked at start;
        /// add only RadioButtons here.
        /// </summary>
        internal System.Windows.Controls.StackPanel radioButtonSp;
        internal System.Windows.Controls.RadioButton normalButton;
        internal System.Windows.Controls.RadioButton curveButton;
        internal System.Windows.Controls.RadioButton labelButton;
        internal System.Windows.Controls.RadioButton settingButton;
        /// <summary>
        /// Sits docked at the top of the scroll area, so the live values stay above whichever tab
        /// panel is showing.
        /// </summary>
        internal System.Windows.Controls.Border normal;
        internal System.Windows.Controls.StackPanel spShiShi;
        internal System.Windows.Controls.Label lbMainSSZ;
        /// <summary>
        /// Starts as "---", with lbRealUnit starting as "N"; lbRealMaxVal, lbRealLMD and
        /// lbRealLRate share its 24 pt size.
        /// </summary>
        internal System.Windows.Controls.Label lbRealVal;
        internal System.Windows.Controls.Label lbRealUnit;
        internal System.Windows.Controls.StackPanel spFengZhi;
        internal System.Windows.Controls.Label lbRealMaxVal;
        internal System.Windows.Controls.Label lbRealMaxValUnit;
        internal System.Windows.Controls.StackPanel spLMD;
        internal System.Windows.Controls.Label lbRealLMD;
        internal System.Windows.Controls.Border bZLJSD;
        /// <summary>
        /// Read-only here; it shows a value and is not an input.
        /// </summary>
        internal System.Windows.Controls.TextBox tbMainZLXS;
        internal System.Windows.Controls.StackPanel SUnit;
        /// <summary>
        /// Created empty; no unit choices are added in this file, and the same holds for
        /// bdMainUnitPanel and bdUnitPanel.
        /// </summary>
        internal System.Windows.Controls.WrapPanel UnitPanel;
        internal System.Windows.Controls.StackPanel spLRate;
        internal System.Windows.Controls.Label lbRealLRate;
        internal System.Windows.Controls.Label lbRealLRateUnit;
        internal System.Windows.Controls.StackPanel spEnv;
        internal System.Windows.Controls.Label lbTemperature;
        internal System.Windows.Controls.Label lbHumidity;
        internal System.Windows.Controls.StackPanel normalShow;
        internal System.Windows.Controls.TextBox tbCGKHMC;
        internal System.Windows.Controls.TextBox tbCGYQMC;
        internal System.Windows.Controls.TextBox tbCGDJH;
        internal System.Windows.Controls.TextBox tbCGXH;
        internal System.Windows.Controls.TextBox tbCGLC;
        internal System.Windows.Controls.TextBox tbCGCCBH;
        internal System.Windows.Controls.TextBox tbCGSCCJ;
        /// <summary>
        /// Editable combo with no items added here, so typed text is its only source unless items
        /// are filled elsewhere.
        /// </summary>
        internal System.Windows.Controls.ComboBox CBCGCCYJ;
        internal System.Windows.Controls.TextBox tbCGCCDD;
        internal System.Windows.Controls.TextBox tbCGWD;
        internal System.Windows.Controls.TextBox tbCGSD;
        internal System.Windows.Controls.RadioButton rbMainInfoJDXZ_JD;
        internal System.Windows.Controls.RadioButton rbMainInfoJDXZ_XZ;
        /// <summary>
        /// The four point-count buttons share group "MainInfoBDDS" and the handler
        /// rbgMainInfoBDDS_Checked, so that handler has to tell them apart by sender.
        /// </summary>
        internal System.Windows.Controls.RadioButton rbgMainInfoBDDS_5;
        internal System.Windows.Controls.RadioButton rbgMainInfoBDDS_8;
        internal System.Windows.Controls.RadioButton rbgMainInfoBDDS_10;
        internal System.Windows.Controls.RadioButton rbgMainInfoBDDS_0;
        /// <summary>
        /// Starts Hidden together with lbMainInfoBDDS; Hidden, unlike Collapsed, keeps their space
        /// in the WrapPanel, so showing them does not reflow the row. Typed input passes through
        /// tb_PreviewTextInput first.
        /// </summary>
        internal System.Windows.Controls.TextBox tbMainInfoBDDS_0;
        internal System.Windows.Controls.Label lbMainInfoBDDS;
        internal System.Windows.Controls.TextBox tbCGJDRQ;
        internal System.Windows.Controls.Label lbMainSenorName;
        internal System.Windows.Controls.Label lbMainSenorLC;
        internal System.Windows.Controls.Label lbMainSenorBH;
        internal System.Windows.Controls.Label lbMainSenorXH;
        internal System.Windows.Controls.Label lbMainSenorZSYXRQ;
        internal System.Windows.Controls.Label lbMainSenorJSZB;
        internal System.Windows.Controls.TextBox tbMainSenorJDY;
        internal System.Windows.Controls.TextBox tbMainSenorHYY;
        internal System.Windows.Controls.StackPanel normalBottom;
        internal System.Windows.Controls.Border bBeginJianDing;
        /// <summary>
        /// Passed to Btn as the caption of bBeginJianDing, so code can change the button text
        /// through this field.
        /// </summary>
        internal System.Windows.Controls.Label lbStartJianDing;
        internal System.Windows.Controls.Border bJianDingBack;
        internal System.Windows.Controls.Border bJianReord;
        /// <summary>
        /// rbJianXSW_1 and rbMainSenorFX_Y are the checked defaults in their groups.
        /// </summary>
        internal System.Windows.Controls.RadioButton rbJianXSW_1;
        internal System.Windows.Controls.RadioButton rbJianXSW_2;
        internal System.Windows.Controls.RadioButton rbMainSenorFX_Y;
        internal System.Windows.Controls.RadioButton rbMainSenorFX_L;
        internal System.Windows.Controls.Border bClearJianDingData;
        internal System.Windows.Controls.Label lbClearJianDingData;
        /// <summary>
        /// Has 12 rows and 7 columns. In rows 1 to 10, each bJian cell gets a fresh unnamed TextBox
        /// as its Child, so a value is reached as ((TextBox)bJian3_4.Child).Text. There is no field
        /// for it.
        /// </summary>
        internal System.Windows.Controls.Grid normalRecord;
        internal System.Windows.Controls.Label lbTbUnit;
        /// <summary>
        /// Flat boxes in column 0 of rows 1 to 10: tbBiaoJD1 in row 1, through tbBiaoJD10 in row
        /// 10.
        /// </summary>
        internal System.Windows.Controls.TextBox tbBiaoJD1, tbBiaoJD2, tbBiaoJD3, tbBiaoJD4, tbBiaoJD5, tbBiaoJD6, tbBiaoJD7, tbBiaoJD8, tbBiaoJD9, tbBiaoJD10;
        internal System.Windows.Controls.Border bJian1_1, bJian1_2, bJian1_3, bJian1_4, bJian1_5, bJian1_6;
        internal System.Windows.Controls.Border bJian2_1, bJian2_2, bJian2_3, bJian2_4, bJian2_5, bJian2_6;
        internal System.Windows.Controls.Border bJian3_1, bJian3_2, bJian3_3, bJian3_4, bJian3_5, bJian3_6;
        internal System.Windows.Controls.Border bJian4_1, bJian4_2, bJian4_3, bJian4_4, bJian4_5, bJian4_6;
        internal System.Windows.Controls.Border bJian5_1, bJian5_2, bJian5_3, bJian5_4, bJian5_5, bJian5_6;
        internal System.Windows.Controls.Border bJian6_1, bJian6_2, bJian6_3, bJian6_4, bJian6_5, bJian6_6;
        internal System.Windows.Controls.Border bJian7_1, bJian7_2, bJian7_3, bJian7_4, bJian7_5, bJian7_6;
        internal System.Windows.Controls.Border bJian8_1, bJian8_2, bJian8_3, bJian8_4, bJian8_5, bJian8_6;
        internal System.Windows.Controls.Border bJian9_1, bJian9_2, bJian9_3, bJian9_4, bJian9_5, bJian9_6;
        internal System.Windows.Controls.Border bJian10_1, bJian10_2, bJian10_3, bJian10_4, bJian10_5, bJian10_6;
        /// <summary>
        /// Row 11 covers columns 0 to 2 with bJian11_1 (holding tbJianLDXDWC), 3 to 4 with
        /// bJian11_2 (holding tbJianLDPY) and 5 to 6 with bJian11_3, whose Child is null.
        /// </summary>
        internal System.Windows.Controls.Border bJian11_1, bJian11_2, bJian11_3;
        internal System.Windows.Controls.TextBox tbJianLDXDWC;
        internal System.Windows.Controls.TextBox tbJianLDPY;
        /// <summary>
        /// Placed in row 1 of the tabs grid, under normalShow, and Hidden at start.
        /// </summary>
        internal System.Windows.Controls.StackPanel curveBottom;
        internal System.Windows.Controls.Border bBeginCaiji;
        internal System.Windows.Controls.Label lbStartCaiji;
        /// <summary>
        /// No items are added here; CollectModeSel_SelectionChanged reacts when one is chosen.
        /// </summary>
        internal System.Windows.Controls.ComboBox cbCollectMode;
        /// <summary>
        /// tbAutoStartForce, tbAutoEndForce and all six tbForcePer boxes raise the same
        /// Range_Changed handler.
        /// </summary>
        internal System.Windows.Controls.TextBox tbAutoStartForce;
        internal System.Windows.Controls.TextBox tbAutoEndForce;
        internal System.Windows.Controls.Border bExportData;
        internal System.Windows.Controls.StackPanel loadingRateGroup;
        internal System.Windows.Controls.TextBox tbForcePer0, tbForcePer1, tbForcePer2, tbForcePer3, tbForcePer4, tbForcePer5;
        /// <summary>
        /// Read-only; index i of tbForcepv and tbForceVal lines up beside tbForcePer&lt;i&gt; in
        /// the three columns of loadingRateGroup.
        /// </summary>
        internal System.Windows.Controls.TextBox tbForcepv0, tbForcepv1, tbForcepv2, tbForcepv3, tbForcepv4, tbForcepv5;
        internal System.Windows.Controls.TextBox tbForceVal0, tbForceVal1, tbForceVal2, tbForceVal3, tbForceVal4, tbForceVal5;
        /// <summary>
        /// Fixed at 320 px high and added last to its DockPanel without a dock side, so it fills
        /// the width right of loadingRateGroup.
        /// </summary>
        internal ScottPlot.WpfPlot plot;
        internal System.Windows.Controls.TextBox tbStartTime;
        internal System.Windows.Controls.TextBox tbEndTime;
        /// <summary>
        /// Spans both rows of the tabs grid and is added after normalShow and curveBottom, so when
        /// visible it draws over them.
        /// </summary>
        internal System.Windows.Controls.StackPanel lableShow;
        internal System.Windows.Controls.Border bBeginBiao;
        /// <summary>
        /// Caption of bBeginBiao, kept in a field so the text can be changed.
        /// </summary>
        internal System.Windows.Controls.Label lbStartBiaoDing;
        internal System.Windows.Controls.Border bBiaoBack;
        internal System.Windows.Controls.Border bBiaoSave;
        internal System.Windows.Controls.Border bBiaoSetRecord;
        internal System.Windows.Controls.Border bExportBiaoXls;
        internal System.Windows.Controls.TextBox tbMainSenorXH;
        internal System.Windows.Controls.TextBox tbMainSenorLC;
        internal System.Windows.Controls.TextBox tbMainSenorBH;
        internal System.Windows.Controls.TextBox tbMainSenorZLXS;
        internal System.Windows.Controls.WrapPanel bdMainUnitPanel;
        internal System.Windows.Controls.RadioButton rbBiaooFX_Y;
        internal System.Windows.Controls.RadioButton rbBiaooFX_L;
        /// <summary>
        /// Group "MainSenorBDDS" is separate from "MainInfoBDDS", so the calibration and measuring
        /// point counts are chosen independently.
        /// </summary>
        internal System.Windows.Controls.RadioButton rbgMainSenorBDDS_5;
        internal System.Windows.Controls.RadioButton rbgMainSenorBDDS_8;
        internal System.Windows.Controls.RadioButton rbgMainSenorBDDS_0;
        internal System.Windows.Controls.TextBox tbMainSenorBDDS_0;
        internal System.Windows.Controls.Label lbMainSenorBDDS;
        /// <summary>
        /// Group "MainSenorXSW" is distinct from the sensor editor's "SenorXSW", so the two sets of
        /// decimal-place buttons do not uncheck each other.
        /// </summary>
        internal System.Windows.Controls.RadioButton rbgSenorXSW_1, rbgSenorXSW_2, rbgSenorXSW_3, rbgSenorXSW_4;
        internal System.Windows.Controls.TextBox tbMainSenorBDXSAY, tbMainSenorBDXSBY, tbMainSenorBDXSAL, tbMainSenorBDXSBL;
        /// <summary>
        /// Has 12 rows and 5 columns. Unlike normalRecord, each bBiao&lt;r&gt;_&lt;c&gt; cell holds
        /// the named field tbBiaoVal&lt;r&gt;_&lt;c&gt;, so rows 1 to 11 can be read directly.
        /// </summary>
        internal System.Windows.Controls.Grid tableBiao;
        internal System.Windows.Controls.TextBox tbMainBiaoBDD1, tbMainBiaoBDD2, tbMainBiaoBDD3, tbMainBiaoBDD4, tbMainBiaoBDD5, tbMainBiaoBDD6;
        internal System.Windows.Controls.TextBox tbMainBiaoBDD7, tbMainBiaoBDD8, tbMainBiaoBDD9, tbMainBiaoBDD10, tbMainBiaoBDD11;
        internal System.Windows.Controls.Border bBiao1_1, bBiao2_1, bBiao3_1, bBiao4_1, bBiao5_1, bBiao6_1, bBiao7_1, bBiao8_1, bBiao9_1, bBiao10_1, bBiao11_1;
        internal System.Windows.Controls.Border bBiao1_2, bBiao2_2, bBiao3_2, bBiao4_2, bBiao5_2, bBiao6_2, bBiao7_2, bBiao8_2, bBiao9_2, bBiao10_2, bBiao11_2;
        internal System.Windows.Controls.Border bBiao1_3, bBiao2_3, bBiao3_3, bBiao4_3, bBiao5_3, bBiao6_3, bBiao7_3, bBiao8_3, bBiao9_3, bBiao10_3, bBiao11_3;
        internal System.Windows.Controls.Border bBiao1_4, bBiao2_4, bBiao3_4, bBiao4_4, bBiao5_4, bBiao6_4, bBiao7_4, bBiao8_4, bBiao9_4, bBiao10_4, bBiao11_4;
        internal System.Windows.Controls.TextBox tbBiaoVal1_1, tbBiaoVal2_1, tbBiaoVal3_1, tbBiaoVal4_1, tbBiaoVal5_1, tbBiaoVal6_1, tbBiaoVal7_1, tbBiaoVal8_1, tbBiaoVal9_1, tbBiaoVal10_1, tbBiaoVal11_1;
        internal System.Windows.Controls.TextBox tbBiaoVal1_2, tbBiaoVal2_2, tbBiaoVal3_2, tbBiaoVal4_2, tbBiaoVal5_2, tbBiaoVal6_2, tbBiaoVal7_2, tbBiaoVal8_2, tbBiaoVal9_2, tbBiaoVal10_2, tbBiaoVal11_2;
        internal System.Windows.Controls.TextBox tbBiaoVal1_3, tbBiaoVal2_3, tbBiaoVal3_3, tbBiaoVal4_3, tbBiaoVal5_3, tbBiaoVal6_3, tbBiaoVal7_3, tbBiaoVal8_3, tbBiaoVal9_3, tbBiaoVal10_3, tbBiaoVal11_3;
        internal System.Windows.Controls.TextBox tbBiaoVal1_4, tbBiaoVal2_4, tbBiaoVal3_4, tbBiaoVal4_4, tbBiaoVal5_4, tbBiaoVal6_4, tbBiaoVal7_4, tbBiaoVal8_4, tbBiaoVal9_4, tbBiaoVal10_4, tbBiaoVal11_4;
        /// <summary>
        /// Spans both tab rows and is added last, so it covers all other tab panels when shown.
        /// </summary>
        internal System.Windows.Controls.Grid settingShow;
        /// <summary>
        /// None of the sample or filter buttons is checked here; SampleRateSel_Checked and
        /// FilterParSel_Checked fire only once one is.
        /// </summary>
        internal System.Windows.Controls.RadioButton sampleHigh;
        internal System.Windows.Controls.RadioButton sampleMiddle;
        internal System.Windows.Controls.RadioButton sampleLow;
        internal System.Windows.Controls.RadioButton filter1;
        internal System.Windows.Controls.RadioButton filter2;
        internal System.Windows.Controls.ComboBox baudSelCombox;
        /// <summary>
        /// Read-only; starts with the text "请连接仪表".
        /// </summary>
        internal System.Windows.Controls.TextBox timeCounter;
        /// <summary>
        /// A full-page overlay with a 520 by 420 box: ports on the left, devices on the right and
        /// deviceSelPanel across the bottom.
        /// </summary>
        internal System.Windows.Controls.Grid loadCellChoose;
        internal System.Windows.Controls.ListView lvSerials;
        /// <summary>
        /// Each item renders as a CheckBox bound to Name, Id (via Tag) and IsCheck. IsChecked binds
        /// two-way by default, so toggling writes IsCheck back. lbDeviceCheck_Event runs only on
        /// Checked, not on Unchecked.
        /// </summary>
        internal System.Windows.Controls.ListView lvDevices;
        internal System.Windows.Controls.Border bDeviceConnect;
        internal System.Windows.Controls.Border bDeviceDisConnect;
        internal System.Windows.Controls.Border deviceSelPanel;
        /// <summary>
        /// Offers four rates and selects "115200" by value, which matches the item string because
        /// strings compare by content.
        /// </summary>
        internal System.Windows.Controls.ComboBox baudSel;
        /// <summary>
        /// All 17 model buttons share group "DeviceSel". Each caption is its Name after the
        /// "rbgDeviceSel_" prefix, so rbgDeviceSel_ForceA shows "ForceA". This works only because
        /// the naming loop runs before the layout code.
        /// </summary>
        internal System.Windows.Controls.RadioButton rbgDeviceSel_Force;
        internal System.Windows.Controls.RadioButton rbgDeviceSel_ForceA;
        internal System.Windows.Controls.RadioButton rbgDeviceSel_ForceC;
        internal System.Windows.Controls.RadioButton rbgDeviceSel_ForceSE;
        internal System.Windows.Controls.RadioButton rbgDeviceSel_Force6;
        internal System.Windows.Controls.RadioButton rbgDeviceSel_Force8;
        internal System.Windows.Controls.RadioButton rbgDeviceSel_ForceE;
        internal System.Windows.Controls.RadioButton rbgDeviceSel_ForceG;
        internal System.Windows.Controls.RadioButton rbgDeviceSel_ForceK;
        internal System.Windows.Controls.RadioButton rbgDeviceSel_ForceM;
        internal System.Windows.Controls.RadioButton rbgDeviceSel_ForceP;
        internal System.Windows.Controls.RadioButton rbgDeviceSel_ForceR;
        internal System.Windows.Controls.RadioButton rbgDeviceSel_ForceAC;
        internal System.Windows.Controls.RadioButton rbgDeviceSel_ForceT;
        internal System.Windows.Controls.RadioButton rbgDeviceSel_ForceX;
        internal System.Windows.Controls.RadioButton rbgDeviceSel_ForceV;
        internal System.Windows.Controls.RadioButton rbgDeviceSel_SmartForce;
        internal System.Windows.Controls.Grid sensorChoose;
        /// <summary>
        /// Lists items by their Name property in a 200 px column docked at the left of the sensor
        /// overlay.
        /// </summary>
        internal System.Windows.Controls.ListView lvSenor;
        internal System.Windows.Controls.Border btnEditSenor;
        internal System.Windows.Controls.Border btnSaveSenor;
        internal System.Windows.Controls.TextBox tbSenorXH;
        internal System.Windows.Controls.TextBox tbSenorLC;
        internal System.Windows.Controls.TextBox tbSenorBH;
        internal System.Windows.Controls.TextBox tbSenorSCCJ;
        internal System.Windows.Controls.TextBox tbSenorZSH;
        internal System.Windows.Controls.TextBox tbSenorJSZB;
        /// <summary>
        /// Shares ZLXS_lostFocus with tbMainSenorZLXS, so that handler runs for both sensor-editor
        /// and calibration-tab input.
        /// </summary>
        internal System.Windows.Controls.TextBox tbSenorZLXS;
        internal System.Windows.Controls.TextBox tbSenorZSYXRQ;
        internal System.Windows.Controls.RadioButton rbSenorXSW_1, rbSenorXSW_2, rbSenorXSW_3, rbSenorXSW_4;
        internal System.Windows.Controls.WrapPanel bdUnitPanel;
        internal System.Windows.Controls.TextBox tbSenorBDXSAY, tbSenorBDXSBY, tbSenorBDXSAL, tbSenorBDXSBL;
        /// <summary>
        /// A 300 by 150 overlay with a PasswordBox, wired to PasswordOkEvent and
        /// PasswordCancelEvent.
        /// </summary>
        internal System.Windows.Controls.Grid checkedPassword;
        internal System.Windows.Controls.PasswordBox txtPassword;
        /// <summary>
        /// A 300 by 140 overlay added to the page last, so it draws above every other overlay.
        /// </summary>
        internal System.Windows.Controls.Grid msgBox;
        internal System.Windows.Controls.Label msgText;

        /// <summary>
        /// Creates every named control, hooks its event handlers in code, then names the controls
        /// after their fields and places them with their captions and starting state. Handlers
        /// attached here run for the life of the page, because none are ever removed.
        /// </summary>
        private void InitializeComponent()
        {
            MainDeviceStatus = new System.Windows.Controls.Label();
            lbPower = new System.Windows.Controls.Label();

            mini = new System.Windows.Controls.Border();
            mini.MouseEnter += mini_MouseEnter;
            mini.MouseDown += normalMini_MouseDown;
            mini.MouseLeave += mini_MouseLeave;
            normalMini = new System.Windows.Controls.Image();
            mouseOverMini = new System.Windows.Controls.Image();

            close = new System.Windows.Controls.Border();
            close.MouseDown += close_MouseDown;
            close.MouseEnter += close_MouseEnter;
            close.MouseLeave += close_MouseLeave;
            normalClose = new System.Windows.Controls.Image();
            mouseOverClose = new System.Windows.Controls.Image();

            ConnectDeviceName = new System.Windows.Controls.Label();
            var connectDeviceBorder = new System.Windows.Controls.Border();
            connectDeviceBorder.MouseDown += Border_MouseDown;

            MainSenorBH = new System.Windows.Controls.Label();
            MainSenorXH = new System.Windows.Controls.Label();
            MainSenorLC = new System.Windows.Controls.Label();
            MainSenorJSZB = new System.Windows.Controls.Label();
            var sensorInfoBorder = new System.Windows.Controls.Border();
            sensorInfoBorder.MouseDown += Border_MouseDown_3;

            radioButtonSp = new System.Windows.Controls.StackPanel();
            normalButton = new System.Windows.Controls.RadioButton();
            curveButton = new System.Windows.Controls.RadioButton();
            labelButton = new System.Windows.Controls.RadioButton();
            settingButton = new System.Windows.Controls.RadioButton();

            normal = new System.Windows.Controls.Border();
            spShiShi = new System.Windows.Controls.StackPanel();
            lbMainSSZ = new System.Windows.Controls.Label();
            lbRealVal = new System.Windows.Controls.Label();
            lbRealUnit = new System.Windows.Controls.Label();
            spFengZhi = new System.Windows.Controls.StackPanel();
            lbRealMaxVal = new System.Windows.Controls.Label();
            lbRealMaxValUnit = new System.Windows.Controls.Label();
            spLMD = new System.Windows.Controls.StackPanel();
            lbRealLMD = new System.Windows.Controls.Label();
            bZLJSD = new System.Windows.Controls.Border();
            tbMainZLXS = new System.Windows.Controls.TextBox();

            var changeUnitBorder = new System.Windows.Controls.Border();
            changeUnitBorder.MouseEnter += Border_MouseEnter_2;
            changeUnitBorder.MouseLeave += Border_MouseLeave_3;
            changeUnitBorder.MouseDown += bChangeUnitEvent;

            SUnit = new System.Windows.Controls.StackPanel();
            UnitPanel = new System.Windows.Controls.WrapPanel();
            spLRate = new System.Windows.Controls.StackPanel();
            lbRealLRate = new System.Windows.Controls.Label();
            lbRealLRateUnit = new System.Windows.Controls.Label();

            var setZeroBorder = new System.Windows.Controls.Border();
            setZeroBorder.MouseEnter += Border_MouseEnter_2;
            setZeroBorder.MouseLeave += Border_MouseLeave_1;
            setZeroBorder.MouseDown += bSetZeroEvent;

            spEnv = new System.Windows.Controls.StackPanel();
            lbTemperature = new System.Windows.Controls.Label();
            lbHumidity = new System.Windows.Controls.Label();

            normalShow = new System.Windows.Controls.StackPanel();
            tbCGKHMC = new System.Windows.Controls.TextBox();
            tbCGYQMC = new System.Windows.Controls.TextBox();
            tbCGDJH = new System.Windows.Controls.TextBox();
            tbCGXH = new System.Windows.Controls.TextBox();
            tbCGLC = new System.Windows.Controls.TextBox();
            tbCGLC.TextChanged += tbCGYQMC_TextChanged;
            tbCGCCBH = new System.Windows.Controls.TextBox();
            tbCGSCCJ = new System.Windows.Controls.TextBox();
            CBCGCCYJ = new System.Windows.Controls.ComboBox();
            tbCGCCDD = new System.Windows.Controls.TextBox();
            tbCGWD = new System.Windows.Controls.TextBox();
            tbCGSD = new System.Windows.Controls.TextBox();
            rbMainInfoJDXZ_JD = new System.Windows.Controls.RadioButton();
            rbMainInfoJDXZ_XZ = new System.Windows.Controls.RadioButton();
            rbgMainInfoBDDS_5 = new System.Windows.Controls.RadioButton();
            rbgMainInfoBDDS_5.Checked += rbgMainInfoBDDS_Checked;
            rbgMainInfoBDDS_8 = new System.Windows.Controls.RadioButton();
            rbgMainInfoBDDS_8.Checked += rbgMainInfoBDDS_Checked;
            rbgMainInfoBDDS_10 = new System.Windows.Controls.RadioButton();
            rbgMainInfoBDDS_10.Checked += rbgMainInfoBDDS_Checked;
            rbgMainInfoBDDS_0 = new System.Windows.Controls.RadioButton();
            rbgMainInfoBDDS_0.Checked += rbgMainInfoBDDS_Checked;
            tbMainInfoBDDS_0 = new System.Windows.Controls.TextBox();
            tbMainInfoBDDS_0.TextChanged += tbMainInfoBDDS_0_TextChanged;
            tbMainInfoBDDS_0.PreviewTextInput += tb_PreviewTextInput;
            lbMainInfoBDDS = new System.Windows.Controls.Label();
            tbCGJDRQ = new System.Windows.Controls.TextBox();

            lbMainSenorName = new System.Windows.Controls.Label();
            lbMainSenorLC = new System.Windows.Controls.Label();
            lbMainSenorBH = new System.Windows.Controls.Label();
            lbMainSenorXH = new System.Windows.Controls.Label();
            lbMainSenorZSYXRQ = new System.Windows.Controls.Label();
            lbMainSenorJSZB = new System.Windows.Controls.Label();
            tbMainSenorJDY = new System.Windows.Controls.TextBox();
            tbMainSenorHYY = new System.Windows.Controls.TextBox();

            normalBottom = new System.Windows.Controls.StackPanel();
            bBeginJianDing = new System.Windows.Controls.Border();
            bBeginJianDing.MouseEnter += Border_MouseEnter_2;
            bBeginJianDing.MouseLeave += Border_MouseLeave_1;
            bBeginJianDing.MouseDown += bBeginJianDing_MouseDown;
            lbStartJianDing = new System.Windows.Controls.Label();
            bJianDingBack = new System.Windows.Controls.Border();
            bJianDingBack.MouseEnter += Border_MouseEnter_2;
            bJianDingBack.MouseLeave += Border_MouseLeave_1;
            bJianDingBack.MouseDown += bJianDingBack_MouseDown;
            bJianReord = new System.Windows.Controls.Border();
            bJianReord.MouseEnter += Border_MouseEnter_2;
            bJianReord.MouseLeave += Border_MouseLeave_2;
            bJianReord.MouseDown += bJianReord_MouseDown;

            var jianRecordExportBorder = new System.Windows.Controls.Border();
            jianRecordExportBorder.MouseEnter += Border_MouseEnter_2;
            jianRecordExportBorder.MouseLeave += Border_MouseLeave_2;
            jianRecordExportBorder.MouseDown += bJianRecordExportxls_Event;
            var jianSelectExportBorder = new System.Windows.Controls.Border();
            jianSelectExportBorder.MouseEnter += Border_MouseEnter_2;
            jianSelectExportBorder.MouseLeave += Border_MouseLeave_2;
            jianSelectExportBorder.MouseDown += bJianSelectExportxls_Event;
            var zhengRecordExportBorder = new System.Windows.Controls.Border();
            zhengRecordExportBorder.MouseEnter += Border_MouseEnter_2;
            zhengRecordExportBorder.MouseLeave += Border_MouseLeave_2;
            zhengRecordExportBorder.MouseDown += bZhengRecordExportxls_Event;
            var zhengSelectExportBorder = new System.Windows.Controls.Border();
            zhengSelectExportBorder.MouseEnter += Border_MouseEnter_2;
            zhengSelectExportBorder.MouseLeave += Border_MouseLeave_2;
            zhengSelectExportBorder.MouseDown += bZhengSelectExportxls_Event;

            rbJianXSW_1 = new System.Windows.Controls.RadioButton();
            rbJianXSW_2 = new System.Windows.Controls.RadioButton();
            rbMainSenorFX_Y = new System.Windows.Controls.RadioButton();
            rbMainSenorFX_L = new System.Windows.Controls.RadioButton();
            bClearJianDingData = new System.Windows.Controls.Border();
            bClearJianDingData.MouseEnter += Border_MouseEnter_2;
            bClearJianDingData.MouseLeave += Border_MouseLeave_1;
            bClearJianDingData.MouseDown += bClearJianDingData_MouseDown;
            lbClearJianDingData = new System.Windows.Controls.Label();

            var hoverBorder = new System.Windows.Controls.Border();
            hoverBorder.MouseEnter += Border_MouseEnter_2;
            hoverBorder.MouseLeave += Border_MouseLeave_3;

            normalRecord = new System.Windows.Controls.Grid();
            lbTbUnit = new System.Windows.Controls.Label();
            tbBiaoJD1 = new System.Windows.Controls.TextBox();
            bJian1_1 = new System.Windows.Controls.Border(); bJian1_2 = new System.Windows.Controls.Border(); bJian1_3 = new System.Windows.Controls.Border();
            bJian1_4 = new System.Windows.Controls.Border(); bJian1_5 = new System.Windows.Controls.Border(); bJian1_6 = new System.Windows.Controls.Border();
            tbBiaoJD2 = new System.Windows.Controls.TextBox();
            bJian2_1 = new System.Windows.Controls.Border(); bJian2_2 = new System.Windows.Controls.Border(); bJian2_3 = new System.Windows.Controls.Border();
            bJian2_4 = new System.Windows.Controls.Border(); bJian2_5 = new System.Windows.Controls.Border(); bJian2_6 = new System.Windows.Controls.Border();
            tbBiaoJD3 = new System.Windows.Controls.TextBox();
            bJian3_1 = new System.Windows.Controls.Border(); bJian3_2 = new System.Windows.Controls.Border(); bJian3_3 = new System.Windows.Controls.Border();
            bJian3_4 = new System.Windows.Controls.Border(); bJian3_5 = new System.Windows.Controls.Border(); bJian3_6 = new System.Windows.Controls.Border();
            tbBiaoJD4 = new System.Windows.Controls.TextBox();
            bJian4_1 = new System.Windows.Controls.Border(); bJian4_2 = new System.Windows.Controls.Border(); bJian4_3 = new System.Windows.Controls.Border();
            bJian4_4 = new System.Windows.Controls.Border(); bJian4_5 = new System.Windows.Controls.Border(); bJian4_6 = new System.Windows.Controls.Border();
            tbBiaoJD5 = new System.Windows.Controls.TextBox();
            bJian5_1 = new System.Windows.Controls.Border(); bJian5_2 = new System.Windows.Controls.Border(); bJian5_3 = new System.Windows.Controls.Border();
            bJian5_4 = new System.Windows.Controls.Border(); bJian5_5 = new System.Windows.Controls.Border(); bJian5_6 = new System.Windows.Controls.Border();
            tbBiaoJD6 = new System.Windows.Controls.TextBox();
            bJian6_1 = new System.Windows.Controls.Border(); bJian6_2 = new System.Windows.Controls.Border(); bJian6_3 = new System.Windows.Controls.Border();
            bJian6_4 = new System.Windows.Controls.Border(); bJian6_5 = new System.Windows.Controls.Border(); bJian6_6 = new System.Windows.Controls.Border();
            tbBiaoJD7 = new System.Windows.Controls.TextBox();
            bJian7_1 = new System.Windows.Controls.Border(); bJian7_2 = new System.Windows.Controls.Border(); bJian7_3 = new System.Windows.Controls.Border();
            bJian7_4 = new System.Windows.Controls.Border(); bJian7_5 = new System.Windows.Controls.Border(); bJian7_6 = new System.Windows.Controls.Border();
            tbBiaoJD8 = new System.Windows.Controls.TextBox();
            bJian8_1 = new System.Windows.Controls.Border(); bJian8_2 = new System.Windows.Controls.Border(); bJian8_3 = new System.Windows.Controls.Border();
            bJian8_4 = new System.Windows.Controls.Border(); bJian8_5 = new System.Windows.Controls.Border(); bJian8_6 = new System.Windows.Controls.Border();
            tbBiaoJD9 = new System.Windows.Controls.TextBox();
            bJian9_1 = new System.Windows.Controls.Border(); bJian9_2 = new System.Windows.Controls.Border(); bJian9_3 = new System.Windows.Controls.Border();
            bJian9_4 = new System.Windows.Controls.Border(); bJian9_5 = new System.Windows.Controls.Border(); bJian9_6 = new System.Windows.Controls.Border();
            tbBiaoJD10 = new System.Windows.Controls.TextBox();
            bJian10_1 = new System.Windows.Controls.Border(); bJian10_2 = new System.Windows.Controls.Border(); bJian10_3 = new System.Windows.Controls.Border();
            bJian10_4 = new System.Windows.Controls.Border(); bJian10_5 = new System.Windows.Controls.Border(); bJian10_6 = new System.Windows.Controls.Border();
            bJian11_1 = new System.Windows.Controls.Border();
            tbJianLDXDWC = new System.Windows.Controls.TextBox();
            bJian11_2 = new System.Windows.Controls.Border();
            tbJianLDPY = new System.Windows.Controls.TextBox();
            bJian11_3 = new System.Windows.Controls.Border();

            curveBottom = new System.Windows.Controls.StackPanel();
            bBeginCaiji = new System.Windows.Controls.Border();
            bBeginCaiji.MouseEnter += Border_MouseEnter_2;
            bBeginCaiji.MouseLeave += Border_MouseLeave_1;
            bBeginCaiji.MouseDown += bBeginCaiji_MouseDown;
            lbStartCaiji = new System.Windows.Controls.Label();
            cbCollectMode = new System.Windows.Controls.ComboBox();
            cbCollectMode.SelectionChanged += CollectModeSel_SelectionChanged;
            tbAutoStartForce = new System.Windows.Controls.TextBox();
            tbAutoStartForce.TextChanged += Range_Changed;
            tbAutoEndForce = new System.Windows.Controls.TextBox();
            tbAutoEndForce.TextChanged += Range_Changed;
            bExportData = new System.Windows.Controls.Border();
            bExportData.MouseEnter += Border_MouseEnter_2;
            bExportData.MouseLeave += Border_MouseLeave_1;
            bExportData.MouseDown += bExportData_MouseDown;

            loadingRateGroup = new System.Windows.Controls.StackPanel();
            tbForcePer0 = new System.Windows.Controls.TextBox();
            tbForcePer0.TextChanged += Range_Changed;
            tbForcePer1 = new System.Windows.Controls.TextBox();
            tbForcePer1.TextChanged += Range_Changed;
            tbForcePer2 = new System.Windows.Controls.TextBox();
            tbForcePer2.TextChanged += Range_Changed;
            tbForcePer3 = new System.Windows.Controls.TextBox();
            tbForcePer3.TextChanged += Range_Changed;
            tbForcePer4 = new System.Windows.Controls.TextBox();
            tbForcePer4.TextChanged += Range_Changed;
            tbForcePer5 = new System.Windows.Controls.TextBox();
            tbForcePer5.TextChanged += Range_Changed;
            tbForcepv0 = new System.Windows.Controls.TextBox();
            tbForcepv1 = new System.Windows.Controls.TextBox();
            tbForcepv2 = new System.Windows.Controls.TextBox();
            tbForcepv3 = new System.Windows.Controls.TextBox();
            tbForcepv4 = new System.Windows.Controls.TextBox();
            tbForcepv5 = new System.Windows.Controls.TextBox();
            tbForceVal0 = new System.Windows.Controls.TextBox();
            tbForceVal1 = new System.Windows.Controls.TextBox();
            tbForceVal2 = new System.Windows.Controls.TextBox();
            tbForceVal3 = new System.Windows.Controls.TextBox();
            tbForceVal4 = new System.Windows.Controls.TextBox();
            tbForceVal5 = new System.Windows.Controls.TextBox();

            plot = new ScottPlot.WpfPlot();
            var clearChartBorder = new System.Windows.Controls.Border();
            clearChartBorder.MouseEnter += Border_MouseEnter_2;
            clearChartBorder.MouseLeave += Border_MouseLeave_1;
            clearChartBorder.MouseDown += ClearChartDataEvent;
            var saveChartBorder = new System.Windows.Controls.Border();
            saveChartBorder.MouseEnter += Border_MouseEnter_2;
            saveChartBorder.MouseLeave += Border_MouseLeave_3;
            saveChartBorder.MouseDown += SaveChartPNGEvent;
            var allChartBorder = new System.Windows.Controls.Border();
            allChartBorder.MouseEnter += Border_MouseEnter_2;
            allChartBorder.MouseLeave += Border_MouseLeave_3;
            allChartBorder.MouseDown += AllChartEvent;
            var zoomChartBorder = new System.Windows.Controls.Border();
            zoomChartBorder.MouseEnter += Border_MouseEnter_2;
            zoomChartBorder.MouseLeave += Border_MouseLeave_3;
            zoomChartBorder.MouseDown += ZoomChartEvent;
            tbStartTime = new System.Windows.Controls.TextBox();
            tbEndTime = new System.Windows.Controls.TextBox();

            lableShow = new System.Windows.Controls.StackPanel();
            bBeginBiao = new System.Windows.Controls.Border();
            bBeginBiao.MouseDown += bBeginBiao_MouseDown;
            bBeginBiao.MouseEnter += Border_MouseEnter_2;
            bBeginBiao.MouseLeave += Border_MouseLeave_1;
            lbStartBiaoDing = new System.Windows.Controls.Label();
            bBiaoBack = new System.Windows.Controls.Border();
            bBiaoBack.MouseEnter += Border_MouseEnter_2;
            bBiaoBack.MouseLeave += Border_MouseLeave_1;
            bBiaoSave = new System.Windows.Controls.Border();
            bBiaoSave.MouseDown += bBiaoSave_MouseDown;
            bBiaoSave.MouseEnter += Border_MouseEnter_2;
            bBiaoSave.MouseLeave += Border_MouseLeave_3;
            bBiaoSetRecord = new System.Windows.Controls.Border();
            bBiaoSetRecord.MouseDown += SetBiaoRecordEvent;
            bBiaoSetRecord.MouseEnter += Border_MouseEnter_2;
            bBiaoSetRecord.MouseLeave += Border_MouseLeave_2;
            bExportBiaoXls = new System.Windows.Controls.Border();
            bExportBiaoXls.MouseDown += ExportBiaoXlsEvent;
            bExportBiaoXls.MouseEnter += Border_MouseEnter_2;
            bExportBiaoXls.MouseLeave += Border_MouseLeave_2;
            var readBiaoFileBorder = new System.Windows.Controls.Border();
            readBiaoFileBorder.MouseDown += bReadBiaoFileEvent;
            readBiaoFileBorder.MouseEnter += Border_MouseEnter_2;
            readBiaoFileBorder.MouseLeave += Border_MouseLeave_3;
            var readDeviceBiaoBorder = new System.Windows.Controls.Border();
            readDeviceBiaoBorder.MouseDown += bReadDeviceBiaoEvent;
            readDeviceBiaoBorder.MouseEnter += Border_MouseEnter_2;
            readDeviceBiaoBorder.MouseLeave += Border_MouseLeave_3;

            tbMainSenorXH = new System.Windows.Controls.TextBox();
            tbMainSenorXH.TextChanged += TbMainSenorXH_TextChanged;
            tbMainSenorLC = new System.Windows.Controls.TextBox();
            tbMainSenorLC.TextChanged += tbMainSenorLC_TextChanged;
            tbMainSenorBH = new System.Windows.Controls.TextBox();
            tbMainSenorBH.TextChanged += TbMainSenorBH_TextChanged;
            tbMainSenorZLXS = new System.Windows.Controls.TextBox();
            tbMainSenorZLXS.TextChanged += TbMainSenorZLXS_TextChanged;
            tbMainSenorZLXS.LostFocus += ZLXS_lostFocus;
            bdMainUnitPanel = new System.Windows.Controls.WrapPanel();
            rbBiaooFX_Y = new System.Windows.Controls.RadioButton();
            rbBiaooFX_L = new System.Windows.Controls.RadioButton();
            rbgMainSenorBDDS_5 = new System.Windows.Controls.RadioButton();
            rbgMainSenorBDDS_5.Checked += rbgMainSenorBDDS_Checked;
            rbgMainSenorBDDS_8 = new System.Windows.Controls.RadioButton();
            rbgMainSenorBDDS_8.Checked += rbgMainSenorBDDS_Checked;
            rbgMainSenorBDDS_0 = new System.Windows.Controls.RadioButton();
            rbgMainSenorBDDS_0.Checked += rbgMainSenorBDDS_Checked;
            tbMainSenorBDDS_0 = new System.Windows.Controls.TextBox();
            tbMainSenorBDDS_0.TextChanged += tbMainSenorBDDS_0_TextChanged;
            tbMainSenorBDDS_0.PreviewTextInput += tb_PreviewTextInput;
            lbMainSenorBDDS = new System.Windows.Controls.Label();
            rbgSenorXSW_1 = new System.Windows.Controls.RadioButton();
            rbgSenorXSW_2 = new System.Windows.Controls.RadioButton();
            rbgSenorXSW_3 = new System.Windows.Controls.RadioButton();
            rbgSenorXSW_4 = new System.Windows.Controls.RadioButton();
            tbMainSenorBDXSAY = new System.Windows.Controls.TextBox();
            tbMainSenorBDXSBY = new System.Windows.Controls.TextBox();
            tbMainSenorBDXSAL = new System.Windows.Controls.TextBox();
            tbMainSenorBDXSBL = new System.Windows.Controls.TextBox();

            tableBiao = new System.Windows.Controls.Grid();
            tbMainBiaoBDD1 = new System.Windows.Controls.TextBox(); tbMainBiaoBDD2 = new System.Windows.Controls.TextBox(); tbMainBiaoBDD3 = new System.Windows.Controls.TextBox();
            tbMainBiaoBDD4 = new System.Windows.Controls.TextBox(); tbMainBiaoBDD5 = new System.Windows.Controls.TextBox(); tbMainBiaoBDD6 = new System.Windows.Controls.TextBox();
            tbMainBiaoBDD7 = new System.Windows.Controls.TextBox(); tbMainBiaoBDD8 = new System.Windows.Controls.TextBox(); tbMainBiaoBDD9 = new System.Windows.Controls.TextBox();
            tbMainBiaoBDD10 = new System.Windows.Controls.TextBox(); tbMainBiaoBDD11 = new System.Windows.Controls.TextBox();

            bBiao1_1 = new System.Windows.Controls.Border(); tbBiaoVal1_1 = new System.Windows.Controls.TextBox();
            bBiao2_1 = new System.Windows.Controls.Border(); tbBiaoVal2_1 = new System.Windows.Controls.TextBox();
            bBiao3_1 = new System.Windows.Controls.Border(); tbBiaoVal3_1 = new System.Windows.Controls.TextBox();
            bBiao4_1 = new System.Windows.Controls.Border(); tbBiaoVal4_1 = new System.Windows.Controls.TextBox();
            bBiao5_1 = new System.Windows.Controls.Border(); tbBiaoVal5_1 = new System.Windows.Controls.TextBox();
            bBiao6_1 = new System.Windows.Controls.Border(); tbBiaoVal6_1 = new System.Windows.Controls.TextBox();
            bBiao7_1 = new System.Windows.Controls.Border(); tbBiaoVal7_1 = new System.Windows.Controls.TextBox();
            bBiao8_1 = new System.Windows.Controls.Border(); tbBiaoVal8_1 = new System.Windows.Controls.TextBox();
            bBiao9_1 = new System.Windows.Controls.Border(); tbBiaoVal9_1 = new System.Windows.Controls.TextBox();
            bBiao10_1 = new System.Windows.Controls.Border(); tbBiaoVal10_1 = new System.Windows.Controls.TextBox();
            bBiao11_1 = new System.Windows.Controls.Border(); tbBiaoVal11_1 = new System.Windows.Controls.TextBox();

            bBiao1_2 = new System.Windows.Controls.Border(); tbBiaoVal1_2 = new System.Windows.Controls.TextBox();
            bBiao2_2 = new System.Windows.Controls.Border(); tbBiaoVal2_2 = new System.Windows.Controls.TextBox();
            bBiao3_2 = new System.Windows.Controls.Border(); tbBiaoVal3_2 = new System.Windows.Controls.TextBox();
            bBiao4_2 = new System.Windows.Controls.Border(); tbBiaoVal4_2 = new System.Windows.Controls.TextBox();
            bBiao5_2 = new System.Windows.Controls.Border(); tbBiaoVal5_2 = new System.Windows.Controls.TextBox();
            bBiao6_2 = new System.Windows.Controls.Border(); tbBiaoVal6_2 = new System.Windows.Controls.TextBox();
            bBiao7_2 = new System.Windows.Controls.Border(); tbBiaoVal7_2 = new System.Windows.Controls.TextBox();
            bBiao8_2 = new System.Windows.Controls.Border(); tbBiaoVal8_2 = new System.Windows.Controls.TextBox();
            bBiao9_2 = new System.Windows.Controls.Border(); tbBiaoVal9_2 = new System.Windows.Controls.TextBox();
            bBiao10_2 = new System.Windows.Controls.Border(); tbBiaoVal10_2 = new System.Windows.Controls.TextBox();
            bBiao11_2 = new System.Windows.Controls.Border(); tbBiaoVal11_2 = new System.Windows.Controls.TextBox();

            bBiao1_3 = new System.Windows.Controls.Border(); tbBiaoVal1_3 = new System.Windows.Controls.TextBox();
            bBiao2_3 = new System.Windows.Controls.Border(); tbBiaoVal2_3 = new System.Windows.Controls.TextBox();
            bBiao3_3 = new System.Windows.Controls.Border(); tbBiaoVal3_3 = new System.Windows.Controls.TextBox();
            bBiao4_3 = new System.Windows.Controls.Border(); tbBiaoVal4_3 = new System.Windows.Controls.TextBox();
            bBiao5_3 = new System.Windows.Controls.Border(); tbBiaoVal5_3 = new System.Windows.Controls.TextBox();
            bBiao6_3 = new System.Windows.Controls.Border(); tbBiaoVal6_3 = new System.Windows.Controls.TextBox();
            bBiao7_3 = new System.Windows.Controls.Border(); tbBiaoVal7_3 = new System.Windows.Controls.TextBox();
            bBiao8_3 = new System.Windows.Controls.Border(); tbBiaoVal8_3 = new System.Windows.Controls.TextBox();
            bBiao9_3 = new System.Windows.Controls.Border(); tbBiaoVal9_3 = new System.Windows.Controls.TextBox();
            bBiao10_3 = new System.Windows.Controls.Border(); tbBiaoVal10_3 = new System.Windows.Controls.TextBox();
            bBiao11_3 = new System.Windows.Controls.Border(); tbBiaoVal11_3 = new System.Windows.Controls.TextBox();

            bBiao1_4 = new System.Windows.Controls.Border(); tbBiaoVal1_4 = new System.Windows.Controls.TextBox();
            bBiao2_4 = new System.Windows.Controls.Border(); tbBiaoVal2_4 = new System.Windows.Controls.TextBox();
            bBiao3_4 = new System.Windows.Controls.Border(); tbBiaoVal3_4 = new System.Windows.Controls.TextBox();
            bBiao4_4 = new System.Windows.Controls.Border(); tbBiaoVal4_4 = new System.Windows.Controls.TextBox();
            bBiao5_4 = new System.Windows.Controls.Border(); tbBiaoVal5_4 = new System.Windows.Controls.TextBox();
            bBiao6_4 = new System.Windows.Controls.Border(); tbBiaoVal6_4 = new System.Windows.Controls.TextBox();
            bBiao7_4 = new System.Windows.Controls.Border(); tbBiaoVal7_4 = new System.Windows.Controls.TextBox();
            bBiao8_4 = new System.Windows.Controls.Border(); tbBiaoVal8_4 = new System.Windows.Controls.TextBox();
            bBiao9_4 = new System.Windows.Controls.Border(); tbBiaoVal9_4 = new System.Windows.Controls.TextBox();
            bBiao10_4 = new System.Windows.Controls.Border(); tbBiaoVal10_4 = new System.Windows.Controls.TextBox();
            bBiao11_4 = new System.Windows.Controls.Border(); tbBiaoVal11_4 = new System.Windows.Controls.TextBox();

            settingShow = new System.Windows.Controls.Grid();
            sampleHigh = new System.Windows.Controls.RadioButton();
            sampleHigh.Checked += SampleRateSel_Checked;
            sampleMiddle = new System.Windows.Controls.RadioButton();
            sampleMiddle.Checked += SampleRateSel_Checked;
            sampleLow = new System.Windows.Controls.RadioButton();
            sampleLow.Checked += SampleRateSel_Checked;
            filter1 = new System.Windows.Controls.RadioButton();
            filter1.Checked += FilterParSel_Checked;
            filter2 = new System.Windows.Controls.RadioButton();
            filter2.Checked += FilterParSel_Checked;
            baudSelCombox = new System.Windows.Controls.ComboBox();
            var readSettingBorder = new System.Windows.Controls.Border();
            readSettingBorder.MouseEnter += Border_MouseEnter_2;
            readSettingBorder.MouseLeave += Border_MouseLeave_2;
            readSettingBorder.MouseDown += bReadSetting_MouseDown;
            var sendSettingBorder = new System.Windows.Controls.Border();
            sendSettingBorder.MouseEnter += Border_MouseEnter_2;
            sendSettingBorder.MouseLeave += Border_MouseLeave_2;
            sendSettingBorder.MouseDown += bSendSetting_MouseDown;
            timeCounter = new System.Windows.Controls.TextBox();
            var timerStartBorder = new System.Windows.Controls.Border();
            timerStartBorder.MouseEnter += Border_MouseEnter_2;
            timerStartBorder.MouseLeave += Border_MouseLeave_2;
            timerStartBorder.MouseDown += bTimerStart_MouseDown;
            var timerStopBorder = new System.Windows.Controls.Border();
            timerStopBorder.MouseEnter += Border_MouseEnter_2;
            timerStopBorder.MouseLeave += Border_MouseLeave_2;
            timerStopBorder.MouseDown += bTimerStop_MouseDown;
            var timerResetBorder = new System.Windows.Controls.Border();
            timerResetBorder.MouseEnter += Border_MouseEnter_2;
            timerResetBorder.MouseLeave += Border_MouseLeave_2;
            timerResetBorder.MouseDown += bTimerReset_MouseDown;

            loadCellChoose = new System.Windows.Controls.Grid();
            var reSearchDeviceLabel = new System.Windows.Controls.Label();
            reSearchDeviceLabel.MouseLeftButtonUp += reSearchDeviceEvent;
            lvSerials = new System.Windows.Controls.ListView();
            lvDevices = new System.Windows.Controls.ListView();
            bDeviceConnect = new System.Windows.Controls.Border();
            bDeviceConnect.MouseDown += Border_MouseDown_1;
            bDeviceDisConnect = new System.Windows.Controls.Border();
            bDeviceDisConnect.MouseDown += bDeviceDisConnect_Event;
            deviceSelPanel = new System.Windows.Controls.Border();
            baudSel = new System.Windows.Controls.ComboBox();
            rbgDeviceSel_Force = new System.Windows.Controls.RadioButton();
            rbgDeviceSel_Force.Checked += RbgDeviceSel_Checked;
            rbgDeviceSel_ForceA = new System.Windows.Controls.RadioButton();
            rbgDeviceSel_ForceA.Checked += RbgDeviceSel_Checked;
            rbgDeviceSel_ForceC = new System.Windows.Controls.RadioButton();
            rbgDeviceSel_ForceC.Checked += RbgDeviceSel_Checked;
            rbgDeviceSel_ForceSE = new System.Windows.Controls.RadioButton();
            rbgDeviceSel_ForceSE.Checked += RbgDeviceSel_Checked;
            rbgDeviceSel_Force6 = new System.Windows.Controls.RadioButton();
            rbgDeviceSel_Force6.Checked += RbgDeviceSel_Checked;
            rbgDeviceSel_Force8 = new System.Windows.Controls.RadioButton();
            rbgDeviceSel_Force8.Checked += RbgDeviceSel_Checked;
            rbgDeviceSel_ForceE = new System.Windows.Controls.RadioButton();
            rbgDeviceSel_ForceE.Checked += RbgDeviceSel_Checked;
            rbgDeviceSel_ForceG = new System.Windows.Controls.RadioButton();
            rbgDeviceSel_ForceG.Checked += RbgDeviceSel_Checked;
            rbgDeviceSel_ForceK = new System.Windows.Controls.RadioButton();
            rbgDeviceSel_ForceK.Checked += RbgDeviceSel_Checked;
            rbgDeviceSel_ForceM = new System.Windows.Controls.RadioButton();
            rbgDeviceSel_ForceM.Checked += RbgDeviceSel_Checked;
            rbgDeviceSel_ForceP = new System.Windows.Controls.RadioButton();
            rbgDeviceSel_ForceP.Checked += RbgDeviceSel_Checked;
            rbgDeviceSel_ForceR = new System.Windows.Controls.RadioButton();
            rbgDeviceSel_ForceR.Checked += RbgDeviceSel_Checked;
            rbgDeviceSel_ForceAC = new System.Windows.Controls.RadioButton();
            rbgDeviceSel_ForceAC.Checked += RbgDeviceSel_Checked;
            rbgDeviceSel_ForceT = new System.Windows.Controls.RadioButton();
            rbgDeviceSel_ForceT.Checked += RbgDeviceSel_Checked;
            rbgDeviceSel_ForceX = new System.Windows.Controls.RadioButton();
            rbgDeviceSel_ForceX.Checked += RbgDeviceSel_Checked;
            rbgDeviceSel_ForceV = new System.Windows.Controls.RadioButton();
            rbgDeviceSel_ForceV.Checked += RbgDeviceSel_Checked;
            rbgDeviceSel_SmartForce = new System.Windows.Controls.RadioButton();
            rbgDeviceSel_SmartForce.Checked += RbgDeviceSel_Checked;

            sensorChoose = new System.Windows.Controls.Grid();
            var addSenorBorder = new System.Windows.Controls.Border();
            addSenorBorder.MouseDown += btnAddSenorEvent;
            var delSenorBorder = new System.Windows.Controls.Border();
            delSenorBorder.MouseDown += btnDelSenorEvent;
            var reSearchSenorBorder = new System.Windows.Controls.Border();
            reSearchSenorBorder.MouseDown += btnReSearchSenorEvent;
            lvSenor = new System.Windows.Controls.ListView();
            var biaoSenorBorder = new System.Windows.Controls.Border();
            biaoSenorBorder.MouseDown += btnBiaoSenorEvent;
            btnEditSenor = new System.Windows.Controls.Border();
            btnSaveSenor = new System.Windows.Controls.Border();
            btnSaveSenor.MouseDown += btnSaveSenor_MouseDown;
            tbSenorXH = new System.Windows.Controls.TextBox();
            tbSenorXH.TextChanged += TbSenorXH_TextChanged;
            tbSenorLC = new System.Windows.Controls.TextBox();
            tbSenorLC.TextChanged += TbSenorLC_TextChanged;
            tbSenorBH = new System.Windows.Controls.TextBox();
            tbSenorBH.TextChanged += TbSenorBH_TextChanged;
            tbSenorSCCJ = new System.Windows.Controls.TextBox();
            tbSenorZSH = new System.Windows.Controls.TextBox();
            tbSenorJSZB = new System.Windows.Controls.TextBox();
            tbSenorZLXS = new System.Windows.Controls.TextBox();
            tbSenorZLXS.TextChanged += TbSenorZLXS_TextChanged;
            tbSenorZLXS.LostFocus += ZLXS_lostFocus;
            tbSenorZSYXRQ = new System.Windows.Controls.TextBox();
            rbSenorXSW_1 = new System.Windows.Controls.RadioButton();
            rbSenorXSW_2 = new System.Windows.Controls.RadioButton();
            rbSenorXSW_3 = new System.Windows.Controls.RadioButton();
            rbSenorXSW_4 = new System.Windows.Controls.RadioButton();
            bdUnitPanel = new System.Windows.Controls.WrapPanel();
            tbSenorBDXSAY = new System.Windows.Controls.TextBox();
            tbSenorBDXSBY = new System.Windows.Controls.TextBox();
            tbSenorBDXSAL = new System.Windows.Controls.TextBox();
            tbSenorBDXSBL = new System.Windows.Controls.TextBox();
            var sensorChooseBorder = new System.Windows.Controls.Border();
            sensorChooseBorder.MouseDown += Border_MouseDown_2;

            checkedPassword = new System.Windows.Controls.Grid();
            txtPassword = new System.Windows.Controls.PasswordBox();
            var passwordOkBorder = new System.Windows.Controls.Border();
            passwordOkBorder.MouseDown += PasswordOkEvent;
            var passwordCancelBorder = new System.Windows.Controls.Border();
            passwordCancelBorder.MouseDown += PasswordCancelEvent;

            msgBox = new System.Windows.Controls.Grid();
            msgText = new System.Windows.Controls.Label();
            var msgBoxOkBorder = new System.Windows.Controls.Border();
            msgBoxOkBorder.MouseDown += MsgBoxOk;

            // The view. Each control takes the Name of its field, since UIHelper.FindChild, the
            // record table handlers and the tab handlers look controls up by name; then each is
            // placed in a plain layout that follows MainWindow.xaml.
            foreach (FieldInfo field in typeof(SmartForceWindow).GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (field.GetValue(this) is FrameworkElement element) element.Name = field.Name;
            }

            // Title bar: connection state, battery, minimise and close.
            MainDeviceStatus.Content = "未连接";
            MainDeviceStatus.Foreground = lbPower.Foreground = Brushes.White;
            mouseOverMini.Visibility = mouseOverClose.Visibility = Visibility.Hidden;
            mini.Width = mini.Height = close.Width = close.Height = 30;
            mini.Background = close.Background = Brushes.Transparent;
            mini.Child = Put(new Grid(), White(Cap("—")), normalMini, mouseOverMini);
            close.Child = Put(new Grid(), White(Cap("×")), normalClose, mouseOverClose);
            var titleRight = Line(mini, close);
            titleRight.HorizontalAlignment = HorizontalAlignment.Right;
            var titleBar = Put(new DockPanel { Background = Paint(Dark) }, Docked(Line(MainDeviceStatus, lbPower), Dock.Left), titleRight);

            var deviceBar = Line(Cap("", ConnectDeviceName), Btn(connectDeviceBorder, Blue, "连接设备"),
                Cap("编号:"), Cap("", MainSenorBH), Cap("型号:"), Cap("", MainSenorXH), Cap("量程:"), Cap("", MainSenorLC),
                Cap("技术指标:"), Cap("", MainSenorJSZB), Btn(sensorInfoBorder, Blue, "选择传感器"));

            // The tabs: addIsChecked casts every child of radioButtonSp to RadioButton.
            Put(radioButtonSp, Opt(normalButton, "menu", "测量"), Opt(curveButton, "menu", "曲线"),
                Opt(labelButton, "menu", "标定"), Opt(settingButton, "menu", "设置"));
            normalButton.IsChecked = true;

            // Live values.
            foreach (StackPanel panel in new[] { spShiShi, spFengZhi, spLMD, SUnit, spLRate, spEnv }) panel.Orientation = Orientation.Horizontal;
            lbRealVal.FontSize = lbRealMaxVal.FontSize = lbRealLMD.FontSize = lbRealLRate.FontSize = 24;
            Put(spShiShi, Cap("实时值", lbMainSSZ), Cap("---", lbRealVal), Cap("N", lbRealUnit));
            Put(spFengZhi, Cap("峰值"), Cap("---", lbRealMaxVal), Cap("N", lbRealMaxValUnit));
            Put(spLMD, Cap("灵敏度"), Cap("---", lbRealLMD));
            tbMainZLXS.IsReadOnly = true;
            bZLJSD.Child = Line(Cap("重力加速度"), Box(tbMainZLXS, 60));
            Put(SUnit, Cap("单位"), UnitPanel);
            Put(spLRate, Cap("加荷速率"), Cap("---", lbRealLRate), Cap("N/s", lbRealLRateUnit));
            Put(spEnv, Cap("温度"), Cap("--", lbTemperature), Cap("湿度"), Cap("--", lbHumidity));
            normal.Background = Brushes.White;
            normal.Margin = new Thickness(4);
            normal.Child = Wrap(spShiShi, spFengZhi, spLMD, bZLJSD, Btn(changeUnitBorder, Blue, "切换单位"), SUnit, spLRate,
                Btn(setZeroBorder, Dark, "清零"), spEnv);

            // Measuring tab: certificate data, standard, buttons and the verification record.
            CBCGCCYJ.IsEditable = true;
            CBCGCCYJ.Width = 160;
            tbMainInfoBDDS_0.Visibility = lbMainInfoBDDS.Visibility = Visibility.Hidden;
            var certificate = Wrap(Cap("委托单位"), Box(tbCGKHMC, 120), Cap("仪器名称"), Box(tbCGYQMC, 120), Cap("登记号"), Box(tbCGDJH, 80),
                Cap("型号规格"), Box(tbCGXH, 80), Cap("量程"), Box(tbCGLC, 60), Cap("出厂编号"), Box(tbCGCCBH, 80), Cap("制造厂"), Box(tbCGSCCJ, 120),
                Cap("检定依据"), CBCGCCYJ, Cap("地点"), Box(tbCGCCDD, 80), Cap("温度"), Box(tbCGWD, 50), Cap("湿度"), Box(tbCGSD, 50),
                Opt(rbMainInfoJDXZ_JD, "JDXZ", "检定"), Opt(rbMainInfoJDXZ_XZ, "JDXZ", "校准"), Cap("检定点数"),
                Opt(rbgMainInfoBDDS_5, "MainInfoBDDS", "5"), Opt(rbgMainInfoBDDS_8, "MainInfoBDDS", "8"), Opt(rbgMainInfoBDDS_10, "MainInfoBDDS", "10"),
                Opt(rbgMainInfoBDDS_0, "MainInfoBDDS", "自定义"), Box(tbMainInfoBDDS_0, 40), Cap("点", lbMainInfoBDDS), Cap("检定日期"), Box(tbCGJDRQ, 90));
            var standard = Wrap(Cap("标准器:"), Cap("", lbMainSenorName), Cap("量程:"), Cap("", lbMainSenorLC), Cap("编号:"), Cap("", lbMainSenorBH),
                Cap("型号:"), Cap("", lbMainSenorXH), Cap("有效期:"), Cap("", lbMainSenorZSYXRQ), Cap("技术指标:"), Cap("", lbMainSenorJSZB),
                Cap("检定员"), Box(tbMainSenorJDY, 80), Cap("核验员"), Box(tbMainSenorHYY, 80));
            normalBottom.Orientation = Orientation.Horizontal;
            Put(normalBottom, Btn(bBeginJianDing, Dark, "开始检定", lbStartJianDing), Btn(bJianDingBack, Dark, "返回"), Btn(bJianReord, Green, "记录"),
                Btn(jianRecordExportBorder, Green, "导出记录"), Btn(jianSelectExportBorder, Green, "选择记录表"),
                Btn(zhengRecordExportBorder, Green, "导出证书"), Btn(zhengSelectExportBorder, Green, "选择证书模板"),
                Cap("小数位"), Opt(rbJianXSW_1, "JianXSW", "1"), Opt(rbJianXSW_2, "JianXSW", "2"),
                Opt(rbMainSenorFX_Y, "MainSenorFX", "压向"), Opt(rbMainSenorFX_L, "MainSenorFX", "拉向"),
                Btn(bClearJianDingData, Dark, "清空表格", lbClearJianDingData), Btn(hoverBorder, Blue, "帮助"));
            rbJianXSW_1.IsChecked = rbMainSenorFX_Y.IsChecked = true;

            // Verification record: row r holds point tbBiaoJD<r> and cells bJian<r>_1..6 (three
            // readings, average, error, repeatability), each Border with its TextBox as Child.
            Table(normalRecord, 11, Cap("检定/校准点(N)", lbTbUnit), Cap("示值1"), Cap("示值2"), Cap("示值3"), Cap("平均值"), Cap("示值误差"), Cap("重复性"));
            var jianPoints = new[] { tbBiaoJD1, tbBiaoJD2, tbBiaoJD3, tbBiaoJD4, tbBiaoJD5, tbBiaoJD6, tbBiaoJD7, tbBiaoJD8, tbBiaoJD9, tbBiaoJD10 };
            var jianCells = new[,] {
                { bJian1_1, bJian1_2, bJian1_3, bJian1_4, bJian1_5, bJian1_6 }, { bJian2_1, bJian2_2, bJian2_3, bJian2_4, bJian2_5, bJian2_6 },
                { bJian3_1, bJian3_2, bJian3_3, bJian3_4, bJian3_5, bJian3_6 }, { bJian4_1, bJian4_2, bJian4_3, bJian4_4, bJian4_5, bJian4_6 },
                { bJian5_1, bJian5_2, bJian5_3, bJian5_4, bJian5_5, bJian5_6 }, { bJian6_1, bJian6_2, bJian6_3, bJian6_4, bJian6_5, bJian6_6 },
                { bJian7_1, bJian7_2, bJian7_3, bJian7_4, bJian7_5, bJian7_6 }, { bJian8_1, bJian8_2, bJian8_3, bJian8_4, bJian8_5, bJian8_6 },
                { bJian9_1, bJian9_2, bJian9_3, bJian9_4, bJian9_5, bJian9_6 }, { bJian10_1, bJian10_2, bJian10_3, bJian10_4, bJian10_5, bJian10_6 } };
            for (int row = 0; row < 10; row++)
            {
                normalRecord.Children.Add(At(Flat(jianPoints[row]), row + 1, 0));
                for (int column = 0; column < 6; column++) normalRecord.Children.Add(At(Cell(jianCells[row, column], new TextBox()), row + 1, column + 1));
            }
            Put(normalRecord, At(Cell(bJian11_1, Line(Cap("零点相对误差"), Box(tbJianLDXDWC, 80))), 11, 0, 3),
                At(Cell(bJian11_2, Line(Cap("零点偏移"), Box(tbJianLDPY, 80))), 11, 3, 2), At(Cell(bJian11_3, null), 11, 5, 2));
            Put(normalShow, certificate, standard, normalBottom, normalRecord);

            // Curve tab: capture, loading-rate points (tbForcePer/pv/Val<i> side by side) and the chart.
            cbCollectMode.Width = 90;
            foreach (TextBox box in new[] { tbForcepv0, tbForcepv1, tbForcepv2, tbForcepv3, tbForcepv4, tbForcepv5,
                tbForceVal0, tbForceVal1, tbForceVal2, tbForceVal3, tbForceVal4, tbForceVal5 }) box.IsReadOnly = true;
            loadingRateGroup.Orientation = Orientation.Horizontal;
            Put(loadingRateGroup,
                Put(new StackPanel(), Cap("比例点(%)"), Box(tbForcePer0, 80), Box(tbForcePer1, 80), Box(tbForcePer2, 80), Box(tbForcePer3, 80), Box(tbForcePer4, 80), Box(tbForcePer5, 80)),
                Put(new StackPanel(), Cap("力值"), Box(tbForcepv0, 80), Box(tbForcepv1, 80), Box(tbForcepv2, 80), Box(tbForcepv3, 80), Box(tbForcepv4, 80), Box(tbForcepv5, 80)),
                Put(new StackPanel(), Cap("加荷速率(/s)"), Box(tbForceVal0, 80), Box(tbForceVal1, 80), Box(tbForceVal2, 80), Box(tbForceVal3, 80), Box(tbForceVal4, 80), Box(tbForceVal5, 80)));
            plot.Height = 320;
            Put(curveBottom,
                Wrap(Btn(bBeginCaiji, Dark, "启动采集", lbStartCaiji), Cap("采集模式"), cbCollectMode, Cap("启动力值"), Box(tbAutoStartForce, 70),
                    Cap("结束力值"), Box(tbAutoEndForce, 70), Btn(bExportData, Dark, "导出数据")),
                Wrap(Btn(clearChartBorder, Dark, "清除曲线"), Btn(saveChartBorder, Blue, "保存图片"), Btn(allChartBorder, Blue, "全部曲线"),
                    Btn(zoomChartBorder, Blue, "区间曲线"), Cap("开始(s)"), Box(tbStartTime, 50), Cap("结束(s)"), Box(tbEndTime, 50)),
                Put(new DockPanel(), Docked(loadingRateGroup, Dock.Left), plot));
            curveBottom.Visibility = Visibility.Hidden;

            // Calibration tab: buttons, sensor data and the calibration table, where row r holds
            // point tbMainBiaoBDD<r> and cells bBiao<r>_1..4 (three readings and the average).
            tbMainSenorBDDS_0.Visibility = lbMainSenorBDDS.Visibility = Visibility.Hidden;
            Table(tableBiao, 11, Cap("标定点"), Cap("灵敏度1"), Cap("灵敏度2"), Cap("灵敏度3"), Cap("平均值"));
            var biaoPoints = new[] { tbMainBiaoBDD1, tbMainBiaoBDD2, tbMainBiaoBDD3, tbMainBiaoBDD4, tbMainBiaoBDD5, tbMainBiaoBDD6,
                tbMainBiaoBDD7, tbMainBiaoBDD8, tbMainBiaoBDD9, tbMainBiaoBDD10, tbMainBiaoBDD11 };
            var biaoCells = new[,] {
                { bBiao1_1, bBiao1_2, bBiao1_3, bBiao1_4 }, { bBiao2_1, bBiao2_2, bBiao2_3, bBiao2_4 }, { bBiao3_1, bBiao3_2, bBiao3_3, bBiao3_4 },
                { bBiao4_1, bBiao4_2, bBiao4_3, bBiao4_4 }, { bBiao5_1, bBiao5_2, bBiao5_3, bBiao5_4 }, { bBiao6_1, bBiao6_2, bBiao6_3, bBiao6_4 },
                { bBiao7_1, bBiao7_2, bBiao7_3, bBiao7_4 }, { bBiao8_1, bBiao8_2, bBiao8_3, bBiao8_4 }, { bBiao9_1, bBiao9_2, bBiao9_3, bBiao9_4 },
                { bBiao10_1, bBiao10_2, bBiao10_3, bBiao10_4 }, { bBiao11_1, bBiao11_2, bBiao11_3, bBiao11_4 } };
            var biaoValues = new[,] {
                { tbBiaoVal1_1, tbBiaoVal1_2, tbBiaoVal1_3, tbBiaoVal1_4 }, { tbBiaoVal2_1, tbBiaoVal2_2, tbBiaoVal2_3, tbBiaoVal2_4 },
                { tbBiaoVal3_1, tbBiaoVal3_2, tbBiaoVal3_3, tbBiaoVal3_4 }, { tbBiaoVal4_1, tbBiaoVal4_2, tbBiaoVal4_3, tbBiaoVal4_4 },
                { tbBiaoVal5_1, tbBiaoVal5_2, tbBiaoVal5_3, tbBiaoVal5_4 }, { tbBiaoVal6_1, tbBiaoVal6_2, tbBiaoVal6_3, tbBiaoVal6_4 },
                { tbBiaoVal7_1, tbBiaoVal7_2, tbBiaoVal7_3, tbBiaoVal7_4 }, { tbBiaoVal8_1, tbBiaoVal8_2, tbBiaoVal8_3, tbBiaoVal8_4 },
                { tbBiaoVal9_1, tbBiaoVal9_2, tbBiaoVal9_3, tbBiaoVal9_4 }, { tbBiaoVal10_1, tbBiaoVal10_2, tbBiaoVal10_3, tbBiaoVal10_4 },
                { tbBiaoVal11_1, tbBiaoVal11_2, tbBiaoVal11_3, tbBiaoVal11_4 } };
            for (int row = 0; row < 11; row++)
            {
                tableBiao.Children.Add(At(Flat(biaoPoints[row]), row + 1, 0));
                for (int column = 0; column < 4; column++) tableBiao.Children.Add(At(Cell(biaoCells[row, column], biaoValues[row, column]), row + 1, column + 1));
            }
            Put(lableShow,
                Line(Btn(bBeginBiao, Dark, "开始标定", lbStartBiaoDing), Btn(bBiaoBack, Dark, "返回"), Btn(bBiaoSave, Blue, "保存标定"),
                    Btn(bBiaoSetRecord, Green, "记录"), Btn(bExportBiaoXls, Green, "导出标定数据"), Btn(readBiaoFileBorder, Blue, "读取标定文件"),
                    Btn(readDeviceBiaoBorder, Blue, "读取设备标定")),
                Wrap(Cap("型号"), Box(tbMainSenorXH, 100), Cap("量程"), Box(tbMainSenorLC, 80), Cap("出厂编号"), Box(tbMainSenorBH, 100),
                    Cap("重力加速度"), Box(tbMainSenorZLXS, 70), Cap("单位"), bdMainUnitPanel, Opt(rbBiaooFX_Y, "BiaoFX", "压向"), Opt(rbBiaooFX_L, "BiaoFX", "拉向"),
                    Cap("标定点数"), Opt(rbgMainSenorBDDS_5, "MainSenorBDDS", "5"), Opt(rbgMainSenorBDDS_8, "MainSenorBDDS", "8"),
                    Opt(rbgMainSenorBDDS_0, "MainSenorBDDS", "自定义"), Box(tbMainSenorBDDS_0, 40), Cap("点", lbMainSenorBDDS), Cap("小数位"),
                    Opt(rbgSenorXSW_1, "MainSenorXSW", "1"), Opt(rbgSenorXSW_2, "MainSenorXSW", "2"), Opt(rbgSenorXSW_3, "MainSenorXSW", "3"), Opt(rbgSenorXSW_4, "MainSenorXSW", "4")),
                Wrap(Cap("压向系数A"), Box(tbMainSenorBDXSAY, 90), Cap("压向系数B"), Box(tbMainSenorBDXSBY, 90),
                    Cap("拉向系数A"), Box(tbMainSenorBDXSAL, 90), Cap("拉向系数B"), Box(tbMainSenorBDXSBL, 90)),
                tableBiao);
            rbBiaooFX_Y.IsChecked = true;
            lableShow.Background = Paint("#F5F7FA");
            lableShow.Visibility = Visibility.Hidden;

            // Settings tab: sample rate, filter and baud sent as "89:", read with "87:"; the stopwatch.
            baudSelCombox.Width = 100;
            timeCounter.IsReadOnly = true;
            timeCounter.Text = "请连接仪表";
            settingShow.Children.Add(Put(new StackPanel { Margin = new Thickness(8) },
                Line(Cap("采样率"), Opt(sampleHigh, "Sample", "高"), Opt(sampleMiddle, "Sample", "中"), Opt(sampleLow, "Sample", "低")),
                Line(Cap("滤波"), Opt(filter1, "Filter", "1"), Opt(filter2, "Filter", "2")),
                Line(Cap("波特率"), baudSelCombox, Btn(readSettingBorder, Green, "读取设置"), Btn(sendSettingBorder, Green, "发送设置")),
                Line(Cap("计时"), Box(timeCounter, 100), Btn(timerStartBorder, Green, "开始"), Btn(timerStopBorder, Green, "停止"), Btn(timerResetBorder, Green, "复位"))));
            settingShow.Background = Paint("#F5F7FA");
            settingShow.Visibility = Visibility.Hidden;

            // The tabs share the area under the live values; the label and setting tabs cover it.
            var tabs = new Grid();
            tabs.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            tabs.RowDefinitions.Add(new RowDefinition());
            Grid.SetRow(curveBottom, 1);
            Grid.SetRowSpan(lableShow, 2);
            Grid.SetRowSpan(settingShow, 2);
            Put(tabs, normalShow, curveBottom, lableShow, settingShow);

            // Device chooser: serial ports, Bluetooth devices (each a CheckBox, as in MainWindow.xaml),
            // baud and model for a serial connection.
            reSearchDeviceLabel.Content = "刷新设备";
            reSearchDeviceLabel.Foreground = Paint(Blue);
            reSearchDeviceLabel.Cursor = Cursors.Hand;
            lvSerials.DisplayMemberPath = "Port";
            var deviceCheck = new FrameworkElementFactory(typeof(CheckBox));
            deviceCheck.SetBinding(ContentControl.ContentProperty, new Binding("Name"));
            deviceCheck.SetBinding(TagProperty, new Binding("Id"));
            deviceCheck.SetBinding(ToggleButton.IsCheckedProperty, new Binding("IsCheck"));
            deviceCheck.AddHandler(ToggleButton.CheckedEvent, new RoutedEventHandler(lbDeviceCheck_Event));
            lvDevices.ItemTemplate = new DataTemplate { VisualTree = deviceCheck };
            foreach (string baud in new[] { "9600", "19200", "115200", "256000" }) baudSel.Items.Add(baud);
            baudSel.SelectedItem = "115200";
            baudSel.Width = 90;
            var models = Wrap(Cap("波特率"), baudSel);
            foreach (RadioButton model in new[] { rbgDeviceSel_Force, rbgDeviceSel_ForceA, rbgDeviceSel_ForceC, rbgDeviceSel_ForceSE, rbgDeviceSel_Force6,
                rbgDeviceSel_Force8, rbgDeviceSel_ForceE, rbgDeviceSel_ForceG, rbgDeviceSel_ForceK, rbgDeviceSel_ForceM, rbgDeviceSel_ForceP, rbgDeviceSel_ForceR,
                rbgDeviceSel_ForceAC, rbgDeviceSel_ForceT, rbgDeviceSel_ForceX, rbgDeviceSel_ForceV, rbgDeviceSel_SmartForce })
            {
                models.Children.Add(Opt(model, "DeviceSel", model.Name.Substring("rbgDeviceSel_".Length)));
            }
            deviceSelPanel.Child = models;
            var deviceLists = new Grid();
            deviceLists.ColumnDefinitions.Add(new ColumnDefinition());
            deviceLists.ColumnDefinitions.Add(new ColumnDefinition());
            deviceLists.RowDefinitions.Add(new RowDefinition());
            deviceLists.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Put(deviceLists, At(lvSerials, 0, 0), At(lvDevices, 0, 1), At(deviceSelPanel, 1, 0, 2));
            Overlay(loadCellChoose, 520, 420, Put(new DockPanel { Margin = new Thickness(8) }, Docked(reSearchDeviceLabel, Dock.Top),
                Docked(Line(Btn(bDeviceConnect, Blue, "连接"), Btn(bDeviceDisConnect, Dark, "断开")), Dock.Bottom), deviceLists));

            // Sensor chooser and editor.
            lvSenor.DisplayMemberPath = "Name";
            lvSenor.Width = 200;
            Overlay(sensorChoose, 720, 460, Put(new DockPanel { Margin = new Thickness(8) },
                Docked(Line(Btn(addSenorBorder, Blue, "新增传感器"), Btn(delSenorBorder, Dark, "删除传感器"), Btn(reSearchSenorBorder, Dark, "重新获取")), Dock.Top),
                Docked(lvSenor, Dock.Left),
                Put(new StackPanel { Margin = new Thickness(8, 0, 0, 0) },
                    Line(Btn(biaoSenorBorder, Blue, "标定传感器"), Btn(btnEditSenor, Dark, "编辑"), Btn(btnSaveSenor, Green, "保存")),
                    Wrap(Cap("型号"), Box(tbSenorXH, 150), Cap("量程"), Box(tbSenorLC, 150), Cap("出厂编号"), Box(tbSenorBH, 150),
                        Cap("生产厂家"), Box(tbSenorSCCJ, 150), Cap("证书号"), Box(tbSenorZSH, 150), Cap("技术指标"), Box(tbSenorJSZB, 150),
                        Cap("重力加速度"), Box(tbSenorZLXS, 150), Cap("证书有效日期"), Box(tbSenorZSYXRQ, 150)),
                    Line(Cap("小数位"), Opt(rbSenorXSW_1, "SenorXSW", "1"), Opt(rbSenorXSW_2, "SenorXSW", "2"), Opt(rbSenorXSW_3, "SenorXSW", "3"), Opt(rbSenorXSW_4, "SenorXSW", "4")),
                    Line(Cap("单位"), bdUnitPanel),
                    Wrap(Cap("压向系数A"), Box(tbSenorBDXSAY, 150), Cap("压向系数B"), Box(tbSenorBDXSBY, 150),
                        Cap("拉向系数A"), Box(tbSenorBDXSAL, 150), Cap("拉向系数B"), Box(tbSenorBDXSBL, 150)),
                    Btn(sensorChooseBorder, Blue, "确定"))));

            // Password and message boxes.
            txtPassword.Height = 26;
            var passwordButtons = Line(Btn(passwordOkBorder, Blue, "确定"), Btn(passwordCancelBorder, Dark, "取消"));
            passwordButtons.HorizontalAlignment = HorizontalAlignment.Right;
            Overlay(checkedPassword, 300, 150, Put(new StackPanel { Margin = new Thickness(10) }, Cap("请输入密码"), txtPassword, passwordButtons));
            msgText.HorizontalAlignment = HorizontalAlignment.Center;
            var msgOk = Btn(msgBoxOkBorder, Blue, "确定");
            msgOk.HorizontalAlignment = HorizontalAlignment.Center;
            Overlay(msgBox, 300, 140, Put(new StackPanel { Margin = new Thickness(10) }, msgText, msgOk));

            // The page: title bar, device bar, tab buttons, live values over the tabs, and the overlays.
            var page = new Grid { Background = Paint("#F5F7FA") };
            page.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            page.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            page.RowDefinitions.Add(new RowDefinition());
            page.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });
            page.ColumnDefinitions.Add(new ColumnDefinition());
            Put(page, At(titleBar, 0, 0, 2), At(deviceBar, 1, 0, 2), At(radioButtonSp, 2, 0),
                At(new ScrollViewer { Content = Put(new DockPanel(), Docked(normal, Dock.Top), tabs) }, 2, 1),
                loadCellChoose, sensorChoose, checkedPassword, msgBox);
            Content = page;
        }

        /// <summary>
        /// Hex colour strings turned into brushes by Paint; Btn takes one of them as the button
        /// face.
        /// </summary>
        private const string Dark = "#4D6077", Green = "#3AD450", Blue = "#3F53F3";

        /// <summary>
        /// Builds a new brush on each call; a string the converter cannot parse throws. "#80000000"
        /// in Overlay is ARGB with alpha 0x80, a half-transparent black.
        /// </summary>
        private static Brush Paint(string color) => (Brush)new BrushConverter().ConvertFromString(color);

        /// <summary>A caption, or the given named label with this text as its starting Content.</summary>
        private static Label Cap(string text, Label label = null)
        {
            // When a field label is passed, that same object is reused, so the field and the shown
            // caption stay one control.
            label = label ?? new Label();
            label.Content = text;
            label.VerticalAlignment = VerticalAlignment.Center;
            return label;
        }

        private static Label White(Label label)
        {
            label.Foreground = Brushes.White;
            return label;
        }

        /// <summary>A bordered button in the colour its MouseLeave handler restores, with a white caption.</summary>
        private static Border Btn(Border border, string color, string text, Label label = null)
        {
            // Replaces any existing Child, so calling Btn twice on a border keeps only the last
            // caption.
            border.Background = Paint(color);
            border.Margin = new Thickness(4);
            border.Cursor = Cursors.Hand;
            border.Child = White(Cap(text, label));
            return border;
        }

        private static RadioButton Opt(RadioButton button, string group, string text)
        {
            // Buttons with the same group string exclude each other even when they sit in
            // different panels; distinct strings keep groups apart.
            button.GroupName = group;
            button.Content = text;
            button.Margin = new Thickness(4);
            button.VerticalAlignment = VerticalAlignment.Center;
            return button;
        }

        private static TextBox Box(TextBox box, double width)
        {
            // Sets a fixed width, so long text scrolls inside the box instead of widening the row.
            box.Width = width;
            box.VerticalContentAlignment = VerticalAlignment.Center;
            return box;
        }

        private static TextBox Flat(TextBox box)
        {
            // Removes the frame because the surrounding table Border draws the cell lines.
            box.BorderThickness = new Thickness(0);
            box.VerticalContentAlignment = VerticalAlignment.Center;
            box.HorizontalContentAlignment = HorizontalAlignment.Center;
            return box;
        }

        private static T Put<T>(T panel, params UIElement[] items) where T : Panel
        {
            // Items are added in order, and later children in the same grid cell draw on top. An
            // element that already has a parent cannot be added again, and WPF throws if that
            // happens.
            foreach (UIElement item in items) panel.Children.Add(item);
            return panel;
        }

        /// <summary>
        /// Horizontal row of items, used for button rows and label-plus-box pairs.
        /// </summary>
        private static StackPanel Line(params UIElement[] items) => Put(new StackPanel { Orientation = Orientation.Horizontal }, items);

        /// <summary>
        /// Items wrap onto new lines when the area narrows, used for the long form rows.
        /// </summary>
        private static WrapPanel Wrap(params UIElement[] items) => Put(new WrapPanel(), items);

        private static T Docked<T>(T element, Dock side) where T : UIElement
        {
            // A DockPanel fills its last child by default, so callers add the undocked filler
            // (plot, tabs, deviceLists) last.
            DockPanel.SetDock(element, side);
            return element;
        }

        private static T At<T>(T element, int row, int column, int columnSpan = 1) where T : UIElement
        {
            // Only takes effect inside a Grid. For example, At(deviceSelPanel, 1, 0, 2) puts it in
            // row 1 across both columns.
            Grid.SetRow(element, row);
            Grid.SetColumn(element, column);
            Grid.SetColumnSpan(element, columnSpan);
            return element;
        }

        /// <summary>A record table: a header row of 28 px over rows of 26 px, one equal column per header.</summary>
        private static void Table(Grid grid, int rows, params Label[] headers)
        {
            grid.Background = Brushes.White;
            grid.Margin = new Thickness(4);
            // rows counts data rows only: Table(normalRecord, 11, seven headers) yields 12 row
            // definitions and 7 columns. Cells must then use a column index below the header
            // count.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(28) });
            for (int i = 0; i < rows; i++) grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(26) });
            for (int i = 0; i < headers.Length; i++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                grid.Children.Add(At(headers[i], 0, i));
            }
        }

        /// <summary>A table cell: a thin Border whose Child is the cell's TextBox (or its content).</summary>
        private static Border Cell(Border border, UIElement content)
        {
            border.BorderBrush = Paint("#CCCCCC");
            border.BorderThickness = new Thickness(0.5);
            // A TextBox is flattened to sit inside the frame; other content goes in as is, and
            // null leaves an empty framed cell.
            border.Child = content is TextBox box ? Flat(box) : content;
            return border;
        }

        /// <summary>An overlay over the whole page: a dimmed grid, hidden at first, with a white box in its middle.</summary>
        private static void Overlay(Grid grid, double width, double height, UIElement content)
        {
            // The non-null background makes the overlay catch clicks meant for the page beneath it
            // while it is visible.
            grid.Background = Paint("#80000000");
            grid.Visibility = Visibility.Hidden;
            // These spans match the page grid's 3 rows and 2 columns, so the overlay covers the
            // title bar too.
            Grid.SetRowSpan(grid, 3);
            Grid.SetColumnSpan(grid, 2);
            // With a fixed Width and Height and the default Stretch alignment, the white box sits
            // centred in the overlay.
            grid.Children.Add(new Border { Background = Brushes.White, Width = width, Height = height, CornerRadius = new CornerRadius(4), Child = content });
        }
    }
}
