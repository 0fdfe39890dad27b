/*
 * Wraps one WebSocketSharp client for the DMS link: Connect opens it behind a 60-second wait, a
 * ping thread checks it every 15 seconds, and the OnMessage and OnClose handlers pass their work
 * to separate threads. Failures are not retried here; a connect timeout, a ping timeout or a close
 * the agent did not make each call the WebSharpDMSConnector singleton, which closes this wrapper
 * and builds a new one. The closedByAgent and shutDownPing flags stop the ping thread and tell an
 * agent close from a server close.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Timers;
using WebSocketSharp;
using WebSocketSharp.Net;

namespace ZALLATRA
{
    /// <summary>
    /// <c>WebSharp WebSocket Connector</c> represents the methods to handle WebSharpWebSocket Connections.
    /// </summary>
    class WebSharpWebSocketConnector
    {
        /// <summary>
        /// Created on the first Connect and set to null by Close; the owner makes a new wrapper for
        /// each connect.
        /// </summary>
        private WebSocket webSocket;
        private readonly string className = "WebSharpWebSocketConnector";

        /// <summary>
        /// Instance of <c>RPALogger</c> for logging.
        /// </summary>
        private readonly RPALogger Logger = RPALogger.GetLogger();

        /// <summary>
        /// Unique value of the connected websocket
        /// </summary>
        public long webSocketId = NativeUtils.GetTickCount();

        /// <summary>
        /// Indicates if the DMS is closed by Agent
        /// </summary>
        public bool closedByAgent = false;

        /// <summary>
        /// Indicates if the ping is closed by Agent
        /// </summary>
        public bool shutDownPing = false;

        /// <summary>
        /// Captured at construction; every recovery path in this class goes through it.
        /// </summary>
        private WebSharpDMSConnector dMSConnector = WebSharpDMSConnector.GetInstance();

/// <summary>
        /// <c>Connect</c> Connects to the websharp websocket 'uri'
        /// </summary>
        public bool Connect(String uri)
        {
            string loggername = className + "." + "Connect";
            Logger.Entry(loggername);

            try
            {
                // Marks the status as Connecting and clears the DMS sequence collection before
                // each attempt, the same clearing Close does, so sequence state does not carry
                // over between links.
                StatusManager.manager.Status = ConnectivityStatus.Connecting;
                ZALLATRAAutomation.GetInstance().ClearDMSSequenceCollection();
                // The socket and its handlers are created once per wrapper; a second Connect on
                // the same wrapper reuses them and adds no duplicate handlers.
                if (webSocket == null)
                {
                    webSocket = new WebSocket(uri);
                    Configure(webSocket);
                }
                // The rest works on this reference: Close may clear the field meanwhile.
                WebSocket socket = webSocket;
                
                // An empty ZALLATRAAutomation.cluster sends no x-cluster cookie.
                if (ZALLATRAAutomation.cluster.Length > 0)
                {
                    Logger.Info(loggername, "Cluster info is available");
                    socket.SetCookie(new Cookie("x-cluster", ZALLATRAAutomation.cluster));
                }
                
                ProxyDetails.GetInstance().SetProxyInWebsocket(socket);
                // Bounds how long the library waits for responses such as ping replies on this
                // socket.
                socket.WaitTime = TimeSpan.FromSeconds(60);
                // Looked up before the thread starts and used only in the success log.
                var ip = RPAUtils.GetLocalIPv4And6();
                // The blocking library Connect runs on a helper thread so this method can stop
                // waiting after 60 seconds.
                Thread connectionThread = new Thread(() =>
                {
                    // A throw here would end the process; it is logged, and the monitor timer
                    // reconnects a link that is down.
                    try
                    {
                        socket.Connect();
                        Logger.Info(loggername, string.Format("Connected to DMS server with websocket client Id : {0}, Ip Address : {1}", webSocketId, ip));
                    }
                    catch (Exception e)
                    {
                        Logger.Exception(loggername, e);
                    }
                });
                connectionThread.Start();
                // After 60 seconds without the helper finishing, the reconnect is started on
                // another thread; it waits for the owner's lockObj, so it proceeds once the
                // caller's locked section ends, and the helper thread is left running.
                if (!connectionThread.Join(60 * 1000))
                {
                    Thread disconnectionThread = new Thread(() =>
                    {
                        Logger.Info(loggername, string.Format("Websocket Connect API not returned after a minute. It's Id : {0}. Hence reconnecting DMS with new session.", webSocketId));
                        dMSConnector.ReconnectDMSWithNewSession(null, 0);
                    });
                    disconnectionThread.Start();
                }
            }
            catch (Exception e)
            {
                Logger.Exception(loggername, e);
            }

            // Returns true on every path, including a timeout or an exception; success shows only
            // in the log and in IsConnected.
            return true;
        }

        private void StartPingThread()
        {
            string loggername = className + "." + "StartPingThread";
            Logger.Entry(loggername);
            // Each StartPing call starts one such thread; it ends when the socket stops counting
            // as connected or shutDownPing is set.
            Thread PingThread = new Thread(() =>
            {
                string pingthreadid = String.Format("{0}", Thread.CurrentThread.ManagedThreadId);
                Logger.Info(loggername, string.Format("Ping thread started for websocket client id {0} and ping threadId: ", webSocketId) + pingthreadid);
                int pingcounter = 0;
                // Restarting the owner's timers puts the scheduled same-session reconnect 25
                // minutes away from each fresh ping thread.
                dMSConnector.ResetDMSTimer();
                bool pingfailed = false;
                uint StartTick = 0;
                bool inFirstEntry = true;
                while (IsConnected() && !shutDownPing)
                {
                    // The first failure opens a window and later failures retry each second; a
                    // success resets it and waits 15 seconds. For failures from tick T lasting
                    // past T+35000 the loop breaks with pingfailed set, while a success at T+20000
                    // means the next failure opens a new window.
                    if(!Ping())
                    {
                        if (inFirstEntry)
                        {
                            Logger.Error(loggername, string.Format("Ping failed for websocket client id {0} and ping threadId: ", webSocketId) + pingthreadid);
                            StartTick = NativeUtils.GetTickCount();
                            inFirstEntry = false;
                        }
                        if (ExtensionClass.IsTimeDiffGreaterThan(StartTick, 35000))
                        {
                            Logger.Error(loggername, string.Format("Ping failed and timeout for 35 Sec for websocket client id {0} and ping threadId: ", webSocketId) + pingthreadid);
                            pingfailed = true;
                            break;
                        }
                        else
                        {
                            Thread.Sleep(1000);
                        }
                    }
                    else
                    {
                        inFirstEntry = true;
                        Thread.Sleep(15 * 1000); // Sleep for 15 seconds
                        pingcounter = pingcounter + 1;
                    }
                }
                // Only a ping timeout reconnects here; a loop ended by shutDownPing or by the
                // socket leaving Open and Closing leaves recovery to OnClose and the owner's
                // watchdog.
                if (pingfailed && !shutDownPing)
                {
                    Logger.Info(loggername, string.Format("Ping timeout for websocket client id {0} ping threadId:{1} hence reconnecting DMS", webSocketId, pingthreadid));
                    dMSConnector.ReconnectDMSWithNewSession(null, 0);
                }
                Logger.Info(loggername, string.Format("Ping thread stopped for wesocket client id: {0} and ping threadId: ", webSocketId) + pingthreadid + " No. of successful Ping-Pong: " + pingcounter);
            });

            PingThread.Start();
        }

        /// <summary>
        /// <c>StartPing</c> Start Calling the Ping method.
        /// </summary>
        public void StartPing()
        {
            string loggername = className + "." + "StartPing";
            Logger.Entry(loggername);
            StartPingThread();
        }

        /// <summary>
        /// <c>Configure</c> Configures the websocket connection and response
        /// </summary>
        private void Configure(WebSocket wsclient)
        {
            // Each received message is logged and handed to its own thread, so the library's
            // receive callback returns at once and messages may be processed concurrently and out
            // of order.
            wsclient.OnMessage += (sender, e) =>
            {
                var json = e.Data;
                string loggername = className + "." + "OnMessage";
                Logger.Info(loggername, string.Format("DMS message received for websocket client Id: {0} and dms msg length: ", webSocketId) + json.Length);
                Logger.Debug(loggername, "DMS Message Received : " + json);
                
                Thread dataProcessingThread = new Thread(() =>
                {
                    ZALLATRAAutomation.GetInstance().ProcessDMSMessage(json);
                });

                dataProcessingThread.Start();
            };

            // Sets shutDownPing so the ping loop exits at its next check, then waits 2 seconds
            // before deciding whether to reconnect.
            wsclient.OnClose += (sender, e) =>
            {
                string loggername = className + "." + "OnClose";
                Logger.Info(loggername, "Connection closed for websocket client Id : " + webSocketId + " Reason : " + e.Reason + " and response code : " + e.Code + " closedByAgent:" + closedByAgent);
                shutDownPing = true;
                Thread.Sleep(2000); // just a wait to let the ping thread to stop

                // A close made by the agent ends here; any other close waits 6 seconds, then
                // reconnects with a new session unless GetMType returns -5, -11 or -1, in which
                // case it starts the owner's monitor instead.
                if (!closedByAgent)
                {
                    Thread DMSReconnectionThread = new Thread(() =>
                    {
                        Thread.Sleep(6000);
                        int MTypeValue = ZALLATRAAutomation.GetInstance().GetMType();
                        if (MTypeValue != -5 && MTypeValue != -11 && MTypeValue != -1)
                        {
                            dMSConnector.ReconnectDMSWithNewSession(null, 0);
                        }
                        else
                        {
                            dMSConnector.MonitorAndReconnectDMSIfNeeded();
                        }
                    });
                    DMSReconnectionThread.Start();
                }
            };
        }

        /// <summary>
        /// <c>IsConnected</c> returns if the websocket is connected.
        /// </summary>
        public bool IsConnected()
        {
            // Closing still counts as connected, so the ping loop and Send continue during a close
            // handshake; a null socket or any other state does not.
            return (webSocket != null && (webSocket.ReadyState == WebSocketState.Open || webSocket.ReadyState == WebSocketState.Closing));
        }

/// <summary>
        /// IsClosedByAgent method will check if DMS is closed by agent or Server.
        /// </summary>
        public bool IsClosedByAgent()
        {
            return closedByAgent;
        }

        /// <summary>
        /// <c>Ping</c> sends Ping frame
        /// </summary>
        private bool Ping()
        {
            string loggername = className + "." + "Ping";
            try
            {
                // Sends a ping carrying "-" and returns the library's result; an exception,
                // including one from a null socket after Close, is logged and reported as a failed
                // ping.
                return webSocket.Ping("-");
            }
            catch (Exception e)
            {
                Logger.Exception(loggername, e);
                return false;
            }
        }

        /// <summary>
        /// <c>Send</c> sends the message in the websocket.
        /// </summary>
        public void Send(String message)
        {
            string loggername = className + "." + "Send";
            Logger.Info(loggername, "DMS Message:" + message);
            // When the socket does not count as connected, the message is only logged and dropped;
            // otherwise its UTF-8 bytes are sent asynchronously and the outcome goes to
            // IsSendSuccessful.
            if (IsConnected())
            {
                var bytes = Encoding.UTF8.GetBytes(message);
                webSocket.SendAsync(bytes, IsSendSuccessful);
            }
            else
            {
                Logger.Info(loggername, string.Format("DMS connection is not established for websocket client Id: {0}", webSocketId));
            }
        }

        /// <summary>
        /// <c>Send</c> Sends a file over the websocket.
        /// </summary>
        public void Send(FileInfo file)
        {
            // Hands the file straight to SendAsync with the same completion callback, without the
            // connection check the string overload makes.
            webSocket.SendAsync(file, IsSendSuccessful);
        }

        /// <summary>
        /// <c>Close</c> closes the websocket connection
        /// </summary>
        public void Close()
        {
            string loggername = className + "." + "Close";
            Logger.Entry(loggername);
            // Clears the sequence collection even when the socket is already gone; the remaining
            // steps run only for a live socket.
            ZALLATRAAutomation.GetInstance().ClearDMSSequenceCollection();
            if (webSocket != null)
            {
                // CloseAsync returns at once; closedByAgent is set right after so OnClose, when it
                // fires, skips automatic reconnect, and nulling the field makes IsConnected false
                // immediately.
                webSocket.CloseAsync();
                closedByAgent = true;
                webSocket = null;
                shutDownPing = true;
            }
        }

        /// <summary>
        /// Method describing if the message send is successful.
        /// </summary>
        private void IsSendSuccessful(bool iscompleted)
        {
            string loggername = className + "." + "IsSendSuccessful";
            // Only logs the outcome; a failed send is not retried.
            if (iscompleted)
            {
                Logger.Info(loggername, "Message sent Successfully");
            }
            else
            {
                Logger.Info(loggername, "Message sent Failed");
            }
        }
    }
}// No I18N
