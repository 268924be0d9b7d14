// Stand-in for Unity's Texture2D, Sprite and ImageConversion (not Unity's code): real RGBA32 pixels, row 0 at the bottom, PNG/JPG through the Stb packages.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;
using ReadComponents = StbImageSharp.ColorComponents;
using WriteComponents = StbImageWriteSharp.ColorComponents;

namespace UnityEngine {
    public enum TextureFormat { RGBA32 = 4, ETC2_RGBA8 = 47 }
    public enum FilterMode { Bilinear = 1 }

    public class Texture : Object {
        protected int w, h;
        public int width { get { return w; } }
        public int height { get { return h; } }
        public FilterMode filterMode = FilterMode.Bilinear;
    }

    public class Texture2D : Texture {
        internal byte[] data;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        // Pixels are always kept as RGBA32, whatever format is asked for.
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) {
            // The mipChain argument is ignored too, so no mip levels exist, unlike Unity, which
            // builds them when it is true.
            Reinitialize(width, height);
        }

        public bool Reinitialize(int width, int height) {
            w = width;
            h = height;
            data = new byte[w * h * 4];
            return true;
        }

        // Coordinates outside the texture are clamped to its edge.
        int Index(int x, int y) { return (Math.Clamp(y, 0, h - 1) * w + Math.Clamp(x, 0, w - 1)) * 4; }

        static byte ToByte(float v) { return (byte)Math.Round(Math.Clamp(v, 0f, 1f) * 255f); }

        public Color GetPixel(int x, int y) {
            int i = Index(x, y);
            return new Color(data[i] / 255f, data[i + 1] / 255f, data[i + 2] / 255f, data[i + 3] / 255f);
        }

        public void SetPixel(int x, int y, Color c) {
            if (x < 0 || y < 0 || x >= w || y >= h) return;
            int i = Index(x, y);
            data[i] = ToByte(c.r); data[i + 1] = ToByte(c.g); data[i + 2] = ToByte(c.b); data[i + 3] = ToByte(c.a);
        }

        public Color[] GetPixels() { return GetPixels(0, 0, w, h); }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight) {
            var res = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) res[j * blockWidth + i] = GetPixel(x + i, y + j);
            return res;
        }

        public void SetPixels(Color[] colors) {
            if (colors.Length < w * h) throw new ArgumentException("Array size must be at least width*height");
            for (int j = 0; j < h; j++)
                for (int i = 0; i < w; i++) SetPixel(i, j, colors[j * w + i]);
        }

        public void SetPixels32(Color32[] colors) {
            if (colors.Length < w * h) throw new ArgumentException("Array size must be at least width*height");
            for (int i = 0; i < w * h; i++) {
                data[i * 4] = colors[i].r; data[i * 4 + 1] = colors[i].g; data[i * 4 + 2] = colors[i].b; data[i * 4 + 3] = colors[i].a;
            }
        }

        // The pixels live in memory only, so there is nothing to upload.
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        // Rows from top to bottom, as image files store them.
        internal byte[] FlippedRows() {
            var res = new byte[data.Length];
            int row = w * 4;
            for (int y = 0; y < h; y++) Buffer.BlockCopy(data, y * row, res, (h - 1 - y) * row, row);
            return res;
        }
    }

    public static class ImageConversion {
        public static bool LoadImage(this Texture2D tex, byte[] data) { return LoadImage(tex, data, false); }

        /// <summary>
        /// The markNonReadable argument is ignored, so the texture stays readable, unlike Unity.
        /// </summary>
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable) {
            ImageResult img;
            try {
                img = ImageResult.FromMemory(data, ReadComponents.RedGreenBlueAlpha);
            } catch (Exception) {
                return false;
            }
            tex.Reinitialize(img.Width, img.Height);
            int row = img.Width * 4;
            for (int y = 0; y < img.Height; y++) Buffer.BlockCopy(img.Data, (img.Height - 1 - y) * row, tex.data, y * row, row);
            return true;
        }

        public static byte[] EncodeToPNG(this Texture2D tex) {
            using (var ms = new MemoryStream()) {
                new ImageWriter().WritePng(tex.FlippedRows(), tex.width, tex.height, WriteComponents.RedGreenBlueAlpha, ms);
                return ms.ToArray();
            }
        }

        public static byte[] EncodeToJPG(this Texture2D tex, int quality = 75) {
            using (var ms = new MemoryStream()) {
                new ImageWriter().WriteJpg(tex.FlippedRows(), tex.width, tex.height, WriteComponents.RedGreenBlueAlpha, ms, quality);
                return ms.ToArray();
            }
        }
    }

    public class Sprite : Object {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) {
            // The pivot and pixelsPerUnit arguments are not stored, unlike Unity's Sprite, which
            // keeps them.
            return new Sprite { texture = texture, rect = rect, name = texture.name };
        }
    }
}
