using System;
using System.IO;
using System.Threading;
using System.Windows.Automation;
using System.Windows.Forms;

namespace ZALLATRA
{
    /// <summary>
    /// Saves through the standard Save As dialog of a Windows application, entering the folder
    /// (f_path) and the file name (f_name); the counterpart of OpenFile.
    /// </summary>
    internal class SaveFile : ElementStepTask
    {
        readonly string className = "SaveFile";

        public override void ValidateRunServerContract()
        {
            string thisMethod = className + ".ValidateRunServerContract";
            logger.Entry(thisMethod);
            CommonServerContractValidation();

            // The dialog needs both a folder and a file name; ProcessFileNameAndFilePath reads
            // them without null checks.
            if (runTaskData.rpa_config.win_user_data?.f_name == null || runTaskData.rpa_config.win_user_data.f_path == null)
            {
                throw new InvalidServerContractException("Invalid Server Contract");
            }
        }

        /// <summary>
        /// A click inside a Save As dialog stands for the dialog.
        /// </summary>
        public override ZALLATRAAutomationBase GetRightAutomationBase(int X, int Y, ZALLATRAAutomationBase automationBase)
        {
            ZALLATRAAutomationBase element = automationBase;
            while (!element.IsSaveFileDialog() && !element.IsRootElement())
            {
                automationBase = element;
                element = element.GetParent();
            }
            return element.IsSaveFileDialog() ? element : automationBase;
        }

        public override bool IsHighlightAllowedInConfig(ZALLATRAAutomationBase automationBase)
        {
            return automationBase.IsSaveFileDialog();
        }

        /// <summary>
        /// Goes to the folder f_path in the app's Save As dialog, enters f_name and saves. When the
        /// file is there already, f_exists "replace" answers the overwrite prompt with Yes; else
        /// the prompt and the dialog are cancelled and the step fails.
        /// </summary>
        public override void Run()
        {
            string thisMethod = className + ".Run";
            logger.Entry(thisMethod);
            ht = NativeUtils.GetTickCount();
            BringTheAppToFront();
            UserData data = runTaskData.rpa_config.win_user_data;
            ProcessFileNameAndFilePath();
            bool fileExists = File.Exists(Path.Combine(data.f_path, data.f_name));
            uint waitForEl = uint.Parse(runTaskData.rpa_config.c_user_data.wait_for_el);
            FetchElementDetailsFromWindowsConfig(runTaskData.rpa_config.win_config);
            ZALLATRAAutomationBase rootParent = GetRootWindowForDialog();
            ZALLATRAAutomationBase saveDialog = new ZRPAUIA3Automation();
            while (!saveDialog.IsElementAvailable() && ExtensionClass.IsTimeDiffNotGreaterThan(ht, waitForEl))
            {
                saveDialog.GetElement(rootParent, elementDetails, ZALLATRA_And_Condition.TYPE_CLASSNAME, runTaskData.rpa_config.win_config.ele_idx);
                if (!saveDialog.IsElementAvailable())
                {
                    Thread.Sleep(200);
                }
            }
            if (!saveDialog.IsElementAvailable())
            {
                throw new ElementNotAvailableException("Save Dialog not Found");
            }
            saveDialog.FetchElementDetails();
            SetPath(data.f_path, saveDialog, ht);
            // The file name box of the Save As dialog.
            UIElementDetails fileNameDetails = new UIElementDetails() { a_id = "1001", c_name = "Edit", program_name = ControlType.Edit.Id.ToString() };
            ZALLATRAAutomationBase fileNameEntry = GetButtonInDialogBox(saveDialog, ht, waitForEl, fileNameDetails);
            if (!fileNameEntry.IsElementAvailable())
            {
                throw new ElementNotAvailableException("Element is not captured");
            }
            fileNameEntry.SetFocusAndSetTextInElement(data.f_name);
            ZALLATRAAutomationBase saveButton = new ZRPAUIA3Automation();
            while (!saveButton.IsElementAvailable() && ExtensionClass.IsTimeDiffNotGreaterThan(ht, waitForEl))
            {
                saveButton.GetOkButtonFromDialog(saveDialog);
            }
            if (!saveButton.IsElementAvailable())
            {
                throw new ElementNotAvailableException("Save button not Found");
            }
            saveButton.SetFocus();
            SendKeys.SendWait("{ENTER}");
            if (fileExists)
            {
                // The overwrite prompt takes a moment to come up; Alt+Y and Alt+N are its buttons.
                Thread.Sleep(500);
                if (data.f_exists == "replace")
                {
                    SendKeys.SendWait("%y");
                }
                else
                {
                    SendKeys.SendWait("%n");
                    SendKeys.SendWait("{ESC}");
                    throw new InvalidFileOrFolderException("File \"" + data.f_name + "\" already exists");
                }
            }
            AddOutputVariable(runTaskData);
        }
    }
}
