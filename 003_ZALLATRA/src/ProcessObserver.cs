/*
 * Watches WMI for the creation and deletion of processes with the configured name and reports them
 * to DesktopTriggerController in batches. The constructor builds the WQL query, the watcher and a
 * quiet-period timer; StartObserving and StopObserving start and stop the WMI subscription.
 * ProcessEventArrived adds at most one started and one stopped entry per batch, and each new entry
 * restarts the timer. When the timer fires, SendOutputData reports and clears the list, all under
 * _outputLock.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Timers;

namespace ZALLATRA
{
    public class ProcessObserver : IProcessObserver, IDesktopTriggerObserver
    {
        private static string className = "ProcessObserver";
        private static RPALogger logger = RPALogger.GetLogger();
        private TriggerData _triggerData;
        public string ProcessName
        {
            get
            {
                return _triggerData.process.process_key;
            }
        }
        public bool ListenStart
        {
            get
            {
                return _triggerData.process.process_init.start;
            }
        }
        public bool ListenClose
        {
            get
            {
                return _triggerData.process.process_init.stop;
            }
        }
        private ManagementEventWatcher _watcher;
        public TriggerData TriggerData
        {
            get
            {
                return _triggerData;
            }     
        }
        private List<RTFElement> _debugAlertRTFElements = new List<RTFElement>();
        public List<RTFElement> DebugAlertRTFElements
        {
            get
            {
                return _debugAlertRTFElements;
            }
        }

        /// <summary>
        /// Quiet period in milliseconds after the last new entry; debug mode shortens it to 500.
        /// </summary>
        Timer timer = new Timer(3000);

        public object output {
            get { return _output; }
        }
        /// <summary>
        /// Public, and returned live by output; it is cleared right after TriggerInitiated returns.
        /// </summary>
        public List<ProcessOutput> _output = new List<ProcessOutput>();
        private readonly object _outputLock = new object();

        public ProcessObserver(TriggerData data)
        {
            if (data.process == null) { throw new InvalidServerContractException("Process trigger data is empty"); }
            _triggerData = data;

            // Escapes backslashes and single quotes for the quoted WQL literal, so a'b.exe becomes
            // a\'b.exe; a null name becomes an empty one.
            var escapedName = (ProcessName ?? "").Replace("\\", "\\\\").Replace("'", "\\'");
            // __InstanceOperationEvent covers creation, deletion and modification of the process
            // instance, and WITHIN 1 has WMI poll every second; ProcessEventArrived ignores
            // modification events.
            var query = @"SELECT * FROM __InstanceOperationEvent " +
                "WITHIN 1 " + 
                "WHERE TargetInstance ISA 'Win32_Process' AND (TargetInstance.Name = '" +
                escapedName + "' OR TargetInstance.Name LIKE '" + escapedName + "[%]')";
            // WMI events exist on Windows only; elsewhere the watcher is not built at all, so no
            // half-built one is left for the finalizer.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                throw new PlatformNotSupportedException("Process triggers need WMI, which is available on Windows only");
            }
            _watcher = new ManagementEventWatcher(query);
            // EventArrived is raised on a WMI thread, so ProcessEventArrived and the timer share
            // _output through _outputLock.
            _watcher.EventArrived += ProcessEventArrived;
            this.timer.Elapsed += (object timer, ElapsedEventArgs ev) =>
            {
                SendOutputData();
            };
            if (data.is_debug)
            {
                timer.Interval = 500;
                _debugAlertRTFElements.Add(new RTFElement() { Text = "Agent is waiting for the windows process " });
                _debugAlertRTFElements.Add(new RTFElement() { Text = ProcessName, IsBold = true });
                if (ListenStart && ListenClose)
                {
                    _debugAlertRTFElements.Add(new RTFElement() { Text = " to be" });
                    _debugAlertRTFElements.Add(new RTFElement() { Text = " started", IsBold = true });
                    _debugAlertRTFElements.Add(new RTFElement() { Text = " or", IsBold = false });
                    _debugAlertRTFElements.Add(new RTFElement() { Text = " stopped", IsBold = true });
                } else if (ListenStart)
                {
                    _debugAlertRTFElements.Add(new RTFElement() { Text = " to be" });
                    _debugAlertRTFElements.Add(new RTFElement() { Text = " started", IsBold = true });
                }
                else
                {
                    // Reached whenever ListenStart is false.
                    _debugAlertRTFElements.Add(new RTFElement() { Text = " to be" });
                    _debugAlertRTFElements.Add(new RTFElement() { Text = " stopped", IsBold = true });
                }
            }
        }

        private void SendOutputData()
        {
            lock (_outputLock)
            {
                // Stopping the auto-repeating timer keeps it from firing again every interval.
                // Because the lock is held, an event arriving meanwhile waits and then starts a
                // new batch.
                timer.Stop();
                DesktopTriggerController.Controller.TriggerInitiated(this);
                _output.Clear();
            }
        }
        
        public void StartObserving()
        {
            logger.Entry(className + ".StartObserving");
            _watcher.Start();
        }

        private void ProcessEventArrived(object sender, EventArrivedEventArgs e)
        {
            // The event class name tells creation from deletion; other operation events, such as
            // modification, match neither branch and are dropped.
            string eventType = e.NewEvent.ClassPath.ClassName;
            if (eventType == "__InstanceCreationEvent")
            {
                logger.Info(className, "ProcessEventArrived: " + ProcessName + " Started");
                if (ListenStart) { addAndStartTimer(started: true); }
            } else if (eventType == "__InstanceDeletionEvent")
            {
                logger.Info(className, "ProcessEventArrived: " + ProcessName + " Stop");
                if (ListenClose) { addAndStartTimer(stopped: true); }
            }
        }

        public void StopObserving()
        {
            logger.Entry(className + ".StopObserving");
            // Stops only the WMI subscription; a running timer can still report the pending list.
            _watcher.Stop();
        }

        // Combining multiple events, if arrived at different times
        private void addAndStartTimer(bool started = false, bool stopped = false)
        {
            lock (_outputLock)
            {
                var existing = _output.FindAll((item) => {
                    return item.started == started && item.stopped == stopped;
                });
                if (existing.Count > 0) { return; }
                _output.Add(new ProcessOutput()
                {
                    started = started,
                    stopped = stopped,
                });
                timer.Stop();
                timer.Start();
            }
        }
    }
}
