/*
 * Full request: the shared base fields plus one nested section per operation kind, each left null
 * when it is absent from the JSON.
 */
namespace ZALLATRA
{
    public class FileFolderUserData : FileFolderBase
    {
        public GetFilesAndFoldersUserData get_files { get; set; }
        public CopyMoveUserData copymove { get; set; }
        public ZipUserData zip { get; set; }
        public UnzipUserData unzip { get; set; }
    }
}
