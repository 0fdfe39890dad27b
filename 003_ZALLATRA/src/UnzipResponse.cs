/*
 * Unzip result holding the unzipped path as a string.
 */
namespace ZALLATRA
{
    public class UnzipResponse : IOutputUserData
    {
        public string unzipped_path { get; set; }
    }
}
