/*
 * Drives the recording view through a small state machine. SetState stores the new state, restarts
 * or stops a two-minute timer and runs each state's actions on ZALLATRAAutomation. On each elapse,
 * Initial moves to UserWarnedIdleState and UserWarnedIdleState or StartRecording moves to TimeOut,
 * so an idle user is first prompted and then timed out two minutes later. The command in progress
 * is captured at construction, and its order decides whether ending stops or cancels the
 * recording. UI work goes through the view's Invoke, so view must be assigned before states that
 * use it.
 */
using System;
using System.Threading.Tasks;
using System.Timers;
using Timer = System.Timers.Timer;

namespace ZALLATRA
{
    struct RecordingViewModel
    {
        public string text;
        public System.Drawing.Image image;
        public string buttonTitle;

        /// <summary>
        /// The header argument is stored in the text field.
        /// </summary>
        public RecordingViewModel(string header, System.Drawing.Image image, string buttonTitle)
        {
            this.text = header;
            this.image = image;
            this.buttonTitle = buttonTitle;
        }
    }
    public class RecordingController
    {
        public RecordingViewForm view;
        private RPALogger logger = RPALogger.GetLogger();
        string className = "RecordingController";
        private ZALLATRAAutomation automation = ZALLATRAAutomation.GetInstance();
        /// <summary>
        /// Written by SetState and read by the timer handler on a task thread.
        /// </summary>
        private RecodingViewState currentState;

        /// <summary>
        /// Captured once when the controller is created; later changes to commandInProgress are not
        /// seen here.
        /// </summary>
        ZALLATRACommand currentForegroundCommand = ZALLATRAAutomation.GetInstance().commandInProgress;
        public Timer recordingTimer;
        /// <summary>
        /// Assigned only by UserIdleWarning and null until a warning has been shown, which is why
        /// every close uses ?.
        /// </summary>
        private CustomHelpTip visibleHelpTip;


        public RecordingController()
        {
            ConfigTimer();
        }


        public void ConfigTimer()
        {
            string method = className + ".ConfigTimer";
            logger.Entry(method);
            // The timer is created but not started here; SetState starts it.
            recordingTimer = new Timer();
            //set timeout after 2 minutes
            recordingTimer.Interval = 2 * 60 * 1000;
            // Cancelled, TimeOut and StopRecording have no case here, and SetState leaves the
            // timer stopped in those states anyway.
            recordingTimer.Elapsed += (object obj, ElapsedEventArgs s) => { Task.Factory.StartNew(() => { 
                switch (currentState)
                    {
                        case RecodingViewState.Initial:
                            SetState(RecodingViewState.UserWarnedIdleState);
                            break;
                        case RecodingViewState.UserWarnedIdleState:
                            SetState(RecodingViewState.TimeOut);
                            break;
                        case RecodingViewState.StartRecording:
                            SetState(RecodingViewState.TimeOut);
                            break;
                    }
            });};
        }
        public void SetState(RecodingViewState newState)
        {
            string method = className + ".SetState";
            logger.Entry(method);
            currentState = newState;
            // Stopping first makes every state change restart the two-minute window; only Initial,
            // UserWarnedIdleState and StartRecording start it again.
            recordingTimer.Stop();
            switch (newState)
            {
                case RecodingViewState.Initial:
                    recordingTimer.Start();
                    break;
                
                case RecodingViewState.UserWarnedIdleState:
                    // The timer starts before the warning is shown, so TimeOut can follow while
                    // the warning is still open.
                    recordingTimer.Start();
                    UserIdleWarning();
                    break;

                case RecodingViewState.StartRecording:
                    recordingTimer.Start();
                    visibleHelpTip?.Close();
                    ZALLATRAAutomation.GetInstance().StartRecording();
                    break;

                case RecodingViewState.Cancelled:
                    // The user-cancelled error is sent through DMS before the recording is
                    // cancelled and the browser client restored.
                    automation.SendErrorThroughDMS(currentForegroundCommand.dmsMessage, ErrorCode.userCancelledOperation, ErrorConstants.GetErrorMsg(ErrorCode.userCancelledOperation));
                    automation.CancelRecording(true);
                    automation.RestoreBrowserClient();
                    // The help tip is a form, so it is closed through Invoke on zallatraInst
                    // rather than from the calling thread.
                    automation.zallatraInst.Invoke(new Action(() => {
                        visibleHelpTip?.Close();
                    }));
                    break;
                case RecodingViewState.TimeOut:
                    automation.SendErrorThroughDMS(currentForegroundCommand.dmsMessage, ErrorCode.operationTimeout, ErrorConstants.GetErrorMsg(ErrorCode.operationTimeout));
                    automation.StopHighlight();
                    view.Invoke(new Action(() => {
                        visibleHelpTip?.Close();
                        // An order above 1 stops and keeps the recording; order 1 or lower cancels
                        // it.
                        if (currentForegroundCommand.order > 1)
                        {
                            automation.StopRecording();
                        }
                        else
                        {
                            automation.CancelRecording(true);
                        }
                        view.CloseForm();
                    }));
                    automation.RestoreBrowserClient();
                    break;

                case RecodingViewState.StopRecording:
                    try
                    {
                        // For order 1, stopping becomes a cancellation through the Cancelled
                        // state, which also sends the user-cancelled error; exceptions are logged
                        // and not rethrown.
                        if (currentForegroundCommand.order == 1)
                        {
                            SetState(RecodingViewState.Cancelled);
                        }
                        else
                        {
                            automation.StopRecording();
                            automation.RestoreBrowserClient();
                        }
                    }
                    catch (Exception e) { logger.Exception(method, e); }
                    break;
            }
        }
        /// <summary>
        /// Restarts the two-minute countdown without changing the state.
        /// </summary>
        public void ResetRecordingTimer()
        {
            recordingTimer.Stop();
            recordingTimer.Start();
        }
        private void UserIdleWarning()
        {
            view.Invoke(new Action(() => {
                CustomHelpTipConfig config = new CustomHelpTipConfig();
                config.message = "Windows App recorder is idle. Start recording?";
                config.leftButtonText = "Cancel";
                config.rightButtonText = "Start";
                // Start toggles the view; Cancel moves to Cancelled and then closes the view form.
                config.rightButtonAction = () => { view.StartStopToggle(); };
                config.leftButtonAction = () => { SetState(RecodingViewState.Cancelled); view.CloseForm(); };
                visibleHelpTip = new CustomHelpTip(config);
                // ShowDialog runs inside a synchronous Invoke, so the thread that called SetState
                // waits until the tip closes.
                visibleHelpTip.ShowDialog();
            }));
        }
    }
    }
