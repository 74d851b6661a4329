/*
 * Drives a WPF start page that routes to one of six device pages and hosts a two-series chart fed
 * from a background thread. A start handler sets m_open and launches a worker that keeps posting
 * random values to the chart through the dispatcher. The stop handler clears m_open, waits for
 * that worker, then closes the CH375 device at mIndex. Opening a device records its index, handle
 * and m_open. A USB reader loop copies each endpoint read into allData on the UI thread. m_open is
 * the flag shared with the worker threads: both loops run only while it is true.
 */
using ScottPlot.Plottables;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using System.Security.Policy;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace DaltaRen
{
    /// <summary>
    /// SelectPage.xaml 的交互逻辑
    /// </summary>
    public partial class SelectPage : Page
    {
        /// <summary>
        /// Set on the UI thread and polled by the worker loops; clearing it is what lets them end.
        /// </summary>
        private bool m_open = false;
        private uint mIndex = 0;    //设备序号0,1,2...
        /// <summary>
        /// A handle of -1 marks "no device open"; open and close both compare or reset to this
        /// value.
        /// </summary>
        private IntPtr DevHandle = new IntPtr(-1);
        private int chanelNum = 2;
        private Thread threadUSBRead;

        List<byte[]> allData = new List<byte[]>();
        /// <summary>
        /// Reused for every endpoint read, so each read's payload is copied out before it is posted
        /// to the UI thread.
        /// </summary>
        byte[] mRecBuf = new byte[32768];//接收数据
        uint flashCount = 0;
        DateTime preTime;    // for read data rate debug

        public SelectPage()
        {
            InitializeComponent();

            Chart.setSeriesNum(2);
        }

        private void bOK_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Returning to an existing forward page keeps its state instead of building a new one;
            // only without forward history does the radio selection apply.
            if (this.NavigationService.CanGoForward)
            {
                this.NavigationService.GoForward();
                return;
            }

            // The first checked option in this order wins; with none checked the click does
            // nothing.
            if (rbgMainFunx1.IsChecked.GetValueOrDefault())
            {
                this.NavigationService.Navigate(new MainWindow(), "This is main page.");
            }
            else if (rbgMainFunx2.IsChecked.GetValueOrDefault())
            {
                this.NavigationService.Navigate(new UsbWindow(), "This is usb page.");
            }
            else if (rbgMainFunx3.IsChecked.GetValueOrDefault())
            {
                this.NavigationService.Navigate(new Force3CHWindow(), "This is Force3CH page.");
            }
            else if (rbgMainFunx4.IsChecked.GetValueOrDefault())
            {
                this.NavigationService.Navigate(new SmartForceWindow(), "This is SmartForce page.");
            }
            else if (rbgMainFunx5.IsChecked.GetValueOrDefault())
            {
                this.NavigationService.Navigate(new ForceUltraWindow(), "This is forceUltra page.");
            }
            else if (rbgMainFunx6.IsChecked.GetValueOrDefault())
            {
                this.NavigationService.Navigate(new ForceProSWindow(), "This is ForceProSWindow page.");
            }
        }

        /// <summary>
        /// Closes the window that holds this page directly as its content.
        /// </summary>
        private void bCancel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            (this.Parent as Window).Close();
        }

        private void ClearChartDataEvent(object sender, MouseButtonEventArgs e)
        {
            // The flag must be true before the thread starts, or the worker's loop would exit at
            // once.
            m_open = true;
            // 创建一个线程用于读数据
            threadUSBRead = new Thread(test_data_thread);
            threadUSBRead.Start();
        }

        private void SaveChartPNGEvent(object sender, MouseButtonEventArgs e)
        {
            OnCloseCH375Device();
        }

        public void OnCloseCH375Device()
        {
            // Only acts after a start, so a second stop call is a no-op.
            if (m_open == true)
            {
                // Clearing the flag first lets the worker leave its loop; Join then waits for it
                // before the device is closed. The workers post with InvokeAsync, which does not
                // block, so joining on the UI thread cannot wait on itself.
                m_open = false;
                threadUSBRead.Join();
                CH375DLL.CH375CloseDevice(mIndex);//关闭设备
                DevHandle = new IntPtr(-1);
            }
        }

        //枚举USB设备打开
        private void initUsbService()
        {
            // Probes indexes 0 to 15 and stops at the first that returns a valid handle; if none
            // does, mIndex and m_open stay unchanged.
            for (uint i = 0; i < 16; i++)
            {
                IntPtr handle = CH375DLL.CH375OpenDevice(i);
                if (handle != new IntPtr(-1))
                {
                    mIndex = i;
                    // The probe handle is not kept; OnOpenCH375Device opens the chosen index again
                    // through its own path, which sets DevHandle and m_open.
                    OnOpenCH375Device();
                    return;
                }
            }
        }

        public void OnOpenCH375Device()
        {
            uint iUSBID = 0;
            // Skipped when already open, so repeated calls do not reopen the device.
            if (m_open == false)
            {
                DevHandle = CH375DLL.CH375OpenDevice(mIndex);
                if (DevHandle == new IntPtr(-1))
                {
                    m_open = false;
                    string strMsg = String.Format("打开{0:D}#设备失败!", mIndex);
                    MessageBox.Show(strMsg, "错误");
                }
                else
                {
                    m_open = true;
                    iUSBID = CH375DLL.CH375GetUsbID(mIndex);
                }
            }
        }

        private void TraceLine(string msg, bool showDate = true)
        {
            // The stamp looks like "14:03:07:1234": hours, minutes, seconds and ten-thousandths.
            if (showDate)
                msg = DateTime.Now.ToString("HH:mm:ss:ffff") + " " + msg;

            System.Diagnostics.Trace.WriteLine(msg);
        }

        private void printBuffer(string name, ref byte[] Packet, uint datalen)
        {
            string str = "";
            int linNum = 0;
            uint i = 0;
            foreach (byte b in Packet)
            {
                str += " 0x" + b.ToString("X2");
                // Every sixteenth byte ends a trace line, so the output groups as L0, L1, ... with
                // 16 hex values each; a shorter remainder is flushed after the loop.
                if (i % 16 == 15)
                {
                    TraceLine(name + " L" + linNum.ToString() + str);
                    str = "";
                    linNum += 1;
                }
                i += 1;
                if (i > datalen)
                {
                    break;
                }
            }
            if (str.Length > 0)
            {
                TraceLine(name + " L" + linNum.ToString() + str);
            }
        }

        private void test_data_thread()
        {
            Random r = new Random();
            while (m_open)
            {
                // About 20 updates a second; Random.Next(0, 100) yields 0 to 99, since the upper
                // bound is exclusive.
                System.Threading.Thread.Sleep(50);
                // Chart is a UI control, so values are handed to the dispatcher instead of being
                // added from this thread.
                this.Dispatcher.InvokeAsync(new Action(() =>
                {

                    Chart.addData(0, r.Next(0, 100));
                    Chart.addData(1, r.Next(0, 100));
                }));
            }
        }

        public void U2ThreadRead()
        {
            System.Threading.Thread.Sleep(100);
            while (m_open)
            {
                // num starts at the buffer's capacity and is passed by reference to the read call.
                uint num = (uint)mRecBuf.Length;
                TraceLine("begin read data~~");
                if (CH375DLL.CH375ReadEndP(mIndex, 0x02, mRecBuf, ref num))
                {
                    // Only the first 200 bytes are copied, into a fresh array per read, so the
                    // posted lambda never sees mRecBuf overwritten by the next read.
                    byte[] dataBuf = new byte[200];
                    Array.Copy(mRecBuf, dataBuf, 200);

                    this.Dispatcher.InvokeAsync(new Action(() =>
                    {
                        DateTime now = DateTime.Now;
                        TraceLine("data tick " + now.Ticks);

                        // allData is touched only inside dispatcher callbacks, so the list is
                        // changed on the UI thread alone.
                        allData.Add(dataBuf);
                    }));
                }
                else if (m_open)
                {
                    TraceLine("Read fail~");
                }
            }
            TraceLine("Thread exit");
        }

        //解析U2数据 test只解析两条曲线
        private uint getArrayIntVal(int arrayIndex, byte[] data)
        {
            // Each value takes 4 bytes, so index 1 reads bytes 4 to 7.
            int offset = arrayIndex * 4 ;
            if (data.Length > offset + 4)
            {
                // Big-endian: bytes 0x00 0x00 0x01 0x02 give 258.
                return ((UInt32)data[offset] << 24) +
                       ((UInt32)data[offset + 1] << 16) +
                       ((UInt32)data[offset + 2] << 8) +
                       data[offset + 3];
            }
            else
                return 0;
        }

        private void UsbService_receiveData(byte[] data)
        {
            this.Dispatcher.InvokeAsync(new Action(() =>
            {
                // Frames under 200 bytes are traced and dropped; from a valid frame only the first
                // two values are plotted, one per series.
                if (data.Length >= 200)
                {
                    int dataCnt = 200 / (chanelNum * 4);

                    UInt32 ch1 = getArrayIntVal(0 , data);
                    UInt32 ch2 = getArrayIntVal(1, data);

                    Chart.addData(0, ch1);
                    Chart.addData(1, ch2);

                    // Records when the last frame was plotted, for read-rate debugging.
                    preTime = DateTime.Now;
                }
                else
                    TraceLine("Recive wrong data,size = " + data.Length);
            }));
        }

    }
}
