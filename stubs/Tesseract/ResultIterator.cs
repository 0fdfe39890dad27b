// Stand-in for the Tesseract .NET wrapper's ResultIterator: a PageIterator that also gives the
// recognized text of the current word or of the block holding it.
using System.Linq;

namespace Tesseract
{
    public sealed class ResultIterator : PageIterator
    {
        internal ResultIterator(RecognizedLayout layout) : base(layout)
        {
        }

        /// <summary>
        /// The word's text, or the block's text laid out as Page.GetText does; null when the page
        /// has no words.
        /// </summary>
        public string GetText(PageIteratorLevel level)
        {
            RecognizedWord word = Current;
            if (word == null)
                return null;
            if (level == PageIteratorLevel.Word)
                return word.Text;
            return RecognizedLayout.TextOf(layout.Words.Where(w => w.Block == word.Block));
        }
    }
}
