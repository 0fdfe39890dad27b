/*
 * Unzip options: just a password marked MaskKey.
 */
namespace ZALLATRA
{
    public class UnzipUserData
    {
        [MaskKey] public string o_pass { get; set; }
    }
}
