// Stand-in for the WifiConnect library (not served by any registry): a UDP listener written over
// System.Net.Sockets from what the pages call.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace WifiConnect
{
    /// <summary>
    /// Listens on a local UDP port and hands on every datagram with its sender. Events come on a
    /// worker thread; ServerStopped follows Stop or a receive error.
    /// </summary>
    public class UdpServer
    {
        public event Action<byte[], IPEndPoint> DataReceived;
        public event Action ServerStopped;

        private int port;
        private UdpClient udpClient;

        public void SetPort(int port)
        {
            this.port = port;
        }

        /// <summary>
        /// Starts listening on the port set last; a running listener is stopped first. A port that
        /// cannot be bound ends in ServerStopped.
        /// </summary>
        public void Start()
        {
            Stop();
            try
            {
                var u = new UdpClient(new IPEndPoint(IPAddress.Any, port));
                udpClient = u;
                Task.Run(() => Receive(u));
            }
            catch (SocketException)
            {
                ServerStopped?.Invoke();
            }
        }

        private async Task Receive(UdpClient u)
        {
            try
            {
                while (true)
                {
                    UdpReceiveResult result = await u.ReceiveAsync();
                    DataReceived?.Invoke(result.Buffer, result.RemoteEndPoint);
                }
            }
            catch (Exception)
            {
                // Stop closes the socket, which ends the wait here.
            }
            u.Close();
            ServerStopped?.Invoke();
        }

        public void Stop()
        {
            udpClient?.Close();
            udpClient = null;
        }
    }
}
