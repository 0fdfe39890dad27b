// Part of the Tesseract .NET wrapper stand-in: runs `tesseract <image> stdout [-l lang]
// [--tessdata-dir dir] tsv` and reads its TSV (level, page, block, paragraph, line and word
// numbers, left, top, width, height, confidence, text) into words and blocks.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Text;

namespace Tesseract
{
    internal sealed class RecognizedWord
    {
        public string Text;
        public Rect Bounds;
        public int Block;
        public int Paragraph;
        public int Line;
    }

    internal sealed class RecognizedLayout
    {
        public readonly List<RecognizedWord> Words = new List<RecognizedWord>();
        public readonly Dictionary<int, Rect> Blocks = new Dictionary<int, Rect>();

        /// <summary>
        /// Text of the given words: words of a line joined by a space, each line ended by a line
        /// break, and a blank line after each paragraph.
        /// </summary>
        public static string TextOf(IEnumerable<RecognizedWord> words)
        {
            StringBuilder text = new StringBuilder();
            RecognizedWord previous = null;
            foreach (RecognizedWord word in words)
            {
                if (previous != null)
                {
                    bool sameParagraph = previous.Block == word.Block && previous.Paragraph == word.Paragraph;
                    if (sameParagraph && previous.Line == word.Line)
                        text.Append(' ');
                    else
                        text.Append(sameParagraph ? "\n" : "\n\n");
                }
                text.Append(word.Text);
                previous = word;
            }
            if (previous != null)
                text.Append("\n\n");
            return text.ToString();
        }
    }

    internal static class TesseractCommand
    {
        private const string command = "tesseract";
        private const int wordLevel = 5;
        private const int blockLevel = 2;

        /// <summary>
        /// Recognizes the part of image inside region; positions are given in the coordinates of
        /// the whole image.
        /// </summary>
        public static RecognizedLayout Recognize(TesseractEngine engine, Pix image, Rect region)
        {
            RecognizedLayout layout = new RecognizedLayout();
            Rectangle area = new Rectangle(region.X1, region.Y1, region.Width, region.Height);
            using (Bitmap crop = image.Crop(area))
            {
                if (crop == null)
                    return layout;
                // The crop starts where the region and the image overlap.
                int offsetX = Math.Max(region.X1, 0);
                int offsetY = Math.Max(region.Y1, 0);
                string imagePath = Path.Combine(Path.GetTempPath(), "tesseract-" + Guid.NewGuid().ToString("N") + ".png");
                try
                {
                    crop.Save(imagePath, ImageFormat.Png);
                    string tsv = Run(engine, imagePath);
                    Parse(tsv, offsetX, offsetY, layout);
                }
                finally
                {
                    try { File.Delete(imagePath); } catch (IOException) { }
                }
            }
            return layout;
        }

        private static string Run(TesseractEngine engine, string imagePath)
        {
            StringBuilder arguments = new StringBuilder();
            arguments.Append(Quote(imagePath)).Append(" stdout -l ").Append(Quote(engine.Language));
            if (engine.DataPath != null)
                arguments.Append(" --tessdata-dir ").Append(Quote(engine.DataPath));
            arguments.Append(" tsv");

            ProcessStartInfo startInfo = new ProcessStartInfo(command, arguments.ToString())
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8,
                StandardErrorEncoding = Encoding.UTF8
            };
            StringBuilder errors = new StringBuilder();
            using (Process process = new Process { StartInfo = startInfo })
            {
                process.ErrorDataReceived += (sender, e) => { if (e.Data != null) errors.AppendLine(e.Data); };
                try
                {
                    process.Start();
                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException("The tesseract command could not be started (Debian package tesseract-ocr).", ex);
                }
                process.BeginErrorReadLine();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new InvalidOperationException("tesseract failed with exit code " + process.ExitCode + ": " + errors.ToString().Trim());
                return output;
            }
        }

        private static void Parse(string tsv, int offsetX, int offsetY, RecognizedLayout layout)
        {
            string[] lines = tsv.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string line in lines)
            {
                string[] columns = line.Split('\t');
                if (columns.Length < 11)
                    continue;
                int level;
                // The header line does not parse and is passed over.
                if (!int.TryParse(columns[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out level))
                    continue;
                Rect bounds = new Rect(ToInt(columns[6]) + offsetX, ToInt(columns[7]) + offsetY, ToInt(columns[8]), ToInt(columns[9]));
                int block = ToInt(columns[2]);
                if (level == blockLevel)
                {
                    layout.Blocks[block] = bounds;
                }
                else if (level == wordLevel)
                {
                    string text = columns.Length > 11 ? columns[11].Trim() : string.Empty;
                    if (text.Length == 0)
                        continue;
                    layout.Words.Add(new RecognizedWord
                    {
                        Text = text,
                        Bounds = bounds,
                        Block = block,
                        Paragraph = ToInt(columns[3]),
                        Line = ToInt(columns[4])
                    });
                }
            }
        }

        private static int ToInt(string value)
        {
            int result;
            int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result);
            return result;
        }

        private static string Quote(string value)
        {
            return "\"" + value.Replace("\"", "\\\"") + "\"";
        }
    }
}
