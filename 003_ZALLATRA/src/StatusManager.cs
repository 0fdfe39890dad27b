namespace ZALLATRA
{
    /// <summary>
    /// Holds the agent's connectivity status and passes every new value to the registered
    /// observer (the status window). Status is set from any thread; the observer moves the update
    /// onto its own UI thread.
    /// </summary>
    class StatusManager
    {
        private static RPALogger logger = RPALogger.GetLogger();
        static string className = "StatusManager";

        public static StatusManager manager = new StatusManager();

        private IObserver observer;
        private ConnectivityStatus status = ConnectivityStatus.Connecting;

        /// <summary>
        /// Reason shown under the Disconnected status; empty when there is none.
        /// </summary>
        public string DisconnectionMessage { get; set; } = "";

        public ConnectivityStatus Status
        {
            get
            {
                return status;
            }
            set
            {
                string methodName = className + ".Status";
                logger.Info(methodName, "Connectivity status: " + value);
                status = value;
                observer?.StatusChanged(value);
            }
        }

        public void Register(IObserver statusObserver)
        {
            string methodName = className + ".Register";
            logger.Entry(methodName);
            observer = statusObserver;
        }
    }
}
