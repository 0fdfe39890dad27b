/*
 * Implements the Excel open step. During configuration, it shows a file picker and returns the
 * chosen path as an RPAConfig. At run time, it starts Excel through COM and opens the workbook,
 * optionally showing it in front. It stores the application and workbook in the command's
 * excelInstances under the configured instance name for later steps, then publishes file details
 * as the task's output. In debug runs, the first open step of a command first warns about Excel
 * windows that are already open and, if the user agrees, kills those Excel processes.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;

namespace ZALLATRA
{
    class OpenExcel : ExcelAutomationTask
    {
        static string className = "OpenExcel";
        OpenSaveExcelOutput openExcelOutput;

        /// <summary>
        /// Stays null until Run has reached AddOutputVariable.
        /// </summary>
        public override IOutputUserData outputUserData { get => openExcelOutput; }

        /// <summary>
        /// Rejects a run payload that lacks excel_config or the open user data, before Run reads
        /// both.
        /// </summary>
        public override void ValidateRunServerContract()
        {
            if (runTaskData.rpa_config.excel_config == null)
            {
                throw new InvalidServerContractException("Invalid config received");
            }

            if (runTaskData.rpa_config.excel_user_data.open == null)
            {
                throw new InvalidServerContractException("Invalid OpenExcel userdata received");
            }
        }

        /// <summary>
        /// Only sub type "open_choose" opens a file dialog, with HandleBrowseFolderDialog as its
        /// callback; any other sub type completes the command at once with internalError. The
        /// method returns true in both cases, so the outcome is reported through the command and
        /// not through the return value.
        /// </summary>
        public override bool Config(ref object confOut, object confIn = null)
        {
            string loggerName = className + ".Config(::)";
            logger.Entry(loggerName);

            if (confData.sub_type == "open_choose")
            {
                systemDialog = new SystemDialog();
                systemDialog.ChooseFileOrFolderDialog(HandleBrowseFolderDialog, 60000, true, "Select Excel file", "Excel Files|*.xls;*.xlsx;*.xlsm;*.csv|All files|*");
            }
            else
            {
                rpaCommand.CompleteCommand(ErrorCode.internalError, ErrorConstants.GetErrorMsg(ErrorCode.internalError));
            }
            return true;
        }

        public override void AbortConfigOperation()
        {
            string loggerName = className + ".AbortConfigOperation";
            logger.Entry(loggerName);
            if (systemDialog != null)
            {
                // The dialog is found by its title, so this text must match the title passed to
                // ChooseFileOrFolderDialog in Config.
                CommonUtils.CloseBrowseDialog("Select Excel file");
            }
        }

        public override void Run()
        {
            string loggerName = className + ".Run";
            logger.Entry(loggerName);
            ExcelConfig excelConfig = runTaskData.rpa_config.excel_config;
            OpenUserData open = runTaskData.rpa_config.excel_user_data.open;


            // The check for Excel processes already running happens only in debug runs.
            if (rpaCommand.baseData.is_debug)
            {
                CloseExistingExcelInstancesIfNeeded();
            }

            try
            {

                // Excel.Application is created through its COM class (CLSID 00024500-0000-0000-C000-
                // 000000000046, as OpenExcelForConfig does); creating it fails with HResult
                // -2147221164 when Excel is not registered, which the catch below turns into
                // ExcelNotInstalled.
                Excel.Application excel = new Excel.Application();

                // Alerts and link-update prompts are turned off so that no modal Excel dialog
                // waits for input during automation.
                excel.DisplayAlerts = false;
                excel.AskToUpdateLinks = false;
                excel.Visible = open.showInstance;

                Workbook wb = OpenWorkbook(excel, open);
                if (open.showInstance)
                {
                    logger.Info(loggerName, "Maximizing the excel window and bringing it foreground");
                    // Bringing the window forward runs through Invoke on the main form's thread.
                    zallatraAutomation.zallatraInst.Invoke(new Action(() =>
                    {
                        BringExcelAppToForeground(excel);
                    }));
                }
                

                ExcelHolder excelHolder = new ExcelHolder()
                {
                    application = excel,
                    workbook = wb
                };
                // Indexer assignment replaces any holder already stored under the same instance
                // name.
                rpaCommand.excelInstances[excelConfig.instance] = excelHolder;

                AddOutputVariable();
            }
            catch(Exception ex)
            {
                if (ex.HResult == -2147221164)
                {
                    throw new ExcelNotInstalled("Excel not installed.");
                }
                else
                {
                    throw ex;
                }
            }
        }

        private void AddOutputVariable()
        {
            string loggerName = className + ".AddOutputVariable";
            logger.Entry(loggerName);
            OpenUserData open = runTaskData.rpa_config.excel_user_data.open;

            // An unsaved workbook has an empty Path, so only its Name is used. Example: Path
            // C:\data and Name a.xlsx give C:\data\a.xlsx, while a new Book1 gives just Book1.
            // File.Exists then checks Book1 relative to the current directory, and if it is not
            // found, created, size and modified stay null.
            string filePath = string.IsNullOrEmpty(workbook.Path) ? workbook.Name : Path.Combine(workbook.Path, workbook.Name);
            string createdAt = null, fileSize = null, modifiedAt = null;
            if (File.Exists(filePath))
            {
                logger.Info(loggerName, "File exists at filePath.");
                FileInfo fileInfo = new FileInfo(filePath);
                createdAt = fileInfo.CreationTime.ToString();
                fileSize = RPAUtils.FormatSize(fileInfo.Length);
                modifiedAt = fileInfo.LastWriteTime.ToString();
            }
            else
            {
                logger.Info(loggerName, "File does not exist at filePath. Setting createdAt, fileSize, modifiedAt to null.");
            }

            openExcelOutput = new OpenSaveExcelOutput()
            {
                f_name = workbook.Name,
                author = workbook.Author,
                created = createdAt,
                f_size = fileSize,
                location = workbook.Path,
                modified = modifiedAt,
                ro = workbook.ReadOnly.ToString()
            };
            AddOutputVariable(runTaskData);
        }


        /// <summary>
        /// Runs only for the first task in the command whose exact type is OpenExcel, so later open
        /// steps in the same command skip the prompt. The calling thread blocks on WaitOne while
        /// the prompt runs on the main form's thread. It must therefore not be called on that
        /// thread, or the button handlers could not run before the 60-second timeout.
        /// </summary>
        private void CloseExistingExcelInstancesIfNeeded()
        {
            string loggerName = className + ".CloseExistingExcelInstancesIfNeeded";
            logger.Entry(loggerName);

            if (rpaCommand.tasks.Find(t => t.GetType() == typeof(OpenExcel)) != this)
            {
                logger.Info(loggerName, "No need to close as the task is not a first open excel task");
                return;
            }

            Process[] excelProcesses = Process.GetProcessesByName("excel");
            string warningMessage = null;
            // One slot per process; slots for processes without a window title stay null and are
            // skipped when the message is built.
            string[] openExcelNames = new string[excelProcesses.Length];
            for (int i = 0; i < excelProcesses.Length; i++)
            {
                Process excelProc = excelProcesses[i];
                string mainWindowTitle = excelProc.MainWindowTitle;
                IntPtr mainWindowHandle = excelProc.MainWindowHandle;
                // Only processes with a window title trigger the warning, but choosing to close
                // all kills every process in excelProcesses, windowless ones included.
                if(mainWindowTitle.Length > 0)
                {
                    if(warningMessage == null)
                    {
                        warningMessage = "One or more Excel processes are already running. It's recommended to close all Excel processes before running automation processes. The following Excel processes are currently running :";
                    }
                    // Example: a title "Budget.xlsx - Excel" is listed as "Budget.xlsx".
                    string displayName = mainWindowTitle.Replace(" - Excel", "");
                    openExcelNames[i] = displayName;
                }
            }

            if (warningMessage != null)
            {
                //EventWaitHandle efficiently synchronizes access to a shared resource.
                EventWaitHandle eventWaitHandler = new EventWaitHandle(false, EventResetMode.ManualReset);
                HelpTipForm helpTip = new HelpTipForm();
                helpTip.Width = 520;
                helpTip.customHeight = 130;
                helpTip.messageAlignment = HorizontalAlignment.Left;
                // Starts true, so a timeout without any button press is treated the same as
                // Cancel.
                bool throwException = true;

                helpTip.SkipHandler += (sender, e) =>
                {
                    throwException = true;
                    eventWaitHandler.Set();
                };

                helpTip.okButtonHandler += (sender, e) =>
                {
                    throwException = false;
                    eventWaitHandler.Set();
                };

                zallatraAutomation.zallatraInst.Invoke(new Action(() =>
                {
                    List<RTFElement> rTFElements = new List<RTFElement>()
                    {
                        new RTFElement()
                        {
                            Text = warningMessage
                        }
                    };
                    if (openExcelNames.Length > 0)
                    {
                        foreach (var excelName in openExcelNames)
                        {
                            if (excelName.IsNonNullNonEmpty())
                            {
                                rTFElements.Add(new RTFElement()
                                {
                                    Text = excelName,
                                    IsBold = true,
                                    NewLine = true
                                });
                            }
                        }
                    }
                    helpTip.RTFElements = rTFElements;
                    helpTip.OkButtonTitle = "Close all and continue";
                    helpTip.SkipButtonTitle = "Cancel execution ";

                    helpTip.TopMost = true;
                    helpTip.Show();
                }));
                // WaitOne returns false after 60000 ms with no button pressed, which leads to
                // TimeoutException below; true while throwException is still set means Cancel was
                // clicked.
                bool wait = eventWaitHandler.WaitOne(60000);
                if (throwException)
                {
                    zallatraAutomation.zallatraInst.Invoke(new Action(() =>
                    {
                        helpTip.Close();
                    }));
                    if (wait)
                    {
                        throw new ExcelOperationCancelledException("Excel execution canceled by the user.");
                    }
                    else
                    {
                        throw new TimeoutException("Operation has timed out. Please try again.");
                    }
                }
                else
                {
                    // Choosing Close all clears configExcelInstances and kills each listed Excel
                    // process that has not already exited; execution then continues to start a new
                    // Excel.
                    zallatraAutomation.configExcelInstances.Clear();
                    foreach (var process in excelProcesses)
                    {
                        if (!process.HasExited)
                        {
                            process.Kill();
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Builds the configuration result, holding only the chosen file path in f_path.
        /// </summary>
        public override void CreateConfigInstanceToSend(string filePath)
        {
            string loggerName = className + ".CreateConfigInstanceToSend";
            logger.Entry(loggerName);
            confData.ret_obj.ret_value = new RPAConfig()
            {
                excel_user_data = new ExcelUserData()
                {
                    open= new OpenUserData()
                    {
                        f_path = filePath
                    }
                }
            };
        }
    }
}
