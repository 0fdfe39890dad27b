/*
 * Zip result holding the zipped file as a string.
 */
namespace ZALLATRA
{
    public class ZipResponse : IOutputUserData
    {
        public string zipped_file { get; set; }
    }
}
