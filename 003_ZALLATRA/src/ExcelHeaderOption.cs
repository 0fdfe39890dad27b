/*
 * How the header row is found: detected automatically, given as a specific row, or defaulted.
 */
namespace ZALLATRA;

public enum ExcelHeaderOption
{
    autoIdentifyHeader,
    specificRow,
    defaultHeader
}
