/*
 * Source area for spreadsheet data: a cell, a row, a column, a range or the whole worksheet.
 */
namespace ZALLATRA
{
    public enum ExcelDataFrom
    {
        Cell,
        Row,
        Column,
        SpecificRange,
        EntireWorkSheet
    }
}
