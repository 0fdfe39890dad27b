namespace ZALLATRA;

/// <summary>
/// DoNothing is member 0, so an unset value preserves the existing item.
/// </summary>
public enum AlreadyExistBehaviour
{
    // Do nothing. Return error result back. Old file/folder should be preserved.
    DoNothing,
    // auto rename file/folder
    AutoRename,
    // Replace existing file/folder. If a folder exist, it will throw error.
    Replace
}
