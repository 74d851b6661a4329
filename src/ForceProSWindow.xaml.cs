using DaltaRen.Model;
using Microsoft.Win32;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using ScottPlot.Plottable;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using WifiConnect;
namespace DaltaRen
{
    /// <summary>
    /// Interaction logic for ForceProSWindow.xaml
    /// </summary>
    public partial class ForceProSWindow : Page
    {
        //TCP连接
        TcpClientByte tcpClient = null;

        UdpServer udpServer = null;
        DateTime preTime;
        DateTime preFlashTime;
        DateTime preDt;
        FileInfo[] biaoFiles;
        DateTime catchBeginTime;
        int catchTimeCounter = 0;

        BaseService serialService = null;
        ScottChart Chart = null;

        private List<PVData>[] PVMarkPointList = { new List<PVData>(), new List<PVData>() };

        private string exportDataFileName = "";



        #region 记录表格设置


        private void recordGridDatas(int index)
        {
            // Only the two verification runs, 0 and 1, have storage; other indexes are ignored.
            if (index < 0 || index > 1)
                return;
            //记录每个通道时间内最大值与最小值

            recordGridData[index, 0, 0] = StringHelper.toDouble(cfPeak.Text, -1);
            recordGridData[index, 0, 1] = StringHelper.toDouble(cfValley.Text, -1);
            // Row 0 holds the total peak, valley and range. Any text that does not parse is stored
            // as -1.
            recordGridData[index, 0, 2] = StringHelper.toDouble(cfRange.Content.ToString(), -1);
            // Rows 1..10 hold the five grid rows, two channels each: row i*2+1 for channel 1 and
            // i*2+2 for channel 2, e.g. grid row 2 fills rows 5 and 6.
            for (int i = 0; i < 5; i++)
            {
                GridData data = gridDatas[i];
                recordGridData[index, i * 2 + 1, 0] = StringHelper.toDouble(data.Max1, -1);
                recordGridData[index, i * 2 + 1, 1] = StringHelper.toDouble(data.Min1, -1);
                recordGridData[index, i * 2 + 1, 2] = StringHelper.toDouble(data.Amp1, -1);

                recordGridData[index, i * 2 + 2, 0] = StringHelper.toDouble(data.Max2, -1);
                recordGridData[index, i * 2 + 2, 1] = StringHelper.toDouble(data.Min2, -1);
                recordGridData[index, i * 2 + 2, 2] = StringHelper.toDouble(data.Amp2, -1);

            }

            // The percentage labels are recorded only for the first run; the trailing '%' is
            // removed before parsing.
            if (index == 0)
            {
                xhldata[4] = StringHelper.toDouble(this.lbFWWC.Content.ToString().TrimEnd('%'), -1);
                xhldata[5] = StringHelper.toDouble(this.lbFWCFX.Content.ToString().TrimEnd('%'), -1);
                xhldata[6] = StringHelper.toDouble(this.lbFZWC.Content.ToString().TrimEnd('%'), -1);
                xhldata[7] = StringHelper.toDouble(this.lbFZCFX.Content.ToString().TrimEnd('%'), -1);
            }
        }

        #endregion



        // 添加标定点到图表上
        private void addMarkPoint(double x, double y, bool visible)
        {
            //动态添加点
            MarkPoint mp = new MarkPoint();
            mp.HighlightedPoint = plot.Plot.AddPoint(x, y);
            mp.HighlightedPoint.Color = System.Drawing.Color.Black;
            mp.HighlightedPoint.MarkerSize = 4;
            mp.HighlightedPoint.MarkerShape = ScottPlot.MarkerShape.filledCircle;
            mp.HighlightedPoint.IsVisible = visible;

            //图表上的文字
            string valStr = StringHelper.toStringByDouble(y, senorXSW[0]);
            // x is an OLE Automation date, so the label shows minutes, seconds and milliseconds of
            // the point's time.
            string dataStr = DateTime.FromOADate(x).ToString("mm:ss.fff");
            mp.Tip = plot.Plot.AddText(dataStr + "\n" + valStr, x, y, 10, System.Drawing.Color.Blue);

            //添加一个标签
            markPoints.Add(mp);

        }

        //清楚所有标定点
        private void ClearAllMarkPoints()
        {

            // Both the marker and its text must be removed from the plot before the list is
            // cleared, or they would stay drawn with no reference left to remove them.
            for (int i = 0; i < markPoints.Count; i++)
            {
                plot.Plot.Remove(markPoints[i].HighlightedPoint);
                plot.Plot.Remove(markPoints[i].Tip);
            }
            markPoints.Clear();
        }



        //初始化参数字典表
        private void initParameterDic()
        {
            // Keys map report field codes to their input controls; Add throws if this is called
            // twice.
            parameterDic.Add("SJDW", tbCGKHMC);
            parameterDic.Add("YQMC", tbCGYQMC);
            parameterDic.Add("XHGG", tbCGXH);
            parameterDic.Add("CCBH", tbCGCCBH);
            parameterDic.Add("ZZC", tbCGSCCJ);
            parameterDic.Add("WD", tbCGWD);
            parameterDic.Add("SD", tbCGSD);
            parameterDic.Add("JDYJ", CBCGCCYJ);
            parameterDic.Add("DD", tbCGCCDD);

        }



        #region 定时器事件


        private void onSimTimer(object sender, EventArgs e)
        {
            // Feeds random values into channel 0 to simulate a device.
            Chart.addData(0, new Random().NextDouble(), DateTime.Now, true, true);
            plot.Refresh();

        }

        private void onChartTimer(object sender, EventArgs e)
        {
        }

        private void onCatchTimer(object sender, EventArgs e)
        {
            catchTimeCounter++;
            // Shown as minutes:seconds with seconds zero-padded, e.g. 125 ticks gives "2:05".
            lbCaijiTime.Content = "采集时间：" + (catchTimeCounter / 60) + ":" + ((catchTimeCounter % 60 >= 10) ? ((catchTimeCounter % 60) + "") : ("0" + (catchTimeCounter % 60)));
            // Runs once per second, so catchTimeCounter is elapsed seconds. Mode 1 stops when the
            // set collect time is reached; if a verification run is active, the begin handler is
            // invoked again with null arguments to end it.
            if (curRunMode == 1 && catchTimeCounter >= collectTime)
            {

                catchTimer.Stop();
                if (isJian)
                {
                    bBeginJianDing_MouseDown(null, null);
                    showMsg("采集时间已经达到，停止检定！");
                }

            }

            // In mode 2 the cycle counts for channel 0 are reset every 60 ticks, and the recalc
            // flag and record-minute counter are advanced, so cycles are counted per minute.
            if (curRunMode == 2 && catchTimeCounter % 60 == 0)
            {
                cycleCount[0] = 0;
                oldCycleCount[0] = 0;
                cycleRecalc = true;
                cycleRecordTime++;
            }


            // Hard upper limit for every mode except 2; uses ">" so collection stops one tick
            // after catchTime is reached.
            if (catchTimeCounter > catchTime && curRunMode != 2)
            {
                catchTimer.Stop();
                if (isJian)
                {

                    bBeginJianDing_MouseDown(null, null);
                    showMsg("最长采集时间已经达到，停止检定！");
                }
            }

        }

        #endregion
    }
}
