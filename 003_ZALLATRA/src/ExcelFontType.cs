/*
 * Font style choices; sheetDefault (0) is the value an unset field holds.
 */
namespace ZALLATRA;

public enum ExcelFontType
{
    sheetDefault,
    regular,
    bold,
    italic,
    boldItalic
}
