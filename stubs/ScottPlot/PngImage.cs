// Part of the ScottPlot 4 stand-in (not that library): an RGB canvas with lines, saved as PNG.
using System;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace ScottPlot
{
    internal class PngImage
    {
        static readonly uint[] crcTable = new uint[256];
        readonly int width, height;
        readonly byte[] rgb;

        static PngImage()
        {
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                crcTable[n] = c;
            }
        }

        public PngImage(int width, int height)
        {
            this.width = width;
            this.height = height;
            rgb = new byte[width * height * 3];
            Array.Fill(rgb, (byte)255);
        }

        public void DrawLine(double x0, double y0, double x1, double y1, Color color)
        {
            // Points far outside are pulled in so a stray value cannot make the walk endless.
            double lim = 4.0 * Math.Max(width, height);
            x0 = Math.Clamp(x0, -lim, lim); x1 = Math.Clamp(x1, -lim, lim);
            y0 = Math.Clamp(y0, -lim, lim); y1 = Math.Clamp(y1, -lim, lim);
            int steps = (int)Math.Ceiling(Math.Max(Math.Abs(x1 - x0), Math.Abs(y1 - y0))) + 1;
            for (int s = 0; s <= steps; s++)
            {
                int x = (int)Math.Round(x0 + (x1 - x0) * s / steps);
                int y = (int)Math.Round(y0 + (y1 - y0) * s / steps);
                if (x < 0 || y < 0 || x >= width || y >= height) continue;
                int p = (y * width + x) * 3;
                (rgb[p], rgb[p + 1], rgb[p + 2]) = (color.R, color.G, color.B);
            }
        }

        public void Save(string path)
        {
            using var file = File.Create(path);
            file.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new byte[13];
            WriteBig(header, 0, (uint)width);
            WriteBig(header, 4, (uint)height);
            header[8] = 8; // 8 bits a sample
            header[9] = 2; // RGB; compression, filter and interlace stay 0
            WriteChunk(file, "IHDR", header);
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Optimal, leaveOpen: true))
            {
                for (int y = 0; y < height; y++)
                {
                    z.WriteByte(0); // filter: none
                    z.Write(rgb, y * width * 3, width * 3);
                }
            }
            WriteChunk(file, "IDAT", raw.ToArray());
            WriteChunk(file, "IEND", Array.Empty<byte>());
        }

        static void WriteChunk(Stream s, string type, byte[] data)
        {
            var buf = new byte[12 + data.Length];
            WriteBig(buf, 0, (uint)data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, buf, 4);
            data.CopyTo(buf, 8);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8 + data.Length; i++) crc = crcTable[(crc ^ buf[i]) & 0xFF] ^ (crc >> 8);
            WriteBig(buf, 8 + data.Length, crc ^ 0xFFFFFFFF);
            s.Write(buf);
        }

        static void WriteBig(byte[] b, int at, uint v)
        {
            b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
        }
    }
}
