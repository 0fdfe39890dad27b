/*
 * Options for starting an application; each value is a separate bit, so they can be combined with
 * OR.
 */
using System.Management;
using System.Security.Principal;


namespace ZALLATRA
{
    public enum ActivationManagerOptions
    {
        None = 0,
        DesignMode = 0x00000001,
        NoErrorUI = 0x00000002,
        NoSplashScreen = 0x00000004,
    }
}
