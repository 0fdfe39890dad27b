/*
 * How writing treats existing cells: overwrite them, or shift them down or right.
 */
namespace ZALLATRA;

public enum ExcelWriteOption
{
    Replace,
    ShiftDown,
    ShiftRight
}
