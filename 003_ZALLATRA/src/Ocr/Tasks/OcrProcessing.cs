using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Tesseract;

namespace ZALLATRA.Ocr.Tasks
{
    /// <summary>
    /// Base for the OCR tasks: the run data's ocr_user_data, the Tesseract engine, the source
    /// images (file, screen, foreground window) and the helpers the tasks share. Configuration is
    /// done in the client app, so no mouse hover highlight and no browser hiding; OCR tasks are
    /// never recorded.
    /// </summary>
    internal abstract class OcrProcessing : ZALLATRATask
    {
        private static string className = "OcrProcessing";

        /// <summary>
        /// Trained data language used by every OCR task.
        /// </summary>
        private const string tessLanguage = "eng";

        protected OcrUserData userData;

        /// <summary>
        /// Screen position of the last captured foreground window (or screen), so positions found
        /// in the capture can be turned into screen coordinates.
        /// </summary>
        protected int screenX;
        protected int screenY;

        public override bool ConfigureNeedsMouseHoverHighlight
        {
            get { return false; }
        }

        public override bool ShouldHideActiveBrowser
        {
            get { return false; }
        }

        public override void ValidateConfigServerContract()
        {
            string methodName = className + ".ValidateConfigServerContract";
            logger.Entry(methodName);
            if (confData == null)
            {
                throw new InvalidServerContractException("Invalid config data received");
            }
        }

        public override bool Config(ref object confOut, object confIn = null)
        {
            return true;
        }

        public override void PreRun()
        {
        }

        public override void ValidateRecordServerContract()
        {
            throw new InvalidServerContractException("Invalid operation");
        }

        public override bool Record(ref object recOut, object recIn = null)
        {
            throw new InvalidServerContractException("Invalid operation");
        }

        public override void ValidateRunServerContract()
        {
            logger.Entry(className + ".ValidateRunServerContract");
            userData = runTaskData.rpa_config.ocr_user_data;
            if (userData == null)
            {
                throw new InvalidServerContractException("'ocr_user_data' must not be null");
            }
        }

        /// <summary>
        /// Text sent back to the client app as one line: every line break becomes a space.
        /// </summary>
        protected string MakeStringSingleLine(string text)
        {
            if (text == null)
                return null;
            return text.Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ');
        }

        /// <summary>
        /// A new engine for English; the trained data comes from a tessdata folder beside the
        /// agent when there is one. The caller disposes it.
        /// </summary>
        protected TesseractEngine GetTesseractEngine()
        {
            string methodName = className + ".GetTesseractEngine";
            logger.Entry(methodName);
            string dataPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tessdata");
            return new TesseractEngine(dataPath, tessLanguage);
        }

        /// <summary>
        /// Black and white copy for uneven backgrounds: grey first, then Otsu's threshold per
        /// tile (a fifth of the image each way, at least 16 pixels), smoothed over the
        /// neighbouring tiles. The given image is left as it is.
        /// </summary>
        protected Pix GetBinarizedImage(Pix image)
        {
            string methodName = className + ".GetBinarizedImage";
            logger.Entry(methodName);
            using (Pix grayImage = image.ConvertRGBToGray())
            {
                int tileWidth = Math.Max(16, grayImage.Width / 5);
                int tileHeight = Math.Max(16, grayImage.Height / 5);
                return grayImage.BinarizeOtsuAdaptiveThreshold(tileWidth, tileHeight, 1, 1, 0.1f);
            }
        }

        /// <summary>
        /// Each step replaces the image reference; any parse or processing error is logged and the
        /// image built so far is returned, not thrown.
        /// </summary>
        protected Pix GetProcessedImage(GetTextUserData dataReceived, Pix image)
        {
            var logName = className + ".GetProcessedImage";
            logger.Entry(logName);
            Pix original = image;

            try
            {
                float scale = float.Parse(dataReceived.scale);
                // An exact 1 skips scaling; scale must parse with the current culture's float
                // format.
                if (scale != 1)
                {
                    image = ReplaceImage(image, image.Scale(scale, scale), original);
                }

                if (dataReceived.adv_options.invert)
                {
                    image = ReplaceImage(image, image.Invert(), original);
                }

                if (dataReceived.adv_options.pre_process)
                {
                    image = ReplaceImage(image, GetBinarizedImage(image), original);
                }
            }
            catch (Exception e)
            {
                logger.Exception(logName, e);
            }

            return image;
        }

        /// <summary>
        /// One step of the image processing: disposes the image the step replaced, unless it is
        /// the caller's original.
        /// </summary>
        private static Pix ReplaceImage(Pix current, Pix next, Pix original)
        {
            if (current != original && current != next)
                current.Dispose();
            return next;
        }

        /// <summary>
        /// Captures the given screen (the primary screen when none is given); positions in the
        /// capture plus screenX/screenY are screen coordinates.
        /// </summary>
        protected Pix GetImageOfTheScreen(Screen screen = null)
        {
            string methodName = className + ".GetImageOfTheScreen";
            logger.Entry(methodName);
            Rectangle bounds = (screen ?? Screen.PrimaryScreen).Bounds;
            return CaptureScreenArea(bounds);
        }

        /// <summary>
        /// Captures the foreground window's area of the screen and keeps its top-left corner in
        /// screenX/screenY.
        /// </summary>
        protected Pix GetImageOfForgroundWindow()
        {
            string methodName = className + ".GetImageOfForgroundWindow";
            logger.Entry(methodName);
            IntPtr hWnd = NativeUtils.GetForegroundWindow();
            MouseTracker.RECT_WIN winRect;
            if (hWnd == IntPtr.Zero || !GetWindowRect(hWnd, out winRect))
            {
                throw new Exception("Foreground window not found");
            }
            Rectangle bounds = Rectangle.FromLTRB(winRect.Left, winRect.Top, winRect.Right, winRect.Bottom);
            return CaptureScreenArea(bounds);
        }

        private Pix CaptureScreenArea(Rectangle bounds)
        {
            string methodName = className + ".CaptureScreenArea";
            logger.Entry(methodName);
            screenX = bounds.X;
            screenY = bounds.Y;
            string imagePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".png");
            try
            {
                using (Bitmap bitmap = new Bitmap(bounds.Width, bounds.Height, PixelFormat.Format32bppArgb))
                {
                    using (Graphics graphics = Graphics.FromImage(bitmap))
                    {
                        graphics.CopyFromScreen(bounds.X, bounds.Y, 0, 0, bounds.Size, CopyPixelOperation.SourceCopy);
                    }
                    bitmap.Save(imagePath, ImageFormat.Png);
                }
                return Pix.LoadFromFile(imagePath);
            }
            finally
            {
                try
                {
                    File.Delete(imagePath);
                }
                catch (Exception ex)
                {
                    logger.Exception(methodName, ex);
                }
            }
        }

        /// <summary>
        /// Comparisons are ordinal and case-sensitive; the found text must contain, start with, end
        /// with or equal the stored key.
        /// </summary>
        protected bool CheckPattern(KeyMatchPattern pattern, string expectedKey, string extractedKey)
        {
            switch (pattern)
            {
                case KeyMatchPattern.contains:
                    return extractedKey.Contains(expectedKey);
                case KeyMatchPattern.starts:
                    return extractedKey.StartsWith(expectedKey);
                case KeyMatchPattern.ends:
                    return extractedKey.EndsWith(expectedKey);
                default:
                    return extractedKey.Equals(expectedKey);
            }
        }

        /// <summary>
        /// A new rectangle of the same kind (RectWithDelX keeps its delta_x, scaled too) with every
        /// value multiplied by scale and rounded; the stored rectangle is left as it is. null stays
        /// null.
        /// </summary>
        protected Rect GetScaledRect(Rect rect, float scale)
        {
            if (rect == null)
                return null;
            Rect scaled;
            if (rect is RectWithDelX rectWithDelX)
            {
                scaled = new RectWithDelX { delta_x = Scale(rectWithDelX.delta_x, scale) };
            }
            else
            {
                scaled = new Rect();
            }
            scaled.x = Scale(rect.x, scale);
            scaled.y = Scale(rect.y, scale);
            scaled.width = Scale(rect.width, scale);
            scaled.height = Scale(rect.height, scale);
            return scaled;
        }

        private static int Scale(int value, float scale)
        {
            return (int)Math.Round(value * scale);
        }

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetWindowRect(IntPtr hWnd, out MouseTracker.RECT_WIN lpRect);
    }
}
