/*
 * Runs the page's data acquisition from two sources: a serial link that reports frequencies as
 * text lines, and a CH375 USB device whose binary packets are read on a background thread. Serial
 * chunks are buffered into whole lines and handled on the UI thread. USB packets are checked for
 * head, size, end marker and checksum, then unpacked into per-channel integers, optionally reduced
 * by a trimmed-mean filter, and queued with a timestamp. UsbService_receiveData turns a sample
 * array into displayed readings, peaks, rolling averages and chart points, chosen by formState.
 * m_open is shared by the open and close methods and the read loop: opening starts the thread, and
 * closing clears the flag and then joins it.
 */
using DaltaRen.Model;
using NPOI.HSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace DaltaRen
{
    /// <summary>
    /// UsbWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UsbWindow : Page
    {

        #region 串口数据处理

        /// <summary>
        /// Toggles the serial link: a connected link is dropped, otherwise the device selected in
        /// seriesList is connected and the button text and isSerialConnected follow the result.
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
                SerialMDL device = seriesList.SelectedItem as SerialMDL;
                if (device != null)
                {
                    // The baud rate is forced to 115200 whatever the list item held, so the
                    // connect string is always the port plus that rate, e.g. "COM3:115200".
                    device.Baud = "115200";

                    // The method is async void, so the UI stays responsive while Connect runs, and
                    // a failure is only reported through the returned flag and the message box.
                    Boolean connectStatu = await serialService.Connect(device.Port + ":" + device.Baud);
                    if (connectStatu)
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
        /// Takes the shared SerialService instance and routes its incoming text to
        /// SerialService_receiveDataEvent.
        /// </summary>
        private void initSerialService()
        {
            serialService = SerialService.GetInstance();
            serialService.receiveDataEvent += SerialService_receiveDataEvent;
        }

      

        /// <summary>
        /// Serial text is buffered until a chunk ends in a newline, and then every complete line is
        /// handled on the UI thread. SerialData is taken and cleared before the dispatched action,
        /// so text that arrives later waits for its own newline.
        /// </summary>
        private void SerialService_receiveDataEvent(string data)
        {
            // Text that arrives while the service is not connected is dropped and never enters the
            // buffer.
            if (DeviceConnStatus.Connected == serialService.GetConnectStatus())
            {
                SerialData += data;

                if (SerialData.EndsWith("\n"))
                {
                    string buffered = SerialData;
                    SerialData = string.Empty;
                    Dispatcher.InvokeAsync(new Action(() => {

                        // A chunk with exactly one newline can only end in it, because the buffer
                        // is handled only when it ends in a newline, so stripping it leaves one
                        // line. Otherwise the split yields one piece per line plus an empty
                        // trailing piece, and the empty ones are skipped.
                        int lineCount = buffered.Count(f => f == '\n');
                        if (lineCount == 1)
                        {
                            buffered = buffered.Replace("\n", string.Empty);
                            StringHelper.TraceLine("Comm data:" + buffered);
                            HandleReceiveData(buffered);
                            
                        }
                        else {
                            string[] lines = buffered.Split('\n');
                            foreach (string line in lines)
                            {
                                if (!line.Equals(string.Empty))
                                {
                                    StringHelper.TraceLine("Comm data:" + line);
                                    HandleReceiveData(line);
                                }
                            }
                        }
                        
                    }));
                    
                }
            }
        }

        /// <summary>
        /// Only lines containing "Hz" are used: e.g. "12.50 Hz" becomes "12.50", is checked as
        /// numeric, converted by calFreqByBDData and shown with the 2 decimals it arrived with.
        /// </summary>
        private void HandleReceiveData(string str)
        {
            if (str.Contains("Hz"))
            {
                str = str.Replace("Hz", string.Empty);
                str = str.Trim();
                if (StringHelper.IsNumeric(str))
                {
                    int decimals = 0;
                    // The decimal count is taken only when there is exactly one dot. A whole
                    // number such as "50" keeps 0 decimals.
                    string[] parts = str.Split(new char[] { '.'});
                    if (parts.Length == 2)
                        decimals = parts[1].Length;
                    double freq = StringHelper.toDouble(str);
                    freq = calFreqByBDData(freq);
                    lbFHz1.Content = StringHelper.toStringByDouble(freq, decimals);
                    lbSFHz1.Content = lbFHz1.Content.ToString();
                }
            }
        }
        #endregion

        #region CH375控制

        /// <summary>
        /// Probes device indices 0 to 15 and opens the first one that returns a handle other than
        /// -1, then registers for arrival and removal notices.
        /// </summary>
        private void initUsbService()
        {
            for (uint i = 0; i < 16; i++)
            {
                if (CH375DLL.CH375OpenDevice(i) != new IntPtr(-1))
                {
                    mIndex = i;
                    this.OnOpenCH375Device();
                    break;
                }
            }

            // The delegate is kept in a field because native code holds it for callbacks. A
            // delegate referenced only by a local could be collected while the driver still calls
            // it.
            NOTIFY_ROUTINE = new CH375DLL.mPCH375_NOTIFY_ROUTINE(CH375NOTIFYROUTINE);
            CH375DLL.CH375SetDeviceNotify(0, null, NOTIFY_ROUTINE);
        }

        public void CH375NOTIFYROUTINE(uint iEventStatus)
        {
            // The driver calls this from its own thread, and opening and closing touch the page's
            // controls, so the work is passed to the UI thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.InvokeAsync(new Action(() => CH375NOTIFYROUTINE(iEventStatus)));
                return;
            }
            if (CH375DLL.CH375_DEVICE_ARRIVAL == iEventStatus)
            {
                this.OnOpenCH375Device();
            }
            else if (CH375DLL.CH375_DEVICE_REMOVE == iEventStatus)
            {
                this.OnCloseCH375Device();
            }
        }

        /// <summary>
        /// Clearing m_open before Join is what lets U2ThreadRead leave its while loop. In the other
        /// order Join would wait forever. Join runs on the calling thread, so that thread waits
        /// until the loop has finished its current read.
        /// </summary>
        public void OnCloseCH375Device()
        {
            if (m_open)
            {
                m_open = false;
                if (threadUSBRead!=null)
                    threadUSBRead.Join();
                CH375DLL.CH375CloseDevice(mIndex);
                DevHandle = new IntPtr(-1);
                MainDeviceStatus.Content = "未连接";
                ConnectDeviceName.Content = "未连接设备";
            }
        }

        /// <summary>
        /// Does nothing when already open. Otherwise it opens mIndex, reads the parameters and only
        /// then starts the read thread. A failed parameter read returns with m_open still true and
        /// no thread started.
        /// </summary>
        public void OnOpenCH375Device()
        {
            uint usbid;
            ushort vid;
            ushort pid;
            if (m_open == false)
            {
                DevHandle = CH375DLL.CH375OpenDevice(mIndex);
                if (DevHandle == new IntPtr(-1))
                {
                    m_open = false;
                    String msg = String.Format("打开{0:D}#设备失败!", mIndex);
                    MessageBox.Show(msg, "错误");
                    return;
                }
                else
                {
                    m_open = true;
                    usbid = CH375DLL.CH375GetUsbID(mIndex);
                    // The low 16 bits of the ID are the vendor ID and the high 16 bits the product
                    // ID: 0x12345678 gives vid 0x5678 and pid 0x1234.
                    vid = (ushort)(usbid & 0x0000ffff);
                    pid = (ushort)((usbid & 0xffff0000) >> 16);
                }
                if (!ReadParamAndUpdate())
                {
                    MessageBox.Show("设备参数读取出错，请检查设备是否正常！", "错误");
                    return;
                }
                MainDeviceStatus.Content = "已连接";
                threadUSBRead = new Thread(U2ThreadRead);
                // A background thread does not keep the process alive if the window closes without
                // OnCloseCH375Device.
                threadUSBRead.IsBackground = true;
                threadUSBRead.Start();
            }
        }
        #endregion
        #region 数据处理与显示
        /// <summary>
        /// Reads element arrayIndex of a run of big-endian unsigned values of intSize bytes that
        /// starts at startPos. For example, bytes 0x01 0x2C at offsets 5 and 6 with intSize 2 give
        /// 300.
        /// </summary>
        private int getArrayIntVal(uint arrayIndex, uint startPos, byte[] data, uint intSize)
        {
            if (intSize > 4) return 0;
            uint pos = startPos + arrayIndex * intSize;
            
            // The read happens only when the buffer extends past the value's last byte. Otherwise,
            // or when intSize is 0 or above 4, the result is 0.
            if (data.Length > pos+ intSize)
            {
                if (intSize == 1) return data[pos];
                if (intSize == 2) return (data[pos] << 8) + data[pos + 1];
                if (intSize == 3) return (data[pos] << 16) + (data[pos + 1] << 8) + data[pos + 2];
                // With 4 bytes, a first byte of 0x80 or more shifts into the sign bit, so the int
                // result is negative.
                if (intSize == 4) return (data[pos] << 24) + (data[pos + 1] << 16) + (data[pos + 2] << 8) + data[pos + 3];
            }
            return 0;
        }

        /// <summary>
        /// Picks the per-count scale factor from DataBytes, the sample width reported by the
        /// device: one value for 3-byte samples, one for 2-byte samples and a default for anything
        /// else.
        /// </summary>
        private double getDevRatio()
        {
            double per = 2.956e-6;
            if (DataBytes == 3)
                per = 1.138e-6;
            else if (DataBytes == 2)
                per = 0.000152588;
            return per;
        }



        /// <summary>
        /// Sorts a copy and takes the middle value, or the mean of the two middle values for an
        /// even count: {4,1,3,2} gives (2+3)/2 = 2.5.
        /// </summary>
        private double Median(IList<double> list)
        {
            var sorted = list.OrderBy(x => x).ToList();
            int count = sorted.Count;
            if (count % 2 == 1)
                return sorted[count / 2];
            else
                return (sorted[count / 2 - 1] + sorted[count / 2]) / 2.0;
        }

        /// <summary>
        /// Replaces each point by the median of the points up to windowSize/2 on either side.
        /// Windows are cut at the ends, so with windowSize 5 the first point uses only indices
        /// 0..2.
        /// </summary>
        private List<double> MedianFilter(List<double> data, int windowSize)
        {
            var filtered = new List<double>();
            int halfWin = windowSize / 2;
            for (int i = 0; i < data.Count; i++)
            {
                int start = Math.Max(0, i - halfWin);
                int end = Math.Min(data.Count - 1, i + halfWin);
                var window = data.GetRange(start, end - start + 1);
                filtered.Add(Median(window));
            }
            return filtered;
        }
        /// <summary>
        /// data holds interleaved samples, one per channel in each frame. The first frame sets
        /// realDeviceVals and widens the running peak and trough per channel, which persist across
        /// calls.
        /// </summary>
        private void UsbService_receiveData(int[] data, DateTime time)
        {
            if (data.Length > 1)
            {
                #region data处理
                for (int i = 0; i < chanelNum; i++)
                {
                    realDeviceVals[i] = data[i];
                    if (data[i] > Fpmax[i])
                        Fpmax[i] = data[i];
                    if (data[i] < Fvmin[i])
                        Fvmin[i] = data[i];
                }
                #endregion
                #region 实时数据显示
                if (formState == 1)//页面1单显
                {
                    // Peaks, troughs and live values all have the channel's zero offset removed
                    // before calibration, so they are shown relative to the stored zero.
                    lbFPmax1.Content = GetUnitVal(calValByBDData(Fpmax[0] - MutlZeroVals[0], 0), 0);
                    lbFVmin1.Content = GetUnitVal(calValByBDData(Fvmin[0] - MutlZeroVals[0], 0), 0);
                    double value = calValByBDData(data[0] - MutlZeroVals[0], 0);
                    realBufs1.Add(value);
                    // The rolling buffer is trimmed after each Add, so it holds at most avgNum-1
                    // values: with avgNum 5 the fifth Add brings it to 5 and the oldest is
                    // removed, leaving 4.
                    if (realBufs1.Count >= avgNum)
                        realBufs1.RemoveAt(0);
                    // datashowType 0 shows the newest value. Any other value shows the mean of the
                    // rolling buffer.
                    if (datashowType == 0)
                        lbRealVal1.Content = GetUnitVal(value, 0);
                    else
                    {
                        double sum = 0;
                        foreach (double sample in realBufs1)
                            sum += sample;
                        lbRealVal1.Content = GetUnitVal(sum / realBufs1.Count, 0);
                    }
                    lbRealValSmall1.Content = lbRealVal1.Content;
                    if (chanelNum > 1)
                    {
                        lbFPmax2.Content = GetUnitVal(calValByBDData(Fpmax[1] - MutlZeroVals[1], 1), 1);
                        lbFVmin2.Content = GetUnitVal(calValByBDData(Fvmin[1] - MutlZeroVals[1], 1),1);
                        double value2 = calValByBDData(data[1] - MutlZeroVals[1], 1);
                        realBufs2.Add(value2);
                        if (realBufs2.Count >= avgNum)
                            realBufs2.RemoveAt(0);
                        if (datashowType == 0)
                            lbRealVal2.Content = GetUnitVal(value2, 1);
                        else
                        {
                            double sum = 0;
                            foreach (double sample in realBufs2)
                                sum += sample;
                            lbRealVal2.Content = GetUnitVal(sum / realBufs2.Count, 1);
                        }
                    }
                    #region 采样数据插入存储
                    // Every frame of the array is stored as a chart point, not just the first. For
                    // channel i, the walk steps j by chanelNum and reads data[i + j].
                    if (isPreview || isJian )
                    {
                        for (int i = 0; i < chanelNum; i++)
                        {
                            for (uint j = 0; j < data.Length; j += chanelNum)
                            {
                                List<MeasureModel> list = chartCurvData[i];
                                list.Add(new MeasureModel
                                {
                                    DateTime = catchTimeBase.AddMilliseconds(curvDataCounter++),
                                    Value = calValByBDData(data[i + j] - MutlZeroVals[i], i)
                                });
                            }
                        }
                    }
                    #endregion
                }
                if (formState == 2)//页面2，多显
                {
                    for (int i = 0; i < chanelNum; i++)
                    {
                        MutlRealVals[i].Content = GetUnitVal(calValByBDData(data[i] - MutlZeroVals[i], i), i);
                        MutlMaxVals[i].Content = GetUnitVal(calValByBDData(Fpmax[i] - MutlZeroVals[i], i), i);
                    }
                }
                if(formState==3)//lamd显示
                {
                    // The reading is the manual ratio times the device scale times the raw value
                    // minus the stored zero of the selected channel. It is smoothed by a rolling
                    // buffer, then a 5-point median filter, then the mean.
                    double reading = ManSetRatios[curBiaoChanel] * getDevRatio() * (realDeviceVals[curBiaoChanel] - zeroADs[curBiaoChanel]);
                    lmdBufs.Add(reading);
                    if (lmdBufs.Count >= avgNum)
                    {
                        lmdBufs.RemoveAt(0);
                    }
                    List<double> filtered = MedianFilter(lmdBufs,5);
                    double tmpLmd = filtered.Average();
                    lbRealLMD.Content = StringHelper.toStringByDouble(tmpLmd, DataBit);
                }
                #endregion
            }
            else StringHelper.TraceLine("Recive wrong data,size = " + data.Length);
        }
        /// <summary>
        /// Compares len bytes of org, starting at orgStart, with buf starting at 0. The caller must
        /// ensure both arrays are long enough.
        /// </summary>
        private bool isArrayEqual(byte[] org, uint orgStart, byte[] buf, uint len)
        {
            for (int i = 0; i < len; i++)
            {
                if (org[i + orgStart] != buf[i])
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// The byte sum wraps modulo 256 and must equal the byte just after the summed range: bytes
        /// 200 and 100 sum to 44, so buf[2] must be 44.
        /// </summary>
        private bool isDataCheckSumOK(byte[] buf, int len)
        {
            byte sum = 0;
            for (int i = 0; i < len; i++)
            {
                sum += buf[i];
            }
            if (sum == buf[len]) return true;
            return false;
        }
        /// <summary>
        /// Parameter packets have a fixed layout: a 5-byte head, an end marker at 195..198 and a
        /// checksum byte at 199.
        /// </summary>
        private bool isParamDataOK(byte[] buf)
        {
            if (!isArrayEqual(buf, 0, ParaReqHead, 5))
            {
                StringHelper.TraceLine("Bad para head~");
                return false;
            }
            else if (!isArrayEqual(buf, 195, ParaEnd, 4))
            {
                StringHelper.TraceLine("Bad para end~");
                return false;
            }
            else if (!isDataCheckSumOK(buf, 199))
            {
                StringHelper.TraceLine("Bad para checksum~");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Checks a data packet: a 5-byte head, a size from 5 up to the buffer's length, a 4-byte
        /// end marker that starts 5 bytes before PackSize, and a checksum byte at PackSize-1.
        /// PackSize is the 16-bit big-endian value at offsets 5 and 6, and it is stored into the
        /// field before the checks run.
        /// </summary>
        private bool isRecDataOK(byte[] buf)
        {
            PackSize = (uint)getArrayIntVal(0, 5, buf, 2);
            if (!isArrayEqual(buf, 0, DataHead, 5))
            {
                StringHelper.TraceLine("Bad data head~");
                return false;
            }
            else if (PackSize < 5 || PackSize > buf.Length)
            {
                StringHelper.TraceLine("Bad data size~");
                return false;
            }
            else if (!isArrayEqual(buf, PackSize-5, DataEnd, 4))
            {
                StringHelper.TraceLine("Bad data end~");
                return false;
            }
            else if (!isDataCheckSumOK(buf, (int)(PackSize-1)))
            {
                StringHelper.TraceLine("Bad data checksum~");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Any sample above its channel's limit is replaced by the previous value of that channel.
        /// preVal persists between calls, so the first sample of a packet can take the last one of
        /// the previous packet.
        /// </summary>
        private void preProcessData(ref uint[] data)
        {
            for (int i = 0; i < chanelNum; i++)
            {
                for (int j = 0; j < DataSize; j++)
                {
                    if (data[j * chanelNum + i] > defaultMaxVal[i])
                    {
                        data[j * chanelNum + i] = preVal[i];
                    }
                    preVal[i] = data[j * chanelNum + i];
                }
            }
        }
        /// <summary>
        /// Trimmed mean: sorts the array in place, drops the lowest and highest quarter and
        /// averages the rest with integer division. For 8 values, cutNum is 2 and the middle 4 are
        /// averaged.
        /// </summary>
        private int processData(int[] data)
        {
            Array.Sort(data);
            int cutNum = data.Length / 4;
            int sum = 0;
            for (int i = cutNum; i < data.Length - cutNum; i++)
            {
                sum += data[i];
            }
            return sum / (data.Length - 2 * cutNum);
        }
        /// <summary>
        /// Reduces every filterSize consecutive frames to one frame, channel by channel. With
        /// DataSize 10, chanelNum 2 and filterSize 5, the output holds 4 ints, and output[1] is the
        /// trimmed mean of input indices 1, 3, 5, 7 and 9.
        /// </summary>
        private int[] FilterData(int[] data)
        {
            int[] tmpArr = new int[filterSize];
            int[] outArr = new int[DataSize*chanelNum/filterSize];
            for (int i = 0; i < DataSize/filterSize; i++)
            {
                for (int j = 0; j < chanelNum; j++)
                {
                    for (int k = 0; k < filterSize; k++)
                    {
                        // tmpArr is reused for every group, and processData sorts it in place,
                        // which is harmless because each group fully overwrites it first.
                        tmpArr[k] = data[i * filterSize * chanelNum + k * chanelNum + j];
                    }
                    outArr[i * chanelNum + j] = processData(tmpArr);
                }
            }
            return outArr;
        }
        /// <summary>
        /// Runs on threadUSBRead until m_open is cleared. Reads happen only while preview, Jian or
        /// Biao mode is active.
        /// </summary>
        public void U2ThreadRead()
        {
            Thread.Sleep(100);
            while (m_open)
            {
                if (!isPreview && !isJian && !isBiao)
                    continue;
                // readLen is reset on every pass because the driver call writes back the number of
                // bytes actually read through the ref.
                uint readLen = 2000;
                if (CH375DLL.CH375ReadEndP(mIndex, 2, mRecBuf, ref readLen))
                {
                    catchCount++;
                    // The first dropCount successful reads after catchCount was reset are
                    // discarded without being checked.
                    if (catchCount <= dropCount)//跳过前面几次数据，常怀疑此数据污染
                        continue;
                    #region 处理返回数据并判断正确性
                    if (isRecDataOK(mRecBuf))
                    {
                        PackSize = (uint)getArrayIntVal(0, 5, mRecBuf, 2);//返回数据包的大小，由于在后一位采集启动时会修改，故需要获取下
                        // getDevRatio depends on DataBytes, so a change in the reported sample
                        // width means every calibration point's breakpoint B and slope K must be
                        // recomputed.
                        if (!(DataBytes == mRecBuf[7]))
                        {
                            StringHelper.TraceLine("recalculate K ~~");
                            DataBytes = mRecBuf[7];
                            for (int i = 0; i < JianBDData.Length; i++)
                            {
                                for (int j = 0; j < JianBDData[i].Count; j++)
                                {
                                    // Point 0 of each channel has no predecessor to form a slope
                                    // with, so it keeps its values.
                                    if (j == 0)
                                        continue;
                                    BiaoDingData point = JianBDData[i][j];
                                    double breakpoint = point.L / (getDevRatio() * 1000000f) * 1000000f / ManSetRatios[i];
                                    double prevBreakpoint = JianBDData[i][j - 1].L / (getDevRatio() * 1000000f) * 1000000f / ManSetRatios[i];
                                    // K is the slope between neighbouring points: the change in A
                                    // divided by the change in the converted reading, breakpoint. Two
                                    // points with equal L give a zero divisor, which makes K
                                    // infinite or NaN.
                                    point.K = (point.A - JianBDData[i][j - 1].A) / (breakpoint - prevBreakpoint);
                                    
                                    point.B = breakpoint;
                                    JianBDData[i][j] = point;
                                }
                            }
                        }
                        // Channel count and frames per packet come from bytes 8 and 9 of each
                        // valid packet. The parsing below relies on them.
                        chanelNum = mRecBuf[8];
                        DataSize = mRecBuf[9];
                        // Byte 10 is a packet counter. A packet whose counter equals the previous
                        // one is treated as a repeat and skipped.
                        if (packCounter == mRecBuf[10])
                        {
                            StringHelper.TraceLine("Rec same data ,skip ~~");
                            continue;
                        }
                        packCounter = mRecBuf[10];
                    }
                    else
                    {
                        StringHelper.TraceLine("Rec data not ok~~");
                        continue;
                    }
                    #endregion
                    #region 获取数据
                    int[] data = new int[DataSize * chanelNum];
                    int baseVal = 0;
                    // Samples start at offset 15, each DataBytes wide, frame by frame across
                    // channels. The offset subtracted depends on DataBytes and is 0 for other
                    // widths, then the sign is flipped when isReverseSignal is set.
                    for (uint m = 0; m < data.Length; m++)
                    {
                        if (DataBytes == 3)
                            baseVal = 9488607;
                        else if (DataBytes == 2)
                            baseVal = 31768;
                        data[m] = getArrayIntVal(m, 15, mRecBuf, DataBytes) - baseVal;
                        if (isReverseSignal)
                            data[m] = -data[m];
                    }
                    #endregion
                    #region 数据入队
                    // The packet time is catchTimeBase moved forward by the wall-clock time since
                    // catchBeginTime, so it is independent of any gaps between reads.
                    DateTime calctime = catchTimeBase.AddTicks((DateTime.Now - catchBeginTime).Ticks);
                    int[] outdata = null;
                    // filterSize 1 passes the raw array through. Larger sizes shrink it by that
                    // factor via FilterData.
                    if (filterSize == 1)
                        outdata = data;
                    else
                        outdata = FilterData(data);
                    orgDataQueue.Add(new packData
                    {
                        data = outdata,
                        dt = calctime
                    });
                    #endregion
                }
                else if (m_open)
                    StringHelper.TraceLine("Read fail~");
           
            }
            StringHelper.TraceLine("Thread exit");
        }

        /// <summary>
        /// Counts cycles on one channel with hysteresis around cycleThreshold, using a band of 5%
        /// of the peak-to-trough span. Example: max 100, min 0 and threshold 50 give 45 and 55, so
        /// a cycle counts when a value falls below 45 and later rises above 55.
        /// </summary>
        private void CountCycle(int chanel, ref int[] data)
        {
            double max = calValByBDData(Fpmax[chanel] - MutlZeroVals[chanel], chanel);
            double min = calValByBDData(Fvmin[chanel] - MutlZeroVals[chanel], chanel);
            double span = Math.Abs(max - min);
            // A zero span means no peak or trough has been seen yet, and no band can be built.
            if (span <= 0)
                return;
            double plusminus = span * 0.05;
            double smallval = cycleThreshold - plusminus;
            double bigval = cycleThreshold + plusminus;
            // The loop runs over DataSize/filterSize frames, the frame count of a filtered array.
            // cycleFindSmall carries the half-cycle state across calls.
            for (int i = 0; i < DataSize / filterSize; i++)
            {
                double value = calValByBDData(data[i * chanelNum + chanel] - MutlZeroVals[chanel], chanel);
                if (!cycleFindSmall[chanel])
                {
                    if (value < smallval)
                    {
                        cycleFindSmall[chanel] = true;
                    }
                }
                else
                {
                    if (value > bigval)
                    {
                        cycleCount[chanel]++;
                        cycleFindSmall[chanel] = false;
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// Collects the table cells named bBiao{row}_{column} (11 rows, 4 columns) and
        /// bJian{row}_{column} (10 rows, 8 columns), keyed by name in biaoControls. Only cells that
        /// exist are registered.
        /// </summary>
        private void initBiaoBorder()
        {
            for (int i = 1; i <= 4; i++)
            {
                for (int j = 1; j <= 11; j++)
                {
                    Border border = UIHelper.FindChild<Border>(tableBiao, "bBiao" + j + "_" + i);
                    if (border != null)
                    {
                        border.Background = (Brush)new BrushConverter().ConvertFromString("#FFFFFF");
                        // Column 4 gets no click handlers, so its cells do not react to the mouse
                        // through this code.
                        if (i != 4)
                        {
                            border.MouseDown += new MouseButtonEventHandler(B_MouseDown);
                            TextBox textBox = GetBiaoTextBox(border);
                            textBox.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(TextBox_PreviewMouseLeftButtonDown);
                            textBox.TextChanged += new TextChangedEventHandler(Biao_TextBox_TextChanged);
                        }
                        biaoControls.Add("bBiao" + j + "_" + i, border);
                    }
                }
            }
            for (int i = 1; i <= 8; i++)
            {
                for (int j = 1; j <= 10; j++)
                {
                    Border border = UIHelper.FindChild<Border>(normalRecord, "bJian" + j + "_" + i);
                    if (border != null)
                    {
                        border.Background = (Brush)new BrushConverter().ConvertFromString("#FFFFFF");
                        if (i != 4)
                        {
                            border.MouseDown += new MouseButtonEventHandler(B_MouseDown);
                            TextBox textBox = GetBiaoTextBox(border);
                            textBox.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(TextBox_PreviewMouseLeftButtonDown);
                        }
                        biaoControls.Add("bJian" + j + "_" + i, border);
                        TextBox cellTextBox = GetBiaoTextBox(border);
                        if (cellTextBox != null)
                        {
                            cellTextBox.Margin = new Thickness(0);
                            cellTextBox.Padding = new Thickness(0);
                        }
                    }
                }
            }
        }
        private void SensorSelDropDown(object sender, EventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            // The channel number comes from the digits in the combo's name, e.g. "SensorCombo2"
            // gives 2 and refreshes list index 1, and "S12" refreshes index 11.
            string digits = Regex.Replace(cb.Name, @"[^0-9]+", "");
            int channel = StringHelper.toInt(digits);
            if (channel > 0)
            {
                freshBiaoFileList(channel - 1);
            }
        }
        /// <summary>
        /// Wires up the page: table cells, chart series, per-channel label arrays, the 12 file
        /// lists shared by the sensor combos, per-channel state, default selections and background
        /// workers.
        /// </summary>
        private void initView()
        {
            initBiaoBorder();
            Chart.setSeriesNum(2, 10000);
            MutlRealVals[0] = TRealVal1;
            MutlRealVals[1] = TRealVal2;
            MutlRealVals[2] = TRealVal3;
            MutlRealVals[3] = TRealVal4;
            MutlRealVals[4] = TRealVal5;
            MutlRealVals[5] = TRealVal6;
            MutlRealVals[6] = TRealVal7;
            MutlRealVals[7] = TRealVal8;
            MutlRealVals[8] = TRealVal9;
            MutlRealVals[9] = TRealVal10;
            MutlRealVals[10] = TRealVal11;
            MutlRealVals[11] = TRealVal12;

            MutlMaxVals[0] = TMaxVal1;
            MutlMaxVals[1] = TMaxVal2;
            MutlMaxVals[2] = TMaxVal3;
            MutlMaxVals[3] = TMaxVal4;
            MutlMaxVals[4] = TMaxVal5;
            MutlMaxVals[5] = TMaxVal6;
            MutlMaxVals[6] = TMaxVal7;
            MutlMaxVals[7] = TMaxVal8;
            MutlMaxVals[8] = TMaxVal9;
            MutlMaxVals[9] = TMaxVal10;
            MutlMaxVals[10] = TMaxVal11;
            MutlMaxVals[11] = TMaxVal12;
            for (int i = 0; i < 12; i++)
            {
                biaoFileList[i] = new ObservableCollection<string>();
            }
            SensorCombo1.ItemsSource = biaoFileList[0];
            SensorComboSmall1.ItemsSource = biaoFileList[0];
            SensorCombo2.ItemsSource = biaoFileList[1];

            S1.ItemsSource = biaoFileList[0];
            S2.ItemsSource = biaoFileList[1];
            S3.ItemsSource = biaoFileList[2];
            S4.ItemsSource = biaoFileList[3];
            S5.ItemsSource = biaoFileList[4];
            S6.ItemsSource = biaoFileList[5];
            S7.ItemsSource = biaoFileList[6];
            S8.ItemsSource = biaoFileList[7];
            S9.ItemsSource = biaoFileList[8];
            S10.ItemsSource = biaoFileList[9];
            S11.ItemsSource = biaoFileList[10];
            S12.ItemsSource = biaoFileList[11];
            BiaoChanelCombo.ItemsSource = new List<int>() { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 };
            for (int i = 0; i < 12; i++)
            {
                JianBDData[i] = new List<BiaoDingData>();
                MutlZeroVals[i] = 0;
                // With the limit at double.MaxValue, preProcessData replaces nothing until a real
                // limit is set.
                defaultMaxVal[i] = double.MaxValue;
                preVal[i] = 0;
                chartCurvData[i] = new List<MeasureModel>();
            }
            FilterSel.ItemsSource = filterList;
            FilterSel.SelectedValue = filterSize;
            UnitCombo1.ItemsSource = unitLists[0];
            UnitCombo1.SelectedValue = "kgf";
            UnitComboSmall1.ItemsSource = unitLists[0];
            UnitComboSmall1.SelectedValue = "kgf";
            UnitCombo2.ItemsSource = unitLists[0];
            UnitCombo2.SelectedValue = "kgf";
            DecCombo1.ItemsSource = xswList;
            DecCombo2.ItemsSource = xswList;
            DecComboSmall1.ItemsSource = xswList;
            cbSampleRate.ItemsSource = sampleRateList;
            cbSampleRate.DisplayMemberPath = "Key";
            cbSampleRate1.ItemsSource = sampleRateList;
            cbSampleRate1.DisplayMemberPath = "Key";
            int sampleIndex = 0;
            // Selects the "250k" entry by position, because the list is displayed by Key. Without
            // that entry nothing is selected.
            foreach (var item in sampleRateList)
            {
                if (item.Key == "250k")
                {
                    cbSampleRate.SelectedIndex = sampleIndex;
                    break;
                }
                sampleIndex++;
            }
            cbFormat.ItemsSource = packDataFormatList;
            cbFormat.SelectedValue = 3;
            lbpackSize.Content = 200;
            cbCollect.ItemsSource = collectList;
            cbCollect.SelectedIndex = collectionMode;
            tbCGJDRQ.Text = System.DateTime.Now.ToLongDateString();
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            drawWorker.DoWork += new DoWorkEventHandler(draw_DoWork);
            drawWorker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            drawWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            checkedPassword.IsVisibleChanged += new DependencyPropertyChangedEventHandler(CheckedPassword_IsVisibleChanged);
            freshBiaoFileList(0);
            freshBiaoFileList(1);
            for (int i = 0; i < 6; i++)
            {
                // Six rows each carry two indices, 1/2 through 11/12, except that the last row's
                // second slot is labelled as the average.
                gridDatas.Add(new GridData() { Index1 = (i * 2 + 1).ToString(), Max1 = "", Min1 = "", Amp1 = "", Index2 = (i == 5 ? "平均" : (i * 2 + 2).ToString()), Max2 = "", Min2 = "", Amp2 = "" });
            }
            dataGrid.ItemsSource = gridDatas;
            freshYJFileList();
            CBCGCCYJ.ItemsSource = YJFileList;
            if (YJFileList.Count > 0)
            {
                CBCGCCYJ.SelectedValue = YJFileList[0];
            }
            initParameterDic();
            GetPreSaveData();
            // One list for each of the 12 channel slots, as the device may report more channels later.
            PVMarkPointList = new List<PVData>[12];
            for (int i = 0; i < 12; i++)
            {
                PVMarkPointList[i] = new List<PVData>();
            }
        }
        /// <summary>
        /// Refills YJFileList from the list file. Clearing first avoids duplicates when it is
        /// refreshed again.
        /// </summary>
        private void freshYJFileList()
        {
            YJFileList.Clear();
            List<string> bhList = ExportXlsHelper.GetBZList(ExportXlsHelper.USBBZListFile);
            for (int i = 0; i < bhList.Count; i++)
                YJFileList.Add(bhList[i]);
        }
        /// <summary>
        /// Blanks the max, min and amplitude cells of all six rows but keeps their index labels.
        /// </summary>
        private void clearDataGrid()
        {
            for (int i = 0; i < 6; i++)
            {
                gridDatas[i].Amp1 = "";
                gridDatas[i].Amp2 = "";
                gridDatas[i].Max1 = "";
                gridDatas[i].Max2 = "";
                gridDatas[i].Min1 = "";
                gridDatas[i].Min2 = "";
            }
        }

        /// <summary>
        /// Replaces one channel's list with the file names in the calibration template folder.
        /// Combos bound to that collection update because it is observable.
        /// </summary>
        private void freshBiaoFileList(int listFlag)
        {
            string path = ExportXlsHelper.BaseDir + ExportXlsHelper.UsbBiaoTemplateExportPath;
            DirectoryInfo di = new DirectoryInfo(path);
            biaoFiles = di.GetFiles();
            biaoFileList[listFlag].Clear();
            foreach (var item in biaoFiles)
            {
                biaoFileList[listFlag].Add(item.Name);
            }
        }
        /// <summary>
        /// Focus is deferred to Render priority so the password box has been shown before it takes
        /// focus.
        /// </summary>
        private void CheckedPassword_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (checkedPassword.Visibility == Visibility.Visible)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() => txtPassword.Focus()));
            }
        }
        /// <summary>
        /// With 12 channels, the 12 ratio boxes are filled with 6 decimals and shown directly. With
        /// any other count, the password panel and the single-ratio panel are shown. passwordState
        /// 1 is set in both cases.
        /// </summary>
        private void RatioSetEvent(object sender, MouseButtonEventArgs e)
        {
            passwordState = 1;
            txtPassword.Password = "";
            if (chanelNum == 12)
            {
                for (uint i = 0; i < 12; i++)
                {
                    TextBox tb = UIHelper.FindChild<TextBox>(Ratio12, "tbRatio" + (i + 1));
                    tb.Text = StringHelper.toStringByDouble(ManSetRatios[i], 6);
                }
                tbRatio.Text = StringHelper.toStringByDouble(ManSetRatios[0], 6);
                Ratio12.Visibility = Visibility.Visible;
                Ratio1.Visibility = Visibility.Collapsed;
            }
            else
            {
                checkedPassword.Visibility = Visibility.Visible;
                Ratio1.Visibility = Visibility.Visible;
                Ratio12.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Index 0 or 3 gives 120, an index above 20 gives 120, and any other index gives 300: 5
        /// gives 300 and 25 gives 120.
        /// </summary>
        private void setCatchTime(int sampleRateIndex)
        {
            switch (sampleRateIndex)
            {
                case 0:
                case 3:
                    catchTime = 120;
                    break;
                default:
                    if (sampleRateIndex > 20)
                        catchTime = 120;
                    else
                        catchTime = 300;
                    break;
            }
        }
        /// <summary>
        /// insertNum is set only in collection mode 1, by rate: 1000000 and above gives 4, 500000
        /// to 999999 gives 3, 250000 to 499999 gives 1, and lower rates give 0. Other modes always
        /// give 0.
        /// </summary>
        private void applySampleRate(int appliedSampleRate)
        {
            sampleRate = appliedSampleRate;
            if (collectionMode == 1)
            {
                if (sampleRate >= 250000)
                {
                    if (sampleRate >= 1000000)
                        insertNum = 4;
                    else if (sampleRate >= 500000)
                        insertNum = 3;
                    else
                        insertNum = 1;
                }
                else
                    insertNum = 0;
            }
            else
            {
                insertNum = 0;
            }
        }
    }
}
