// Stand-in for the WifiConnect library (not served by any registry): a TCP client that sends and
// receives raw bytes, written over System.Net.Sockets from what the pages call.
using System;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace WifiConnect
{
    /// <summary>
    /// TCP client for binary frames. Connect runs in the background and ends in Connected or
    /// Disconnected; every block read is handed on by DataReceived. Events come on a worker thread.
    /// </summary>
    public class TcpClientByte
    {
        public event Action Connected;
        public event Action Disconnected;
        public event Action<byte[]> DataReceived;

        private TcpClient client;
        private NetworkStream stream;
        private readonly object locker = new object();

        public void Connect(string ip, int port)
        {
            Disconnect();
            var c = new TcpClient();
            lock (locker) client = c;
            Task.Run(() => Run(c, ip, port));
        }

        private async Task Run(TcpClient c, string ip, int port)
        {
            try
            {
                await c.ConnectAsync(ip, port);
                lock (locker)
                {
                    if (c != client)
                        return;
                    stream = c.GetStream();
                }
                Connected?.Invoke();
                var buffer = new byte[4096];
                int n;
                while ((n = await c.GetStream().ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    var data = new byte[n];
                    Array.Copy(buffer, data, n);
                    DataReceived?.Invoke(data);
                }
            }
            catch (Exception)
            {
                // A refused connection, a reset or Disconnect closing the socket all end the link.
            }
            bool current;
            lock (locker)
            {
                current = c == client;
                if (current)
                {
                    client = null;
                    stream = null;
                }
            }
            c.Close();
            if (current)
                Disconnected?.Invoke();
        }

        /// <summary>
        /// Closes the link; Disconnected follows when one was open or opening.
        /// </summary>
        public void Disconnect()
        {
            TcpClient c;
            lock (locker)
            {
                c = client;
                client = null;
                stream = null;
            }
            if (c != null)
            {
                c.Close();
                Disconnected?.Invoke();
            }
        }

        /// <summary>
        /// False when no link is open or the write fails.
        /// </summary>
        public bool SendData(byte[] data)
        {
            NetworkStream s = stream;
            if (s == null)
                return false;
            try
            {
                lock (s) s.Write(data, 0, data.Length);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
