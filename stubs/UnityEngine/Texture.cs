// Stand-in for Unity's textures: Texture, Texture2D (pixels kept in memory, real PNG encoding; loading a PNG takes its size), RenderTexture.
using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7 }
    public enum FilterMode { Point, Bilinear, Trilinear }

    public class Texture : Object
    {
        internal int w, h;
        public int width { get { return w; } }
        public int height { get { return h; } }
        public FilterMode filterMode { get; set; }
    }

    public class RenderTexture : Texture
    {
        bool created;
        public static RenderTexture active { get; set; }

        public RenderTexture() : this(256, 256, 24) { }
        public RenderTexture(int width, int height, int depth) { w = width; h = height; filterMode = FilterMode.Bilinear; }

        public bool IsCreated() { return created; }
        public bool Create() { created = true; return true; }
    }

    public class Texture2D : Texture
    {
        Color[] pixels;
        public TextureFormat format { get; private set; }

        public Texture2D() : this(8, 8, TextureFormat.RGBA32, false) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            w = Math.Max(width, 0); h = Math.Max(height, 0); this.format = format; pixels = new Color[w * h];
            filterMode = FilterMode.Bilinear;
        }

        Color Sample(int x, int y)
        {
            if (w == 0 || h == 0) return new Color(0f, 0f, 0f, 0f);
            x = ((x % w) + w) % w; y = ((y % h) + h) % h;
            return pixels[y * w + x];
        }

        public Color GetPixelBilinear(float u, float v)
        {
            float fx = u * w - 0.5f, fy = v * h - 0.5f;
            int x = (int)Math.Floor(fx), y = (int)Math.Floor(fy);
            float tx = fx - x, ty = fy - y;
            return Color.Lerp(Color.Lerp(Sample(x, y), Sample(x + 1, y), tx), Color.Lerp(Sample(x, y + 1), Sample(x + 1, y + 1), tx), ty);
        }

        /// <summary>
        /// The mip level is ignored because no mipmaps are kept, so every level returns a copy of
        /// the full image.
        /// </summary>
        public Color[] GetPixels(int miplevel) { return (Color[])pixels.Clone(); }

        /// <summary>
        /// Pixels of the block that fall outside the texture come back as all-zero colors, while
        /// Unity reports an error for a block that leaves the texture.
        /// </summary>
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            Color[] block = new Color[Math.Max(blockWidth, 0) * Math.Max(blockHeight, 0)];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    if (x + i >= 0 && x + i < w && y + j >= 0 && y + j < h) block[j * blockWidth + i] = pixels[(y + j) * w + x + i];
            return block;
        }

        /// <summary>
        /// An array of the wrong length is copied as far as it goes, while Unity rejects a pixel
        /// array whose size does not match the texture.
        /// </summary>
        public void SetPixels(Color[] colors, int miplevel) { Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length)); }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    if (x + i >= 0 && x + i < w && y + j >= 0 && y + j < h && j * blockWidth + i < colors.Length) pixels[(y + j) * w + x + i] = colors[j * blockWidth + i];
        }

        // Nothing is rendered headless: the active render target (or the screen) reads as opaque black.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            Color[] black = new Color[(int)source.width * (int)source.height];
            for (int i = 0; i < black.Length; i++) black[i] = Color.black;
            SetPixels(destX, destY, (int)source.width, (int)source.height, black);
        }

        /// <summary>
        /// Does nothing, because the pixels live only in the managed array and SetPixels changes
        /// are seen at once; in Unity, rendering sees them only after Apply uploads them.
        /// </summary>
        public void Apply() { }

        public byte[] EncodeToPNG()
        {
            bool alpha = format != TextureFormat.RGB24 && format != TextureFormat.RGB565;
            int ch = alpha ? 4 : 3;
            MemoryStream idat = new MemoryStream();
            using (ZLibStream z = new ZLibStream(idat, CompressionLevel.Fastest, true))
            {
                byte[] row = new byte[1 + w * ch];
                for (int y = h - 1; y >= 0; y--)
                {
                    for (int x = 0; x < w; x++)
                    {
                        Color c = pixels[y * w + x];
                        int o = 1 + x * ch;
                        row[o] = ToByte(c.r); row[o + 1] = ToByte(c.g); row[o + 2] = ToByte(c.b);
                        if (alpha) row[o + 3] = ToByte(c.a);
                    }
                    z.Write(row, 0, row.Length);
                }
            }
            byte[] ihdr = new byte[13];
            BinaryPrimitives.WriteInt32BigEndian(ihdr, w);
            BinaryPrimitives.WriteInt32BigEndian(ihdr.AsSpan(4), h);
            ihdr[8] = 8; ihdr[9] = (byte)(alpha ? 6 : 2);
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            WriteChunk(png, "IHDR", ihdr);
            WriteChunk(png, "IDAT", idat.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        // Takes a PNG's size from its header; nothing is drawn here, so its pixels stay blank.
        public bool LoadImage(byte[] data)
        {
            // Only PNG data is accepted. JPG data, which Unity's LoadImage also decodes, returns
            // false here and leaves the size and pixels unchanged.
            if (data == null || data.Length < 24 || data[0] != 137 || data[1] != 80 || data[2] != 78 || data[3] != 71) return false;
            int iw = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(16)), ih = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(20));
            if (iw <= 0 || ih <= 0) return false;
            w = iw; h = ih; pixels = new Color[iw * ih];
            return true;
        }

        static byte ToByte(float f) { return (byte)Math.Round(Mathf.Clamp01(f) * 255f); }

        static void WriteChunk(Stream s, string type, byte[] data)
        {
            byte[] b = new byte[12 + data.Length];
            BinaryPrimitives.WriteInt32BigEndian(b, data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, b, 4);
            data.CopyTo(b, 8);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8 + data.Length; i++)
            {
                crc ^= b[i];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            BinaryPrimitives.WriteUInt32BigEndian(b.AsSpan(8 + data.Length), ~crc);
            s.Write(b, 0, b.Length);
        }
    }
}
