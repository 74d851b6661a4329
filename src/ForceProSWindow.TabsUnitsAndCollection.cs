/*
 * Handles the page's tab switching, the display-unit conversion of readings, per-channel zeroing,
 * chart commands, starting and stopping a collection run with its analysis, and CSV export of a
 * packet range. A tab click first passes through Item_PreviewMouseLeftButtonDown, which can cancel
 * it or end an active calibration (isBiao) or collection (isJian); radioButtonChecked then swaps
 * panels and sets formState. Readings flow from realDeviceVals or allData, minus the MutlZeroVals
 * offset, through calValByBDData and then GetUnitVal, which scales by senorDW and unitState with
 * decimals from senorXSW. bBeginJianDing_MouseDown toggles startCatch. Starting clears buffers and
 * sends the upload request; stopping sends the stop request and analyses allData.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using static DaltaRen.StringHelper;

namespace DaltaRen
{
    /// <summary>
    /// ForceProSWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ForceProSWindow : Page
    {
        #region 标题按钮功能实现
        /// <summary>
        /// Attaches both handlers to every child of radioButtonSp. The foreach casts each child, so
        /// the panel must hold only RadioButtons.
        /// </summary>
        private void addIsChecked()
        {
            foreach (RadioButton item in radioButtonSp.Children)
            {
                // The preview handler runs before the click, so marking the event handled stops
                // the button from being checked and radioButtonChecked never runs for a cancelled
                // switch.
                item.PreviewMouseLeftButtonDown += Item_PreviewMouseLeftButtonDown;
                item.Checked += radioButtonChecked;
            }
        }

        /// <summary>
        /// Acts as the gate before a tab switch. Leaving for normalButton during calibration asks
        /// to end it. Moving to labelButton or settingButton while isJian is set asks to stop
        /// collection, reusing the collection toggle handler. Cancel marks the event handled, so
        /// the current tab stays.
        /// </summary>
        private void Item_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            #region
            RadioButton rb = sender as RadioButton;//判断当前点击的是哪一个radioButton

            if ("normalButton".Equals(rb.Name.ToString()))
            {
                if (isBiao)
                {
                    MessageBoxResult result = MessageBox.Show("系统正在标定状态,是否退出标定", "提示", MessageBoxButton.OKCancel, MessageBoxImage.Question);

                    if (result == MessageBoxResult.OK)
                    {
                        endSenorBiaoDing();
                        // Setting IsChecked from code raises Checked when the button was
                        // unchecked, so radioButtonChecked still runs after the confirmation.
                        normalButton.IsChecked = true;
                        bdPreview.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        // Handling the preview press keeps the clicked button unchecked; returning
                        // skips the later name checks.
                        e.Handled = true;
                        return;
                    }
                }
                else
                {
                    bdPreview.Visibility = Visibility.Visible;
                }
            }

            if ("labelButton".Equals(rb.Name.ToString()))
            {
                if (isJian)
                {
                    MessageBoxResult result = MessageBox.Show("系统正在检定状态,是否退出检定", "提示", MessageBoxButton.OKCancel, MessageBoxImage.Question);

                    if (result == MessageBoxResult.OK)
                    {//关闭采集
                        // bBeginJianDing_MouseDown reads neither of its arguments, so null sender
                        // and args are accepted.
                        bBeginJianDing_MouseDown(null, null);
                        labelButton.IsChecked = true;
                    }
                    else
                    {
                        e.Handled = true;
                        return;
                    }
                }
                else
                {
                    // Even with isJian already false, endSenorJianDing sends the stop-upload frame
                    // again.
                    endSenorJianDing();
                }
            }

            if ("settingButton".Equals(rb.Name.ToString()))
            {
                if (isJian)
                {
                    MessageBoxResult result = MessageBox.Show("系统正在检定状态,是否退出检定", "提示", MessageBoxButton.OKCancel, MessageBoxImage.Question);

                    if (result == MessageBoxResult.OK)
                    {
                        bBeginJianDing_MouseDown(null, null);
                        settingButton.IsChecked = true;

                        // The preview border is hidden on the settings tab and shown again when
                        // returning to normalButton.
                        bdPreview.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        e.Handled = true;
                        return;
                    }
                }
                else
                {
                    endSenorJianDing();

                    bdPreview.Visibility = Visibility.Hidden;
                }
            }
            #endregion
        }

        /// <summary>
        /// Re-checks the radio button that matches formState: NORMAL to normalButton,
        /// LITTLE_PARAMEN to labelButton, and 4 (the value radioButtonChecked assigns for
        /// settingButton) to settingButton. Any other value leaves every button as it is.
        /// </summary>
        private void switchBackByFormState()
        {
            if (formState == FormState.NORMAL)
                normalButton.IsChecked = true;
            else if (formState == FormState.LITTLE_PARAMEN)
                labelButton.IsChecked = true;
            else if (formState == 4)
                settingButton.IsChecked = true;
        }

        /// <summary>
        /// choose button 选中时事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void radioButtonChecked(object sender, RoutedEventArgs e)
        {
            //判定调取哪一个page页面
            RadioButton rb = sender as RadioButton;

            // Shows the normal and little-parameter panels, hides the label and setting views, and
            // records NORMAL in formState.
            if ("normalButton".Equals(rb.Name.ToString()))
            {
                normalPanel.Visibility = Visibility.Visible;
                normalShow.Visibility = Visibility.Visible;
                lableShow.Visibility = Visibility.Hidden;
                settingShow.Visibility = Visibility.Hidden;
                littleParamerPanel.Visibility = Visibility.Visible;
                formState = FormState.NORMAL;
            }
            // The label tab does not switch panels or change formState here. It sets passwordState
            // to 2 and shows the password prompt with an emptied box.
            if ("labelButton".Equals(rb.Name.ToString()))
            {
                passwordState = 2;
                checkedPassword.Visibility = Visibility.Visible;
                txtPassword.Password = "";
            }

            // Shows the settings view with the ratio and parameter setting areas, hides the ratio,
            // control and little-parameter panels, and stores 4 in formState.
            if ("settingButton".Equals(rb.Name.ToString()))
            {
                normalPanel.Visibility = Visibility.Visible;
                normalShow.Visibility = Visibility.Hidden;
                lableShow.Visibility = Visibility.Hidden;
                settingShow.Visibility = Visibility.Visible;
                RatioSetting.Visibility = Visibility.Visible;
                RatioPanel.Visibility = Ratio12.Visibility = Visibility.Hidden;
                ControlParmPanel.Visibility = Visibility.Hidden;
                ParmSetting.Visibility = Visibility.Visible;
                littleParamerPanel.Visibility = Visibility.Hidden;
                formState = 4;
            }

            // Tests formState after the branches above. A labelButton check leaves it unchanged,
            // so this block then depends on the previous tab. For NORMAL or 2, the function-type
            // handler re-runs with comboxFunType as sender and spLMD collapses.
            if (formState == FormState.NORMAL || formState == 2)
            {
                funType_SelectionChanged(comboxFunType, null);
                spLMD.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 标题栏放大按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mini_MouseEnter(object sender, MouseEventArgs e)
        {
            // The overlay element shows only while the pointer is over the minimise button and is
            // hidden again by mini_MouseLeave.
            mouseOverMini.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Requires the page to be the direct content of a Window. Otherwise the cast gives null
        /// and the assignment throws.
        /// </summary>
        private void normalMini_MouseDown(object sender, MouseButtonEventArgs e)
        {
            (Parent as Window).WindowState = WindowState.Minimized;
        }

        private void mini_MouseLeave(object sender, MouseEventArgs e)
        {
            mouseOverMini.Visibility = Visibility.Hidden;
        }

        private void close_MouseLeave(object sender, MouseEventArgs e)
        {
            mouseOverClose.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// 标题栏关闭按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void close_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Closing needs an OK confirmation. processDlg is closed before the hosting window.
            MessageBoxResult result = MessageBox.Show("确定关闭程序", "提示", MessageBoxButton.OKCancel, MessageBoxImage.Question);

            if (result == MessageBoxResult.OK)
            {
                processDlg.Close();
                (Parent as Window).Close();
            }
        }

        private void close_MouseEnter(object sender, MouseEventArgs e)
        {
            mouseOverClose.Visibility = Visibility.Visible;
        }

        private void Border_MouseEnter_2(object sender, MouseEventArgs e)
        {
            Border b = sender as Border;
            // Each hover handler parses the hex colour string into a new brush on every event.
            // Enter uses one colour and each leave variant restores its own border colour.
            b.Background = (new BrushConverter().ConvertFromString("#CCCCCC") as SolidColorBrush);
        }

        private void Border_MouseLeave_1(object sender, MouseEventArgs e)
        {
            Border b = sender as Border;
            b.Background = (new BrushConverter().ConvertFromString("#4D6077") as SolidColorBrush);
        }

        private void Border_MouseLeave_2(object sender, MouseEventArgs e)
        {
            Border b = sender as Border;
            b.Background = (new BrushConverter().ConvertFromString("#3AD450") as SolidColorBrush);
        }

        private void Border_MouseLeave_3(object sender, MouseEventArgs e)
        {
            Border b = sender as Border;
            b.Background = (new BrushConverter().ConvertFromString("#3F53F3") as SolidColorBrush);
        }

        #endregion

        #region 单位转换计算
        /// <summary>
        /// Converts a calibrated value from the sensor's unit senorDW[index] to the display unit
        /// chosen by unitState[index]. It returns text with senorXSW[index] decimals adjusted so
        /// precision follows the scale. Force units N, KN and MN use states 1–6; torque units NM,
        /// KNM and NMM use 11–16 (see setUnitState). Dividing by 1000 adds 3 decimals, and
        /// multiplying removes 3, floored at 0. An unmatched unit or state returns vv.ToString()
        /// unformatted.
        /// </summary>
        string GetUnitVal(double vv, int index)
        {
            //和新设备直接传输的是采集电压,只有在需要显示力值时进行转换
            if (defaultZLJSD == 0)
                defaultZLJSD = 9.8M;

            decimal v;
            // Clamps to the decimal range, because Convert.ToDecimal throws OverflowException for
            // doubles outside it.
            if (vv > (double)decimal.MaxValue)
                v = decimal.MaxValue;
            else if (vv < (double)decimal.MinValue)
                v = decimal.MinValue;
            else
                v = Convert.ToDecimal(vv);
            // Works on a local copy, so senorXSW is never changed by a conversion.
            int xsw = senorXSW[index];
            string result = vv.ToString();
            // ToUpper makes the unit match case-insensitive, for example "kn" is treated as "KN".
            if (senorDW[index].ToUpper() == "N")
            {
                if (unitState[index] == 1)
                {
                    result = StringHelper.toStringByDecimal(v, xsw);
                }
                else if (unitState[index] == 2)
                {
                    // Example: N sensor, xsw 1, state 2: 12.3 becomes 0.0123, formatted with 1 + 3
                    // = 4 decimals.
                    xsw += 3;
                    result = StringHelper.toStringByDecimal(v / 1000, xsw);
                }
                else if (unitState[index] == 3)
                {
                    xsw += 6;
                    result = StringHelper.toStringByDecimal(v / 1000 / 1000, xsw);
                }
                else if (unitState[index] == 4)
                {
                    // Dividing by the factor shifts the value about one decade, so one decimal is
                    // added. Example: xsw 2, 98 N with 9.8 gives 10 at 3 decimals.
                    xsw = xsw + 1;
                    result = StringHelper.toStringByDecimal(v / defaultZLJSD, xsw);
                }
                else if (unitState[index] == 5)
                {
                    xsw = xsw + 4;
                    result = StringHelper.toStringByDecimal(v / defaultZLJSD / 1000, xsw);
                }
                else if (unitState[index] == 6) //mV/V
                {
                    // Net decimals are xsw - 2, floored at 0, since the value is multiplied by
                    // 1000 and divided by the factor.
                    xsw = xsw + 1 - 3;
                    xsw = xsw < 0 ? 0 : xsw;
                    result = StringHelper.toStringByDecimal(v / defaultZLJSD * 1000, xsw);
                }
            }
            else if (senorDW[index].ToUpper() == "KN")
            {
                if (unitState[index] == 1)
                {
                    // Example: KN sensor, xsw 2, state 1: 1.2345 becomes 1234.5, and the decimals
                    // go to max(2 - 3, 0) = 0.
                    xsw = xsw - 3;
                    xsw = xsw < 0 ? 0 : xsw;
                    result = StringHelper.toStringByDecimal(v * 1000, xsw);
                }
                else if (unitState[index] == 2)
                {
                    result = StringHelper.toStringByDecimal(v, xsw);
                }
                else if (unitState[index] == 3)
                {
                    xsw += 3;
                    result = StringHelper.toStringByDecimal(v / 1000, xsw);
                }
                else if (unitState[index] == 4)
                {
                    // Combines the 1000 multiplier (minus 3 decimals) with the factor division
                    // (plus 1 decimal), floored at 0.
                    xsw = xsw + 1 - 3;
                    xsw = xsw < 0 ? 0 : xsw;
                    result = StringHelper.toStringByDecimal(v * 1000 / defaultZLJSD, xsw);
                }
                else if (unitState[index] == 5)
                {
                    xsw = xsw + 1;
                    result = StringHelper.toStringByDecimal(v * 1000 / defaultZLJSD / 1000, xsw);
                }
                else if (unitState[index] == 6) //mV/V
                {
                    xsw = xsw + 1 - 3 - 3;
                    xsw = xsw < 0 ? 0 : xsw;
                    result = StringHelper.toStringByDecimal(v * 1000 * 1000 / defaultZLJSD, xsw);
                }
            }
            else if (senorDW[index].ToUpper() == "MN")
            {
                if (unitState[index] == 1)
                {
                    // MN to state 1 multiplies by a million, so six decimals are removed, floored
                    // at 0.
                    xsw = xsw - 6;
                    xsw = xsw < 0 ? 0 : xsw;
                    result = StringHelper.toStringByDecimal(v * 1000 * 1000, xsw);
                }
                else if (unitState[index] == 2)
                {
                    xsw = xsw - 3;
                    xsw = xsw < 0 ? 0 : xsw;
                    result = StringHelper.toStringByDecimal(v * 1000, xsw);
                }
                else if (unitState[index] == 3)
                {
                    result = StringHelper.toStringByDecimal(v, xsw);
                }
                else if (unitState[index] == 4)
                {
                    xsw = xsw - 6 + 1;
                    xsw = xsw < 0 ? 0 : xsw;
                    result = StringHelper.toStringByDecimal(v * 1000 * 1000 / defaultZLJSD, xsw);
                }
                else if (unitState[index] == 5)
                {
                    xsw = xsw - 3 + 1;
                    xsw = xsw < 0 ? 0 : xsw;
                    result = StringHelper.toStringByDecimal(v * 1000 * 1000 / defaultZLJSD / 1000, xsw);
                }
                else if (unitState[index] == 6) //mV/V
                {
                    xsw = xsw - 6 + 1 - 3;
                    xsw = xsw < 0 ? 0 : xsw;
                    result = StringHelper.toStringByDecimal(v * 1000 * 1000 * 1000 / defaultZLJSD, xsw);
                }
            }
            else if (senorDW[index].ToUpper() == "NM")
            {
                // Torque sensors are matched against 11–16, which setUnitState produces when
                // curUnitList[index] is 1.
                if (unitState[index] == 11)
                {
                    result = StringHelper.toStringByDecimal(v, xsw);
                }
                else if (unitState[index] == 12)
                {
                    xsw += 3;
                    result = StringHelper.toStringByDecimal(v / 1000, xsw);
                }
                else if (unitState[index] == 13)
                {
                    xsw = xsw - 3;
                    xsw = xsw < 0 ? 0 : xsw;
                    result = StringHelper.toStringByDecimal(v * 1000, xsw);
                }
                else if (unitState[index] == 14)
                {
                    xsw = xsw + 1;
                    result = StringHelper.toStringByDecimal(v / defaultZLJSD, xsw);
                }
                else if (unitState[index] == 15)
                {
                    xsw = xsw - 2 + 1;
                    xsw = xsw < 0 ? 0 : xsw;
                    result = StringHelper.toStringByDecimal(v * 100 / defaultZLJSD, xsw);
                }
                else if (unitState[index] == 16) //mV/V
                {
                    xsw = xsw - 2 + 1;
                    xsw = xsw < 0 ? 0 : xsw;
                    // Uses the same 86.7962 multiplier as the matching KNM and NMM branches,
                    // scaled for each sensor unit.
                    result = StringHelper.toStringByDecimal(v * 86.7962M / defaultZLJSD, xsw);
                }
            }
            else if (senorDW[index].ToUpper() == "KNM")
            {
                if (unitState[index] == 11)
                {
                    xsw = xsw - 3;
                    xsw = xsw < 0 ? 0 : xsw;
                    result = StringHelper.toStringByDecimal(v * 1000, xsw);
                }
                else if (unitState[index] == 12)
                {
                    result = StringHelper.toStringByDecimal(v, xsw);
                }
                else if (unitState[index] == 13)
                {
                    xsw = xsw - 3 - 3;
                    xsw = xsw < 0 ? 0 : xsw;
                    result = StringHelper.toStringByDecimal(v * 1000 * 1000, xsw);
                }
                else if (unitState[index] == 14)
                {
                    xsw = xsw - 3 + 1;
                    xsw = xsw < 0 ? 0 : xsw;
                    result = StringHelper.toStringByDecimal(v * 1000 / defaultZLJSD, xsw);
                }
                else if (unitState[index] == 15)
                {
                    xsw = xsw - 5 + 1;
                    xsw = xsw < 0 ? 0 : xsw;
                    // The 100 and 1000 multipliers together remove 5 decimals, and the factor
                    // division adds 1 back.
                    result = StringHelper.toStringByDecimal(v * 100 * 1000 / defaultZLJSD, xsw);
                }
                else if (unitState[index] == 16) //mV/V
                {
                    xsw = xsw - 5 + 1;
                    xsw = xsw < 0 ? 0 : xsw;
                    result = StringHelper.toStringByDecimal(v * 86.7962M * 1000 / defaultZLJSD, xsw);
                }
            }
            else if (senorDW[index].ToUpper() == "NMM")
            {
                if (unitState[index] == 11) //转换不考虑小数点后4位，第五位转换还是需要左移3位
                {
                    xsw = xsw + 3;
                    result = StringHelper.toStringByDecimal(v / 1000, xsw);
                }
                else if (unitState[index] == 12)
                {
                    // Two divisions by 1000 add six decimals. Example: xsw 0 and 2500000 gives
                    // 2.500000.
                    xsw = xsw + 3 + 3;
                    result = StringHelper.toStringByDecimal(v / 1000 / 1000, xsw);
                }
                else if (unitState[index] == 13)
                {
                    result = StringHelper.toStringByDecimal(v, xsw);
                }
                else if (unitState[index] == 14)
                {
                    xsw = xsw + 1 + 3;
                    result = StringHelper.toStringByDecimal(v / defaultZLJSD / 1000, xsw);
                }
                else if (unitState[index] == 15)
                {
                    xsw = xsw - 2 + 1 + 3;
                    xsw = xsw < 0 ? 0 : xsw;
                    result = StringHelper.toStringByDecimal(v * 100 / defaultZLJSD / 1000, xsw);
                }
                else if (unitState[index] == 16) //mV/V
                {
                    xsw = xsw - 2 + 1 + 3;
                    xsw = xsw < 0 ? 0 : xsw;
                    result = StringHelper.toStringByDecimal(v * 86.7962M / defaultZLJSD / 1000, xsw);
                }
            }
            return result;
        }

        /// <summary>
        /// Stores the chosen state offset by curUnitList[index] * 10. For example, state 3 with
        /// curUnitList 1 becomes 13, the torque code GetUnitVal expects. Only channels 0 and 1 get
        /// their labels and current value refreshed; other indexes update just unitState and
        /// lbTbUnit.
        /// </summary>
        private void setUnitState(int state, string unit, int index)
        {
            unitState[index] = state + curUnitList[index] * 10;

            if (index == 0)
            {
                lbRealUnit1.Content = unit;
                lbRealUnitSmall1.Content = unit;
                // Subtracts the zero offset before calibration, the same order used for live
                // display and CSV export, so the shown value reflects the last zeroing.
                double val = calValByBDData(realDeviceVals[0] - MutlZeroVals[0], 0);
                lbRealVal1.Content = GetUnitVal(val, 0);
                lbRealValSmall1.Content = lbRealVal1.Content;
            }
            else if (index == 1)
            {
                lbRealUnit2.Content = unit;
                double val = calValByBDData(realDeviceVals[1] - MutlZeroVals[1], 1);
                lbRealVal2.Content = GetUnitVal(val, 1);
            }

            // The calibration-point header is relabelled only when lbTbUnit is non-null.
            if (lbTbUnit != null)
            {
                lbTbUnit.Content = "检定/校准点(" + unit + ")";
            }
        }
        #endregion
        #region 传感器校准
        /// <summary>
        /// 曲线1 传感器置零
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bSetZeroEvent1(object sender, MouseButtonEventArgs e)
        {
            // Takes the current raw reading as the new zero for channel 1. The extremes are reset
            // to int sentinels so the next reading replaces them, and the labels show "--" until
            // new data arrives.
            MutlZeroVals[0] = realDeviceVals[0];
            Fpmax[0] = int.MinValue;
            Fpmin[0] = int.MaxValue;
            Fvmax[0] = int.MinValue;
            Fvmin[0] = int.MaxValue;
            Fpvmax[0] = int.MinValue;
            Fpvmin[0] = int.MaxValue;
            lbRealVal1.Content = "--";
            lbRealValSmall1.Content = "--";
            lbFPmax1.Content = "--";
            lbFPmin1.Content = "--";
            lbFVmax1.Content = "--";
            lbFVmin1.Content = "--";
            lbFPVmax1.Content = "--";
            lbFPVmin1.Content = "--";
            realBufs1.Clear();
        }

        /// <summary>
        /// 曲线2 传感器置零
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bSetZeroEvent2(object sender, MouseButtonEventArgs e)
        {
            // Same zeroing for channel 2, which has no small value label to reset.
            MutlZeroVals[1] = realDeviceVals[1];
            Fpmax[1] = int.MinValue;
            Fpmin[1] = int.MaxValue;
            Fvmax[1] = int.MinValue;
            Fvmin[1] = int.MaxValue;
            Fpvmax[1] = int.MinValue;
            Fpvmin[1] = int.MaxValue;
            lbRealVal2.Content = "--";
            lbFPmax2.Content = "--";
            lbFPmin2.Content = "--";
            lbFVmax2.Content = "--";
            lbFVmin2.Content = "--";
            lbFPVmax2.Content = "--";
            lbFPVmin2.Content = "--";
            realBufs2.Clear();
        }

        private void bSetBiaoZeroEvent(object sender, MouseButtonEventArgs e)
        {
            // The calibration zero is kept in zeroADs for the channel being calibrated and is
            // separate from the MutlZeroVals display offsets.
            zeroADs[curBiaoChanel] = realDeviceVals[curBiaoChanel];
            lbRealLMD.Content = "--";
            lmdBufs.Clear();
        }
        #endregion
        #region 曲线功能关联
        private void ClearChartDataEvent(object sender, MouseButtonEventArgs e)
        {
            // Clears the series and then refreshes the plot so the empty chart is drawn.
            Chart.clearData();
            plot.Refresh();
        }

        private void ChartLCSetEvent(object sender, MouseButtonEventArgs e)
        {
            // Both bounds must be non-empty and numeric before the Y range is applied. The order
            // of low and high is not checked.
            if (tbManSetLCL.Text.Length > 0 && StringHelper.IsNumeric(tbManSetLCL.Text) &&
                tbManSetLCH.Text.Length > 0 && StringHelper.IsNumeric(tbManSetLCH.Text))
            {
                Chart.setAxisYRange(StringHelper.toDouble(tbManSetLCL.Text, -1), StringHelper.toDouble(tbManSetLCH.Text, -1));
            }
        }

        private void SaveChartPNGEvent(object sender, MouseButtonEventArgs e)
        {
            Chart.saveImage();
        }


        private void AllChartEvent(object sender, MouseButtonEventArgs e)
        {
            // Passes allData.Count as the end, the same end-exclusive form ZoomChartEvent uses
            // when the range runs past the last packet.
            drawAllData(0, allData.Count);
        }

        private void ZoomChartEvent(object sender, MouseButtonEventArgs e)
        {
            if (tbStartTime.Text.Contains('.') || tbEndTime.Text.Contains('.'))
            {
                MessageBox.Show("输入时间不能为小数", "错误");
                return;
            }
            double startTime = StringHelper.toDouble(tbStartTime.Text, -1);
            double endTime = StringHelper.toDouble(tbEndTime.Text, -1);
            if (startTime > endTime)
            {
                MessageBox.Show("结束时间不能小于开始时间", "错误");
                return;
            }

            int stPack = -1, endPack = -1;
            // Finds the first packet at or after each requested time, measured from the first
            // packet. If endTime is past the last packet, the range ends at the last packet.
            for (int i = 0; i < allData.Count; i++)
            {
                // Example: packets at 0, 1.5, 3, 4.5 and 6 s with start 2 and end 5 give stPack 2
                // (3 s) and endPack 4 (6 s).
                double elapsed = (allData[i].dt - allData[0].dt).TotalSeconds;
                if (elapsed >= startTime && stPack == -1) stPack = i;
                if (elapsed >= endTime && endPack == -1) endPack = i;
            }
            // When no packet reaches endTime, the end becomes Count, so drawing runs to the last
            // packet. If no packet reaches startTime, both stay -1.
            if (endPack == -1 && stPack != -1) endPack = allData.Count;
            drawAllData(stPack, endPack);
        }
        #endregion
        #region 标定功能实现

        /// <summary>
        /// Highlights one calibration border at a time. The previous selection returns to white,
        /// the new one is tinted and remembered in selectBorder, and its text box from
        /// GetBiaoTextBox gets focus when one exists.
        /// </summary>
        private void setBorderSelect(Border b)
        {
            if (b == null) return;
            if (selectBorder != null)
                selectBorder.Background = (new BrushConverter().ConvertFromString("#FFFFFF") as SolidColorBrush);
            b.Background = (new BrushConverter().ConvertFromString("#CEE5FF") as SolidColorBrush);
            selectBorder = b;

            TextBox box = GetBiaoTextBox(b);
            if (box != null)
            {
                box.Focus();
            }
        }

        #endregion
        #region 检定功能实现
        /// <summary>
        /// 测试用保存double型数组
        /// </summary>
        /// <param name="v1"></param>
        /// <param name="v2"></param>
        /// <param name="path_Name"></param>
        public void SaveDouble2Txt(double[] v1, double[] v2, string path_Name)
        {
            // Overwrites the file with one line per v1 entry, each pairing v1[i] and v2[i] with
            // spaces. v2 must be at least as long as v1.
            StreamWriter sw = new StreamWriter(path_Name, false);
            for (int i = 0; i < v1.Length; i++)
            {
                sw.Write(v1[i].ToString() + "     " + v2[i].ToString());
                sw.WriteLine();
            }
            sw.Flush();
            sw.Close();
            sw.Dispose();
        }

        /// <summary>
        /// 开始检定，采集传感器数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bBeginJianDing_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Collection needs a calibration file on at least one channel, because raw readings
            // are only meaningful after calValByBDData conversion.
            if (isLoadBiao[0] || isLoadBiao[1])//判断是否加载了标定文件
            {
                tbManSetLCL.Focus();
                // startCatch decides the direction of the toggle. Stopping halts catchTimer and
                // sends the stop request before allData is analysed.
                if (startCatch)//停止采集
                {
                    catchTimer.Stop();
                    endSenorJianDing();
                    startCatch = false;

                    //开始分析数据
                    AnalysisData(0, allData.Count);
                    // Mode 1 computes cycle extremes and then fluctuation, mode 2 fluctuation
                    // only, and mode 3 the steady-state error. Any other mode gets only the
                    // AnalysisData pass.
                    if (curRunMode == 1)    //动态下要计算周期最值
                    {
                        AnalysisCycle(0, allData.Count);
                        AnalysisBDX();
                    }
                    else if (curRunMode == 2)
                        AnalysisBDX();
                    else if (curRunMode == 3) //静态要计算稳差
                        AnalysisWC();

                    // Modes other than 2 redraw the whole capture, while mode 2 leaves the chart
                    // empty.
                    if (curRunMode != 2) //常规和静态显示曲线
                        drawAllData(0, allData.Count);
                    else
                        Chart.clearData();

                    lbStartJianDing.Content = "启动采集";
                }
                else//开始采集
                {
                    // Starting with datashowType 1 is refused unless curRunMode is 0.
                    if (datashowType==1&& curRunMode!=0)
                    {
                        showMsg("请先切换到动态模式！");
                        return;
                    }
                    // A running preview is stopped through its own handler and delayTimer is
                    // started. Collection is not started in this call.
                    if (isPreview)
                    {
                        bStartPreviewEvent(null, null);
                        delayTimer.Start();
                        return;
                    }  
                    // Clears earlier results and allData so analysis and export see only the new
                    // run.
                    tbXHJS.Text = "";
                    tbJSWC.Text = "";
                    lbFWCFX.Content = "";
                    lbFZCFX.Content = "";
                    lbFZWC.Content = "";
                    lbFWWC.Content = "";
                    allData.Clear();
                    lbStartJianDing.Content = "停止采集";
                    catchCount = 0;
                    catchTimer.Start();
                    catchBeginTime = DateTime.Now;
                    preTime = catchTimeBase;
                    preFlashTime = catchTimeBase;
                    // Resets 12 slots, so chartBuf, cycleCount and oldCycleCount must each hold at
                    // least 12 entries.
                    for (int i = 0; i < 12; i++)
                    {
                        chartBuf[i].Clear();
                        cycleCount[i] = 0;
                        oldCycleCount[i] = 0;
                    }
                    cycleRecalc = true;
                    clearDataGrid();
                    catchTimeCounter = 0;
                    cycleRecordTime = 0;
                    startCatch = true;
                    // When isJian is already set, the extremes are not reset and no second start
                    // frame is sent.
                    if (!isJian)
                        startSenorJianDing();
                }
            }
            else
            {
                System.Windows.MessageBox.Show("没有加载传感器标定文件", "错误");
            }
        }

        /// <summary>
        /// 计算波动性
        /// </summary>
        private void AnalysisBDX()
        {
            double maxVal = double.MinValue;
            double minVal = double.MaxValue;
            double maxAmp = double.MinValue;
            double minAmp = double.MaxValue;
            double sumAmp = 0;

            double sumVal = 0;
            double sumMin = 0;

            int i = 0;
            for (i = 0; i < 12; i++)
            {
                string maxStr = (i % 2 == 0 ? gridDatas[i / 2].Max1 : gridDatas[i / 2].Max2);
                if (maxStr == "")
                {
                    break;
                }
                double max = toDouble(i % 2 == 0 ? gridDatas[i / 2].Max1 : gridDatas[i / 2].Max2, -1);
                double min = toDouble(i % 2 == 0 ? gridDatas[i / 2].Min1 : gridDatas[i / 2].Min2, -1);
                double amp = toDouble(i % 2 == 0 ? gridDatas[i / 2].Amp1 : gridDatas[i / 2].Amp2, -1);
                if (maxVal < max) maxVal = max;
                if (minVal > max) minVal = max;
                if (maxAmp < amp) maxAmp = amp;
                if (minAmp > amp) minAmp = amp;
                sumAmp += amp;
                sumVal += max;
                sumMin += min;
            }
            // i now equals the number of filled results. With none, no labels change.
            if (i > 0)
            {
                double avgAmp = sumAmp / i;
                // Example: maxima 10 and 12 with amplitudes 4 and 6 give avgAmp 5, bdAmp (12 - 10)
                // * 100 / 5 = 40 and bdVal (6 - 4) * 100 / 5 = 40.
                double bdAmp = (maxVal - minVal) * 100.0 / avgAmp; //f
                double bdVal = (maxAmp - minAmp) * 100.0 / avgAmp; //hz
                lbFZBDX.Content = toStringByDouble(bdAmp, 1) + "%";
                lbFWBDX.Content = toStringByDouble(bdVal, 1) + "%";
                lbFWCFX.Content = lbFWBDX.Content;
                lbFZCFX.Content = lbFZBDX.Content;

                double peakDeviation = 0;
                double ampDeviation = 0;

                double avgVal = sumVal / i;
                double avgMin = sumMin / i;
                
                for (i = 0; i < 12; i++)
                {
                    string maxStr = (i % 2 == 0 ? gridDatas[i / 2].Max1 : gridDatas[i / 2].Max2);
                    if (maxStr == "")
                    {
                        break;
                    }
                    double max = toDouble(i % 2 == 0 ? gridDatas[i / 2].Max1 : gridDatas[i / 2].Max2, -1);
                    double amp = toDouble(i % 2 == 0 ? gridDatas[i / 2].Amp1 : gridDatas[i / 2].Amp2, -1);
                    // Keeps the signed deviation with the largest magnitude; ties keep the earlier
                    // one. Example: avgVal 11 with maxima 10 and 12 gives -1.
                    if (Math.Abs(max - avgVal) > Math.Abs(peakDeviation)) peakDeviation = max - avgVal;
                    if (Math.Abs(amp - avgAmp) > Math.Abs(ampDeviation)) ampDeviation = amp - avgAmp;
                }
                if (i > 0)
                {
                    // Example: standard peak 12, avgVal 11 and avgAmp 5 give (12 - 11) * 100 / 5 =
                    // 20.0%.
                    if (StringHelper.IsNumeric(cfPeak.Text)) // 如果输入了标准值,计算几何相对精度值
                    {
                        double standardPeak = StringHelper.toDouble(cfPeak.Text, -1);// 输入标准值
                        lbFZWC.Content = toStringByDouble((standardPeak - avgVal) * 100.0 / avgAmp, 1) + "%";
                    }
                    // The full-scale value comes from cfRange's content and is compared with
                    // avgAmp, relative to avgAmp.
                    if (StringHelper.IsNumeric(cfRange.Content.ToString())) // 如果定义了满量程,计算示值误差
                    {
                        double standardRange = StringHelper.toDouble(cfRange.Content.ToString(), -1);//满量程
                        lbFWWC.Content = toStringByDouble((standardRange - avgAmp) * 100.0 / avgAmp, 1) + "%";
                    }
                }
                // Writes the averaged minimum and peak into grid row 11.
                setDataGrid(11, avgMin, avgVal);
            }
        }

        /// <summary>
        ///开始检定
        /// </summary>
        private void startSenorJianDing()
        {
            // Resets extremes and preVal for 12 channels, clears the chart and mark points, and
            // then sets isJian before sending the start request, which reads that flag.
            for (int i = 0; i < 12; i++)
            {
                Fpmax[i] = int.MinValue;
                Fpmin[i] = int.MaxValue;
                Fvmax[i] = int.MinValue;
                Fvmin[i] = int.MaxValue;
                Fpvmax[i] = int.MinValue;
                Fpvmin[i] = int.MaxValue;
                preVal[i] = 0;
            }
            Chart.clearData();
            ClearAllMarkPoints();
            isJian = true;
            requestDataUpload(isJian);
        }

        /// <summary>
        /// The start and stop frames differ only in the last byte: 0x01 to start and 0x00 to stop.
        /// </summary>
        private void requestDataUpload(bool bstart)
        {
            //1--bstart，0--stop
            if (bstart)
                tcpClient.SendData(new byte[] { 0xa5, 0x5a, 0x02, 0, 0x02, 0x01 });
            else
                tcpClient.SendData(new byte[] { 0xa5, 0x5a, 0x02, 0, 0x02, 0x00 });
        }

        /// <summary>
        /// 结束检定，停止采集传感器数据
        /// </summary>
        private void endSenorJianDing()
        {
            // Clears the flag first, so requestDataUpload sends the stop frame.
            isJian = false;
            requestDataUpload(isJian);
        }
        /// <summary>
        /// Splits a rate such as "10k" into digits and letters: "10" with "k" gives 10000, and "2M"
        /// gives 2000000. The unit compare is case-sensitive, so "K" or "m" falls back to a factor
        /// of 1.
        /// </summary>
        private int transSampleRateFromStr(string rateStr)
        {
            string numStr = Regex.Replace(rateStr, "[a-z]", "", RegexOptions.IgnoreCase);
            string unitStr = Regex.Replace(rateStr, "[0-9]", "", RegexOptions.IgnoreCase);
            int unit = 1;
            if (unitStr == "M")
                unit = 1000 * 1000;
            else if (unitStr == "k")
                unit = 1000;
            return StringHelper.toInt(numStr) * unit;
        }


        /// <summary>
        /// 将数据保存为csv文件
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        private bool saveRangeData2csv(int stPack, int endPack, string filename, ref uint counter, int totalCount)
        {
            // Needs at least two packets and an end within allData. Otherwise nothing is written
            // and false is returned.
            if (endPack - stPack < 2 || endPack > allData.Count)
            {
                return false;
            }
            // Overwrites the file. Every row, including the Time plus "N way" header, ends with a
            // trailing comma.
            StreamWriter sw = new StreamWriter(filename, false);
            List<string> csvHead = new List<string>();
            csvHead.Add("Time");
            for (int i = 0; i < chanelNum; i++)
            {
                csvHead.Add((i + 1) + " way");
            }
            foreach (string item in csvHead)
                sw.Write(item + ",");
            sw.WriteLine();

            //数据发送时的时间格式
            string timeFormat = "mm:ss，ffffff";
            // Sample rates up to 5000 get 3 fractional digits, exactly 10000 gets 4, and any other
            // rate 6. The format's separator is not the ASCII comma, so each time stays in one CSV
            // column.
            if (sampleRate <= 5000)
                timeFormat = "mm:ss，fff";
            else if (sampleRate == 10000)
                timeFormat = "mm:ss，ffff";

            char split = ',';

            // Ticks per sample come from the span between the first and last packet timestamps,
            // divided by the total sample count. Example: 1 s (10,000,000 ticks) over 200 samples
            // gives intv 50,000, and insertNum 4 gives subIntv 10,000.
            long allTick = allData[endPack - 1].dt.Ticks - allData[stPack].dt.Ticks;
            long dataLength = 0;
            for (int i = stPack; i < endPack; i++)
            {
                dataLength += (allData[i].data.Length / chanelNum);
            }

            //计算包时间间隔
            long intv = allTick / dataLength;
            long subIntv = intv / (1 + insertNum);
            long offset = 0;
            List<double> valBuf = new List<double>();
            List<double> deltaBuf = new List<double>();
            string timeStr = null;
            List<string> buf = new List<string>();
            for (int i = stPack; i < endPack; i++)
            {
                //计算该包第一个数据的时间
                for (uint x = 0; x < allData[i].data.Length; x += chanelNum)
                {
                    uint sampleIndex = x / chanelNum;
                    // Interpolation starts only after the first real row has been written, when
                    // timeStr is set and valBuf holds the previous sample. Example: previous 10,
                    // current 15 and insertNum 4 give a step of 1, so rows 11 to 14 precede the
                    // real 15.
                    if (insertNum > 0 && timeStr != null)
                    {
                        deltaBuf.Clear();
                        for (int j = 0; j < valBuf.Count; j++)
                        {
                            double delta = calValByBDData(allData[i].data[x + j] - MutlZeroVals[j], j) - valBuf[j];
                            deltaBuf.Add(delta / (1 + insertNum));
                        }
                        for (int y = 0; y < insertNum; y++)
                        {
                            buf.Clear();
                            // Inserted rows take times from the current sample's slot, offset +
                            // intv * sampleIndex, plus y sub-steps. The real sample row that follows uses
                            // insertNum sub-steps.
                            timeStr = allData[stPack].dt.AddTicks(offset + intv * sampleIndex + y * subIntv).ToString(timeFormat);
                            buf.Add(timeStr);

                            for (uint j = 0; j < chanelNum; j++)
                            {
                                //填充数据会出现毛刺，不需要做这方面的修改，不要乱改
                                string unitVal = GetUnitVal(valBuf[(int)j] + deltaBuf[(int)j] * (y + 1), (int)j);
                                buf.Add(unitVal);
                            }
                            foreach (string str in buf)
                            {
                                sw.Write(str + split);
                            }
                            sw.WriteLine();
                        }
                    }

                    // valBuf is refilled with this sample's calibrated values and is never cleared
                    // between packets, so the next interpolation can bridge a packet boundary.
                    buf.Clear();
                    valBuf.Clear();
                    timeStr = allData[stPack].dt.AddTicks(offset + intv * sampleIndex + insertNum * subIntv).ToString(timeFormat);
                    buf.Add(timeStr);
                    for (uint j = 0; j < chanelNum; j++)
                    {
                        valBuf.Add(calValByBDData(allData[i].data[x + j] - MutlZeroVals[j], (int)j));
                        string unitVal = GetUnitVal(valBuf[(int)j], (int)j);
                        buf.Add(unitVal);
                    }
                    foreach (string str in buf)
                    {
                        sw.Write(str + split);
                    }
                    sw.WriteLine();
                }
                // Advances the time base by this packet's sample count times intv, so the next
                // packet's timestamps continue from this one.
                offset += (allData[i].data.Length / chanelNum) * intv;
                // counter is shared by reference across calls, so progress spans the whole export.
                // Example: 25 of 200 reports 12.
                counter++;
                worker.ReportProgress((int)(counter * 100 / totalCount));
            }
            sw.Flush();
            sw.Close();
            sw.Dispose();
            return true;
        }
        #endregion
    }
#pragma warning restore 0168, 0219
}
