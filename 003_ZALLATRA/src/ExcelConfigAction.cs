/*
 * Save or cancel outcome for a spreadsheet configuration step.
 */
namespace ZALLATRA;

public enum ExcelConfigAction
{
    Save,
    Cancel
}
