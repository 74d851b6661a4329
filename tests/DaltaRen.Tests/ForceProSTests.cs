using DaltaRen;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using WifiConnect;
using Xunit;

namespace DaltaRen.Tests
{
    /// <summary>
    /// The ForceProS page's receive path without its WPF part: TcpClientByte blocks into
    /// ForceProSFrame, as the page joins them, with the test playing the instrument on loopback.
    /// </summary>
    public class ForceProSTests
    {
        // 02, 3 bytes a sample, 2 channels, 2 samples a channel, counter 7, then ch1 ch2 ch1 ch2
        private static readonly byte[] DataFrame = { 0xA5, 0x5A, 0x11, 0x00, 0x02, 0x03, 0x02, 0x02, 0x07,
            0x00, 0x00, 0x01, 0x01, 0x00, 0x00, 0x00, 0x00, 0x02, 0x00, 0x01, 0x00 };

        [Fact]
        public void FramesFromTheInstrumentBecomeInterleavedSamples()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var reader = new ForceProSFrame();
            var payloads = new List<byte[]>();
            var got = new CountdownEvent(2);
            var client = new TcpClientByte();
            client.DataReceived += block =>
            {
                foreach (byte[] p in reader.Add(block)) { payloads.Add(p); got.Signal(); }
            };
            client.Connect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            using (TcpClient instrument = listener.AcceptTcpClient())
            {
                NetworkStream s = instrument.GetStream();
                // noise before the head, the data frame cut in two, then a sensor reply
                s.Write(new byte[] { 0x00, 0xA5 }, 0, 2);
                s.Write(DataFrame, 0, 9);
                s.Flush();
                Thread.Sleep(100);
                s.Write(DataFrame, 9, DataFrame.Length - 9);
                s.Write(new byte[] { 0xA5, 0x5A, 0x03, 0x00, 0x05, (byte)'2', (byte)':' }, 0, 7);
                Assert.True(got.Wait(5000));
            }
            client.Disconnect();
            listener.Stop();

            uint[] samples = ForceProSFrame.ReadSamples(payloads[0], out byte bytes, out uint chanels, out uint size);
            Assert.Equal(new uint[] { 1, 65536, 2, 256 }, samples);
            Assert.Equal(((byte)3, 2u, 2u), (bytes, chanels, size));
            Assert.Equal(new byte[] { 0x05, (byte)'2', (byte)':' }, payloads[1]);
        }

        [Fact]
        public void ShortOrTruncatedUploadPayloadsGiveNoSamples()
        {
            // the instrument's answer to the upload start command
            Assert.Null(ForceProSFrame.ReadSamples(new byte[] { 0x02, 0x01 }, out _, out _, out _));
            // announces 2 x 2 samples of 3 bytes but holds one
            Assert.Null(ForceProSFrame.ReadSamples(new byte[] { 0x02, 0x03, 0x02, 0x02, 0x00, 0x00, 0x00, 0x01 }, out _, out _, out _));
        }
    }
}
