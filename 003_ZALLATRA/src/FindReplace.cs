/*
 * Runs an Excel find, find-and-replace, find-all or replace-all search on one worksheet of the
 * open workbook and records each matched cell as output. Run resolves the sheet, hands it to
 * Execute, and translates specific COM failures into task exceptions. Execute builds the search
 * range and options, turns matches into results through ResultForRange, stores them in outputData
 * and publishes them with AddOutputVariable. needsTruncate and truncatedData both read outputData,
 * so they depend on Execute having run first.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZALLATRA
{
    class FindReplace : ExcelAutomationTask
    {
        private static string classname = "FindReplace";
        private ExcelFindReplaceOutput outputData;

        public override string configPopupTitle { get { return "Find and Replace"; } }
        public override IOutputUserData outputUserData { get { return outputData; } }
        /// <summary>
        /// True when more matches were found than the command's current batch threshold, e.g. 120
        /// results against a threshold of 100; truncatedData then supplies the cut-down list.
        /// </summary>
        public override bool needsTruncate
        {
            get
            {
                var rpaData = this.rpaCommand.dmsMessage.msg.rpaData;
                if (outputData.find_result.Count > rpaCommand.cur_batch_op_threshold)
                    return true;
                return false;
            }
        }

        public override Dictionary<string, object> truncatedData
        {
            get
            {
                // Keeps the first threshold-many results, in the order they were found, under the
                // key find_result.
                List<ExcelFindResult> truncFindResult = outputData.find_result.Take(rpaCommand.cur_batch_op_threshold).ToList();
                var table = new Dictionary<string, object>();
                table["find_result"] = truncFindResult;

                return table;
            }
        }

        public override void ValidateRunServerContract()
        {
            base.ValidateRunServerContract();

            // Beyond the base contract only the findReplace block is checked here, though Execute
            // also reads sheet_name and, when search_range is set, the selector.
            if (runTaskData.rpa_config.excel_user_data.findReplace == null)
            {
                throw new InvalidServerContractException("Invalid data received");
            }
        }

        public override bool Config(ref object confOut, object confIn = null)
        {
            string method = classname + ".Config(::)";
            logger.Entry(method);

            return base.Config(ref confOut, confIn);
        }

        public override void Run()
        {
            string method = classname + ".Run";
            logger.Entry(method);

            ExcelUserData userData = runTaskData.rpa_config.excel_user_data;

            try
            {
                // The sheet name passes through ReplaceText before the lookup, and the sheet is
                // activated before searching.
                Worksheet worksheet = workbook.Worksheets[rpaCommand.ReplaceText(userData.sheet_name, 1)];
                worksheet.Activate();

                Execute(worksheet, userData);
            }
            catch (Exception e)
            {
                // Specific COM HResult codes are mapped to an invalid-range exception only when
                // the message mentions HRESULT; otherwise the error falls through to the later
                // checks.
                if (e.HResult == -2147352571 || e.HResult == -2146827284)
                {
                    if (e.Message.Contains("HRESULT"))
                        throw new ExcelInvalidRangeException("Invalid cell address or range provided.");
                }

                if (e.HResult == -2147352565)
                    throw new ExcelSheetNotFoundException("Sheet does not exist.");

                // Any ArgumentException is reported as a duplicate-column error, and all other
                // exceptions are rethrown.
                if (e is ArgumentException)
                    throw new ExcelDuplicateHeadersFoundException("Duplicate Column name found");

                throw e;
            }
        }

        public void Execute(Worksheet worksheet, ExcelUserData userData)
        {
            string method = classname + ".Execute";
            logger.Entry(method);

            FindReplaceData findReplace = userData.findReplace;

            // match_all asks for whole-cell matches, otherwise partial ones; search_by must be
            // exactly "rows" for row order, and any other value searches by columns.
            XlLookAt xlLookAt      = findReplace.match_all ? XlLookAt.xlWhole   : XlLookAt.xlPart;
            XlSearchOrder xlSearch = findReplace.search_by == "rows" ? XlSearchOrder.xlByRows : XlSearchOrder.xlByColumns;

            Microsoft.Office.Interop.Excel.Range range = null;
            // With search_range the search is limited to a rectangle whose corners join each
            // resolved column name with its row text, e.g. columns B and D with rows 2 and 10 give
            // B2:D10; otherwise every cell of the sheet is searched.
            if (findReplace.search_range)
            {
                ExcelDataSelector selector = userData.selector;

                Microsoft.Office.Interop.Excel.Range From_Col = ColumnForAlphanumericIndex(worksheet, rpaCommand.ReplaceText(selector.col_from, 1));
                Microsoft.Office.Interop.Excel.Range To_Col = ColumnForAlphanumericIndex(worksheet, rpaCommand.ReplaceText(selector.col_to, 1));

                Microsoft.Office.Interop.Excel.Range _fromCell = worksheet.Range[ColumnNameOfRange(From_Col) + rpaCommand.ReplaceText(selector.row_from, 1)];
                Microsoft.Office.Interop.Excel.Range _toCell = worksheet.Range[ColumnNameOfRange(To_Col) + rpaCommand.ReplaceText(selector.row_to, 1)];
                range = worksheet.Range[_fromCell, _toCell];
            }
            else
            {
                range = worksheet.Cells;
            }

            List<ExcelFindResult> findResult = new List<ExcelFindResult>();

            string find_what = rpaCommand.ReplaceText(findReplace.find, 1);
            string replace_what = rpaCommand.ReplaceText(findReplace.replace, 1);
            // Find returns the first match in the range or null; with no match the output is an
            // empty list and nothing is replaced.
            Microsoft.Office.Interop.Excel.Range find = range.Find(find_what, Type.Missing, Type.Missing, xlLookAt,
                                                 xlSearch, XlSearchDirection.xlNext, findReplace.match_case, Type.Missing, Type.Missing);

            if (find != null)
            {
                // Single-match modes record only this first hit, and findAndReplace changes only
                // that cell.
                if (findReplace.search == ExcelSearchMode.find || findReplace.search == ExcelSearchMode.findAndReplace)
                {
                    findResult.Add(ResultForRange(find));
                    if (findReplace.search == ExcelSearchMode.findAndReplace)
                    {
                        // Only the first match is replaced here, and only the searched text within
                        // the cell, using the same matching options as the search.
                        find.Replace(find_what, replace_what, xlLookAt, xlSearch, findReplace.match_case);
                    }
                }
                else
                {
                    // FindNext wraps back to the first match after the last one, so the loop stops
                    // when an address repeats; the dictionary holds each address already seen.
                    Dictionary<string, string> dict = new Dictionary<string, string>();
                    while (find != null && !dict.ContainsKey(find.get_Address(true, false)))
                    {
                        findResult.Add(ResultForRange(find));
                        dict.Add(find.get_Address(true, false), "");
                        find = range.FindNext(find);
                    }

                    // Matches are collected before replacing, so results show where the text was
                    // found; the replace then covers the whole search range with the same options.
                    if (findReplace.search == ExcelSearchMode.findAndReplaceAll)
                    {
                        range.Replace(find_what, replace_what, xlLookAt, xlSearch, findReplace.match_case);
                    }
                }
            }

            // Each Execute replaces the previous output before it is published as the task's
            // output variable.
            outputData = new ExcelFindReplaceOutput()
            {
                find_result = findResult
            };

            AddOutputVariable(runTaskData);
        }

        /// <summary>
        /// get_Address(true, false) gives a row-absolute address such as A$5, and removing the
        /// dollar signs yields A5; row_number is the row as text, e.g. "5".
        /// </summary>
        private ExcelFindResult ResultForRange(Microsoft.Office.Interop.Excel.Range range)
        {
            return new ExcelFindResult()
            {
                cell_address = range.get_Address(true, false).Replace("$", ""),
                column_letter = ColumnNameOfRange(range.EntireColumn),
                row_number = range.Row.ToString()
            };
        }
    }
}
