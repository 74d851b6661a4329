/*
 * Drives the force-sensor calibration table and the record export for this page. Calibration is
 * toggled by isBiao: starting it selects the first cell and asks the device to upload data. Each
 * record click then writes the live reading into the selected "bBiao{row}_{col}" cell, averages
 * that row's columns 1 to 3 into column 4 and moves the selection on. createBiaoTable fills the
 * point column from the range and point count and keeps the same values in BDDZList. Saving
 * rebuilds senorDataList from the table, checks it and computes segment slopes, and on
 * confirmation exports the table to Excel; bReadBiaoFileEvent loads such a file back into the
 * table.
 */
using DaltaRen.Model;
using Microsoft.Win32;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using ScottPlot;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace DaltaRen
{
    public partial class ForceProSWindow : Page
    {

        #region



        /// <summary>
        /// Gathers the header text boxes, ten rows of the normalRecord grid and four summary
        /// values, and hands them with recordGridData and isDataRecord to ExportXlsHelper;
        /// bJianRecordExportxls_Event calls it after capturing the current mode's data.
        /// </summary>
        private void exportJianData()
        {
            Model.ExportUsbDataMDL exportMDL = new Model.ExportUsbDataMDL();
            exportMDL.CCBH = tbCGCCBH.Text.ToString();
            exportMDL.KHMC = tbCGKHMC.Text.ToString();
            exportMDL.YQMC = tbCGYQMC.Text.ToString();
            exportMDL.XH = tbCGXH.Text.ToString();
            exportMDL.LC = tbCGLC.Text.ToString();
            exportMDL.SCCJ = tbCGSCCJ.Text.ToString();
            exportMDL.CCYJ = CBCGCCYJ.Text.ToString();
            exportMDL.CCDD = tbCGCCDD.Text.ToString();
            exportMDL.WD = tbCGWD.Text.ToString();
            exportMDL.SD = tbCGSD.Text.ToString();
            exportMDL.JDRQ = tbCGJDRQ.Text.ToString();

            exportMDL.JianLDXDWC = tbJianLDXDWC.Text.ToString();
            exportMDL.JianLDPY = tbJianLDPY.Text.ToString();

            List<USBJDData> usbJDDataList = new List<USBJDData>();
            // Rows 1 to 10 each add one USBJDData, even when every cell in the row is empty, so
            // the list always has ten entries.
            for (int i = 1; i <= 10; i++)
            {
                USBJDData modelData = new USBJDData();
                //标准值
                var tbBiaz = UIHelper.FindChild<TextBox>(normalRecord, "tbBiaoJD" + i);
                modelData.JDD = tbBiaz.Text;
                //量程遍跳转
                for (int j = 1; j <= 8; j++)
                {
                    // Cells are named "bJian{row}_{col}"; there is no null check here, so every
                    // one of the 80 borders must exist and hold a TextBox.
                    Border border = UIHelper.FindChild<Border>(normalRecord, "bJian" + i + "_" + j);
                    TextBox tbBiao = border.Child as TextBox;
                    // A cell holds two readings separated by one comma, e.g. "12.3,12.5" gives
                    // values[0]="12.3" and values[1]="12.5"; text with no comma or with two commas
                    // is skipped and leaves that pair unset.
                    string[] values = tbBiao.Text.Split(',');
                    if (values.Length != 2)
                    {
                        continue;
                    }
                    // Columns 1 to 6 map to the reading pairs YQSZ1j and YQSZ2j, column 7 to the
                    // JPZ pair and column 8 to the PLZ pair.
                    if (j == 1)
                    {
                        modelData.YQSZ11 = values[0];
                        modelData.YQSZ21 = values[1];
                    }
                    else if (j == 2)
                    {
                        modelData.YQSZ12 = values[0];
                        modelData.YQSZ22 = values[1];
                    }
                    else if (j == 3)
                    {
                        modelData.YQSZ13 = values[0];
                        modelData.YQSZ23 = values[1];
                    }
                    else if (j == 4)
                    {
                        modelData.YQSZ14 = values[0];
                        modelData.YQSZ24 = values[1];
                    }
                    else if (j == 5)
                    {
                        modelData.YQSZ15 = values[0];
                        modelData.YQSZ25 = values[1];
                    }
                    else if (j == 6)
                    {
                        modelData.YQSZ16 = values[0];
                        modelData.YQSZ26 = values[1];
                    }
                    else if (j == 7)
                    {
                        modelData.JPZ1 = values[0];
                        modelData.JPZ2 = values[1];
                    }
                    else if (j == 8)
                    {
                        modelData.PLZ1 = values[0];
                        modelData.PLZ2 = values[1];
                    }
                }
                usbJDDataList.Add(modelData);
            }
            xhldata[0] = StringHelper.toDouble(tbXHZQ.Text, -1) ;
            xhldata[1] = StringHelper.toDouble(tbXHPL.Text, -1);
            xhldata[2] = StringHelper.toDouble(tbXHJS.Text, -1);
            // TrimEnd removes every trailing percent sign before parsing, so "0.5%" is read as
            // 0.5.
            xhldata[3] = StringHelper.toDouble(tbJSWC.Text.TrimEnd('%'), -1);

            ExportXlsHelper.ExportUsbJianData(exportMDL, usbJDDataList, recordGridData, isDataRecord, xhldata, forceProS: true);
        }

        /// <summary>
        /// Handles the record-export button. In run mode 1 or 2 it first captures that mode's
        /// record data into slot curRunMode - 1 and marks the slot as recorded; other modes export
        /// whatever was captured earlier.
        /// </summary>
        private void bJianRecordExportxls_Event(object sender, MouseButtonEventArgs e)
        {
            if (curRunMode == 1 || curRunMode == 2)
            {
                // 根据量程截取串口数据
                recordGridDatas(curRunMode - 1);
                // Mode 1 maps to index 0 and mode 2 to index 1 of isDataRecord.
                isDataRecord[curRunMode - 1] = true;
                // 实时曲线图保存

                if (curRunMode == 1)
                    plot.Plot.SaveFig(ExportXlsHelper.BaseDir + ExportXlsHelper.ForceProSJianTemplateRoot + "xhl_test.png"); // 图片保存
            }
            exportJianData();
        }



        #endregion


        #region 按钮事件


        private void bJianSelectExportxls_Event(object sender, MouseButtonEventArgs e)
        {
         
        }

        private void bZhengRecordExportxls_Event(object sender, MouseButtonEventArgs e)
        {
           
        }

        private void bZhengSelectExportxls_Event(object sender, MouseButtonEventArgs e)
        {
         
        }





        /// <summary>
        /// Reads the channel number from the clicked border's name, e.g. "btnClrZ3" gives 3, and
        /// only traces it. int.Parse throws when the suffix is not a whole number, and a sender
        /// that is not a Border makes border null.
        /// </summary>
        private void btnTClearZeroEvent(object sender, MouseButtonEventArgs e)
        {
            Border border = sender as Border;
            string borderName = border.Name;
            if (borderName.StartsWith("btnClrZ"))
            {
                string chanel = borderName.Replace("btnClrZ", "");
                int chanelNo = int.Parse(chanel);
                StringHelper.TraceLine("click " + chanelNo, true);
            }
        }
        /// <summary>
        /// Callers use the null result to skip borders whose child is not a TextBox.
        /// </summary>
        private TextBox GetBiaoTextBox(Border border)
        {
            if (border.Child is TextBox)
            {
                return border.Child as TextBox;
            }
            else return null;
        }
        /// <summary>
        /// After confirmation, empties columns 1 to 6 of rows 1 to 10 in normalRecord; columns 7
        /// and 8 keep their text. Borders that are not found are skipped.
        /// </summary>
        private void bClearJianDingData_MouseDown(object sender, MouseButtonEventArgs e)
        {
            MessageBoxResult result = System.Windows.MessageBox.Show("确定清空表格吗？", "提示", MessageBoxButton.OKCancel, MessageBoxImage.Question);
            if (result == MessageBoxResult.OK)
            {
                for (int i = 1; i <= 6; i++)
                {
                     
                    for (int j = 1; j <= 10; j++)
                    {
                        Border bBiao = UIHelper.FindChild<Border> (normalRecord, "bJian" + j + "_" + i);
                        if (bBiao != null)
                        {
                            TextBox tbBiao = GetBiaoTextBox(bBiao);
                            if (tbBiao != null)
                            {
                                tbBiao.Text = "";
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
        /// 停止标定
        /// </summary>
        private void endSenorBiaoDing()
        {
            // Only a connected device changes state. If it is not connected, isBiao stays true, so
            // the next click on the button tries to stop again.
            if (mIsConnect)
            {
                lbRealVal1.Content = "--";
                lbRealValSmall1.Content = "--";
                lbFPmax1.Content = "--";
                lbFPmin1.Content = "--";
                lbFVmax1.Content = "--";
                lbFVmin1.Content = "--";
                lbFPVmax1.Content = "--";
                lbFPVmin1.Content = "--";
                isBiao = false;
                lbStartBiaoDing.Content = "开始标定";
                // Passing isBiao, now false, tells the device to stop uploading.
                requestDataUpload(isBiao);
            }
            else
            {
                showMsg("停止标定失败");
            }
        }
        /// <summary>
        /// 开始标定
        /// </summary>
        private void startSenorBiaoDing()
        {
            // Clears lmdBufs and selects cell bBiao1_1, so the first recorded reading lands in row
            // 1, column 1.
            if (mIsConnect)
            {
                lmdBufs.Clear();
                Border border = UIHelper.FindChild<Border>(tableBiao, "bBiao1_1");
                setBorderSelect(border);
                lbStartBiaoDing.Content = "停止标定";
                lbRealVal1.Content = "--";
                lbRealValSmall1.Content = "--";
                lbFPmax1.Content = "--";
                lbFPmin1.Content = "--";
                lbFVmax1.Content = "--";
                lbFVmin1.Content = "--";
                lbFPVmax1.Content = "--";
                lbFPVmin1.Content = "--";
                isBiao = true;
                requestDataUpload(isBiao);
            }
            else
            {
                showMsg("没有设备接入");
            }
        }

        /// <summary>
        /// The same button starts or stops calibration depending on isBiao.
        /// </summary>
        private void bBeginBiao_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (isBiao)
            {
                endSenorBiaoDing();
            }
            else
            {
                startSenorBiaoDing();
            }
        }

        /// <summary>
        /// Rebuilds senorDataList from the table instead of from the clicks recorded so far.
        /// Reading stops at the first missing or empty point box, so rows after a gap are ignored.
        /// </summary>
        private void saveSenorDataList()
        {
            senorDataList.Clear();
            for (int i = 1; i <= 11; i++)
            {
                TextBox tb = UIHelper.FindChild<TextBox>(tableBiao, "tbMainBiaoBDD" + i);
                if (tb == null || tb.Text == "")
                {
                    break;
                }
                // The loop runs once: only column 4, the row average, is taken as the raw record.
                for (int j = 4; j <= 4; j++)
                {
                    SenorBDData bdModel = new SenorBDData();
                    Border border = UIHelper.FindChild<Border>(tableBiao, "bBiao" + i + "_" + j);
                    TextBox tbBiao = border.Child as TextBox;
                    // The average is divided by the device ratio and then by the manual ratio of
                    // the current channel; e.g. an average of 2000 with ratios 10 and 2 gives a
                    // Record of 100.
                    bdModel.Record = StringHelper.toDouble(tbBiao.Text, -1)  / getDevRatio() / ManSetRatios[curBiaoChanel];
                    bdModel.BDD = StringHelper.toDouble(tb.Text, -1);
                    senorDataList.Add(bdModel);
                }
            }
            // List.Sort uses SenorBDData's default comparison, and that order decides which points
            // are paired for the slopes in bBiaoSave_MouseDown.
            senorDataList.Sort();
        }

        /// <summary>
        /// Checks in turn: at least two points, a first point of 0 after sorting, non-empty model,
        /// range and serial, and not all point boxes 0 or empty and not all averages empty. Each
        /// failed check shows a message and returns before anything is exported.
        /// </summary>
        private async void bBiaoSave_MouseDown(object sender, MouseButtonEventArgs e)
        {
            saveSenorDataList();
            int dataSize = senorDataList.Count;
            if (dataSize < 2)
            {
                showMsg("请先记录三组数据");
                return;
            }
            else if (senorDataList[0].BDD != 0)
            {
                showMsg("请先记录0值");
                return;
            }
            if (tbMainSenorXH.Text == "" || tbMainSenorLC.Text == "" || tbMainSenorBH.Text == "")
            {
                showMsg("型号、量程或者出厂编号都不能为空");
                return;
            }
            bool isAvgEmpty = true;
            bool isBDEmpty = true;
            // All 11 rows are read without null checks, so every point box and every column-4
            // border must exist.
            for (int i = 1; i <= 11; i++)
            {

                var tbBiaoBD = UIHelper.FindChild<TextBox>(tableBiao, "tbMainBiaoBDD" + i);
                if (tbBiaoBD.Text == "0" || tbBiaoBD.Text == "")
                {

                }
                else
                    isBDEmpty = false;
                Border bBiao = UIHelper.FindChild<Border>(tableBiao, "bBiao" + i + "_" + 4);
                TextBox tbBiao = bBiao.Child as TextBox;
                if (tbBiao.Text == "")
                {

                }
                else
                    isAvgEmpty = false;
            }
            if (isAvgEmpty | isBDEmpty)
            {
                showMsg("标定点不能全为0，平均值不能全为空");
                return;
            }

            string Kstring = "";
            for (int i = 1; i < senorDataList.Count; i++)
            {

                // Slope of each segment between neighbouring points: e.g. points (Record 0, BDD 0)
                // and (Record 1000, BDD 200) give K = 0.2. The operands are doubles, so two equal
                // Record values give infinity or NaN rather than an exception.
                senorDataList[i].K = (senorDataList[i].BDD - senorDataList[i - 1].BDD) / (senorDataList[i].Record - senorDataList[i - 1].Record);
                if (i == dataSize - 1)
                {
                    // Kstring takes the form "record+K+record+K", with each record cut to an
                    // integer; e.g. two segments give "1000+0.2+2000+0.25". The segment at
                    // dataSize - 1 gets no trailing "+".
                    Kstring = Kstring + StringHelper.toInt(senorDataList[i].Record) + "+" + senorDataList[i].K;
                }
                else
                {
                    Kstring = Kstring + StringHelper.toInt(senorDataList[i].Record) + "+" + senorDataList[i].K + "+";
                }
            }

            MessageBoxResult result = System.Windows.MessageBox.Show("是否保存标定数据", "提示", MessageBoxButton.OKCancel, MessageBoxImage.Question);
            if (result == MessageBoxResult.OK)
            {
                // The export reads the table cells again; it does not use senorDataList or the
                // slopes.
                ExportBiaoXlsEvent(null, null);
            }

        }

        #endregion


        #region 标定相关函数
        /// <summary>
        /// 设置平均值
        /// </summary>
        /// <param name="border"></param>
        private void setBiaoAverageVal(Border border)
        {
            // Takes the row number from the border name, e.g. "bBiao3_2" gives row 3, and averages
            // columns 1 to 3 of that row from biaoControls. Empty or non-numeric cells are left
            // out of both the sum and the count, so "10", "" and "12" give 11.
            string borderName = border.Name;
            borderName = borderName.Replace("bBiao", "");
            string[] borderXY = borderName.Split('_');
            if (borderXY.Length == 2)
            {
                int row = StringHelper.toInt(borderXY[0]);
                int colum = StringHelper.toInt(borderXY[1]);
                decimal sum = 0;
                int filledCount = 0;
                for (int i = 1; i <= 3; i++)
                {
                    Border bBiao = biaoControls["bBiao" + row + "_" + i] as Border;
                    TextBox tbBiao = GetBiaoTextBox(bBiao);
                    decimal cellVal;
                    if (tbBiao != null && tbBiao.Text.ToString() != "" && decimal.TryParse(tbBiao.Text, out cellVal))
                    {
                        sum += cellVal;
                        filledCount++;
                    }
                }
                Border borderAvg = biaoControls["bBiao" + row + "_" + 4] as Border;
                TextBox tbAvg = GetBiaoTextBox(borderAvg);
                // When no reading is filled, filledCount is 0 and the average cell is left as it was
                // instead of dividing by zero.
                if (tbAvg != null && filledCount != 0)
                {
                    tbAvg.Text = StringHelper.toStringByDecimal(sum / filledCount, 5);
                }
            }
        }

        /// <summary>
        /// 记录当前标定值
        /// </summary>
        private void SetBiaoRecordEvent(object sender, MouseButtonEventArgs e)
        {
            // Runs only when a cell is selected. The point value comes from BDDZList[row - 1], so
            // a row past the end of BDDZList throws. Record is parsed from the live label content
            // as it is.
            if (selectBorder != null)
            {
                TextBox tbBiao = GetBiaoTextBox(selectBorder);
                string borderName = selectBorder.Name;
                borderName = borderName.Replace("bBiao", "");
                string[] borderXY = borderName.Split('_');
                if (borderXY.Length == 2)
                {
                    SenorBDData bdModel = new SenorBDData();
                    bdModel.BDD = BDDZList[StringHelper.toInt(borderXY[0]) - 1];
                    bdModel.Record = StringHelper.toDouble(lbRealLMD.Content, DataBit);
                    if (tbBiao != null)
                    {
                        // The cell shows the reading with every minus sign removed, e.g. "-12.5"
                        // appears as "12.5"; text that is not numeric after that appears as "0".
                        string realVal = lbRealLMD.Content.ToString();
                        realVal = realVal.Replace("-", "");
                        tbBiao.Text = StringHelper.IsNumeric(realVal) ? realVal : "0";
                    }
                    // The average is recalculated after the new reading is written, so column 4
                    // always reflects the current cell.
                    setBiaoAverageVal(selectBorder);
                    // These entries are discarded when saveSenorDataList clears and rebuilds the
                    // list on save.
                    senorDataList.Add(bdModel);
                    Border nextBorder = getNextBiaoBorder(selectBorder);
                    if (nextBorder != null)
                        setBorderSelect(nextBorder);
                }
            }
        }


        #endregion

        #region 保存标定传感器信息

        /// <summary>
        /// Copies the sensor header fields into senorMDL. The decimal-places radio group falls back
        /// to "1" when none is checked; DW keeps whatever value senorMDL already had when no unit
        /// is checked.
        /// </summary>
        private void getMainSenorInfo(SenorMDL senorMDL)
        {
            senorMDL.ZLXS = tbMainSenorZLXS.Text;
            senorMDL.LC = tbMainSenorLC.Text;
            senorMDL.BH = tbMainSenorBH.Text;
            senorMDL.XH = tbMainSenorXH.Text;
            if (rbgSenorXSW_1.IsChecked == true)
            {
                senorMDL.XSW = "1";
            }
            else if (rbgSenorXSW_2.IsChecked == true)
            {
                senorMDL.XSW = "2";
            }
            else if (rbgSenorXSW_3.IsChecked == true)
            {
                senorMDL.XSW = "3";
            }
            else if (rbgSenorXSW_4.IsChecked == true)
            {
                senorMDL.XSW = "4";
            }
            else
            {
                senorMDL.XSW = "1";
            }
            if (rbBiaoMainSenorDW_N.IsChecked == true)
            {
                senorMDL.DW = "N";
            }
            else if (rbBiaoMainSenorDW_kN.IsChecked == true)
            {
                senorMDL.DW = "kN";
            }
            else if (rbBiaoMainSenorDW_MN.IsChecked == true)
            {
                senorMDL.DW = "MN";
            }
            else if (rbBiaoMainSenorDW_Nm.IsChecked == true)
            {
                senorMDL.DW = "Nm";
            }
            else if (rbBiaoMainSenorDW_kNm.IsChecked == true)
            {
                senorMDL.DW = "kNm";
            }
            else if (rbBiaoMainSenorDW_Nmm.IsChecked == true)
            {
                senorMDL.DW = "Nmm";
            }
        }

        /// <summary>
        /// Builds the export model from the header controls and today's date in a Chinese
        /// year-month-day format, then reads all 11 table rows. Column 4 is exported as JPZ. Every
        /// border must exist and hold a TextBox.
        /// </summary>
        private void ExportBiaoXlsEvent(object sender, MouseButtonEventArgs e)
        {
            SenorMDL mdl = new SenorMDL();
            getMainSenorInfo(mdl);
           
            mdl.BCBDRQ = DateTime.Now.ToString("yyyy年MM月dd日");
            mdl.initDic();
            List<BDData> bdList = new List<BDData>();
            for (int i = 1; i <= 11; i++)
            {
                BDData bdData = new BDData();
                var tbBiaoBD = UIHelper.FindChild<TextBox>( tableBiao, "tbMainBiaoBDD" + i);
                bdData.BDD = tbBiaoBD.Text;
                Border bBiao = UIHelper.FindChild<Border>(tableBiao, "bBiao" + i + "_" + 1);
                TextBox tbBiao = bBiao.Child as TextBox;
                bdData.YQSZ1 = tbBiao.Text;
                bBiao = UIHelper.FindChild<Border>(tableBiao, "bBiao" + i + "_" + 2);
                tbBiao = bBiao.Child as TextBox;
                bdData.YQSZ2 = tbBiao.Text;
                bBiao = UIHelper.FindChild<Border>(tableBiao, "bBiao" + i + "_" + 3);
                tbBiao = bBiao.Child as TextBox;
                bdData.YQSZ3 = tbBiao.Text;
                bBiao = UIHelper.FindChild<Border>(tableBiao, "bBiao" + i + "_" + 4);
                tbBiao = bBiao.Child as TextBox;
                bdData.JPZ = tbBiao.Text;
                bdList.Add(bdData);


            }
            ExportXlsHelper.ExportBiaoData(mdl, bdList, ExportXlsHelper.ForceProSBiaoTemplateExportPath, true);
        }


        /// <summary>
        /// Although Multiselect is on, only dialog.FileName, the first selected file, is read.
        /// </summary>
        private void bReadBiaoFileEvent(object sender, MouseButtonEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Multiselect = true;//该值确定是否可以选择多个文件
            dialog.Title = "请选择文件";

            dialog.Filter = "Excel(*.xls)|*.xls|Excel(*.xlsx)|*.xlsx";
            if (dialog.ShowDialog() == true)
            {

                List<BDData> bdList = new List<BDData>();
                IWorkbook workbook = null;
                // This empty workbook is replaced in both branches below.
                workbook = new XSSFWorkbook();
                using (System.IO.FileStream fsSource = new System.IO.FileStream(dialog.FileName, FileMode.Open, FileAccess.Read))
                {
                    // The extension picks the format: ".xlsx", in any case, opens as XSSF and
                    // anything else as HSSF (.xls).
                    if (dialog.FileName.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase))
                        workbook = new XSSFWorkbook(fsSource);
                    else
                        workbook = new HSSFWorkbook(fsSource);
                    fsSource.Close();
                }
                // Cell positions follow the calibration export template: model, range, unit and
                // decimal places sit in the header rows, and points are on rows 6 to 16. A missing
                // row or cell there throws, except for row 18, which is checked.
                ISheet sheet = workbook.GetSheetAt(0);

                // Header cells are read zero-based: row 1 column 1 is the model, row 2 column 1
                // the range, row 1 column 4 the serial, row 3 columns 1 and 4 the unit and decimal
                // places, and row 18 column 1 ZLXS.
                tbMainSenorXH.Text = sheet.GetRow(1).GetCell(1).ToString();
                // Setting the range raises its TextChanged handler, which can rebuild the point
                // column; the table rows are written afterwards, so the file's values replace
                // those generated points.
                tbMainSenorLC.Text = sheet.GetRow(2).GetCell(1).ToString();
                tbMainSenorBH.Text = sheet.GetRow(1).GetCell(4).ToString();
                if (sheet.GetRow(18) != null && sheet.GetRow(18).GetCell(1) != null)
                    tbMainSenorZLXS.Text = sheet.GetRow(18).GetCell(1).ToString();
                // A unit text that matches none of the six options leaves the unit radio buttons
                // as they were; the same holds for decimal places below.
                string dw = sheet.GetRow(3).GetCell(1).ToString();
                if (dw == "N")
                {
                    rbBiaoMainSenorDW_N.IsChecked = true;
                }
                else if (dw == "kN")
                {
                    rbBiaoMainSenorDW_kN.IsChecked = true;
                }
                else if (dw == "MN")
                {
                    rbBiaoMainSenorDW_MN.IsChecked = true;
                }
                else if (dw == "Nm")
                {
                    rbBiaoMainSenorDW_Nm.IsChecked = true;
                }
                else if (dw == "kNm")
                {
                    rbBiaoMainSenorDW_kNm.IsChecked = true;
                }
                else if (dw == "Nmm")
                {
                    rbBiaoMainSenorDW_Nmm.IsChecked = true;
                }
                string xsw = sheet.GetRow(3).GetCell(4).ToString();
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
                

                // The eleven point rows fill the eleven table rows.
                for (int i = 6; i < 17; i++)
                {
                    BDData bdData = new BDData();

                    // A missing row or cell becomes an empty string here rather than throwing.
                    bdData.BDD = sheet.GetRow(i)?.GetCell(0)?.ToString() ?? "";
                    bdData.YQSZ1 = sheet.GetRow(i)?.GetCell(1)?.ToString() ?? "";
                    bdData.YQSZ2 = sheet.GetRow(i)?.GetCell(2)?.ToString() ?? "";
                    bdData.YQSZ3 = sheet.GetRow(i)?.GetCell(3)?.ToString() ?? "";
                    bdData.JPZ = sheet.GetRow(i)?.GetCell(4)?.ToString() ?? "";
                    bdList.Add(bdData);
                }
                // Only the point box is null-checked; the four reading borders of each of the 11
                // rows must exist.
                for (int i = 0; i < bdList.Count; i++)
                {
                    int j = i + 1;
                    TextBox tbBiaoBD = UIHelper.FindChild<TextBox>(tableBiao, "tbMainBiaoBDD" + j);
                    if (tbBiaoBD != null)
                    {
                        tbBiaoBD.Text = bdList[i].BDD;
                    }
                    Border bBiao = UIHelper.FindChild<Border>(tableBiao, "bBiao" + j + "_" + 1);
                    TextBox tbBiao = bBiao.Child as TextBox;
                    tbBiao.Text = bdList[i].YQSZ1;
                    bBiao = UIHelper.FindChild<Border>(tableBiao, "bBiao" + j + "_" + 2);
                    tbBiao = bBiao.Child as TextBox;


                    tbBiao.Text = bdList[i].YQSZ2;
                    bBiao = UIHelper.FindChild<Border>(tableBiao, "bBiao" + j + "_" + 3);
                    tbBiao = bBiao.Child as TextBox;
                    tbBiao.Text = bdList[i].YQSZ3;
                    bBiao = UIHelper.FindChild<Border>(tableBiao, "bBiao" + j + "_" + 4);
                    tbBiao = bBiao.Child as TextBox;
                    tbBiao.Text = bdList[i].JPZ;
                }



            }

        }

        /// <summary>
        /// Parses a "B+K+B+K" string into pairs, with a fixed (0, 0) entry in front; a trailing
        /// value without a partner is dropped. Each point value is then built up across the
        /// segments: BDD_0 = 0 and BDD_i = (B_i - B_{i-1}) * K_i + BDD_{i-1}. For example,
        /// "1000+0.2+2000+0.25" gives BDD 0, 200 and 450.
        /// </summary>
        private void KstringToData(string kstring)
        {
            string[] kArray = kstring.Split('+');
            int index = 0;
            List<BDData> kdata = new List<BDData>();
            BDData kmodel = new BDData();
            kmodel.B = 0;
            kmodel.K = 0;
            kdata.Add(kmodel);

            kmodel = new BDData();
            for (int i = 0; i < kArray.Length; i++)
            {
                index++;
                if (index == 1)
                {
                    // Odd positions (index 1) are the break values B, and even positions (index 2)
                    // are the slopes K that complete a pair.
                    kmodel.B = StringHelper.toDecimalKeXue(kArray[i]);
                }
                if (index == 2)
                {
                    kmodel.K = StringHelper.toDecimalKeXue(kArray[i]);
                    kdata.Add(kmodel);
                    kmodel = new BDData();
                    index = 0;
                }
            }

            for (int i = 0; i < kdata.Count; i++)
            {
                if (i == 0)
                {
                    kdata[i].BDD =( kdata[i].B * kdata[i].K).ToString();
                }
                else
                {
                    // The previous point value is parsed back from its string form, so each step
                    // builds on the value stored just before it.
                    kdata[i].BDD = ((kdata[i].B - kdata[i - 1].B)* kdata[i].K
                        + StringHelper.toDecimal( kdata[i - 1].BDD,-1)).ToString();
                }
            }
            // Clears rows 1 to 10 only; row 11 keeps its old contents.
            for (int i = 0; i < 10; i++)
            {
                int j = i + 1;
                TextBox tbBiaoBD = UIHelper.FindChild<TextBox>(tableBiao, "tbMainBiaoBDD" + j);
                if (tbBiaoBD != null)
                {
                    tbBiaoBD.Text = "";
                }
                Border bBiao1 = UIHelper.FindChild<Border>(tableBiao, "bBiao" + j + "_" + 1);
                TextBox tbBiao1 = bBiao1.Child as TextBox;
                tbBiao1.Text = "";

                bBiao1 = UIHelper.FindChild<Border>(tableBiao, "bBiao" + j + "_" + 2);
                tbBiao1 = bBiao1.Child as TextBox;
                tbBiao1.Text = "";

                bBiao1 = UIHelper.FindChild<Border>(tableBiao, "bBiao" + j + "_" + 3);
                tbBiao1 = bBiao1.Child as TextBox;
                tbBiao1.Text = "";

                bBiao1 = UIHelper.FindChild<Border>(tableBiao, "bBiao" + j + "_" + 4);
                tbBiao1 = bBiao1.Child as TextBox;
                tbBiao1.Text = "";
            }
            // Rows are filled in kdata order, starting with the fixed zero entry in row 1. Column
            // 4 receives B multiplied by the device ratio and is rounded and formatted with the
            // device's data bit.
            for (int i = 0; i < kdata.Count; i++)
            {
                int j = i + 1;
                TextBox tbBiaoBD = UIHelper.FindChild<TextBox>(tableBiao, "tbMainBiaoBDD" + j);
                if (tbBiaoBD != null)
                {
                    tbBiaoBD.Text = StringHelper.toStringByDouble( StringHelper.toDouble( kdata[i].BDD,2),-1);
                }
                Border bBiao4 = UIHelper.FindChild<Border>(tableBiao, "bBiao" + j + "_" + 4);
                TextBox tbBiao4 = bBiao4.Child as TextBox;
                tbBiao4.Text = StringHelper.toStringByDouble(StringHelper.toDouble( kdata[i].B * Convert.ToDecimal(DeviceHelper.getDeviceRatio()),DeviceHelper.getDeviceDataBit()), DeviceHelper.getDeviceDataBit());
            }
        }
      

        /// <summary>
        /// Stops the device upload before showing the sensor choice panel.
        /// </summary>
        private void bExportDeviceBiaoEvent(object sender, MouseButtonEventArgs e)
        {
            requestDataUpload(false);
            sensorChoose.Visibility = Visibility.Visible;
        }

        #endregion

        #region 基础功能
        /// <summary>
        /// Text that fails the check is cleared completely, not trimmed, and the caret is moved to
        /// the start. The same rule applies to the serial and ZLXS boxes below.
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

        private void TbMainSenorZLXS_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!StringHelper.IsNumeric(tbMainSenorZLXS.Text))
            {
                tbMainSenorZLXS.Text = "";
                tbMainSenorZLXS.SelectionStart = 0;
            }
        }



        /// <summary>
        /// A custom point count outside 1 to 10 is ignored by createBiaoTable, so the table stays
        /// as it was.
        /// </summary>
        private void tbMainSenorBDDS_0_TextChanged(object sender, TextChangedEventArgs e)
        {
            int lc = StringHelper.toInt(tbMainSenorLC.Text);
            int pointNum = StringHelper.toInt(tbMainSenorBDDS_0.Text);

            createBiaoTable(lc, pointNum);
        }

  

        /// <summary>
        /// Only warns when the box is left; the empty or zero value is kept.
        /// </summary>
        private void ZLXS_lostFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            if (textBox.Text == "" || textBox.Text == "0")
                System.Windows.MessageBox.Show("重力加速度不能为0或者空");
        }
        /// <summary>
        /// Also called from the range box's TextChanged handler with null arguments. An empty range
        /// returns early. The custom option only shows its count box and label, and the table is
        /// built once a count is typed. Any exception, including the cast of a null IsChecked, is
        /// swallowed and leaves the table unchanged.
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
                if ((bool)rbgMainSenorBDDS_0.IsChecked)
                {
                    tbMainSenorBDDS_0.Visibility = Visibility.Visible;
                    lbMainSenorBDDS.Visibility = Visibility.Visible;
                }
                else if ((bool)rbgMainSenorBDDS_5.IsChecked)
                {
                    createBiaoTable(lc, 5);
                }
                else if ((bool)rbgMainSenorBDDS_8.IsChecked)
                {
                    
                    createBiaoTable(lc, 8); 
                }

            }
            catch
            {
                //ignore
            }
        }

        /// <summary>
        /// Counts outside 1 to 10 return early and leave currPoint and the table untouched.
        /// Otherwise the 11 point boxes and BDDZList are cleared and refilled from fractions of the
        /// range.
        /// </summary>
        private void createBiaoTable(int lc, int point)
        {
            if (point <= 0 || point > 10)
            {
                return;
            }
            this.currPoint = point;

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
            double[] pointsDouble = null;
            if (point == 5)
            {
                // Five points give six values, from 0 to the full range.
                pointsDouble = new double[] { 0, 0.2, 0.4, 0.6, 0.8, 1 }; 
            }else  if (point == 8)
            {
                // The 8-point layout has nine values and no 0.7 step.
                pointsDouble = new double[] { 0, 0.1, 0.2, 0.3, 0.4,0.5,0.6,0.8, 1.0 };
            }
            else if (point == 10)
            {
                pointsDouble = new double[] { 0,0.1,0.2,0.3,0.4,0.5,0.6, 0.7, 0.8, 0.9, 1.0 };
               
            }
            else
            {
                // Other counts use a step rounded to two decimals, with the last fraction forced
                // to 1; e.g. 3 points give 0, 0.33, 0.66 and 1.
                List<double> fractionList = new List<double>();
                fractionList.Add(0);
                double step = Math.Round(1.0/ point, 2) ;
                for (int i = 1; i <= point; i++)
                {
                    if (i == point)
                    {
                        fractionList.Add(1);
                    }
                    else
                    {
                        fractionList.Add(step * i);
                    }
                }
                pointsDouble = fractionList.ToArray();
            }
           
            if (pointsDouble != null)
            {
                for (int i = 0; i < pointsDouble.Length; i++)
                {
                    // BDDZList gains an entry only where a point box is found, so BDDZList[row -
                    // 1] in SetBiaoRecordEvent matches a row only when all earlier boxes exist.
                    // For example, range 200 with 4 points gives 0, 50, 100, 150 and 200.
                    TextBox tbBiaoBD = UIHelper.FindChild<TextBox>(tableBiao, "tbMainBiaoBDD" + (i + 1));
                    if (tbBiaoBD != null)
                    {
                        tbBiaoBD.Text = (lc * pointsDouble[i]) + "";
                        BDDZList.Add(lc * pointsDouble[i]);
                    }
                }
            }

        }

        private void tbMainSenorLC_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Clearing the text raises this handler again; the second call then reaches
            // rbgMainSenorBDDS_Checked with an empty range and returns.
            if (!StringHelper.IsNumeric(tbMainSenorLC.Text))
            {
                tbMainSenorLC.Text = "";
                tbMainSenorLC.SelectionStart = 0;
            }
            rbgMainSenorBDDS_Checked(null, null);

        }
        /// <summary>
        /// Rejects any typed text that contains a character other than 0 to 9, so minus signs and
        /// decimal points cannot be typed into the boxes using this handler.
        /// </summary>
        private void tb_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex("[^0-9]+");
            e.Handled = re.IsMatch(e.Text);
        }

     

        /// <summary>
        /// 展示消息
        /// </summary>
        /// <param name="str"></param>
        private void showMsg(string str)
        {

            System.Windows.MessageBox.Show(str);
        }

        #endregion

    }

}
