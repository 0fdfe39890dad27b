/*
 * File and folder events that a file system trigger can react to.
 */
namespace ZALLATRA
{
    public enum FileSystemTriggerWhenType
    {
        FileCreated,
        FileDeleted,
        FileModified,
        FileRenamed,
        FolderCreated,
        FolderDeleted,
        FolderRenamed
    }
}
