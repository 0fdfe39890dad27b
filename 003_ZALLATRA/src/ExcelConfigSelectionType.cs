/*
 * What has been selected during configuration; None (0) is the default.
 */
namespace ZALLATRA;

public enum ExcelConfigSelectionType
{
    None,
    Header,
    Range,
    Sheet
}
