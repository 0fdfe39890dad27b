/*
 * Direction in which the surrounding cells shift: left or up.
 */
namespace ZALLATRA;

public enum ExcelShiftOption
{
    ShiftLeft,
    ShiftUp
}
