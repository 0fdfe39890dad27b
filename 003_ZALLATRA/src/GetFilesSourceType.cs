/*
 * Whether a file listing draws from files, folders, or both.
 */
namespace ZALLATRA;

public enum GetFilesSourceType
{
    File,
    Folder,
    FileFolder
}
