/*
 * Drives a calibration table of up to 11 rows, each holding a nominal point (tbMainBiaoBDD{i}) and
 * four cells bBiao{i}_1 to _4: three readings and their average. createBiaoTable fills the points
 * from the range and point count. SetBiaoRecordEvent copies the live reading into the selected
 * cell, and setBiaoAverageVal recomputes that row's average. bBiaoSave_MouseDown rebuilds
 * senorDataList from the averages, validates it and computes segment slopes before
 * ExportBiaoXlsEvent writes the table to Excel. bReadBiaoFileEvent loads such a sheet back into
 * the table. The rest switches run-mode panels, validates inputs, manages plot markers and stores
 * the chosen template path in the app config.
 */
using System;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using log4net;
using Microsoft.Win32;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using ScottPlot;
using ScottPlot.Plottable;
using ScottPlot.Styles;
using DaltaRen.Model;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Windows.Threading;
using System.Linq;
using System.IO;
using System.Windows.Media.Media3D;
using System.Configuration;

namespace DaltaRen
{
    /// <summary>
    /// UsbWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UsbWindow : Page
    {
        /// <summary>
        /// Rebuilds senorDataList from the table's averages, clearing it first. Any entries
        /// SetBiaoRecordEvent appended are discarded here. Sorting uses SenorBDData's own ordering.
        /// </summary>
        private void saveSenorDataList()
        {
            senorDataList.Clear();
            for (int i = 1; i <= 11; i++)
            {
                TextBox tbBiaoBD = UIHelper.FindChild<TextBox>(tableBiao, "tbMainBiaoBDD" + i);

                // Stops at the first missing or blank point box, so rows after a gap are ignored.
                // For example, if rows 1 to 6 are filled and row 7 is blank, the list gets 6
                // entries even if rows 8 to 11 hold values.
                if (tbBiaoBD == null || tbBiaoBD.Text == "")
                {
                    break;
                }
                // This loop runs once, with j = 4, so only the average column is read.
                for (int j = 4; j <= 4; j++)
                {
                    SenorBDData senorBDData = new SenorBDData();
                    var border = UIHelper.FindChild<Border>(tableBiao, "bBiao" + i + "_" + j);
                    var tb = border.Child as TextBox;
                    // Converts the displayed average back to a raw record by dividing by the
                    // device ratio and the channel's manual ratio. For example, an average of 1000
                    // with ratio 2 and ratio 5 gives 100. Unparseable text becomes -1 before the
                    // division.
                    double record = StringHelper.toDouble(tb.Text, -1) / getDevRatio() / ManSetRatios[curBiaoChanel];
                    senorBDData.Record = record;
                    senorBDData.BDD = StringHelper.toDouble(tbBiaoBD.Text, -1);
                    senorDataList.Add(senorBDData);

                }

            }
            senorDataList.Sort();
        }
        /// <summary>
        /// Save flow: rebuild the list, then check entry count, a zero first point, the sensor
        /// identity fields and non-empty columns. Only then does it compute slopes and ask whether
        /// to export.
        /// </summary>
        private async void bBiaoSave_MouseDown(object sender, MouseButtonEventArgs e)
        {
            saveSenorDataList();
            int dataSize = senorDataList.Count;
            // Fewer than two entries cannot form a single slope segment.
            if (dataSize < 2)
            {
                showMsg("请先记录三组数据");
                return;
            }
            // The first entry after sorting must have point value 0, because slopes are built from
            // the zero point upward.
            if (senorDataList[0].BDD != 0)
            {
                showMsg("请先记录0值");
                return;
            }
            if (((tbMainSenorXH.Text == "") || (tbMainSenorLC.Text == "")) || (tbMainSenorBH.Text == ""))
            {
                showMsg("型号、量程或者出厂编号都不能为空");
                return;
            }
            bool isAvgEmpty = true;
            bool isBDEmpty = true;
            // Scans all 11 rows, not just the ones saveSenorDataList used. isBDEmpty stays true
            // only if every point box is "0" or blank, and isAvgEmpty stays true only if every
            // average is blank.
            for (int i = 1; i <= 11; i++)
            {
                TextBox tbBiaoBD = UIHelper.FindChild<TextBox>(tableBiao, "tbMainBiaoBDD" + i);
                if (tbBiaoBD.Text == "0" || tbBiaoBD.Text == "")
                {

                }
                else
                    isBDEmpty = false;
                var border = UIHelper.FindChild<Border>(tableBiao, "bBiao" + i + "_" + 4);
                var tb = border.Child as TextBox;
                if (tb.Text == "")
                {

                }
                else isAvgEmpty = false;
            }

            // The non-short-circuit | evaluates both flags, so the save is refused if either
            // condition holds.
            if (isAvgEmpty | isBDEmpty)
            {
                showMsg("标定点不能全为0，平均值不能全为空");
                return;
            }

            string Kstring = "";
            for (int i = 1; i < senorDataList.Count; i++)
            {
                // Slope of each segment between neighbouring entries is the change in point
                // divided by the change in record. For example, (0, 0) then (200, 1000) gives K =
                // 0.2. Two equal records make this an infinity or NaN, since these are doubles.
                double K = (senorDataList[i].BDD - senorDataList[i - 1].BDD)/(senorDataList[i].Record- senorDataList[i - 1].Record) ;
                senorDataList[i].K = K;
                if (i == dataSize - 1)
                {
                    Kstring = Kstring + StringHelper.toInt(senorDataList[i].Record) + "+" + senorDataList[i].K;
                }
                else
                {
                    Kstring = Kstring + "" + StringHelper.toInt(senorDataList[i].Record) + "+" + senorDataList[i].K+"+";
                }
            }

            // Export reads the table controls directly, not senorDataList, so the slopes do not
            // reach the file through this call.
            MessageBoxResult dr = MessageBox.Show("是否保存标定数据", "提示", MessageBoxButton.OKCancel, MessageBoxImage.Question);
            if (dr == MessageBoxResult.OK)
            {
                ExportBiaoXlsEvent(null, null);
            }
        }

        /// <summary>
        /// Finds the row from a border named bBiao{row}_{col} and averages cells 1 to 3 of that row
        /// into cell 4. Names that do not split into two parts are ignored.
        /// </summary>
        private void setBiaoAverageVal(Border border)
        {
            string name = border.Name;
            name = name.Replace("bBiao", "");
            string[] strs = name.Split('_');
            if (strs.Length == 2)
            {
                int line = StringHelper.toInt(strs[0]);
                int lineRow = StringHelper.toInt(strs[1]);
                decimal sum = 0;
                int count = 0;
                for (int i = 1; i <= 3; i++)
                {
                    Border bBiaoTop = biaoControls["bBiao" + line + "_" + i] as Border;
                    TextBox tb = GetBiaoTextBox(bBiaoTop);
                    decimal cellVal;
                    // Only cells that parse as decimal are counted. For example, "1.2", blank and
                    // "1.4" give sum 2.6 and count 2, so the average is 1.3.
                    if (tb != null && tb.Text.ToString() != "" && decimal.TryParse(tb.Text, out cellVal))
                    {
                        sum += cellVal;
                        count++;
                    }

                }
                Border bBiao = biaoControls["bBiao" + line + "_" + 4] as Border;
                TextBox tbResult = GetBiaoTextBox(bBiao);
                // When no cell parses, count is 0 and the existing average is left untouched
                // instead of dividing by zero.
                if (tbResult != null && count != 0)
                {
                    tbResult.Text = StringHelper.toStringByDecimal(sum / count, 5);
                }
            }
        }
        /// <summary>
        /// Writes the current live reading into the selected cell, refreshes that row's average,
        /// then moves the selection on via getNextBiaoBorder. This lets repeated clicks walk
        /// through the table.
        /// </summary>
        private void SetBiaoRecordEvent(object sender, MouseButtonEventArgs e)
        {
            if (selectBorder != null)
            {
                TextBox tb = GetBiaoTextBox(selectBorder);
                string name = selectBorder.Name;
                name = name.Replace("bBiao", "");
                string[] strs = name.Split('_');
                if (strs.Length == 2)
                {
                    SenorBDData data = new SenorBDData();
                    // The point value comes from BDDZList, which createBiaoTable fills in row
                    // order. Row n reads index n - 1.
                    data.BDD = BDDZList[StringHelper.toInt(strs[0]) - 1];
                    data.Record = StringHelper.toDouble(lbRealLMD.Content, DataBit);
                    if (tb != null)
                    {
                        string reading = lbRealLMD.Content.ToString();
                        // Minus signs are stripped, so the cell holds the magnitude of the
                        // reading. Text that is not numeric after that is written as "0".
                        reading = reading.Replace("-", "");

                        tb.Text = StringHelper.IsNumeric(reading) ? reading : "0";
                    }
                    setBiaoAverageVal(selectBorder);
                    senorDataList.Add(data);
                    Border next = getNextBiaoBorder(selectBorder);
                    if (next != null) setBorderSelect(next);
                }
            }
        }

        /// <summary>
        /// Copies the sensor identity and settings from the form into senorMDL. XSW takes the first
        /// checked decimal-places option, or "1" when none is checked. DW is left unset when no
        /// unit option is checked.
        /// </summary>
        private void getMainSenorInfo(SenorMDL senorMDL)
        {
            senorMDL.ZLXS = tbMainSenorZLXS.Text;
            senorMDL.LC = tbMainSenorLC.Text;
            senorMDL.BH = tbMainSenorBH.Text;
            senorMDL.XH = tbMainSenorXH.Text;
            if (rbgSenorXSW_1.IsChecked.GetValueOrDefault())
            {
                senorMDL.XSW = "1";
            }
            else if (rbgSenorXSW_2.IsChecked.GetValueOrDefault())
            {
                senorMDL.XSW = "2";
            }
            else if (rbgSenorXSW_3.IsChecked.GetValueOrDefault())
            {
                senorMDL.XSW = "3";
            }
            else if (rbgSenorXSW_4.IsChecked.GetValueOrDefault())
            {
                senorMDL.XSW = "4";
            }
            else
            {
                senorMDL.XSW = "1";
            }
            if (rbBiaoMainSenorDW_N.IsChecked.GetValueOrDefault())
            {
                senorMDL.DW = "N";
            }
            else if (rbBiaoMainSenorDW_kN.IsChecked.GetValueOrDefault())
            {
                senorMDL.DW = "kN";
            }
            else if (rbBiaoMainSenorDW_MN.IsChecked.GetValueOrDefault())
            {
                senorMDL.DW = "MN";
            }
            else if (rbBiaoMainSenorDW_Nm.IsChecked.GetValueOrDefault())
            {
                senorMDL.DW = "Nm";
            }
            else if (rbBiaoMainSenorDW_kNm.IsChecked.GetValueOrDefault())
            {
                senorMDL.DW = "kNm";
            }
            else if (rbBiaoMainSenorDW_Nmm.IsChecked.GetValueOrDefault())
            {
                senorMDL.DW = "Nmm";
            }
        }

        /// <summary>
        /// Exports all 11 rows exactly as typed, blanks included, together with the sensor fields
        /// and today's date. initDic is called after every field is set.
        /// </summary>
        private void ExportBiaoXlsEvent(object sender, MouseButtonEventArgs e)
        {

            SenorMDL senorMDL = new SenorMDL();
            getMainSenorInfo(senorMDL);
            senorMDL.BCBDRQ = DateTime.Now.ToString("yyyy年MM月dd日");
            senorMDL.initDic();

            List<BDData> vs = new List<BDData>();
            for (int i = 1; i <= 11; i++)
            {
                BDData bDDatacs = new BDData();
                TextBox tbBiaoBD = UIHelper.FindChild<TextBox>(tableBiao, "tbMainBiaoBDD" + i);
                bDDatacs.BDD = tbBiaoBD.Text;
                var border = UIHelper.FindChild<Border>(tableBiao, "bBiao" + i + "_1");
                var tb = border.Child as TextBox;
                bDDatacs.YQSZ1 = tb.Text;
                border = UIHelper.FindChild<Border>(tableBiao, "bBiao" + i + "_2");
                tb = border.Child as TextBox;
                bDDatacs.YQSZ2 = tb.Text;
                border = UIHelper.FindChild<Border>(tableBiao, "bBiao" + i + "_3");
                tb = border.Child as TextBox;
                bDDatacs.YQSZ3 = tb.Text;
                border = UIHelper.FindChild<Border>(tableBiao, "bBiao" + i + "_4");
                tb = border.Child as TextBox;
                bDDatacs.JPZ = tb.Text;
                vs.Add(bDDatacs);
            }

            ExportXlsHelper.ExportBiaoData(senorMDL, vs, ExportXlsHelper.UsbBiaoTemplateExportPath, true);
        }


        private void bReadBiaoFileEvent(object sender, MouseButtonEventArgs e)
        {
            // Multiselect is enabled, but only FileName, the first selection, is read.
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Multiselect = true;
            fileDialog.Title = "请选择文件";
            fileDialog.Filter = "Excel(*.xls)|*.xls|Excel(*.xlsx)|*.xlsx";
            if (fileDialog.ShowDialog().GetValueOrDefault())
            {
                List<BDData> vs = new List<BDData>();
                IWorkbook wk = null;
                wk = new XSSFWorkbook();
                // The file extension decides the format: .xlsx opens as XSSF and anything else as
                // HSSF. The XSSFWorkbook created just above is replaced in both branches.
                using (FileStream fs = new FileStream(fileDialog.FileName, FileMode.Open, FileAccess.Read))
                {
                    if (fileDialog.FileName.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase))
                        wk = new XSSFWorkbook(fs);
                    else
                        wk = new HSSFWorkbook(fs);
                    fs.Close();
                }

                // The sheet uses a fixed layout: model in B2, range in B3, serial number in E2,
                // unit in B4, decimal places in E4, the factor in B19 when present, and
                // calibration rows in rows 7 to 17.
                ISheet sheet = wk.GetSheetAt(0);
                tbMainSenorXH.Text = sheet.GetRow(1).GetCell(1).ToString();
                tbMainSenorLC.Text = sheet.GetRow(2).GetCell(1).ToString();
                tbMainSenorBH.Text = sheet.GetRow(1).GetCell(4).ToString();

                // The factor cell is optional. When row 19 or its cell is absent, the current
                // factor text is kept.
                if (sheet.GetRow(18) != null && sheet.GetRow(18).GetCell(1) != null)
                    tbMainSenorZLXS.Text = sheet.GetRow(18).GetCell(1).ToString();
                string DW = sheet.GetRow(3).GetCell(1).ToString();
                // A unit string matching none of these cases leaves the unit radio buttons as they
                // were. The same applies to the decimal-places value below.
                if (DW == "N")
                {
                    rbBiaoMainSenorDW_N.IsChecked = true;
                }
                else if (DW == "kN")
                {
                    rbBiaoMainSenorDW_kN.IsChecked = true;
                }
                else if (DW == "MN")
                {
                    rbBiaoMainSenorDW_MN.IsChecked = true;
                }
                else if (DW == "Nm")
                {
                    rbBiaoMainSenorDW_Nm.IsChecked = true;
                }
                else if (DW == "kNm")
                {
                    rbBiaoMainSenorDW_kNm.IsChecked = true;
                }
                else if (DW == "Nmm")
                {
                    rbBiaoMainSenorDW_Nmm.IsChecked = true;
                }
                string XSW = sheet.GetRow(3).GetCell(4).ToString();
                if (XSW == "1")
                {
                    rbgSenorXSW_1.IsChecked = true;
                }
                else if (XSW == "2")
                {
                    rbgSenorXSW_2.IsChecked = true;
                }
                else if (XSW == "3")
                {
                    rbgSenorXSW_3.IsChecked = true;
                }
                else if (XSW == "4")
                {
                    rbgSenorXSW_4.IsChecked = true;
                }

                // The 11 rows (sheet rows 7 to 17) fill the 11 table rows.
                for (int i = 6; i < 17; i++)
                {
                    BDData bDDatacs = new BDData();
                    // Null-conditional reads turn missing rows or cells into empty strings, so a
                    // short sheet yields blank table rows instead of failing.
                    bDDatacs.BDD = sheet.GetRow(i)?.GetCell(0)?.ToString() ?? "";
                    bDDatacs.YQSZ1 = sheet.GetRow(i)?.GetCell(1)?.ToString() ?? "";
                    bDDatacs.YQSZ2 = sheet.GetRow(i)?.GetCell(2)?.ToString() ?? "";
                    bDDatacs.YQSZ3 = sheet.GetRow(i)?.GetCell(3)?.ToString() ?? "";
                    bDDatacs.JPZ = sheet.GetRow(i)?.GetCell(4)?.ToString() ?? "";
                    vs.Add(bDDatacs);

                }

                // Writes the 11 imported rows back into the same control names that
                // ExportBiaoXlsEvent reads, so an exported file round-trips into the table.
                for (int i = 0; i < vs.Count; i++)
                {
                    int line = i + 1;
                    TextBox tbBiaoBD = UIHelper.FindChild<TextBox>(tableBiao, "tbMainBiaoBDD" + line);
                    if (tbBiaoBD != null)
                    {
                        tbBiaoBD.Text = vs[i].BDD;
                    }

                    var border = UIHelper.FindChild<Border>(tableBiao, "bBiao" + line + "_" + 1);
                    var tb = border.Child as TextBox;
                    tb.Text = vs[i].YQSZ1;

                    border = UIHelper.FindChild<Border>(tableBiao, "bBiao" + line + "_" + 2);
                    tb = border.Child as TextBox;
                    tb.Text = vs[i].YQSZ2;

                    border = UIHelper.FindChild<Border>(tableBiao, "bBiao" + line + "_" + 3);
                    tb = border.Child as TextBox;
                    tb.Text = vs[i].YQSZ3;

                    border = UIHelper.FindChild<Border>(tableBiao, "bBiao" + line + "_" + 4);
                    tb = border.Child as TextBox;
                    tb.Text = vs[i].JPZ;
                }
            }
        }

        private void bReadDeviceBiaoEvent(object sender, MouseButtonEventArgs e)
        {
        }
        /// <summary>
        /// Any text that fails IsWordOrNum is cleared entirely, not trimmed, and the caret returns
        /// to the start.
        /// </summary>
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

        /// <summary>
        /// Non-numeric factor text is cleared. The empty or zero case is reported separately by
        /// ZLXS_lostFocus.
        /// </summary>
        private void TbMainSenorZLXS_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!StringHelper.IsNumeric(tbMainSenorZLXS.Text))
            {
                tbMainSenorZLXS.Text = "";
                tbMainSenorZLXS.SelectionStart = 0;
            }
        }

        /// <summary>
        /// Rebuilds the table whenever the custom point count changes. createBiaoTable ignores
        /// counts outside 1 to 10, so partial or empty input does nothing.
        /// </summary>
        private void tbMainSenorBDDS_0_TextChanged(object sender, TextChangedEventArgs e)
        {
            int lc = StringHelper.toInt(tbMainSenorLC.Text);
            int point = StringHelper.toInt(tbMainSenorBDDS_0.Text);
            createBiaoTable(lc, point);
        }

        /// <summary>
        /// Only warns. The empty or zero value is kept in the box.
        /// </summary>
        private void ZLXS_lostFocus(object sender, RoutedEventArgs e)
        {
            TextBox tbTmp = (TextBox)sender;
            if (tbTmp.Text == "" || tbTmp.Text == "0")
                MessageBox.Show("重力加速度不能为0或者空");
        }

        /// <summary>
        /// Also called with null arguments from tbMainSenorLC_TextChanged, so a change of range
        /// rebuilds the table for the selected preset. An empty range exits early.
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

                // The custom option only reveals the count box. The table is built later, when
                // that box's text changes.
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
            catch { }
        }

        /// <summary>
        /// Rebuilds the nominal points as fractions of the range lc. A point count of n gives n + 1
        /// rows including 0, so 10 points fill all 11 rows. currPoint records the count, and
        /// BDDZList is reset so SetBiaoRecordEvent reads the new values.
        /// </summary>
        private void createBiaoTable(int lc, int point)
        {
            if (point <= 0 || point > 10)
            {
                return;
            }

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
            double[] pointVal = null;
            if (point == 5)
            {
                pointVal = new double[6] { 0, 0.2, 0.4, 0.6, 0.8, 1 };

            }
            else if (point == 8)
            {
                // The 8-point preset skips 0.7 and 0.9, giving 9 values from 0 to 1.
                pointVal = new double[9] { 0, 0.1, 0.2, 0.3, 0.4, 0.5, 0.6, 0.8, 1 };

            }
            else if (point == 10)
            {
                pointVal = new double[11] { 0, 0.1, 0.2, 0.3, 0.4, 0.5, 0.6, 0.7, 0.8, 0.9, 1 };
            }
            else
            {
                List<double> vals = new List<double>();
                vals.Add(0);
                // Other counts use an even step rounded to two decimals, and the last point is
                // forced to 1. For example, 3 points give 0, 0.33, 0.66, 1, so lc = 100 gives 0,
                // 33, 66, 100.
                double step = Math.Round(1.0 / point, 2);
                for (int i = 1; i <= point; i++)
                {
                    if (i == point)
                    {
                        vals.Add(1);
                    }
                    else
                    {
                        vals.Add(step * i);
                    }
                }
                pointVal = vals.ToArray();

            }

            if (pointVal != null)
            {
                for (int i = 0; i < pointVal.Length; i++)
                {

                    TextBox tbBiaoBD = UIHelper.FindChild<TextBox>(tableBiao, "tbMainBiaoBDD" + (i + 1));
                    if (tbBiaoBD != null)
                    {
                        // The product uses double's default ToString. BDDZList gets a value only
                        // when the row's box was found, so its indexes stay aligned with the rows.
                        tbBiaoBD.Text = (lc * pointVal[i]).ToString();
                        BDDZList.Add(lc * pointVal[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Clears non-numeric range text, then re-applies the selected point preset against the new
        /// range.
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
        private void tb_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Rejects any typed chunk containing a non-digit, so a decimal point or minus sign
            // cannot be typed into boxes using this handler.
            Regex re = new Regex("[^0-9]+");//只准输入数字
            e.Handled = re.IsMatch(e.Text);
        }
        private void showMsg(string str)
        {
            MessageBox.Show(str);
        }

        /// <summary>
        /// Before switching modes it offers to save data from the mode being left: slow mode saves
        /// grid set 0 plus a plot image, and frequency mode saves grid set 1. Then it shows the
        /// panels for the new mode.
        /// </summary>
        private void funType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Guards against the event firing during page initialisation, before these named
            // elements exist.
            if (dataGrid == null || XHLPanel == null || JSQPanel == null) return;
            ComboBox cb = sender as ComboBox;
            if (preRunMode == (int)RunModeState.RUN_SLOW)
            {
                MessageBoxResult dr = MessageBox.Show("是否保存循环力数据？", "提示", MessageBoxButton.OKCancel, MessageBoxImage.Question);
                if (dr == MessageBoxResult.OK)
                {
                    recordGridDatas(0);
                    isDataRecord[0] = true;
                    plot.Plot.SaveFig(ExportXlsHelper.BaseDir + ExportXlsHelper.UsbJianTemplateRoot + "xhl_test.png");
                }

            }
            else if (preRunMode == (int)RunModeState.RUN_PINLV)
            {
                MessageBoxResult dr = MessageBox.Show("是否保存循环力变动性数据？", "提示", MessageBoxButton.OKCancel, MessageBoxImage.Question);
                if (dr == MessageBoxResult.OK)
                {
                    recordGridDatas(1);
                    isDataRecord[1] = true;
                }
            }
            curRunMode = cb.SelectedIndex;
            if (curRunMode == (int)RunModeState.RUN_DONGTAI)
            {
                dataGrid.Visibility = Visibility.Collapsed;
                XHLPanel.Visibility = Visibility.Collapsed;
                BDXPanel.Visibility = Visibility.Collapsed;
                JSQPanel.Visibility = Visibility.Collapsed;
                Val1Small.Visibility = Visibility.Hidden;
                Val1Panel.Visibility = Visibility.Visible;

                XHLCalcPanel.Visibility = Visibility.Collapsed;
            }
            else if (curRunMode == (int)RunModeState.RUN_SLOW)
            {
                dataGrid.Visibility = Visibility.Visible;
                XHLPanel.Visibility = Visibility.Visible;
                BDXPanel.Visibility = Visibility.Collapsed;
                JSQPanel.Visibility = Visibility.Collapsed;
                Val1Small.Visibility = Visibility.Visible;
                Val1Panel.Visibility = Visibility.Hidden;
                XHLCalcPanel.Visibility = Visibility.Visible;
            }
            else if (curRunMode == (int)RunModeState.RUN_PINLV)
            {
                dataGrid.Visibility = Visibility.Visible;
                XHLPanel.Visibility = Visibility.Collapsed;
                BDXPanel.Visibility = Visibility.Visible;
                JSQPanel.Visibility = Visibility.Collapsed;
                Val1Small.Visibility = Visibility.Visible;
                Val1Panel.Visibility = Visibility.Hidden;
                XHLCalcPanel.Visibility = Visibility.Collapsed;
            }
            else if (curRunMode == (int)RunModeState.RUN_WEICHUAN)
            {
                dataGrid.Visibility = Visibility.Collapsed;
                XHLPanel.Visibility = Visibility.Collapsed;
                BDXPanel.Visibility = Visibility.Collapsed;
                JSQPanel.Visibility = Visibility.Visible;
                Val1Small.Visibility = Visibility.Visible;
                Val1Panel.Visibility = Visibility.Hidden;
                XHLCalcPanel.Visibility = Visibility.Collapsed;
            }
            // preRunMode is updated last, so the next change knows which mode is being left.
            preRunMode = curRunMode;
        }

        private void tbCJZQ_TextChanged(object sender, TextChangedEventArgs e)
        {
            // An empty box is refilled with the previous value. That assignment raises this
            // handler again, and the nested call then parses the restored number.
            if (tbCJZQ.Text.Length == 0)
            {
                tbCJZQ.Text = collectCycle.ToString();
                showMsg("数据不能为空！");
            }
            collectCycle = StringHelper.toInt(tbCJZQ.Text);
        }

        private void tbCJSJ_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tbCJSJ.Text.Length == 0)
            {
                tbCJSJ.Text = collectTime.ToString();
                showMsg("数据不能为空！");
            }
            collectTime = StringHelper.toInt(tbCJSJ.Text);
        }

        private void tbPDYZ_LostFocus(object sender, RoutedEventArgs e)
        {
            if (tbPDYZ.Text.Length == 0)
            {
                tbPDYZ.Text = cycleThreshold.ToString();
                showMsg("判断阈值不能为空！");
            }
        }

        /// <summary>
        /// An empty box is ignored here so the user can clear it while typing. tbPDYZ_LostFocus
        /// restores the old threshold if it is left empty.
        /// </summary>
        private void tbPDYZ_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tbPDYZ.Text.Length == 0)
                return;
            if (!StringHelper.IsNumeric(tbPDYZ.Text))
            {
                // Non-numeric input reverts to the last accepted threshold, so cycleThreshold
                // always holds a parsed number.
                tbPDYZ.Text = cycleThreshold.ToString();
                showMsg("判断阈值只能是数字！");
            }
            else
                cycleThreshold = StringHelper.toDouble(tbPDYZ.Text, -1);
        }

        /// <summary>
        /// Keeps the two sample-rate combo boxes on the same index, whichever one changed, and
        /// applies the rate through setCatchTime.
        /// </summary>
        private void SampleRate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            cbSampleRate.SelectedIndex = cb.SelectedIndex;
            cbSampleRate1.SelectedIndex = cb.SelectedIndex;
            setCatchTime(cb.SelectedIndex);
        }

        /// <summary>
        /// markPoints[0] is the hover marker and is created on first use. It snaps to the nearest
        /// data point, and the plot is redrawn only when the nearest index changes, not on every
        /// mouse move.
        /// </summary>
        private void PlotMouseMove(Object sender, MouseEventArgs e)
        {
            if (isJian || isPreview)
                return;

            if (markPoints.Count == 0)
                addMarkPoint(0, 0, false);


            (double mouseCoordX, double mouseCoordY) = plot.GetMouseCoordinates(0, 0);


            (double pointX, double pointY, int pIndex) = Chart.GetPointNearest(mouseCoordX, mouseCoordY);

            if (markPoints[0].HighlightedIndex != pIndex)
            {
                markPoints[0].HighlightedPoint.X = pointX;
                markPoints[0].HighlightedPoint.Y = pointY;
                markPoints[0].HighlightedIndex = pIndex;


                string val = StringHelper.toStringByDouble(pointY, senorXSW[0]);
                // X values are OLE Automation dates, shown as minutes, seconds and milliseconds. Y
                // is formatted using senorXSW[0].
                string dt = DateTime.FromOADate(pointX).ToString("mm:ss.fff");
                markPoints[0].Tip.Label = dt + "\n" + val;
                markPoints[0].Tip.X = pointX;
                markPoints[0].Tip.Y = pointY;

                markPoints[0].Tip.IsVisible = true;
                markPoints[0].HighlightedPoint.IsVisible = true;
                plot.Refresh();
            }


        }

        /// <summary>
        /// Left click adds a new marker at the nearest data point. Markers from index 1 onward are
        /// the user's.
        /// </summary>
        private void PlotMouseLDown(Object sender, MouseButtonEventArgs e)
        {
            if (isJian || isPreview)
                return;

            (double mouseCoordX, double mouseCoordY) = plot.GetMouseCoordinates(0, 0);


            (double pointX, double pointY, int pIndex) = Chart.GetPointNearest(mouseCoordX, mouseCoordY);

            addMarkPoint(pointX, pointY);
            plot.Refresh();
        }

        private void PlotMouseRDown(Object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Right click removes the user marker whose X is closest to the clicked data point. Y is
        /// not considered. Handled stops the click from reaching other handlers.
        /// </summary>
        private void PlotPrivewRDown(Object sender, MouseButtonEventArgs e)
        {
            if (isJian || isPreview)
                return;

            (double mouseCoordX, double mouseCoordY) = plot.GetMouseCoordinates(0, 0);


            (double pointX, double pointY, int pIndex) = Chart.GetPointNearest(mouseCoordX, mouseCoordY);

            double minX = double.MaxValue;
            int Index = -1;
            // Starts from 1 so the hover marker is never removed. Only the X distance decides
            // which marker is closest.
            for (int i = 1; i < markPoints.Count; i++)
            {
                double distanceX = Math.Abs(markPoints[i].HighlightedPoint.X - pointX);

                if (distanceX < minX)
                {
                    minX = distanceX;
                    Index = i;
                }
            }
            if (Index != -1)
            {
                plot.Plot.Remove(markPoints[Index].HighlightedPoint);
                plot.Plot.Remove(markPoints[Index].Tip);
                markPoints.RemoveAt(Index);
                plot.Refresh();
            }
            e.Handled = true;
        }

        /// <summary>
        /// Shows peak minus valley with the larger decimal count of the two inputs. For example,
        /// "10.25" and "3.1" give 2 decimals and "7.15". The null check covers events raised before
        /// both boxes exist.
        /// </summary>
        private void cfPV_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (cfValley == null || cfPeak == null)
                return;
            if (StringHelper.IsNumeric(cfValley.Text) && StringHelper.IsNumeric(cfPeak.Text))
            {
                int kxs1 = StringHelper.GetDecimalCount(cfPeak.Text);
                int kxs2 = StringHelper.GetDecimalCount(cfValley.Text);
                int kxs = kxs1 > kxs2 ? kxs1 : kxs2;
                cfRange.Content = StringHelper.toStringByDouble(StringHelper.toDouble(cfPeak.Text, -1) - StringHelper.toDouble(cfValley.Text, -1), kxs);
            }
        }

        /// <summary>
        /// Imports the chosen template, then stores its path under SelectUSBExcelFile. This indexer
        /// assumes the key already exists, which GetPreSaveData ensures on first run.
        /// RefreshSection makes later AppSettings reads see the new value.
        /// </summary>
        private void bSelectFileEvent(object sender, MouseButtonEventArgs e)
        {
            string str = ExportXlsHelper.SelectJianTemplate(ExportXlsHelper.UsbJianTemplateRoot);
            ImportExcelDataToUI(str);
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            config.AppSettings.Settings["SelectUSBExcelFile"].Value = str;
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
        }
        /// <summary>
        /// Restores the last selected template at start-up. On first run it only adds the key with
        /// the default template path and imports nothing. An empty stored path also skips the
        /// import.
        /// </summary>
        private void GetPreSaveData()
        {
            string oldPath = ConfigurationManager.AppSettings["SelectUSBExcelFile"];
            if (oldPath == null)
            {
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                config.AppSettings.Settings.Add("SelectUSBExcelFile", ExportXlsHelper.UsbJianTemplateFile);
                config.Save(ConfigurationSaveMode.Modified);
                ConfigurationManager.RefreshSection("appSettings");
            }
            else
            {
                if (oldPath.Length > 0)
                {
                    ImportExcelDataToUI(oldPath);
                    ExportXlsHelper.SetUSBJianTemplate(oldPath);
                }
            }
        }
    }
}
