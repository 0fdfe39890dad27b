/*
 * Whether a workbook is saved in place or under a new name; SaveAs is 0.
 */
namespace ZALLATRA;

public enum ExcelSaveMode
{
    SaveAs,
    Save
}
