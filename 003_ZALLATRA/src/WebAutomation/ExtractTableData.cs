/*
 * Extracts rows from an HTML table on the current web page into a list of dictionaries that map
 * header text to cell text, and stores that list as the task's table_data output. Run reads the
 * optional row limit, decides whether pagination applies, and builds the column index lists.
 * LoopThroughTable then reads page after page through GetTableData, which waits for the page,
 * finds the header rows, picks one header with HeaderIdentifier and maps each body row in
 * IterateAndMapTableDatas. Fields such as webElement, tableDepth, headerRowCount, checkForColSpan
 * and threshold carry state between these steps and across pages. Reading stops when the row limit
 * is reached, the next button cannot be found, the table is not paginated, or a click leaves the
 * page unchanged.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading;
using System.Windows.Automation;
using OpenQA.Selenium;
using System.Data;
using System.Data.SqlTypes;

namespace ZALLATRA.WebAutomation
{
    class ExtractTableData : WebAutomationTask
    {

        readonly string className = "ExtractTableData";


        /// <summary>
        /// 1-based column indexes parsed from col_idxs; with col_to "include" or "exclude" they
        /// choose which cells and headers are kept.
        /// </summary>
        List<int> columnList = new List<int>();

        /// <summary>
        /// Maps a numeric fmt_type to the 1-based columns it applies to; type 0 yields an XPath for
        /// the cell and type 1 its innerHTML, and other columns get their visible text.
        /// </summary>
        Dictionary<int,List<int>> dataFormatDict = new Dictionary<int, List<int>>();

        /// <summary>
        /// The table's thead element from the latest read, or null; HeaderIdentifier lets a later
        /// header list win ties only when a thead exists.
        /// </summary>
        IWebElement headerTag;
        /// <summary>
        /// Set by CheckForPagination; when false, the first page read becomes the whole result.
        /// </summary>
        bool isTablePaginated;
        List<Dictionary<string, string>> tableData = new List<Dictionary<string, string>>();
        int loggerFlag = 1;
        uint startTime;
        /// <summary>
        /// Number of tables enclosing the target table, plus one. A row directly inside the target
        /// has exactly this many ancestor tables, and a row of a nested table has more. Example: a
        /// top-level table gives 0 + 1 = 1, and rows in a table nested inside it have 2.
        /// </summary>
        int tableDepth;
        /// <summary>
        /// Depth counter for SearchChildElement; it is reset to 0 after each XPath-format cell.
        /// </summary>
        int threshold;
        /// <summary>
        /// Set when a row's cell count differs from the header count; the next cells are checked
        /// for colspan &gt; 1, and colSpanPresent then marks the row to be dropped.
        /// </summary>
        bool checkForColSpan;
        bool colSpanPresent;
        /// <summary>
        /// Maximum number of rows to return; -1 means no limit.
        /// </summary>
        int rowCount = -1;
        /// <summary>
        /// Count of tr rows directly under thead; it is set only when a thead is found, and it
        /// becomes the index where body rows start.
        /// </summary>
        int headerRowCount;
        /// <summary>
        /// Depth passed to the text-collecting script; at this depth an element's whole textContent
        /// is taken instead of walking its children.
        /// </summary>
        const int maxDepth = 25;

        public override bool checkAndThrowErrorForWebElementDisabled
        {
            get { return true; }
        }

        public override bool checkAndThrowErrorForWebElementDisplayed
        {
            get { return true; }
        }
        /// <summary>
        /// A null table_data makes the lifted comparison false, so no truncation is requested.
        /// </summary>
        public override bool needsTruncate => (webUserData.table_data?.Count > rpaCommand.cur_batch_op_threshold) ;

        public override Dictionary<string, dynamic> truncatedData
        {
            get
            {
                // Keeps the first cur_batch_op_threshold rows in their extracted order.
                List<Dictionary<string, string>> subUserTexts = (webUserData.table_data).Take(rpaCommand.cur_batch_op_threshold).ToList();
                return new Dictionary<string, dynamic>
                {
                    { "table_data", subUserTexts },
                };
            }
        }

        public override void Run()
        {
            var methodName = className + ".Run";
            logger.Entry(methodName);
            loggerFlag = 1;
            startTime = NativeUtils.GetTickCount();
            //Row Count
            string rowCountStr = rpaCommand.ReplaceText(runTaskData.rpa_config.web_user_data?.no_of_rows);
            if (rowCountStr.IsNonNullNonEmpty())
            {
                int numRowsToExtract = -1;
                if (Int32.TryParse(rowCountStr, out numRowsToExtract))
                    rowCount = numRowsToExtract;
            }
            // Pagination, format columns and the column list must be set before LoopThroughTable,
            // because the row mapping reads all three.
            CheckForPagination();
            MapColumnsForDataFormat();
            columnList = Splitcolumsandcolumnrange(runTaskData.rpa_config.web_user_data.col_idxs);
            LoopThroughTable();
            // The input settings are replaced by a fresh object that holds only the extracted
            // rows, so the output carries table_data alone.
            runTaskData.rpa_config.web_user_data = new WebUserData();
            runTaskData.rpa_config.web_user_data.table_data = tableData;
            AddOutputVariable(runTaskData);
        }


        void CheckForPagination()
        {
            var methodName = className + ".CheckForPagination";
            logger.Entry(methodName);
            Dictionary<string, List<Locator>> taskLocators = runTaskData.rpa_config.web_user_data.locators;
            // Pagination needs exactly two locator entries, one of them "nextButton" with at least
            // one locator, for example keys "table" and "nextButton".
            if (taskLocators?.Count == 2)
            {
                taskLocators.TryGetValue("nextButton", out List<Locator> nextButtonLocators);
                if (nextButtonLocators?.Count >= 1)
                {
                    isTablePaginated = true;
                }
            }
        }

        void MapColumnsForDataFormat()
        {
            string methodName = className + ".MapColumnsForDataFormat";
            logger.Entry(methodName);
            if (runTaskData.rpa_config.web_user_data.data_fmt_cols == null)
            {
                return;
            }

            foreach (DataFormatColumns dataFormatColumns in runTaskData.rpa_config.web_user_data.data_fmt_cols)
            {
                List<int> tempColumnList = Splitcolumsandcolumnrange(dataFormatColumns.col_idx);
                // fmt_type must parse as an integer, or int.Parse throws; the same fmt_type listed
                // twice makes Dictionary.Add throw.
                dataFormatDict.Add(int.Parse(dataFormatColumns.fmt_type), tempColumnList);
            }
        }


        /// <summary>
        /// Turns a comma list of numbers and inclusive ranges into indexes after placeholder
        /// replacement. Example: "1,3-5" gives [1,3,4,5]; "1" takes the single-value path and "3-5"
        /// loops from 3 up to 5. A reversed range such as "5-3" adds nothing, repeated numbers are
        /// kept, and a null or empty string gives an empty list.
        /// </summary>
        private List<int> Splitcolumsandcolumnrange(string indexStr)
        {
            string methodName = className + ".Splitcolumsandcolumnrange";
            logger.Entry(methodName);
            string columnStr = rpaCommand.ReplaceText(indexStr);
            List<int> columnList = new List<int>();

            if (columnStr.IsNonNullNonEmpty())
            {
                string[] columnArr = columnStr.Split(',');
                foreach (string item in columnArr)
                {
                    item.Trim();
                    string[] range = item.Split('-');
                    if (range.Length == 2)
                    {
                        int from = int.Parse(range[0]);

                        int upto = int.Parse(range[1]);

                        while (upto >= from)
                        {
                            columnList.Add(from);
                            from++;
                        }
                    }
                    else
                    {
                        columnList.Add(int.Parse(range[0]));
                    }

                }
            }
            return columnList;
        }


        void LoopThroughTable()
        {
            var methodName = className + ".LoopThroughTable";
            logger.Entry(methodName);

            // The "table" locator is searched with wait_for_el as the timeout.
            webElement = FindElement(uint.Parse(rpaConfig.c_user_data.wait_for_el), "table");

            if (webElement == null)
            {
                logger.Error(methodName, "Table Element not found");
                throw new ElementNotAvailableException();
            }

            // Only a real table element is accepted, since rows and headers are read through tr,
            // thead, td and th.
            if (webElement.TagName != "table")
            {
                logger.Error(methodName, "Element configured for this action is not a table");
                throw new ElementNotAvailableException(); ;
            }

            List<Dictionary<string, string>> curPageTable = null;
            List<Dictionary<string, string>> prevPageTable = null;
            // Time of the last next-button click, or of the start; both the duplicate-page retry
            // and the error retry measure wait_for_el from it.
            uint tableChangeTimer = NativeUtils.GetTickCount();
            while (true)
            {
                try
                {
                    curPageTable = GetTableData();

                    // A click that leaves the page unchanged, such as on the last page, yields the
                    // same rows again; the rows are reread until wait_for_el has passed since the
                    // click, and if they stay the same the loop stops before they are added twice.
                    if (prevPageTable != null && prevPageTable.Count != 0)
                    {
                        if (IsTablePageDuplicate(curPageTable, prevPageTable))
                        {
                            if (ExtensionClass.IsTimeDiffNotGreaterThan(tableChangeTimer, uint.Parse(runTaskData.rpa_config.c_user_data.wait_for_el)))
                            {
                                Thread.Sleep(100);
                                continue;
                            }
                            break;
                        }
                    }

                    // A non-paginated table stops here after its first read; a paginated one stops
                    // once rowCount rows have been gathered.
                    if (AddRowsToTableAndCheckForRowCount(curPageTable))
                        break;
                    IWebElement nextButtonElement = null;
                    try
                    {
                        // An exception while finding the next button ends extraction normally, and
                        // the rows already gathered are kept.
                        nextButtonElement = FindElement(uint.Parse(runTaskData.rpa_config.c_user_data.wait_for_el), "nextButton");
                    }
                    catch (Exception e)
                    {
                        logger.Error(methodName, " Paginated table extraction ended as next button click resulted in '" + e.Message + "' error");
                        break;
                    }

                    // The page is remembered before the click, so that the next read can be
                    // compared with it.
                    prevPageTable = curPageTable;
                    ScrollIntoView(nextButtonElement, NativeUtils.GetTickCount());
                    SingleClick(nextButtonElement);
                    tableChangeTimer = NativeUtils.GetTickCount();
                }
                catch (Exception e)
                {
                    // Any error while reading or clicking is retried every 100 ms until
                    // wait_for_el has passed since the last click or the start; after that it is
                    // logged and rethrown.
                    if (ExtensionClass.IsTimeDiffGreaterThan(tableChangeTimer, uint.Parse(runTaskData.rpa_config.c_user_data.wait_for_el)))
                    {
                        logger.Exception(methodName, e);
                        throw e;
                    }
                    Thread.Sleep(100);
                }

            }
        }


        List<Dictionary<string, string>> GetTableData()
        {
            // Waits until the table is shown, enabled and the document is complete. The wait is
            // measured from the start of each read, so every page gets it. A stale
            // table reference is found again.
            uint pageWaitStart = NativeUtils.GetTickCount();
            while (ExtensionClass.IsTimeDiffNotGreaterThan(pageWaitStart, uint.Parse(runTaskData.rpa_config.c_user_data.wait_for_el)))
            {
                try
                {

                    if (webElement?.Displayed == true && webElement.Enabled && CheckIfPageLoaded())
                        break;
                }
                catch (Exception e) 
                {
                    // Only a stale table reference causes a new lookup; other errors are retried
                    // until the wait ends. When the wait runs out, reading goes ahead without
                    // failing.
                    if(e is StaleElementReferenceException)
                    {
                        webElement = FindElement(uint.Parse(rpaConfig.c_user_data.wait_for_el), "table");
                    }
                }
                finally
                {
                    Thread.Sleep(200);
                }

            }

                // Takes every tr below the table, including rows of thead, tfoot and nested
                // tables; processTableRow filters these later.
                var tableRowElements = new List<IWebElement>(this.webElement.FindElements(By.TagName("tr")));


                var tableDepthElement = this.webElement.FindElements(By.XPath("./ancestor::table"));
                if (tableDepthElement != null)
                    tableDepth = tableDepthElement.Count + 1;

                List<List<string>> headerRowsValue = GroupAllHeaderRows(tableRowElements);
                
                return IterateAndMapTableDatas(headerRowsValue,tableRowElements);

        }

        private bool CheckIfPageLoaded()
        {
            // True only when document.readyState is 'complete'.
            return (bool)((IJavaScriptExecutor)GetWebDriver()).ExecuteScript("return document.readyState=='complete';");
        }

        /// <summary>
        /// With a thead, each of its direct tr rows is read as th cells, but every pass replaces
        /// the result, so only the last thead row is kept. Without a thead, the first two rows are
        /// checked, and a row with no td but some th becomes the header; the second such row
        /// replaces the first. An empty list means no header was found.
        /// </summary>
        List<List<string>> GroupAllHeaderRows(List<IWebElement> tableRowElements)
        {
            List<List<string>> headerRowsTager = null;
            headerTag = null;

            try
            {
                headerTag = this.webElement.FindElement(By.CssSelector("thead"));

            }
            catch
            {

            }

            if (headerTag != null)
            {
                var headerRowElements = new List<IWebElement>(headerTag.FindElements(By.XPath("./tr")));
                headerRowCount = headerRowElements.Count;
                foreach (var headerRowElement in headerRowElements)
                {
                    var headerRowCellElements = new List<IWebElement>(headerRowElement.FindElements(By.XPath("./th")));
                    headerRowsTager = ReplaceAndAddHeaderInHeaderRows(headerRowCellElements);
                }
            }
            else
            {
                for (int i = 0; i < 2; i++)
                {
                    if (i >= tableRowElements.Count)
                    {
                        break;
                    }
                    var Row = tableRowElements[i];
                    var headerRowCellElements = new List<IWebElement>(Row.FindElements(By.XPath("./td")));
                    if (headerRowCellElements.Count == 0)
                    {
                        headerRowCellElements = new List<IWebElement>(Row.FindElements(By.XPath("./th")));
                        headerRowsTager = ReplaceAndAddHeaderInHeaderRows(headerRowCellElements);
                    }


                }

            }


            if (headerRowsTager == null)
                headerRowsTager = new List<List<string>> { };


            return headerRowsTager;
        }

        /// <summary>
        /// Reads each cell's text, turns CRLF into spaces and trims it, and names a blank cell by
        /// its position. Example: cells "Name", "", "Age" give ["Name","Column 2","Age"]. The
        /// result holds one list, or none when there are no cells.
        /// </summary>
        List<List<string>> ReplaceAndAddHeaderInHeaderRows(List<IWebElement> headerRowCellElements)
        {
            List<List<string>> headerRowsValue = new List<List<string>>();
            List<string> headerValue = new List<string>();
            string headerValueStr = "";
            if (headerRowCellElements.Count >= 1)
            {

                foreach (var headerRowCellElement in headerRowCellElements)
                {

                    headerValueStr = GetTextFromWeb(headerRowCellElement) ?? "";
                    if (headerValueStr?.Contains("\r\n") == true)
                    {
                        headerValueStr = headerValueStr.Replace("\r\n", " ");
                    }
                    headerValueStr = headerValueStr.Trim();
                    if (headerValueStr.IsNullOrEmpty())
                    {
                        headerValueStr = $"Column {  headerValue.Count + 1 }";
                    }
                    headerValue.Add(headerValueStr);
                }
                headerRowsValue.Add(headerValue);
            }
            return headerRowsValue;

        }



        /// <summary>
        /// Maps one page's body rows to header-keyed dictionaries. The header is chosen lazily from
        /// the first row that passes the filters, and dataRow is a shared buffer that is cleared
        /// after each row.
        /// </summary>
        List<Dictionary<string, string>> IterateAndMapTableDatas(List<List<string>> headerRowsValue,List<IWebElement> tableRowElements)
        {
            string colTo = runTaskData.rpa_config.web_user_data.col_to;

            List<Dictionary<string, string>> currentPageHeaderValueList = new List<Dictionary<string, string>>();
            List<string> dataRow = new List<string>();
            List<string>  headerRowCellValues = new List<string>();
            bool headerIdentified = false;

            void processTableRow(IWebElement rowElement)
            {
                
                // Hidden rows are skipped before any cell is read.
                if (!rowElement.Displayed)
                {
                    return;
                }
                var rowParent = rowElement.FindElement(By.XPath("parent::*")).TagName;
                // Rows in thead or tfoot are never data; thead rows were already read as headers.
                if (rowParent.Equals("TFOOT", StringComparison.OrdinalIgnoreCase)|| rowParent.Equals("THEAD", StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                var ancestorTables = rowElement.FindElements(By.XPath("./ancestor::table"));


                if (ancestorTables != null)
                {
                    // A row with more ancestor tables than tableDepth belongs to a nested table
                    // and is skipped.
                    if (tableDepth < ancestorTables.Count)
                    {
                        return;
                    }

                }

                var rowCellElements = new List<IWebElement>(rowElement.FindElements(By.XPath("./td | ./th")));

                int th_count = 0;

                if (!headerIdentified)
                {
                    // HeaderIdentifier has already applied include and exclude, so
                    // headerRowCellValues holds only the selected columns.
                    headerRowCellValues = HeaderIdentifier(headerRowsValue, colTo, tableRowElements);
                    headerIdentified = true;
                }

                Dictionary<string, string> headerValueDict = new Dictionary<string, string>();


                // rowCellElements counts every cell, while headerRowCellValues counts only
                // selected columns. Under include or exclude, the colspan check therefore starts
                // only when a row has fewer cells than there are headers. checkForColSpan stays
                // set for later rows until a colspan is found.
                if (rowCellElements.Count != headerRowCellValues.Count)
                {
                   if(colTo.Equals("all"))
                        checkForColSpan = true;
                    else if(headerRowCellValues.Count > rowCellElements.Count)
                        checkForColSpan = true;
                }
                for (int j = 0; j < rowCellElements.Count; j++)
                {
                    if (checkForColSpan)
                    {
                        try
                        {
                            // A missing or non-numeric colspan makes Parse throw, and the empty
                            // catch ignores it, so the cell counts as unspanned.
                            int num = Int32.Parse(rowCellElements[j].GetAttribute("colspan"));
                            if (num > 1)
                            {
                                checkForColSpan = false;
                                colSpanPresent = true;
                                // Leaving the cell loop here leaves the row incomplete; the
                                // colSpanPresent check below then discards it.
                                break;
                            }

                        }
                        catch 
                        {
                        }
                    }

                    if (rowCellElements[j].TagName == "th")
                    {
                        th_count = th_count + 1;
                    }
                    //if the column index is in the list or takes all the values
                    if (colTo.Equals("include") && columnList.Contains(j + 1) || colTo.Equals("exclude") && !columnList.Contains(j + 1) || colTo.Equals("all"))
                    {
                        string dataFormatValue = null;

                        #region Format Matching logic here

                        //We need to take the list of dataformats and the columns like {'0':[3],'1':[1,2]}
                        //-- In this, Column 3-should be in XPath format and Columns 1,2 should be in Html format
                        int value = 0;
                        // value counts how many format entries list this column, and type keeps
                        // the key of the last match enumerated; a type other than 0 or 1 leaves
                        // the value null, which becomes "".
                        int type = -1;
                        foreach (var item in dataFormatDict)
                        {
                            if (item.Value.Contains(j + 1))
                            {
                                value++;
                                type = item.Key;
                            }
                        }

                        if (value > 0)
                        {
                            if (type == 0)
                            {
                                //get the XPath format
                                IWebElement stale = SearchChildElement(rowCellElements[j]);
                                if (stale != null)
                                {
                                    dataFormatValue = GetXPath(stale);
                                }
                                else
                                {
                                    dataFormatValue = GetXPath(rowCellElements[j]);
                                }
                                threshold = 0;
                            }
                            else if (type == 1)
                            {
                                // Raw markup of the cell, without the text processing done for
                                // plain cells.
                                dataFormatValue = rowCellElements[j].GetAttribute("innerHTML");
                            }
                        }
                        else
                        {
                            dataFormatValue=GetCollectiveText(rowCellElements[j]);
                        }
                        #endregion
                        dataRow.Add(dataFormatValue ?? "");
                    }
                }

                if (colSpanPresent)
                {
                    //this table row is ignored
                    dataRow.Clear();
                    colSpanPresent = false;
                    return;
                }
                //if there are more columns and this should be handled only when colTo = all
                if (colTo.Equals("all"))
                {
                    // Example with col_to "all": a 3-header page and a 5-cell row add "column 4"
                    // and "column 5" to the shared header list, so later rows on the page use them
                    // too; a 2-cell row gets one "" appended.
                    if (rowCellElements.Count < headerRowCellValues.Count)
                    {
                        //add empty tds in row
                        while (dataRow.Count != headerRowCellValues.Count)
                        {
                            dataRow.Add("");
                        }
                    }
                    else if (rowCellElements.Count > headerRowCellValues.Count)
                    {
                        // add extra td values in header
                        while (headerRowCellValues.Count != rowCellElements.Count)
                        {
                            headerRowCellValues.Add($"column {  headerRowCellValues.Count + 1 }");
                        }
                    }
                }
                else  if (dataRow.Count < headerRowCellValues.Count)
                    {
                    while (dataRow.Count != headerRowCellValues.Count)
                    {
                        dataRow.Add("");
                    }
                }
                // Dictionary.Add needs each header text to be distinct; HeaderIdentifier renames
                // repeated names for this reason.
                for (int j = 0; j < headerRowCellValues.Count; j++)
                {
                    // Missing values were padded above so that dataRow[j] exists.
                    headerValueDict.Add(headerRowCellValues[j], dataRow[j] ?? "");
                }

                currentPageHeaderValueList.Add(headerValueDict);
                dataRow.Clear();

            }
            // Stops as soon as the rows on this page plus those already in tableData equal
            // rowCount. Example: rowCount 25 with 20 rows gathered stops after 5 rows here, so the
            // total lands exactly on the limit.
            List<Dictionary<string, string>> FrameTableData(int startIndex, int endIndex)
            {
                for (int i = startIndex; i < endIndex; i++)
                {
                    processTableRow(tableRowElements[i]);
                    if ((currentPageHeaderValueList.Count + (tableData?.Count ?? 0)) == rowCount)
                        break;
                }
                return currentPageHeaderValueList;
            }

            // Leading rows are skipped: one row per header list found, or the thead row count when
            // a thead exists.
            int startIndex = headerRowsValue.Count;
            if (headerRowCount > 0)
                startIndex = headerRowCount;
            return FrameTableData(startIndex, tableRowElements.Count);

        }

        /// <summary>
        /// Samples the cell count of at most the first 11 rows, and stops sooner once rowCount rows
        /// are reached. With a header it returns the most frequent count, and without one the
        /// largest. Example: counts 5,5,3,4 give 5 in both modes. With no rows, First and Max throw
        /// InvalidOperationException.
        /// </summary>
        int GetColumnCount(List<IWebElement> tableRowElements, Boolean headerAvailable)
        {
            int maxTdCount = 0;
            List<int> INTfreqAry = new List<int>();
            Dictionary<int, int> freqAry = new Dictionary<int, int>();
            for (int i = 0; i < tableRowElements.Count; i++)
            {
                var rowCellElements = new List<IWebElement>(tableRowElements[i].FindElements(By.XPath("./td | ./th")));
                int tdCount = rowCellElements.Count;

                if (INTfreqAry.Contains(tdCount))
                {
                    freqAry[tdCount]++;
                }
                else
                {

                    INTfreqAry.Add(tdCount);
                    freqAry.Add(tdCount, 1);

                }
                if (i == 10 || (rowCount != -1 && (i + 1) == rowCount))
                {
                    break;
                }
            }

            if (headerAvailable)
            {

                // create 2 separate dict of int=>int and sort by key in descending and by value in descending
                freqAry = freqAry.
                 OrderByDescending(x => x.Key).
                 ToList().
                 ToDictionary(x => x.Key, x => x.Value);

                maxTdCount = freqAry.OrderByDescending(x => x.Value).First().Key;

            }
            else
            {
                maxTdCount = INTfreqAry.Max();
            }

            return maxTdCount;
        }



        //function to identify the header

        List<string> HeaderIdentifier(List<List<string>> headerRowsValue, string colTo, List<IWebElement> tableRowElements)
        {


            // Chooses the header names: with no header rows, "Column 1".."Column n" from the
            // widest sampled row. Otherwise it takes the last header list whose length equals the
            // most frequent row width; failing that, the longest list, padded with "Column n" up
            // to that width.
            List<string> headerValue = new List<string>();

            if (headerRowsValue.Count == 0)
            {
                // Creating Header Texts automatically if there is no headers
                var columnCount = GetColumnCount(tableRowElements, false);
                for (int i = 1; i <= columnCount; i++)
                {
                    headerValue.Add($"Column { i }");
                }
            }
            else
            {
                //find the header with most number of cells
                int noOfColumns = GetColumnCount(tableRowElements, true);

                try
                {
                    // Last throws when no list matches, and the empty catch leaves headerValue
                    // empty, which selects the fallback below.
                    headerValue = headerRowsValue.Last(n => n.Count == noOfColumns);
                }
                catch
                {

                }

                if (headerValue.Count == 0)
                {
                    try
                    {
                        int individualHeaderCount = 0;
                        foreach (List<string> header in headerRowsValue)
                        {
                            if (header.Count > individualHeaderCount)
                            {
                                headerValue = header;
                                individualHeaderCount = header.Count;
                            }
                            else if (header.Count == individualHeaderCount)
                            {
                                if (headerTag != null)
                                {
                                    headerValue = header;
                                }
                            }
                        }
                    }
                    catch
                    {
                    }

                    while (headerValue.Count < noOfColumns)
                    {
                        headerValue.Add($"Column { headerValue.Count +  1}");
                    }
                }

            }
            List<string> headerValueTemp = new List<string>();
            // Example: headers [A,B,A] with exclude [2] skip B, and the second A becomes "Column
            // 3", giving [A,"Column 3"]. The duplicate check looks only at names already kept.
            for (int i = 0; i < headerValue.Count; i++)
            {
                string str = headerValue[i];
                //Apply Format to headers based on col_to

                if (colTo.Equals("exclude"))
                {
                    if (columnList.Contains(i + 1))
                    {
                        continue;
                    }
                }

                // An empty header, or one whose text an earlier column already has, is named by
                // its position, so each column keeps its own key.
                if (ExtensionClass.IsNullOrEmpty(str) || headerValueTemp.Contains(str))
                {
                    str = $"Column {i + 1}";
                }
                if (colTo.Equals("include"))
                {
                    if (columnList.Contains(i + 1))
                    {
                        headerValueTemp.Add(str);
                    }
                }

                else
                {
                    headerValueTemp.Add(str);
                }

            }
            headerValue.Clear();
            headerValue = headerValueTemp;
            return headerValue;
        }



        //check if the same page is fetched

        bool IsTablePageDuplicate(List<Dictionary<string, string>> curTablePage, List<Dictionary<string, string>> prevTablePage)
        {
            // Pages match when they have the same row count and every key present in both rows at
            // an index has an equal value; keys present on only one side are ignored.
            if (curTablePage.Count != prevTablePage.Count)
            {
                return false;
            }
            for (int i = 0; i < prevTablePage.Count; i++)
            {
                foreach (string key in prevTablePage[i].Keys)
                {
                    if (curTablePage[i].TryGetValue(key, out string curTableValue) && prevTablePage[i].TryGetValue(key, out string prevTableValue))
                    {
                        if (!curTableValue.Equals(prevTableValue))
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        bool AddRowsToTableAndCheckForRowCount(List<Dictionary<string, string>> curTablePage)
        {
            // Without pagination, the page replaces tableData and ends the loop.
            if (!isTablePaginated)
            {
                tableData = curTablePage;
                return true;
            }
            foreach (Dictionary<string, string> rowData in curTablePage)
            {
                tableData.Add(rowData);
            }
            // Only an exact match ends the loop, which FrameTableData ensures by stopping at the
            // limit; rowCount -1 never matches.
            if (tableData.Count == rowCount)
            {
                return true;
            }
            return false;
        }


        //Search Child for element

        public IWebElement SearchChildElement(IWebElement element)
        {
            // CssSelector "*" lists descendants in document order, so each step follows the first
            // child. An a, button, input or image is returned; anything else is entered, raising
            // threshold. Null is returned when there are no descendants or threshold reaches 5,
            // and since threshold is a field the caller must reset it.
            while (threshold < 5)
            {
                var ChildElements = new List<IWebElement>(element.FindElements(By.CssSelector("*")));
                if (ChildElements.Count <= 0)
                {
                    break;
                };
                foreach (var childElement in ChildElements)
                {

                    if (childElement != null)
                    {

                        if (childElement.TagName == "a" || childElement.TagName == "button" || childElement.TagName == "input" || childElement.TagName == "image")
                        {
                            return childElement;
                        }
                        else
                        {
                            threshold = threshold + 1;
                            return SearchChildElement(childElement);
                        }
                    }

                }
            }

            return null;
        }


        /// <summary>
        /// The script skips script, style, media and hidden elements, uses the selected option's
        /// text for a select, takes whole text at leaves or maxDepth, and otherwise joins direct
        /// text nodes with child results using spaces. Example: &lt;td&gt;Total
        /// &lt;b&gt;12&lt;/b&gt;&lt;/td&gt; gives "Total 12". A null result becomes "".
        /// </summary>
        protected string GetCollectiveText(IWebElement element)
        {
            string script = @"
function collectText(el, maxDepth, depth) {
  var tag = el.tagName.toLowerCase();
  var skip = {script:1,style:1,noscript:1,svg:1,canvas:1,template:1,iframe:1,object:1,embed:1,audio:1,video:1,br:1};
  if (tag === 'select') {
    var si = el.selectedIndex;
    return (si >= 0 && el.options[si] ? el.options[si].text : '') + ' ';
  }
  if (skip[tag]) return '';
  var cs = window.getComputedStyle(el);
  if (cs.display === 'none' || cs.visibility === 'hidden') return '';
  var children = el.children;
  if (children.length === 0 || depth >= maxDepth) {
    var t = (el.textContent || el.value || el.innerText || '').trim();
    return t ? t + ' ' : '';
  }
  var result = '';
  var nodes = el.childNodes;
  for (var i = 0; i < nodes.length; i++) {
    var n = nodes[i];
    if (n.nodeType === 3) {
      var txt = n.textContent.trim();
      if (txt) result += txt + ' ';
    } else if (n.nodeType === 1) {
      result += collectText(n, maxDepth, depth + 1);
    }
  }
  return result;
}
return collectText(arguments[0], arguments[1], 0);";
            var result = ((IJavaScriptExecutor)GetWebDriver()).ExecuteScript(script, element, maxDepth);
            return result == null ? "" : result.ToString().Trim();
        }

        public override void ValidateRunServerContract()
        {
            var methodName = className + ".ValidateRunServerContract";
            logger.Entry(methodName);
            // Rejects an empty locator map, a missing wait_for_el, or a col_to other than "all"
            // without col_idxs; a null locator map passes this check.
            if (runTaskData?.rpa_config?.web_user_data?.locators?.Count == 0
                    || rpaConfig?.c_user_data?.wait_for_el == null
                   || (!runTaskData.rpa_config.web_user_data.col_to.Equals("all") && runTaskData.rpa_config.web_user_data.col_idxs == null))
            {
                throw new InvalidServerContractException("Invalid Server Contract");
            }
        }

    }



}
