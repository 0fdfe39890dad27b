/*
 * Drives Excel through COM interop for an automation step. In CONFIG mode it opens the workbook
 * named by the server data and shows a floating ExcelConfigForm that follows the user's cell
 * selection, then sends back the chosen sheet, header row, table or range as JSON. In RUN mode it
 * only checks that the run data and an already opened workbook are present. The Excel application
 * and workbook live in an ExcelHolder looked up per operation, so OpenExcelForConfig must register
 * a holder before the form, the sheet listing or the header helpers touch workbook. Selection
 * handlers store the latest sheet, table, header row and selector in fields, which the form's
 * completion and validation handlers later read. Every config path ends in
 * rpaCommand.CompleteCommand, after the selection handler is detached and the window captured at
 * open time is brought back to the front.
 */
using Microsoft.Office.Interop.Excel;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;
using Application = Microsoft.Office.Interop.Excel.Application;
using Excel = Microsoft.Office.Interop.Excel;
using Keys = OpenQA.Selenium.Keys;
using Exception = System.Exception;
using Regex = System.Text.RegularExpressions.Regex;
using Screen = System.Windows.Forms.Screen;
using Timer = System.Threading.Timer;
using Range = Microsoft.Office.Interop.Excel.Range;
using File = System.IO.File;
using Clipboard = System.Windows.Forms.Clipboard;
using Window = System.Windows.Window;
using Color = System.Windows.Media.Color;

namespace ZALLATRA
{
    /// <summary>
    /// Subclasses supply the popup title, whether whole-sheet selections are accepted, and what
    /// CreateConfigInstanceToSend writes into confData; the base Run only logs.
    /// </summary>
    class ExcelAutomationTask : ZALLATRATask
    {
        /// <summary>
        /// Handle of the window that was in the foreground when OpenExcelForConfig ran;
        /// BringBrowserForeground restores it when configuration ends. It stays zero until
        /// OpenExcelForConfig has run.
        /// </summary>
        IntPtr browserWindowPtr;
        /// <summary>
        /// Kept in a field because the anonymous handler cannot be named again; ConfigCompleted
        /// detaches this exact delegate from application.SheetSelectionChange.
        /// </summary>
        AppEvents_SheetSelectionChangeEventHandler sheetSelectionHandler;
        protected ExcelConfigForm excelConfigForm;
        /// <summary>
        /// Set by UpdateConfigTip from the worksheet of the latest Header or Range selection, and
        /// read by the completion and validation handlers as the sheet to report or check.
        /// </summary>
        private string selectedSheetName;
        /// <summary>
        /// Name of the table under the latest live selection on a Table form; null when the
        /// selection touches no table.
        /// </summary>
        private string selectedTableName;
        /// <summary>
        /// Row number text produced by HeaderRowForRange for the latest valid header selection; in
        /// filter mode the validation handler falls back to it when the form holds no confirmed
        /// header.
        /// </summary>
        private string selectedHeaderRow;
        /// <summary>
        /// Selector built from the latest range selection by ExcelUserDataForRange; the completion
        /// handler returns it, after rewriting it when it is an autofill source.
        /// </summary>
        protected ExcelUserData selectedUserData;
        private static string className = "ExcelAutomationTask";
        /// <summary>
        /// Type.Missing, passed for optional COM parameters so that Excel applies its own defaults.
        /// </summary>
        protected object missingValue = Type.Missing;

        public SystemDialog systemDialog;

        override public bool ConfigureNeedsMouseHoverHighlight { get { return false; } }

        override public bool ShouldHideActiveBrowser { get { return false; } }

        /// <summary>
        /// Title set on the config popup by ShowConfigTip; null unless a subclass overrides it.
        /// </summary>
        virtual public string configPopupTitle { get { return null; } }

        /// <summary>
        /// When false, ExcelUserDataForRange rejects a selection that spans the whole sheet; a
        /// subclass returns true to accept it as EntireWorkSheet.
        /// </summary>
        virtual protected bool entireSheetConfigAllowed { get { return false; } }

        /// <summary>
        /// Key of this step's config holder in configExcelInstances; a workflow id "w7" with
        /// instance "2" gives "w7_2". It reads confData.excel_instance live, so code that nulls
        /// that field must first finish every lookup through excelHolder.
        /// </summary>
        public string configInstanceId { get { return confData.user_workflow_id + "_" + confData.excel_instance; } }

        /// <summary>
        /// Resolves the holder for the current operation. RUN looks up the run config's instance in
        /// rpaCommand.excelInstances, and CONFIG looks up configInstanceId in configExcelInstances.
        /// Any other operation, or a key that is not present, gives null.
        /// </summary>
        private ExcelHolder excelHolder
        {
            get
            {
                ExcelHolder h = null;
                switch (rpaCommand.operation)
                {
                    case "RUN":
                        rpaCommand.excelInstances.TryGetValue(runTaskData.rpa_config.excel_config.instance, out h);
                        break;
                    case "CONFIG":
                        zallatraAutomation.configExcelInstances.TryGetValue(configInstanceId, out h);
                        break;
                }
                return h;
            }
        }

        /// <summary>
        /// Null when no holder is registered, which ConfigCompleted and OpenExcelForConfig test
        /// for.
        /// </summary>
        public Application application { get { return excelHolder?.application; } }

        /// <summary>
        /// The getter yields null without a holder, but the setter writes through to the holder and
        /// so needs one to exist.
        /// </summary>
        public Workbook workbook { get { return excelHolder?.workbook; } set { excelHolder.workbook = value; } }

        override public void PreRun()
        {
        }

        override public void AbortConfigOperation()
        {
            string me = className + ".AbortConfigOperation";
            logger.Entry(me);
            if (excelConfigForm != null)
            {
                // The form belongs to the UI thread, so it is closed there through Invoke on
                // zallatraInst.
                zallatraAutomation.zallatraInst.Invoke(new Action(delegate ()
                {
                    excelConfigForm.Close();
                }));
            }
        }

        virtual protected void CloseConfigExcelInstance()
        {
            string me = className + ".CloseConfigExcelInstance";
            logger.Entry(me);
            // Passes the holder found under configInstanceId, so confData.excel_instance must
            // still hold its original value when this runs.
            zallatraAutomation.CloseConfigHolder(excelHolder);
        }

        override public void ValidateConfigServerContract()
        {
            string me = className + ".ValidateConfigServerContract";
            logger.Entry(me);
            if (confData == null)
            {
                throw new InvalidServerContractException("Invalid config data received");
            }
        }

        override public void ValidateRunServerContract()
        {
            string me = className + ".ValidateRunServerContract";
            logger.Entry(me);
            // Both null checks must come before the workbook check, because workbook goes through
            // excelHolder, which in RUN mode reads runTaskData.rpa_config.excel_config.instance.
            if (runTaskData.rpa_config?.excel_user_data == null)
            {
                throw new InvalidServerContractException("Excel Userdata must not be null");
            }
            if (runTaskData.rpa_config?.excel_config == null)
            {
                throw new InvalidServerContractException("Excel Config must not be null");
            }
            // The workbook is not opened here; a holder must already be registered under the run
            // instance in rpaCommand.excelInstances.
            if (workbook == null)
            {
                throw new ExcelFileNotFoundException("Excel workbook is not found");
            }
        }
        override public void ValidateRecordServerContract()
        {
            string me = className + ".ValidateRecordServerContract";
            logger.Entry(me);
            // This task has no record mode; this check and Record both throw
            // InvalidOperationException.
            throw new InvalidOperationException();
        }

        override public bool Config(ref object confOut, object confIn = null)
        {
            string me = className + ".Config(::)";
            logger.Entry(me);
            // The sub type "refresh_sheets" only lists the sheet names and completes at once.
            // Every other sub type opens the interactive form, which completes later from its
            // event handlers, so true here does not mean the command has finished.
            if (confData.sub_type == "refresh_sheets")
            {
                return RefreshSheets(confData);
            }
            return OpenExcelConfigurationForm(confData);
        }
        override public bool Record(ref object recOut, object recIn = null)
        {
            string me = className + ".Record(::)";
            logger.Entry(me);
            throw new InvalidOperationException();
        }

        override public void Run() {
            // The base run does nothing beyond logging; subclasses carry out the actual Excel
            // action.
            string me = className + ".Run";
            logger.Entry(me);
        }

        protected void RemoveRunHolder()
        {
            string me = className + ".RemoveRunHolder";
            logger.Entry(me);
            // After this, excelHolder in RUN mode finds nothing for the instance, so application
            // and workbook become null.
            rpaCommand.excelInstances.Remove(runTaskData.rpa_config.excel_config.instance);
        }

        /// <summary>
        /// Excel's errors for a bad range and a missing sheet as the step's errors, as the other
        /// steps map them; any other error is kept.
        /// </summary>
        protected Exception RangeOrSheetError(Exception e)
        {
            if (e.HResult == -2146827284 || e.HResult == -2147352571)
            {
                return new ExcelInvalidRangeException("Invalid cell address or range provided.");
            }
            if (e.HResult == -2147352565)
            {
                return new ExcelSheetNotFoundException("Sheet does not exist.");
            }
            return e;
        }

        protected void BringBrowserForeground()
        {
            string me = className + ".BringBrowserForeground";
            logger.Entry(me);
            // Uses the handle captured by OpenExcelForConfig; if that never ran, the handle is
            // zero.
            NativeUtils.SetForegroundWindow(browserWindowPtr);
        }

        protected Range ColumnForAlphanumericIndex(Worksheet worksheet, string index)
        {
            string me = className + ".ColumnForAlphanumericIndex";
            logger.Entry(me);
            Range column;
            // A numeric index selects by position, so "3" gives column C; any other text, such as
            // "C", is passed to Excel as a column reference.
            if (int.TryParse(index, out int result))
            {
                column = worksheet.Columns[result];
            }
            else
            {
                column = worksheet.Columns[index];
            }
            return column;
        }

        protected string ColumnNameOfRange(Range columnRange)
        {
            // For a whole column the A1 address looks like "$B:$B", and the regex captures the
            // letters between the first "$" and the ":", giving "B". A single cell such as "$B$4"
            // has no colon, so the result is the empty string.
            string address = columnRange.get_Address(missingValue, missingValue, XlReferenceStyle.xlA1, missingValue, missingValue);
            Regex regex = new Regex(@"(\$)(\w*):");
            if (regex.IsMatch(address))
            {
                return regex.Match(address).Groups[2].Value;
            }
            return "";
        }

        protected Excel.Range FirstFilledCellOfRange(Excel.Range range)
        {
            // Find without an After argument starts after the range's first cell and reaches that
            // cell only after wrapping, so the first cell is tested here to make sure it is
            // returned whenever it is filled.
            Excel.Range cell = range.Cells[1];
            if (cell.Value != null)
            {
                return cell;
            }
            // "*" matches any non-empty cell, and xlByColumns scans down each column before moving
            // right. Find returns null when nothing in the range is filled, and so does this
            // method.
            var cell1 = range.Find("*", Type.Missing, Type.Missing, Type.Missing, XlSearchOrder.xlByColumns, XlSearchDirection.xlNext, false);
            return cell1;
        }

        protected Range LastCellUsed(Range range)
        {
            // Searching backwards from the start wraps to the end: by rows it finds the last
            // filled row, and by columns the last filled column. Their maxima give the
            // bottom-right corner of the filled block, which may itself be empty. The range must
            // contain at least one filled cell, since both results are read without a null check.
            Range lastCellInRow = range.Find("*", Type.Missing, Type.Missing, Type.Missing, XlSearchOrder.xlByRows, XlSearchDirection.xlPrevious, false);
            Range lastCellInCol = range.Find("*", Type.Missing, Type.Missing, Type.Missing, XlSearchOrder.xlByColumns, XlSearchDirection.xlPrevious, false);
            int row = lastCellInRow.Row;
            if (row < lastCellInCol.Row)
            {
                row = lastCellInCol.Row;
            }
            int col = lastCellInRow.Column;
            if (col < lastCellInCol.Column)
            {
                col = lastCellInCol.Column;
            }
            return range[row, col];
        }

        protected bool IsEmptySheet(Excel.Worksheet worksheet)
        {
            // A sheet counts as empty exactly when FirstFilledCellOfRange finds nothing among its
            // cells.
            var filledCell = FirstFilledCellOfRange(worksheet.Cells);
            return filledCell == null;
        }

        protected Tuple<Range, Range> UsedRangeInSheet(Excel.Worksheet worksheet)
        {
            // Applied to all of the sheet's cells, UsedRangeInRow yields the first filled cell and
            // a cell in the last filled column, or null for an empty sheet.
            return UsedRangeInRow(worksheet.Cells);
        }

        protected Tuple<Range, Range> UsedRangeInRow(Excel.Range rowRange)
        {
            // Searching backwards by columns lands in the rightmost filled column, and searching
            // backwards by rows lands in the last filled row. On a single row both point at its
            // rightmost filled cell: with B3 and E3 filled, both give E3. If either search returns
            // null the range is empty and the method returns null.
            var lastCellInRow = rowRange.Cells.Find("*", Type.Missing, Type.Missing, Type.Missing, XlSearchOrder.xlByColumns, XlSearchDirection.xlPrevious, false);
            if (lastCellInRow == null)
            {
                return null;
            }
            var usedRow = rowRange.Cells.Find("*", Type.Missing, Type.Missing, Type.Missing, XlSearchOrder.xlByRows, XlSearchDirection.xlPrevious, false);
            if (usedRow == null)
            {
                return null;
            }
            // Keeps whichever of the two found cells lies further right as the end cell.
            if (usedRow.Column > lastCellInRow.Column)
            {
                lastCellInRow = usedRow;
            }
            // Item1 is the first filled cell found column by column and Item2 is the end cell; the
            // example above gives the pair B3 and E3.
            return System.Tuple.Create<Excel.Range, Excel.Range>(FirstFilledCellOfRange(rowRange), lastCellInRow);
        }

        /// <summary>
        /// Returns the header row the run should use for userData, or null when userData has no
        /// header or the sheet has no filled cell.
        /// </summary>
        protected Excel.Range FindHeaderRowRangeForUserData(Excel.Worksheet worksheet, ExcelUserData userData)
        {
            if (!userData.hasHeader) return null;
            // A header_index that does not parse after text replacement leaves index at 0, which
            // falls through to the automatic search below.
            int.TryParse(rpaCommand.ReplaceText(userData.header_index), out int index);
            if (userData.headerOption == ExcelHeaderOption.specificRow && index > 0)
            {
                return worksheet.Rows[index];
            }
            // The automatic search starts from the row of the first filled cell.
            var filledCell = FirstFilledCellOfRange(worksheet.Cells);
            if (filledCell == null)
            {
                return null;
            }
            int row = filledCell.Row;
            int usedCellColIndex = 0;
            int i;
            // Scans at most ten rows from there, never past row 2^20 (1,048,576). A row is chosen
            // only if every cell between its first and last used column holds non-numeric text,
            // and it reaches further right than the first non-empty row. A title in A1 (last
            // column 1) with labels in A3:E3 (last column 5) picks row 3. When no row qualifies,
            // the first filled row is returned.
            for (i = row; i < (row + 10) && i < Math.Pow(2, 20); i++)
            {
                Excel.Range currentRow = worksheet.Rows[i];
                var firstToLastCell = UsedRangeInRow(currentRow);
                var lastUsedCell = firstToLastCell?.Item2;
                var firstUsedCell = firstToLastCell?.Item1;
                if (firstUsedCell != null && lastUsedCell != null)
                {
                    // Only the first non-empty row scanned sets the width that later rows must
                    // exceed, so that row itself can never qualify.
                    if (usedCellColIndex == 0) usedCellColIndex = lastUsedCell.Column;
                    bool isHeadersPossible = true;
                    int lastColIndex = lastUsedCell.Column;
                    for (int colIndex = lastColIndex; colIndex >= firstUsedCell.Column; colIndex--)
                    {
                        // Value2 is converted to text: an empty cell gives null and a number such
                        // as 42 parses as a double, and either one rules the row out.
                        var cellValue = Convert.ToString(currentRow.Cells[colIndex].Value2);
                        if (cellValue == null || double.TryParse(cellValue, out double number))
                        {
                            isHeadersPossible = false;
                            break;
                        }
                    }
                    if (isHeadersPossible && usedCellColIndex < lastColIndex)
                    {
                        row = i;
                        break;
                    }
                }
            }
            return worksheet.Rows[row];
        }

        /// <summary>
        /// Maps the server's sub_type to a form layout. An empty or unmatched sub_type falls back
        /// to the step type, and an unknown step type throws.
        /// </summary>
        private ExcelConfigFormType configFormType(ConfigData configData)
        {
            if (ExtensionClass.IsNonNullNonEmpty(configData.sub_type))
            {
                switch (configData.sub_type)
                {
                    case "select_header":
                    case "filter_indicate_sheet":
                        // Header forms pick a header row. For each step, the _1, _2 and _3 sub
                        // types pick a row, a column or a range.
                        return ExcelConfigFormType.Header;
                    case "deleteExcel_1":
                    case "formatExcel_1":
                    case "readExcel_1":
                    case "writeExcel_1":
                        return ExcelConfigFormType.Row;
                    case "deleteExcel_2":
                    case "formatExcel_2":
                    case "readExcel_2":
                    case "writeExcel_2":
                        return ExcelConfigFormType.Column;
                    case "formatExcel_3":
                    case "deleteExcel_3":
                    case "readExcel_3":
                    case "writeExcel_3":
                    case "find_range":
                    case "afTgtRange":
                    case "afSrcRange":
                        return ExcelConfigFormType.Range;
                    case "filter_indicate_table":
                        return ExcelConfigFormType.Table;
                }
            }
            // Generic forms: read and write steps accept any range plus a header, delete accepts
            // any range alone; these reach the default case of the completion handler.
            switch (configData.type)
            {
                case "readExcel":
                    return ExcelConfigFormType.AnyRangeAndHeader;
                case "writeExcel":
                    return ExcelConfigFormType.AnyRangeAndHeader;
                case "deleteExcel":
                    return ExcelConfigFormType.AnyRange;
                default:
                    throw new InvalidServerContractException("Unknown type received");
            }
        }

        protected bool RefreshSheets(ConfigData configData)
        {
            // Opens the workbook without showing Excel, since only the sheet names are needed.
            OpenExcelForConfig(false);
            List<string> sheetList = new List<string>();
            foreach (Worksheet sheet in workbook.Worksheets)
            {
                sheetList.Add(sheet.Name);
            }
            ExcelConfig excelConfig = new ExcelConfig
            {
                sheet_list = sheetList
            };
            confData.ret_obj.ret_value = new RPAConfig
            {
                excel_config = excelConfig
            };
            // The response is serialized with null values ignored, so nulling adtnl_info and
            // excel_instance leaves them out of the JSON.
            confData.adtnl_info = null;
            var configInstance = confData.excel_instance;
            confData.excel_instance = null;
            ConfigResponse resp = new ConfigResponse
            {
                opr = message.msg.opr,
                data = confData
            };
            zallatraAutomation.SendJsonDataToServer(RPAUtils.Serialize(resp, NullValueHandling.Ignore, DefaultValueHandling.Ignore));
            // excel_instance is restored before closing because CloseConfigExcelInstance finds the
            // holder through configInstanceId, which is built from it.
            confData.excel_instance = configInstance;
            CloseConfigExcelInstance();
            rpaCommand.CompleteCommand(ErrorCode.none);
            return true;
        }

        protected bool OpenExcelConfigurationForm(ConfigData configData)
        {
            string me = className + ".OpenExcelConfigurationForm";
            logger.Entry(me);
            // Opens Excel visibly; from here application and workbook resolve through the config
            // holder.
            OpenExcelForConfig();
            if (application == null || workbook == null)
            {
                throw new System.ApplicationException("Excel application or Workbook not found");
            }

            excelConfigForm = new ExcelConfigForm();
            // configFormType throws for an unknown step type, before any handler is attached.
            excelConfigForm.FormType = configFormType(configData);

            // The form is shown on the UI thread. The first update passes fromIndication false, so
            // a starting selection that does not fit the form leaves the form's values unchanged
            // instead of clearing them.
            zallatraAutomation.zallatraInst.Invoke(new Action(delegate ()
            {
                ShowConfigTip(excelConfigForm);
                UpdateConfigTip(excelConfigForm, application.ActiveCell, application.ActiveSheet, false);
            }));
            
            // Each selection change is marshalled to the UI thread with Invoke before the form is
            // updated with the new range and sheet.
            sheetSelectionHandler = new AppEvents_SheetSelectionChangeEventHandler(delegate (dynamic sheet, Range range)
            {
                zallatraAutomation.zallatraInst.Invoke(new Action(delegate ()
                {
                    UpdateConfigTip(excelConfigForm, range, sheet);
                }));
            });

            // Runs when the user confirms. It builds the reply from the fields stored by
            // UpdateConfigTip, completes the command, and then sends confData to the server.
            excelConfigForm.completionHandler += delegate (object sender, EventArgs oArg)
            {
                ConfigResponse resp;
                ExcelConfigFormType configFormType = this.configFormType(confData);
                switch (configFormType)
                {
                    case ExcelConfigFormType.Row:
                    case ExcelConfigFormType.Column:
                    case ExcelConfigFormType.Range:
                        // For an autofill source, the chosen selector moves into
                        // auto_fill.src_range and selector is cleared, so the reply carries it
                        // only as the source.
                        if (confData.sub_type == "afSrcRange")
                        {
                            AutofillRange auto = new AutofillRange();
                            auto.src_range = selectedUserData.selector;
                            selectedUserData.auto_fill = auto;
                            selectedUserData.selector = null;
                        }
                        confData.ret_obj.ret_value = new RPAConfig
                        {
                            excel_user_data = selectedUserData
                        };
                        break;
                    case ExcelConfigFormType.Header:
                        if (confData.sub_type == "filter_indicate_sheet")
                        {
                            // Filter on a sheet returns the header row together with the columns
                            // found under it. A null column list, returned when the header sits on
                            // the last sheet row, ends the command with an invalid range error and
                            // sends no reply.
                            List<ExcelColumn> colList = ConfigHeaderColumns(selectedSheetName, excelConfigForm.confirmedHeaderValue);
                            if (colList == null)
                            {
                                ConfigCompleted(ErrorCode.excelInvalidRange, "Invalid range selected");
                                return;
                            }
                            ExcelConfig excelConfig = new ExcelConfig
                            {
                                header_row = excelConfigForm.confirmedHeaderValue,
                                col_list = colList
                            };
                            ExcelUserData excelUserData = new ExcelUserData
                            {
                                sheet_name = selectedSheetName
                            };
                            confData.ret_obj.ret_value = new RPAConfig
                            {
                                excel_config = excelConfig,
                                excel_user_data = excelUserData
                            };
                        }
                        else
                        {
                            // A plain header selection returns only the sheet and the confirmed
                            // row, sent as an "input" header index.
                            confData.ret_obj.ret_value = new RPAConfig
                            {
                                excel_user_data = new ExcelUserData
                                {
                                    sheet_name = selectedSheetName,
                                    header_option = "input",
                                    header_index = excelConfigForm.confirmedHeaderValue
                                }
                            };
                        }
                        break;
                    case ExcelConfigFormType.Table:
                        // Passing a table name makes ConfigHeaderColumns read the table's own
                        // header row, and header_row is reported as "1" whatever row the table
                        // starts on.
                        List<ExcelColumn> colList2 = ConfigHeaderColumns(selectedSheetName, null, selectedTableName);
                        if (colList2 == null)
                        {
                            ConfigCompleted(ErrorCode.excelInvalidRange, "Invalid range selected");
                            return;
                        }
                        confData.ret_obj.ret_value = new RPAConfig
                        {
                            excel_config = new ExcelConfig
                            {
                                header_row = "1",
                                col_list = colList2
                            },
                            excel_user_data = new ExcelUserData
                            {
                                sheet_name = selectedSheetName,
                                filter = new FilterUserData
                                {
                                    table_name = selectedTableName
                                },
                            }
                        };
                        break;
                    default:
                        // Generic forms: no confirmed header means "default", otherwise the row is
                        // sent as an "input" index. These results go straight into confData rather
                        // than ret_obj, and excel_config.instance is copied before excel_instance
                        // is nulled below.
                        selectedUserData.header_option = ExtensionClass.IsNullOrEmpty(excelConfigForm.confirmedHeaderValue) ? "default" : "input";
                        selectedUserData.header_index = excelConfigForm.confirmedHeaderValue;
                        confData.excel_config = new ExcelConfig
                        {
                            instance = confData.excel_instance
                        };
                        confData.excel_user_data = selectedUserData;
                        break;
                }
                // ConfigCompleted must run before excel_instance is nulled, because it reaches
                // application through configInstanceId to detach the selection handler.
                ConfigCompleted();
                confData.adtnl_info = null;
                confData.excel_instance = null;
                resp = new ConfigResponse
                {
                    opr = message.msg.opr,
                    data = confData
                };
                zallatraAutomation.SendJsonDataToServer(RPAUtils.Serialize(resp, NullValueHandling.Ignore, DefaultValueHandling.Ignore));            
            };

            // Closing the form completes the command as cancelled on a separate thread, so the
            // handler returns without waiting for the completion.
            excelConfigForm.closeCallHandler += delegate (object sender, EventArgs closeArg)
            {
                new Thread(() =>
                {
                    ConfigCompleted(ErrorCode.excelOperationCancelledByUser, "Excel config action aborted");
                }).Start();                
            };

            excelConfigForm.timeoutHandler += delegate (object sender, EventArgs closeArg)
            {
                ConfigCompleted(ErrorCode.excelOperationTimedOut, "Excel operation timed out");
            };

            // Runs when the user submits a header row. In filter mode an empty confirmed value
            // falls back to the row last selected, and a null row skips validation. Any failure is
            // shown on the form through errorText, with fixed messages for empty and duplicate
            // headers.
            excelConfigForm.validationCallHandler += delegate (object sender, EventArgs closeArg)
            {
                try
                {
                    string currentHeaderRow;
                    if (excelConfigForm.action == ScreenAction.filter)
                    {
                        if (ExtensionClass.IsNonNullNonEmpty(excelConfigForm.confirmedHeaderValue))
                        {
                            currentHeaderRow = excelConfigForm.confirmedHeaderValue;
                        }
                        else
                        {
                            currentHeaderRow = selectedHeaderRow;
                        }
                    }
                    else
                    {
                        currentHeaderRow = excelConfigForm.confirmedHeaderValue;
                    }
                    if (currentHeaderRow == null)
                    {
                        return;
                    }
                    ValidateDuplicateOrEmptyHeader(selectedSheetName, currentHeaderRow);
                }
                catch (Exception e)
                {
                    string error = e.Message;
                    if (e is ExcelEmptyHeaderFoundException)
                    {
                        error = "Empty header found in the selected row.";
                    }
                    else if (e is ExcelDuplicateHeadersFoundException)
                    {
                        error = "Duplicate column headers found in the selected row.";
                    }
                    excelConfigForm.errorText = error;
                }
            };

            // The selection handler is attached last, once every form handler is in place;
            // ConfigCompleted removes it.
            application.SheetSelectionChange += sheetSelectionHandler;

            return true;
        }

        /// <summary>
        /// Shared end of each interactive config path. It detaches the selection handler while
        /// Excel is still reachable, returns focus to the captured window, and completes the
        /// command with the given code, ErrorCode.none by default.
        /// </summary>
        protected void ConfigCompleted(ErrorCode errorCode = ErrorCode.none, string errorMessage = null)
        {
            if (application != null)
            {
                application.SheetSelectionChange -= sheetSelectionHandler;
            }
            BringBrowserForeground();
            rpaCommand.CompleteCommand(errorCode, errorMessage);
        }

        protected void ShowConfigTip(ExcelConfigForm excelConfigForm)
        {
            string me = className + ".ShowConfigTip";
            logger.Entry(me);
            // As SwitchSheet does; Header forms start on the header row, the others on the range
            // (a table is read under Range).
            excelConfigForm.Text = configPopupTitle;
            excelConfigForm.ShowInTaskbar = false;
            excelConfigForm.TopMost = true;
            excelConfigForm.CurrentSelectionType = excelConfigForm.FormType == ExcelConfigFormType.Header ? ExcelConfigSelectionType.Header : ExcelConfigSelectionType.Range;
            // The filter sub types switch the form to filter mode, which changes how the
            // validation handler picks the header row.
            if (confData.sub_type == "filter_indicate_sheet" || confData.sub_type == "filter_indicate_table")
            {
                excelConfigForm.action = ScreenAction.filter;
            }
            excelConfigForm.Location = excelConfigForm.topLocation;
            excelConfigForm.Show();
        }

        private void UpdateConfigTip(ExcelConfigForm excelConfigForm, Range range, Worksheet worksheet, bool fromIndication = true)
        {
            string me = className + ".UpdateConfigTip";
            logger.Entry(me);

            // Returns the name of the first table, in ListObjects order starting at 1, whose range
            // intersects the selection. Intersect returns null when there is no overlap, so a
            // selection outside every table gives null.
            string TableName()
            {
                int count = worksheet.ListObjects.Count;
                for (int i = 1; i <= count; i++)
                {
                    ListObject table = worksheet.ListObjects[i];
                    if (application.Intersect(range, table.Range) != null)
                    {
                        return table.Name;
                    }
                }
                return null;
            }

            // Throws when the kind of selection does not match a Row, Column or Range form, for
            // example a single cell on a Row form; other form types accept any kind.
            void validate(ExcelConfigFormType configFormType, ExcelDataSelector dataSelector)
            {
                bool isValid = true;
                switch (configFormType)
                {
                    case ExcelConfigFormType.Row:
                        isValid = dataSelector.dataSelectFrom == ExcelDataFrom.Row;
                        break;
                    case ExcelConfigFormType.Column:
                        isValid = dataSelector.dataSelectFrom == ExcelDataFrom.Column;
                        break;
                    case ExcelConfigFormType.Range:
                        isValid = dataSelector.dataSelectFrom == ExcelDataFrom.SpecificRange;
                        break;
                }
                if (!isValid)
                {
                    throw new InvalidExpressionException("Invalid range selected.");
                }
            }

            // Header and Range are handled here; any other selection type returns at once and
            // leaves the stored sheet name unchanged.
            switch (excelConfigForm.CurrentSelectionType)
            {
                case ExcelConfigSelectionType.Header:
                    try
                    {
                        selectedHeaderRow = HeaderRowForRange(range);
                        excelConfigForm.HeaderRowValueText = selectedHeaderRow;

                    }
                    catch
                    {
                        // Only a live selection clears the shown header row; the initial call
                        // keeps whatever the form already shows.
                        if (fromIndication)
                        {
                            excelConfigForm.HeaderRowValueText = null;
                        }
                    }
                    break;
                case ExcelConfigSelectionType.Range:
                    // Table forms show the table under the selection, but look it up only on live
                    // selections.
                    if (excelConfigForm.FormType == ExcelConfigFormType.Table)
                    {
                        excelConfigForm.RangeKeyText = "Selected table";
                        if (fromIndication)
                        {
                            selectedTableName = TableName();
                            excelConfigForm.RangeValueText = selectedTableName;
                        }
                    }
                    else
                    {
                        ExcelConfigFormType configFormType = this.configFormType(confData);
                        try
                        {
                            // ExcelUserDataForRange throws for selections it cannot express, and
                            // validate throws for kinds the form does not accept; both end in the
                            // catch below.
                            selectedUserData = ExcelUserDataForRange(range);
                            ExcelDataSelector selector = selectedUserData.selector;
                            validate(configFormType, selector);
                            switch (selector.dataSelectFrom)
                            {
                                case ExcelDataFrom.Cell:
                                    excelConfigForm.RangeKeyText = "Selected cell";
                                    excelConfigForm.RangeValueText = selector.cell_addr;
                                    break;
                                case ExcelDataFrom.Row:
                                    excelConfigForm.RangeKeyText = "Selected row";
                                    excelConfigForm.RangeValueText = selector.row_no;
                                    break;
                                case ExcelDataFrom.Column:
                                    excelConfigForm.RangeKeyText = "Selected column";
                                    excelConfigForm.RangeValueText = selector.col_no;
                                    break;
                                case ExcelDataFrom.SpecificRange:
                                    excelConfigForm.RangeKeyText = "Selected range";
                                    // Rebuilds the A1 text from its parts, so A, 1, C and 5 give
                                    // "A1:C5".
                                    string rangeString = selector.col_from + selector.row_from + ":" + selector.col_to + selector.row_to;
                                    excelConfigForm.RangeValueText = rangeString;
                                    break;
                                case ExcelDataFrom.EntireWorkSheet:
                                    excelConfigForm.RangeKeyText = "Selected range";
                                    excelConfigForm.RangeValueText = "Entire sheet";
                                    break;
                            }
                        }
                        catch
                        {
                            // The label still names the kind the form expects, and a live invalid
                            // selection clears the shown value.
                            switch (configFormType)
                            {
                                case ExcelConfigFormType.Row:
                                    excelConfigForm.RangeKeyText = "Selected row";
                                    break;
                                case ExcelConfigFormType.Column:
                                    excelConfigForm.RangeKeyText = "Selected column";
                                    break;
                                default:
                                    excelConfigForm.RangeKeyText = "Selected range";
                                    break;
                            }
                            if (fromIndication)
                            {
                                excelConfigForm.RangeValueText = null;
                            }
                        }
                    }
                    break;
                default:
                    return;
            }

            // Reached only for Header and Range selections; the sheet of the latest selection is
            // kept for the completion and validation handlers.
            selectedSheetName = worksheet.Name;
            excelConfigForm.SheetName = selectedSheetName;
            excelConfigForm.RedefineUI();
        }

        protected void ValidateDuplicateOrEmptyHeader(string sheetName, string headerRow)
        {
            string me = className + ".ValidateDuplicateOrEmptyHeader";
            logger.Entry(me);
            try
            {
                // headerRow is the row number as text, such as "3", and is used directly as the
                // Rows index.
                Worksheet worksheet = workbook.Worksheets[(object)sheetName];
                Range headerRowRange = worksheet.Rows[headerRow];
                ValidateDuplicateOrEmptyHeader(worksheet, headerRowRange);
            }
            catch (Exception e)
            {
                // The same HResult that RangeOrSheetError maps to a missing sheet is reported as
                // ExcelSheetNotFoundException here; any other error is rethrown.
                if (e.HResult == -2147352565)
                {
                    throw new ExcelSheetNotFoundException("Sheet doesn't exist.");
                }
                throw e;
            }
        }

        /// <summary>
        /// Throws ExcelEmptyHeaderFoundException when the row has no filled cell or a blank lies
        /// between its first and last filled cells, and ExcelDuplicateHeadersFoundException when
        /// two cells have the same text.
        /// </summary>
        protected void ValidateDuplicateOrEmptyHeader(Worksheet worksheet, Range headerRowRange)
        {
            string me = className + ".ValidateDuplicateOrEmptyHeader";
            logger.Entry(me);
            if (headerRowRange == null)
            {
                throw new ExcelEmptyHeaderFoundException();
            }
            var usedRange = UsedRangeInRow(headerRowRange);
            if(usedRange == null)
            {
                throw new ExcelEmptyHeaderFoundException();
            }
            // Value2 of a multi-cell range is a two-dimensional object array starting at index 1;
            // a row with one filled cell gives a single value, which passes without further
            // checks.
            object rawRangeValues = (object)worksheet.Range[usedRange.Item1, usedRange.Item2].Value2;
            if (!(rawRangeValues is object[,] values))
            {
                return;
            }
            HashSet<string> headerSet = new HashSet<string>();
            // Cells are visited left to right, so with A holding "Id", B blank and C holding "Id",
            // the blank B throws first. Duplicates are found by comparing the text form of each
            // value, case-sensitively.
            foreach (var currentCell in values)
            {
                if (currentCell == null)
                {
                    throw new ExcelEmptyHeaderFoundException();
                }
                if (!headerSet.Add(Convert.ToString(currentCell)))
                    throw new ExcelDuplicateHeadersFoundException(string.Empty);
            }
        }

        /// <summary>
        /// Names a column and guesses its type from a few cells. A headerRow of 0 means no header:
        /// the name is the column letter and sampling starts at the first filled cell. Otherwise
        /// the header cell gives the name and sampling starts one row below it.
        /// </summary>
        protected ExcelColumn ExcelColumnTypeForColumn(Range columnRange, int headerRow = 0)
        {
            string me = className + ".ExcelColumnTypeForColumn";
            logger.Entry(me);
            string name;
            int firstIterationRow;
            if (headerRow == 0)
            {
                name = ColumnNameOfRange(columnRange);
                // A column with no filled cell gives an unknown type without any sampling.
                Range firstFilledCell = columnRange.Find("*", Type.Missing, Type.Missing, Type.Missing, XlSearchOrder.xlByColumns, XlSearchDirection.xlNext, false);
                if (firstFilledCell == null)
                {
                    return new ExcelColumn
                    {
                        name = name,
                        dataType = ExcelColumnDataType.unknown
                    };
                }
                firstIterationRow = firstFilledCell.Row;
            }
            else
            {
                firstIterationRow = headerRow + 1;
                name = Convert.ToString(Convert.ToString(columnRange.Cells[headerRow].Value));
            }
            ExcelColumnDataType dataType = ExcelColumnDataType.unknown;
            var maxRow = Math.Pow(2, 20);
            // Samples six rows, from the first through first+5, never past 2^20. Empty cells are
            // skipped, and string, double or decimal, and DateTime map to text, number and date.
            // The type is kept while samples agree, so 5, 7, 9 gives number, but 5 followed by "x"
            // gives unknown and stops.
            int endIteration = firstIterationRow + 5;
            for (int rowIndex = firstIterationRow; rowIndex <= endIteration && rowIndex <= maxRow; rowIndex++)
            {
                Range current = columnRange.Cells[rowIndex];
                if (current.Value != null)
                {
                    ExcelColumnDataType columnDataType = ExcelColumnDataType.unknown;
                    Type valueType = current.Value.GetType();
                    if (valueType == typeof(string))
                    {
                        columnDataType = ExcelColumnDataType.stringValue;
                    }
                    else if (valueType == typeof(double))
                    {
                        columnDataType = ExcelColumnDataType.number;
                    }
                    else if (valueType == typeof(decimal))
                    {
                        columnDataType = ExcelColumnDataType.number;
                    }
                    else if (valueType == typeof(DateTime))
                    {
                        columnDataType = ExcelColumnDataType.date;
                    }
                    if (dataType != ExcelColumnDataType.unknown && columnDataType != dataType)
                    {
                        dataType = ExcelColumnDataType.unknown;
                        break;
                    }
                    dataType = columnDataType;
                }
            }
            return new ExcelColumn
            {
                name = name,
                dataType = dataType
            };
        }

        /// <summary>
        /// Builds one ExcelColumn per column from the first to the last filled column, each named
        /// by its letter and typed without a header row. The sheet must hold data, since
        /// UsedRangeInSheet gives null for an empty sheet.
        /// </summary>
        protected List<ExcelColumn> ConfigDefaultHeaderColumns(Excel.Worksheet worksheet)
        {
            string me = className + ".ConfigDefaultHeaderColumns";
            logger.Entry(me);
            List<ExcelColumn> columnList = new List<ExcelColumn>();
            Tuple<Range, Range> firstLastCells = UsedRangeInSheet(worksheet);
            for (int colIndex = firstLastCells.Item1.Column; colIndex <= firstLastCells.Item2.Column; colIndex++)
            {
                columnList.Add(ExcelColumnTypeForColumn(worksheet.Columns[colIndex]));
            }
            return columnList;
        }

        /// <summary>
        /// Lists the header cells of a sheet row, or of a named table, each with a data type
        /// guessed from the cells below it. An empty header row gives an empty list, and a header
        /// on the last possible row gives null.
        /// </summary>
        protected List<ExcelColumn> ConfigHeaderColumns(string sheetName, string headerRow, string tableName = null)
        {
            string me = className + ".ConfigHeaderColumns";
            logger.Entry(me);
            List<ExcelColumn> columnList = new List<ExcelColumn>();
            Worksheet worksheet;
            try
            {
                worksheet = (Worksheet)workbook.Worksheets[(object)sheetName];
            }
            catch (Exception e)
            {
                // Same mapping to a missing sheet as RangeOrSheetError; other errors are rethrown.
                if (e.HResult == -2147352565)
                {
                    throw new ExcelSheetNotFoundException("Sheet doesn't exist.");
                }
                throw e;
            }
            Range usedRange = null;
            if (tableName != null)
            {
                try
                {
                    // Any failure to read the table's header row, including a table name that does
                    // not exist, is reported as a missing table.
                    usedRange = worksheet.ListObjects[tableName].HeaderRowRange;
                }
                catch (Exception e)
                {
                    logger.Exception(me, e);
                    throw new ExcelTableNotFoundException("'" + tableName + "' Table not found in the specified sheet.");
                }
            }
            else
            {
                // Only the span from the first to the last filled cell of the row is used, for
                // example B2 through E2.
                Tuple<Range, Range> firstLastCells = UsedRangeInRow(worksheet.Rows[headerRow]);
                if (firstLastCells != null)
                {
                    usedRange = worksheet.Range[firstLastCells.Item1.get_Address(missingValue, missingValue, XlReferenceStyle.xlA1, missingValue, missingValue), firstLastCells.Item2.get_Address(missingValue, missingValue, XlReferenceStyle.xlA1, missingValue, missingValue)];
                }
            }
            if (usedRange == null)
            {
                return columnList;
            }
            Excel.Range cell;
            int rowIndex;
            int colIndex;
            // Each header cell becomes one column named by its value.
            foreach (Range currentCell in usedRange.Cells)
            {
                var maxRow = Math.Pow(2, 20);
                rowIndex = currentCell.Row;
                colIndex = currentCell.Column;
                // A header on row 2^20 has no row below it to sample, so the whole call returns
                // null, which the completion handler reports as an invalid range.
                if (rowIndex + 1 > maxRow)
                {
                    return null;
                }
                ExcelColumnDataType type = ExcelColumnDataType.unknown;
                var endIteration = rowIndex + 5;
                // Samples the four rows below the header, rowIndex+1 through rowIndex+4, with the
                // same agreement rule as ExcelColumnTypeForColumn: matching types are kept, and a
                // change gives unknown.
                for (int i2 = rowIndex + 1; i2 < endIteration && i2 <= maxRow; i2++)
                {
                    cell = worksheet.Cells[i2, colIndex];
                    if (cell.Value != null)
                    {
                        var currentType = ExcelColumnDataType.unknown;
                        Type valueType = cell.Value.GetType();
                        if (valueType == typeof(string))
                        {
                            currentType = ExcelColumnDataType.stringValue;
                        }
                        else if (valueType == typeof(double))
                        {
                            currentType = ExcelColumnDataType.number;
                        }
                        else if (valueType == typeof(decimal))
                        {
                            currentType = ExcelColumnDataType.number;
                        }
                        else if (valueType == typeof(DateTime))
                        {
                            currentType = ExcelColumnDataType.date;
                        }
                        if (type != ExcelColumnDataType.unknown && currentType != type)
                        {
                            type = ExcelColumnDataType.unknown;
                            break;
                        }
                        type = currentType;
                    }
                }

                columnList.Add(new ExcelColumn
                {
                    name = Convert.ToString(currentCell.Value),
                    dataType = type
                });
            }
            return columnList;
        }

        /// <summary>
        /// Turns a selection into a header row number as text. A single cell such as "$B$4" gives
        /// "4". A multi-cell selection is accepted only as one whole row: "$4:$4" splits on "$"
        /// into two parts and gives "4", while "$A$4:$C$4" or "$4:$6" throw.
        /// </summary>
        private string HeaderRowForRange(Range range)
        {
            if (range.get_Address(Type.Missing, Type.Missing, Excel.XlReferenceStyle.xlA1, Type.Missing, Type.Missing).Contains(":"))
            {
                string[] address = range.get_Address(Type.Missing, Type.Missing, Excel.XlReferenceStyle.xlA1).Split(':');
                string from = address[0];
                string[] toPartsOnColon = address[1].Split('$');
                string[] fromPartsOnColon = from.Split('$');
                if (toPartsOnColon.Length == 2)
                {
                    _ = int.TryParse(toPartsOnColon[toPartsOnColon.Length - 1], out int mightBeHeaderRow);
                    string alreadyHeaderRow = fromPartsOnColon[fromPartsOnColon.Length - 1];
                    if (mightBeHeaderRow > 0 && int.Parse(alreadyHeaderRow) == mightBeHeaderRow)
                    {
                        return alreadyHeaderRow;
                    }
                }
                throw new InvalidExpressionException("Invalid selection. Select a row with column headers.");
            }
            string[] singlePart = range.get_Address(Type.Missing, Type.Missing, Excel.XlReferenceStyle.xlA1, Type.Missing, Type.Missing).Split('$');
            return singlePart[singlePart.Length - 1];
        }

        /// <summary>
        /// Turns a selection into an ExcelUserData selector by reading its A1 address. Multi-area
        /// selections contain a comma and are rejected.
        /// </summary>
        private ExcelUserData ExcelUserDataForRange(Range range)
        {
            string me = className + ".ExcelUserDataForRange";
            logger.Entry(me);
            if (range.get_Address(Type.Missing, Type.Missing, Excel.XlReferenceStyle.xlA1, Type.Missing, Type.Missing).Contains(","))
            {
                throw new InvalidExpressionException("Invalid range selected.");
            }
            if (range.get_Address(Type.Missing, Type.Missing, Excel.XlReferenceStyle.xlA1, Type.Missing, Type.Missing).Contains(":"))
            {
                string[] address = range.get_Address(Type.Missing, Type.Missing, Excel.XlReferenceStyle.xlA1, Type.Missing, Type.Missing).Split(':');
                string from = address[0];
                string[] toPartsOnColon = address[1].Split('$');
                string[] fromPartsOnColon = from.Split('$');
                // A range from cell to cell, such as "$A$1:$C$5", splits into three parts at each
                // end, giving columns A to C and rows 1 to 5.
                if (toPartsOnColon.Length > 2)
                {
                    return new ExcelUserData
                    {
                        sheet_name = range.Worksheet.Name,
                        selector = new ExcelDataSelector
                        {
                            dataSelectFrom = ExcelDataFrom.SpecificRange,
                            col_from = fromPartsOnColon[1],
                            row_from = fromPartsOnColon[2],
                            col_to = toPartsOnColon[1],
                            row_to = toPartsOnColon[2]
                        }
                    };
                }
                // Whole rows ("$3:$3") and whole columns ("$B:$B") split into two parts, and the
                // last part parses as a number only for rows.
                string lastPart = toPartsOnColon[toPartsOnColon.Length - 1];
                int.TryParse(lastPart, out int toIndex);
                string fromLastPart = fromPartsOnColon[fromPartsOnColon.Length - 1];
                if (toIndex > 0)
                {
                    int rowIndex = int.Parse(fromLastPart);
                    // The same start and end row gives one specific row, so "$3:$3" gives row 3.
                    if (rowIndex == toIndex)
                    {
                        return new ExcelUserData
                        {
                            sheet_name = range.Worksheet.Name,
                            selector = new ExcelDataSelector
                            {
                                dataSelectFrom = ExcelDataFrom.Row,
                                rowOption = ExcelReadOption.Specific,
                                row_no = rowIndex.ToString()
                            }
                        };
                    }
                    // Rows 1 through 2^20 (1,048,576) mean the whole sheet is selected, which only
                    // subclasses that allow it accept.
                    if (rowIndex == 1 && toIndex >= Math.Pow(2, 20))
                    {
                        if (entireSheetConfigAllowed)
                        {
                            return new ExcelUserData
                            {
                                sheet_name = range.Worksheet.Name,
                                selector = new ExcelDataSelector
                                {
                                    dataSelectFrom = ExcelDataFrom.EntireWorkSheet,
                                }
                            };
                        }
                        throw new InvalidExpressionException("Can't write to entire sheet. Select a cell, range, row, or column.");
                    }
                    throw new InvalidExpressionException("Can't write to multiple rows. Select a single row or range. ");
                }
                // The end is a column letter: the same letter at both ends is one column, so
                // "$B:$B" gives "B", while "$B:$D" throws.
                if (lastPart == fromLastPart)
                {
                    return new ExcelUserData
                    {
                        sheet_name = range.Worksheet.Name,
                        selector = new ExcelDataSelector
                        {
                            dataSelectFrom = ExcelDataFrom.Column,
                            columnOption = ExcelReadOption.Specific,
                            col_no = lastPart
                        }
                    };
                }
                throw new InvalidExpressionException("Can't write to multiple rows. Select a single row or range. ");
            }
            // Without a colon the selection is a single cell, returned with the "$" signs removed,
            // so "$B$4" gives "B4".
            return new ExcelUserData
            {
                sheet_name = range.Worksheet.Name,
                selector = new ExcelDataSelector
                {
                    dataSelectFrom = ExcelDataFrom.Cell,
                    cell_addr = range.get_Address(Type.Missing, Type.Missing, Excel.XlReferenceStyle.xlA1, Type.Missing, Type.Missing).Replace("$", "")
                }
            };
        }

        /// <summary>
        /// Opens or creates the workbook described by userData in onApp. Every failure path before
        /// a workbook exists quits onApp before throwing, so the caller must not reuse that
        /// application afterwards.
        /// </summary>
        protected Excel.Workbook OpenWorkbook(Application onApp, OpenUserData userData)
        {
            string me = className + ".OpenWorkbook";
            logger.Entry(me);
            Excel.Workbook workbook;
            // An f_type of 0 asks for a new blank workbook; path and open password are not used.
            if (userData.f_type == 0)
            {
                workbook = onApp.Workbooks.Add();
            }
            else
            {
                // Path and passwords go through ReplaceText first, and a path without an extension
                // is rejected before the file is checked.
                string passwordToOpen = userData.hasOpenPassword ? rpaCommand.ReplaceText(userData.o_pass) : null;
                var path = rpaCommand.ReplaceText(userData.f_path);
                if (ExtensionClass.IsNullOrEmpty(System.IO.Path.GetExtension(path)))
                {
                    onApp.Quit();
                    throw new ExcelFileNotFoundException("The file path is missing a file extension.");
                }
                if (System.IO.File.Exists(path))
                {
                    try
                    {
                        workbook = onApp.Workbooks.Open(path, missingValue, userData.readOnly, missingValue, passwordToOpen, missingValue, missingValue,
                            missingValue, missingValue, missingValue, missingValue, missingValue, missingValue, missingValue, missingValue);
                    }
                    catch (Exception e)
                    {
                        onApp.Quit();
                        // An open failure with this HResult is reported as a wrong password; any
                        // other error is rethrown after Excel has been quit.
                        if (e.HResult == -2146827284)
                        {
                            throw new ExcelIncorrectPasswordException("Incorrect password provided.");
                        }
                        throw e;
                    }
                }
                else if (userData.create_n_exist)
                {
                    // A missing file is created only when create_n_exist is set, with the open
                    // password passed as the SaveAs password.
                    workbook = onApp.Workbooks.Add();
                    workbook.SaveAs(path, missingValue, passwordToOpen);
                }
                else
                {
                    onApp.Quit();
                    throw new ExcelFileNotFoundException("Excel file not found");
                }
            }
            // For a writable workbook with a modify password, the workbook and every sheet are
            // unprotected with that password, so later writes are not stopped by protection.
            if (!userData.readOnly)
            {
                string passwordToModify = userData.hasModifyPassword ? rpaCommand.ReplaceText(userData.m_pass) : null;
                if (passwordToModify != null)
                {
                    workbook.Unprotect(passwordToModify);
                    foreach (Worksheet sheet in workbook.Worksheets)
                    {
                        sheet.Unprotect(passwordToModify);
                    }
                }
            }
            return workbook;
        }

        protected void BringExcelAppToForeground(Application application)
        {
            // Maximizes Excel and passes its Hwnd to SetForegroundWindow; the callers here run
            // this on the UI thread through Invoke.
            application.WindowState = XlWindowState.xlMaximized;
            NativeUtils.SetForegroundWindow((IntPtr)application.Hwnd);
        }

        protected void OpenExcelForConfig(bool visibly = true)
        {
            string me = className + ".OpenExcelForConfig";
            logger.Entry(me);
            // Captured before Excel is opened or activated, so it refers to the window that
            // started configuration, which ConfigCompleted later brings back.
            browserWindowPtr = NativeUtils.GetForegroundWindow();
            OpenUserData userData = confData.adtnl_info.excel_open;
            if (this.application != null)
            {
                // Reuses the existing holder when Excel still has an active window and the open
                // workbook's full path equals f_path exactly. Otherwise that instance is closed,
                // with any error only logged, and its entry is removed so a new holder can be
                // added under the same key.
                if(this.application.ActiveWindow != null && Path.Combine(workbook.Path, Path.GetFileName(workbook.Name)) == userData.f_path)
                {
                    logger.Info(me, "Workbook already openned");
                    if (visibly)
                    {
                        logger.Info(me, "Maximizing the existing excel window and bringing it foreground");
                        zallatraAutomation.zallatraInst.Invoke(new Action(delegate ()
                        {
                            BringExcelAppToForeground(this.application);
                        }));
                    }
                    return;
                }
                else
                {
                    logger.Info(me, "Workbook path changed in open excel. So, Closing the existing instance and Opening new one.");
                    try
                    {
                        this.workbook?.Close();
                        this.application?.Quit();
                    }
                    catch (Exception e)
                    {
                        logger.Error(me, e);
                    }
                    zallatraAutomation.configExcelInstances.Remove(configInstanceId);
                }
            }
            if (userData == null)
            {
                throw new InvalidServerContractException("Invalid config data received");
            }
            try
            {
                Application application = new Application();
                // With DisplayAlerts and AskToUpdateLinks turned off, Excel does not stop on its
                // own prompts while the workbook opens.
                application.Visible = visibly;
                application.DisplayAlerts = false;
                application.AskToUpdateLinks = false;
                // Config opens set ro to "ro" and clear create_n_exist, so a missing file is
                // reported instead of created.
                userData.ro = "ro";
                userData.create_n_exist = false;
                // OpenWorkbook quits this application itself when the workbook cannot be opened,
                // before the exception reaches the catch below.
                Workbook workbook = OpenWorkbook(application, userData);
                if (visibly)
                {
                    logger.Info(me, "Maximizing the excel window and bringing it foreground");
                    zallatraAutomation.zallatraInst.Invoke(new Action(delegate ()
                    {
                        BringExcelAppToForeground(application);
                    }));
                }                                
                ExcelHolder configHolder = new ExcelHolder
                {
                    application = application,
                    workbook = workbook,
                    isConfigHolder = true
                };
                // From here excelHolder in CONFIG mode resolves to this holder, until
                // CloseConfigExcelInstance or a later path change removes it.
                zallatraAutomation.configExcelInstances.Add(configInstanceId, configHolder);
            }
            catch (Exception e)
            {
                // This HResult is reported as ExcelNotInstalled; any other error is rethrown.
                if (e.HResult == -2147221164)
                {
                    throw new ExcelNotInstalled("Excel not installed");
                }
                throw e;
            }
        }

        /// <summary>
        /// Completes a config that waited on a file or folder dialog. On confirm the subclass fills
        /// confData from the chosen location and it is sent; cancel and timeout complete with their
        /// error codes; any other state leaves the command open.
        /// </summary>
        public void HandleBrowseFolderDialog(SysDialogResult state, string fileOrFolderLocation)
        {
            string me = className + ".HandleBrowseFolderDialog";
            logger.Entry(me);
            switch (state)
            {
                case SysDialogResult.confirmed:
                    CreateConfigInstanceToSend(fileOrFolderLocation);
                    ConfigResponse resp = new ConfigResponse
                    {
                        opr = message.msg.opr,
                        data = confData
                    };
                    zallatraAutomation.SendJsonDataToServer(RPAUtils.Serialize(resp, NullValueHandling.Ignore, DefaultValueHandling.Ignore));
                    rpaCommand.CompleteCommand(ErrorCode.none);
                    break;
                case SysDialogResult.cancelled:
                    rpaCommand.CompleteCommand(ErrorCode.excelOperationCancelledByUser, "Excel config action aborted");
                    break;
                case SysDialogResult.timedOut:
                    rpaCommand.CompleteCommand(ErrorCode.excelOperationTimedOut, "Excel operation timed out");
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Hook for subclasses to store the chosen location in confData before it is sent; the base
        /// version only logs.
        /// </summary>
        virtual public void CreateConfigInstanceToSend(string fileOrFolderLocation)
        {
            string me = className + ".CreateConfigInstanceToSend";
            logger.Entry(me);
        }
    }
}
