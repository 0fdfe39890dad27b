/*
 * Search modes: find the first match or all matches, optionally replacing them.
 */
namespace ZALLATRA;

public enum ExcelSearchMode
{
    find,
    findAll,
    findAndReplace,
    findAndReplaceAll
}
