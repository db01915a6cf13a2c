// Stand-in for Unity's textures, PNG loading (ImageConversion) and Sprite: sizes and pixels are kept as given; nothing is uploaded to a GPU.
using System;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }

    public class Texture : Object
    {
        public virtual int width => 0;
        public virtual int height => 0;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
    }

    /// <summary>A texture whose pixels are stored; row 0 is the bottom row.</summary>
    public sealed class Texture2D : Texture
    {
        private int w, h;
        private Color[] pixels;

        /// <summary>A blank texture with no pixels, as a blank loaded asset.</summary>
        internal Texture2D() { pixels = Array.Empty<Color>(); }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) => Resize(width, height);

        public override int width => w;
        public override int height => h;

        /// <summary>Gives the texture a new size; every pixel becomes clear.</summary>
        internal void Resize(int width, int height)
        {
            w = Math.Max(0, width);
            h = Math.Max(0, height);
            pixels = new Color[w * h];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= w || y >= h) return;
            pixels[y * w + x] = color;
        }

        /// <summary>Sets every pixel, row by row from the bottom; the array must have width*height entries.</summary>
        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length != pixels.Length)
                throw new ArgumentException("SetPixels: array size does not match the texture size.");
            Array.Copy(colors, pixels, pixels.Length);
        }


        /// <summary>Uploads pixels to the GPU; the stand-in has none, so the stored pixels are already final.</summary>
        public void Apply() { }
    }

    public static class ImageConversion
    {
        private static readonly byte[] PngSignature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

        /// <summary>
        /// Loads a PNG: the texture takes the width and height of the PNG's IHDR header. The stand-in
        /// does not decode the image data, so the pixels are clear. Bytes that are not a PNG give false
        /// and leave the texture as it was.
        /// </summary>
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            if (tex == null || data == null || data.Length < 24) return false;
            for (int i = 0; i < PngSignature.Length; i++)
                if (data[i] != PngSignature[i]) return false;
            if (data[12] != 'I' || data[13] != 'H' || data[14] != 'D' || data[15] != 'R') return false;
            int width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            int height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            if (width <= 0 || height <= 0) return false;
            tex.Resize(width, height);
            return true;
        }
    }

    /// <summary>A region of a texture, as made by Sprite.Create.</summary>
    public sealed class Sprite : Object
    {
        /// <summary>A blank sprite with no texture, as a blank loaded asset.</summary>
        internal Sprite() { }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        /// <summary>The pivot in pixels from the rect's bottom-left corner.</summary>
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;

        /// <param name="pivot">relative to the rect: (0.5, 0.5) is its centre</param>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            if (texture == null) throw new ArgumentNullException(nameof(texture));
            if (rect.xMin < 0 || rect.yMin < 0 || rect.xMax > texture.width || rect.yMax > texture.height)
                throw new ArgumentException("Could not create sprite: the rect lies outside the texture.");
            return new Sprite
            {
                texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = pixelsPerUnit,
            };
        }
    }
}
