/*
 * Contract for a desktop trigger watcher: StartObserving and StopObserving bracket the watching,
 * while the trigger data, debug alert elements and output are exposed.
 */
using System;
using System.Collections.Generic;

namespace ZALLATRA
{
    interface IDesktopTriggerObserver
    {
        TriggerData TriggerData { get; }
        List<RTFElement> DebugAlertRTFElements { get; }
        Object output { get; }

        void StartObserving();

        void StopObserving();

    }
}
