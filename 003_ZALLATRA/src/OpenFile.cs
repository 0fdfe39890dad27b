/*
 * Drives a Windows Open File dialog through UI Automation, both when configuring or recording a
 * step and when replaying it. During configuration or recording, a clicked point is resolved to
 * the dialog element, and its root window and element details are captured (with a screenshot when
 * recording). At run time, Run checks that every requested file exists under the user's folder.
 * ProcessOpenFile then waits for the dialog, sets the folder and file name and confirms with Enter
 * on the OK button. The same startTime bounds every wait in a run, so the wait_for_el limit is one
 * shared budget rather than a per-step timeout.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Data.SQLite;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.Http;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Automation;
using System.Text.RegularExpressions;
using ICSharpCode.SharpZipLib.Zip;

namespace ZALLATRA
{
    class OpenFile : UIAutomationTask
    {

        readonly string className = "OpenFile";
        /// <summary>
        /// Set once at the start of Run and passed to every polling loop, so later steps get only
        /// what earlier steps left of the wait budget.
        /// </summary>
        uint startTime;

        public override bool ConfigureNeedsMouseHoverHighlight
        {
            get
            {
                // Hover highlighting is used only for the plain dialog pick; any sub_type, such as
                // choose_folder, turns it off.
                if (confData.sub_type == null)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public override void ValidateConfigServerContract()
        {

        }

        public override void ValidateRunServerContract()
        {
            string method = className + ".ValidateRunServerContract";
            logger.Entry(method);

            CommonServerContractValidation();

            // f_path and f_name must both be present, because Run dereferences them without
            // further null checks.
            if (runTaskData.rpa_config.win_user_data?.f_name == null || runTaskData.rpa_config.win_user_data.f_path == null)
            {
                throw new InvalidServerContractException("Invalid Server Contract");
            }
        }

        public override bool Config(ref dynamic confOut, dynamic confIn = null)
        {
            string method = className + ".Config(int x, int y)";
            logger.Entry(method);
            // In choose_folder mode, no element is picked: a folder browser opens with a 60000
            // timeout, and the call reports success whatever the user does in it.
            if (confData.sub_type != null && confData.sub_type == "choose_folder")
            {
                systemDialog = new SystemDialog();
                systemDialog.ChooseFileOrFolderDialog(HandleFileDialog, 60000, false, "Browse for Folder", null);
                zallatraAutomation.RestoreBrowserClient();
                return true;
            }
            if (confIn == null)
            {
                return false;
            }
            // Otherwise confIn must be the clicked screen point; the element under it is located
            // before the private Config checks that it is an Open File dialog.
            Point point = (Point)confIn;
            autoBase.GetElementDetailsFromPoint(point.X, point.Y);
            if (rpaCommand.IsAutobaseHighlightAllowedForCurrentConfig(point.X, point.Y, ref autoBase))
            {
                if (Config())
                {
                    rootWinConf = autoBase.GetRootWindowConfigForDialog();
                    FetchConfData();
                    PostConfig();
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return false;
        }

        public override void AbortConfigOperation()
        {
            string method = className + ".AbortConfigOperation";
            logger.Entry(method);
            // systemDialog is only created in choose_folder mode, so a non-null value means the
            // open browse dialog has to be closed instead of reporting a cancel.
            if (systemDialog != null)
            {
                CommonUtils.CloseBrowseDialog("Browse for Folder");
                return;
            }
            SendUserCancelledError();
        }

        bool Config()
        {
            string method = className + ".Config";
            logger.Entry(method);
            appId = RPAUtils.GetAppIdOrAppPathOfForgroundApp(out appPath);
            // Picks are rejected while the foreground app's path contains this executable name,
            // even if it shows a matching dialog.
            if (appPath != null && appPath.Length > 0 && appPath.Contains("BrataTor.exe"))
            {
                return false;
            }
            if (autoBase.IsElementAvailable() && autoBase.IsOpenFileDialog())
            {
                autoBase.SaveElementImageRect();
                if (rpaCommand.operation == "RECORD")
                {
                    data = new RecordTaskData();
                    // The counter is incremented before the name is built, so with counter 3 the
                    // screenshot is saved as file4.jpeg in the batch folder.
                    rpaCommand.counter++;
                    RECT imageRect = autoBase.GetBoundingRectangle();
                    strFile = "file" + rpaCommand.counter + ".jpeg";
                    fileName = RPAUtils.SaveRecElementImage(imageRect, rpaCommand.batchFolderName, strFile);
                }
                return true;
            }
            return false;
        }

        public override void Run()
        {
            string method = className + ".Run";
            logger.Entry(method);
            startTime = NativeUtils.GetTickCount();
            BringTheAppToFront();
            UserData data = runTaskData.rpa_config.win_user_data;
            // Too-short path or name values make Run do nothing, without an error.
            if (data.f_path.Length > 2 && data.f_name.Length > 1)
            {
                ProcessFileNameAndFilePath();
                // The raw f_name may list several quoted files, but each one is checked separately
                // against f_path before the dialog is touched.
                string[] fileNames = ParseInputFiles(data.f_name);
                foreach (var fileName in fileNames)
                {
                    var filePath = Path.Combine(data.f_path, fileName);
                    if (!File.Exists(filePath))
                    {
                        logger.Error(method, "File name \"" + fileName + "\" provided by the user does not exist");
                        throw new System.IO.FileNotFoundException();
                    }
                }
                // The unsplit f_name is passed on, so a quoted multi-file list is typed into the
                // dialog exactly as the user gave it.
                ProcessOpenFile(runTaskData.rpa_config.win_user_data.f_path, runTaskData.rpa_config.win_user_data.f_name);
                AddOutputVariable(runTaskData);
            }
        }

        public override ZALLATRAAutomationBase GetRightAutomationBase(int X, int Y, ZALLATRAAutomationBase autoBase)
        {
            ZALLATRAAutomationBase parent = autoBase;
            // Climbs parent by parent from the hit element: it stops at the first Open File dialog
            // or at the element just below the root, which is returned when no dialog is found.
            while (!autoBase.IsOpenFileDialog() && !parent.IsRootElement())
            {
                autoBase = parent;
                parent = autoBase.GetParent();
            }
            return autoBase;
        }

        public override bool IsHighlightAllowedInConfig(ZALLATRAAutomationBase automationBase)
        {
            if (automationBase.IsOpenFileDialog())
            {
                return true;
            }
            return false;
        }
        public override bool Record(ref dynamic recOut, dynamic recIn = null)
        {
            string method = className + ".Record";
            logger.Entry(method);
            if (recIn == null)
            {
                return false;
            }
            Point point = (Point)recIn;
            autoBase.GetElementDetailsFromPoint(point.X, point.Y);
            if (Config())
            {
                rootWinConf = autoBase.GetRootWindowConfigForDialog();
                FetchRecordTaskData();
                return true;
            }
            return false;
        }

        private string[] ParseInputFiles(string fileName)
        {
            string method = className + ".ParseInputFiles";
            logger.Entry(method);
            // Matches a quoted token that contains a dot, such as "a.txt"; without one, the whole
            // input is treated as a single file name.
            string pattern = "\"[^\"]+\\.[^\"]+\"";
            if(Regex.Matches(fileName, pattern).Count > 0)
            {
                // Splitting on quotes and dropping blank pieces turns "a.txt" "b.txt" into a.txt
                // and b.txt, since the space between the quotes is discarded.
                return fileName.Split(new[] { '"' }, StringSplitOptions.RemoveEmptyEntries).Where(s => !string.IsNullOrWhiteSpace(s)).ToArray();
            }
            else
            {
                return new string[] { fileName };
            }
        }

        public void ProcessOpenFile(string filePath, string fileName)
        {
            string method = className + ".ProcessOpenFile";
            logger.Entry(method);
            ZALLATRAAutomation.GetInstance();
            try
            {
                ZALLATRAAutomationBase openFileDialog = new ZRPAUIA3Automation();
                FetchElementDetailsFromWindowsConfig(runTaskData.rpa_config.win_config);
                ZALLATRAAutomationBase rootParent = GetRootWindowForDialog();
                // wait_for_el is parsed with uint.Parse on every check, so a non-numeric value
                // throws here and is logged and rethrown by the catch below.
                while (ExtensionClass.IsTimeDiffNotGreaterThan(startTime, uint.Parse(runTaskData.rpa_config.c_user_data.wait_for_el)))
                {
                    // The dialog is searched inside the configured root window by type and class
                    // name, with ele_idx selecting among matches; it is retried every 200 ms.
                    openFileDialog.GetElement(rootParent, elementDetails, ZALLATRA_And_Condition.TYPE_CLASSNAME, runTaskData.rpa_config.win_config.ele_idx);
                    if (openFileDialog.IsElementAvailable())
                    {
                        openFileDialog.FetchElementDetails();
                        break;
                    }
                    Thread.Sleep(200);
                }
                if (!openFileDialog.IsElementAvailable() || openFileDialog.elementDetails == null)
                {
                    logger.Error(method, "Unable to get Open Dialog");
                    throw new ElementNotAvailableException("Open Dialog not Found");
                }
                // The folder is set before the file name, so a relative name typed afterwards
                // resolves against that folder.
                if (filePath != null)
                {
                    SetPath(filePath, openFileDialog, startTime);
                }
                SetOpenFileName(openFileDialog, fileName, startTime);
                ZALLATRAAutomationBase openFileDialogOkButton = new ZRPAUIA3Automation();
                // This loop has no sleep and polls as fast as it can until the shared budget runs
                // out or the button appears.
                while (ExtensionClass.IsTimeDiffNotGreaterThan(startTime, uint.Parse(runTaskData.rpa_config.c_user_data.wait_for_el)) &&
                    !openFileDialogOkButton.IsElementAvailable())
                {
                    openFileDialogOkButton.GetOkButtonFromDialog(openFileDialog);
                    openFileDialogOkButton.FetchElementDetails();
                }
                // If the button is never found, the method raises an error instead of confirming
                // the dialog.
                if(openFileDialogOkButton.IsElementAvailable())
                {
                    // Enter is sent to the focused OK button instead of invoking it, which works
                    // as long as focus is still on the button when the keystroke arrives.
                    openFileDialogOkButton.SetFocus();
                    System.Windows.Forms.SendKeys.SendWait("{ENTER}");
                }
                else
                {
                    logger.Error(method, "Unable to get OK button of Open Dialog");
                    throw new ElementNotAvailableException("OK button not Found");
                }
            }
            catch (Exception ex)
            {
                logger.Exception(method, ex);
                throw ex;
            }
        }
        public void SetOpenFileName(ZALLATRAAutomationBase dialog, string fileName, uint startTime)
        {
            string method = className + ".SetOpenFileName";
            logger.Entry(method);
            UIElementDetails FileName = new UIElementDetails();
            // The file name box is identified by this automation id together with the Edit class
            // and control type; only the first match (index 0) is used.
            FileName.a_id = "1148";
            FileName.c_name = "Edit";
            FileName.program_name = ControlType.Edit.Id.ToString();
            ZALLATRAAutomationBase fileNameEntry = new ZRPAUIA3Automation();
            while(ExtensionClass.IsTimeDiffNotGreaterThan(startTime, uint.Parse(runTaskData.rpa_config.c_user_data.wait_for_el)))
            {
                fileNameEntry.GetElement(dialog, FileName, ZALLATRA_And_Condition.ID_TYPE_CLASSNAME, 0);
                if(fileNameEntry.IsElementAvailable())
                {
                    break;
                }
                Thread.Sleep(200);
            }
            // Text is set only after a successful lookup; if the budget ran out earlier, the step
            // fails without typing anything.
            if (fileNameEntry.IsElementAvailable())
            {
                fileNameEntry.SetFocusAndSetTextInElement(fileName);
            }
            else
            {
                throw new ElementNotAvailableException("Element is not captured");
            }
        }
    }
}
