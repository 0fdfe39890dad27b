/*
 * Which item to read: the first, the last, or a specific one.
 */
namespace ZALLATRA;

public enum ExcelReadOption
{
    First, Last, Specific
}
