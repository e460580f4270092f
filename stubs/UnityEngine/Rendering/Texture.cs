// Stand-in for Unity's Texture and Texture2D: real RGBA float pixels, row-major from the bottom-left, and PNG
// encoding (top row first, as Unity writes it) through StbImageWriteSharp.
using System;
using System.IO;
using StbImageWriteSharp;

namespace UnityEngine
{
    /// <summary>
    /// Texture2D keeps one colour per pixel in a flat array; GetPixel and SetPixel go through Index
    /// for wrapping or clamping, and EncodeToPNG turns each colour into four bytes before writing.
    /// </summary>
    public enum FilterMode { Point, Bilinear, Trilinear }

    /// <summary>
    /// Unity's TextureWrapMode also has Mirror and MirrorOnce, which this stub lacks.
    /// </summary>
    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        // Coordinates outside the texture wrap or clamp by wrapMode.
        int Index(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Clamp)
                return Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1);
            return ((y % height + height) % height) * width + (x % width + width) % width;
        }

        public Color GetPixel(int x, int y) => pixels[Index(x, y)];
        public void SetPixel(int x, int y, Color color) => pixels[Index(x, y)] = color;
        public Color[] GetPixels() => (Color[])pixels.Clone();

        public void SetPixels(Color[] colors)
        {
            if (colors.Length != pixels.Length)
                throw new ArgumentException("Array size must be at least width*height");
            pixels = (Color[])colors.Clone();
        }

        // Uploads to the graphics card in Unity; nothing to do here.
        public void Apply() { }

        public byte[] EncodeToPNG()
        {
            byte[] data = new byte[pixels.Length * 4];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    Color c = pixels[y * width + x];
                    int o = ((height - 1 - y) * width + x) * 4;
                    data[o] = Byte(c.r);
                    data[o + 1] = Byte(c.g);
                    data[o + 2] = Byte(c.b);
                    data[o + 3] = Byte(c.a);
                }
            }
            using MemoryStream png = new MemoryStream();
            new ImageWriter().WritePng(data, width, height, ColorComponents.RedGreenBlueAlpha, png);
            return png.ToArray();
        }

        static byte Byte(float v) => (byte)MathF.Round(Mathf.Clamp01(v) * 255f);
    }
}
