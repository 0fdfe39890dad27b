using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ZALLATRA
{
    /// <summary>
    /// Local socket server for the ZALLATRAClient app: listens on a loopback port chosen by the
    /// system (passed to the client as its launch argument), accepts clients, and gives each
    /// client that authenticates with a known uuid to the controller registered for that uuid.
    /// </summary>
    class SocketServer
    {
        private static RPALogger logger = RPALogger.GetLogger();
        static string className = "SocketServer";

        private TcpListener listener;
        private Dictionary<string, ClientController> clientControllers = new Dictionary<string, ClientController>();
        private object clientControllersLock = new object();

        /// <summary>
        /// Binds the listener and starts accepting clients on a background thread.
        /// </summary>
        public void Start()
        {
            string methodName = className + ".Start";
            logger.Entry(methodName);
            listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            logger.Info(methodName, "Socket server listening on port " + GetPort());
            Thread acceptThread = new Thread(AcceptClients);
            acceptThread.IsBackground = true;
            acceptThread.Start();
        }

        public int GetPort()
        {
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        public void AddClientController(string uuid, ClientController clientController)
        {
            string methodName = className + ".AddClientController";
            logger.Entry(methodName);
            lock (clientControllersLock)
            {
                clientControllers[uuid] = clientController;
            }
        }

        private void AcceptClients()
        {
            string methodName = className + ".AcceptClients";
            logger.Entry(methodName);
            while (true)
            {
                Socket socket;
                try
                {
                    socket = listener.AcceptSocket();
                }
                catch (Exception ex)
                {
                    logger.Exception(methodName, ex);
                    return;
                }
                logger.Info(methodName, "Client connected from " + socket.RemoteEndPoint);
                ConnectedSocketClient client = new ConnectedSocketClient(socket);
                ClientController clientController = null;
                client.DataReceived = (SocketDataType dataType, SocketData data) =>
                {
                    if (dataType == SocketDataType.Authenticate)
                    {
                        clientController = Authenticate(client, data as SocketAuthenticationData);
                        return;
                    }
                    if (!client.isAuthenticated)
                    {
                        logger.Error(methodName, "Data received from a client that is not authenticated: " + dataType);
                        return;
                    }
                    clientController.ClientDataReceived(dataType, data);
                };
                client.StartReceiving();
            }
        }

        /// <summary>
        /// Gives the client to the controller waiting for its uuid, acknowledges with an
        /// Authenticate message and tells the controller with ConnectionAutheticationSent. An
        /// unknown uuid closes the connection.
        /// </summary>
        private ClientController Authenticate(ConnectedSocketClient client, SocketAuthenticationData authData)
        {
            string methodName = className + ".Authenticate";
            logger.Entry(methodName);
            ClientController clientController = null;
            lock (clientControllersLock)
            {
                if (authData?.uuid != null)
                {
                    clientControllers.TryGetValue(authData.uuid, out clientController);
                }
            }
            if (clientController == null)
            {
                logger.Error(methodName, "Client authentication failed. Closing the connection.");
                client.CloseConnection();
                return null;
            }
            client.isAuthenticated = true;
            clientController.socketClient = client;
            logger.Info(methodName, "Client authenticated.");
            client.Send(SocketDataType.Authenticate, SocketDataSubType.None, null);
            clientController.ClientDataReceived(SocketDataType.ConnectionAutheticationSent, null);
            return clientController;
        }
    }
}
