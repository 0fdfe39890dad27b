/*
 * Keeps one running observer (hotkey, process or file system) per workflow. Observers are loaded
 * from the trigger table at start and changed by live CREATE and DELETE messages. A single shared
 * instance is exposed as Controller. A debug CREATE pauses live observers that watch the same
 * process key or folder and starts a separate debug observer. It then shows a help tip and blocks
 * until TriggerInitiated signals or 120000 ms pass. It then calls itself again with DELETE to undo
 * all of that and complete the command. Whenever any observer fires, TriggerInitiated sends a
 * TRIGGER message to the server.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace ZALLATRA
{
    class DesktopTriggerController
	{
		/// <summary>
		/// Keyed by user workflow id; Dictionary.Add throws on a duplicate key, so any old entry
		/// must be removed before a create.
		/// </summary>
		public Dictionary<string, IDesktopTriggerObserver> observerDictionary = new Dictionary<string, IDesktopTriggerObserver>();
		IDesktopTriggerObserver debugObserver { get; set; }
		HelpTipForm debugHelpTip;
		EventWaitHandle debugEventWaitHandler;
		ZALLATRACommand debugCommand;
		private static string className = nameof(DesktopTriggerController);
		private static RPALogger logger = RPALogger.GetLogger();
		public static DesktopTriggerController Controller = new DesktopTriggerController();

		public void Configure()
		{
			logger.Entry(className + ".Configure");
			// A second call does nothing while observers exist, so stored triggers are not started
			// twice; only Unconfigure empties the dictionary.
			if (observerDictionary.Count != 0)
			{
				return;
			}
			List<TriggerDBData> dbEntries = TriggerTable.GetAllDBTriggers();
			dbEntries.ForEach(dbData =>
			{
				// Runs at start: a stored trigger that cannot start (its folder is gone, or a
				// process or hotkey trigger where WMI or the keyboard hook is missing) is logged
				// and skipped, so it stops neither the start nor the other triggers.
				try
				{
					observerDictionary.Add(dbData.workflowId, GetObserverAndStartObserving(dbData.data));
				}
				catch (Exception ex)
				{
					logger.Exception(className + ".Configure", ex);
				}
			});
		}

		public void Unconfigure()
		{
			logger.Entry(className + ".Unconfigure");
			foreach (KeyValuePair<string, IDesktopTriggerObserver> entry in observerDictionary)
			{
				entry.Value.StopObserving();
			}
			observerDictionary.Clear();
			debugObserver = null;
			// Dropping the table as well means a later Configure finds no stored triggers to
			// restart.
			TriggerTable.DropTable();
		}

		public void LiveTriggerDataReceived(ITriggerData data)
		{
			logger.Entry(className + ".LiveTriggerDataReceived");
			TriggerData triggerData = data as TriggerData;
			switch (triggerData.action)
			{
				case TriggerConstants.create:
					// A CREATE for a workflow that has a trigger already replaces it (the row is
					// replaced too): its observer stops first, so none is left running unreferenced.
					// The new observer starts before the row is stored.
					StopObservingIfNeeded(triggerData);
					observerDictionary.Add(triggerData.user_workflow_id, GetObserverAndStartObserving(triggerData));
					TriggerTable.Insert(new TriggerDBData { workflowId = data.user_workflow_id, data = triggerData});
					break;

				case TriggerConstants.delete:
					// The row is deleted first; if no observer is registered for the workflow, the
					// stop step does nothing.
					TriggerTable.Delete(data.user_workflow_id);
					StopObservingIfNeeded(triggerData);
					break;

				default:
					break;
			};
		}

		public void DebugTriggerDataReceived(ZALLATRACommand command, TriggerData triggerData)
		{
			debugCommand = command;
			switch (triggerData.action)
			{
				case TriggerConstants.create:
					CreateDebugObserverAndPauseExistingObservers(triggerData);
					debugObserver = GetObserverAndStartObserving(triggerData);
					break;

				case TriggerConstants.delete:
					debugObserver?.StopObserving();
					debugObserver = null;
					// StartObserving is called on every live observer, not only on those the debug
					// create paused.
					foreach (KeyValuePair<string, IDesktopTriggerObserver> entry in observerDictionary)
					{
						entry.Value.StartObserving();
					}
					break;

				default:
					break;
			};
			// Runs after either branch. For CREATE it blocks this thread until the debug trigger
			// fires or the wait ends.
			DebugTriggerPreprocess(triggerData);
		}

		private void CreateDebugObserverAndPauseExistingObservers(TriggerData triggerData)
		{
			string methodName = className + ".CreateDebugObserverAndPauseExistingObservers";
			logger.Entry(methodName);

			debugObserver?.StopObserving();

			foreach (KeyValuePair<string, IDesktopTriggerObserver> entry in observerDictionary)
			{
				TriggerData existingData = entry.Value.TriggerData;
				bool equality = false;
				// Only process triggers (same process_key) and file triggers (same folder_path)
				// count as clashing, so live hotkey observers keep running during a debug session.
				switch (triggerData.type)
				{
					case TriggerConstants.process:
						if (existingData.type == TriggerConstants.process)
						{
							equality = triggerData.process.process_key == existingData.process.process_key;
						}
						break;

					case TriggerConstants.files:
						if (existingData.type == TriggerConstants.files)
						{
							equality = triggerData.files.folder_path == existingData.files.folder_path;
						}
						break;
				}
				if (equality == true)
				{
					entry.Value.StopObserving();
				}
			}
		}

		private void DebugTriggerPreprocess(TriggerData triggerData)
		{
			string methodName = className + ".DebugTriggerPreprocess";
			logger.Entry(methodName);

			ZALLATRAAutomation instance = ZALLATRAAutomation.GetInstance();
			switch (triggerData.action)
			{
				case TriggerConstants.create:
					instance.MinimizeActiveBrowser();
					// A new handle is made for each debug run; TriggerInitiated sets it when the
					// debug observer fires.
					debugEventWaitHandler = new EventWaitHandle(false, EventResetMode.ManualReset);
					debugHelpTip = new HelpTipForm
					{
						Width = 520,
						messageAlignment = System.Windows.Forms.HorizontalAlignment.Left
					};
					// The help tip is built and shown on the thread of zallatraInst through
					// Invoke. The timer fires once, since it stops itself on its first tick, and
					// makes the tip topmost about 100 ms after it is shown.
					instance.zallatraInst.Invoke((MethodInvoker) delegate {
						debugHelpTip.ShowSkipButton = false;
						debugHelpTip.OkButtonTitle = "Ok";
						debugHelpTip.RTFElements = debugObserver.DebugAlertRTFElements;
						debugHelpTip.Show();
						System.Windows.Forms.Timer bringFormUpTimer = new System.Windows.Forms.Timer();
						bringFormUpTimer.Interval = 100;
						bringFormUpTimer.Tick += delegate (object timer, EventArgs eventArg) { 
							bringFormUpTimer.Stop();
							debugHelpTip.TopMost = true;
						};
						bringFormUpTimer.Start();
					});
					// Waits up to 120000 ms (two minutes). Whether or not the trigger fired, the
					// data is switched to DELETE and sent back through DebugTriggerDataReceived.
					// That stops the debug observer, resumes live observers, restores the browser,
					// closes the tip and completes the command.
					bool observed = debugEventWaitHandler.WaitOne(120000);
					// This changes the caller's TriggerData object in place.
					triggerData.action = TriggerConstants.delete;
					DebugTriggerDataReceived(debugCommand, triggerData);
					if (observed == false)
					{
						// Only on timeout is an extra error sent through DMS for the debug
						// command's message.
						instance.SendErrorThroughDMS(debugCommand.dmsMessage, ErrorCode.operationTimeout, ErrorConstants.GetErrorMsg(ErrorCode.operationTimeout));
					}
					break;

				case TriggerConstants.delete:
					instance.RestoreBrowserClient();
					instance.zallatraInst.Invoke((MethodInvoker) delegate {
						debugHelpTip?.Close();
					});
					debugHelpTip = null;
					debugCommand?.CompleteCommand(ErrorCode.none);
					break;

				default:
					break;
			};
		}

		/// <summary>
		/// An unknown type throws here before anything is started; Configure catches this and logs
		/// it per trigger.
		/// </summary>
		private IDesktopTriggerObserver GetObserverAndStartObserving(TriggerData triggerData)
		{
			logger.Entry(className + ".GetObserverAndStartObserving");
			IDesktopTriggerObserver observer = null;
			switch (triggerData.type)
			{
				case TriggerConstants.hotKey:
					observer = new KeyStrokeObserver(triggerData);
					break;

				case TriggerConstants.process:
					observer = new ProcessObserver(triggerData);
					break;

				case TriggerConstants.files:
					observer = new FileSystemObserver(triggerData);
					break;
			}
			if(observer == null)
			{
				throw new InvalidOperationException("Invalid trigger operation received");
			}
			observer.StartObserving();
			return observer;
		}

		private void StopObservingIfNeeded(TriggerData triggerData)
		{
			logger.Entry(className + ".StopObservingIfNeeded");
			IDesktopTriggerObserver observer = null;
			if (observerDictionary.TryGetValue(triggerData.user_workflow_id, out observer))
			{
				observer.StopObserving();
				observerDictionary.Remove(triggerData.user_workflow_id);
			}
		}

		/// <summary>
		/// Called with the observer that fired. Its output goes out as trigger_info, and null or
		/// default values such as is_debug false are left out of the JSON. For a debug trigger,
		/// setting the handle releases the wait in DebugTriggerPreprocess.
		/// </summary>
		public void TriggerInitiated(IDesktopTriggerObserver observer)
		{
			logger.Entry(className + ".TriggerInitiated");
			TriggerData triggerData = observer.TriggerData;
			RPA_Config config = ZALLATRAAutomation.GetInstance().GetRPAConfig();
			TriggerResponseData responseData = new TriggerResponseData
			{
				user_workflow_id = triggerData.user_workflow_id,
				agent_id = config.agentId,
				trigger_info = observer.output,
				is_debug = triggerData.is_debug,
				locale = triggerData.locale,
				zuid = triggerData.zuid
			};
			TriggerResponse response = new TriggerResponse
			{
				opr = "TRIGGER",
				data = responseData
			};
			ZALLATRAAutomation.GetInstance().SendJsonDataToServer(RPAUtils.Serialize(response, NullValueHandling.Ignore, DefaultValueHandling.Ignore));
			if(triggerData.is_debug == true)
			{
				debugEventWaitHandler.Set();
			}
		}
	}
}
