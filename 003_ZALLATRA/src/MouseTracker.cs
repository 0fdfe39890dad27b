/*
 * Collects cursor positions from callers on any thread into a locked list, and a single background
 * thread turns the newest position into a highlighted UI element. Until StartTracker runs,
 * AddMousePoint does nothing; StartTracker creates the wait handle and the thread, and StopTracker
 * clears the queue, wakes the thread and joins it. Each wake-up drops all but the latest point,
 * resolves the element there, updates commandInProgress under the automation's mouseMoveLock, and
 * shows or hides the shared highlighter. When the element's bounds change, the new rectangle goes
 * to the highlighter, and UpdateAppSpec records the owning window and application.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows;

namespace ZALLATRA
{
    // ─────────────────────────────────────────────────────────────────────────
    // MouseTracker: background thread that listens for mouse-move events,
    // resolves the UI element under the cursor, highlights it, and keeps
    // commandInProgress in sync with the element and application under it.
    // ─────────────────────────────────────────────────────────────────────────
    internal class MouseTracker
    {
        private const string TAG = "MouseTracker.";
        /// <summary>
        /// Static, so every MouseTracker instance guards its list with this one lock; it also
        /// orders the list clear in StopTracker against points added by AddMousePoint.
        /// </summary>
        private static readonly object listLock = new object();

        // Rectangle given by its Left/Top/Right/Bottom edges.
        public struct RECT_WIN
        {
            public int Left, Top, Right, Bottom;
        }

        /// <summary>
        /// Queue of pending cursor positions; it can grow past 50 between wake-ups but is emptied
        /// each time the loop drains it, so only the most recent entry is used.
        /// </summary>
        private List<Point> list = new List<Point>(50);
        private Thread trackerThread;
        private EventWaitHandle waitHandle;

        // Set to true to temporarily suppress element-resolution on mouse move.
        public bool pauOrResGetEleFromPt = false;

        // Tracks last picked window bounds for change-detection.
        public RECT lastWinPostion;
        /// <summary>
        /// Starts true so AddMousePoint ignores points until StartTracker runs; the loop exits once
        /// it turns true again.
        /// </summary>
        public bool stopTracking = true;
        /// <summary>
        /// Reset to zero size when the thread starts, so the first non-zero element bounds count as
        /// a change.
        /// </summary>
        public System.Windows.Rect lastRect = new System.Windows.Rect(0, 0, 0, 0);
        public string lastName = "";

        // ── Lifecycle ────────────────────────────────────────────────────────

        public void StartTracker()
        {
            stopTracking = false;
            waitHandle   = new EventWaitHandle(false, EventResetMode.ManualReset);
            // The lambda captures this, so the static loop reads and writes this instance's
            // fields.
            trackerThread = new Thread(() => MouseTrackerThread(this, true));
            trackerThread.Start();
        }

        /// <summary>
        /// Does nothing when already stopped. Join blocks until the loop sees stopTracking and runs
        /// its cleanup, so this must not be called from the tracker thread itself.
        /// </summary>
        public void StopTracker()
        {
            string method = TAG + nameof(StopTracker);
            RPALogger.GetLogger().Entry(method);
            if (!stopTracking)
            {
                stopTracking = true;
                lock (listLock)
                {
                    list.Clear();
                    // Waking the thread here lets it notice stopTracking at once instead of after
                    // the 100 ms timeout.
                    waitHandle.Set();
                }
                trackerThread.Join();
            }
        }

        // ── Main tracker loop ─────────────────────────────────────────────────

        private static void MouseTrackerThread(MouseTracker mosTracker, bool appBorder)
        {
            string       method      = TAG + nameof(MouseTrackerThread);
            RPALogger    Logger      = RPALogger.GetLogger();
            Logger.Entry(method);

            RECT         winRect     = new RECT();

            mosTracker.lastRect = new System.Windows.Rect(0, 0, 0, 0);
            // lastWinPostion is a non-readonly field, so Copy mutates it in place, resetting it to
            // all zeros.
            mosTracker.lastWinPostion.Copy(winRect);

            ZALLATRAAutomation automation = ZALLATRAAutomation.GetInstance();

            // Listen for highlight pause/resume while configuring.
            if (automation.commandInProgress.operation == "CONFIG")
                automation.StartListeningHighlightPauseResumeAction();

            ZALLATRAAutomationBase automationUIA3 = new ZRPAUIA3Automation();
            automationUIA3.AddFocusChangedEventHandler();

            while (!mosTracker.stopTracking)
            {
                // Reset before waiting so only a new Set wakes the thread early; a Set that
                // arrived before the Reset is lost, but the 100 ms timeout and the Count check
                // still pick up queued points.
                mosTracker.waitHandle.Reset();
                mosTracker.waitHandle.WaitOne(100);

                // Unlocked fast path; the count is checked again under the lock before reading.
                if (mosTracker.list.Count <= 0) continue;

                // Drain the queue — only process the last point.
                Point last;
                lock (listLock)
                {
                    if (mosTracker.list.Count <= 0) continue;
                    // Example: with (10,10), (12,11) and (15,13) queued, only (15,13) is processed
                    // and the other two are discarded.
                    last = mosTracker.list[mosTracker.list.Count - 1];
                    mosTracker.list.Clear();
                }

                // Points drained while paused are discarded, not deferred.
                if (mosTracker.pauOrResGetEleFromPt) continue;

                bool renderBorder = true;
                // A fresh automation object per point, so element details do not carry over from
                // the previous move.
                ZALLATRAAutomationBase automationBase = new ZRPAUIA3Automation();

                try
                {
                    automationBase.GetElementFromPoint((int)last.X, (int)last.Y);
                    Process currentProcess = Process.GetCurrentProcess();

                    // Lock during element-spec update + border-visibility decision.
                    lock (automation.mouseMoveLock)
                    {
                        // The spec update and the highlight check run together under mouseMoveLock
                        // so they don't interleave with other code holding that lock; outside
                        // RECORD the check gets automationBase by ref and may replace it.
                        automation.commandInProgress.UpdateElementSpec(automationBase);

                        if (automation.commandInProgress.operation != "RECORD")
                            renderBorder = automation.commandInProgress.IsAutobaseHighlightAllowedForCurrentConfig(
                                (int)last.X, (int)last.Y, ref automationBase);

                        // Suppress border over the explorer shell or our own UI.
                        if (automationBase.elementDetails?.a_id?.Contains("Microsoft.Windows.Explorer") == true ||
                            automationBase.elementDetails?.name?.Contains("BrataTor")  == true)
                            renderBorder = false;
                    }

                    // Skip unavailable elements and elements of our own process.
                    if (!automationBase.IsElementAvailable() || automationBase.pid == currentProcess.Id)
                    {
                        automation.highlighter.Visible = false;
                        continue;
                    }

                    // GetRectFromZRect throws ArgumentException on a negative width or height,
                    // which the catch below logs before the next iteration.
                    RECT bounds = automationBase.GetBoundingRectangle();
                    System.Windows.Rect rect    = mosTracker.GetRectFromZRect(bounds);
                    GC.Collect();

                    // Unlike the other hide cases, this ends the thread after the same cleanup as
                    // the normal exit.
                    if (rect.IsEmpty)
                    {
                        ZALLATRAAutomation.GetInstance().highlighter.Visible = false;
                        automationUIA3.RemoveFocusChangedEventHandler();
                        automation.StopListeningHighlightPauseResumeAction();
                        return;
                    }

                    // Hide border when mouse is over the recorder window.
                    if (automation.recorderView != null &&
                        last.X > automation.recorderView.Bounds.X &&
                        last.Y > automation.recorderView.Bounds.Y &&
                        last.X < automation.recorderView.Bounds.Right &&
                        last.Y < automation.recorderView.Bounds.Bottom)
                    {
                        // The comparisons are strict: with recorder Bounds X=100 and width 200, a
                        // cursor X of exactly 100 or 300 counts as outside and keeps the border.
                        automation.highlighter.Visible = false;
                        continue;
                    }

                    automation.highlighter.Visible = renderBorder;

                    // Highlight and app data update only when the border is shown and the
                    // rectangle moved or resized, so hovering within one element repeats no work.
                    if (renderBorder && mosTracker.lastRect != rect)
                    {
                        mosTracker.lastRect = rect;
                        bounds.X      = (int)rect.X;    bounds.Y      = (int)rect.Y;
                        bounds.Width  = (int)rect.Width; bounds.Height = (int)rect.Height;

                        automation.highlightRect          = rect;
                        automation.UpdateHighlightAndLastWinAutomation(automationBase);

                        // Only a change in window position triggers the root-window and process
                        // lookup in UpdateAppSpec.
                        if (!bounds.IsEqual(mosTracker.lastWinPostion))
                        {
                            mosTracker.lastWinPostion.Copy(bounds);
                            mosTracker.UpdateAppSpec(automationBase, (int)last.X, (int)last.Y);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Exception(method, ex);
                }
            } // while

            // Runs after stopTracking turns true; hides the border and detaches the handlers
            // attached at startup so they do not outlive the thread.
            ZALLATRAAutomation.GetInstance().highlighter.Visible = false;
            Logger.Info(method, "Exited while loop", false);
            automationUIA3.RemoveFocusChangedEventHandler();
            automation.StopListeningHighlightPauseResumeAction();
        }

        // ── Helpers ───────────────────────────────────────────────────────────

        public System.Windows.Rect GetRectFromZRect(RECT rect) =>
            new System.Windows.Rect { X = rect.X, Y = rect.Y, Width = rect.Width, Height = rect.Height };

        /// <summary>
        /// Fills the root window, process id and app id or path of commandInProgress for the
        /// element under (x, y). Over the taskbar it returns early and leaves the previous values
        /// unchanged.
        /// </summary>
        public void UpdateAppSpec(ZALLATRAAutomationBase uia3automation, int x, int y)
        {
            ZALLATRAAutomation automation = ZALLATRAAutomation.GetInstance();
            if (RPAUtils.IsMouseInTaskbar(x, y, automation.commandInProgress.trayRec)) return;

            automation.commandInProgress.lastRootWinConf =
                uia3automation.GetRootWindowAndConfig(out automation.commandInProgress.lastRootCtrlWin);

            automation.commandInProgress.lastpId = uia3automation.GetPId();

            if (automation.commandInProgress.lastpId > 0)
            {
                string appIdOrAppPath   = RPAUtils.GetAppIdOrPathByPid(automation.commandInProgress.lastpId, out string lastAppPath);
                appIdOrAppPath          = RPAUtils.RemoveAppIdPrefix(appIdOrAppPath);
                // Falls back to the path returned by GetAppIdOrPathByPid when no app id remains
                // after removing the prefix.
                automation.commandInProgress.appIdOrAppPath = ExtensionClass.IsNullOrEmpty(appIdOrAppPath)
                    ? lastAppPath : appIdOrAppPath;
            }
            else
            {
                // A pid of zero or less clears the app so a stale one is not kept.
                automation.commandInProgress.appIdOrAppPath = null;
            }
        }

        public void AddMousePoint(int x, int y)
        {
            if (!stopTracking)
            {
                lock (listLock)
                {
                    // The queued point is read from Cursor.Position at call time.
                    list.Add(new Point(System.Windows.Forms.Cursor.Position.X, System.Windows.Forms.Cursor.Position.Y));
                    // Setting the handle inside the lock wakes the loop, which drains the list
                    // under the same lock.
                    waitHandle.Set();
                }
            }
        }

        /// <summary>
        /// Example: (10, 20, 30, 40) gives "X:10 Y:20 Width:30 Height:40".
        /// </summary>
        private string RectAsString(int x, int y, int w, int h) =>
            $"X:{x} Y:{y} Width:{w} Height:{h}";
    }
}
