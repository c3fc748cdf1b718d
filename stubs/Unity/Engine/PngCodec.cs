// Stand-in for part of the Unity engine: the PNG reading and writing behind Texture2D.LoadImage and EncodeToPNG.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    internal static class PngCodec
    {
        private static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        private static uint[] crcTable;

        // Rows are stored top first in PNG and bottom first in a texture.
        internal static byte[] Encode(Color32[] pixels, int width, int height)
        {
            byte[] raw = new byte[(width * 4 + 1) * height];
            int k = 0;
            for (int y = height - 1; y >= 0; y--)
            {
                raw[k++] = 0;
                for (int x = 0; x < width; x++)
                {
                    Color32 c = pixels[y * width + x];
                    raw[k++] = c.r;
                    raw[k++] = c.g;
                    raw[k++] = c.b;
                    raw[k++] = c.a;
                }
            }
            MemoryStream output = new MemoryStream();
            output.Write(Signature, 0, Signature.Length);
            byte[] header = new byte[13];
            WriteBigEndian(header, 0, (uint)width);
            WriteBigEndian(header, 4, (uint)height);
            header[8] = 8;
            header[9] = 6;
            WriteChunk(output, "IHDR", header);
            MemoryStream compressed = new MemoryStream();
            using (ZLibStream z = new ZLibStream(compressed, CompressionLevel.Optimal, true))
            {
                z.Write(raw, 0, raw.Length);
            }
            WriteChunk(output, "IDAT", compressed.ToArray());
            WriteChunk(output, "IEND", new byte[0]);
            return output.ToArray();
        }

        // 8-bit, non-interlaced PNG of any colour type; anything else answers null.
        internal static Color32[] Decode(byte[] data, out int width, out int height)
        {
            width = 0;
            height = 0;
            try
            {
                return DecodeChecked(data, out width, out height);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static Color32[] DecodeChecked(byte[] data, out int width, out int height)
        {
            width = 0;
            height = 0;
            if (data == null || data.Length < 8)
            {
                return null;
            }
            for (int i = 0; i < 8; i++)
            {
                if (data[i] != Signature[i])
                {
                    return null;
                }
            }
            int pos = 8;
            int bitDepth = 0;
            int colorType = 0;
            int interlace = 0;
            byte[] palette = null;
            byte[] paletteAlpha = null;
            MemoryStream idat = new MemoryStream();
            while (pos + 8 <= data.Length)
            {
                int length = (int)ReadBigEndian(data, pos);
                string type = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
                int start = pos + 8;
                if (type == "IHDR")
                {
                    width = (int)ReadBigEndian(data, start);
                    height = (int)ReadBigEndian(data, start + 4);
                    bitDepth = data[start + 8];
                    colorType = data[start + 9];
                    interlace = data[start + 12];
                }
                else if (type == "PLTE")
                {
                    palette = new byte[length];
                    Array.Copy(data, start, palette, 0, length);
                }
                else if (type == "tRNS")
                {
                    paletteAlpha = new byte[length];
                    Array.Copy(data, start, paletteAlpha, 0, length);
                }
                else if (type == "IDAT")
                {
                    idat.Write(data, start, length);
                }
                else if (type == "IEND")
                {
                    break;
                }
                pos = start + length + 4;
            }
            if (bitDepth != 8 || interlace != 0 || width <= 0 || height <= 0)
            {
                return null;
            }
            int channels;
            switch (colorType)
            {
                case 0: channels = 1; break;
                case 2: channels = 3; break;
                case 3: channels = 1; break;
                case 4: channels = 2; break;
                case 6: channels = 4; break;
                default: return null;
            }
            int stride = width * channels;
            byte[] raw = new byte[(stride + 1) * height];
            idat.Position = 0;
            using (ZLibStream z = new ZLibStream(idat, CompressionMode.Decompress))
            {
                int read = 0;
                while (read < raw.Length)
                {
                    int n = z.Read(raw, read, raw.Length - read);
                    if (n <= 0)
                    {
                        return null;
                    }
                    read += n;
                }
            }
            byte[] prev = new byte[stride];
            byte[] line = new byte[stride];
            Color32[] pixels = new Color32[width * height];
            for (int row = 0; row < height; row++)
            {
                int filter = raw[row * (stride + 1)];
                Array.Copy(raw, row * (stride + 1) + 1, line, 0, stride);
                Unfilter(filter, line, prev, channels);
                int y = height - 1 - row;
                for (int x = 0; x < width; x++)
                {
                    int o = x * channels;
                    Color32 c;
                    switch (colorType)
                    {
                        case 0:
                            c = new Color32(line[o], line[o], line[o], 255);
                            break;
                        case 2:
                            c = new Color32(line[o], line[o + 1], line[o + 2], 255);
                            break;
                        case 3:
                            int p = line[o] * 3;
                            byte a = paletteAlpha != null && line[o] < paletteAlpha.Length ? paletteAlpha[line[o]] : (byte)255;
                            c = palette != null && p + 2 < palette.Length ? new Color32(palette[p], palette[p + 1], palette[p + 2], a) : new Color32(0, 0, 0, 255);
                            break;
                        case 4:
                            c = new Color32(line[o], line[o], line[o], line[o + 1]);
                            break;
                        default:
                            c = new Color32(line[o], line[o + 1], line[o + 2], line[o + 3]);
                            break;
                    }
                    pixels[y * width + x] = c;
                }
                byte[] t = prev;
                prev = line;
                line = t;
            }
            return pixels;
        }

        private static void Unfilter(int filter, byte[] line, byte[] prev, int bpp)
        {
            for (int i = 0; i < line.Length; i++)
            {
                int left = i >= bpp ? line[i - bpp] : 0;
                int up = prev[i];
                int upLeft = i >= bpp ? prev[i - bpp] : 0;
                int add;
                switch (filter)
                {
                    case 1: add = left; break;
                    case 2: add = up; break;
                    case 3: add = (left + up) / 2; break;
                    case 4: add = Paeth(left, up, upLeft); break;
                    default: add = 0; break;
                }
                line[i] = (byte)(line[i] + add);
            }
        }

        private static int Paeth(int a, int b, int c)
        {
            int p = a + b - c;
            int pa = Math.Abs(p - a);
            int pb = Math.Abs(p - b);
            int pc = Math.Abs(p - c);
            if (pa <= pb && pa <= pc)
            {
                return a;
            }
            return pb <= pc ? b : c;
        }

        private static void WriteChunk(Stream output, string type, byte[] body)
        {
            byte[] head = new byte[8];
            WriteBigEndian(head, 0, (uint)body.Length);
            byte[] typeBytes = System.Text.Encoding.ASCII.GetBytes(type);
            Array.Copy(typeBytes, 0, head, 4, 4);
            output.Write(head, 0, 8);
            output.Write(body, 0, body.Length);
            uint crc = 0xFFFFFFFFu;
            crc = Crc(crc, typeBytes);
            crc = Crc(crc, body);
            byte[] tail = new byte[4];
            WriteBigEndian(tail, 0, crc ^ 0xFFFFFFFFu);
            output.Write(tail, 0, 4);
        }

        private static uint Crc(uint crc, byte[] bytes)
        {
            if (crcTable == null)
            {
                uint[] table = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++)
                    {
                        c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    }
                    table[n] = c;
                }
                crcTable = table;
            }
            foreach (byte b in bytes)
            {
                crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }
            return crc;
        }

        private static void WriteBigEndian(byte[] buffer, int offset, uint value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        private static uint ReadBigEndian(byte[] buffer, int offset)
        {
            return ((uint)buffer[offset] << 24) | ((uint)buffer[offset + 1] << 16) | ((uint)buffer[offset + 2] << 8) | buffer[offset + 3];
        }
    }
}
