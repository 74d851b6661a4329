// Stand-in for the WifiConnect library (not served by any registry): the link to the hydraulic
// pump controller of the Force3CH page, written over System.Net.Sockets from what the page calls.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net.Sockets;
using System.Threading;

namespace WifiConnect
{
    public enum SocketConnStatus
    {
        Connected,
        Disconnected
    }

    public delegate void SocketConnectStateEvent(SocketConnStatus state);

    public delegate void SocketReceiveDataEvent(byte[] data);

    /// <summary>
    /// Modbus-RTU frames over TCP to the pump controller (slave 1), whose "host:port" is the
    /// appSettings key Force3CHPumpIP. Registers: 100 pressure in tenths (read with function 3, the
    /// reply is "01 03 02 hi lo"), 101 target force in tenths, 102 force level, 103 pump (0x1111 on,
    /// 0 off), each written with function 6 and echoed back as "01 06 00 reg hi lo". Every reply is
    /// handed on whole by receiveDataEvent, on the thread that created the helper when it has a
    /// synchronization context (the page's UI thread).
    /// </summary>
    public class SocketHelper
    {
        public enum ForceLevel
        {
            ReleaseForce,
            HSpeedForce
        }

        private const string AddressSetting = "Force3CHPumpIP";
        private const byte Slave = 1;
        private const ushort PressureRegister = 100;
        private const ushort MaxForceRegister = 101;
        private const ushort ForceLevelRegister = 102;
        private const ushort PumpRegister = 103;

        public event SocketConnectStateEvent socketConnectStateEvent;
        public event SocketReceiveDataEvent receiveDataEvent;

        private readonly SynchronizationContext context = SynchronizationContext.Current;
        private readonly object locker = new object();
        private Thread connectThread;
        private NetworkStream stream;
        private ForceLevel curForceLevel = ForceLevel.ReleaseForce;

        /// <summary>
        /// Connects in a background thread, which then reads the replies until the link drops.
        /// Does nothing while a link is open or being opened.
        /// </summary>
        public void StartConnectThread()
        {
            lock (locker)
            {
                if (connectThread != null)
                    return;
                connectThread = new Thread(Run) { IsBackground = true, Name = "pump socket" };
                connectThread.Start();
            }
        }

        public bool isConnect()
        {
            return stream != null;
        }

        private void Run()
        {
            var c = new TcpClient();
            try
            {
                string[] address = (ConfigurationManager.AppSettings[AddressSetting] ?? "").Split(':');
                c.Connect(address[0], Convert.ToInt32(address[1]));
                stream = c.GetStream();
                Raise(() => socketConnectStateEvent?.Invoke(SocketConnStatus.Connected));

                var pending = new List<byte>();
                var buffer = new byte[256];
                int n;
                while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    for (int i = 0; i < n; i++)
                        pending.Add(buffer[i]);
                    for (byte[] frame = TakeFrame(pending); frame != null; frame = TakeFrame(pending))
                    {
                        byte[] reply = frame;
                        Raise(() => receiveDataEvent?.Invoke(reply));
                    }
                }
            }
            catch (Exception)
            {
                // A missing or bad address, a refused connection or a reset all end the link.
            }
            stream = null;
            c.Close();
            lock (locker) connectThread = null;
            Raise(() => socketConnectStateEvent?.Invoke(SocketConnStatus.Disconnected));
        }

        /// <summary>
        /// Takes the first whole frame off the received bytes: function 3 carries data[2] bytes,
        /// function 6 is 8 bytes long. Error replies and frames whose CRC does not match are dropped.
        /// </summary>
        private static byte[] TakeFrame(List<byte> pending)
        {
            while (pending.Count >= 5)
            {
                int length = pending[1] == 3 ? 5 + pending[2] : pending[1] == 6 ? 8 : 5;
                if (pending.Count < length)
                    return null;
                byte[] frame = pending.GetRange(0, length).ToArray();
                ushort crc = Crc(frame, length - 2);
                bool whole = frame[length - 2] == (byte)crc && frame[length - 1] == (byte)(crc >> 8);
                // A broken frame loses one byte, so that the frames behind it are found again.
                pending.RemoveRange(0, whole ? length : 1);
                if (whole && (frame[1] == 3 || frame[1] == 6))
                    return frame;
            }
            return null;
        }

        private void Raise(Action action)
        {
            if (context != null)
                context.Post(_ => action(), null);
            else
                action();
        }

        private static ushort Crc(byte[] data, int length)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            return crc;
        }

        private void Send(byte function, ushort register, ushort value)
        {
            NetworkStream s = stream;
            if (s == null)
                return;
            var frame = new byte[] { Slave, function, (byte)(register >> 8), (byte)register, (byte)(value >> 8), (byte)value, 0, 0 };
            ushort crc = Crc(frame, 6);
            frame[6] = (byte)crc;
            frame[7] = (byte)(crc >> 8);
            try
            {
                lock (s) s.Write(frame, 0, frame.Length);
            }
            catch (Exception)
            {
                // The reading thread sees the broken link and reports it.
            }
        }

        /// <summary>
        /// Target force in tenths of the pressure unit.
        /// </summary>
        public void setMaxForce(int force)
        {
            Send(6, MaxForceRegister, (ushort)force);
        }

        /// <summary>
        /// Asks for the pressure; the reply comes as "01 03 02 hi lo".
        /// </summary>
        public void checkForce()
        {
            Send(3, PressureRegister, 1);
        }

        public void startPump(bool start)
        {
            Send(6, PumpRegister, (ushort)(start ? 0x1111 : 0));
        }

        public void adjustForceSpeed(ForceLevel level)
        {
            curForceLevel = level;
            Send(6, ForceLevelRegister, (ushort)level);
        }

        /// <summary>
        /// The level asked for last.
        /// </summary>
        public ForceLevel getCurForceLevel()
        {
            return curForceLevel;
        }
    }
}
