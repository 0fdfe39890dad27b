/*
 * Whether a workbook action creates a new file or opens an existing one.
 */
namespace ZALLATRA;

public enum ExcelFileOpenType
{
    New, Existing
}
