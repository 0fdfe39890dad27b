// Stand-in for the Tesseract .NET wrapper's PageIteratorLevel: the layout level an iterator
// reads or moves by (a block of text, or one word).
namespace Tesseract
{
    public enum PageIteratorLevel
    {
        Block,
        Word
    }
}
