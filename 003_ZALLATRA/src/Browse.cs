/*
 * Runs a browse step that, while configuring a workflow, opens a system chooser for files or
 * folders and reports the chosen paths to the server. ValidateConfigServerContract must run first,
 * because it stores the agent_browse data that Config, BrowseTitle and the dialog callback all
 * read. Config opens the dialog and passes HandleBrowseFolderDialog as its callback. That callback
 * finishes the command as confirmed, cancelled or timed out. Run, Record and their contract checks
 * all throw, so configuring is the only supported action. AbortConfigOperation finds the open
 * dialog again by the same title that Config gave it.
 */
using System;
using Newtonsoft.Json;

namespace ZALLATRA
{
	internal class Browse : ZALLATRATask
	{
		private static string classname = nameof(Browse);

		/// <summary>
		/// Set by Config; AbortConfigOperation treats a non-null value as a sign that a dialog was
		/// opened.
		/// </summary>
		SystemDialog systemDialog;
		AgentBrowse agentBrowse;

		public override bool ConfigureNeedsMouseHoverHighlight => false;

		public override bool ShouldHideActiveBrowser => false;

		public override void PreRun()
		{
		}

		public override void ValidateConfigServerContract()
		{
			string methodName = classname + ".ValidateConfigServerContract";
			logger.Entry(methodName);

			if (confData == null)
			{
				throw new InvalidServerContractException("Invalid config data received");
			}
			// Later methods read agentBrowse without a null check, so this check is what guards
			// them.
			agentBrowse = confData.agent_browse;
			if (agentBrowse == null)
			{
				throw new InvalidServerContractException("Agent browse data must not be null");
			}
		}

		/// <summary>
		/// Builds a title from browse_type and multiple; for example, File with multiple gives
		/// "Browse for Files". Any shares the folder titles, and any other type leaves the result
		/// empty. Config and AbortConfigOperation each call this, so both get the same string as
		/// long as agentBrowse is unchanged.
		/// </summary>
		private string BrowseTitle()
		{
			string methodName = classname + ".BrowseTitle";
			logger.Entry(methodName);

			string title = string.Empty;
			switch (agentBrowse.browse_type)
			{
				case BrowseType.File:
					if (agentBrowse.multiple)
					{
						title = "Browse for Files";
					}
					else
					{
						title = "Browse for File";
					}
					break;
				case BrowseType.Any:
				case BrowseType.Folder:
					if (agentBrowse.multiple)
					{
						title = "Browse for Folders";
					}
					else
					{
						title = "Browse for Folder";
					}
					break;
			}
			return title;
		}

		public override bool Config(ref object confOut, object confIn = null)
		{
			string methodName = classname + ".Config";
			logger.Entry(methodName);

			systemDialog = new SystemDialog();
			// Only File opens the chooser in file mode; Any and Folder open it in folder mode. The
			// 60000 is passed through to the dialog as its limit.
			systemDialog.ChooseFileOrFolderDialog(HandleBrowseFolderDialog, 60000, agentBrowse.browse_type == BrowseType.File, BrowseTitle(), null);
			return true;
		}

		public override void Run()
		{
			throw new InvalidServerContractException("Invalid Action");
		}

		public override bool Record(ref object recOut, object recIn = null)
		{
			throw new InvalidServerContractException("Invalid Action");
		}

		public override void ValidateRunServerContract()
		{
			throw new InvalidServerContractException("Invalid Action");
		}

		public override void ValidateRecordServerContract()
		{
			throw new InvalidServerContractException("Invalid Action");
		}

		public override void AbortConfigOperation()
		{
			string methodName = classname + ".AbortConfigOperation";
			logger.Entry(methodName);

			if (systemDialog != null)
			{
				// The dialog is found by title, so this only closes it if BrowseTitle still
				// returns the title used in Config.
				CommonUtils.CloseBrowseDialog(BrowseTitle());
			}
		}

		public void HandleBrowseFolderDialog(SysDialogResult state, string[] filesOrFolders)
		{
			string methodName = classname + ".HandleBrowseFolderDialog";
			logger.Entry(methodName);

			switch(state)
			{
				case SysDialogResult.confirmed:
					// ret_obj from the request is echoed back unchanged, next to the identifiers
					// copied from confData.
					BrowseResponseData responseData = new BrowseResponseData
					{
						user_workflow_id = confData.user_workflow_id,
						zuid = confData.zuid,
						sub_type = confData.sub_type,
						uid = confData.uid,
						type = confData.type,
						ret_obj = confData.agent_browse.ret_obj,
						path = BrowsePath.PathFromStrings(filesOrFolders, agentBrowse.browse_type)
					};

					// Only the first selected path is tested. It counts as protected only when it
					// ends in ".pdf" (in any case) and the check, run with an empty password,
					// reports protection.
					if(agentBrowse.check_protected)
					{
						string filePath = responseData.path[0].value;
						if(filePath.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase) && RPAUtils.IsPdfPasswordProtected(filePath, string.Empty))
						{
							responseData.is_protected = true;
						}
						else
						{
							responseData.is_protected = false;
						}
					}

					var response = new BrowseResponse
					{
						opr = "CONFIG",
						data = responseData
					};
					// Because defaults are ignored when serializing, is_protected set to false is
					// left out of the JSON, the same as when the check is not requested.
					zallatraAutomation.SendJsonDataToServer(RPAUtils.Serialize(response, NullValueHandling.Ignore, DefaultValueHandling.Ignore));
					// The command completes only after the response has been sent.
					rpaCommand.CompleteCommand(ErrorCode.none);
					break;
				case SysDialogResult.cancelled:
					rpaCommand.CompleteCommand(ErrorCode.userCancelledOperation, ErrorConstants.GetErrorMsg(ErrorCode.userCancelledOperation));
					break;
				case SysDialogResult.timedOut:
					rpaCommand.CompleteCommand(ErrorCode.operationTimeout, ErrorConstants.GetErrorMsg(ErrorCode.operationTimeout));
					break;
			}
		}
	}

	/// <summary>
	/// Request data read from agent_browse in the config data.
	/// </summary>
	public class AgentBrowse
	{
		public bool multiple { get; set; }
		public BrowseType browse_type { get; set; }
		public Object ret_obj { get; set;}
		public bool check_protected { get; set; }
	}

	public class BrowseResponse
	{
		public string opr { get; set; }
		public IBrowseResonseData data { get; set; }
	}

	public class BrowseResponseData : IBrowseResonseData
	{
		public string type { get; set; }
		public string user_workflow_id { get; set; }
		public string zuid { get; set; }
		public string sub_type { get; set; }
		public string uid { get; set; }
		public string agent_id { get; set; }
		public Object ret_obj { get; set; }
		public BrowsePath[] path { get; set; }
		public bool is_protected { get; set; }
	}

	public class BrowsePath
	{
		/// <summary>
		/// Maps each string to a BrowsePath of the same type, in the same order. For example, two
		/// chosen folders give a two-element array, both typed Folder.
		/// </summary>
		public static BrowsePath[] PathFromStrings(string[] paths, BrowseType type)
		{
			BrowsePath[] bPaths = new BrowsePath[paths.Length];
			for (int i = 0; i < paths.Length; ++i)
			{
				bPaths[i] = new BrowsePath
				{
					type = type,
					value = paths[i]
				};
			}
			return bPaths;
		}
		[MaskKey]
		public string value { get; set; }
		public BrowseType type { get; set; }
		public string password { get; set; }
	}
}
