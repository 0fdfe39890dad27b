/*
 * Whether to act on the currently active sheet or on a specific sheet.
 */
namespace ZALLATRA;

public enum ExcelSelectSheetBy
{
    ActiveSheet,
    SpecificSheet
}
