/*
 * Manages the lifetime of an external client application and the delivery of socket data to and
 * from it. LaunchZALLATRAClient kills any old client and registers a fresh GUID with the socket
 * server. It then starts the packaged app with the port, the encrypted GUID and the key mode, and
 * hooks Exited so that an unplanned exit triggers a relaunch. SendDataToClient sends directly when
 * the inherited socketClient is authenticated and connected. Otherwise it hands the data to
 * WaitForConnectionAndSend, where one background thread polls until a client authenticates and
 * then flushes the shared queue in order. Incoming messages arrive in ClientDataReceived, which
 * either signals the authentication event or dispatches to the delegate registered under the
 * message's delegateId.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace ZALLATRA
{
    /// <summary>
    /// Owns the companion client process and its socket link: relaunches the client when it
    /// exits on its own, queues outgoing data until an authenticated client is present, and routes incoming
    /// data to delegates keyed by delegateId.
    /// </summary>
    class ZALLATRAClientController : ClientController
    {
        ZALLATRAAutomation zallatraAutomation = ZALLATRAAutomation.GetInstance();
        const string classname = "ZALLATRAClientController";
        static RPALogger logger = RPALogger.GetLogger();
        /// <summary>
        /// Shared instance; other instances can still be created because the constructor is not
        /// restricted.
        /// </summary>
        public static ZALLATRAClientController Default = new ZALLATRAClientController();

        /// <summary>
        /// Recreated as an unsignalled manual-reset handle on each launch and set when the client
        /// reports authentication; it stays null until the first launch.
        /// </summary>
        private EventWaitHandle authenticationEventHandle;
        private Dictionary<uint, Action<SocketDataType, SocketData>> dataReceiveDelegateMap = new Dictionary<uint, Action<SocketDataType, SocketData>>();
        /// <summary>
        /// The queue and connMonitoringInProgress are read and written only while
        /// connMonitoringInProgressLock is held, so a caller adding an item and the flushing thread
        /// never interleave.
        /// </summary>
        private List<PendingSocketData> socketDataPendingQueue = new List<PendingSocketData>();
        /// <summary>
        /// True while a background thread is polling for authentication or flushing the queue; it
        /// prevents a second thread from being started.
        /// </summary>
        private bool connMonitoringInProgress = false;
        Object connMonitoringInProgressLock = new Object();
        /// <summary>
        /// The process whose Exited event is hooked; it is cleared in
        /// CloseExistingZALLATRAClientProcessIfOpenned before any kill.
        /// </summary>
        private Process clientProcess;

        public void Close()
        {
            const string methodname = classname + ".Close";
            logger.Entry(methodname);
            CloseExistingZALLATRAClientProcessIfOpenned();
        }

        /// <summary>
        /// Any failure, including a zero pid, is caught and logged rather than thrown, so callers
        /// cannot tell from this method whether the client started. The method returns once the
        /// process is started, not once the client has connected.
        /// </summary>
        public void LaunchZALLATRAClient() 
        {
            const string methodname = classname + ".LaunchZALLATRAClient";
            logger.Entry(methodname);
            try
            {
                // 1st close any existing ZALLATRAClient App process
                CloseExistingZALLATRAClientProcessIfOpenned();

                // Generate random uuid - which will be used by client to make the socket connection
                CryptUtil cryptUtil = CryptUtil.GetInstance(ZALLATRAAutomation.MASTER_ENCRIPTION_KEY, 1);
                // The uuid is stored and registered with the socket server before launch, so the
                // server can match the new client's connection to this controller.
                uuid = Guid.NewGuid().ToString();
                string encryptedUUID = cryptUtil.encrypt(uuid);

                zallatraAutomation.socketServer.AddClientController(uuid, this);

                // Launch ZALLATRAClient with uuid & server port 
                String args = String.Format("port={0},uuid={1},keytype={2}",
                                            zallatraAutomation.socketServer.GetPort().ToString(),
                                            encryptedUUID,
                                            ((int)RPAUtils.CryptKeyMode()).ToString());
                AppDetails appDetails = new AppDetails();
                appDetails.appIdOrAppPath = "ZALLATRAClient_p2mzwbqt4767m!App";
                appDetails.args = args;

                // Created before the process starts so that an authentication message from the new
                // client finds a fresh, unsignalled handle.
                authenticationEventHandle = new EventWaitHandle(false, EventResetMode.ManualReset);
                // A pid of 0 is treated as a failed launch and reaches the catch block through the
                // exception below.
                int pid = (int)RPAUtils.StartAppFromAppId(appDetails);
                if (pid == 0)
                {
                    throw new Exception("App launch failed");
                }
                logger.Info(methodname, String.Format("ZALLATRAClient PID:{0}", pid));
                // Recorded so that the close routine can reset it to 0 when it kills this process.
                zallatraAutomation.currentConfigAppPid = pid;

                // Hooking Exited relaunches the client when it exits on its own; the handler is
                // unhooked in CloseExistingZALLATRAClientProcessIfOpenned before it closes the client.
                Process process = Process.GetProcessById(pid);
                // Without EnableRaisingEvents, the Process class never raises Exited, and the
                // relaunch would not happen.
                process.EnableRaisingEvents = true;
                process.Exited += ZALLATRAClient_Exited;
                clientProcess = process;
            }
            catch (Exception ex)
            {
                logger.Exception(methodname, ex);
            }
        }

        /// <summary>
        /// Relaunch on exit; LaunchZALLATRAClient first closes any remaining client process, then
        /// starts a new one.
        /// </summary>
        private void ZALLATRAClient_Exited(object sender, EventArgs e)
        {
            const string methodname = classname + ".ZALLATRAClient_Exited";
            logger.Entry(methodname);

            LaunchZALLATRAClient();
        }

        public void SwitchCryptKeyMode(CryptKeyMode newKeyMode)
        {
            const string methodname = classname + ".SwitchCryptKeyMode";
            logger.Entry(methodname);
            if (socketClient == null)
            {
                logger.Error(methodname, "Client not connected");
                return;
            }
        }

        /// <summary>
        /// There are three outcomes. If the client is authenticated and connected, the data is sent
        /// at once. If it is authenticated but the socket has dropped, the client is dropped and
        /// relaunched and the data is queued. If there is no authenticated client, the data is only
        /// queued. Queued items are always sent with SocketDataSubType.None, so subType takes
        /// effect only on the direct path.
        /// </summary>
        public void SendDataToClient(SocketDataType dataType, SocketData data = null, SocketDataSubType subType = SocketDataSubType.None)
        {
            const string methodname = classname + ".SendDataToClient";
            logger.Entry(methodname);

            if (socketClient != null && socketClient.isAuthenticated)
            {
                if (socketClient.SocketIsConnected())
                {
                    socketClient.Send(dataType, subType, data);
                    return;
                }

                logger.Error(methodname, "Lost connection with connected socket client. Hence restarting ZALLATRA Client.");
                // Clearing socketClient makes the polling thread wait for the relaunched client to
                // authenticate instead of reusing the dead connection.
                socketClient = null;
                LaunchZALLATRAClient();

                logger.Error(methodname, "ZALLATRA Client restarted. Processing the data waiting in queue");
                WaitForConnectionAndSend(dataType, data);
                return;
            }

            logger.Error(methodname, "Client not connected. Data waiting in queue");

            WaitForConnectionAndSend(dataType, data);
        }

        /// <summary>
        /// Adds the item to the shared queue and, if no monitor is running, starts a thread that
        /// waits with no timeout for an authenticated client and then sends everything queued.
        /// </summary>
        public void WaitForConnectionAndSend(SocketDataType dataType, SocketData socketData)
        {
            const string methodname = classname + ".WaitForConnectionAndSend";
            logger.Entry(methodname);

            PendingSocketData pendingSocketData = new PendingSocketData(dataType, socketData);
            lock (connMonitoringInProgressLock)
            {
                socketDataPendingQueue.Add(pendingSocketData);
                // A monitor thread is already running and will send this item when it flushes, so
                // only the enqueue is needed.
                if (connMonitoringInProgress)
                {
                    return;
                }
                connMonitoringInProgress = true;
                new Thread(() =>
                {
                    // Polling runs outside the lock, so other callers can keep adding items while
                    // the thread waits.
                    while (true)
                    {
                        if (socketClient != null && socketClient.isAuthenticated)
                        {
                            break;
                        }
                        Thread.Sleep(200);
                    }

                    // The thread takes the same lock only while it empties the queue.
                    lock (connMonitoringInProgressLock)
                    {
                        // Client connected, now process the data in queue
                        for (int i = 0; i < socketDataPendingQueue.Count; i++)
                        {
                            PendingSocketData queuedData = socketDataPendingQueue[i];
                            // Each item is sent with the type stored in the queued item.
                            socketClient.Send(queuedData.dataType, SocketDataSubType.None, queuedData.data);
                            // Removing at i and then decrementing keeps the index at 0, so items
                            // go out in FIFO order. For example, with [A, B]: A is sent, removed,
                            // i becomes -1 then 0, and B is sent the same way.
                            socketDataPendingQueue.RemoveAt(i--);
                        }
                        // The flag is cleared inside the same lock as the flush, so a later caller
                        // either sees the flag set and relies on this thread, or sees an empty
                        // queue and starts a new thread.
                        connMonitoringInProgress = false;
                    }
                }).Start();
            }
        }

        /// <summary>
        /// Unhooking Exited first means that killing the client here does not trigger the automatic
        /// relaunch.
        /// </summary>
        public void CloseExistingZALLATRAClientProcessIfOpenned()
        {
            const string methodname = classname + ".CloseExistingZALLATRAClientProcessIfOpenned";
            logger.Entry(methodname);

            if (clientProcess != null)
            {
                clientProcess.Exited -= ZALLATRAClient_Exited;
                clientProcess = null;
            }

            // 1st try to close the exiting App using socket
            if (socketClient != null)
            {
                // The client is first asked to close over the socket; the name-based kill below
                // then covers processes that did not respond.
                socketClient.Send(SocketDataType.CloseClient, SocketDataSubType.None, null);
            }

            Process[] processes = Process.GetProcessesByName("ZALLATRAClient");
            foreach (Process existingPProcess in processes)
            {
                try
                {
                    // Only ZALLATRAClient processes whose executable lies under the packaged-app
                    // folder are killed. Reading MainModule can throw for some processes, and that
                    // exception is logged per process without stopping the loop.
                    if (existingPProcess != null && existingPProcess.MainModule?.FileName?.Contains("\\Program Files\\WindowsApps\\") == true)
                    {
                        // The stored pid is reset only when the killed process is the one recorded
                        // at launch.
                        if (existingPProcess.Id == zallatraAutomation.currentConfigAppPid)
                        {
                            zallatraAutomation.currentConfigAppPid = 0;
                        }
                        existingPProcess.Kill();
                    }
                }
                catch (Exception ex)
                {
                    logger.Exception(methodname, ex);
                }
            }
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException if delegateId is already registered, so a caller
        /// must remove an id before reusing it.
        /// </summary>
        public void AddClientDataDelegate(uint delegateId, Action<SocketDataType, SocketData> action)
        {
            const string methodname = classname + ".AddClientDataDelegate";
            logger.Entry(methodname);
            dataReceiveDelegateMap.Add(delegateId, action); 
        }

        /// <summary>
        /// Authentication notices are consumed here and are never passed to a delegate. Other
        /// messages go to the delegate registered for data.delegateId, and messages with an
        /// unregistered id are dropped without logging.
        /// </summary>
        public override void ClientDataReceived(SocketDataType dataType, SocketData data)
        {
            const string methodname = classname + ".ClientDataReceived";
            logger.Entry(methodname);

            if (dataType == SocketDataType.ConnectionAutheticationSent)
            {
                // If no launch has happened yet, the handle is still null and this call throws.
                authenticationEventHandle.Set();
                return;
            }

            Action<SocketDataType, SocketData> action;
            if (dataReceiveDelegateMap.TryGetValue(data.delegateId, out action))
            {
                action(dataType, data);
            }
        }

        public void RemoveClientDataDelegate(uint delegateId)
        {
            const string methodname = classname + ".RemoveClientDataDelegate";
            logger.Entry(methodname);

            // Removing an id that is not registered does nothing.
            dataReceiveDelegateMap.Remove(delegateId);
        }

        public bool IsAuthenticated()
        {
            // The null-conditional check returns false when no client is attached, instead of
            // throwing.
            if (socketClient?.isAuthenticated == true)
            {
                return true;
            }
            return false;
        }
    }
}
