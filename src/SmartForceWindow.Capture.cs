/*
 * Event handlers for the force-measurement window cover calibration tables, device connection,
 * text-box input checks and the timed capture of force samples. A capture begins in
 * bBeginCaiji_MouseDown, which first calls updateMeasuringRange to turn the start force, end force
 * and six percentages into six target forces in rangeList. It then clears allData, sets
 * collectState and sends the start command. Stopping goes through endCaiji, which sends the stop
 * command, plots allData and calls analyseData to estimate loading rates between the targets. The
 * allData list, rangeList, collectState and the shared Chart are read across these handlers, so
 * capture, zoom, export and analysis all see the same samples.
 */
using System;
using Windows.Devices.Enumeration;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.HumanInterfaceDevice;
using DaltaRen.Model;
// bluetooth
using Windows.Foundation;
using Windows.Storage.Streams;
using System.Text.RegularExpressions;
using System.IO;
using Windows.Devices.Usb;
using System.IO.Ports;
using static System.Net.Mime.MediaTypeNames;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using Label = System.Windows.Controls.Label;
using Point = System.Windows.Point;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.XSSF.Streaming;
using Cell = NPOI.HSSF.UserModel.HSSFCell;
using Grid = System.Windows.Controls.Grid;
using ScottPlot;
using ScottPlot.Plottables;
using System.Linq;
using Microsoft.Win32;

namespace DaltaRen
{
    /// <summary>
    /// SmartForceWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SmartForceWindow
    {
        #region 校定表
        /// <summary>
        /// Clears every cell of the record grid after the user confirms. Cells are Borders named
        /// "bJian{row}_{column}" with rows 1–10 and columns 1–6. GetBiaoTextBox takes the text box
        /// out of each Border, and cells whose Border or text box cannot be found are skipped.
        /// </summary>
        private void bClearJianDingData_MouseDown(object sender, MouseButtonEventArgs e)
        {
            MessageBoxResult result = MessageBox.Show("确定清空表格吗？", "提示", MessageBoxButton.OKCancel, MessageBoxImage.Question);
            if (result == MessageBoxResult.OK)
            {
                for (int i = 1; i <= 6; i++)
                {
                    for (int j = 1; j <= 10; j++)
                    {
                        var border = UIHelper.FindChild<Border>(normalRecord, "bJian" + j + "_" + i);
                        if (border != null)
                        {
                            TextBox textBox = GetBiaoTextBox(border);
                            if (textBox != null)
                            {
                                textBox.Text = "";
                            }
                        }
                    }
                }
            }
            else
            {
                return;
            }
        }
        /// <summary>
        /// Rebuilds the record table with the capacity and the typed custom point count. Any edit
        /// to either box redraws the table at once.
        /// </summary>
        private void tbMainInfoBDDS_0_TextChanged(object sender, TextChangedEventArgs e)
        {
            int cglc = StringHelper.toInt(tbCGLC.Text);
            int bdds = StringHelper.toInt(tbMainInfoBDDS_0.Text);
            createJianTable(cglc, bdds);
        }
        /// <summary>
        /// Also called with null arguments from tbCGYQMC_TextChanged, so it must not use sender or
        /// e. Nothing happens while the capacity box is empty. The custom choice shows its count
        /// box and label, and only rebuilds the table once a count has been typed. The preset
        /// buttons pass fixed counts of 5, 8 or 10. The empty catch discards any exception raised
        /// while parsing or building the table.
        /// </summary>
        private void rbgMainInfoBDDS_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (tbCGLC.Text == "")
                {
                    return;
                }
                int cglc = StringHelper.toInt(tbCGLC.Text);
                if (rbgMainInfoBDDS_0.IsChecked.Value)
                {
                    tbMainInfoBDDS_0.Visibility = Visibility.Visible;
                    lbMainInfoBDDS.Visibility = Visibility.Visible;
                    if (tbMainInfoBDDS_0.Text != "")
                    {
                        createJianTable(cglc, StringHelper.toInt(tbMainInfoBDDS_0.Text));
                    }
                }
                else if (rbgMainInfoBDDS_5.IsChecked.Value)
                {
                    createJianTable(cglc, 5);
                }
                else if (rbgMainInfoBDDS_8.IsChecked.Value)
                {
                    createJianTable(cglc, 8);
                }
                else if (rbgMainInfoBDDS_10.IsChecked.Value)
                {
                    createJianTable(cglc, 10);
                }
            }
            catch { }
        }
        #endregion
        #region 通信事件
        private void btnReSearchSenorEvent(object sender, MouseButtonEventArgs e)
        {
            getSenors();
        }
        /// <summary>
        /// Resets the connection state before disconnecting, then clears the status display and
        /// starts the Bluetooth service again so that devices can be found anew.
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
        /// Refreshes the serial port list and restarts the Bluetooth device watcher; the
        /// null-conditional call skips the watcher when no Bluetooth service exists.
        /// </summary>
        private void reSearchDeviceEvent(object sender, MouseButtonEventArgs e)
        {
            initSerialList();
            bluetoothLeService?.IninDeviceWatcher();
        }
        #endregion                      
        #region 设备基础信息
        private void tbCGYQMC_TextChanged(object sender, TextChangedEventArgs e)
        {
            rbgMainInfoBDDS_Checked(null, null);
        }
        #endregion
        #region 传感器信息
        /// <summary>
        /// Clears the capacity box when its text is not numeric and puts the caret back at the
        /// start. It then reapplies the sensor point-count choice so the table follows the new
        /// capacity.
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
        #endregion
        #region 视图
        /// <summary>
        /// Empties the chart and redraws the plot; allData is not touched, so the full capture can
        /// still be drawn again.
        /// </summary>
        private void ClearChartDataEvent(object sender, MouseButtonEventArgs e)
        {
            Chart.clearData();
            plot.Refresh();
        }
        private void SaveChartPNGEvent(object sender, MouseButtonEventArgs e)
        {
            Chart.saveImage();
        }
        #endregion
        #region 标定表
        /// <summary>
        /// Loads a calibration sheet from Excel into the sensor fields and the eleven-row table.
        /// Multiselect is enabled, but only dialog.FileName, the first selected file, is opened.
        /// </summary>
        private void bReadBiaoFileEvent(object sender, MouseButtonEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Multiselect = true;
            dialog.Title = "请选择文件";
            dialog.Filter = "Excel(*.xls)|*.xls|Excel(*.xlsx)|*.xlsx";
            if (dialog.ShowDialog() == true)
            {
                List<BDData> biaoList = new List<BDData>();
                IWorkbook workbook = null;
                using (FileStream fs = new FileStream(dialog.FileName, FileMode.Open, FileAccess.Read))
                {
                    // Only a name ending in .xlsx (in any letter case) uses the XSSF reader; every
                    // other name goes to the .xls reader. The workbook is built inside the using
                    // block, so the file is closed before any cell is read.
                    if (dialog.FileName.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase))
                    {
                        workbook = new XSSFWorkbook(fs);
                    }
                    else
                    {
                        workbook = new HSSFWorkbook(fs);
                    }
                }
                // The fixed layout is: model at (1,1), capacity at (2,1), serial at (1,4), unit at
                // (3,1), decimal places at (3,4), and table rows 6–16. A missing row or cell
                // throws.
                ISheet sheet = workbook.GetSheetAt(0);
                tbMainSenorXH.Text = sheet.GetRow(1).GetCell(1).ToString();
                tbMainSenorLC.Text = sheet.GetRow(2).GetCell(1).ToString();
                tbMainSenorBH.Text = sheet.GetRow(1).GetCell(4).ToString();
                string unit = sheet.GetRow(3).GetCell(1).ToString();
                UnitHelper.checkUnitButton(bdMainUnitPanel, unit);
                string xsw = sheet.GetRow(3).GetCell(4).ToString();
                // Decimal-place values other than "1" to "4" leave the current radio choice
                // unchanged.
                if (xsw == "1")
                {
                    rbgSenorXSW_1.IsChecked = true;
                }
                else if (xsw == "2")
                {
                    rbgSenorXSW_2.IsChecked = true;
                }
                else if (xsw == "3")
                {
                    rbgSenorXSW_3.IsChecked = true;
                }
                else if (xsw == "4")
                {
                    rbgSenorXSW_4.IsChecked = true;
                }
                // The eleven rows are read, matching the eleven table rows in the window.
                for (int i = 6; i < 17; i++)
                {
                    BDData data = new BDData();
                    // The null-conditional chain turns a missing row or cell into an empty string,
                    // so a short sheet blanks the remaining table cells instead of throwing.
                    data.BDD = sheet.GetRow(i)?.GetCell(0)?.ToString() ?? "";
                    data.YQSZ1 = sheet.GetRow(i)?.GetCell(1)?.ToString() ?? "";
                    data.YQSZ2 = sheet.GetRow(i)?.GetCell(2)?.ToString() ?? "";
                    data.YQSZ3 = sheet.GetRow(i)?.GetCell(3)?.ToString() ?? "";
                    data.JPZ = sheet.GetRow(i)?.GetCell(4)?.ToString() ?? "";
                    biaoList.Add(data);
                }
                for (int i = 0; i < biaoList.Count; i++)
                {
                    int index = i + 1;
                    // Row text boxes are named "tbMainBiaoBDD{n}". Column cells are Borders named
                    // "bBiao{n}_{c}" with c from 1 to 4, and each holds a TextBox as its Child.
                    TextBox tbBDD = UIHelper.FindChild<TextBox>(tableBiao, "tbMainBiaoBDD" + index);
                    if (tbBDD != null)
                    {
                        tbBDD.Text = biaoList[i].BDD;
                    }
                    Border border = UIHelper.FindChild<Border>(tableBiao, "bBiao" + index + "_" + 1);
                    TextBox textBox = border.Child as TextBox;
                    textBox.Text = biaoList[i].YQSZ1;
                    border = UIHelper.FindChild<Border>(tableBiao, "bBiao" + index + "_" + 2);
                    textBox = border.Child as TextBox;
                    textBox.Text = biaoList[i].YQSZ2;
                    border = UIHelper.FindChild<Border>(tableBiao, "bBiao" + index + "_" + 3);
                    textBox = border.Child as TextBox;
                    textBox.Text = biaoList[i].YQSZ3;
                    border = UIHelper.FindChild<Border>(tableBiao, "bBiao" + index + "_" + 4);
                    textBox = border.Child as TextBox;
                    textBox.Text = biaoList[i].JPZ;
                }
            }
        }
        /// <summary>
        /// Parses a '+'-separated list of alternating B and K values into calibration rows and
        /// writes them to the table. A leading row with B = 0 and K = 0 is always added first. Each
        /// following pair of items becomes one row, and a trailing unpaired item is dropped.
        /// </summary>
        private void KstringToData(string kstring)
        {
            string[] items = kstring.Split('+');
            int count = 0;
            List<BDData> biaoList = new List<BDData>();
            BDData data = new BDData();
            data.B = 0;
            data.K = 0;
            biaoList.Add(data);
            data = new BDData();
            for (int i = 0; i < items.Length; i++)
            {
                count++;
                // count alternates between 1 and 2: the first item of a pair sets B, and the
                // second sets K, stores the row and starts a new one.
                if (count == 1)
                {
                    data.B = StringHelper.toDecimalKeXue(items[i]);
                }
                if (count == 2)
                {
                    data.K = StringHelper.toDecimalKeXue(items[i]);
                    biaoList.Add(data);
                    data = new BDData();
                    count = 0;
                }
            }
            // Each BDD is the previous BDD plus the rise in B times this row's K. For
            // "100+0.5+300+0.4" the rows are (0,0), (100,0.5) and (300,0.4), giving BDD values 0,
            // (100−0)×0.5+0 = 50 and (300−100)×0.4+50 = 130.
            for (int i = 0; i < biaoList.Count; i++)
            {
                if (i == 0)
                {
                    biaoList[i].BDD = (biaoList[i].B * biaoList[i].K).ToString();
                }
                else
                {
                    biaoList[i].BDD = ((biaoList[i].B - biaoList[i - 1].B) * biaoList[i].K + StringHelper.toDecimal(biaoList[i - 1].BDD, -1)).ToString();
                }
            }
            // 清空表格
            for (int i = 0; i < 11; i++)
            {
                int index = i + 1;
                TextBox tbBDD = UIHelper.FindChild<TextBox>(tableBiao, "tbMainBiaoBDD" + index);
                if (tbBDD != null)
                {
                    tbBDD.Text = "";
                }
                Border border = UIHelper.FindChild<Border>(tableBiao, "bBiao" + index + "_" + 1);
                TextBox textBox = border.Child as TextBox;
                textBox.Text = "";
                border = UIHelper.FindChild<Border>(tableBiao, "bBiao" + index + "_" + 2);
                textBox = border.Child as TextBox;
                textBox.Text = "";
                border = UIHelper.FindChild<Border>(tableBiao, "bBiao" + index + "_" + 3);
                textBox = border.Child as TextBox;
                textBox.Text = "";
                border = UIHelper.FindChild<Border>(tableBiao, "bBiao" + index + "_" + 4);
                textBox = border.Child as TextBox;
                textBox.Text = "";
            }
            // The zero row lands in table row 1, so n pairs fill rows 1 to n+1. Column 4 shows B
            // multiplied by the device ratio and rounded to the device's data-bit count of
            // decimals.
            for (int i = 0; i < biaoList.Count; i++)
            {
                int index = i + 1;
                TextBox tbBDD = UIHelper.FindChild<TextBox>(tableBiao, "tbMainBiaoBDD" + index);
                if (tbBDD != null)
                {
                    tbBDD.Text = StringHelper.toStringByDouble(StringHelper.toDouble(biaoList[i].BDD, 2), -1);
                }
                Border border = UIHelper.FindChild<Border>(tableBiao, "bBiao" + index + "_" + 4);
                TextBox textBox = border.Child as TextBox;
                decimal jpz = biaoList[i].B * Convert.ToDecimal(DeviceHelper.getDeviceRatio());
                textBox.Text = StringHelper.toStringByDouble(StringHelper.toDouble(jpz, DeviceHelper.getDeviceDataBit()), DeviceHelper.getDeviceDataBit());
            }
        }
        /// <summary>
        /// Without a selected sensor nothing happens. Otherwise readDeviceCfg is set to 1 and the
        /// request for the sensor's table is sent with the sensor's Id.
        /// </summary>
        private void bReadDeviceBiaoEvent(object sender, MouseButtonEventArgs e)
        {
            if (selectSenor != null)
            {
                readDeviceCfg = 1;
                deviceControlHelper.GetSensorRATCmd(selectSenor.Id);
            }
        }
        #endregion
        #region 输入校验
        /// <summary>
        /// Each of these input checks blanks its box when the text fails the word-or-number or
        /// numeric test and moves the caret to the start. They do not restore the previous valid
        /// text.
        /// </summary>
        private void TbSenorXH_TextChanged(object sender, TextChangedEventArgs e)
        {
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
        /// <summary>
        /// Takes the checked radio button's content text as the serial connection's device name; a
        /// sender that is not a RadioButton would fail here.
        /// </summary>
        private void RbgDeviceSel_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton rb = sender as RadioButton;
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
        /// Only warns when the gravity factor is empty or exactly "0". Focus and text are left as
        /// they are, so "0.0" passes without a warning.
        /// </summary>
        private void ZLXS_lostFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            if (tb.Text == "" || tb.Text == "0")
            {
                MessageBox.Show("重力加速度不能为0或者空");
            }
        }
        #endregion
        #region 窗口
        private void close_MouseLeave(object sender, MouseEventArgs e)
        {
            mouseOverClose.Visibility = Visibility.Hidden;
        }
        private void mini_MouseLeave(object sender, MouseEventArgs e)
        {
            mouseOverMini.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Shows the in-window message panel; MsgBoxOk hides it again.
        /// </summary>
        private void showMsg(string str)
        {
            msgText.Content = str;
            msgBox.Visibility = Visibility.Visible;
        }
        #endregion
        #region 量程设置
        /// <summary>
        /// Plots samples from stPack up to but not including endPack. An endPack past the end of
        /// allData draws nothing and leaves the chart as it was. Points are added with the two
        /// flags false, and the axes are fitted and the plot refreshed once after the loop.
        /// </summary>
        private void drawAllData(int stPack, int endPack)//绘制xx到xx
        {
            if (endPack > allData.Count) return;
            Chart.clearData();
            for (int i = stPack; i < endPack; i++)
            {                
                Chart.addData(allData[i].data, allData[i].dt, false,false);
            }
            Chart.updateAxisAuto();
            plot.Refresh();            

        }
        /// <summary>
        /// Fills rangeList with six target forces and returns false, with a message, when any
        /// needed box is empty. Each target is start + (end − start) × percent / 100. For example,
        /// start 100, end 1100 and 20% give 100 + 1000 × 0.2 = 300.
        /// </summary>
        private Boolean updateMeasuringRange()
        {
            if(string.IsNullOrEmpty(tbAutoEndForce.Text)||string.IsNullOrEmpty(tbAutoStartForce.Text))
            {
                showMsg("启动或结束力值为空，请先确定起始范围！");
                return false;
            }
            if(string.IsNullOrEmpty(tbForcePer0.Text)||string.IsNullOrEmpty(tbForcePer1.Text)||string.IsNullOrEmpty(tbForcePer2.Text)||string.IsNullOrEmpty(tbForcePer3.Text)
                ||string.IsNullOrEmpty(tbForcePer4.Text)||string.IsNullOrEmpty(tbForcePer5.Text))
            {
                showMsg("比例点不能为空，请先确定好比例点！");
                return false;
            }
            double range=StringHelper.toDouble(tbAutoEndForce.Text,-1)-StringHelper.toDouble(tbAutoStartForce.Text, -1);
            rangeList.Clear();
            for (int i = 0; i < 6; i++)
            {
                // The percentage boxes are found by the names "tbForcePer0" to "tbForcePer5", so
                // their order sets the order of rangeList.
                var tb=UIHelper.FindChild<TextBox>(loadingRateGroup,"tbForcePer"+i);
                double per = StringHelper.toDouble(tb.Text, -1);
                rangeList.Add(range * per / 100.0+StringHelper.toDouble(tbAutoStartForce.Text, -1));
            }
            return true;

        }
        /// <summary>
        /// For each of the six targets, finds the sample nearest to it by absolute force
        /// difference. The sample counts only if it is closer than 5% of the range; a range of 1000
        /// gives a tolerance of 50. Once one target fails, every later box shows "err" without a
        /// search. With an empty allData the first box is left untouched and all later boxes show
        /// "err".
        /// </summary>
        private void analyseData()
        {
            double range = StringHelper.toDouble(tbAutoEndForce.Text, -1) - StringHelper.toDouble(tbAutoStartForce.Text, -1);
            List<packData> analysedData = new List<packData>();
            bool isFindAll = true;
            for (int i = 0; i < 6; i++)
            {
                if (isFindAll)
                {
                    double minDistance = Double.MaxValue;
                    packData nearestPack = new packData();
                    bool isFind = false;
                    for (int j = 0; j < allData.Count; j++)
                    {
                        if (Math.Abs(allData[j].data - rangeList[i]) < minDistance)
                        {
                            minDistance = Math.Abs(allData[j].data - rangeList[i]);
                            nearestPack = allData[j];
                            isFind = true;
                        }
                    }
                    var tb = UIHelper.FindChild<TextBox>(loadingRateGroup, "tbForceVal" + i);
                    if (isFind)
                    {
                        double delta = range * 0.05;
                        if (minDistance < delta)
                        {
                            // analysedData gains one entry per accepted target and stops growing
                            // after the first failure, so index i always matches target i here.
                            analysedData.Add(nearestPack);
                            if (i > 0)
                            {
                                // Rate is the force change per second between this match and the
                                // previous one. For example, 300 then 500 with 400 ms between them
                                // gives 200 × 1000 / 400 = 500. The first target has no
                                // predecessor, so its box is not written.
                                double rate = (analysedData[i].data - analysedData[i - 1].data) * 1000.0 / (analysedData[i].dt - analysedData[i - 1].dt).TotalMilliseconds;
                                tb.Text = StringHelper.toStringByDouble(rate, 1);
                            }
                        }
                        else
                        {
                            tb.Text = "err";
                            isFind = false;
                        }
                    }
                    isFindAll = isFind;
                }
                else
                {
                    var tb = UIHelper.FindChild<TextBox>(loadingRateGroup, "tbForceVal" + i);
                    tb.Text = "err";
                }                
            }
            

        }
        /// <summary>
        /// Replaces every sample value with an even ramp from 0 up to just below the range while
        /// keeping the original timestamps. With range 1000 and 4 samples the values become 0, 250,
        /// 500 and 750.
        /// </summary>
        private void simData()
        {
            // 模拟数据
            double range = StringHelper.toDouble(tbAutoEndForce.Text, -1) - StringHelper.toDouble(tbAutoStartForce.Text, -1);
            double avgV = range / allData.Count;
            for (int i = 0; i < allData.Count; i++)
            {
                packData pack = new packData();
                pack.data = i * avgV;
                pack.dt = allData[i].dt;
                allData[i] = pack;
            }
        }
        /// <summary>
        /// The stop command is awaited before the state returns to 0, and only then is the full
        /// capture drawn and analysed.
        /// </summary>
        private async void endCaiji()
        {
            await deviceControlHelper.StopCaijiMessage();
            lbStartCaiji.Content = "启动采集";            
            collectState = 0;
            drawAllData(0, allData.Count);
            analyseData();
        }
        /// <summary>
        /// With collectMode 1 a press moves between three states: 0 → 2 (waiting), 2 → 0 (cancel
        /// wait) and 1 → stop. In any other mode, state 1 stops and every other state starts
        /// straight into state 1. A start only happens when updateMeasuringRange accepts the
        /// inputs.
        /// </summary>
        private async void bBeginCaiji_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (collectMode == 1)
            {
                if (collectState == 0)//可开始测试
                {
                    if (updateMeasuringRange())
                    {
                        // 清空采集缓冲区
                        allData.Clear();
                        Chart.clearData();
                        // The previous and refresh timestamps are reset to catchTimeBase and the
                        // previous value to the live reading, so a new capture does not continue
                        // from the last one's values.
                        oldDt = catchTimeBase;
                        freshDt = catchTimeBase;
                        oldVal = realDeviceVal;
                        simDataAdder = 0;
                        // 获取第一个力值，获取时间戳
                        lbStartCaiji.Content = "等待采集";
                        catchBeginTime = DateTime.Now;
                        chartBuf.Clear();
                        // The state is set before the start command is awaited, so the handler is
                        // already in its new state while the command is sent.
                        collectState = 2;
                        await deviceControlHelper.StartCaijiMessage();
                    }
                }
                else if (collectState==2)//等待开始，需要取消
                {
                    collectState = 0;
                    lbStartCaiji.Content = "启动采集";
                }
                else if (collectState == 1)//采集中
                {
                    endCaiji();
                }
            }
            else
            {
                if (collectState == 1)//采集中
                {
                    endCaiji();
                }
                else//可开始
                {
                    if (updateMeasuringRange())
                    {
                        // 清空采集缓冲区
                        allData.Clear();
                        Chart.clearData();
                        oldDt = catchTimeBase;
                        freshDt = catchTimeBase;
                        oldVal = realDeviceVal;
                        simDataAdder = 0;
                        // 获取第一个力值，获取时间戳
                        lbStartCaiji.Content = "停止采集";
                        catchBeginTime = DateTime.Now;
                        chartBuf.Clear();
                        collectState = 1;
                        await deviceControlHelper.StartCaijiMessage();
                    }
                }
            }
            
        }

        /// <summary>
        /// Writes allData as an xlsx sheet with a time column and a value column, and returns true
        /// only when the file was written. Column 0 is given a width of 3000, in units of 1/256 of
        /// a character width, which is about 11.7 characters.
        /// </summary>
        private Boolean saveData(string filename)
        {
            Boolean saved = false;
            IWorkbook workbook = null;
            // SXSSFWorkbook writes the xlsx format that the save dialog offers.
            workbook = new SXSSFWorkbook();
            ISheet sheet = workbook.CreateSheet("采集数据");
            IRow headerRow = sheet.CreateRow((0));
            sheet.SetColumnWidth(0, 3000);
            List<string> titles = new List<string>();
            titles.Add("时间");titles.Add("数据");
            int column = 0;
            foreach (var item in titles)
            {
                ICell cell = headerRow.CreateCell(column);
                cell.SetCellType(CellType.String);
                cell.SetCellValue(item);
                column++;
            }
            int i= 1;
            foreach (var item in allData)
            {
                // Data rows start at row 1 below the header, so sample i − 1 goes into row i.
                // Times keep only the time of day, to the millisecond.
                IRow row = sheet.CreateRow((i));
                ICell cell = row.CreateCell(0);
                cell.SetCellType(CellType.String);
                cell.SetCellValue(allData[i - 1].dt.ToString("HH:mm:ss.fff"));
                cell = row.CreateCell(1);
                cell.SetCellType(CellType.Numeric);
                cell.SetCellValue(allData[i - 1].data);
                i++;
            }
            // The whole workbook is built in memory first, so a file that cannot be opened for
            // writing only shows a message and the method returns false.
            MemoryStream stream = new MemoryStream();
            workbook.Write(stream);
            workbook = null;
            try
            {
                using (FileStream fs = new FileStream(filename, FileMode.Create, FileAccess.Write))
                {
                    byte[] bytes = stream.ToArray();
                    fs.Write(bytes, 0, bytes.Length);
                    fs.Flush();
                    saved = true;
                }
            }
            catch
            {
                MessageBox.Show(filename + "保存失败，请检查文件是否被打开");
            }
            stream.Close();
            stream.Dispose();
            return saved;
        }
        /// <summary>
        /// Export is refused during a capture or wait, and when no samples exist. The default file
        /// name ends with the current date as yyyyMMdd.
        /// </summary>
        private void bExportData_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (collectState != 0)
            {
                MessageBox.Show("请先结束采集，再导出数据。");
                return;
            }
            if (allData.Count == 0)
            {
                MessageBox.Show("没有采集数据，请先进行数据采集。");
                return;
            }

            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = "Excel(*.xlsx)|*.xlsx";
            dialog.FileName = "SmartData" + System.DateTime.Now.ToString("yyyyMMdd");
            if (dialog.ShowDialog() == false)
            {
                return;
            }
            saveData(dialog.FileName);
        }
        private void AllChartEvent(object sender, MouseButtonEventArgs e)
        {
            drawAllData(0,allData.Count);
        }

        /// <summary>
        /// Draws only the samples between two times, given as whole seconds counted from the first
        /// sample. Text with a decimal point is rejected, as is an end time before the start time.
        /// </summary>
        private void ZoomChartEvent(object sender, MouseButtonEventArgs e)
        {
            if (tbStartTime.Text.Contains('.') || tbEndTime.Text.Contains('.'))
            {
                MessageBox.Show("输入时间不能为小数", "错误");
                return;
            }
            double begin = StringHelper.toDouble(tbStartTime.Text,-1);
            double end = StringHelper.toDouble(tbEndTime.Text, -1);
            if (begin > end)
            {
                MessageBox.Show("结束时间不能小于开始时间", "错误");
                return;
            }

            // Indices stay -1 when no sample reaches that time. An end time later than the last
            // sample draws up to the data end instead.
            int ibegin = -1, iend = -1;
            // The first sample at or past each bound is kept. With samples at 0, 0.5, 1.0 and 1.5
            // s, a begin of 1 and an end of 5 give ibegin 2 and iend 4, so samples 2 and 3 are
            // drawn.
            for (int i = 0; i < allData.Count; i++)
            {
                
                DateTime time = allData[i].dt;
                double seconds = (time - allData[0].dt).TotalSeconds;
                if (seconds >= begin && ibegin == -1) ibegin = i;
                if (seconds >= end && iend == -1) iend = i;
            }
            if (iend == -1 && ibegin != -1) iend = allData.Count;
            drawAllData(ibegin,iend);
        }
        #endregion
        #region range
        /// <summary>
        /// TextChanged can fire while the window's XAML is still loading, before these fields are
        /// assigned, hence the null guard. Each shown target uses the same formula as
        /// updateMeasuringRange, rounded to senorXSW decimals. Nothing changes until both the start
        /// and end force are filled in.
        /// </summary>
        private void Range_Changed(object sender, TextChangedEventArgs e)
        {
            if (tbAutoStartForce == null || tbAutoEndForce == null || tbForcepv5==null|| tbForcePer5==null)return;
            if (tbAutoStartForce.Text.Length == 0 || tbAutoEndForce.Text.Length == 0) return;
            double range = StringHelper.toDouble(tbAutoEndForce.Text, -1) - StringHelper.toDouble(tbAutoStartForce.Text, -1);
            tbForcepv0.Text = StringHelper.toStringByDouble(StringHelper.toDouble(tbForcePer0.Text, -1) * range / 100.0+ StringHelper.toDouble(tbAutoStartForce.Text, -1),senorXSW);
            tbForcepv1.Text = StringHelper.toStringByDouble(StringHelper.toDouble(tbForcePer1.Text, -1) * range / 100.0 + StringHelper.toDouble(tbAutoStartForce.Text, -1), senorXSW);
            tbForcepv2.Text = StringHelper.toStringByDouble(StringHelper.toDouble(tbForcePer2.Text, -1) * range / 100.0 + StringHelper.toDouble(tbAutoStartForce.Text, -1), senorXSW);
            tbForcepv3.Text = StringHelper.toStringByDouble(StringHelper.toDouble(tbForcePer3.Text, -1) * range / 100.0 + StringHelper.toDouble(tbAutoStartForce.Text, -1), senorXSW);
            tbForcepv4.Text = StringHelper.toStringByDouble(StringHelper.toDouble(tbForcePer4.Text, -1) * range / 100.0 + StringHelper.toDouble(tbAutoStartForce.Text, -1), senorXSW);
            tbForcepv5.Text = StringHelper.toStringByDouble(StringHelper.toDouble(tbForcePer5.Text, -1) * range / 100.0 + StringHelper.toDouble(tbAutoStartForce.Text, -1), senorXSW);
        }
        private void MsgBoxOk(object sender, MouseButtonEventArgs e)
        {
            msgBox.Visibility = Visibility.Hidden;
        }
        #endregion

        private void SampleRateSel_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void FilterParSel_Checked(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// The regular expression removes every run of non-digits from the combo box name, so a
        /// name such as cbSensor2 yields 2.
        /// </summary>
        private void SensorSel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb=sender as ComboBox;            
            string tag = Regex.Replace(cb.Name, "[^0-9]+", "");
            int id =StringHelper.toInt(tag);
        }
    }
}
