// Stand-in for Unity's textures and sprites (UnityEngine); Unity is not on these machines.
// Decoding is handed on to StbImageSharp and PNG encoding to StbImageWriteSharp.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum CubemapFace { PositiveX, NegativeX, PositiveY, NegativeY, PositiveZ, NegativeZ }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        Color[] pixels;
        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        /// <summary>
        /// The mipChain argument is ignored in this stub, which keeps a single level of pixels,
        /// whereas Unity allocates a mipmap chain when it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.format = format;
            Resize(width, height);
        }

        void Resize(int w, int h)
        {
            width = w;
            height = h;
            pixels = new Color[w * h];
        }

        /// <summary>Row 0 is the bottom row; coordinates are clamped to the edges.</summary>
        public Color GetPixel(int x, int y) =>
            pixels[Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1)];

        public void SetPixel(int x, int y, Color c)
        {
            if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = c;
        }

        /// <summary>
        /// Does nothing in this stub, unlike Unity, where Apply uploads the changed pixels to the
        /// GPU.
        /// </summary>
        public void Apply() { }

        /// <summary>Decodes PNG or JPEG bytes and takes the image's size; false when they can't be read.</summary>
        public bool LoadImage(byte[] data, bool markNonReadable = false)
        {
            ImageResult img;
            try
            {
                img = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            Resize(img.Width, img.Height);
            format = TextureFormat.RGBA32;
            for (int y = 0; y < img.Height; y++)
                for (int x = 0; x < img.Width; x++)
                {
                    var i = ((img.Height - 1 - y) * img.Width + x) * 4;
                    pixels[y * width + x] = new Color(img.Data[i] / 255f, img.Data[i + 1] / 255f, img.Data[i + 2] / 255f, img.Data[i + 3] / 255f);
                }
            return true;
        }

        public byte[] EncodeToPNG()
        {
            var data = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    var c = pixels[y * width + x];
                    var i = ((height - 1 - y) * width + x) * 4;
                    data[i] = ToByte(c.r); data[i + 1] = ToByte(c.g); data[i + 2] = ToByte(c.b);
                    data[i + 3] = format == TextureFormat.RGB24 ? (byte)255 : ToByte(c.a);
                }
            using (var ms = new MemoryStream())
            {
                new ImageWriter().WritePng(data, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
                return ms.ToArray();
            }
        }

        static byte ToByte(float f) => (byte)Math.Clamp((int)Math.Round(f * 255), 0, 255);

        /// <summary>Reads the screen, which is blank here since nothing is drawn.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    SetPixel(destX + x, destY + y, Color.black);
        }
    }

    public static class ImageConversion
    {
        public static bool LoadImage(Texture2D tex, byte[] data) => tex.LoadImage(data);
    }

    public class Cubemap : Texture
    {
        readonly Color[][] faces = new Color[6][];

        public Cubemap(int size, TextureFormat format, bool mipChain)
        {
            width = height = size;
            for (int i = 0; i < 6; i++) faces[i] = new Color[size * size];
        }

        public void SetPixel(CubemapFace face, int x, int y, Color c)
        {
            if (x >= 0 && y >= 0 && x < width && y < width) faces[(int)face][y * width + x] = c;
        }

        /// <summary>
        /// Also empty here, whereas Unity's Apply uploads the six faces to the GPU.
        /// </summary>
        public void Apply() { }
    }

    public class Sprite : Object { }
}
