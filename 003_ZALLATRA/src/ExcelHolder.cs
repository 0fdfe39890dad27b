/*
 * Holds an Excel application and workbook and, once marked as the config holder, runs a one-shot
 * five-minute idle timer that reports this holder to the automation singleton when it fires.
 * Reading either property counts as use and restarts the countdown.
 */
using System.Timers;
using Microsoft.Office.Interop.Excel;
using Workbook = Microsoft.Office.Interop.Excel.Workbook;

namespace ZALLATRA
{
    internal class ExcelHolder
    {
        private Application _application;
        private Workbook _workbook;

        public Application application {
            get {
                // Restarts the idle countdown before handing out the instance.
                this.resetTimerIfNeeded();
                return _application;
            }
            set {
                _application = value;
            }
        }

        public Workbook workbook {
            get {
                this.resetTimerIfNeeded();
                return _workbook;
            }
            set {
                _workbook = value;
            }
        }

        private bool _isConfigHolder = false;
        public bool isConfigHolder {
            get {
                return _isConfigHolder;
            }
            set {
                _isConfigHolder = value;
                if(value) {
                    // A running timer is just restarted; otherwise (none yet, or one that already
                    // fired) a fresh timer is created.
                    if(excelAppIdleTimer?.Enabled ?? false) {
                        this.resetTimerIfNeeded();
                    } else {
                        // 300000 ms is five minutes; AutoReset false makes it fire once.
                        excelAppIdleTimer = new Timer(300000d);
                        excelAppIdleTimer.AutoReset = false;
                        excelAppIdleTimer.Elapsed += (object sender, ElapsedEventArgs eventArg) => {
                            ZALLATRAAutomation.GetInstance().ExcelInstanceIdleNotification(this);
                        };
                        excelAppIdleTimer.Start();
                    }
                }
            }
        }

        private Timer excelAppIdleTimer;

        private void resetTimerIfNeeded() {
            // Nothing to restart once the timer has fired or when this is not the config holder.
            if((excelAppIdleTimer != null && !excelAppIdleTimer.Enabled) || !this._isConfigHolder) {
                return;
            }
            
            // Stop then Start begins a full new interval.
            excelAppIdleTimer.Stop();
            excelAppIdleTimer.Start();
        }
    }
}
