/*
 * Wraps one SerialPort in a process-wide singleton that connects from a "name:baud" string, writes
 * text and reports whether the port is open. Connect and WriteData do their port work on the
 * thread pool and return success as a bool instead of throwing. Incoming text is gathered in the
 * DataReceived handler and passed in one piece to the base class's InvokeReceiveProcess.
 */
using System;
using System.Windows;
using System.IO.Ports;
using System.Threading.Tasks;

namespace DaltaRen
{
    internal class SerialService : BaseService
    {
        private static SerialService uniqueInstance;
        private SerialPort serialPort;
        private static readonly object locker = new object();
        private SerialService()
        {
            serialPort = new SerialPort();
        }

        /// <summary>
        /// Double-checked locking: the unlocked test avoids the lock once the instance exists, and
        /// the test inside the lock keeps two racing first callers from each building one.
        /// </summary>
        public static SerialService GetInstance()
        {
            if (uniqueInstance == null)
            {
                lock (locker)
                {
                    if (uniqueInstance == null)
                    {
                        uniqueInstance = new SerialService();

                    }
                }
            }
            return uniqueInstance;
        }

        public override async Task<bool> Connect(string id)
        {
            bool ret = false;
            // "COM3:115200" opens COM3 at 115200 baud; "COM3" alone falls back to 19200.
            string[] param = id.Split(':');
            await Task.Run(() =>
            {
                try
                {
                    if (param.Length > 1)
                        serialPort.BaudRate = Convert.ToInt32(param[1]);
                    else
                        serialPort.BaudRate = 19200;

                    serialPort.DataBits = 8;
                    serialPort.PortName = param[0];
                    serialPort.Open();
                    // Removing before adding keeps the handler attached once, even after repeated
                    // connects on the same port.
                    serialPort.DataReceived -= Com_DataReceived;
                    serialPort.DataReceived += Com_DataReceived;
                    ret = true;
                }
                catch (Exception)
                {
                }
            });
            return ret;
        }

        public override void DisConnect()
        {
            if (serialPort.IsOpen)
                serialPort.Close();
        }

        public override async Task<bool> WriteData(string data)
        {
            bool ret = false;
            await Task.Run(() =>
            {
                // A closed port returns false without writing or logging.
                if (serialPort.IsOpen)
                {
                    StringHelper.TraceLine("Ser Comm >> " + data);
                    serialPort.Write(data);
                    ret = true;
                }
            });
            return ret;
        }

        /// <summary>
        /// SerialPort raises this event on a worker thread, not the UI thread.
        /// </summary>
        private void Com_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            String receiveData = string.Empty;

            try
            {
                // Keeps draining until no bytes remain, so text arriving during the read joins the
                // same string.
                while (serialPort.BytesToRead > 0)
                {
                    receiveData += serialPort.ReadExisting();
                }

                InvokeReceiveProcess(receiveData);
            }
            catch (TimeoutException ex)
            {
                MessageBox.Show(ex.ToString());
            }
            catch (Exception) when (!serialPort.IsOpen)
            {
                // The port was closed while reading; nothing more can be read.
            }
        }

        public override DeviceConnStatus GetConnectStatus()
        {
            if (serialPort.IsOpen)
            {
                return DeviceConnStatus.Connected;
            }
            return DeviceConnStatus.Disconnected;
        }
    }
}
