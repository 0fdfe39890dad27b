/*
 * Column value kinds; unknown is 0, so an unset value reads as unknown.
 */
namespace ZALLATRA
{
    public enum ExcelColumnDataType
    {
        unknown, stringValue, number, date 
    }
}
