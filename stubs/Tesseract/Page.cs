// Stand-in for the Tesseract .NET wrapper's Page: one image given to the engine. Text and layout
// are read for the region of interest (the whole image at first); setting the region makes the
// next read recognize that region again.
using System;
using System.Collections.Generic;

namespace Tesseract
{
    public sealed class Page : IDisposable
    {
        private readonly TesseractEngine engine;
        private readonly Pix image;
        private Rect regionOfInterest;
        private RecognizedLayout layout;

        internal Page(TesseractEngine engine, Pix image)
        {
            this.engine = engine;
            this.image = image;
            regionOfInterest = new Rect(0, 0, image.Width, image.Height);
        }

        public Rect RegionOfInterest
        {
            get { return regionOfInterest; }
            set
            {
                regionOfInterest = value;
                layout = null;
            }
        }

        /// <summary>
        /// Text of the region of interest: lines end with a line break, paragraphs with a blank
        /// line.
        /// </summary>
        public string GetText()
        {
            return RecognizedLayout.TextOf(Layout.Words);
        }

        /// <summary>
        /// Iterator over the recognized words and their text, positioned on the first word.
        /// </summary>
        public ResultIterator GetIterator()
        {
            return new ResultIterator(Layout);
        }

        /// <summary>
        /// Iterator over the layout (blocks and words with their boxes) of the region of interest.
        /// </summary>
        public PageIterator AnalyseLayout()
        {
            return new PageIterator(Layout);
        }

        public void Dispose()
        {
            layout = null;
        }

        private RecognizedLayout Layout
        {
            get
            {
                if (layout == null)
                    layout = TesseractCommand.Recognize(engine, image, regionOfInterest);
                return layout;
            }
        }
    }
}
