/*
 * Declares the text-extraction read modes and key-matching patterns for PDF processing.
 */
using UglyToad.PdfPig;

namespace ZALLATRA.PDFProcessing
{
    public enum ExtractTextReadMode
    {
        AllText, FixedPosition, KeyValue, AllLinks
    }

    public enum KeyMatchPattern
    {
        contains = 1, starts = 2, ends = 3, exact = 4
    }
}
