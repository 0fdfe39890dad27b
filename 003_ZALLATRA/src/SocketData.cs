namespace ZALLATRA
{
    /// <summary>
    /// Base of every body sent over the local socket to and from the ZALLATRAClient app.
    /// delegateId picks the delegate that receives the reply (ZALLATRAClientController);
    /// subType is set from the frame header when a body is received.
    /// </summary>
    public class SocketData
    {
        public uint delegateId;
        public SocketDataSubType subType;
    }

    /// <summary>
    /// JSON header of a socket frame: int32 length, this header, then dataSize bytes of body
    /// encrypted with the master key (SocketClientBase).
    /// </summary>
    public class SocketHeader
    {
        public int dataSize;
        public SocketDataType dataType;
        public SocketDataSubType subType;

        public SocketHeader()
        {
        }
    }

    /// <summary>
    /// Body of the Authenticate message the client sends first: the uuid it was launched with
    /// (decrypted from its launch argument).
    /// </summary>
    public class SocketAuthenticationData : SocketData
    {
        public string uuid;
    }
}
