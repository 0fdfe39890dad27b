using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json;
using System;
using System.Threading;
using System.Windows.Forms;

namespace ZALLATRA
{
    /// <summary>
    /// Activates a worksheet by name or by index; during configuration it follows the active sheet
    /// in Excel and reports it.
    /// </summary>
    class SwitchSheet : ExcelAutomationTask
    {
        private static string classname = "SwitchSheet";

        AppEvents_SheetActivateEventHandler sheetActivateHandler;
        bool sheetPartiallyOpen;

        public override string configPopupTitle
        {
            get
            {
                return "Switch sheet configuration";
            }
        }

        //Opens a config webform, attaches a watcher, send the selection to bot
        public override bool Config(ref object confOut, object confIn = null)
        {
            string methodName = classname + ".Config(::)";
            logger.Entry(methodName);
            return ExcelActiveSheetChangeConfiguration();
        }

        protected bool ExcelActiveSheetChangeConfiguration()
        {
            string methodName = classname + ".ExcelActiveSheetChangeConfiguration";
            logger.Entry(methodName);

            // A "refresh_sheets" request only reloads the sheet list and does not open the config
            // form.
            if (confData.sub_type == "refresh_sheets")
            {
                return RefreshSheets(confData);
            }

            // The form is built on the UI thread of the main instance through Invoke.
            zallatraAutomation.zallatraInst.Invoke(new Action(() =>
            {
                System.Drawing.Point point;
                excelConfigForm = new ExcelConfigForm(this,ConfigBrowser.ES_SWITCH_SHEET, out point);
                excelConfigForm.Text = configPopupTitle;
                excelConfigForm.ShowInTaskbar = false;
                excelConfigForm.Opacity = 100;
                excelConfigForm.TopMost = false;
                excelConfigForm.topLocation = point;
                excelConfigForm.childComplete = ChildComplete;
                sheetPartiallyOpen = false;
                systemDialog = new SystemDialog();
            }
            ));
            //opening or connecting only if not already open
            OpenExcelForConfig(true);
            if (application == null || workbook == null)
            {
                throw new ApplicationException("Excel application or Workbook not found");
            }
            //show the current sheet in the webform
            zallatraAutomation.zallatraInst.Invoke(new Action(() =>
            {
                ActiveSheetChanged(excelConfigForm,workbook.ActiveSheet);
            }
            ));

            //following event handler is attached to check whether user has selected any other sheet
            //on user selection it is handled by ActiveSheetChanged
            sheetActivateHandler = new AppEvents_SheetActivateEventHandler(OnSheetActivate);
            // This handler must be detached in OnConfigDone or OnConfigClosed, or sheet changes
            // keep reaching this task after configuration ends.
            application.SheetActivate += sheetActivateHandler;

            return true;
        }

        private void ChildComplete()
        {
            string methodName = classname + ".ChildComplete";
            logger.Entry(methodName);
            // The form is shown and laid out: its answers now reach this task.
            excelConfigForm.completionHandler += OnConfigDone;
            excelConfigForm.closeCallHandler += OnConfigClosed;
            excelConfigForm.timeoutHandler += OnConfigTimedOut;
        }

        private void ConfigCompleted(ErrorCode errorCode = ErrorCode.none, string errorMessage = null)
        {
            BringBrowserForeground();
            rpaCommand.CompleteCommand(errorCode, errorMessage);
        }

        //in case user picks another sheet form excel, config webform is synced to that sheet
        //taken in the necessary set of values
        void ActiveSheetChanged(ExcelConfigForm excelConfigForm,Worksheet sheet)
        {
            string methodName = classname + ".ActiveSheetChanged";
            logger.Entry(methodName);
            // Selection is always stored by name, taken from the sheet now active in Excel.
            selectedUserData = new ExcelUserData()
            {
                switchSheet = new SwitchSheetUserData()
                {
                    active_sheet = "name"
                },
                sheet_name = sheet.Name
            };
            excelConfigForm.SheetName = sheet.Name;
            excelConfigForm.RedefineUI();
        }


        public override void Run()
        {
            string methodName = classname + ".Run";
            logger.Entry(methodName);
            ExcelUserData eud = runTaskData.rpa_config.excel_user_data;
            try
            {
                // A selection mode other than Name or Index does nothing and raises no error.
                switch (eud.switchSheet.sheetSelectionBy)
                {
                    case ExcelActiveSheetBy.Name:
                        workbook.Worksheets[rpaCommand.ReplaceText(eud.sheet_name, 1)].Activate();
                        break;
                    case ExcelActiveSheetBy.Index:
                        // Index follows Excel's Worksheets collection, which starts at 1; a text
                        // that is not an integer makes Parse fail and ends up as sheet not found.
                        workbook.Worksheets[int.Parse(rpaCommand.ReplaceText(eud.switchSheet.sheet_index, 1))].Activate();
                        break;
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                logger.Error(methodName, e);
                // Every failure, a parse error included, is reported as sheet not found; the
                // original error is only logged.
                throw new ExcelSheetNotFoundException("Sheet does not exist.");
            }
        }

        //sync webform and send config done, if config was done while partially open webfrom
        private void OnConfigDone(object sender, EventArgs oArg)
        {
            if (application != null)
            {
                //finally remove the event handler
                application.SheetActivate -= sheetActivateHandler;
            }
            // The instance moves from excel_instance to excel_config, and the temporary fields are
            // cleared before sending.
            confData.excel_config = new ExcelConfig()
            {
                instance = confData.excel_instance
            };
            confData.adtnl_info = null;
            confData.excel_instance = null;
            confData.excel_user_data = selectedUserData;

            //construct and send config message
            ConfigResponse output = new ConfigResponse()
            {
                opr = message.msg.opr,
                data = confData
            };
            // Null and default values are left out of the JSON sent to the server.
            zallatraAutomation.SendJsonDataToServer(RPAUtils.Serialize(output, NullValueHandling.Ignore, DefaultValueHandling.Ignore));

            ConfigCompleted();
        }

        private void OnConfigClosed(object sender, EventArgs closeArg)
        {
            //need to fork another thread since closedialog needs to interact with user event might lock
            Thread t = new Thread(new ThreadStart(() =>
            {
                if (application != null)
                {
                    //finally remove the event handler
                    application.SheetActivate -= sheetActivateHandler;
                }
                ConfigCompleted(ErrorCode.excelOperationCancelledByUser, "Config action aborted");
                return;
            }));
            t.Start();
        }

        private void OnConfigTimedOut(object sender, EventArgs closeArg)
        {
            //config not partially open, closed due to timeout
            ConfigCompleted(ErrorCode.excelOperationTimedOut, "Excel operation timed out");
        }

        //while user selects another sheet, webform is synced to the user selection
        private void OnSheetActivate(object sheet)
        {
            // Excel raises this event on its own thread, so the form update is sent to the UI
            // thread.
            zallatraAutomation.zallatraInst.Invoke(new Action(() =>
            {
                ActiveSheetChanged(excelConfigForm,workbook.ActiveSheet);
            }
            ));
        }
    }
}
