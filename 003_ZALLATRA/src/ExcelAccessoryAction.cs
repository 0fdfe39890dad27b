/*
 * Tick, indicate and cancel actions for sheet, table, header and range selections.
 */
namespace ZALLATRA;

public enum ExcelAccessoryAction
{
    SheetTick, TableTick, HeaderTick, RangeTick, HeaderIndicate, TableIndicate, HeaderCancel, RangeIndicate, RangeCancel, SheetIndicate, SheetCancel, tableCancel
}
