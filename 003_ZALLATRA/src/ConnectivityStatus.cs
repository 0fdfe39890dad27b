/*
 * Agent connectivity states; IObserver.StatusChanged receives these values.
 */
namespace ZALLATRA
{
    public enum ConnectivityStatus
    {
        Connecting,
        Updating,
        NotRegistered,
        Connected,
        Disconnected,
        BelowMinimumVersion,
        InternalError,
        Exit
    }
}
