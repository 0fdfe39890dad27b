/*
 * Horizontal cell alignment choices, with sheetDefault as the zero value.
 */
namespace ZALLATRA;

public enum HAlignmentType
{
    sheetDefault,
    general,
    left,
    center,
    right
}
