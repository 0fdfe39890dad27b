namespace ZALLATRA
{
    /// <summary>
    /// One client app known to the socket server: the uuid the client must present to
    /// authenticate, and its socket once it has.
    /// </summary>
    abstract class ClientController
    {
        public string uuid;
        public ConnectedSocketClient socketClient;

        /// <summary>
        /// Called on the client's receive thread for every message of the authenticated client,
        /// and once with ConnectionAutheticationSent when the client has been authenticated.
        /// </summary>
        public abstract void ClientDataReceived(SocketDataType dataType, SocketData data);
    }
}
