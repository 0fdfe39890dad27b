/*
 * Chooses whether a worksheet is identified by its name or its index.
 */
namespace ZALLATRA;

public enum ExcelActiveSheetBy
{
    Name, Index
}
