// Stand-in for the Tesseract .NET wrapper's PageIterator: walks the words of a page in reading
// order, block by block; at the block level it stands on the block of the current word.
using System;
using System.Collections.Generic;

namespace Tesseract
{
    public class PageIterator : IDisposable
    {
        internal readonly RecognizedLayout layout;
        internal int index;

        internal PageIterator(RecognizedLayout layout)
        {
            this.layout = layout;
        }

        internal RecognizedWord Current
        {
            get { return index >= 0 && index < layout.Words.Count ? layout.Words[index] : null; }
        }

        public void Begin()
        {
            index = 0;
        }

        /// <summary>
        /// Box of the current word, or of the block holding it; false when there is none.
        /// </summary>
        public bool TryGetBoundingBox(PageIteratorLevel level, out Rect bounds)
        {
            bounds = Rect.Empty;
            RecognizedWord word = Current;
            if (word == null)
                return false;
            if (level == PageIteratorLevel.Word)
            {
                bounds = word.Bounds;
                return true;
            }
            return layout.Blocks.TryGetValue(word.Block, out bounds);
        }

        /// <summary>
        /// Moves to the next word, or to the first word of the next block; false when there is no
        /// such element.
        /// </summary>
        public bool Next(PageIteratorLevel level)
        {
            RecognizedWord word = Current;
            if (word == null)
                return false;
            int next = index + 1;
            if (level == PageIteratorLevel.Block)
            {
                while (next < layout.Words.Count && layout.Words[next].Block == word.Block)
                    next++;
            }
            if (next >= layout.Words.Count)
                return false;
            index = next;
            return true;
        }

        /// <summary>
        /// Moves to the next element within the current one of level (the next word of the same
        /// block); false, without moving, when the current element is the last one there. An
        /// element no finer than level has nothing within it.
        /// </summary>
        public bool Next(PageIteratorLevel level, PageIteratorLevel element)
        {
            RecognizedWord word = Current;
            if (word == null || level != PageIteratorLevel.Block || element != PageIteratorLevel.Word)
                return false;
            int next = index + 1;
            if (next >= layout.Words.Count || layout.Words[next].Block != word.Block)
                return false;
            index = next;
            return true;
        }

        public void Dispose()
        {
        }
    }
}
