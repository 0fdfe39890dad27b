// Stand-in for the Tesseract .NET wrapper's TesseractEngine: holds the trained data folder and
// language; Process gives a Page whose recognition is done by Debian's `tesseract` command.
using System;
using System.IO;

namespace Tesseract
{
    public sealed class TesseractEngine : IDisposable
    {
        /// <summary>
        /// The trained data folder, when it holds the language's .traineddata; otherwise the
        /// command's own tessdata folder is used.
        /// </summary>
        internal string DataPath { get; }
        internal string Language { get; }

        public TesseractEngine(string datapath, string language)
        {
            Language = string.IsNullOrEmpty(language) ? "eng" : language;
            if (!string.IsNullOrEmpty(datapath) && File.Exists(Path.Combine(datapath, Language + ".traineddata")))
                DataPath = datapath;
        }

        /// <summary>
        /// The page reads the image when it is asked for text or layout; its region of interest
        /// starts as the whole image.
        /// </summary>
        public Page Process(Pix image)
        {
            if (image == null)
                throw new ArgumentNullException("image");
            return new Page(this, image);
        }

        public void Dispose()
        {
        }
    }
}
