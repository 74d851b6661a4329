/*
 * Event handlers and helpers for a WPF measurement page that tie its controls to a networked
 * acquisition device, a serial frequency meter and Excel files. Raw TCP blocks are reassembled
 * into frames on the receive thread and handed to the UI thread. There, sensor records fill the
 * sensor list, and data packets are decoded and calibrated into chart buffers, recorded packets
 * and grid rows. Frequency-meter lines pass through a piecewise calibration table that is loaded
 * from a workbook. Other handlers switch the run mode, check the text fields, place plot markers,
 * import template values into controls, and export the listed sensors one per timer tick.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ScottPlot;
using WifiConnect;
using System.Configuration;
using Microsoft.Win32;
using System.IO;
using NPOI.SS.UserModel;
using ScottPlot.Plottable;
using System.Windows.Threading;
using System.Windows.Markup;
using DaltaRen.Model;

namespace DaltaRen
{
    public partial class ForceProSWindow : Page
    {
        /// <summary>
        /// Before switching, offers to save the results of the mode being left, then shows the
        /// panels for the new mode. Mode 0 hides the grid and every panel and shows the large value
        /// display. Mode 1 shows the grid with XHLPanel and XHLCalcPanel, mode 2 the grid with
        /// BDXPanel, and mode 3 only JSQPanel; modes 1 to 3 switch to the small value display.
        /// </summary>
        private void funType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Nothing happens while these named elements are still null, and in that case neither
            // the mode nor the save prompt is recorded.
            if (dataGrid != null && XHLPanel != null && JSQPanel != null)
            {
                ComboBox cb = sender as ComboBox;
                // preRunMode still holds the mode being left, so the save prompt concerns the data
                // of that mode and not of the one just picked.
                if (preRunMode == 1) // 保存循环力数据
                {
                    MessageBoxResult result = MessageBox.Show("是否保存循环力数据？", "提示", MessageBoxButton.OKCancel, MessageBoxImage.Question);
                    if (result == MessageBoxResult.OK)
                    {
                        // Index 0 of recordGridDatas and isDataRecord belongs to the cyclic-force
                        // mode, and index 1 to the variability mode below.
                        recordGridDatas(0);
                        isDataRecord[0] = true;
                        // 保存图像
                        plot.Plot.SaveFig($"{ExportXlsHelper.BaseDir}{ExportXlsHelper.ForceProSJianTemplateRoot}xhl_test.png");
                    }
                }
                else if (preRunMode == 2)
                {
                    MessageBoxResult result = MessageBox.Show("是否保存循环力变动性数据？", "提示", MessageBoxButton.OKCancel, MessageBoxImage.Question);
                    if (result == MessageBoxResult.OK)
                    {
                        recordGridDatas(1);
                        isDataRecord[1] = true;
                    }
                }

                // An index outside 0 to 3 changes no visibility but is still stored as the current
                // mode and as the next previous mode.
                curRunMode = cb.SelectedIndex;
                if (curRunMode == 0) // 疲劳
                {
                    dataGrid.Visibility = Visibility.Hidden;
                    XHLPanel.Visibility = Visibility.Hidden;
                    BDXPanel.Visibility = Visibility.Hidden;
                    JSQPanel.Visibility = Visibility.Hidden;
                    Val1Small.Visibility = Visibility.Collapsed;
                    Val1Panel.Visibility = Visibility.Visible;
                    XHLCalcPanel.Visibility = Visibility.Hidden;
                }
                else if (curRunMode == 1) //循环力
                {
                    dataGrid.Visibility = Visibility.Visible;
                    XHLPanel.Visibility = Visibility.Visible;
                    BDXPanel.Visibility = Visibility.Hidden;
                    JSQPanel.Visibility = Visibility.Hidden;
                    Val1Small.Visibility = Visibility.Visible;
                    Val1Panel.Visibility = Visibility.Collapsed;
                    XHLCalcPanel.Visibility = Visibility.Visible;
                }
                else if (curRunMode == 2) //变动性
                {
                    dataGrid.Visibility = Visibility.Visible;
                    XHLPanel.Visibility = Visibility.Hidden;
                    BDXPanel.Visibility = Visibility.Visible;
                    JSQPanel.Visibility = Visibility.Hidden;
                    Val1Small.Visibility = Visibility.Visible;
                    Val1Panel.Visibility = Visibility.Collapsed;
                    XHLCalcPanel.Visibility = Visibility.Hidden;
                }
                else if (curRunMode == 3) //计数器试验
                {
                    dataGrid.Visibility = Visibility.Hidden;
                    XHLPanel.Visibility = Visibility.Hidden;
                    BDXPanel.Visibility = Visibility.Hidden;
                    JSQPanel.Visibility = Visibility.Visible;
                    Val1Small.Visibility = Visibility.Visible;
                    Val1Panel.Visibility = Visibility.Collapsed;
                    XHLCalcPanel.Visibility = Visibility.Hidden;
                }
                // This is updated only at the end, so the next change prompts for the mode chosen
                // here.
                preRunMode = curRunMode;
            }
        }

        /// <summary>
        /// An empty field is refilled with the last accepted value. That assignment raises this
        /// event again with non-empty text, after which the value is parsed and stored.
        /// </summary>
        private void tbCJZQ_TextChanged(object sender, TextChangedEventArgs e)
        {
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

        /// <summary>
        /// The text-changed handler lets the field stay empty while the user types, so the empty
        /// case is handled here when focus leaves.
        /// </summary>
        private void tbPDYZ_LostFocus(object sender, RoutedEventArgs e)
        {
            if(tbPDYZ.Text.Length == 0)
            {
                tbPDYZ.Text = cycleThreshold.ToString();
                showMsg("判断阈值不能为空！");
            }
        }

        /// <summary>
        /// Non-numeric input reverts to the last threshold. Empty input is ignored here and handled
        /// on lost focus.
        /// </summary>
        private void tbPDYZ_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tbPDYZ.Text.Length == 0) return;
            if (!StringHelper.IsNumeric(tbPDYZ.Text))
            {
                tbPDYZ.Text = cycleThreshold.ToString();
                showMsg("判断阈值只能是数字！");
            }
            else
            {
                cycleThreshold = StringHelper.toDouble(tbPDYZ.Text);
            }
        }

        /// <summary>
        /// Shared by both sample-rate combo boxes so that they always show the same entry. Setting
        /// the other box's index raises this handler once more with the same index, which then
        /// changes nothing.
        /// </summary>
        private void SampleRate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            cbSampleRate.SelectedIndex = cb.SelectedIndex;
            cbSampleRate1.SelectedIndex = cb.SelectedIndex;

            // The rate is parsed from the display key of the selected pair. insertNum becomes 4
            // only in collection mode 1 at 250000 or more; every other case gives 0.
            sampleRate = transSampleRateFromStr(((KeyValuePair<string, int>)cbSampleRate.SelectedValue).Key);
            if(collectionMode == 1)
            {
                if (sampleRate < 250000)
                    insertNum = 0;
                else
                    insertNum = 4;
            }
            else
            {
                insertNum = 0;
            }
        }

        /// <summary>
        /// markPoints[0] is the hover marker. It is created hidden at (0,0) on first use and then
        /// moved to the data point nearest the cursor.
        /// </summary>
        private void PlotMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (isJian || isPreview) return;
            if (markPoints.Count == 0)
                addMarkPoint(0,0,false);
            var (x, y) = plot.GetMouseCoordinates();
            var (xReal, yReal, pointIndex) = Chart.GetPointNearest(x, y);
            // When the nearest point has not changed, the label is not rebuilt and the plot is not
            // refreshed.
            if(markPoints[0].HighlightedIndex == pointIndex)
            {
                return;
            }
            markPoints[0].HighlightedPoint.X = xReal;
            markPoints[0].HighlightedPoint.Y = yReal;
            markPoints[0].HighlightedIndex = pointIndex;

            string yStr = StringHelper.toStringByDouble(yReal, senorXSW[0]);
            // X values are OLE dates, shown as minutes, seconds and milliseconds. Y uses the
            // decimal count in senorXSW[0].
            string xStr = DateTime.FromOADate(xReal).ToString("mm:ss.fff");
            markPoints[0].Tip.Label = $"{xStr}\n{yStr}";
            markPoints[0].Tip.X = xReal;
            markPoints[0].Tip.Y = yReal;
            markPoints[0].Tip.IsVisible = true;
            markPoints[0].HighlightedPoint.IsVisible = true;
            plot.Refresh();
        }

        /// <summary>
        /// A left click adds a marker at the nearest data point. Unlike the hover marker, it is
        /// added with its third argument true and stays in markPoints until removed.
        /// </summary>
        private void PlotMouseLDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (isJian || isPreview) return;
            var (x, y) = plot.GetMouseCoordinates();
            var (xReal, yReal, pointIndex) = Chart.GetPointNearest(x, y);
            addMarkPoint(xReal, yReal, true);
            plot.Refresh();
        }

        private void PlotMouseRDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// A right click removes the added marker whose X is closest to the nearest data point,
        /// however far away it is. Index 0 is skipped so that the hover marker stays in place.
        /// </summary>
        private void PlotPrivewRDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (isJian || isPreview) return;
            var (x, y) = plot.GetMouseCoordinates();
            var (xReal, yReal, pointIndex) = Chart.GetPointNearest(x, y);
            double minXValue = double.MaxValue;
            double minYValue = double.MaxValue;
            int minIndex = -1;
            // 从第2个开始，第1个有泰德读取弹出窗口的作用
            for (int i =1; i< markPoints.Count; i++)
            {
                double newMinX = Math.Abs(markPoints[i].HighlightedPoint.X - xReal);
                double newMinY = Math.Abs(markPoints[i].HighlightedPoint.Y - yReal);
                if (newMinX < minXValue)
                {
                    minXValue = newMinX;
                    minIndex = i;
                }
            }
            // 说明实在绿色点附近
            if (minIndex != -1)
            {
                plot.Plot.Remove(markPoints[minIndex].HighlightedPoint);
                plot.Plot.Remove(markPoints[minIndex].Tip);
                markPoints.RemoveAt(minIndex);
                plot.Refresh();
            }
            // The event is marked handled even when no marker was removed, so later routed
            // handlers don't act on this right click.
            e.Handled = true;
        }

        /// <summary>
        /// Shows peak minus valley using the larger decimal count of the two inputs, for example
        /// 10.25 and 3.1 give 2 decimals and 7.15. It does nothing until both fields exist and are
        /// numeric.
        /// </summary>
        private void cfPV_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (cfValley != null && cfPeak != null)
            {
                if (StringHelper.IsNumeric(cfValley.Text) && StringHelper.IsNumeric(cfPeak.Text))
                {
                    int peakDecimals = StringHelper.GetDecimalCount(cfPeak.Text);
                    int valleyDecimals = StringHelper.GetDecimalCount(cfValley.Text);
                    int decimals = peakDecimals > valleyDecimals ? peakDecimals : valleyDecimals;
                    cfRange.Content = StringHelper.toStringByDouble(StringHelper.toDouble(cfPeak.Text) - StringHelper.toDouble(cfValley.Text), decimals);
                }
            }
        }

        /// <summary>
        /// Imports the chosen template into the controls and stores its path in the application
        /// config. Setting the value expects the SelectForceProSExcelFile key to exist already,
        /// which GetPreSaveData adds on first run.
        /// </summary>
        private void bSelectFileEvent(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            string fileName = ExportXlsHelper.SelectJianTemplate(ExportXlsHelper.ForceProSJianTemplateRoot);
            ImportExcelDataToUI(fileName);

            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            config.AppSettings.Settings["SelectForceProSExcelFile"].Value = fileName;
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
        }

        /// <summary>
        /// On first run it adds the setting with the default template path without importing it.
        /// Later runs import the stored template and register it with ExportXlsHelper; an empty
        /// stored value does neither.
        /// </summary>
        private void GetPreSaveData()
        {
            string defaultName = ConfigurationManager.AppSettings["SelectForceProSExcelFile"];
            if(defaultName == null)
            {
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                config.AppSettings.Settings.Add("SelectForceProSExcelFile", ExportXlsHelper.ForceProSJianTemplateFile);
                config.Save(ConfigurationSaveMode.Modified);
                ConfigurationManager.RefreshSection("appSettings");
            }
            else
            {
                if(defaultName.Length > 0)
                {
                    ImportExcelDataToUI(defaultName);
                    ExportXlsHelper.SetForceProSJianTemplate(defaultName);
                }
            }
        }

        /// <summary>
        /// Reads an .xls workbook and, on its second sheet, looks for cells of the form
        /// "{key}value". For example "{tbA}12.5" gives key "tbA" and value "12.5". Each match
        /// writes the value into the control registered under that key in parameterDic. A missing
        /// file or a workbook with one sheet changes nothing.
        /// </summary>
        private void ImportExcelDataToUI(string fileName)
        {
            if (!File.Exists(fileName)) return;
            IWorkbook wk = null;
            using (FileStream stm = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                wk = new NPOI.HSSF.UserModel.HSSFWorkbook(stm);
                stm.Close();
            }
            if (wk.NumberOfSheets > 1)
            {
                ISheet sheet = wk.GetSheetAt(1);
                for (int i = 0; i <= sheet.LastRowNum; i++)
                {
                    if (sheet.GetRow(i) == null) continue;
                    for (int j = 0; j < sheet.GetRow(i).LastCellNum; j++)
                    {
                        // This reads every cell up to the last one by index, and a null row or
                        // cell inside that range is skipped.
                        if (sheet.GetRow(i).GetCell(j) != null && sheet.GetRow(i).GetCell(j).ToString().IndexOf('{') == 0)
                        {
                            string value = sheet.GetRow(i).GetCell(j).ToString();
                            int nextIndex = value.IndexOf('}');
                            // A cell with "{" but no "}" is ignored. Keys not found in
                            // parameterDic are ignored as well.
                            if (nextIndex != -1)
                            {
                                bool isContain = false;
                                string key = value.Substring(1, nextIndex - 1);
                                string fieldValue = value.Substring(nextIndex + 1);
                                foreach (KeyValuePair<string, Control> item in parameterDic)
                                {
                                    if (item.Key.Equals(key))
                                    {
                                        isContain = true;
                                        // Types are compared exactly, so a control derived from
                                        // ComboBox or TextBox matches neither branch and is left
                                        // unchanged.
                                        if (item.Value.GetType() == typeof(ComboBox))
                                        {
                                            ComboBox template = item.Value as ComboBox;
                                            ObservableCollection<string> dBZQList = template.ItemsSource as ObservableCollection<string>;
                                            // A value missing from the combo's list is added first
                                            // so that the text can be set. Only the CBCGCCYJ list
                                            // is also saved back to its list file.
                                            if (!dBZQList.Contains(fieldValue))
                                            {
                                                dBZQList.Add(fieldValue);
                                                if (template == CBCGCCYJ)
                                                    ExportXlsHelper.SaveBZList(ExportXlsHelper.ForceProSBZListFile, dBZQList.ToList());
                                            }
                                            template.Text = fieldValue;
                                        }
                                        else if (item.Value.GetType() == typeof(TextBox))
                                        {
                                            TextBox template = item.Value as TextBox;
                                            template.Text = fieldValue;
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps a measured frequency through the piecewise-linear table: each segment ends at its B
        /// and has slope K. With entries (B=10,K=2) and (B=20,K=3), an input of 15 gives 10*2 + 5*3
        /// = 35. An input of 25 adds the whole of both segments, 20 + 30, and then continues past
        /// the last breakpoint with the last slope, 5*3, for 65.
        /// </summary>
        private double calFreqByBDData(double realVal)
        {
            if (FreqBDData.Count > 0)
            {
                // The magnitude is mapped and the sign is restored at the end, so the mapping is
                // symmetric about zero. An empty table returns the input unchanged.
                double value = Math.Abs(realVal);
                double realFreq = 0;
                int biaodingDataCount = FreqBDData.Count;
                for (int i = 0; i < biaodingDataCount; i++)
                {
                    if (FreqBDData[i].B > value)
                    {
                        if (i == 0)
                            realFreq = value * FreqBDData[i].K;
                        else
                            realFreq += (value - FreqBDData[i - 1].B) * FreqBDData[i].K;
                        break;
                    }
                    else
                    {
                        if (i == 0)
                            realFreq += FreqBDData[i].B * FreqBDData[i].K;
                        else
                            realFreq += (FreqBDData[i].B - FreqBDData[i - 1].B) * FreqBDData[i].K;
                    }
                }
                if (value > FreqBDData[biaodingDataCount - 1].B)
                {
                    realFreq += (value - FreqBDData[biaodingDataCount - 1].B) * FreqBDData[biaodingDataCount - 1].K;
                }

                if (realVal < 0)
                    realFreq = -realFreq;
                return realFreq;
            }
            else
                return realVal;
        }

        /// <summary>
        /// Loads the frequency calibration table from the first sheet. Row 0 is a header, and each
        /// later row gives A in column 0 and L in column 1. Reading stops at the first row with a
        /// missing or empty cell.
        /// </summary>
        private void ImportFreqBDFile(object sender, MouseButtonEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.InitialDirectory = $"{ExportXlsHelper.BaseDir}{ExportXlsHelper.ForceProSFreqBiaoPath}";
            dialog.Title = "请选择频率标定文件";
            dialog.Filter = "Excel(*.xls)|*.xls|Excel(*.xlsx)|*.xlsx";

            if (dialog.ShowDialog() == true)
            {
                IWorkbook wk = null;
                // The workbook created here is replaced at once by the one read from the file,
                // parsed as .xlsx or .xls according to the file extension.
                wk = new NPOI.XSSF.UserModel.XSSFWorkbook();
                using (FileStream stm = new FileStream(dialog.FileName, FileMode.Open, FileAccess.Read))
                {
                    if (Path.GetExtension(dialog.FileName).Equals(".xlsx", StringComparison.OrdinalIgnoreCase))
                        wk = new NPOI.XSSF.UserModel.XSSFWorkbook(stm);
                    else
                        wk = new NPOI.HSSF.UserModel.HSSFWorkbook(stm);
                    stm.Close();
                }
                ISheet sheet = wk.GetSheetAt(0);

                // The old table is cleared before reading, so a file with no data rows leaves the
                // table empty and calFreqByBDData passes values through unchanged.
                FreqBDData.Clear();
                double curL = 0;
                for (int i = 0; i < sheet.PhysicalNumberOfRows - 1; i++)
                {
                    if (sheet.GetRow(i + 1) == null || sheet.GetRow(i + 1).GetCell(0) == null || sheet.GetRow(i + 1).GetCell(1) == null)
                        break;
                    string valueA = sheet.GetRow(i + 1).GetCell(0).ToString();
                    string valueB = sheet.GetRow(i + 1).GetCell(1).ToString();
                    if (valueA.Length == 0 || valueB.Length == 0)
                        break;
                    BiaoDingData currentBiaoDingData = default(BiaoDingData);
                    currentBiaoDingData.A = StringHelper.toDouble(valueA);
                    currentBiaoDingData.L = StringHelper.toDouble(valueB);
                    // The first data row keeps K at 0 and B at its default, so it adds nothing to
                    // the mapped value.
                    if(i == 0)
                    {
                        currentBiaoDingData.K = 0;
                    }
                    else
                    {
                        curL = currentBiaoDingData.L;
                        double prevL = FreqBDData[i - 1].L;
                        // The slope is the change in A over the change in L from the previous row,
                        // and B is this row's L. For example, rows (A=0,L=0) and (A=100,L=50) give
                        // K=2 and B=50.
                        currentBiaoDingData.K = (currentBiaoDingData.A - FreqBDData[i - 1].A) / (curL - prevL);
                        currentBiaoDingData.B = curL;
                    }
                    FreqBDData.Add(currentBiaoDingData);
                }
            }
        }

        private void FirstRate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void PeakRate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void Border_MouseDown_2(object sender, MouseButtonEventArgs e)
        {
            requestDataUpload(true);
            sensorChoose.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// The old list is cleared before the query frame is sent. The frame is the header, a
        /// payload length of 1, and command 0x05, and HandleFrame adds one sensor for each 0x05
        /// reply.
        /// </summary>
        private void btnReSearchSenorEvent(object sender, MouseButtonEventArgs e)
        {
            sensors.Clear();
            tcpClient.SendData(new byte[] { 0xA5, 0x5A, 0x01, 0x00, 0x05 });
        }

        /// <summary>
        /// The export runs one sensor per timer tick, starting from index 0, through
        /// onExportSensorTimer.
        /// </summary>
        private void btnExportSenorEvent(object sender, MouseButtonEventArgs e)
        {
            if(sensors.Count == 0)
            {
                lbExportPrompt.Content = "没有传感器数据可导出，请先刷新传感器！";
            }
            else
            {
                curExportSensorIndex = 0;
                exportSensorTimer.Start();
            }
        }

        private void bDeviceDisConnect_Event(object sender, MouseButtonEventArgs e)
        {
            tcpClient.Disconnect();
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            loadCellChoose.Visibility = Visibility.Visible;
        }

        #region 网络连接与数据接收
        // 接收线程上尚未收完的帧
        private List<byte> recBuf = new List<byte>();

        /// <summary>
        /// 连接设备列表中选中的网络设备（未选中时取第一个）
        /// </summary>
        private void Border_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            NetMDL net = netDevices.SelectedItem as NetMDL;
            // netDevices is the list control and NetDevices its item collection. The status stays
            // at connecting until TcpClient_Connected reports success.
            if (net == null && NetDevices.Count > 0) net = NetDevices[0];
            if (net == null) return;
            ConnectDeviceName.Content = net.Name;
            MainDeviceStatus.Content = "连接中";
            tcpClient.Connect(net.IP, StringHelper.toInt(net.Port));
        }

        private void TcpClient_Connected()
        {
            // 在接收线程上，新连接的第一块数据之前
            recBuf.Clear();
            Dispatcher.InvokeAsync(() =>
            {
                mIsConnect = true;
                MainDeviceStatus.Content = "已连接";
                loadCellChoose.Visibility = Visibility.Hidden;
            });
        }

        private void TcpClient_Disconnected()
        {
            Dispatcher.InvokeAsync(() =>
            {
                mIsConnect = false;
                MainDeviceStatus.Content = "未连接";
                ConnectDeviceName.Content = "未连接设备";
                // 预览随链路结束，如同预览自己的停止（停止命令已无链路可发）
                btnPreview.Content = "启动预览";
                isPreview = false;
            });
        }

        /// <summary>
        /// 帧为 A5 5A、2 字节小端的负载长度、以命令字节开头的负载。在接收线程上拼出完整的帧（帧头前的字节跳过，
        /// 未收完的留给下一块），记下接收时间，再交给界面线程处理
        /// </summary>
        private void TcpClient_DataReceived(byte[] block)
        {
            // Every frame completed from this block gets the same receive time, taken before any
            // parsing.
            DateTime now = DateTime.Now;
            recBuf.AddRange(block);
            while (true)
            {
                int head = 0;
                while (head + 1 < recBuf.Count && !(recBuf[head] == 0xA5 && recBuf[head + 1] == 0x5A)) head++;
                recBuf.RemoveRange(0, head);
                // Parsing waits while fewer than 4 bytes, or fewer than 4 plus the payload length,
                // are buffered. The remaining bytes wait for the next block.
                if (recBuf.Count < 4 || recBuf.Count < 4 + (recBuf[2] | (recBuf[3] << 8))) break;
                byte[] payload = recBuf.GetRange(4, recBuf[2] | (recBuf[3] << 8)).ToArray();
                recBuf.RemoveRange(0, 4 + payload.Length);
                // A frame with an empty payload is consumed but not passed on.
                if (payload.Length > 0) Dispatcher.InvokeAsync(() => HandleFrame(payload, now));
            }
        }

        /// <summary>
        /// Runs on the UI thread. Sensor replies are handled in every state, but data packets are
        /// used only while previewing, testing (isJian) or calibrating (isBiao).
        /// </summary>
        private void HandleFrame(byte[] payload, DateTime now)
        {
            if (payload[0] == 0x05 && payload.Length > 1)
            {
                // 传感器记录（SenorMDL 的 "2:" 格式）一行，其后一行为标定的 "B+K+B+K..." 串
                string[] lines = System.Text.Encoding.UTF8.GetString(payload, 1, payload.Length - 1).Split('\n');
                SenorMDL mdl = new SenorMDL();
                // The first line fills the model's fields. The second line is stored by model
                // object for KstringToData when the sensor is exported.
                mdl.InitSenorMDL(lines[0].Trim(), mdl.dic);
                sensors.Add(mdl);
                sensorKStrings[mdl] = lines.Length > 1 ? lines[1].Trim() : "";
                return;
            }
            if (!isPreview && !isJian && !isBiao) return;
            // 上传数据：02、每点字节数、通道数、每通道点数、包计数，其后为无符号大端的各点，按通道交错（通道 j 的
            // 第 i 点在 i * 通道数 + j）；启动/停止的应答等短负载不含数据
            if (payload[0] != 0x02 || payload.Length < 5 || payload[1] == 0 || payload[1] > 4 || payload[2] == 0 || payload[2] > 12
                || payload[3] == 0) return;
            byte bytes = payload[1];
            uint[] raw = new uint[payload[2] * payload[3]];
            // A packet shorter than its declared points is dropped. For example, 2 bytes per
            // point, 2 channels and 3 points need 5 + 12 bytes.
            if (payload.Length < 5 + raw.Length * bytes) return;
            for (int m = 0; m < raw.Length; m++)
            {
                // Each point is assembled most significant byte first, so 0x01 0x02 gives 258.
                for (int b = 0; b < bytes; b++) raw[m] = (raw[m] << 8) | payload[5 + m * bytes + b];
            }
            if (DataBytes != bytes)
            {
                // 每点字节数变化时 getDevRatio 随之变化，已载入标定表的斜率按新比例重算
                DataBytes = bytes;
                for (int i = 0; i < JianBDData.Length; i++)
                {
                    for (int j = 1; j < JianBDData[i].Count; j++)
                    {
                        BiaoDingData b = JianBDData[i][j];
                        // Each breakpoint is the stored L divided by the device ratio and by the
                        // channel's manual ratio. Slopes are rebuilt from the new breakpoints, and
                        // entry 0 of each table is left as is.
                        double breakpoint = b.L / getDevRatio() / ManSetRatios[i];
                        double prevBreakpoint = JianBDData[i][j - 1].L / getDevRatio() / ManSetRatios[i];
                        b.K = (b.A - JianBDData[i][j - 1].A) / (breakpoint - prevBreakpoint);
                        b.B = breakpoint;
                        JianBDData[i][j] = b;
                    }
                }
            }
            chanelNum = payload[2];
            DataSize = payload[3];
            preProcessData(ref raw);
            int[] data = raw.Select(v => (int)v).ToArray();
            int[] outdata = filterSize == 1 ? data : FilterData(data);
            if (outdata.Length < chanelNum) return;
            // Packet time is catchTimeBase plus the time elapsed since catchBeginTime, so
            // timestamps follow the capture's own timeline.
            DateTime t = catchTimeBase.AddTicks((now - catchBeginTime).Ticks);
            if (isPreview || isJian)
            {
                // 本包各点均匀分布在上一包与本包的时间之间
                int n = outdata.Length / (int)chanelNum;
                // With 4 points and 40 ms since the last packet, step is 10 ms and the points fall
                // at t-30, t-20, t-10 and t. A negative gap is clamped, so all points land at t.
                long step = Math.Max(0, (t - preFlashTime).Ticks) / n;
                // At most the first two channels reach the chart buffers. Each value is
                // zero-corrected with MutlZeroVals and then calibrated.
                for (int j = 0; j < chanelNum && j < 2; j++)
                {
                    // 与 HandleData 一致：只有载入标定表的通道上曲线
                    if (!isLoadBiao[j]) continue;
                    for (int k = 0; k < n; k++)
                    {
                        chartBuf[j].Add(new MeasureModel
                        {
                            DateTime = t.AddTicks(-(n - 1 - k) * step),
                            Value = calValByBDData(outdata[k * chanelNum + j] - MutlZeroVals[j], j)
                        });
                    }
                }
                CountCycle(0, ref outdata);
            }
            // The previous-packet time is updated in every mode that gets this far, so the next
            // packet's spread starts here.
            preFlashTime = t;
            if (startCatch)
            {
                // Whole packets are kept only while capture is on, with the same timestamp used
                // for the chart.
                allData.Add(new packData { data = outdata, dt = t });
                // 变动性运行：通道1本分钟标定后的峰谷值记入表格第 cycleRecordTime 行，cycleRecalc 时新一分钟重新取
                if (curRunMode == 2)
                {
                    for (int k = 0; k < outdata.Length / chanelNum; k++)
                    {
                        double v = calValByBDData(outdata[k * chanelNum] - MutlZeroVals[0], 0);
                        // The first point after cycleRecalc starts the new extremes, and the
                        // following points widen them. The grid row is rewritten after each packet
                        // with the running values.
                        cycleMax = cycleRecalc ? v : Math.Max(cycleMax, v);
                        cycleMin = cycleRecalc ? v : Math.Min(cycleMin, v);
                        cycleRecalc = false;
                    }
                    setDataGrid(cycleRecordTime, cycleMin, cycleMax);
                }
            }
            // HandleData gets every data packet that passed the checks, whether or not it was
            // charted or recorded.
            HandleData(outdata, t);
        }
        #endregion

        #region 频率计串口
        /// <summary>
        /// Lists the serial ports that exist at call time and selects the first. A port added later
        /// is not shown until this runs again.
        /// </summary>
        private void initSerialService()
        {
            serialService = SerialService.GetInstance();
            serialService.receiveDataEvent += SerialService_receiveDataEvent;
            SerialDevices.Clear();
            foreach (string port in System.IO.Ports.SerialPort.GetPortNames())
            {
                SerialDevices.Add(new SerialMDL(port));
            }
            seriesList.ItemsSource = SerialDevices;
            if (SerialDevices.Count > 0) seriesList.SelectedIndex = 0;
        }

        /// <summary>
        /// Acts as a toggle: a connected meter is disconnected, otherwise the selected port is
        /// opened with a "port:baud" string such as COM3:115200.
        /// </summary>
        private async void ConnectSerialEvent(object sender, MouseButtonEventArgs e)
        {
            if (serialService.GetConnectStatus() == DeviceConnStatus.Connected)
            {
                serialService.DisConnect();
                SerialConBtn.Content = "连接";
                isSerialConnected = false;
            }
            else
            {
                SerialMDL serial = seriesList.SelectedItem as SerialMDL;
                if (serial != null)
                {
                    // 频率计固定为 115200 波特率
                    serial.Baud = "115200";
                    if (await serialService.Connect(serial.Port + ":" + serial.Baud))
                    {
                        SerialConBtn.Content = "断开";
                        isSerialConnected = true;
                    }
                    else
                    {
                        MessageBox.Show("连接失败");
                    }
                }
            }
        }

        /// <summary>
        /// 串口文本累积到换行后逐行处理
        /// </summary>
        private void SerialService_receiveDataEvent(string data)
        {
            // Text that arrives while the meter is not connected is dropped without being
            // buffered.
            if (DeviceConnStatus.Connected != serialService.GetConnectStatus()) return;
            SerialData += data;
            // Text is collected until a chunk ends with a newline. For example, "12.3" followed by
            // "40Hz\n" becomes one line, "12.340Hz". A buffer that has a newline in the middle but
            // not at its end keeps waiting.
            if (!SerialData.EndsWith("\n")) return;
            string text = SerialData;
            SerialData = string.Empty;
            // The lines are processed on the UI thread, and empty or blank lines are skipped.
            Dispatcher.InvokeAsync(() =>
            {
                foreach (string line in text.Split('\n'))
                {
                    if (line.Trim().Length > 0) HandleReceiveData(line.Trim());
                }
            });
        }

        /// <summary>
        /// 频率计的 "12.340Hz" 行经频率标定后按收到的小数位显示
        /// </summary>
        private void HandleReceiveData(string str)
        {
            // The decimal count shown is the count received, so "12.340Hz" is calibrated and shown
            // with 3 decimals. Text that is not numeric once "Hz" is removed is ignored.
            if (!str.Contains("Hz")) return;
            str = str.Replace("Hz", string.Empty).Trim();
            if (!StringHelper.IsNumeric(str)) return;
            string[] parts = str.Split('.');
            int decimals = parts.Length == 2 ? parts[1].Length : 0;
            lbFHz1.Content = StringHelper.toStringByDouble(calFreqByBDData(StringHelper.toDouble(str)), decimals);
            lbSFHz1.Content = lbFHz1.Content;
        }
        #endregion

        #region 设备传感器导出
        /// <summary>
        /// 每次导出一个传感器：把它的信息与标定串填入标定表，再按标定导出保存为标定文件
        /// </summary>
        private void onExportSensorTimer(object sender, EventArgs e)
        {
            // 导出时会弹出保存对话框，计时器先停，避免对话框打开期间再次触发
            exportSensorTimer.Stop();
            // After the last sensor the file lists are refreshed and the timer is not restarted,
            // which ends the export.
            if (curExportSensorIndex >= sensors.Count)
            {
                lbExportPrompt.Content = "导出完成";
                freshBiaoFileList(0);
                freshBiaoFileList(1);
                return;
            }
            SenorMDL sensor = sensors[curExportSensorIndex];
            tbMainSenorXH.Text = sensor.XH;
            tbMainSenorBH.Text = sensor.BH;
            tbMainSenorZLXS.Text = sensor.ZLXS;
            tbMainSenorLC.Text = sensor.LC;
            // The unit and decimal radio buttons are found by name suffix. When no button matches,
            // the previous choice stays in place.
            RadioButton dw = UIHelper.FindChild<RadioButton>(lableShow, "rbBiaoMainSenorDW_" + sensor.DW);
            if (dw != null) dw.IsChecked = true;
            RadioButton xsw = UIHelper.FindChild<RadioButton>(lableShow, "rbgSenorXSW_" + sensor.XSW);
            if (xsw != null) xsw.IsChecked = true;
            KstringToData(sensorKStrings[sensor]);
            // Reuses the calibration-export handler with the fields just filled, so each sensor is
            // written as its own calibration file.
            ExportBiaoXlsEvent(null, null);
            curExportSensorIndex++;
            lbExportPrompt.Content = "已导出 " + curExportSensorIndex + "/" + sensors.Count;
            // The timer restarts only after this export returns, so the next sensor is handled on
            // a later tick.
            exportSensorTimer.Start();
        }
        #endregion
    }
}
