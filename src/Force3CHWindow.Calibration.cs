/*
 * Drives two grids of TextBox cells on a multi-sensor page, alongside sensor selection and sensor
 * editing. The bBiao grid (tableBiao) gathers readings that are averaged per row, converted back
 * to raw values, and turned into per-segment coefficients that are sent to the device. The bJian
 * grid (normalRecord) stores the live channel and total values row by row. Both grids keep a
 * single highlighted cell in selectBorder, and each record action moves that highlight to the next
 * cell. The device start and stop commands are awaited through deviceControlHelper, and the isBiao
 * and isJian flags track which mode is running. Cells are looked up by name in biaoControls, so
 * initView must run initBiaoBorder before any handler that indexes that map.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using DaltaRen.Model;
using System.Windows.Markup;
using System.Windows;
using System.Windows.Threading;


namespace DaltaRen
{
    /// <summary>
    /// Force3CHWindow.xaml 的交互逻辑
    /// </summary>
    public partial class Force3CHWindow : Page
    {

        /// <summary>
        /// Wires the page once it is loaded. initBiaoBorder runs first so that biaoControls is
        /// filled before switchTableTab or any cell handler can use it.
        /// </summary>
        private void initView()
        {
            //初始化标定表格
            initBiaoBorder();
            // Chart.setSeriesNum is called with 4, which matches the four values shown: three
            // channels plus the total.
            Chart.setSeriesNum(4, 10000);

            // The device list is bound only when a Bluetooth service exists, so without one
            // lvDevices keeps no source and no selection handler.
            if (bluetoothLeService != null)
            {//初始化蓝牙设备
                this.lvDevices.ItemsSource = bluetoothLeService.Devices;
                this.lvDevices.SelectionChanged += this.LvDevices_SelectionChanged;
            }

            // Multiple selection is needed because up to three force sensors can be tested
            // together. LvSenor_SelectionChanged enforces that limit and keeps the selection to
            // one sensor kind.
            this.lvSenor.SelectionMode = SelectionMode.Multiple; //多选
            this.lvSenor.ItemsSource = this.senors;
            this.lvSenor.SelectionChanged += this.LvSenor_SelectionChanged;

            //初始化串口
            initSerialList();

            this.lvSerials.ItemsSource = this.SerialDevices;
            this.lvSerials.SelectionChanged += this.LvSerials_SelectionChanged;

            showPanel();

            checkedPassword.IsVisibleChanged += CheckedPassword_IsVisibleChanged;

            // chCtrls holds value/unit label pairs in the order CH1, CH2, CH3, Total, so the value
            // label for channel n sits at index 2n.
            this.chCtrls = new Label[] { lbCH1Val, lbCH1Unit, lbCH2Val, lbCH2Unit, lbCH3Val, lbCH3Unit, lbTotalVal, lbTotalUnit };

            // comboxs gives one unit selector per sensor slot, indexed the same way as
            // selectSenors (0 to 2).
            this.comboxs = new ComboBox[] { UnitCombo1, UnitCombo2, UnitCombo3 };

            switchTableTab(0);  // 切换标定
            socketHelper.checkForce();

            // WPF refuses to set ItemsSource while Items still holds entries, so the items are
            // cleared first.
            this.CBCGCCYJ.Items.Clear();
            this.CBCGCCYJ.ItemsSource = ExportXlsHelper.Get3CHJianYJLList();
            this.runModeCombo.ItemsSource = RunModeList;
            this.runModeCombo.SelectedIndex = 0;

            // Adds unit buttons to the two panels. The second argument is the name prefix for the
            // generated buttons.
            UnitHelper.addUnitButton(bdUnitPanel, "rbSenorDW_");
            UnitHelper.addUnitButton(bdMainUnitPanel, "rbBiaoMainSenorDW_");
        }

        /// <summary>
        /// Deferring Focus to Render priority lets it run after the visibility change has been
        /// applied. Focusing an element that is not yet visible does nothing.
        /// </summary>
        private void CheckedPassword_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (checkedPassword.Visibility == Visibility.Visible)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() => txtPassword.Focus()));
            }
        }

        /// <summary>
        /// formState 1 or 2 shows the per-channel and total panels and hides spLMD, while 3 does
        /// the reverse. Any other value leaves every panel as it is.
        /// </summary>
        public void showPanel()
        {
            if (formState == 1 || formState == 2)
            {
                spCh1.Visibility = Visibility.Visible;
                spCh2.Visibility = Visibility.Visible;
                spCh3.Visibility = Visibility.Visible;
                spTotal.Visibility = Visibility.Visible;

                spLMD.Visibility = Visibility.Hidden;
            }else if(formState == 3)
            {
                spCh1.Visibility = Visibility.Hidden;
                spCh2.Visibility = Visibility.Hidden;
                spCh3.Visibility = Visibility.Hidden;
                spTotal.Visibility = Visibility.Hidden;

                spLMD.Visibility = Visibility.Visible;
                // In state 3 the contents of chCtrls entries 1 to 4 are blanked.
                for (int i = 0; i < 4; i++)
                {
                    this.chCtrls[i + 1].Content = "";
                }
            }
        }

        /// <summary>
        /// Registers every grid cell in biaoControls under its element name, using the pattern
        /// row_column. bBiao covers rows 1 to 11 and columns 1 to 4. bJian covers rows 1 to 10 and
        /// columns 1 to 6. Cells that FindChild cannot locate are skipped. Each hooked cell must
        /// hold a TextBox child, because GetBiaoTextBox returns null otherwise and the event wiring
        /// would fail.
        /// </summary>
        private void initBiaoBorder()
        {
            for (int i = 1; i <= 4; i++)
            {
                for (int j = 1; j <= 11; j++)
                {
                    Border border = UIHelper.FindChild<Border>(this.tableBiao, "bBiao" + j + "_" + i);
                    if (border != null)
                    {
                        border.Background = (Brush)new BrushConverter().ConvertFromString("#FFFFFF");
                        // Column 4 of the bBiao grid is the row average written by
                        // setBiaoAverageVal. It gets no handlers, so writing it neither changes
                        // the selection nor starts another average pass.
                        if (i !=4 )
                        {
                            border.MouseDown += this.B_MouseDown;
                            TextBox textBox = GetBiaoTextBox(border);
                            textBox.PreviewMouseLeftButtonDown += this.TextBox_PreviewMouseLeftButtonDown;
                            textBox.TextChanged += this.Biao_TextBox_TextChanged;
                        }

                        biaoControls.Add("bBiao" + j + "_" + i, border);
                    }
                }
            }

            for (int i = 1; i <= 6; i++)
            {
                for (int j = 1; j <= 10; j++)
                {
                    Border border = UIHelper.FindChild<Border>(this.normalRecord, "bJian" + j + "_" + i);
                    if (border != null)
                    {
                        border.Background = (Brush)new BrushConverter().ConvertFromString("#FFFFFF");
                        
                        // Column 4 of the bJian grid receives the total. It is registered like the
                        // others but is not selectable by click and has no TextChanged handler.
                        if( i != 4)
                        {
                            border.MouseDown += this.B_MouseDown;
                            TextBox textBox = GetBiaoTextBox(border);
                            textBox.PreviewMouseLeftButtonDown += this.TextBox_PreviewMouseLeftButtonDown;
                            textBox.TextChanged += this.Jian_TextBox_TextChanged;
                        }
                        

                        biaoControls.Add("bJian" + j + "_" + i, border);
                        // Margin and padding are cleared on every bJian cell, including column 4,
                        // so the values fit the smaller grid cells.
                        TextBox txt = GetBiaoTextBox(border);
                        if (txt != null)
                        {
                            txt.Margin = new System.Windows.Thickness(0);
                            txt.Padding = new System.Windows.Thickness(0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Any edit to a bBiao reading cell, whether typed or written by SetBiaoRecordEvent or
        /// clearBiaoData, recomputes that row's average.
        /// </summary>
        private void Biao_TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            Border border = this.GetBorderByTextBox(textBox);
            setBiaoAverageVal(border);
        }

        private void Jian_TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// A TextBox marks mouse-down as handled, so B_MouseDown on the surrounding border does not
        /// run for clicks inside the text. The tunnelling preview event still catches those clicks
        /// and moves the highlight.
        /// </summary>
        private void TextBox_PreviewMouseLeftButtonDown( object sender,MouseButtonEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            Border border = this.GetBorderByTextBox(textBox);
            if(border != null)
            {
                if (this.selectBorder != null)
                    this.selectBorder.Background = (Brush)new BrushConverter().ConvertFromString("#FFFFFF");//白色
                setBorderSelect(border);
            }
        }

        /// <summary>
        /// Applies the same selection logic as the preview click handler, but on a change to the
        /// TextBox's Focusable property.
        /// </summary>
        private void TextBox_FocusableChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            Border border = this.GetBorderByTextBox(textBox);
            if (border != null)
            {
                if (this.selectBorder != null)
                    this.selectBorder.Background = (Brush)new BrushConverter().ConvertFromString("#FFFFFF");//白色
                setBorderSelect(border);
            }
        }


        /// <summary>
        /// Returns null when the TextBox is not placed directly inside a Border. The textBox
        /// argument must not be null.
        /// </summary>
        private Border GetBorderByTextBox(TextBox textBox)
        {
            if (textBox.Parent is Border)
            {
                return textBox.Parent as Border;
            }
            return null;
        }

        /// <summary>
        /// Returns null when the border's child is not a TextBox. The record and average methods
        /// treat that cell as empty.
        /// </summary>
        private TextBox GetBiaoTextBox(Border border)
        {
            if (border.Child is TextBox)
            {
                return border.Child as TextBox;
            }
            return null;
        }

        private void B_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.selectBorder != null)
                this.selectBorder.Background = (Brush)new BrushConverter().ConvertFromString("#FFFFFF");//白色
            Border border = sender as Border;
            setBorderSelect(border);
        }

        /// <summary>
        /// The UI is reset only when the device confirms the stop. On failure isBiao stays true and
        /// the button keeps its stop label, so the next click retries the stop.
        /// </summary>
        private async void endSenorBiaoDing()
        {
            bool statue = await this.deviceControlHelper.StopCalMessage();
            if (statue)
            {
                this.lbCH1Val.Content = "---";
                this.lbCH2Val.Content = "---";
                this.lbRealLMD.Content = "---";
                this.realAdVal = 0;
                for (int i = 0; i < 4; i++)
                {
                    this.realDeviceVal[i] = 0;
                }
                this.isBiao = false;
                this.lbStartBiaoDing.Content = "开始标定";
            }
            else
            {
                this.showMsg("停止标定失败");
            }
        }

        /// <summary>
        /// On success the highlight goes to bBiao1_1, which is row 1 of the first reading column,
        /// because getNextBiaoBorder fills the grid column by column from there.
        /// </summary>
        private async void startSenorBiaoDing()
        {
            bool status = await this.deviceControlHelper.StartSendMessageCmd();
            if (status)
            {
                Border border = UIHelper.FindChild<Border>(this.tableBiao, "bBiao1_1");
                setBorderSelect(border);
                this.lbStartBiaoDing.Content = "停止标定";
                this.realAdVal = 0;
                for (int i = 0; i < 4; i++)
                {
                    this.realDeviceVal[i] = 0;
                }
                this.isBiao = true;
            }
            else
            {
                this.showMsg("开始标定传感器失败");
            }
        }

        /// <summary>
        /// Unlike the bBiao stop, local state is reset before the stop command is sent, and that
        /// command's result is ignored. The page therefore leaves the running state even if the
        /// device does not confirm.
        /// </summary>
        private async void endSenorJianDing()
        {
            this.lbCH1Val.Content = "---";
            this.lbCH2Val.Content = "---";
            this.lbStartJianDing.Content = "开始检定";
            this.realAdVal = 0;
            for (int i = 0; i < 4; i++)
            {
                this.realDeviceVal[i] = 0;
            }
            this.isJian = false;

            // In auto-run mode the pressure timer and the pump started in startSenorJianDing are
            // shut down as well.
            if(this.autoRun)
            {
                this.checkPressTimer.Stop();
                socketHelper.startPump(false);
            }
            await this.deviceControlHelper.StopCalMessage();
        }

        /// <summary>
        /// Only selectSenors[0] is checked. LvSenor_SelectionChanged never lets concentricity and
        /// other sensors be selected together, so the first entry decides for all of them.
        /// selectSenors must not be empty.
        /// </summary>
        private async Task<bool> sendStartCalCmd()
        {
            bool resul = false;
            if (this.selectSenors[0] is ConcentricitySenorMDL)
            {
                resul = await this.deviceControlHelper.StartCentricityTest();
            }
            else
            {
                resul = await this.deviceControlHelper.StartMultForceTest();
            }

            return resul;
        }

        /// <summary>
        /// Sends the sensor selection, pauses, and then starts the test. Per-sensor display
        /// settings are copied only after the device accepts the start.
        /// </summary>
        private async void startSenorJianDing()
        {

            // Auto-run and run mode 2 read their target points from JCDZList, so starting without
            // a loaded table is refused.
            if (this.autoRun || runModeCombo.SelectedIndex == 2)
            {
                if (this.JCDZList.Count == 0)
                {
                    MessageBox.Show("自动检定需要先加载检定表格!");
                    return;
                }
            }
            bool status = await this.sendSelSensorCmd();
            if (!status)
            {
                this.showMsg("选择传感器失败");
                return;
            }
            // Blocks the calling thread for 200 ms between the selection command and the start
            // command.
            System.Threading.Thread.Sleep(200);
            bool statue = await this.sendStartCalCmd();
            if (statue)
            {
                // Runs at most three times because the selection is capped at three sensors. Each
                // pass fills one unit combo and the decimal-place and ZLXS settings for that slot.
                for (int i = 0; i < this.selectSenors.Count; i++)
                {
                    this.DefaultSenorXSW[i] = StringHelper.toInt(this.selectSenors[i].XSW);
                    this.DefaultZLJSD[i] = StringHelper.toDouble(this.selectSenors[i].ZLXS, -1);
                    this.DefaultSenorDW[i] = this.selectSenors[i].DW;
                    this.comboxs[i].SelectedValue = this.DefaultSenorDW[i];

                    this.senorXSW[i] = StringHelper.toInt(this.selectSenors[i].XSW);
                    this.realDeviceVal[i] = 0;
                }
                // The total (index 3) is in the first sensor's unit, as its unit label is.
                this.DefaultSenorXSW[3] = this.senorXSW[3] = this.DefaultSenorXSW[0];
                this.DefaultZLJSD[3] = this.DefaultZLJSD[0];
                this.DefaultSenorDW[3] = this.DefaultSenorDW[0];
                this.lbStartJianDing.Content = "停止检定";

                // Recording starts at the first row of the bJian grid. getNextJianBorder then
                // walks down from there.
                Border border = this.biaoControls["bJian1_1"] as Border;
                setBorderSelect(border);

                this.realAdVal = 0;

                this.isJian = true;

                // Both auto-run and mode 2 restart their counters at zero. Only auto-run also
                // starts the pump.
                if (this.autoRun)
                {
                    this.autoRunCount = 0;
                    this.autoRunTimes = 0;
                    socketHelper.startPump(true);
                }

                if (runModeCombo.SelectedIndex == 2)
                {
                    this.autoRunCount = 0;
                    this.autoRunTimes = 0;
                }
            }
            else
            {
                this.showMsg("开始检定失败");
            }
        }

        /// <summary>
        /// Toggles the test. It needs a sensor chosen through ChooseSenor, and it starts only when
        /// at least one sensor is in the multi-selection.
        /// </summary>
        private async void bBeginJianDing_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.selectSenor != null)
            {
                if (!this.isJian)
                {
                    if (this.selectSenors.Count > 0)
                        this.startSenorJianDing();
                }
                else
                {
                    this.endSenorJianDing();
                }
            }
        }

        private void bJianDingBack_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Writes vals into the same row as border, in column index + 1, so index is zero-based.
        /// For example, border bJian3_2 with index 3 writes to bJian3_4. An index outside 0 to 6 or
        /// a malformed name leaves the grid untouched.
        /// </summary>
        private void setJianBorderVal(Border border, int index, string vals)
        {
            string name = border.Name;
            name = name.Replace("bJian", "");
            string[] strs = name.Split('_');
            if (strs.Length == 2 && index >= 0 && index < 7)
            {
                int row = StringHelper.toInt(strs[0]);

                Border cellBorder = this.biaoControls["bJian" + row + "_" + (index + 1)] as Border;
                TextBox textBox = GetBiaoTextBox(cellBorder);
                if (textBox != null)
                {
                    textBox.Text = vals;
                }
            }
        }

        /// <summary>
        /// Run modes 2 and 3 have their own recorders. Every other mode copies the four displayed
        /// values by hand into the row of the highlighted cell.
        /// </summary>
        private void bJianReord_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (runModeCombo.SelectedIndex == 2)     recordForceData();
            else if (runModeCombo.SelectedIndex == 3) recordTorqueData();
            else
            {
                if (this.selectBorder != null)
                {
                    TextBox textBox = GetBiaoTextBox(this.selectBorder);
                    string name = this.selectBorder.Name;
                    name = name.Replace("bJian", "");
                    string[] strs = name.Split('_');
                    if (strs.Length == 2)
                    {
                        if (textBox != null)
                        {
                            // The selected row receives the CH1, CH2, CH3 and total labels in
                            // columns 1 to 4, whichever column was clicked.
                            setJianBorderVal(this.selectBorder, 0, this.lbCH1Val.Content.ToString());
                            setJianBorderVal(this.selectBorder, 1, this.lbCH2Val.Content.ToString());
                            setJianBorderVal(this.selectBorder, 2, this.lbCH3Val.Content.ToString());
                            setJianBorderVal(this.selectBorder, 3, this.lbTotalVal.Content.ToString());
                        }

                        // Moves the highlight to column 1 of the next row, so repeated clicks fill
                        // the grid top to bottom.
                        Border border = getNextJianBorder(selectBorder);
                        if (border != null)
                        {
                            setBorderSelect(border);
                        }
                    }
                }
            }
            
        }

        /// <summary>
        /// Keeps at most one highlighted cell. The previous one goes back to white, the new one
        /// gets the light blue background, and its TextBox gets keyboard focus. A null border is
        /// ignored and keeps the current selection.
        /// </summary>
        private void setBorderSelect(Border border)
        {
            if (border == null) return;
            if (this.selectBorder != null)
                this.selectBorder.Background = (Brush)new BrushConverter().ConvertFromString("#FFFFFF");//白色
            border.Background = (Brush)new BrushConverter().ConvertFromString("#CEE5FF");
            this.selectBorder = border;
            TextBox textBox = GetBiaoTextBox(border);
            if(textBox != null)
            {
                textBox.Focus();
            }
        }
        /// <summary>
        /// Records the live channel 1 value into the highlighted bBiao cell and then advances the
        /// highlight. The row number taken from the cell name picks the point value from BDDZList,
        /// so row 1 maps to BDDZList[0].
        /// </summary>
        private void SetBiaoRecordEvent(object sender, MouseButtonEventArgs e)
        {
            if (this.selectBorder != null)
            {
                TextBox textBox = GetBiaoTextBox(this.selectBorder);
                string name = this.selectBorder.Name;
                name = name.Replace("bBiao", "");
                string[] strs = name.Split('_');

                // realDeviceVal holds the raw reading. Multiplying by the device ratio gives the
                // displayed value, and results below the device accuracy threshold are stored as
                // 0.
                double val = DeviceHelper.getDeviceRatio() * this.realDeviceVal[0]; //计算得到的数值，需要乘以系数
                if (val < DeviceHelper.getDeviceDataAcc())
                {
                    val = 0;
                }

                if (strs.Length == 2)
                {
                    SenorBDData dataModel = new SenorBDData();
                    dataModel.BDD = this.BDDZList[StringHelper.toInt(strs[0]) - 1];
                    dataModel.Record = StringHelper.toDouble(val.ToString(), DeviceHelper.getDeviceDataBit());

                    if (textBox != null)
                    {
                        // The cell shows the value rounded to the device's data digits. When the
                        // cell has a TextBox, the stored Record keeps 6 digits instead.
                        textBox.Text = StringHelper.toStringByDouble(StringHelper.toDouble(val.ToString(), DeviceHelper.getDeviceDataBit()), DeviceHelper.getDeviceDataBit());
                        dataModel.Record = StringHelper.toDouble(val.ToString(), 6); // 记录的数据保留小数点
                    }
                    this.setBiaoAverageVal(this.selectBorder);

                    // The entry is appended here, but bBiaoSave_MouseDown rebuilds senorDataList
                    // from the grid through saveSenorDataList, which clears it first. The grid
                    // text is therefore what reaches the coefficients.
                    this.senorDataList.Add(dataModel);

                    Border border = getNextBiaoBorder(selectBorder);
                    if (border != null)
                        this.setBorderSelect(border);
                }
            }
        }

        /// <summary>
        /// The row number comes from the border name, so any cell of a row, including the average
        /// cell, can be passed in.
        /// </summary>
        private void setBiaoAverageVal(Border border)
        {
            string name = border.Name;
            name = name.Replace("bBiao", "");
            string[] strs = name.Split('_');
            if (strs.Length == 2)
            {
                int row = StringHelper.toInt(strs[0]);

                decimal sum = 0;
                int num = 0;
                // Only the three reading columns are averaged, and empty cells are skipped. For
                // example, 10 and 12 with the third cell blank give 11. Non-numeric text is
                // skipped like an empty cell.
                for (int i = 1; i <= 3; i++)
                {
                    Border readingBorder = this.biaoControls["bBiao" + row + "_"+i] as Border;
                    TextBox readingTextBox = GetBiaoTextBox(readingBorder);
                    decimal cellVal;
                    if (readingTextBox != null && readingTextBox.Text.ToString()!="" && decimal.TryParse(readingTextBox.Text, out cellVal))
                    {
                        sum += cellVal;
                        num++;
                    }
                }

                // When none of the three readings parses, the average cell keeps its previous text
                // instead of being cleared. The quotient is decimal and is not rounded: 10, 11 and
                // 11 give 10.666…
                Border averageBorder = this.biaoControls["bBiao" + row + "_" + 4] as Border;
                TextBox averageTextBox = GetBiaoTextBox(averageBorder);
                if (averageTextBox != null && num != 0)
                {
                    averageTextBox.Text = (sum / num).ToString();
                }
            }
        }

        /// <summary>
        /// Walks down one column through rows 1 to currPoint + 1, then jumps to row 1 of the next
        /// reading column. For example, with currPoint 5, row 6 of column 1 leads to bBiao1_2. At
        /// the bottom of column 3 the same border is returned, so further records overwrite the
        /// last cell.
        /// </summary>
        private Border getNextBiaoBorder(Border border)
        {
            string name = border.Name;
            name = name.Replace("bBiao", "");
            string[] strs = name.Split('_');
            if (strs.Length == 2)
            {
                int row = StringHelper.toInt(strs[0]);
                int col = StringHelper.toInt(strs[1]);
                if (row < this.currPoint + 1)
                {
                    Border nextBorder = this.biaoControls["bBiao" + (row + 1) + "_" + col] as Border;
                    return nextBorder;
                }
                else if (col < 3)
                {
                    Border nextBorder = this.biaoControls["bBiao" + (1) + "_" + (col + 1)] as Border;
                    return nextBorder;
                }
                else if (col >= 3)
                {
                    return border;
                }
            }
            return null;
        }


        /// <summary>
        /// Returns column 1 of the next row and wraps after row 10 back to row 1, so bJian10_3
        /// leads to bJian1_1. If the tbBiaoJD text box for the target row is missing, null is
        /// returned and the highlight stays put.
        /// </summary>
        private Border getNextJianBorder(Border border)
        {
            string name = border.Name;
            name = name.Replace("bJian", "");
            string[] strs = name.Split('_');
            if (strs.Length == 2)
            {
                int row = StringHelper.toInt(strs[0]);
                TextBox nextTextBox = null;
                
                if (row+1 > 10)
                {

                    nextTextBox = UIHelper.FindChild<TextBox>(this.normalRecord, "tbBiaoJD1");
                }
                else {

                    nextTextBox = UIHelper.FindChild<TextBox>(this.normalRecord, "tbBiaoJD"+(row+1));
                }

                if (nextTextBox == null)
                {
                    return null;
                }
                else
                {
                    Border nextBorder = this.biaoControls["bJian"+(row + 1 > 10 ? 1 : row + 1)+"_1"] as Border;
                    return nextBorder;
                }
            }
            return null;
        }

        /// <summary>
        /// A model and a range are required before either starting or stopping.
        /// </summary>
        private async void bBeginBiao_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (tbMainSenorXH.Text.Length == 0 || tbMainSenorLC.Text.Length == 0)
            {
                this.showMsg("传感器型号或者量程不能为空！");
                return;
            }
            if (this.isBiao)
            {
                this.endSenorBiaoDing();
            }
            else
            {
                this.startSenorBiaoDing();
            }
        }

        /// <summary>
        /// Rebuilds senorDataList from the grid, one entry per row. Record is the row average
        /// divided by the device ratio, which undoes the scaling applied when values are displayed.
        /// BDD is the row's point value.
        /// </summary>
        private void saveSenorDataList()
        {
            this.senorDataList.Clear();
            for (int i = 1; i <= 11; i++)
            {
                List<string> list = new List<string>();

                TextBox txtBDD = UIHelper.FindChild<TextBox>(this.tableBiao, "tbMainBiaoBDD" + i);
                // Rows are read in order, and the first row with a missing or empty point value
                // ends the scan. Later rows are ignored even if they hold data.
                if (txtBDD == null || txtBDD.Text == "" )
                {
                    break;
                }

                // This loop runs only for j = 4, the average column.
                for (int j = 4; j <= 4; j++)
                {
                    SenorBDData dataModel = new SenorBDData();
                    Border borderAvg = UIHelper.FindChild<Border>(this.tableBiao, "bBiao" + i + "_" + j);
                    TextBox txtAvg = borderAvg.Child as TextBox;

                    double val = StringHelper.toDouble(txtAvg.Text, -1) / DeviceHelper.getDeviceRatio();  //原始数据


                    dataModel.Record = (val) ;
                    dataModel.BDD = StringHelper.toDouble(txtBDD.Text,-1);
                    this.senorDataList.Add(dataModel);
                }
            }
            // Ordering comes from SenorBDData's own comparison, and the checks and coefficient
            // loop in bBiaoSave_MouseDown rely on the sorted order.
            this.senorDataList.Sort();
        }

        /// <summary>
        /// Validates the rebuilt list, computes one coefficient per segment between consecutive
        /// entries, optionally exports, and then sends the coefficient string to the device.
        /// </summary>
        private async void bBiaoSave_MouseDown(object sender, MouseButtonEventArgs e)
        {

            this.saveSenorDataList();

            int dataSize = this.senorDataList.Count;
            // Two entries is the minimum, because one segment needs two points.
            if (dataSize < 2)
            {
                this.showMsg("请先记录三组数据");
                return;
            }
            // After sorting, the first entry must be the zero point, so that the first segment
            // starts from a zero load.
            if (this.senorDataList[0].BDD != 0)
            {
                this.showMsg("请先记录0值");
                return;
            }
            if (!(tbMainSenorXH.Text != "" && tbMainSenorLC.Text != "") || tbMainSenorBH.Text == "")
            {
                this.showMsg("型号、量程或者出厂编号都不能为空");
                return;
            }

            bool isAvgEmpty = true;
            bool isBDEmpty = true;
            
            // Scans all eleven rows, not just the ones saveSenorDataList kept. The save is refused
            // when every point value is "0" or empty, or when every average cell is empty.
            for (int i = 1; i <= 11; i++)
            {
                TextBox tbBiaoBD = UIHelper.FindChild<TextBox>(this.tableBiao, "tbMainBiaoBDD" + i);
                if (tbBiaoBD.Text == "0" || tbBiaoBD.Text =="")
                {
                }
                else 
                    isBDEmpty = false;

                Border avgBorder = UIHelper.FindChild<Border>(this.tableBiao, "bBiao" + i + "_" + 4);
                TextBox tb = avgBorder.Child as TextBox;
                if (tb.Text == "")
                {
                    
                }
                else
                    isAvgEmpty = false ;
            }
            if (isAvgEmpty|isBDEmpty )
            {
                this.showMsg("标定点不能全为0，平均值不能全为空");
                return;
            }

            string Kstring = "";

            for (int i = 1; i < this.senorDataList.Count; i++)
            {
                // K is the slope of the segment ending at entry i. For example, point 0 at raw 100
                // and point 50 at raw 600 give K = 50 / 500 = 0.1. Equal consecutive Records make
                // this double division produce infinity or NaN rather than throw.
                double K = (this.senorDataList[i].BDD - this.senorDataList[i - 1].BDD) / (this.senorDataList[i].Record - this.senorDataList[i - 1].Record);
                this.senorDataList[i].K = K;


                // Kstring pairs each segment's end Record, passed through StringHelper.toInt, with
                // its K, all joined by "+". The last pair has no trailing "+", so three entries
                // give "r1+k1+r2+k2".
                if (i == dataSize - 1)
                {
                    Kstring += StringHelper.toInt(this.senorDataList[i].Record)+ "+" + this.senorDataList[i].K;
                }
                else
                {
                    Kstring += StringHelper.toInt(this.senorDataList[i].Record) + "+" + this.senorDataList[i].K + "+";
                }
              
            }

            // The export prompt only controls the spreadsheet export. The coefficients are sent
            // whichever button is pressed.
            var dr = MessageBox.Show("是否保存标定数据", "提示", MessageBoxButton.OKCancel, MessageBoxImage.Question);
            if (dr == MessageBoxResult.OK)
            {
                this.ExportBiaoXlsEvent(null , null);
            }

            bool status = await this.deviceControlHelper.SaveSensorRatioCmd(Kstring);
            if (!status)
            {
                this.showMsg("发送标定数据失败");
            }
        }

        /// <summary>
        /// Keeps the multi-selection to a single sensor kind. If the first newly added item is a
        /// concentricity sensor, every other kind is deselected; otherwise every concentricity
        /// sensor is. Each removal from SelectedItems raises SelectionChanged again, so this
        /// handler can run nested.
        /// </summary>
        private void LvSenor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                if (e.AddedItems[0] is DaltaRen.Model.ConcentricitySenorMDL)
                {
                    foreach (object s in lvSenor.Items)
                    {
                        if (s is DaltaRen.Model.ConcentricitySenorMDL)
                        {

                        }
                        else
                            lvSenor.SelectedItems.Remove(s);
                    }
                }
                else
                {
                    foreach (object s in lvSenor.Items)
                    {
                        if (s is DaltaRen.Model.ConcentricitySenorMDL)
                            lvSenor.SelectedItems.Remove(s);
                    }
                }
            }
            bool selectionKept = true;
            // Three is the limit because comboxs has three entries and sendSelSensorCmd sends
            // three ids. When the limit is exceeded, the item returned by SelectedItem is dropped
            // and ChooseSenor is skipped for this call.
            if (this.lvSenor.SelectedItems.Count > 3)
            {
                this.lvSenor.SelectedItems.Remove(lvSenor.SelectedItem);
                selectionKept = false;
            }

            this.selectSenors.Clear();

            int index = 0;
            // Rebuilds selectSenors in selection order and gives each slot's combo the units
            // returned for that sensor's unit. The total (slot 3) follows the first sensor's unit.
            foreach (object o in this.lvSenor.SelectedItems)
            {
                SenorMDL senor = o as SenorMDL;
                this.selectSenors.Add(senor);

                this.comboxs[index].ItemsSource = new ObservableCollection<string>(UnitHelper.getUnitsFromUnit(senor.DW));
                this.comboxs[index].SelectedValue = senor.DW;
                setUnitState(senor.DW, index);

                if (index == 0)
                {
                    setUnitState(senor.DW, 3);//设置总值的单位数值
                }

                index++;
            }

            if (selectionKept)
            {
                ChooseSenor(lvSenor.SelectedItem as SenorMDL);
            }
        }

        /// <summary>
        /// A concentricity selection is sent as one command with no ids. Otherwise exactly three
        /// ids are sent and empty slots are padded with "0": sensors 5 and 7 give {"5", "7", "0"}.
        /// </summary>
        private async Task<bool> sendSelSensorCmd()
        {
            bool resul = false;
            if (this.selectSenors[0] is ConcentricitySenorMDL)
            {
                resul = await this.deviceControlHelper.SelectConcentricitySensorCmd();
            }
            else
            {
                string[] ids = new string[3];
                for (int i = 0; i < 3; i++)
                {
                    if (this.selectSenors.Count > i)
                        ids[i] = this.selectSenors[i].Id;
                    else
                        ids[i] = "0";
                }
                resul = await this.deviceControlHelper.SelectMultSensorCmd(ids);
            }
            return resul;
        }

        /// <summary>
        /// The device receives the sensor's Id only when exactly one sensor is selected, otherwise
        /// "0". Deleting is likewise enabled only for a single selection.
        /// </summary>
        private async void ChooseSenor(SenorMDL senorMDL)
        {
            if (senorMDL != null)
            {
                bBeginJianDing.Visibility = System.Windows.Visibility.Visible;

                string selid = "0";
                if (this.selectSenors.Count == 1)
                {
                    selid = this.selectSenors[0].Id;
                    this.DelSensorBorder.IsEnabled = true;
                }
                else
                    this.DelSensorBorder.IsEnabled = false;

                bool status = await this.deviceControlHelper.SelectSensorCmd(selid);
                // On success the info panels are refreshed and the bBiao grid is cleared, so
                // readings from the previous sensor are not mixed in.
                if (status)
                {
                    this.selectSenor = senorMDL;
                    this.showSenorInfo(senorMDL);

                    this.showMainSensorInfo();
                    this.showBiaoMainSenorInfo(senorMDL);

                    this.clearBiaoData();
                }
                else
                {
                    this.showMsg("选择传感器失败");
                }
            }
        }

        /// <summary>
        /// Always fills all three slots. A blank SenorMDL for unused slots clears what an earlier,
        /// larger selection left there.
        /// </summary>
        private void showMainSensorInfo()
        {

            for (int i = 0; i < 3; i++)
            {
                setMainSenorInfo(i, (this.selectSenors.Count > i)? this.selectSenors[i] : new SenorMDL());
            }
        }

        /// <summary>
        /// Clears all 44 bBiao cells. The reading cells fire Biao_TextBox_TextChanged, but with
        /// nothing to average those calls write nothing, and column 4 is cleared by this loop
        /// directly.
        /// </summary>
        private void clearBiaoData()
        {
            for (int i = 1; i <= 4; i++)
            {
                for (int j = 1; j <= 11; j++)
                {
                    Border border = UIHelper.FindChild<Border>(this.tableBiao, "bBiao" + j + "_" + i);
                    if (border != null)
                    {
                        TextBox textBox = GetBiaoTextBox(border);
                        textBox.Text = "";
                    }
                }
            }
        }

        /// <summary>
        /// Sets passwordState to 1 and shows the password panel. Its visibility handler then
        /// focuses txtPassword.
        /// </summary>
        private void btnDelSenorEvent(object sender, MouseButtonEventArgs e)
        {
            if (this.selectSenor != null)
            {
                this.passwordState = 1;
                this.txtPassword.Password = "";
                this.checkedPassword.Visibility = Visibility.Visible;
            }
            else
            {
                this.showMsg("请先选择传感器");
            }
        }

        /// <summary>
        /// The sensor leaves the local list only after the device confirms deletion. The info
        /// panels are then reset with a blank SenorMDL.
        /// </summary>
        private async void delSenor()
        {
            bool status = await this.deviceControlHelper.DelSensorCmd(this.selectSenor.Id);
            if (status)
            {
                this.senors.Remove(selectSenor);
                this.selectSenor = null;
                this.showBiaoMainSenorInfo(new SenorMDL());
                this.showSenorInfo(new SenorMDL());
                this.showMsg("删除传感器成功");
            }
            else
            {
                this.showMsg("删除传感器失败");
            }
        }

        private async void btnSaveSenor_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only the exact texts "0" and "" are refused, so a value such as "0.0" passes this
            // check.
            if(tbSenorZLXS.Text.Equals("0") || tbSenorZLXS.Text.Equals(""))
            {
                MessageBox.Show("重力加速度不能为空或者0");
                return;
            }
            if (this.selectSenor != null)
            {
                // getSenorInfo is applied to selectSenor before the save command, and the result
                // is what SaveSensorBaseCmd sends.
                this.getSenorInfo(this.selectSenor);
                bool status = await this.deviceControlHelper.SaveSensorBaseCmd(this.selectSenor);
                if (!status)
                {
                    this.showMsg("保存传感器信息失败");
                }
            }
        }

        /// <summary>
        /// Rebuilds the bBiao grid for the chosen point count, using the range from tbMainSenorLC.
        /// The custom option only reveals its count box, and tbMainSenorBDDS_0_TextChanged builds
        /// the table once a number is typed there. Any exception, including one from
        /// IsChecked.Value when IsChecked is null, is swallowed and the table stays as it was.
        /// </summary>
        private void rbgMainSenorBDDS_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.tbMainSenorLC.Text == "")
                {
                    return;
                }
                int num = StringHelper.toInt(this.tbMainSenorLC.Text);
                if (this.rbgMainSenorBDDS_0.IsChecked.Value)
                {
                    this.tbMainSenorBDDS_0.Visibility = Visibility.Visible;
                    this.lbMainSenorBDDS.Visibility = Visibility.Visible;
                }
                else if (this.rbgMainSenorBDDS_5.IsChecked.Value)
                {
                    this.createBiaoTable(num, 5);
                }
                else if (this.rbgMainSenorBDDS_8.IsChecked.Value)
                {
                    this.createBiaoTable(num, 8);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Rejects any typed text containing a character outside 0 to 9, so decimal points and
        /// minus signs cannot be entered this way.
        /// </summary>
        private void tb_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex re = new Regex("[^0-9]+");
            e.Handled = re.IsMatch(e.Text);
        }

        /// <summary>
        /// Rebuilds the bJian grid when the area text changes, using tbCGLC as the range. The point
        /// count is the custom box value or 5, 8 or 10, and it stays 0 when no option is checked or
        /// the custom box is empty.
        /// </summary>
        private void tbMainSenorMJ_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.tbMainSenorMJ.Text == string.Empty || this.tbCGLC.Text == string.Empty)
            {
                return;
            }

            double mj = StringHelper.toDouble(this.tbMainSenorMJ.Text, -1);
            int lc = StringHelper.toInt(this.tbCGLC.Text);
            int num = 0;
            if (this.rbgMainInfoBDDS_0.IsChecked.Value)
            {
                if (this.tbMainInfoBDDS_0.Text != "")
                {
                    num = StringHelper.toInt(this.tbMainInfoBDDS_0.Text);
                }
            }
            else if (this.rbgMainInfoBDDS_5.IsChecked.Value)
            {
                num = 5;
            }
            else if (this.rbgMainInfoBDDS_8.IsChecked.Value)
            {
                num = 8;
            }
            else if (this.rbgMainInfoBDDS_10.IsChecked.Value)
            {
                num = 10;
            }

            // A negative area only raises a message. The table is still rebuilt below.
            if (mj < 0)
            {
                this.showMsg("面积不能为负");
            }

            this.createJianTable(lc, num);
        }
        /// <summary>
        /// Each edit of the custom point count rebuilds the bBiao grid right away, using the range
        /// from tbMainSenorLC.
        /// </summary>
        private void tbMainSenorBDDS_0_TextChanged(object sender, TextChangedEventArgs e)
        {
            int lc = StringHelper.toInt(this.tbMainSenorLC.Text);
            int count = StringHelper.toInt(this.tbMainSenorBDDS_0.Text);

             this.createBiaoTable(lc, count);
        }

    }
}
