namespace ZALLATRA;

/// <summary>
/// All is 0, so it is the value of an unset type.
/// </summary>
public enum GetFilesType
{
    // all files and folder names
    All,
    // specified file or folder name
    Specific
}
