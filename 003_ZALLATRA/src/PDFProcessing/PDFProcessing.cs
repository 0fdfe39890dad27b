/*
 * Base class for PDF tasks. It rejects recording, accepts configuration without doing anything,
 * and on run requires pdf_user_data with at least one path. Its helpers convert rectangles between
 * 96-per-inch pixel coordinates and PdfPig's 72-point coordinates, and place key and value
 * rectangles relative to found word boxes.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;

namespace ZALLATRA.PDFProcessing
{
    /// <summary>
    /// userData is set only in ValidateRunServerContract, so derived tasks see it after that check
    /// has passed.
    /// </summary>
    internal class PDFProcessing : ZALLATRATask
    {
        protected PDFUserData userData;
        private static string className = "PDFProcessing";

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
            var logName = className + ".ValidateConfigServerContract";
            logger.Entry(logName);
            if (confData == null)
            {
                throw new InvalidServerContractException("Invalid config data received");
            }
        }

        public override void PreRun()
        {
        }

        public override bool Config(ref object confOut, object confIn = null)
        {
            return true;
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
            // userData is assigned before it is checked, so after a failed check it may still hold
            // the null or pathless value.
            userData = runTaskData.rpa_config.pdf_user_data;
            if (userData == null)
            {
                throw new InvalidServerContractException("'document_user_data' must not be null");
            }

            if (userData.path == null || userData.path.Length == 0)
            {
                throw new InvalidServerContractException("Invalid 'path' param");
            }
        }

        public override void Run()
        {
            logger.Entry(className + ".Run");
        }

        public bool IsEqualWithDelta(PdfPoint p1, PdfPoint p2, double delta)
        {
            return Math.Abs(p1.X - p2.X) <= delta && Math.Abs(p1.Y - p2.Y) <= delta;
        }

        protected double GetValueInPoints(double pixels)
        {
            // Pixels at 96 per inch become points at 72 per inch: 96 px gives 72 pt, 100 px gives
            // 75 pt.
            return pixels * 72 / 96;
        }

        /// <summary>
        /// Returns bounds based on 72 DPI (which is PdfPig's default) from 96(var) DPI
        /// </summary>
        protected PdfRectangle PDFRectangleFrom(Rect rect)
        {
            // rect.y is taken as the upper edge and the bottom is found by subtracting the height.
            // Example: rect (96, 192, 48, 24) gives left 72, right 108, top 144, bottom 126.
            var left = GetValueInPoints(rect.x);
            var right = GetValueInPoints(rect.width) + left;
            var top = GetValueInPoints(rect.y);
            var bottom = top - GetValueInPoints(rect.height);
            return new PdfRectangle(left, bottom, right, top);
        }

        protected double GetPixelsPerInch()
        {
            // The .0 makes this a floating-point ratio of about 1.333; integer division would give
            // 1.
            return 96 / 72.0;
        }

        /// <summary>
        /// Returns bounds based on 72 DPI (which is PdfPig's default) to 96(var) DPI
        /// </summary>
        protected Rect RectFromPDFRectangle(PdfRectangle pdfRect)
        {
            // Rounding differs per value: x floored, y and width rounded up, height floored.
            // Example: Left 72 and Top 144.3 give x 96 and y ceil(192.4) = 193.
            var pixelsPerInch = GetPixelsPerInch();
            var width = pdfRect.Width * pixelsPerInch;
            var height = pdfRect.Height * pixelsPerInch;
            var left = pdfRect.Left * pixelsPerInch;
            var top = pdfRect.Top * pixelsPerInch;
            return new Rect
                { x = (int)Math.Floor(left), y = (int)Math.Ceiling(top), width = (int)Math.Ceiling(width), height = (int)Math.Floor(height) };
        }

        /// <summary>
        /// Returns bounds based on 72 DPI (which is PdfPig's default) to 96(var) DPI
        /// </summary>
        /// <param name="firstWord">Used to calculate delta_x from present location</param>
        protected RectWithDelX RectFromPDFRectangle(PdfRectangle pdfRect, Word firstWord)
        {
            // Same conversion as the overload above, except y is floored here, and delta_x is
            // added as the first word's left offset from the rectangle's left.
            var pixelsPerInch = GetPixelsPerInch();
            var width = pdfRect.Width * pixelsPerInch;
            var height = pdfRect.Height * pixelsPerInch;
            var left = pdfRect.Left * pixelsPerInch;
            var top = pdfRect.Top * pixelsPerInch;
            // Example: a first word 10 pt right of the rectangle's left gives 13.33 px, floored to
            // delta_x 13.
            var delX = (firstWord.BoundingBox.Left - pdfRect.Left) * pixelsPerInch;
            return new RectWithDelX
            {
                delta_x = (int)Math.Floor(delX), x = (int)Math.Floor(left), y = (int)Math.Floor(top), width = (int)Math.Ceiling(width),
                height = (int)Math.Floor(height)
            };
        }

        protected PdfRectangle BoundingRectForWords(List<Word> words)
        {
            var logName = className + ".BoundingRectForWords";
            logger.Entry(logName);
            // The extremes start at the opposite limits so the first word sets them; an empty list
            // leaves them at double.MaxValue and MinValue.
            var left = double.MaxValue;
            var bottom = double.MaxValue;
            var right = double.MinValue;
            var top = double.MinValue;
            foreach (var word in words)
            {
                left = Math.Min(left, word.BoundingBox.Left);
                bottom = Math.Min(bottom, word.BoundingBox.Bottom);
                right = Math.Max(right, word.BoundingBox.Right);
                top = Math.Max(top, word.BoundingBox.Top);
            }

            // Left and bottom are floored and right and top rounded up, so the box only grows to
            // whole points.
            return new PdfRectangle(Math.Floor(left), Math.Floor(bottom), Math.Ceiling(right), Math.Ceiling(top));
        }

        protected PdfRectangle GetBoundsAroundWord(Word word, RectWithDelX rectDelX)
        {
            // The box starts delta_x to the left of the word and takes its width and height from
            // the stored pixel rect. Example: word left 100 pt with delta_x 16 px (12 pt) gives x
            // 88.
            var x = Math.Floor(word.BoundingBox.Left - GetValueInPoints(rectDelX.delta_x));
            var y = Math.Ceiling(word.BoundingBox.Top);
            var right = x + Math.Ceiling(GetValueInPoints(rectDelX.width));
            var bottom = y - Math.Floor(GetValueInPoints(rectDelX.height));
            return new PdfRectangle(Math.Floor(x), Math.Floor(bottom), Math.Ceiling(right), Math.Ceiling(y));
        }

        /// <summary>
        /// returns key text position with boundingRect and Key model.Coordinates are in PDFRectangle format.
        /// </summary>
        protected PdfRectangle GetKeyRectWithBoundingRect(PdfRectangle boundingRect, ExtractTextUserDataKeyValue keyModel)
        {
            // Both stored pixel rects are converted to points; the key keeps its offset from its
            // stored bounding box. Example: key left 80 pt, box left 90 pt and found box left 300
            // give key left 290.
            var keyRect = PDFRectangleFrom(keyModel.k_rect);
            var delKeyRect = PDFRectangleFrom(keyModel.b_rect);
            var keyLeft = boundingRect.Left + (keyRect.Left - delKeyRect.Left);
            var keyBottom = boundingRect.Bottom + (keyRect.Bottom - delKeyRect.Bottom);
            var keyRight = keyLeft + keyRect.Width;
            var keyTop = keyBottom + keyRect.Height;
            return new PdfRectangle(Math.Floor(keyLeft), Math.Floor(keyBottom), Math.Ceiling(keyRight), Math.Ceiling(keyTop));
        }
        
        /// <summary>
        /// Aborting configuration is reported as a user cancel, not as the agent exiting.
        /// </summary>
        public override void AbortConfigOperation()
        {
            var logName = className + ".AbortConfigOperation";
            logger.Entry(logName);
            SendUserCancelledError();
        }
        
        public void SendUserCancelledError()
        {
            var logName = className + ".SendUserCancelledError";
            logger.Entry(logName);
            rpaCommand.CompleteCommand(ErrorCode.userCancelledOperation,"Operation cancelled by the User");
        }
    }
}
