using System;
using System.Windows;
using Tesseract;

namespace ZALLATRA.Ocr.Tasks
{
    /// <summary>
    /// Finds a word on the screen or the foreground window by OCR, moves the cursor to the centre
    /// of its box and optionally clicks there.
    /// </summary>
    class MoveMouseToText : OcrProcessing
    {
        private static string classname = "GetText";

        public override bool ConfigureNeedsZALLATRAClient { get { return true; } }

        /// <summary>
        /// No configuration step: this returns false and leaves confOut untouched.
        /// </summary>
        public override bool Config(ref object confOut, object confIn = null)
        {
            string classmethod = classname + ".Config";
            logger.Entry(classmethod);

            return false;
        }

        public override void Run()
        {
            string classmethod = classname + ".Run";
            logger.Entry(classmethod);
            ClickUserData userDataConverted = this.userData.click;

            Tesseract.Pix pix = null;

            Tesseract.Rect location;
            switch (userDataConverted.source)
            {
                case OcrSource.Screen:
                    pix = GetImageOfTheScreen(null);
                    location = FindTextFromSourceAndGetLocation(pix, this.userData.click);
                    // The centre is the box's top-left plus half its size, so X1=100 and Width=40
                    // give x=120. Screen captures already use screen coordinates.
                    NativeUtils.SetCursorPos(location.X1 + location.Width/2 , location.Y1 + location.Height/2);
                    break;
                case OcrSource.ForegroundWindow:
                    pix = GetImageOfForgroundWindow();
                    location = FindTextFromSourceAndGetLocation(pix, this.userData.click);
                    // A window capture gives coordinates relative to the window, so the window's
                    // screen offset is added before moving the cursor.
                    NativeUtils.SetCursorPos(location.X1 + location.Width / 2 + this.screenX, location.Y1 + location.Height / 2 + this.screenY);
                    break;
            }
            // The click goes to wherever the cursor is now. For a source matched by neither case,
            // the cursor has not been moved.
            if (userDataConverted.performClick)
            {
                // left button down and up
                NativeUtils.mouse_event(0x0002 | 0x0004, 0, 0, 0, 0);
            }
        }

        private void fillStubData(SearchMode type)
        {
            ClickUserData userData = null;

            switch (type)
            {
                case SearchMode.InScreen:
                    userData = new ClickUserData() { mode = type, textToFind = "Debug", source = OcrSource.Screen };
                    break;
                case SearchMode.FixedPosition:
                    userData = new ClickUserData() { mode = type, source = OcrSource.ForegroundWindow };
                    break;
            }
            userData.performClick = false;

            this.runTaskData.rpa_config.ocr_user_data = new OcrUserData() { click = userData };
        }

        public override void ValidateRunServerContract()
        {
            logger.Entry(classname + ".ValidateRunServerContract");
            // validate all the required data and resources
            fillStubData(SearchMode.FixedPosition);
            base.ValidateRunServerContract();
            if (this.userData.click == null)
            {
                throw new InvalidServerContractException("Invalid 'get_text' param");
            }
        }

        private Tesseract.Rect FindTextFromSourceAndGetLocation(Tesseract.Pix image, ClickUserData userData)
        {
            string classmethod = classname + ".FindTextFromSourceAndGetLocation";
            logger.Entry(classmethod);
            
            // get all text
            try
            {
                string text = null;
                Tesseract.Rect location = Tesseract.Rect.Empty;
                // A new engine is created and disposed for every search.
                using (TesseractEngine engine = GetTesseractEngine())
                {
                    using (Tesseract.Page page = engine.Process(image))
                    {
                        if (userData.rectangle != null)
                        {
                            // Recognition is limited to this rectangle, given in pixels of the
                            // captured image.
                            page.RegionOfInterest = new Tesseract.Rect(userData.rectangle.x,
                                userData.rectangle.y,
                                userData.rectangle.width,
                                userData.rectangle.height);
                        }

                        using (Tesseract.ResultIterator iter = page.GetIterator())
                        {
                            iter.Begin();
                            do
                            {
                                text = iter.GetText(Tesseract.PageIteratorLevel.Word);
                                // Only an exact, case-sensitive match of a single word counts, so
                                // a phrase with spaces never matches.
                                if (text != null && text.Equals(userData.textToFind))
                                {
                                    // A match without a bounding box is skipped and the search
                                    // continues.
                                    if (iter.TryGetBoundingBox(Tesseract.PageIteratorLevel.Word, out location))
                                        return location;
                                }

                            } while (iter.Next(Tesseract.PageIteratorLevel.Block, Tesseract.PageIteratorLevel.Word) ||
                                     iter.Next(Tesseract.PageIteratorLevel.Block));
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                logger.Exception(classmethod, e);
            }

            // The search ended with no match, or an OCR error was logged above. Either way the
            // caller gets this same error.
            throw new Exception("Text not found");
        }
    }
}
