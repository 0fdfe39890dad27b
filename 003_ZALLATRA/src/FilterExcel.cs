/*
 * Applies Excel AutoFilter criteria to one worksheet, either to a named table (ListObject) or to
 * the block under a header row, and then collects the rows that are still visible as a list of
 * header-to-text dictionaries. Run picks the sheet and table, calls Filter to set the criteria
 * column by column, then calls FilterOutput, which reads the rows and stores them in outputData.
 * criteriaFor turns each requested operator and value into the criteria object and AutoFilter
 * operator that Filter passes to Excel. Config handles the header-refresh sub-types by opening a
 * config Excel instance, reading the header columns and sending them back to the server. Anything
 * else goes to the base class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Excel = Microsoft.Office.Interop.Excel;
using Newtonsoft.Json;

namespace ZALLATRA
{
    /// <summary>
    /// Task that filters a sheet or table and returns the visible rows. Run must finish before
    /// outputUserData, needsTruncate or truncatedData are read, because only FilterOutput assigns
    /// outputData.
    /// </summary>
    class FilterExcel : ExcelAutomationTask
    {

        /// <summary>
        /// Prefix for the method names passed to logger.Entry.
        /// </summary>
        static string className = "FilterExcel";
        /// <summary>
        /// Assigned only by FilterOutput and null until then. filter_result holds one dictionary
        /// per visible data row, keyed by header text.
        /// </summary>
        private ExceFilterOutput outputData;

        public override string configPopupTitle { get { return "Filter Excel"; } }
        public override IOutputUserData outputUserData
        {
            get
            {
                return outputData;
            }
        }

        /// <summary>
        /// True when there are more result rows than the command's batch threshold. For example,
        /// 250 rows with a threshold of 100 gives true.
        /// </summary>
        public override bool needsTruncate
        {
            get
            {
                return outputData.filter_result.Count > rpaCommand.cur_batch_op_threshold;
            }
        }

        /// <summary>
        /// Preview holding only the first cur_batch_op_threshold rows under the same
        /// "filter_result" key. With 250 rows and a threshold of 100 it holds rows 1 to 100.
        /// </summary>
        public override Dictionary<string, object> truncatedData
        {
            get
            {
                List<Dictionary<string, string>> truncatedPreview =
                    outputData.filter_result.Take(rpaCommand.cur_batch_op_threshold).ToList();
                return new Dictionary<string, object> { { "filter_result", truncatedPreview } };
            }
        }

        /// <summary>
        /// Adds one rule to the base contract checks: the run contract must carry a filter section,
        /// because Run dereferences excelUserData.filter without a null check.
        /// </summary>
        public override void ValidateRunServerContract()
        {
            base.ValidateRunServerContract();
            if (runTaskData.rpa_config.excel_user_data.filter == null)
            {
                throw new InvalidServerContractException("Filter must not be null");
            }
        }

        public override bool Config(ref object confOut, object confIn = null)
        {
            string methodName = className + ".Config(::)";
            logger.Entry(methodName);
            // The three listed sub-types each lead to a header refresh. Any other sub-type, or a
            // null or empty one, goes to the base Config.
            if (ExtensionClass.IsNonNullNonEmpty(confData.sub_type) && (confData.sub_type == "filter_refresh_sheet" || confData.sub_type == "filter_refresh_table" || confData.sub_type == "get_headers"))
            {
                return RefreshColoumNames();
            }
            return base.Config(ref confOut, confIn);
        }

        /// <summary>
        /// Opens the workbook for configuration, reads the header columns of the sheet or table,
        /// and sends them to the server as an RPAConfig. It then completes the command and returns
        /// true. On any failure it closes the config Excel instance before rethrowing.
        /// </summary>
        private bool RefreshColoumNames()
        {
            string methodName = className + ".RefreshColoumNames";
            logger.Entry(methodName);
            try
            {
                OpenExcelForConfig(false);

                RPAConfig rpaConfig = confData.adtnl_info.task_config;

                // excel config
                ExcelUserData excelUserData = rpaConfig.excel_user_data;
                ExcelConfig excelConfig = rpaConfig.excel_config;
                FilterUserData filterUserData = excelUserData?.filter;

                if (excelUserData == null)
                {
                    throw new InvalidServerContractException("Open excel contract missing");
                }

                // Headers are checked for duplicates or blanks only when no table name is given. A
                // named table's header row is handled by ConfigHeaderColumns with the table name
                // instead.
                if (filterUserData?.table_name == null)
                {
                    this.ValidateDuplicateOrEmptyHeader(excelUserData.sheet_name, excelConfig.header_row);
                }

                // A null result means the header row or table could not be resolved, and it is
                // reported as an invalid range.
                List<ExcelColumn> headerCols = ConfigHeaderColumns(excelUserData.sheet_name, excelConfig.header_row, filterUserData?.table_name);

                if (headerCols == null)
                {
                    throw new ExcelInvalidRangeException("Invalid header specified");
                }

                // The Excel instance is closed before the response is built, so it is not left
                // open while the server is notified.
                CloseConfigExcelInstance();
                confData.ret_obj.ret_value
                    = new RPAConfig
                    {
                        excel_config = new ExcelConfig { header_row = excelConfig.header_row, col_list = headerCols }
                    };

                // The input-only fields are cleared so that NullValueHandling.Ignore leaves them
                // out of the JSON echoed back in the response.
                confData.adtnl_info = null;
                confData.excel_instance = null;
                ConfigResponse responseJsonObj = new ConfigResponse() { opr = message.msg.opr, data = confData };
                zallatraAutomation.SendJsonDataToServer(RPAUtils.Serialize(responseJsonObj, NullValueHandling.Ignore, DefaultValueHandling.Ignore));
                
                // The command is completed only after the response has been sent.
                rpaCommand.CompleteCommand(ErrorCode.none);
            }
            catch (Exception e)
            {
                // The config instance is closed on the error path too, so a failed refresh does
                // not leave Excel open.
                this.CloseConfigExcelInstance();
                throw e;
            }
            return true;
        }

        /// <summary>
        /// Closes the config Excel instance, then completes the command with no error, in that
        /// order.
        /// </summary>
        protected void CloseConfigExcelInstanceAndRemoveCommand()
        {
            this.CloseConfigExcelInstance();
            rpaCommand.CompleteCommand(ErrorCode.none);
        }

        /// <summary>
        /// Filters the sheet named in the run contract and captures the visible rows into the task
        /// output. COM failures are translated into the task's own exception types.
        /// </summary>
        public override void Run()
        {
            string methodName = className + ".Run";
            logger.Entry(methodName);
            // excel config
            ExcelUserData excelUserData = runTaskData.rpa_config.excel_user_data;
            ExcelConfig excelConfig = runTaskData.rpa_config.excel_config;


            try
            {
                // The sheet name and table name are passed through rpaCommand.ReplaceText before
                // use. The sheet is activated before any filter is applied.
                Excel.Worksheet dataSheet = workbook.Worksheets[rpaCommand.ReplaceText(excelUserData.sheet_name)];
                dataSheet.Activate();
                string tableName = rpaCommand.ReplaceText(excelUserData.filter.table_name);
                Filter(dataSheet, excelConfig.header_row, excelUserData.filter, tableName);

                // Must follow Filter, since it relies on rows hidden by the filter to decide which
                // rows to report.
                this.FilterOutput(dataSheet, excelConfig.header_row, tableName);
            }

            catch (Exception ex)
            {
                // Maps specific COM HRESULT codes to the task's exceptions. The first two codes
                // count as a range error only when the message also mentions HRESULT. Any
                // unmatched exception is rethrown.
                if ((ex.HResult == -2147352571 || ex.HResult == -2146827284) && ex.Message.Contains("HRESULT"))
                {
                    throw new ExcelInvalidRangeException("Invalid cell address or range provided.");
                }
                else if (ex.HResult == -2147352565)
                {
                    throw new ExcelSheetNotFoundException("Sheet does not exist.");
                }
                else if (ex is ArgumentException)
                {
                    // An ArgumentException here comes from Dictionary.Add in FilterOutput when two
                    // header cells have the same text, since each row dictionary is keyed by
                    // header text.
                    throw new ExcelDuplicateHeadersFoundException("Duplicate Column name found");
                }
                else if (ex.HResult == -2146777998)
                {
                    throw new InternalErrorException("Excel might be interrupted with " + ex.Message);
                }
                throw ex;
            }


            return;
        }

        /// <summary>
        /// Finds the data range and header range, from the named table when tableName is set and
        /// otherwise from the sheet's header row. It then applies one AutoFilter call per column
        /// entry in filter_data. Throws InvalidDataException when no range is found, when the table
        /// name matches no table, or when an "or" group operator is given.
        /// </summary>
        private void Filter(Excel.Worksheet worksheet, string headerRow, FilterUserData filterUserData, string tableName)
        {
            Excel.Range dataRange = null;
            Excel.Range headerRange = null;
            // With no table, the range runs from the first to the last used cell of the header
            // row, down to the last non-empty row of the sheet.
            if (tableName == null)
            {

                // Clearing is done by turning off the sheet's AutoFilter mode before any new
                // criteria are set. A protected sheet makes this fail with the code checked below.
                if (filterUserData.clear_filter)
                {
                    try
                    {
                        worksheet.AutoFilterMode = false;
                    }
                    catch (Exception ex)
                    {
                        if (ex.HResult == -2146827284 && ex.Message.Contains("HRESULT"))
                        {
                            throw new Exception("Unable to clear the existing filter due to Sheet's protection level");
                        }
                        throw ex;
                    }
                }

                // headerRow is the row number as a string, for example "3", and is used as the
                // index into worksheet.Rows.
                headerRange = worksheet.Rows[headerRow];
                Tuple<Excel.Range, Excel.Range> headerUsedRange = this.UsedRangeInRow(headerRange);
                if (headerUsedRange == null)
                {
                    throw new ExcelEmptyHeaderFoundException();
                }
                Excel.Range startCell = headerUsedRange.Item1;
                Excel.Range endCell = headerUsedRange.Item2;

                // Searching "*" by rows backwards from the start wraps round to the last non-empty
                // cell in the sheet. Its whole row marks the bottom of the data.
                Excel.Range endWSRow = worksheet
                    .Cells
                    .Find("*", Type.Missing, Type.Missing, Type.Missing, Excel.XlSearchOrder.xlByRows
                    , Excel.XlSearchDirection.xlPrevious, false, Type.Missing, Type.Missing)
                    .EntireRow;

                // Taking the cell in that last row under the header's last column gives the
                // bottom-right corner. For example, a header in C3:F3 with data ending in row 40
                // gives the range C3:F40.
                Excel.Range endDataTableCell = endWSRow.Cells[endCell.Column];
                dataRange = worksheet.Range[startCell, endDataTableCell];
            }
            else
            {
                // ListObjects are indexed from 1. The first table whose name matches exactly is
                // used.
                int tableCount = worksheet.ListObjects.Count;
                for (int i = 1; i <= tableCount; i++)
                {
                    Excel.ListObject iTable = worksheet.ListObjects[i];
                    if (iTable.Name == tableName)
                    {
                        dataRange = iTable.Range;
                        headerRange = iTable.HeaderRowRange;
                        // ShowAllData clears the table's existing filter only when clear_filter is
                        // set and the table has an AutoFilter.
                        if (filterUserData.clear_filter && iTable.AutoFilter != null)
                        {
                            iTable.AutoFilter.ShowAllData();
                        }
                        break;
                    }
                }
            }

            // Either range is still null when the table name matched no table.
            if (dataRange == null || headerRange == null)
            {
                throw new System.IO.InvalidDataException();
            }


            // Entries are either group operators ("g_opr") or column conditions. Conditions on
            // different columns of one AutoFilter combine as AND, so an "or" group operator cannot
            // be applied and is rejected.
            foreach (ExcelFilterData filterData in filterUserData.filter_data)
            {
                if (filterData.type == "g_opr")
                {
                    if (filterData.groupOperator == ExcelCriteriaOperator.or)
                    {
                        throw new System.IO.InvalidDataException();
                    }
                }
                else
                {

                    // Position in the group list gives the meaning: index 0 is the main condition,
                    // index 1 holds the and/or that joins a second condition, and index 2 is that
                    // second condition. Entries beyond index 2 are ignored.
                    List<ExcelGroup> groups = filterData.group;
                    ExcelGroup group = null;
                    ExcelGroup factorGroup = null;
                    ExcelGroup operatorGroup = null;

                    for (int cn = 0; cn < groups.Count; cn++)
                    {
                        switch (cn)
                        {
                            case 0:
                                group = groups[cn];
                                continue;
                            case 1:
                                factorGroup = groups[cn];
                                continue;
                            case 2:
                                operatorGroup = groups[cn];
                                continue;
                        }
                    }

                    // The header cell is matched by whole, case-sensitive text within the header
                    // range only. A missing column name becomes an invalid-data error.
                    Excel.Range findRange = headerRange.Find(group.name, Type.Missing, Type.Missing
                        , Excel.XlLookAt.xlWhole, Type.Missing, Excel.XlSearchDirection.xlNext, true
                        , Type.Missing, Type.Missing);

                    if (findRange == null)
                    {
                        throw new ExcelInvalidRangeException("Invalid data provided.");
                    }

                    // The value goes through rpaCommand.ReplaceText before criteriaFor builds the
                    // criteria.
                    Tuple<object, Excel.XlAutoFilterOperator> criteria =
                        criteriaFor(group.opr, rpaCommand.ReplaceText(group.value));
                    // AutoFilter's Field is 1-based and relative to the data range's first column.
                    // For example, a header found in column E (5) with a range starting in column
                    // C (3) gives field 3.
                    object dataRowIndex = findRange.Column - dataRange.Cells[1].Column + 1;
                    // A non-zero operator from criteriaFor (a value list, top items or a dynamic
                    // date or average filter) is applied on its own, and any second condition is
                    // not used.
                    if (criteria.Item2 != default(Excel.XlAutoFilterOperator))
                    {
                        dataRange.AutoFilter(dataRowIndex, criteria.Item1, criteria.Item2, Type.Missing, true);
                    }
                    else if (operatorGroup == null)
                    {
                        // Single plain comparison with no second criterion. xlAnd is passed
                        // together with a missing Criteria2.
                        dataRange.AutoFilter(dataRowIndex, criteria.Item1, Excel.XlAutoFilterOperator.xlAnd, Type.Missing, true);
                    }
                    else
                    {
                        // Two plain comparisons on the same column joined by the group's and/or.
                        // When criteriaOperator is "or", factor becomes xlOr, otherwise it stays
                        // xlAnd.
                        Tuple<Object, Excel.XlAutoFilterOperator> criteria2 =
                            criteriaFor(operatorGroup.opr, rpaCommand.ReplaceText(operatorGroup.value));
                        Excel.XlAutoFilterOperator factor = Excel.XlAutoFilterOperator.xlAnd;
                        if (factorGroup.criteriaOperator == ExcelCriteriaOperator.or)
                        {
                            factor = Excel.XlAutoFilterOperator.xlOr;
                        }
                        dataRange.AutoFilter(dataRowIndex,
                            criteria.Item1, factor, criteria2.Item1, true);
                    }
                }

            }
        }

        /// <summary>
        /// Maps a filter operator and value to the pair (criteria, AutoFilter operator). An
        /// operator of zero means a plain comparison string such as "&gt;5" or "*abc*" that the
        /// caller combines itself. Date-period and average operators ignore value and return an
        /// XlDynamicFilterCriteria with xlFilterDynamic.
        /// </summary>
        Tuple<Object, Excel.XlAutoFilterOperator> criteriaFor(ExcelFilterOperator op, string value)
        {
            Object criteria = null;
            // Zero is the "no special operator" marker that Filter tests with
            // default(Excel.XlAutoFilterOperator). An operator not listed in the switch returns
            // null criteria with this marker.
            Excel.XlAutoFilterOperator filterOpearator = (Excel.XlAutoFilterOperator)0;

            switch (op)
            {
                // Equals accepts a comma-separated list. Two or more items become a value list
                // with xlFilterValues, for example "a, \"b,c\"" gives ["a", "b,c"]. A single item
                // gives "=item".
                case ExcelFilterOperator.Equals:
                    var values = splitString(value);
                    if (values.Length > 1)
                    {
                        criteria = values;
                        filterOpearator = Excel.XlAutoFilterOperator.xlFilterValues;
                    }
                    else if (values.Length == 1)
                    {
                        criteria = "=" + values[0];
                    }
                    else
                    {
                        // Reached when the split finds no items, for example an empty value, which
                        // gives just "=".
                        criteria = "=" + value;
                    }
                    break;
                case ExcelFilterOperator.Does_not_Equal:
                    criteria = "<>" + value;
                    break;
                case ExcelFilterOperator.Begins_with:
                    criteria = value + "*";
                    break;
                case ExcelFilterOperator.Ends_with:
                    criteria = "*" + value;
                    break;
                case ExcelFilterOperator.Contains:
                    criteria = "*" + value + "*";
                    break;
                case ExcelFilterOperator.Does_not_Contain:
                    // Wildcard patterns use Excel's * syntax with a "<>" prefix for the negated
                    // forms. For example, Does_not_Contain with "ab" gives "<>*ab*".
                    criteria = "<>*" + value + "*";
                    break;
                case ExcelFilterOperator.Does_not_begin_with:
                    criteria = "<>" + value + "*";
                    break;
                case ExcelFilterOperator.Does_not_end_with:
                    criteria = "<>*" + value;
                    break;
                case ExcelFilterOperator.Greater_Than:
                    criteria = ">" + value;
                    break;
                case ExcelFilterOperator.Greater_Than_or_Equal_to:
                    criteria = ">=" + value;
                    break;
                case ExcelFilterOperator.Less_Than:
                    criteria = "<" + value;
                    break;
                case ExcelFilterOperator.Less_Than_or_Equal_to:
                    criteria = "<=" + value;
                    break;
                // The value is passed as is and is read as the item count for xlTop10Items.
                case ExcelFilterOperator.Top_10:
                    criteria = value; // number
                    filterOpearator = Excel.XlAutoFilterOperator.xlTop10Items;
                    break;
                // Dynamic criteria need no value from the user. Excel evaluates them against the
                // column data or the current date.
                case ExcelFilterOperator.Above_Average:
                    criteria = Excel.XlDynamicFilterCriteria.xlFilterAboveAverage;
                    filterOpearator = Excel.XlAutoFilterOperator.xlFilterDynamic;
                    break;
                case ExcelFilterOperator.Below_Average:
                    criteria = Excel.XlDynamicFilterCriteria.xlFilterBelowAverage;
                    filterOpearator = Excel.XlAutoFilterOperator.xlFilterDynamic;
                    break;
                case ExcelFilterOperator.After:
                    criteria = ">" + value;
                    break;
                case ExcelFilterOperator.Tomorrow:
                    criteria = Excel.XlDynamicFilterCriteria.xlFilterTomorrow; ;
                    filterOpearator = Excel.XlAutoFilterOperator.xlFilterDynamic;
                    break;
                case ExcelFilterOperator.Today:
                    criteria = Excel.XlDynamicFilterCriteria.xlFilterToday; ;
                    filterOpearator = Excel.XlAutoFilterOperator.xlFilterDynamic;
                    break;
                case ExcelFilterOperator.Yesterday:
                    criteria = Excel.XlDynamicFilterCriteria.xlFilterYesterday; ;
                    filterOpearator = Excel.XlAutoFilterOperator.xlFilterDynamic;
                    break;
                case ExcelFilterOperator.Next_Week:
                    criteria = Excel.XlDynamicFilterCriteria.xlFilterNextWeek; ;
                    filterOpearator = Excel.XlAutoFilterOperator.xlFilterDynamic;
                    break;
                case ExcelFilterOperator.This_Week:
                    criteria = Excel.XlDynamicFilterCriteria.xlFilterThisWeek; ;
                    filterOpearator = Excel.XlAutoFilterOperator.xlFilterDynamic;
                    break;
                case ExcelFilterOperator.Last_Week:
                    criteria = Excel.XlDynamicFilterCriteria.xlFilterLastWeek; ;
                    filterOpearator = Excel.XlAutoFilterOperator.xlFilterDynamic;
                    break;
                case ExcelFilterOperator.Next_Month:
                    criteria = Excel.XlDynamicFilterCriteria.xlFilterNextMonth; ;
                    filterOpearator = Excel.XlAutoFilterOperator.xlFilterDynamic;
                    break;
                case ExcelFilterOperator.This_Month:
                    criteria = Excel.XlDynamicFilterCriteria.xlFilterThisMonth; ;
                    filterOpearator = Excel.XlAutoFilterOperator.xlFilterDynamic;
                    break;
                case ExcelFilterOperator.Last_Month:
                    criteria = Excel.XlDynamicFilterCriteria.xlFilterLastMonth; ;
                    filterOpearator = Excel.XlAutoFilterOperator.xlFilterDynamic;
                    break;
                case ExcelFilterOperator.Next_Quarter:
                    criteria = Excel.XlDynamicFilterCriteria.xlFilterNextQuarter; ;
                    filterOpearator = Excel.XlAutoFilterOperator.xlFilterDynamic;
                    break;
                case ExcelFilterOperator.This_Quarter:
                    criteria = Excel.XlDynamicFilterCriteria.xlFilterThisQuarter; ;
                    filterOpearator = Excel.XlAutoFilterOperator.xlFilterDynamic;
                    break;
                case ExcelFilterOperator.Last_Quarter:
                    criteria = Excel.XlDynamicFilterCriteria.xlFilterLastQuarter; ;
                    filterOpearator = Excel.XlAutoFilterOperator.xlFilterDynamic;
                    break;
                case ExcelFilterOperator.Next_Year:
                    criteria = Excel.XlDynamicFilterCriteria.xlFilterNextYear; ;
                    filterOpearator = Excel.XlAutoFilterOperator.xlFilterDynamic;
                    break;
                case ExcelFilterOperator.This_Year:
                    criteria = Excel.XlDynamicFilterCriteria.xlFilterThisYear; ;
                    filterOpearator = Excel.XlAutoFilterOperator.xlFilterDynamic;
                    break;
                case ExcelFilterOperator.Last_Year:
                    criteria = Excel.XlDynamicFilterCriteria.xlFilterLastYear; ;
                    filterOpearator = Excel.XlAutoFilterOperator.xlFilterDynamic;
                    break;
                case ExcelFilterOperator.Year_to_Date:
                    criteria = Excel.XlDynamicFilterCriteria.xlFilterYearToDate; ;
                    filterOpearator = Excel.XlAutoFilterOperator.xlFilterDynamic;
                    break;
                case ExcelFilterOperator.Quarter_1:
                    criteria = Excel.XlDynamicFilterCriteria.xlFilterAllDatesInPeriodQuarter1; ;
                    filterOpearator = Excel.XlAutoFilterOperator.xlFilterDynamic;
                    break;
                case ExcelFilterOperator.Quarter_2:
                    criteria = Excel.XlDynamicFilterCriteria.xlFilterAllDatesInPeriodQuarter2; ;
                    filterOpearator = Excel.XlAutoFilterOperator.xlFilterDynamic;
                    break;
                case ExcelFilterOperator.Quarter_3:
                    criteria = Excel.XlDynamicFilterCriteria.xlFilterAllDatesInPeriodQuarter3; ;
                    filterOpearator = Excel.XlAutoFilterOperator.xlFilterDynamic;
                    break;
                case ExcelFilterOperator.Quarter_4:
                    criteria = Excel.XlDynamicFilterCriteria.xlFilterAllDatesInPeriodQuarter4; ;
                    filterOpearator = Excel.XlAutoFilterOperator.xlFilterDynamic;
                    break;
                case ExcelFilterOperator.January:
                    criteria = Excel.XlDynamicFilterCriteria.xlFilterAllDatesInPeriodJanuary; ;
                    filterOpearator = Excel.XlAutoFilterOperator.xlFilterDynamic;
                    break;
                case ExcelFilterOperator.February:
                    criteria = Excel.XlDynamicFilterCriteria.xlFilterAllDatesInPeriodFebruray; ;
                    filterOpearator = Excel.XlAutoFilterOperator.xlFilterDynamic;
                    break;
                case ExcelFilterOperator.March:
                    criteria = Excel.XlDynamicFilterCriteria.xlFilterAllDatesInPeriodMarch; ;
                    filterOpearator = Excel.XlAutoFilterOperator.xlFilterDynamic;
                    break;
                case ExcelFilterOperator.April:
                    criteria = Excel.XlDynamicFilterCriteria.xlFilterAllDatesInPeriodApril; ;
                    filterOpearator = Excel.XlAutoFilterOperator.xlFilterDynamic;
                    break;
                case ExcelFilterOperator.May:
                    criteria = Excel.XlDynamicFilterCriteria.xlFilterAllDatesInPeriodMay; ;
                    filterOpearator = Excel.XlAutoFilterOperator.xlFilterDynamic;
                    break;
                case ExcelFilterOperator.June:
                    criteria = Excel.XlDynamicFilterCriteria.xlFilterAllDatesInPeriodJune; ;
                    filterOpearator = Excel.XlAutoFilterOperator.xlFilterDynamic;
                    break;
                case ExcelFilterOperator.July:
                    criteria = Excel.XlDynamicFilterCriteria.xlFilterAllDatesInPeriodJuly; ;
                    filterOpearator = Excel.XlAutoFilterOperator.xlFilterDynamic;
                    break;
                case ExcelFilterOperator.August:
                    criteria = Excel.XlDynamicFilterCriteria.xlFilterAllDatesInPeriodAugust; ;
                    filterOpearator = Excel.XlAutoFilterOperator.xlFilterDynamic;
                    break;
                case ExcelFilterOperator.September:
                    criteria = Excel.XlDynamicFilterCriteria.xlFilterAllDatesInPeriodSeptember; ;
                    filterOpearator = Excel.XlAutoFilterOperator.xlFilterDynamic;
                    break;
                case ExcelFilterOperator.October:
                    criteria = Excel.XlDynamicFilterCriteria.xlFilterAllDatesInPeriodOctober; ;
                    filterOpearator = Excel.XlAutoFilterOperator.xlFilterDynamic;
                    break;
                case ExcelFilterOperator.November:
                    criteria = Excel.XlDynamicFilterCriteria.xlFilterAllDatesInPeriodNovember; ;
                    filterOpearator = Excel.XlAutoFilterOperator.xlFilterDynamic;
                    break;
                case ExcelFilterOperator.December:
                    criteria = Excel.XlDynamicFilterCriteria.xlFilterAllDatesInPeriodDecember; ;
                    filterOpearator = Excel.XlAutoFilterOperator.xlFilterDynamic;
                    break;
                case ExcelFilterOperator.is_After_or_Equal_to:
                    criteria = ">=" + value;
                    break;
                case ExcelFilterOperator.is_Before:
                    criteria = "<" + value;
                    break;
                case ExcelFilterOperator.Is_Before_or_Equal_to:
                    criteria = "<=" + value;
                    break;
            }
            // The criteria is returned as object because it may be a string, a string array or a
            // dynamic-criteria enum.
            return new Tuple<Object, Excel.XlAutoFilterOperator>(criteria, filterOpearator);
        }

        /// <summary>
        /// Splits a comma-separated list, keeping commas that sit inside double quotes. Each item
        /// is trimmed of spaces and quote characters.
        /// </summary>
        private string[] splitString(string input)
        {
            // Each match is a run of non-comma, non-double-quote characters or of double-quoted
            // sections, so a comma ends an item only outside double quotes. For example, a, "b,c",
            // d gives three matches.
            var matches = System.Text.RegularExpressions.Regex.Matches(input
                , @"(?:[^,""]+|""[^""]*""|'[^']*')+");
            string[] result = new string[matches.Count];

            // Only the ends of each item are trimmed. For example, ` "b,c"` becomes `b,c`, and
            // quotes inside the item are kept.
            char[] quotesToTrim = new char[3] { ' ', '\'', '\"' };

            for (int i = 0; i < matches.Count; i++)
            {
                result[i] = matches[i].Value.Trim(quotesToTrim);
            }

            return result;
        }


        /// <summary>
        /// Reads every row that is not hidden, which after filtering means the rows that match, and
        /// excludes the header row. Each row is stored as header text mapped to the cell's
        /// displayed text, and the list goes into outputData and the run's output variables. When
        /// the header row has no used cells, the result is an empty list.
        /// </summary>
        private void FilterOutput(Excel.Worksheet worksheet, string headerRow, string tableName)
        {
            string methodName = className + ".FilterOutput";
            logger.Entry(methodName);

            List<Dictionary<string, string>> filteredRows = new List<Dictionary<string, string>>();
            // In the table branch, headers are keyed by their 1-based position in the table, which
            // matches the Cells[key] index of a table row.
            if (tableName != null)
            {
                Excel.ListObject table = worksheet.ListObjects[tableName];
                var headerCols = new Dictionary<int, string>();
                int count = 0;

                foreach (Excel.Range cell in table.HeaderRowRange.Cells)
                {
                    headerCols.Add(++count, cell.Value.ToString());
                }
                foreach (Excel.Range row in table.Range.Rows)
                {
                    // The header row is recognised by comparing its A1 address with the table's
                    // header row address, because table.Range.Rows includes the header.
                    var isHeader = row.Address[Type.Missing, Type.Missing
                        , Excel.XlReferenceStyle.xlA1, Type.Missing, Type.Missing]
                        == table.HeaderRowRange.Address[Type.Missing, Type.Missing
                        , Excel.XlReferenceStyle.xlA1, Type.Missing, Type.Missing];

                    // AutoFilter hides rows that do not match, so only visible rows are reported.
                    if (!(isHeader || row.Hidden))
                    {
                        var filteredRow = new Dictionary<string, string>();
                        foreach (int key in headerCols.Keys)
                        {
                            // .Text reads what the cell displays, including number formatting. A
                            // header text that appears twice makes Add throw ArgumentException,
                            // which Run reports as duplicate headers.
                            filteredRow.Add(headerCols[key], row.Cells[key, Type.Missing].Text);
                        }
                        filteredRows.Add(filteredRow);
                    }
                }

            }
            else
            {
                // In the sheet branch, headers are keyed by absolute column number, because each
                // row is read through EntireRow below.
                var headerCols = new Dictionary<int, string>();
                Tuple<Excel.Range, Excel.Range> headerUsedRange = this.UsedRangeInRow(worksheet.Rows[headerRow]);
                if (headerUsedRange != null)
                {
                    var userDataRange = worksheet
                        .Range[headerUsedRange.Item1.Address[Type.Missing, Type.Missing
                        , Excel.XlReferenceStyle.xlA1, Type.Missing, Type.Missing]
                        , headerUsedRange.Item2.Address[Type.Missing, Type.Missing
                        , Excel.XlReferenceStyle.xlA1, Type.Missing, Type.Missing]];
                    foreach (Excel.Range headerCell in userDataRange.Cells)
                    {
                        // For example, a header in C3:E3 gives keys 3, 4 and 5. Indexing
                        // EntireRow.Cells by these keys reads columns C to E of each row.
                        headerCols.Add(headerCell.Column, headerCell.Value.ToString());
                    }


                    {
                        // The rows iterated run from the header block down to the last used cell.
                        // The width used for values comes from the header keys, not from this
                        // range.
                        Excel.Range LAR = this.LastCellUsed(worksheet.Cells);
                        foreach (Excel.Range row in worksheet
                            .Range[userDataRange.Address[Type.Missing, Type.Missing, Excel.XlReferenceStyle.xlA1, Type.Missing, Type.Missing]
                                , LAR.Address[Type.Missing, Type.Missing, Excel.XlReferenceStyle.xlA1, Type.Missing, Type.Missing]].Rows)
                        {
                            Excel.Range cRow = row.EntireRow;

                            // The header row is found by comparing the row number as text with
                            // headerRow, for example row 3 against "3".
                            var isHeader = cRow.Row.ToString() == headerRow;
                            if (!(isHeader || cRow.Hidden))
                            {
                                var filteredRow = new Dictionary<string, string>();
                                foreach (int key in headerCols.Keys)
                                {
                                    filteredRow.Add(headerCols[key], cRow.Cells[key, Type.Missing].Text);
                                }
                                filteredRows.Add(filteredRow);
                            }

                        }
                    }
                       
                }
                
            }



            // Replaces any previous result. AddOutputVariable then receives runTaskData.
            outputData = new ExceFilterOutput { filter_result = filteredRows };
            AddOutputVariable(this.runTaskData);
        }

    }

}
