using System.Collections.Generic;

namespace DaltaRen
{
    /// <summary>
    /// Frames of the ForceProS instrument over TCP: A5 5A, 2-byte little-endian payload length, then
    /// the payload with the command byte first. The socket hands over blocks of any size; Add keeps
    /// what is left of a frame for the next block and skips bytes before a frame head.
    /// </summary>
    class ForceProSFrame
    {
        public const byte CMD_UPLOAD = 0x02;
        public const byte CMD_SENSOR = 0x05;

        private readonly List<byte> buffer = new List<byte>();

        /// <summary>
        /// The payloads of the frames completed by this block, in order.
        /// </summary>
        public List<byte[]> Add(byte[] block)
        {
            buffer.AddRange(block);
            List<byte[]> payloads = new List<byte[]>();
            while (true)
            {
                int head = 0;
                while (head + 1 < buffer.Count && !(buffer[head] == 0xA5 && buffer[head + 1] == 0x5A)) head++;
                buffer.RemoveRange(0, head);
                if (buffer.Count < 4) break;
                int len = buffer[2] | (buffer[3] << 8);
                if (buffer.Count < 4 + len) break;
                payloads.Add(buffer.GetRange(4, len).ToArray());
                buffer.RemoveRange(0, 4 + len);
            }
            return payloads;
        }

        /// <summary>
        /// An upload payload: 02, bytes per sample, channel count, samples per channel, pack counter,
        /// then the samples interleaved by channel (sample i of channel j at i * channels + j), each an
        /// unsigned big-endian count. Returns null for a short payload (the instrument's reply to the
        /// start/stop command) or one that holds fewer samples than it announces.
        /// </summary>
        public static uint[] ReadSamples(byte[] payload, out byte dataBytes, out uint chanels, out uint dataSize)
        {
            dataBytes = 0;
            chanels = 0;
            dataSize = 0;
            if (payload.Length < 5 || payload[0] != CMD_UPLOAD || payload[1] == 0 || payload[1] > 4) return null;
            dataBytes = payload[1];
            chanels = payload[2];
            dataSize = payload[3];
            uint[] samples = new uint[chanels * dataSize];
            if (payload.Length < 5 + samples.Length * dataBytes) return null;
            for (int m = 0; m < samples.Length; m++)
            {
                uint v = 0;
                for (int b = 0; b < dataBytes; b++) v = (v << 8) | payload[5 + m * dataBytes + b];
                samples[m] = v;
            }
            return samples;
        }
    }
}
