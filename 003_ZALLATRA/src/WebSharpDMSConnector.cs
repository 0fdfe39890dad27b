/*
 * Keeps one process-wide DMS websocket link alive through WebSharpWebSocketConnector, assigning a
 * new wrapper on every connect. A first connect puts the product code, device id and agent key in
 * the URL. ConnectDMSWithSameSession instead reuses the sid and uid stored by SetSidAndUid, and
 * ReconnectDMSWithNewSession closes the link and redoes the first kind from the stored config. Two
 * repeating timers drive recovery: a 25-minute one closes and reconnects with the same session,
 * and a 5-minute one starts a monitor thread when the link is down or pinging has not started.
 * Connects, sends and ping start are serialized on lockObj.
 */
using System;
using System.Timers;
using System.Threading;
using System.Threading.Tasks;
using WebSocketSharp;

namespace ZALLATRA
{
    /// <summary>
    /// <c>WebSharp DMS Connector</c> represents the methods to handle DMS Websocket Connection.
    /// </summary>
    class WebSharpDMSConnector
    {
        private readonly string className = "WebSharpDMSConnector";
        private readonly RPALogger logger = RPALogger.GetLogger();
        /// <summary>
        /// Guards the swap and use of webSharpWebSocketConn across the connect thread, SendData,
        /// StartPing, reconnects and the monitor loop; EstablishNewDMSConnection takes no lock
        /// itself, so its callers hold this one.
        /// </summary>
        private object lockObj = new object();
        /// <summary>
        /// Set lazily by GetInstance; the timer handlers and the monitor thread reach the live
        /// connection through this field.
        /// </summary>
        private static WebSharpDMSConnector dmsConnector;
        /// <summary>
        /// Null before the first connect and after CloseDMS; each connect assigns a new instance.
        /// </summary>
        private WebSharpWebSocketConnector webSharpWebSocketConn;
        /// <summary>
        /// Session values used only by ConnectDMSWithSameSession; they start empty and SetSidAndUid
        /// never sets them to null, so IsSidOrUidEmpty can read Length directly.
        /// </summary>
        String uid = String.Empty;
        String sid = String.Empty;
        /// <summary>
        /// Fires every 25 minutes (25 * 60 * 1000 = 1,500,000 ms) once started; in this class only
        /// ResetDMSTimer starts it and CloseDMS stops it.
        /// </summary>
        private System.Timers.Timer dmsReconnectTimer;
        /// <summary>
        /// Five-minute watchdog, started after each connect attempt and restarted by ResetDMSTimer;
        /// unlike the reconnect timer, CloseDMS leaves it running.
        /// </summary>
        public System.Timers.Timer dmsConnectionEnsureTimer;
        /// <summary>
        /// Set once StartPing reaches a live wrapper and cleared by CloseDMS; the watchdog and the
        /// monitor loop treat a connected socket without pings as unhealthy.
        /// </summary>
        bool pingStarted = false;

        /// <summary>
        /// Private constructor to enforce singleton pattern
        /// </summary>
        private WebSharpDMSConnector() {
            dmsReconnectTimer = new System.Timers.Timer
            {
                Interval = 25 * 60 * 1000
            };
            this.dmsReconnectTimer.Elapsed += delegate (System.Object obj, ElapsedEventArgs sender)
            {
                // Runs on a worker task because the close-and-reconnect sequence can block for up
                // to a minute inside Connect.
                Task.Factory.StartNew(() =>
                {
                    logger.Info("DmsReconnectScheduler", string.Format("DMS reconnect scheduler elapsed 25 mins for websocket client Id: {0}.", webSharpWebSocketConn?.webSocketId), false);
                    // The batch wait time and restrictConnectionMessage are set before CloseDMS,
                    // and the new link reuses sid and uid, so the existing session is kept rather
                    // than registered again.
                    ZALLATRAAutomation.GetInstance().commandInProgress?.ResetNextBatchWaitTime();
                    ZALLATRAAutomation.GetInstance().zallatraInst.restrictConnectionMessage = true;
                    CloseDMS();
                    ConnectDMSWithSameSession();
                });
            };

            dmsConnectionEnsureTimer = new System.Timers.Timer
            {
                Interval = 5 * 60 * 1000
            };
            this.dmsConnectionEnsureTimer.Elapsed += delegate (System.Object obj, ElapsedEventArgs sender)
            {
                Task.Factory.StartNew(() =>
                {
                    // Healthy means the socket is open, not closed by the agent, and its ping
                    // thread was started; anything else gives the monitor thread its window to
                    // recover before it forces a new session.
                    if (!dmsConnector.IsConnected() || !pingStarted)
                    {
                        MonitorAndReconnectDMSIfNeeded();
                    }
                });
            };
        }

        /// <summary>
        /// ResetDMSTimer method will reset the timers to avoid scheduled reconnection if agent is connected.
        /// </summary>
        public void ResetDMSTimer()
        {
            string loggerFunctionName = className + "." + "ResetDMSTimer";
            logger.Entry(loggerFunctionName);
            // Stop followed by Start restarts each countdown from its full interval, so a fresh
            // ping thread, which calls this, pushes the next scheduled reconnect 25 minutes out
            // and the next watchdog check 5 minutes out.
            dmsReconnectTimer?.Stop();
            dmsReconnectTimer?.Start();
            dmsConnectionEnsureTimer?.Stop();
            dmsConnectionEnsureTimer?.Start();
        }

        /// <summary>
        /// GetInstance method to retrieve the singleton instance DMS Connector.
        /// </summary>
        public static WebSharpDMSConnector GetInstance()
        {
            // Creates the instance on the first call; later calls return the same object, which
            // each WebSharpWebSocketConnector also captures in a field.
            if (dmsConnector == null)
            {
                dmsConnector = new WebSharpDMSConnector();
            }

            return dmsConnector;
        }

        /// <summary>
        /// EstablishNewDMSConnection method to Establish the DMS websocket Connection.
        /// </summary>
        private void EstablishNewDMSConnection(String dmsServerURL, String productCode, String deviceId, String agentKey)
        {
            string loggername = className + "." + "EstablishNewDMSConnection";
            logger.Entry(loggername);

            // A null or empty value in any of the three registration fields ends the attempt
            // without touching the current link or starting the watchdog.
            if (productCode == null || productCode.Length == 0 ||
                deviceId == null || deviceId.Length == 0 ||
                agentKey == null || agentKey.Length == 0)
            {
                logger.Info(loggername, "DMS will not be connected as agent is not registered properly.");
                return;
            }

            // Also returns early when a link is already up or connections are restricted.
            if (!IsAllowedForDMSConnection())
            {
                return;
            }

            webSharpWebSocketConn = new WebSharpWebSocketConnector();
            // The raw values go only into the URL passed to Connect; the logged copy below has
            // each one passed through cryptUtilDynamic.encrypt.
            String connectUri = dmsServerURL + "?prd=" + productCode + "&zuid=" + deviceId + "&key=" + agentKey + "&config=16";
            logger.Info(loggername, "Connect URL " + dmsServerURL + "?prd=" + ZALLATRAAutomation.cryptUtilDynamic.encrypt(productCode) + "&zuid=" + ZALLATRAAutomation.cryptUtilDynamic.encrypt(deviceId) + "&key=" + ZALLATRAAutomation.cryptUtilDynamic.encrypt(agentKey) + "&config=16");
            // Connect waits up to 60 seconds for the handshake, so the watchdog starts only after
            // that wait, whether or not the socket opened.
            webSharpWebSocketConn.Connect(connectUri);
            StartTheDMSMonitorTimer();
        }

        /// <summary>
        /// CreateNewDMSConnection method to invoke the thread to Establish the DMS websocket Connection.
        /// </summary>
        public void CreateNewDMSConnection(String dmsServerURL, String productCode, String deviceId, String agentKey)
        {
            string loggername = className + "." + "CreateNewDMSConnection";
            logger.Entry(loggername);

            // The blocking connect runs on its own thread so the caller returns at once; the lock
            // keeps it from interleaving with sends, ping start or another reconnect.
            Thread dmsConnectionThread = new Thread(() => {
                lock (lockObj)
                {
                    EstablishNewDMSConnection(dmsServerURL, productCode, deviceId, agentKey);
                }
            });
            dmsConnectionThread.Start();
        }

        /// <summary>
        /// IsAllowedForDMSConnection method will check if DMS connection is already there or agent has lower version than the minimum version supported.
        /// If yes, it will return false else it will return true.
        /// </summary>
        private bool IsAllowedForDMSConnection()
        {
            string loggername = className + "." + "IsAllowedForDMSConnection";
            // An open link normally blocks another connection, but when GetMType returns -11 or -1
            // that check is passed over and a new connection may replace the open one.
            int MTypeValue = ZALLATRAAutomation.GetInstance().GetMType();
            // For When DMS is already connected
            if (IsConnected() && MTypeValue != -11 && MTypeValue != -1)
            {
                logger.Info(loggername, string.Format("DMS connection is already established for websocket client Id: {0}.", webSharpWebSocketConn?.webSocketId));
                return false;
            }
            else if (ZALLATRAAutomation.restrictConnection)
            {
                // For whom Agent has lower version than min version and blocked
                ZTrayApplicationContext.appContext.RedefineMenus();
                // Chooses only the log text: a stored lastMigrationFailed of "true" selects the
                // migration message, and a missing value counts as false through ?? false; either
                // way the menus are redefined and the connection is refused.
                if (RPASettings.GetValueWithOutDecrypt("lastMigrationFailed", true)?.Equals("true") ?? false)
                {
                    logger.Info(loggername, string.Format("DMS will not be connected due to unsuccessful migration for websocket client Id: {0}.", webSharpWebSocketConn?.webSocketId));
                }
                else
                {
                    logger.Info(loggername, string.Format("DMS will not be connected as agent has lesser version than the min version supported for websocket client Id: {0}.", webSharpWebSocketConn?.webSocketId));
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// SendData method to send the data in DMS.
        /// <para>Throws: Any Exception.</para>
        /// </summary>
        public void SendData(String json)
        {
            string loggername = className + "." + "SendData";
            logger.Entry(loggername);
            try
            {
                lock (lockObj)
                {
                    // Sending inside the lock keeps a concurrent reconnect from swapping the
                    // wrapper between the null check and Send; an exception from Send is logged
                    // here and not passed to the caller.
                    if (webSharpWebSocketConn != null)
                    {
                        webSharpWebSocketConn.Send(json);
                    }
                    else
                    {
                        logger.Info(loggername, "Failed to send DMS message because the websocket client is no longer available.");
                    }
                }
            }
            catch (Exception e)
            {
                logger.Exception(loggername, e);
            }
        }

        ///<summary>
        ///Closes the DMS if necessary.
        ///</summary>
        public void CloseDMS()
        {
            string loggername = className + "." + "CloseDMS";
            logger.Entry(loggername);
            if (webSharpWebSocketConn != null)
            {
                // closedByAgent is set before Close so the wrapper's OnClose handler skips its own
                // automatic reconnect; nulling the field then makes IsConnected false at once.
                webSharpWebSocketConn.closedByAgent = true;
                webSharpWebSocketConn.Close();
                pingStarted = false;
                logger.Info(loggername, string.Format("DMS connection is closed by agent for websocket client Id: {0}", webSharpWebSocketConn?.webSocketId));
                webSharpWebSocketConn = null;
            }
            // With the 25-minute timer stopped, a closed link gets no scheduled same-session
            // reconnect until a new ping thread calls ResetDMSTimer.
            this.dmsReconnectTimer?.Stop();
        }

        ///<summary>
        ///Starts the ping thread if necessary.
        ///</summary>
        public void StartPing()
        {
            string loggername = className + "." + "StartPing";
            logger.Entry(loggername);
            try
            {
                lock (lockObj)
                {
                    // Without a live wrapper nothing starts and pingStarted stays false, so the
                    // watchdog will treat the link as unhealthy.
                    if (webSharpWebSocketConn != null)
                    {
                        webSharpWebSocketConn.StartPing();
                        pingStarted = true;
                    }
                }
            }
            catch (Exception e)
            {
                logger.Exception(loggername, e);
            }
        }

        ///<summary>
        ///Check if DMS Websocket connection is active 
        ///</summary>
        public bool IsConnected()
        {
            // True only while a wrapper exists, its socket is Open or Closing, and the agent has
            // not closed it.
            return (webSharpWebSocketConn != null && webSharpWebSocketConn.IsConnected() && !webSharpWebSocketConn.IsClosedByAgent());
        }

        /// <summary>
        /// Closes the link and builds a new one from the stored config, holding the lock through
        /// the close, the optional wait and the connect of up to 60 seconds, so sends and ping
        /// start wait meanwhile.
        /// </summary>
        public void ReconnectDMSWithNewSession(string dmsurl, int timeout)
        {
            string loggername = className + "." + "ReconnectDMSWithNewSession";
            logger.Entry(loggername);
            lock (lockObj)
            {
                CloseDMS();
                // timeout is a delay in milliseconds before reconnecting; zero or a negative value
                // skips it.
                if (timeout > 0)
                {
                    Thread.Sleep(timeout);
                }

                RPA_Config config = ZALLATRAAutomation.GetInstance().GetRPAConfig();
                // A null or empty URL falls back to config.dms_url; the product code, device id
                // and agent key always come from config.
                if (dmsurl == null || dmsurl.Length == 0)// No I18N
                {
                    dmsurl = config.dms_url;
                }
                EstablishNewDMSConnection(dmsurl, config.prd, config.deviceId, config.agentKey);
            }
        }

        private void StartTheDMSMonitorTimer()
        {
            string loggername = className + "." + "StartTheDMSMonitorTimer";
            logger.Entry(loggername);
            dmsConnectionEnsureTimer.Start();
        }

        public void MonitorAndReconnectDMSIfNeeded()
        {
            string loggername = className + "." + "MonitorAndReconnectDMSIfNeeded";
            logger.Entry(loggername);
            // With connections restricted, both timers are stopped and no monitor thread starts,
            // so recovery stays off until the timers are started again.
            if (ZALLATRAAutomation.restrictConnection)
            {
                dmsConnectionEnsureTimer.Stop();
                dmsReconnectTimer.Stop();
                logger.Info(loggername, string.Format("DMS connection is restricted for websocket client Id: {0}. Hence terminating the reconnection monitor process.", webSharpWebSocketConn?.webSocketId));
                return;
            }
            // Polls once a second under the lock and exits quietly as soon as the link is
            // connected and pinging; if ExtensionClass.IsTimeDiffNotGreaterThan stops holding for
            // 300000 ticks from startTick first, it forces a reconnect with a new session.
            Thread DMSMonitorThread = new Thread(() =>
            {
                long fortyMilliSecInWindows = 300000;
                uint startTick = NativeUtils.GetTickCount();
                while (ExtensionClass.IsTimeDiffNotGreaterThan(startTick, (uint)fortyMilliSecInWindows))
                {
                    Thread.Sleep(1000);
                    lock (lockObj)
                    {
                        if (dmsConnector.IsConnected() && pingStarted)
                        {
                            return;
                        }
                    }
                }
                // Reached only when the window ran out without a healthy link; passing null makes
                // the reconnect use the config URL.
                logger.Info(loggername, string.Format("DMS connection is not established for websocket client id: {0} due to some internal server error. Hence reconnecting DMS.", webSharpWebSocketConn?.webSocketId));
                dmsConnector.ReconnectDMSWithNewSession(null, 0);
            });
            DMSMonitorThread.Start();
        }

        /// <summary>
        /// ConnectDMSWithSameSession method will start the DMS websocket connection with the same session.
        /// </summary>
        public void ConnectDMSWithSameSession()
        {
            string loggername = className + "." + "ConnectDMSWithSameSession";
            logger.Entry(loggername);
            try
            {
                // Read before taking the lock; the URL and agent key come from config, the session
                // parts from sid and uid, which are still empty if SetSidAndUid never ran.
                RPA_Config config = ZALLATRAAutomation.GetInstance().GetRPAConfig();

                lock (lockObj)
                {
                    if (!IsAllowedForDMSConnection())
                    {
                        logger.Info(loggername, "DMS connection is not allowed");
                        return;
                    }

                    webSharpWebSocketConn = new WebSharpWebSocketConnector();
                    String connectUri = config.dms_url + "?i=" + sid + "&c=" + uid + "&key=" + config.agentKey;
                    logger.Info(loggername, "connectUrl:" + config.dms_url + "?i=" + ZALLATRAAutomation.cryptUtilDynamic.encrypt(sid) + "&c=" + ZALLATRAAutomation.cryptUtilDynamic.encrypt(uid) + "&key=" + ZALLATRAAutomation.cryptUtilDynamic.encrypt(config.agentKey));
                    webSharpWebSocketConn.Connect(connectUri);
                    StartTheDMSMonitorTimer();
                }
            }
            catch (Exception e)
            {
                logger.Exception(loggername, e);
            }
        }

        /// <summary>
        /// SetSidAndUid method sets the newly obtained Sid and Uid.
        /// </summary>
        public void SetSidAndUid(String sid, String uid)
        {
            // A null argument leaves that stored value as it was, so one part can be updated
            // alone: SetSidAndUid("a", null) sets sid to "a" and keeps the previous uid.
            if (sid != null)
            {
                this.sid = sid;
            }
            if (uid != null)
            {
                this.uid = uid;
            }
        }

        /// <summary>
        /// IsSidOrUidEmpty method will check if sid or/and uid is not set.
        /// </summary>
        public bool IsSidOrUidEmpty()
        {
            string loggername = className + "." + "IsSidOrUidEmpty";
            logger.Entry(loggername);
            // Either part with zero length gives true; for sid "a" and uid "" the result is true.
            if (sid.Length == 0 || uid.Length == 0)
            {
                return true; // Returning true if any of the Sid or Uid is not set
            }

            return false;
        }
    }
}// No I18N
