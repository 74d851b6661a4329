using System.Drawing;
using System.Drawing.Drawing2D;
using System.Numerics;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using NPOI.HPSF;
using NPOI.HSSF.UserModel;
using NPOI.OpenXml4Net.OPC;
using NPOI.POIFS.FileSystem;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using ScottPlot;

namespace DaltaRen
{
    /// <summary>
    /// SmartForceWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SmartForceWindow : System.Windows.Controls.Page
    {
        /// <summary>
        /// Controls built by InitializeComponent. Several bordered buttons have no field and live
        /// only as locals there, so they can be reached only through the handlers wired to them.
        /// </summary>
        internal System.Windows.Controls.Label MainDeviceStatus;
        internal System.Windows.Controls.Label lbPower;
        internal System.Windows.Controls.Border mini;
        internal System.Windows.Controls.Image normalMini;
        internal System.Windows.Controls.Image mouseOverMini;
        internal System.Windows.Controls.Border close;
        internal System.Windows.Controls.Image normalClose;
        internal System.Windows.Controls.Image mouseOverClose;
        internal System.Windows.Controls.Label ConnectDeviceName;
        internal System.Windows.Controls.Label MainSenorBH;
        internal System.Windows.Controls.Label MainSenorXH;
        internal System.Windows.Controls.Label MainSenorLC;
        internal System.Windows.Controls.Label MainSenorJSZB;
        internal System.Windows.Controls.StackPanel radioButtonSp;
        internal System.Windows.Controls.RadioButton normalButton;
        internal System.Windows.Controls.RadioButton curveButton;
        internal System.Windows.Controls.RadioButton labelButton;
        internal System.Windows.Controls.RadioButton settingButton;
        internal System.Windows.Controls.Border normal;
        internal System.Windows.Controls.StackPanel spShiShi;
        internal System.Windows.Controls.Label lbMainSSZ;
        internal System.Windows.Controls.Label lbRealVal;
        internal System.Windows.Controls.Label lbRealUnit;
        internal System.Windows.Controls.StackPanel spFengZhi;
        internal System.Windows.Controls.Label lbRealMaxVal;
        internal System.Windows.Controls.Label lbRealMaxValUnit;
        internal System.Windows.Controls.StackPanel spLMD;
        internal System.Windows.Controls.Label lbRealLMD;
        internal System.Windows.Controls.Border bZLJSD;
        internal System.Windows.Controls.TextBox tbMainZLXS;
        internal System.Windows.Controls.StackPanel SUnit;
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
        internal System.Windows.Controls.ComboBox CBCGCCYJ;
        internal System.Windows.Controls.TextBox tbCGCCDD;
        internal System.Windows.Controls.TextBox tbCGWD;
        internal System.Windows.Controls.TextBox tbCGSD;
        internal System.Windows.Controls.RadioButton rbMainInfoJDXZ_JD;
        internal System.Windows.Controls.RadioButton rbMainInfoJDXZ_XZ;
        internal System.Windows.Controls.RadioButton rbgMainInfoBDDS_5;
        internal System.Windows.Controls.RadioButton rbgMainInfoBDDS_8;
        internal System.Windows.Controls.RadioButton rbgMainInfoBDDS_10;
        internal System.Windows.Controls.RadioButton rbgMainInfoBDDS_0;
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
        internal System.Windows.Controls.Label lbStartJianDing;
        internal System.Windows.Controls.Border bJianDingBack;
        internal System.Windows.Controls.Border bJianReord;
        internal System.Windows.Controls.RadioButton rbJianXSW_1;
        internal System.Windows.Controls.RadioButton rbJianXSW_2;
        internal System.Windows.Controls.RadioButton rbMainSenorFX_Y;
        internal System.Windows.Controls.RadioButton rbMainSenorFX_L;
        internal System.Windows.Controls.Border bClearJianDingData;
        internal System.Windows.Controls.Label lbClearJianDingData;
        internal System.Windows.Controls.Grid normalRecord;
        internal System.Windows.Controls.Label lbTbUnit;
        /// <summary>
        /// One entry box per verification row. There are ten rows, matching bJian1 to bJian10.
        /// </summary>
        internal System.Windows.Controls.TextBox tbBiaoJD1, tbBiaoJD2, tbBiaoJD3, tbBiaoJD4, tbBiaoJD5, tbBiaoJD6, tbBiaoJD7, tbBiaoJD8, tbBiaoJD9, tbBiaoJD10;
        /// <summary>
        /// Verification grid cells, named bJian&lt;row&gt;_&lt;column&gt;. Rows 1 to 10 have six
        /// cells each. Row 11 has only three, and those sit next to tbJianLDXDWC and tbJianLDPY,
        /// not next to a tbBiaoJD box.
        /// </summary>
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
        internal System.Windows.Controls.Border bJian11_1, bJian11_2, bJian11_3;
        internal System.Windows.Controls.TextBox tbJianLDXDWC;
        internal System.Windows.Controls.TextBox tbJianLDPY;
        internal System.Windows.Controls.StackPanel curveBottom;
        internal System.Windows.Controls.Border bBeginCaiji;
        internal System.Windows.Controls.Label lbStartCaiji;
        internal System.Windows.Controls.ComboBox cbCollectMode;
        internal System.Windows.Controls.TextBox tbAutoStartForce;
        internal System.Windows.Controls.TextBox tbAutoEndForce;
        internal System.Windows.Controls.Border bExportData;
        internal System.Windows.Controls.StackPanel loadingRateGroup;
        /// <summary>
        /// Six loading-rate rows, indexed 0 to 5. Each row has a value in tbForcePer, tbForcepv and
        /// tbForceVal, and the same index means the same row in all three.
        /// </summary>
        internal System.Windows.Controls.TextBox tbForcePer0, tbForcePer1, tbForcePer2, tbForcePer3, tbForcePer4, tbForcePer5;
        internal System.Windows.Controls.TextBox tbForcepv0, tbForcepv1, tbForcepv2, tbForcepv3, tbForcepv4, tbForcepv5;
        internal System.Windows.Controls.TextBox tbForceVal0, tbForceVal1, tbForceVal2, tbForceVal3, tbForceVal4, tbForceVal5;
        internal ScottPlot.WpfPlot plot;
        internal System.Windows.Controls.TextBox tbStartTime;
        internal System.Windows.Controls.TextBox tbEndTime;
        internal System.Windows.Controls.StackPanel lableShow;
        internal System.Windows.Controls.Border bBeginBiao;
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
        internal System.Windows.Controls.RadioButton rbgMainSenorBDDS_5;
        internal System.Windows.Controls.RadioButton rbgMainSenorBDDS_8;
        internal System.Windows.Controls.RadioButton rbgMainSenorBDDS_0;
        internal System.Windows.Controls.TextBox tbMainSenorBDDS_0;
        internal System.Windows.Controls.Label lbMainSenorBDDS;
        /// <summary>
        /// This group has four decimal-place options. The verification page's rbJianXSW group has
        /// only two.
        /// </summary>
        internal System.Windows.Controls.RadioButton rbgSenorXSW_1, rbgSenorXSW_2, rbgSenorXSW_3, rbgSenorXSW_4;
        internal System.Windows.Controls.TextBox tbMainSenorBDXSAY, tbMainSenorBDXSBY, tbMainSenorBDXSAL, tbMainSenorBDXSBL;
        internal System.Windows.Controls.Grid tableBiao;
        /// <summary>
        /// One entry box per calibration row, 1 to 11. These line up with the row number in
        /// bBiao&lt;row&gt;_&lt;column&gt; and tbBiaoVal&lt;row&gt;_&lt;column&gt;.
        /// </summary>
        internal System.Windows.Controls.TextBox tbMainBiaoBDD1, tbMainBiaoBDD2, tbMainBiaoBDD3, tbMainBiaoBDD4, tbMainBiaoBDD5, tbMainBiaoBDD6;
        internal System.Windows.Controls.TextBox tbMainBiaoBDD7, tbMainBiaoBDD8, tbMainBiaoBDD9, tbMainBiaoBDD10, tbMainBiaoBDD11;
        /// <summary>
        /// Calibration grid of 11 rows by 4 columns. Each bBiao cell has a matching tbBiaoVal box
        /// with the same row and column numbers.
        /// </summary>
        internal System.Windows.Controls.Border bBiao1_1, bBiao2_1, bBiao3_1, bBiao4_1, bBiao5_1, bBiao6_1, bBiao7_1, bBiao8_1, bBiao9_1, bBiao10_1, bBiao11_1;
        internal System.Windows.Controls.Border bBiao1_2, bBiao2_2, bBiao3_2, bBiao4_2, bBiao5_2, bBiao6_2, bBiao7_2, bBiao8_2, bBiao9_2, bBiao10_2, bBiao11_2;
        internal System.Windows.Controls.Border bBiao1_3, bBiao2_3, bBiao3_3, bBiao4_3, bBiao5_3, bBiao6_3, bBiao7_3, bBiao8_3, bBiao9_3, bBiao10_3, bBiao11_3;
        internal System.Windows.Controls.Border bBiao1_4, bBiao2_4, bBiao3_4, bBiao4_4, bBiao5_4, bBiao6_4, bBiao7_4, bBiao8_4, bBiao9_4, bBiao10_4, bBiao11_4;
        internal System.Windows.Controls.TextBox tbBiaoVal1_1, tbBiaoVal2_1, tbBiaoVal3_1, tbBiaoVal4_1, tbBiaoVal5_1, tbBiaoVal6_1, tbBiaoVal7_1, tbBiaoVal8_1, tbBiaoVal9_1, tbBiaoVal10_1, tbBiaoVal11_1;
        internal System.Windows.Controls.TextBox tbBiaoVal1_2, tbBiaoVal2_2, tbBiaoVal3_2, tbBiaoVal4_2, tbBiaoVal5_2, tbBiaoVal6_2, tbBiaoVal7_2, tbBiaoVal8_2, tbBiaoVal9_2, tbBiaoVal10_2, tbBiaoVal11_2;
        internal System.Windows.Controls.TextBox tbBiaoVal1_3, tbBiaoVal2_3, tbBiaoVal3_3, tbBiaoVal4_3, tbBiaoVal5_3, tbBiaoVal6_3, tbBiaoVal7_3, tbBiaoVal8_3, tbBiaoVal9_3, tbBiaoVal10_3, tbBiaoVal11_3;
        internal System.Windows.Controls.TextBox tbBiaoVal1_4, tbBiaoVal2_4, tbBiaoVal3_4, tbBiaoVal4_4, tbBiaoVal5_4, tbBiaoVal6_4, tbBiaoVal7_4, tbBiaoVal8_4, tbBiaoVal9_4, tbBiaoVal10_4, tbBiaoVal11_4;
        internal System.Windows.Controls.Grid settingShow;
        internal System.Windows.Controls.RadioButton sampleHigh;
        internal System.Windows.Controls.RadioButton sampleMiddle;
        internal System.Windows.Controls.RadioButton sampleLow;
        internal System.Windows.Controls.RadioButton filter1;
        internal System.Windows.Controls.RadioButton filter2;
        internal System.Windows.Controls.ComboBox baudSelCombox;
        internal System.Windows.Controls.TextBox timeCounter;
        internal System.Windows.Controls.Grid loadCellChoose;
        internal System.Windows.Controls.ListView lvSerials;
        internal System.Windows.Controls.ListView lvDevices;
        internal System.Windows.Controls.Border bDeviceConnect;
        internal System.Windows.Controls.Border bDeviceDisConnect;
        internal System.Windows.Controls.Border deviceSelPanel;
        internal System.Windows.Controls.ComboBox baudSel;
        /// <summary>
        /// Seventeen device-type options. All of them share RbgDeviceSel_Checked, so that handler
        /// must work out which button fired from its sender.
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
        internal System.Windows.Controls.ListView lvSenor;
        internal System.Windows.Controls.Border btnEditSenor;
        internal System.Windows.Controls.Border btnSaveSenor;
        internal System.Windows.Controls.TextBox tbSenorXH;
        internal System.Windows.Controls.TextBox tbSenorLC;
        internal System.Windows.Controls.TextBox tbSenorBH;
        internal System.Windows.Controls.TextBox tbSenorSCCJ;
        internal System.Windows.Controls.TextBox tbSenorZSH;
        internal System.Windows.Controls.TextBox tbSenorJSZB;
        internal System.Windows.Controls.TextBox tbSenorZLXS;
        internal System.Windows.Controls.TextBox tbSenorZSYXRQ;
        /// <summary>
        /// Sensor-editor counterparts of the rbgSenorXSW and tbMainSenorBDXS controls. The editor
        /// and the calibration page each keep their own copies of these fields.
        /// </summary>
        internal System.Windows.Controls.RadioButton rbSenorXSW_1, rbSenorXSW_2, rbSenorXSW_3, rbSenorXSW_4;
        internal System.Windows.Controls.WrapPanel bdUnitPanel;
        internal System.Windows.Controls.TextBox tbSenorBDXSAY, tbSenorBDXSBY, tbSenorBDXSAL, tbSenorBDXSBL;
        internal System.Windows.Controls.Grid checkedPassword;
        internal System.Windows.Controls.PasswordBox txtPassword;
        internal System.Windows.Controls.Grid msgBox;
        internal System.Windows.Controls.Label msgText;

        /// <summary>
        /// Creates every named control and hooks its event handlers in code. It does not set
        /// layout, text or parents, so nothing here places a control on screen or sets its starting
        /// state. Handlers attached here run for the life of the page, because none are ever
        /// removed.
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
            tbMainInfoBDDS_0.TextInput += tb_PreviewTextInput;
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
            tbMainSenorBDDS_0.TextInput += tb_PreviewTextInput;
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
        }
    }
}
