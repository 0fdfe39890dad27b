/*
 * Holds one SocketData payload together with the SocketDataType that labels it; the constructor
 * sets both and they are read back through public fields.
 */
using System.CodeDom;
using System.Collections.Concurrent;
using System.Diagnostics.Eventing.Reader;
using System.Dynamic;
using System.Net.Sockets;
using System.Security.Cryptography;
using ZALLATRA;
using static ZALLATRA.Globals;

namespace ZALLATRA
{
    class PendingSocketData
    {
        public SocketDataType dataType;
        public SocketData data;
        public PendingSocketData(SocketDataType type, SocketData data)
        {
            dataType = type;
            this.data = data;
        }
    }
}
