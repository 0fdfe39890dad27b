namespace ZALLATRA;

/// <summary>
/// Any is 0, so an unset value allows both files and folders.
/// </summary>
public enum BrowseType
{
    // select file or folder
    Any,
    // select file
    File,
    // select folder
    Folder
}
