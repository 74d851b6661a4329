/*
 * Fills form controls from a saved workbook and loads a frequency calibration table used to
 * convert measured values. ImportExcelDataToUI reads "{name}value" cells and pushes each value
 * into the control registered under that name in parameterDic. ImportFreqBDFile rebuilds the
 * shared FreqBDData list from a user-chosen spreadsheet. calFreqByBDData reads that list as a
 * piecewise-linear curve, so conversions follow whichever table was imported last.
 */
using DaltaRen.Model;
using Microsoft.Win32;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using ScottPlot;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace DaltaRen
{
    public partial class UsbWindow : System.Windows.Controls.Page
    {
        /// <summary>
        /// The stream is always parsed with HSSFWorkbook, so only .xls content is read; a missing
        /// file returns without touching any control.
        /// </summary>
        private void ImportExcelDataToUI(string fileName)
        {
            if (!File.Exists(fileName))
                return;
            IWorkbook workbook = null;

            using (FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                workbook = new HSSFWorkbook(file);
                file.Close();
            }
            // Form values come from the second sheet (index 1), so a workbook with a single sheet
            // changes nothing.
            if (workbook.NumberOfSheets > 1)
            {
                ISheet sheet = workbook.GetSheetAt(1);
                for (int i = 0; i <= sheet.LastRowNum; i++)
                {
                    if (sheet.GetRow(i) == null) continue;
                    for (int j = 0; j < sheet.GetRow(i).LastCellNum; j++)
                    {
                        // Only cells whose text begins with '{' count as entries, e.g. "{Speed}12"
                        // gives control name Speed and value 12; text with no closing brace is
                        // skipped.
                        if (sheet.GetRow(i).GetCell(j) != null && sheet.GetRow(i).GetCell(j).ToString().IndexOf('{') == 0)
                        {
                            String str = sheet.GetRow(i).GetCell(j).ToString();
                            int lastIndex = str.IndexOf('}');
                            if (lastIndex == -1) continue;

                            bool isFind = false;
                            String controlname = str.Substring(1, lastIndex - 1);
                            String selectedValue = str.Substring(lastIndex + 1);
                            // Names with no matching key are ignored, and the search stops at the
                            // first match.
                            foreach (var item in parameterDic)
                            {
                                if (item.Key.Equals(controlname))
                                {
                                    isFind = true;
                                    if (item.Value.GetType() == typeof(System.Windows.Controls.ComboBox))
                                    {
                                        System.Windows.Controls.ComboBox cb = item.Value as System.Windows.Controls.ComboBox;
                                        ObservableCollection<string> DatumSource = cb.ItemsSource as ObservableCollection<string>;
                                        // A value missing from the combo's list is appended before
                                        // Text is set; for CBCGCCYJ the grown list is also written
                                        // out through SaveBZList.
                                        if (!DatumSource.Contains(selectedValue))
                                        {
                                            DatumSource.Add(selectedValue);
                                            if (cb == CBCGCCYJ)
                                                ExportXlsHelper.SaveBZList(ExportXlsHelper.USBBZListFile, DatumSource.ToList());
                                        }
                                        cb.Text = selectedValue;
                                    }
                                    else if (item.Value.GetType() == typeof(System.Windows.Controls.TextBox))
                                    {
                                        System.Windows.Controls.TextBox tb = item.Value as System.Windows.Controls.TextBox;
                                        tb.Text = selectedValue;
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        //标定频率处理函数
        double calFreqByBDData(double realVal)
        {
            // An empty table returns the input unchanged. Otherwise entries act as ascending
            // breakpoints B with slopes K. Each whole segment below |realVal| adds its width times
            // K, and the segment containing |realVal| adds a partial width. The sign is restored
            // at the end. Example with B=10,30 and K=2,0.5: an input of 20 gives 10*2 +
            // (20-10)*0.5 = 25.
            if (FreqBDData.Count > 0)
            {
                double magnitude = System.Math.Abs(realVal);
                double outdata = 0;
                int len = FreqBDData.Count;
                for (int i = 0; i < len; i++)
                {
                    if (FreqBDData[i].B > magnitude)
                    {
                        if (i == 0)
                            outdata = magnitude * FreqBDData[i].K;
                        else
                            outdata += (magnitude - FreqBDData[i - 1].B) * FreqBDData[i].K;
                        break;
                    }
                    else
                    {
                        if (i == 0)
                            outdata += FreqBDData[i].B * FreqBDData[i].K;
                        else
                            outdata += (FreqBDData[i].B - FreqBDData[i - 1].B) * FreqBDData[i].K;
                    }
                }
                // Magnitudes past the last breakpoint are extrapolated with the last slope. In the
                // example above, 40 gives 20 + 20*0.5 + 10*0.5 = 35.
                if (magnitude > FreqBDData[len - 1].B)
                {
                    outdata += (magnitude - FreqBDData[len - 1].B) * FreqBDData[len - 1].K;
                }
                if (realVal < 0) outdata = -outdata;
                return outdata;
            }
            return realVal;
        }

        private void ImportFreqBDFile(object sender, MouseButtonEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.InitialDirectory = ExportXlsHelper.BaseDir + ExportXlsHelper.UsbFreqBiaoPath;
            ofd.Title = "请选择频率标定文件";
            ofd.Filter = "Excel(*.xls)|*.xls|Excel(*.xlsx)|*.xlsx";
            if (ofd.ShowDialog() == true)
            {
                IWorkbook workbook = null;
                workbook = new XSSFWorkbook();
                using (FileStream file = new FileStream(ofd.FileName, FileMode.Open, FileAccess.Read))
                {
                    // The parser is chosen by extension: .xlsx goes to XSSFWorkbook, anything else
                    // to HSSFWorkbook.
                    if (".xlsx".Equals(Path.GetExtension(ofd.FileName), StringComparison.OrdinalIgnoreCase))
                        workbook = new XSSFWorkbook(file);
                    else
                        workbook = new HSSFWorkbook(file);
                    file.Close();
                }
                ISheet sheet = workbook.GetSheetAt(0);
                // The old table is dropped first, so the list holds only rows from this file.
                FreqBDData.Clear();

                double lastVal = 0;
                // Row 0 is a header, and data starts at row 1, with column 0 as A and column 1 as
                // L. The first row with either cell empty ends the table, which keeps list index i
                // matched to sheet row i+1.
                for (int i = 0; i < sheet.PhysicalNumberOfRows - 1; i++)
                {
                    string strA = sheet.GetRow(i + 1)?.GetCell(0)?.ToString() ?? "";
                    string strL = sheet.GetRow(i + 1)?.GetCell(1)?.ToString() ?? "";
                    if (strA.Length == 0 || strL.Length == 0)
                    {
                        break;
                    }
                    BiaoDingData point = new BiaoDingData();
                    point.A = StringHelper.toDouble(strA, -1);
                    point.L = StringHelper.toDouble(strL, -1);
                    // The first point gets slope 0 and no breakpoint here, so its segment adds
                    // nothing in calFreqByBDData. Each later point stores its L as B and the slope
                    // of A over L from the previous point. For example, (L,A) = (100,5) then
                    // (200,25) gives K = 0.2.
                    if (i == 0)
                    {
                        point.K = 0;
                    }
                    else
                    {
                        lastVal = point.L;
                        double prevL = FreqBDData[i - 1].L;
                        point.K = (point.A - FreqBDData[i - 1].A) / (lastVal - prevL);
                        point.B = lastVal;
                    }

                    FreqBDData.Add(point);
                }
            }
        }
        /// <summary>
        /// Each click inverts isReverseSignal; the handler does nothing else.
        /// </summary>
        private void bReverseEvent1(object sender, MouseButtonEventArgs e)
        {
            isReverseSignal = !isReverseSignal;
        }
    }
}
