using System;
using System.Net.Sockets;
using System.Threading;

namespace ZALLATRA
{
    /// <summary>
    /// One accepted connection of the socket server. A background thread reads frames until the
    /// connection ends and hands each message to DataReceived, which the server sets.
    /// </summary>
    class ConnectedSocketClient : SocketClientBase
    {
        private static RPALogger logger = RPALogger.GetLogger();
        static string className = "ConnectedSocketClient";

        /// <summary>
        /// Set by the server once the client has presented a uuid that a controller waits for.
        /// </summary>
        public bool isAuthenticated;

        public ConnectedSocketClient(Socket socket)
        {
            connectedSocket = socket;
            masterCryptUtil = CryptUtil.GetInstance(ZALLATRAAutomation.MASTER_ENCRIPTION_KEY, 1);
        }

        public void StartReceiving()
        {
            string methodName = className + ".StartReceiving";
            logger.Entry(methodName);
            Thread receiveThread = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        ReceiveDataAndExecuteAction();
                    }
                }
                catch (Exception ex)
                {
                    // A closed or broken connection ends the loop; closing it makes
                    // SocketIsConnected false, so the controller relaunches the client on its
                    // next send.
                    logger.Info(methodName, "Client connection ended: " + ex.Message);
                    CloseConnection();
                }
            });
            receiveThread.IsBackground = true;
            receiveThread.Start();
        }

        protected override SocketData Parse(SocketDataType dataType, SocketDataSubType subType, string data)
        {
            string methodName = className + ".Parse";
            logger.ComLogEntry(methodName);
            SocketData socketData;
            if (dataType == SocketDataType.Authenticate)
            {
                socketData = Serializer.Deserialize<SocketAuthenticationData>(data);
            }
            else
            {
                switch (subType)
                {
                    case SocketDataSubType.GetFieldName:
                        socketData = Serializer.Deserialize<SocketGetKeyText>(data);
                        break;
                    case SocketDataSubType.PDFConfigOutPut:
                    case SocketDataSubType.OCRConfigOutPut:
                        socketData = Serializer.Deserialize<SocketIDPConfigConfirmData>(data);
                        break;
                    case SocketDataSubType.OpenFileDialog:
                        socketData = Serializer.Deserialize<OpenFileSocketData>(data);
                        break;
                    default:
                        socketData = Serializer.Deserialize<SocketData>(data);
                        break;
                }
            }
            if (socketData != null)
            {
                socketData.subType = subType;
            }
            return socketData;
        }

        protected override void ExecuteAction(SocketDataType dataType, SocketData socketData = null)
        {
            string methodName = className + ".ExecuteAction";
            logger.ComLogEntry(methodName);
            try
            {
                DataReceived?.Invoke(dataType, socketData);
            }
            catch (Exception ex)
            {
                // A failing handler must not end the connection.
                logger.Exception(methodName, ex);
            }
        }
    }
}
