// Stand-in for the Tesseract .NET wrapper's Pix: an image held in memory (a System.Drawing
// bitmap here). Scale, Invert, ConvertRGBToGray and the binarization return new images and leave
// this one as it is.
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
            EditPixels(inverted, (pixels, stride, width, height) =>
            {
                // Bytes are B, G, R, A per pixel.
                for (int i = 0; i < pixels.Length; i += 4)
                {
                    pixels[i] = (byte)(255 - pixels[i]);
                    pixels[i + 1] = (byte)(255 - pixels[i + 1]);
                    pixels[i + 2] = (byte)(255 - pixels[i + 2]);
                }
            });
            return new Pix(inverted);
        }

        /// <summary>
        /// Grey copy: each pixel's luminance (0.299 R + 0.587 G + 0.114 B) in all three channels.
        /// </summary>
        public Pix ConvertRGBToGray()
        {
            Bitmap gray = ToArgb(Bitmap, Width, Height);
            EditPixels(gray, (pixels, stride, width, height) =>
            {
                for (int i = 0; i < pixels.Length; i += 4)
                {
                    byte value = Luminance(pixels, i);
                    pixels[i] = value;
                    pixels[i + 1] = value;
                    pixels[i + 2] = value;
                }
            });
            return new Pix(gray);
        }

        /// <summary>
        /// Black and white copy by Otsu's threshold, worked out per tile of sx by sy pixels. Each
        /// tile's threshold is the middle of the range whose Otsu score is within scoreFraction of
        /// the best (0 gives plain Otsu); the tile thresholds are then averaged over smoothX and
        /// smoothY tiles on each side. Pixels darker than their tile's threshold become black.
        /// </summary>
        public Pix BinarizeOtsuAdaptiveThreshold(int sx, int sy, int smoothX, int smoothY, float scoreFraction)
        {
            if (sx < 16 || sy < 16)
                throw new ArgumentException("The tile size must be at least 16 by 16 pixels.");
            Bitmap binary = ToArgb(Bitmap, Width, Height);
            EditPixels(binary, (pixels, stride, width, height) =>
            {
                int tilesX = Math.Max(1, width / sx);
                int tilesY = Math.Max(1, height / sy);
                int[,] thresholds = new int[tilesX, tilesY];
                for (int ty = 0; ty < tilesY; ty++)
                {
                    for (int tx = 0; tx < tilesX; tx++)
                    {
                        int[] histogram = new int[256];
                        int x1 = tx * sx, y1 = ty * sy;
                        // The last tile of a row or column takes the pixels left over.
                        int x2 = tx == tilesX - 1 ? width : x1 + sx;
                        int y2 = ty == tilesY - 1 ? height : y1 + sy;
                        for (int y = y1; y < y2; y++)
                            for (int x = x1; x < x2; x++)
                                histogram[Luminance(pixels, y * stride + x * 4)]++;
                        thresholds[tx, ty] = OtsuThreshold(histogram, scoreFraction);
                    }
                }
                int[,] smoothed = new int[tilesX, tilesY];
                for (int ty = 0; ty < tilesY; ty++)
                {
                    for (int tx = 0; tx < tilesX; tx++)
                    {
                        int sum = 0, count = 0;
                        for (int ny = Math.Max(0, ty - smoothY); ny <= Math.Min(tilesY - 1, ty + smoothY); ny++)
                            for (int nx = Math.Max(0, tx - smoothX); nx <= Math.Min(tilesX - 1, tx + smoothX); nx++)
                            {
                                sum += thresholds[nx, ny];
                                count++;
                            }
                        smoothed[tx, ty] = sum / count;
                    }
                }
                for (int y = 0; y < height; y++)
                {
                    int ty = Math.Min(tilesY - 1, y / sy);
                    for (int x = 0; x < width; x++)
                    {
                        int tx = Math.Min(tilesX - 1, x / sx);
                        int i = y * stride + x * 4;
                        byte value = Luminance(pixels, i) < smoothed[tx, ty] ? (byte)0 : (byte)255;
                        pixels[i] = value;
                        pixels[i + 1] = value;
                        pixels[i + 2] = value;
                        pixels[i + 3] = 255;
                    }
                }
            });
            return new Pix(binary);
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

        private static byte Luminance(byte[] pixels, int i)
        {
            // Bytes are B, G, R, A per pixel.
            return (byte)((pixels[i + 2] * 299 + pixels[i + 1] * 587 + pixels[i] * 114 + 500) / 1000);
        }

        /// <summary>
        /// Threshold in 1..255 splitting the histogram into dark (below) and light pixels with the
        /// largest between-class variance; with scoreFraction above 0, the middle of every
        /// threshold scoring at least (1 - scoreFraction) of the best.
        /// </summary>
        private static int OtsuThreshold(int[] histogram, float scoreFraction)
        {
            double total = 0, sumAll = 0;
            for (int v = 0; v < 256; v++)
            {
                total += histogram[v];
                sumAll += (double)v * histogram[v];
            }
            double[] scores = new double[256];
            double best = 0, darkCount = 0, darkSum = 0;
            for (int t = 1; t < 256; t++)
            {
                darkCount += histogram[t - 1];
                darkSum += (double)(t - 1) * histogram[t - 1];
                double lightCount = total - darkCount;
                if (darkCount == 0 || lightCount == 0)
                    continue;
                double meanDark = darkSum / darkCount;
                double meanLight = (sumAll - darkSum) / lightCount;
                scores[t] = darkCount * lightCount * (meanDark - meanLight) * (meanDark - meanLight);
                best = Math.Max(best, scores[t]);
            }
            // A tile of one shade has no split; the middle grey keeps light tiles light and dark
            // tiles dark.
            if (best == 0)
                return 128;
            double limit = best * (1 - Math.Max(0f, scoreFraction));
            int low = -1, high = -1;
            for (int t = 1; t < 256; t++)
            {
                if (scores[t] >= limit)
                {
                    if (low < 0)
                        low = t;
                    high = t;
                }
            }
            return (low + high) / 2;
        }

        private static void EditPixels(Bitmap bitmap, Action<byte[], int, int, int> edit)
        {
            Rectangle all = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            BitmapData data = bitmap.LockBits(all, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            try
            {
                int length = data.Stride * data.Height;
                byte[] pixels = new byte[length];
                Marshal.Copy(data.Scan0, pixels, 0, length);
                edit(pixels, data.Stride, bitmap.Width, bitmap.Height);
                Marshal.Copy(pixels, 0, data.Scan0, length);
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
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
