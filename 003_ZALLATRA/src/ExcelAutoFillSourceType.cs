/*
 * Whether an autofill takes its source from one cell or from a range.
 */
namespace ZALLATRA;

public enum ExcelAutoFillSourceType
{
    Cell,
    Range
}
