/*
 * What to do when the save target is taken: replace it, rename, or skip saving.
 */
namespace ZALLATRA;

public enum ExcelSaveReplaceMode
{
    Replace,
    Rename,
    DoNotSave
}
