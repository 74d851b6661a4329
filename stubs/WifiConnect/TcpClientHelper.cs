// Stand-in for the WifiConnect library (not served by any registry): a TCP client for text
// frames, written over System.Net.Sockets from what the pages call.
using System;
using System.Text;

namespace WifiConnect
{
    /// <summary>
    /// TcpClientByte with the frames as UTF-8 text. Events come on a worker thread.
    /// </summary>
    public class TcpClientHelper
    {
        public event Action Connected;
        public event Action Disconnected;
        public event Action<string> DataReceived;

        private readonly TcpClientByte client = new TcpClientByte();

        public TcpClientHelper()
        {
            client.Connected += () => Connected?.Invoke();
            client.Disconnected += () => Disconnected?.Invoke();
            client.DataReceived += data => DataReceived?.Invoke(Encoding.UTF8.GetString(data));
        }

        public void Connect(string ip, int port)
        {
            client.Connect(ip, port);
        }

        public void Disconnect()
        {
            client.Disconnect();
        }

        public bool SendData(string data)
        {
            return client.SendData(Encoding.UTF8.GetBytes(data));
        }
    }
}
