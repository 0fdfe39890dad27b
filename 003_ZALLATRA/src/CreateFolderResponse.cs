/*
 * Create-folder result holding the created folder as one string.
 */
namespace ZALLATRA
{
    public class CreateFolderResponse : IOutputUserData
    {
        public string created_folder { get; set; }
    }
}
