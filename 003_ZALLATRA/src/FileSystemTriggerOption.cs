/*
 * Whether a file system trigger watches any file or one specific file.
 */
namespace ZALLATRA
{
    public enum FileSystemTriggerOption
    {
        AnyFile,
        SpecificFile
    }
}
