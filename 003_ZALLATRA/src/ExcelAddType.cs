/*
 * Selects whether an insertion adds a row or a column.
 */
namespace ZALLATRA;

public enum ExcelAddType
{
    row,
    column
}
