/*
 * Kinds of spreadsheet selection a configuration form asks for, from any range up to a whole
 * sheet.
 */
namespace ZALLATRA;

public enum ExcelConfigFormType
{
    AnyRangeAndHeader,
    AnyRange,
    Row,
    Column,
    Range,
    Header,
    Table,
    Sheet
}
