// Part of the ZXing.Net.Mobile.Forms stand-in: encodes a barcode with ZXing.Net's
// BarcodeWriterPixelData and writes the pixels as a PNG file (the host's print service uses it too).
using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Text;
using ZXing.Common;
using ZXing.Rendering;

[assembly: InternalsVisibleTo("FormsHost")]

namespace ZXing.Net.Mobile.Forms
{
    internal static class BarcodePng
    {
        public static byte[] Encode(string text, BarcodeFormat format, EncodingOptions options)
        {
            var writer = new BarcodeWriterPixelData { Format = format, Options = options };
            PixelData pixels = writer.Write(text);
            return ToPng(pixels.Pixels, pixels.Width, pixels.Height);
        }

        /// <summary>
        /// BGRA32 pixels (as ZXing.Net's PixelData holds them) to an RGBA PNG.
        /// </summary>
        static byte[] ToPng(byte[] bgra, int width, int height)
        {
            var raw = new byte[(width * 4 + 1) * height];
            for (int y = 0; y < height; y++)
            {
                int row = y * (width * 4 + 1);
                raw[row] = 0; // filter: none
                for (int x = 0; x < width; x++)
                {
                    int src = (y * width + x) * 4;
                    int dst = row + 1 + x * 4;
                    raw[dst] = bgra[src + 2];
                    raw[dst + 1] = bgra[src + 1];
                    raw[dst + 2] = bgra[src];
                    raw[dst + 3] = bgra[src + 3];
                }
            }

            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            var header = new byte[13];
            WriteInt(header, 0, width);
            WriteInt(header, 4, height);
            header[8] = 8;  // bit depth
            header[9] = 6;  // colour type: RGBA
            WriteChunk(png, "IHDR", header);
            var compressed = new MemoryStream();
            using (var zlib = new ZLibStream(compressed, CompressionLevel.Optimal, true))
                zlib.Write(raw);
            WriteChunk(png, "IDAT", compressed.ToArray());
            WriteChunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        static void WriteChunk(Stream png, string type, byte[] data)
        {
            var length = new byte[4];
            WriteInt(length, 0, data.Length);
            png.Write(length);
            var typeBytes = Encoding.ASCII.GetBytes(type);
            png.Write(typeBytes);
            png.Write(data);
            uint crc = Crc(Crc(0xFFFFFFFFu, typeBytes), data) ^ 0xFFFFFFFFu;
            var crcBytes = new byte[4];
            WriteInt(crcBytes, 0, (int)crc);
            png.Write(crcBytes);
        }

        static void WriteInt(byte[] buffer, int offset, int value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        static readonly uint[] crcTable = MakeCrcTable();

        static uint[] MakeCrcTable()
        {
            var table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                table[n] = c;
            }
            return table;
        }

        static uint Crc(uint crc, byte[] data)
        {
            foreach (var b in data)
                crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return crc;
        }
    }
}
