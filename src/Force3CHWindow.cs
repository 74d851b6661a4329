/*
 * Handles the events of a WPF page for a three-channel force instrument: hover colours, buttons,
 * input filters that wipe a text box whose content fails a numeric or word check, and rebuilding
 * of the Jian table when its row count or tbCGLC changes. Calibration rows reach the tableBiao
 * grid from two sources: the first sheet of an Excel file read with NPOI, or a '+'-separated
 * string that KstringToData turns into cumulative BDD values. Device actions go through page
 * fields such as selectSenor, deviceControlHelper, socketHelper and bluetoothLeService. bSendTest
 * builds a measurement line and passes it to SerialService_receiveDataEvent as if it had come from
 * the serial port. Grid cells are found by name through UIHelper.FindChild, for example "bBiao3_2"
 * for row 3, column 2.
 */
using Microsoft.Win32;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using WifiConnect;
using System.IO.Ports;
using DaltaRen.Model;
using log4net;

namespace DaltaRen
{
    /// <summary>
    /// Interaction logic for Force3CHWindow.xaml
    /// </summary>
    public partial class Force3CHWindow : Page
    {
        /// <summary>
        /// Sets the border back to a fixed resting colour when the pointer leaves. Each of the
        /// three handlers has its own colour, so the handler wired to a border decides which colour
        /// that border returns to.
        /// </summary>
        private void Border_MouseLeave_1(object sender, MouseEventArgs e)
        {
            Border thisBorder = sender as Border;
            thisBorder.Background = (Brush)new BrushConverter().ConvertFromString("#4D6077");
        }
        private void Border_MouseLeave_2(object sender, MouseEventArgs e)
        {
            Border thisBorder = sender as Border;
            thisBorder.Background = (Brush)new BrushConverter().ConvertFromString("#3AD450");
        }
        private void Border_MouseLeave_3(object sender, MouseEventArgs e)
        {
            Border thisBorder = sender as Border;
            thisBorder.Background = (Brush)new BrushConverter().ConvertFromString("#3F53F3");
        }

        /// <summary>
        /// Shows the hover overlay of the close button; close_MouseLeave hides it again.
        /// </summary>
        private void close_MouseEnter(object sender, MouseEventArgs e)
        {
            mouseOverClose.Visibility = Visibility.Visible;
        }
        private void Border_MouseDown_6(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// After an OK/Cancel confirmation, blanks every cell of the Jian record grid: 10 rows by 6
        /// columns, each a Border named "bJian{row}_{col}", such as "bJian3_2". A missing border,
        /// or a border without a text box, is skipped, so a grid built with fewer rows is cleared
        /// without error.
        /// </summary>
        private void bClearJianDingData_MouseDown(object sender, MouseButtonEventArgs e)
        {
            MessageBoxResult result = MessageBox.Show("确定清空表格吗？", "提示", MessageBoxButton.OKCancel, MessageBoxImage.Question);
            if (result == MessageBoxResult.OK)
            {
                // The outer loop runs over columns and the inner one over rows. The order does not
                // matter because each cell is cleared on its own.
                for (int j = 1; j <= 6; j++)
                {
                    for (int i = 1; i <= 10; i++)
                    {
                        var _border = UIHelper.FindChild<Border>(normalRecord, "bJian" + i + "_" + j);
                        if (_border != null)
                        {
                            var tb = GetBiaoTextBox(_border);
                            if (tb != null)
                            {
                                tb.Text = "";
                            }
                        }
                    }
                }
            }
            else
            {

            }
        }

        /// <summary>
        /// Rebuilds the Jian table whenever the custom row count changes, using the current tbCGLC
        /// value. StringHelper.toInt decides what an empty or non-numeric entry turns into.
        /// </summary>
        private void tbMainInfoBDDS_0_TextChanged(object sender, TextChangedEventArgs e)
        {
            int cglc = StringHelper.toInt(tbCGLC.Text);
            int bdds = StringHelper.toInt(tbMainInfoBDDS_0.Text);
            createJianTable(cglc, bdds);
        }
        /// <summary>
        /// Rebuilds the Jian table from tbCGLC and the row count chosen in the radio group: 5, 8,
        /// 10, or the custom count typed into tbMainInfoBDDS_0. tbCGYQMC_TextChanged calls it with
        /// null arguments, so it must not use sender or e.
        /// </summary>
        private void rbgMainInfoBDDS_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no tbCGLC value there is nothing to build, and the table is left as it is.
                if (tbCGLC.Text == "")
                {
                    return;
                }
                int cglc = StringHelper.toInt(tbCGLC.Text);
                // The custom option also shows its entry box and label. It builds only once a
                // count has been typed; after that, typing into the box triggers the build through
                // tbMainInfoBDDS_0_TextChanged.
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
            catch
            {
                // Any exception during the rebuild is swallowed, so the checked and text-changed
                // handlers that call this never receive it.
                return;
            }
        }
        private void btnReSearchSenorEvent(object sender, MouseButtonEventArgs e)
        {
            getSenors();
        }
        /// <summary>
        /// Resets the connection state before teardown: the status flag goes to 0 and connectDevice
        /// to null. disConnect and CleanConnectStatus then run, and the Bluetooth service is
        /// started again so that devices can be found anew.
        /// </summary>
        private void bDeviceDisConnect_Event(object sender, MouseButtonEventArgs e)
        {
            isConnectStatus = 0;
            connectDevice = null;
            disConnect();
            CleanConnectStatus();
            initBluetoothService();
        }
        private void reSearchDeviceEvent(object sender, MouseButtonEventArgs e)
        {
            // Refreshes the serial port list and restarts the Bluetooth device watcher. The
            // null-conditional call skips the watcher when bluetoothLeService is null.
            initSerialList();
            bluetoothLeService?.IninDeviceWatcher();
        }



        private void tbCGYQMC_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Re-runs the radio-group handler so the Jian table follows the edited value.
            rbgMainInfoBDDS_Checked(null, null);
        }



        /// <summary>
        /// Wipes tbMainSenorLC and moves the caret to the start when the text fails the numeric
        /// check, then re-runs rbgMainSenorBDDS_Checked with null arguments.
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
        private void ClearChartDataEvent(object sender, MouseButtonEventArgs e)
        {
            // The plot is refreshed after the clear so the emptied chart is redrawn at once.
            Chart.clearData();
            plot.Refresh();
        }
        private void SaveChartPNGEvent(object sender, MouseButtonEventArgs e)
        {
            Chart.saveImage();
        }

        /// <summary>
        /// Loads sensor details and calibration rows from the first sheet of an Excel file.
        /// Multiselect is on, but only FileName, the first chosen file, is read. A ".xlsx"
        /// extension in any letter case selects XSSFWorkbook; any other extension selects
        /// HSSFWorkbook.
        /// </summary>
        private void bReadBiaoFileEvent(object sender, MouseButtonEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Multiselect = true;
            openFileDialog.Title = "请选择文件";
            openFileDialog.Filter = "Excel(*.xls)|*.xls|Excel(*.xlsx)|*.xlsx";
            if (openFileDialog.ShowDialog() == true)
            {
                List<BDData> datalist = new List<BDData>();
                IWorkbook workbook = null;
                // The workbook is read completely while the stream is open, so the sheet stays
                // usable after the stream closes.
                using (FileStream fs = new FileStream(openFileDialog.FileName, FileMode.Open, FileAccess.Read))
                {
                    if (string.Equals(Path.GetExtension(openFileDialog.FileName), ".xlsx", StringComparison.OrdinalIgnoreCase))
                        workbook = new XSSFWorkbook(fs);
                    else
                        workbook = new HSSFWorkbook(fs);
                    fs.Close();
                }

                ISheet sheet = workbook.GetSheetAt(0);
                // The header uses fixed cells: (1,1) fills tbMainSenorXH, (2,1) fills
                // tbMainSenorLC, (1,4) fills tbMainSenorBH, and (3,1) holds the unit text. Unlike
                // the table rows, these lookups have no null checks, so a sheet without one of
                // these cells raises an exception here.
                tbMainSenorXH.Text = sheet.GetRow(1).GetCell(1).ToString();
                tbMainSenorLC.Text = sheet.GetRow(2).GetCell(1).ToString();
                tbMainSenorBH.Text = sheet.GetRow(1).GetCell(4).ToString();
                var unitstr = sheet.GetRow(3).GetCell(1).ToString();
                // The unit text and the unit panel go to UnitHelper.checkUnitButton.
                UnitHelper.checkUnitButton(bdMainUnitPanel, unitstr);
                var xsw = sheet.GetRow(3).GetCell(4).ToString();


                // Cell (3,4), beside the unit, holds the decimal places and selects the radio
                // button. Values other than "1" to "4" leave the current selection unchanged.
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
                // Rows 6 to 16 hold the eleven calibration points, one per table row. Columns 0
                // to 4 are the point, three readings and the average.
                for (int i = 6; i < 17; i++)
                {
                    // A missing row or cell becomes "" through the null-conditional chain, so a
                    // short sheet still yields eleven entries.
                    BDData myData = new BDData();
                    myData.BDD = sheet.GetRow(i)?.GetCell(0)?.ToString() ?? "";
                    myData.YQSZ1 = sheet.GetRow(i)?.GetCell(1)?.ToString() ?? "";
                    myData.YQSZ2 = sheet.GetRow(i)?.GetCell(2)?.ToString() ?? "";
                    myData.YQSZ3 = sheet.GetRow(i)?.GetCell(3)?.ToString() ?? "";
                    myData.JPZ = sheet.GetRow(i)?.GetCell(4)?.ToString() ?? "";
                    datalist.Add(myData);
                }
                // Table row k, counted from 1, gets list entry k-1: BDD goes into
                // "tbMainBiaoBDD{k}", and the four values go into the text boxes inside the
                // borders "bBiao{k}_1" to "bBiao{k}_4". Each border is cast straight to a TextBox
                // child, so every one of them must exist and hold a TextBox.
                for (int i = 0; i < datalist.Count; i++)
                {
                    var k = i + 1;
                    TextBox tbBDD = UIHelper.FindChild<TextBox>(tableBiao, "tbMainBiaoBDD" + k);
                    if (tbBDD != null)
                    {
                        tbBDD.Text = datalist[i].BDD;
                    }
                    Border biaoBorder = UIHelper.FindChild<Border>(tableBiao, "bBiao" + k + "_" + 1);
                    TextBox biaoTextBox = (TextBox)biaoBorder.Child;
                    biaoTextBox.Text = datalist[i].YQSZ1;

                    biaoBorder = UIHelper.FindChild<Border>(tableBiao, "bBiao" + k + "_" + 2);
                    biaoTextBox = (TextBox)biaoBorder.Child;
                    biaoTextBox.Text = datalist[i].YQSZ2;

                    biaoBorder = UIHelper.FindChild<Border>(tableBiao, "bBiao" + k + "_" + 3);
                    biaoTextBox = (TextBox)biaoBorder.Child;
                    biaoTextBox.Text = datalist[i].YQSZ3;

                    biaoBorder = UIHelper.FindChild<Border>(tableBiao, "bBiao" + k + "_" + 4);
                    biaoTextBox = (TextBox)biaoBorder.Child;
                    biaoTextBox.Text = datalist[i].JPZ;
                }
            }
        }
        /// <summary>
        /// 测力机厂家协议：
        /// 5.281080E+01+1.050000E+00+2.873024E+02+3.334105E+02+4.874000E+00+3.395661E+02+6.498764E-01
        /// </summary>
        /// <param name="kstring"></param>
        private void KstringToData(string kstring)
        {
            // The string is split on each '+' that is not an exponent sign ("E+01"), and the fields
            // are then taken in pairs: the first of a pair is B and the second is K. A trailing odd
            // field is dropped.
            string[] kstrarr = System.Text.RegularExpressions.Regex.Split(kstring, "(?<![Ee])\\+");
            // k tracks the position within a pair: 1 for B, 2 for K. It goes back to 0 after each
            // completed pair.
            int k = 0;
            List<BDData> datalist = new List<BDData>();
            // A zero entry with B = 0 and K = 0 goes first, so the table always begins with a zero
            // row and the cumulative sums below have a base.
            BDData myData = new BDData();
            myData.B = 0;
            myData.K = 0;
            datalist.Add(myData);
            myData = new BDData();
            for (int i = 0; i < kstrarr.Length; i++)
            {
                k++;
                if (k == 1)
                {
                    myData.B = StringHelper.toDecimalKeXue(kstrarr[i]);
                }
                if (k == 2)
                {
                    myData.K = StringHelper.toDecimalKeXue(kstrarr[i]);
                    datalist.Add(myData);
                    myData = new BDData();
                    k = 0;
                }
            }
            // BDD is cumulative. Row 0 gives B*K = 0, and each later row adds (B_i - B_{i-1}) *
            // K_i to the previous row's BDD. For example, pairs (10, 2) and (30, 0.5) give 0, then
            // (10 - 0) * 2 = 20, then 20 + (30 - 10) * 0.5 = 30. The previous BDD is read back
            // from its string form through toDecimal.
            for (int i = 0; i < datalist.Count; i++)
            {
                if (i == 0)
                {
                    datalist[i].BDD = (datalist[i].B * datalist[i].K).ToString();
                }
                else
                {
                    datalist[i].BDD = ((datalist[i].B - datalist[i - 1].B) * datalist[i].K + StringHelper.toDecimal(datalist[i - 1].BDD)).ToString();
                }
            }
            // All eleven rows are blanked first, so rows left over from an earlier, longer load do
            // not mix with a shorter new set.
            for (int i = 0; i < 11; i++)
            {
                var j = i + 1;
                TextBox tbBDD = UIHelper.FindChild<TextBox>(tableBiao, "tbMainBiaoBDD" + j);
                if (tbBDD != null)
                {
                    tbBDD.Text = "";
                }
                Border biaoBorder = UIHelper.FindChild<Border>(tableBiao, "bBiao" + j + "_" + 1);
                TextBox biaoTextBox = (TextBox)biaoBorder.Child;
                biaoTextBox.Text = "";

                biaoBorder = UIHelper.FindChild<Border>(tableBiao, "bBiao" + j + "_" + 2);
                biaoTextBox = (TextBox)biaoBorder.Child;
                biaoTextBox.Text = "";

                biaoBorder = UIHelper.FindChild<Border>(tableBiao, "bBiao" + j + "_" + 3);
                biaoTextBox = (TextBox)biaoBorder.Child;
                biaoTextBox.Text = "";

                biaoBorder = UIHelper.FindChild<Border>(tableBiao, "bBiao" + j + "_" + 4);
                biaoTextBox = (TextBox)biaoBorder.Child;
                biaoTextBox.Text = "";
            }
            for (int i = 0; i < datalist.Count; i++)
            {
                var j = i + 1;
                TextBox tbBDD = UIHelper.FindChild<TextBox>(tableBiao, "tbMainBiaoBDD" + j);
                if (tbBDD != null)
                {
                    tbBDD.Text = StringHelper.toStringByDouble(StringHelper.toDouble(datalist[i].BDD, 2));
                }
                Border biaoBorder = UIHelper.FindChild<Border>(tableBiao, "bBiao" + j + "_" + 4);
                TextBox biaoTextBox = (TextBox)biaoBorder.Child;
                biaoTextBox.Text = StringHelper.toStringByDouble(StringHelper.toDouble(datalist[i].B * Convert.ToDecimal(DeviceHelper.getDeviceRatio()), DeviceHelper.getDeviceDataBit()), DeviceHelper.getDeviceDataBit());
            }
        }
        /// <summary>
        /// 从设备读取标定参数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bReadDeviceBiaoEvent(object sender, MouseButtonEventArgs e)
        {
            // Nothing is sent unless a sensor is selected. readDeviceCfg is set to 1 before
            // GetSensorRATCmd sends the request for the selected sensor's Id.
            if (selectSenor != null)
            {
                readDeviceCfg = 1;
                deviceControlHelper.GetSensorRATCmd(selectSenor.Id);
            }
        }
        /// <summary>
        /// The sensor-field filters share one pattern: an entry that fails its check is wiped and
        /// the caret moves to the start. XH and BH fields use IsWordOrNum; LC and ZLXS fields use
        /// IsNumeric.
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
        /// Stores the checked radio button's content as the device and the current baudSel text as
        /// the baud rate. The baud rate is read only at this moment, so a later baud change takes
        /// effect only when a device button becomes checked again.
        /// </summary>
        private void RbgDeviceSel_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton rbg = sender as RadioButton;
            connectSerial.Device = rbg.Content.ToString();
            connectSerial.Baud = baudSel.Text;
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
        /// Warns when a ZLXS box is left empty or holds exactly "0". A value such as "0.0" passes,
        /// and the text is kept in every case.
        /// </summary>
        private void ZLXS_lostFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            if (tb.Text == "" || tb.Text == "0")
                MessageBox.Show("重力加速度不能为0或者空");

        }

        /// <summary>
        /// 测力机开始卸荷
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bReleasePress_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Sends the ReleaseForce level through socketHelper.adjustForceSpeed.
            socketHelper.adjustForceSpeed(WifiConnect.SocketHelper.ForceLevel.ReleaseForce);
        }

        /// <summary>
        /// Builds a test measurement line and hands it to the receive handler as if it had arrived:
        /// channel 2 is channel 1 plus 10, the third field is "0.000", and the total is ch1 + ch2.
        /// Input 5, for example, gives FOECE_3H_MEAS + ":5+15+0.000+20\n", with each number in
        /// toStringByDouble's format.
        /// </summary>
        private void bSendTest(object sender, MouseButtonEventArgs e)
        {
            double ch1Val = StringHelper.toDouble(testForceVal.Text);
            double ch2Val = ch1Val + 10;
            double totalVal = ch1Val + ch2Val;
            string str = DeviceCMDType.FOECE_3H_MEAS + ":" + StringHelper.toStringByDouble(ch1Val) + "+" + StringHelper.toStringByDouble(ch2Val) + "+" + "0.000" + "+" + StringHelper.toStringByDouble(totalVal) + "\n";
            SerialService_receiveDataEvent(str);
        }


        private void close_MouseLeave(object sender, MouseEventArgs e)
        {
            mouseOverClose.Visibility = Visibility.Hidden;
        }

        private void mini_MouseLeave(object sender, MouseEventArgs e)
        {
            mouseOverMini.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Shows str in the page's own message panel rather than a system dialog; MsgBoxOk hides
        /// the panel again.
        /// </summary>
        private void showMsg(string str)
        {
            msgText.Content = str;
            msgBox.Visibility = Visibility.Visible;
        }

        private void MsgBoxOk(object sender, MouseButtonEventArgs e)
        {
            msgBox.Visibility = Visibility.Hidden;
        }
    }
}
