// Stand-in for the Tesseract .NET wrapper's Pix: an image held in memory (a System.Drawing
// bitmap here). Scale and Invert return new images and leave this one as it is.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace Tesseract
{
    public sealed class Pix : IDisposable
    {
        private Bitmap bitmap;

        private Pix(Bitmap bitmap)
        {
            this.bitmap = bitmap;
        }

        internal Bitmap Bitmap
        {
            get
            {
                if (bitmap == null)
                    throw new ObjectDisposedException("Pix");
                return bitmap;
            }
        }

        public int Width { get { return Bitmap.Width; } }

        public int Height { get { return Bitmap.Height; } }

        /// <summary>
        /// Reads the whole file first, so the file is not kept open.
        /// </summary>
        public static Pix LoadFromFile(string filename)
        {
            try
            {
                using (MemoryStream stream = new MemoryStream(File.ReadAllBytes(filename)))
                using (Image image = Image.FromStream(stream))
                {
                    return new Pix(ToArgb(image, image.Width, image.Height));
                }
            }
            catch (Exception ex) when (!(ex is IOException))
            {
                throw new IOException(string.Format("Failed to load image '{0}'.", filename), ex);
            }
        }

        public Pix Scale(float scaleX, float scaleY)
        {
            int width = Math.Max(1, (int)Math.Round(Width * scaleX));
            int height = Math.Max(1, (int)Math.Round(Height * scaleY));
            return new Pix(ToArgb(Bitmap, width, height));
        }

        /// <summary>
        /// Every colour channel becomes 255 minus its value; alpha is kept.
        /// </summary>
        public Pix Invert()
        {
            Bitmap inverted = ToArgb(Bitmap, Width, Height);
            Rectangle all = new Rectangle(0, 0, inverted.Width, inverted.Height);
            BitmapData data = inverted.LockBits(all, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            try
            {
                int length = Math.Abs(data.Stride) * data.Height;
                byte[] pixels = new byte[length];
                Marshal.Copy(data.Scan0, pixels, 0, length);
                // Bytes are B, G, R, A per pixel.
                for (int i = 0; i < length; i += 4)
                {
                    pixels[i] = (byte)(255 - pixels[i]);
                    pixels[i + 1] = (byte)(255 - pixels[i + 1]);
                    pixels[i + 2] = (byte)(255 - pixels[i + 2]);
                }
                Marshal.Copy(pixels, 0, data.Scan0, length);
            }
            finally
            {
                inverted.UnlockBits(data);
            }
            return new Pix(inverted);
        }

        public void Dispose()
        {
            if (bitmap != null)
            {
                bitmap.Dispose();
                bitmap = null;
            }
        }

        /// <summary>
        /// The region of this image inside area, clipped to the image, as a new bitmap; null when
        /// nothing of the image lies inside area.
        /// </summary>
        internal Bitmap Crop(Rectangle area)
        {
            Rectangle clipped = Rectangle.Intersect(area, new Rectangle(0, 0, Width, Height));
            if (clipped.Width <= 0 || clipped.Height <= 0)
                return null;
            return Bitmap.Clone(clipped, PixelFormat.Format32bppArgb);
        }

        private static Bitmap ToArgb(Image source, int width, int height)
        {
            Bitmap target = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            using (Graphics graphics = Graphics.FromImage(target))
            {
                graphics.Clear(Color.White);
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                graphics.DrawImage(source, new Rectangle(0, 0, width, height));
            }
            return target;
        }
    }
}
