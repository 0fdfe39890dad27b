/*
 * Writes user-supplied values into an open Excel workbook through COM interop, as one cell, one
 * row, one column or a rectangular range, chosen by the selector's dataSelectFrom. Run looks up
 * the sheet, activates it and dispatches to WriteCell, WriteRow, WriteColumn or WriteRange; each
 * parses the placeholder-substituted write_value, works out the target cells, optionally inserts
 * cells to shift existing data down or right, then hands off to a write helper. With hasHeader,
 * JSON keys are matched against header text by whole-cell Find and missing headers are appended
 * after the last used header cell; without it, keys are used as column references. Selected COM
 * errors from any of these steps are turned into task-specific exceptions in Run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json;

namespace ZALLATRA
{
    /// <summary>
    /// Automation task for the write action; Run does all its work on the workbook, application and
    /// rpaCommand inherited from the base class, after ValidateRunServerContract has checked the
    /// shape of the request.
    /// </summary>
    class WriteExcel : ExcelAutomationTask
    {
        private static string classname = "WriteExcel";

        public override string configPopupTitle => "Write to Excel";

        /// <summary>
        /// Selects the single array assignment path in the row, column and range writers; when
        /// false they write, and where asked auto-fit, cell by cell instead.
        /// </summary>
        private bool isBulkWriteFlow = true;

        /// <summary>
        /// Runs the base checks first, then requires a selector; write_value may be null only for a
        /// Cell write, because the Row, Column and Range writers all call ToString on it and parse
        /// it as JSON.
        /// </summary>
        public override void ValidateRunServerContract()
        {
            base.ValidateRunServerContract();
            ExcelUserData userData = runTaskData.rpa_config.excel_user_data;
            if (userData.selector == null)
            {
                throw new InvalidServerContractException("Data Selector must not be null");
            }
            if (userData.write.write_value == null && userData.selector.dataSelectFrom != ExcelDataFrom.Cell)
            {
                throw new InvalidServerContractException("Invalid range data received");
            }
        }

        public override bool Config(ref object confOut, object confIn = null)
        {
            String funcname = classname + ".Config(::)";
            logger.Entry(funcname);
            // Nothing write-specific is configured; the entry is logged and the base configuration
            // result is returned unchanged.
            return base.Config(ref confOut, confIn);
        }

        public override void Run()
        {
            String funcname = classname + ".Run";
            logger.Entry(funcname);
            ExcelUserData userData = runTaskData.rpa_config.excel_user_data;
            try
            {
                // The sheet name may contain placeholders, so it is substituted before the lookup;
                // a failing lookup surfaces as a COM error handled by the catch below.
                Worksheet worksheet = workbook.Worksheets[rpaCommand.ReplaceText(userData.sheet_name)];
                // Makes this sheet the active one before any cells are inserted or written.
                worksheet.Activate();
                // Each branch reads write_value; only the Cell branch tolerates it being null.
                switch (userData.selector.dataSelectFrom)
                {
                    case ExcelDataFrom.Cell:
                        WriteCell(worksheet, userData);
                        break;
                    case ExcelDataFrom.Row:
                        WriteRow(worksheet, userData);
                        break;
                    case ExcelDataFrom.Column:
                        WriteColumn(worksheet, userData);
                        break;
                    case ExcelDataFrom.SpecificRange:
                        WriteRange(worksheet, userData);
                        break;
                    default:
                        throw new InvalidDataException("Row info is not proper");
                }
            }
            catch (Exception err)
            {
                // "Invalid Cell Reference" error: Cell address is incorrect
                if (err.HResult == -2147352571 || err.HResult == -2146827284)
                {
                    // The first two HResults become an invalid-range error only when the message
                    // text contains HRESULT; otherwise they fall through to the remaining checks
                    // and are rethrown.
                    if (err.Message.Contains("HRESULT"))
                    {
                        throw new ExcelInvalidRangeException("Invalid cell address or range provided.");
                    }
                }
                if (err.HResult == -2146777998)
                {
                    throw new ExcelWriteInterruptedException("Write interrupted");
                }
                if (err.HResult == -2147352565)
                {
                    throw new ExcelSheetNotFoundException("Sheet does not exist.");
                }
                // JSON parse failures from the row, column or range writers become
                // InvalidDataException, so callers see a data error rather than a serializer type.
                if (err is JsonReaderException)
                {
                    throw new InvalidDataException("Invalid data received");
                }
                // Anything not matched above, including the InvalidDataException and
                // InvalidOperationException thrown by the writers, propagates as the same
                // exception object.
                throw err;
            }
        }

        /// <summary>
        /// Writes one scalar into the cell at selector.cell_addr after placeholder substitution;
        /// any reference worksheet.Range rejects fails with a COM error that Run maps.
        /// </summary>
        private void WriteCell(Worksheet worksheet, ExcelUserData userData)
        {
            String funcname = classname + ".WriteCell";
            logger.Entry(funcname);
            _ = IsEmptySheet(worksheet);
            ExcelDataSelector selector = userData.selector;
            string cellAddress = rpaCommand.ReplaceText(selector.cell_addr);
            Console.WriteLine(cellAddress);
            Range range = worksheet.Range[cellAddress];
            // Only ShiftDown and ShiftRight insert a blank cell first; any other writeOption
            // overwrites the cell in place.
            switch (userData.write.writeOption)
            {
                case ExcelWriteOption.ShiftDown:
                    range.Insert(XlInsertShiftDirection.xlShiftDown,
                        XlInsertFormatOrigin.xlFormatFromRightOrBelow);
                    break;
                case ExcelWriteOption.ShiftRight:
                    range.Insert(XlInsertShiftDirection.xlShiftToRight,
                        XlInsertFormatOrigin.xlFormatFromRightOrBelow);
                    break;
            }
            // Looked up again by address after the optional insert, so the value goes into the
            // cell that now sits at that address.
            Range writeRange = worksheet.Range[cellAddress];
            // A null write_value passes null to ReplaceText, and the cell receives whatever that
            // returns.
            writeRange.Value2 = rpaCommand.ReplaceText(userData.write.write_value?.ToString());
            // Auto-fit covers the whole column of the written cell, so the width seen by every
            // other cell in that column can change.
            writeRange.EntireColumn.AutoFit();
        }

        /// <summary>
        /// Maps each key of valueDict to the sheet column number of its header cell, appending a
        /// key with no whole-cell match as a new header right after the last non-empty header cell.
        /// Keys whose new header would go past maxColumnAllowed are left out of the result, so
        /// callers drop their values; with headers in A..C and maxColumnAllowed 3, a new key finds
        /// lastColumn 3, 3 &gt;= 3, and is skipped. Header cells are written at once, before any
        /// data is written.
        /// </summary>
        private Dictionary<string, int> GetHeaderIndexPairAndWriteAdditionalHeadersIfNeeded(
            Range headerRowRange, Dictionary<string, string> valueDict, int maxColumnAllowed)
        {
            String funcname = classname + ".GetHeaderIndexPairAndWriteAdditionalHeadersIfNeeded";
            logger.Entry(funcname);
            Dictionary<string, int> indexPairDict = new Dictionary<string, int>();
            foreach (KeyValuePair<string, string> data in valueDict)
            {
                // Whole-cell match, so Age does not match a header Age Group; the first match in
                // search order wins.
                Range headerRange = headerRowRange.Find(data.Key, LookAt: XlLookAt.xlWhole, SearchDirection: XlSearchDirection.xlNext);
                // Add new headers
                if (headerRange == null)
                {
                    // A backward Find of any value gives the last used column of the row; an
                    // entirely empty row yields null and so lastColumn 0, putting the first new
                    // header into the range's first cell.
                    int lastColumn = headerRowRange.Find("*", LookIn: XlFindLookIn.xlValues, SearchOrder: XlSearchOrder.xlByColumns, SearchDirection: XlSearchDirection.xlPrevious)?.Column ?? 0;
                    // 2^14 is the Excel column count (16384); once the last used header already
                    // sits in that column no new header fits and the whole call fails.
                    if (lastColumn < Math.Pow(2, 14))
                    {
                        if (lastColumn >= maxColumnAllowed)
                        {
                            //column limit is reached, skip this data, continue with the rest of the data that can be inserted.
                            continue;
                        }
                        // Cells counts from the range's own first cell while lastColumn is an
                        // absolute column number, so this lands directly after the last header
                        // when the header range starts in column A.
                        headerRange = headerRowRange.Cells[lastColumn + 1];
                        headerRange.Value2 = data.Key;
                    }
                    else
                    {
                        throw new InvalidOperationException("Sheet reached the maximum column");
                    }
                }
                // Every key that reaches here maps to an absolute, 1-based column number; callers
                // subtract their own start column to get array offsets.
                indexPairDict.Add(data.Key, headerRange.Column);
            }
            return indexPairDict;
        }

        /// <summary>
        /// Writes one row of key/value pairs into writeRange, which is expected to be a whole sheet
        /// row so its Cells indices line up with sheet column numbers. In the bulk branch each
        /// key's column comes from the header map or, without headers, from treating the key as a
        /// column reference, and the row from column A to maxColumn is assigned as one array.
        /// needsAutoFit only affects the per-cell branch.
        /// </summary>
        private void RowWriteOperation(Worksheet worksheet, Range writeRange, ExcelUserData userData, Dictionary<string, string> valueDict, bool needsAutoFit = false)
        {
            String funcname = classname + ".RowWriteOperation";
            logger.Entry(funcname);
            if (isBulkWriteFlow)
            {
                Dictionary<string, int> indexPairDict;
                int maxColumn;
                if (userData.hasHeader)
                {
                    Range headerRowRange = FindHeaderRowRangeForUserData(worksheet, userData);
                    // No column cap is passed, so missing headers can be appended up to the
                    // sheet's last column.
                    indexPairDict = GetHeaderIndexPairAndWriteAdditionalHeadersIfNeeded(headerRowRange, valueDict, (int)Math.Pow(2, 14));

                    // Taken after the call above so headers appended just now are counted in the
                    // array width.
                    var (_, lastCell) = UsedRangeInRow(headerRowRange);
                    // The array starts at column A, so it reaches the last header's column.
                    // Example: headers in B..E give 5 array slots.
                    maxColumn = lastCell.Column;
                }
                else
                {
                    // Without headers each key is passed to worksheet.Columns as a column
                    // reference, such as C, and the map is keyed by the column name read back from
                    // that range.
                    indexPairDict = new Dictionary<string, int>();
                    // Starts at 1 so the array has at least one slot even for an empty valueDict.
                    maxColumn = 1;
                    foreach (KeyValuePair<string, string> data in valueDict)
                    {
                        Range foundedRange = worksheet.Columns[data.Key];
                        //Insert key and column index pair
                        indexPairDict.Add(ColumnNameOfRange(foundedRange), foundedRange.Column);
                        // Width is the right-most referenced column; for keys B and E, maxColumn
                        // becomes 5.
                        maxColumn = maxColumn < foundedRange.Column ? foundedRange.Column : maxColumn;
                    }
                }

                // A single-row array from column A to maxColumn; slots with no matching key stay
                // null, and a null element writes an empty cell, so existing content in those
                // columns of the target row is cleared.
                object[,] valueArray = new object[1, maxColumn];
                foreach (KeyValuePair<string, string> data in valueDict)
                {
                    // In some scenarios like UserData { hasHeader = false, column = Some Column }
                    // We provide Dictonary<string,string> data as valueDict = { "column0": "value to write"}
                    // It need to be accomodate to the sheet
                    if (indexPairDict.ContainsKey(data.Key))
                    {
                        // Map values are 1-based sheet columns, so one is subtracted for the
                        // array; with Name in A and Age in C, {Name: x, Age: 3} yields [x, null,
                        // 3].
                        int columnIndex = indexPairDict[data.Key] - 1;
                        // Keeps a mapped column beyond the array width from raising
                        // IndexOutOfRangeException; such values are not written.
                        if (columnIndex >= 0 && columnIndex < maxColumn)
                        {
                            valueArray[0, columnIndex] = data.Value;
                        }
                    }
                }
                // Builds an address like A5:E5 from the row's first cell to its maxColumn cell and
                // re-resolves it, so the target matches the array width exactly.
                string range = worksheet.Range[(string)(writeRange.Cells[1, 1].Address + ":" + writeRange.Cells[1, maxColumn].Address)].Address;
                writeRange = worksheet.Range[range];
                // One COM call writes the whole row, which is why this branch does no per-cell
                // auto-fit.
                writeRange.Value2 = valueArray;
            }
            else
            {
                //Match the column header with the range provided by user
                if (userData.hasHeader)
                {
                    // Per-cell variant: each key is found or appended in the header row and its
                    // value goes to the cell of writeRange at that absolute column.
                    Range headerRowRange = FindHeaderRowRangeForUserData(worksheet, userData);
                    foreach (KeyValuePair<string, string> data in valueDict)
                    {
                        Range searchColumn = headerRowRange.Find(data.Key, LookAt: XlLookAt.xlWhole, SearchDirection: XlSearchDirection.xlNext);
                        if (searchColumn == null)
                        {
                            int lastColumn = headerRowRange.Cells.Find("*", LookIn: XlFindLookIn.xlValues, SearchOrder: XlSearchOrder.xlByColumns, SearchDirection: XlSearchDirection.xlPrevious).Column;
                            searchColumn = headerRowRange.Cells[lastColumn + 1];
                            searchColumn.Value2 = data.Key;
                        }
                        Range fillCell = writeRange.Cells[searchColumn.Column];
                        fillCell.Value2 = data.Value;
                        if (needsAutoFit)
                        {
                            fillCell.EntireColumn.AutoFit();
                        }
                    }
                }
                else
                {
                    // Without headers each key is a column reference and its value goes to that
                    // column of writeRange.
                    foreach (KeyValuePair<string, string> data in valueDict)
                    {
                        Range searchColumn = worksheet.Columns[data.Key];
                        Range fillCell = writeRange.Cells[searchColumn.Column];
                        fillCell.Value2 = data.Value;
                        if (needsAutoFit)
                        {
                            fillCell.EntireColumn.AutoFit();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes one JSON object as a row, with keys as headers or column references and values as
        /// cell text. On a sheet that started empty with hasHeader, the keys first become the
        /// header row. The target is the row after the last used row (First) or selector.row_no
        /// (Specific), optionally after inserting cells there.
        /// </summary>
        private void WriteRow(Worksheet worksheet, ExcelUserData userData)
        {
            String funcname = classname + ".WriteRow";
            logger.Entry(funcname);
            ExcelDataSelector selector = userData.selector;

            // Single row at a time
            Dictionary<string, string> valueDict = RPAUtils.Deserialize<Dictionary<string, string>>(
                rpaCommand.ReplaceText(userData.write.write_value.ToString()));
            // A JSON literal null deserializes to null and is rejected here.
            if (valueDict == null) throw new InvalidDataException("Invalid row data received");

            //Check if current sheet is empty or not
            bool emptySheet = IsEmptySheet(worksheet);
            // Headers are created here only for a sheet that was empty before this call, left to
            // right from column A in the dictionary's key order; on a non-empty sheet missing
            // headers are appended later by RowWriteOperation instead.
            if (userData.hasHeader && emptySheet)
            {
                // User requested to modify the header and sheet is empty
                int headerColumn = 1;
                // header_index is substituted for placeholders and falls back to row 1 when the
                // substitution yields null.
                Range headerRow = worksheet.Rows[rpaCommand.ReplaceText(userData.header_index) ?? "1"];
                foreach (KeyValuePair<string, string> columnHeader in valueDict)
                {
                    Range columnHeaderRange = headerRow.Cells[headerColumn];
                    columnHeaderRange.Value2 = columnHeader.Key;
                    columnHeaderRange.EntireColumn.AutoFit();
                    headerColumn++;
                }
            }

            Range writeRange;
            ExcelReadOption rowOption = selector.rowOption;
            switch (rowOption)
            {
                case ExcelReadOption.First:
                    // A backward search by rows over formulas finds the last row holding any value
                    // or formula; on an empty sheet it returns null.
                    Range lastCell = worksheet.Cells.Find("*", LookIn: XlFindLookIn.xlFormulas, SearchOrder: XlSearchOrder.xlByRows, SearchDirection: XlSearchDirection.xlPrevious);
                    double? lastRowIndex = lastCell?.Row;
                    // 2^20 is the Excel row count (1048576); a last row at that index leaves no
                    // row to append to.
                    if ((lastRowIndex ?? 0) >= Math.Pow(2, 20))
                    {
                        throw new InvalidOperationException("Sheet reached the maximum row");
                    }
                    // Appends after the last used row, or uses row 1 when the sheet is empty;
                    // headers written just above are already seen by the search, so the data goes
                    // below them.
                    writeRange = worksheet.Rows[(lastCell?.Row ?? 0) + 1];
                    break;
                case ExcelReadOption.Specific:
                    // For a Specific row, ShiftDown or ShiftRight inserts cells at row_no before
                    // writing; other options overwrite the row in place.
                    Range selectRow = worksheet.Rows[rpaCommand.ReplaceText(selector.row_no)];
                    switch (userData.write.writeOption)
                    {
                        case ExcelWriteOption.ShiftDown:
                            selectRow.Insert(XlInsertShiftDirection.xlShiftDown,
                                XlInsertFormatOrigin.xlFormatFromRightOrBelow);
                            break;
                        case ExcelWriteOption.ShiftRight:
                            selectRow.Insert(XlInsertShiftDirection.xlShiftToRight,
                                XlInsertFormatOrigin.xlFormatFromRightOrBelow);
                            break;
                    }
                    // Re-resolved by number after the insert, so the write targets the row now at
                    // row_no and not the one pushed away.
                    writeRange = worksheet.Rows[rpaCommand.ReplaceText(selector.row_no)];
                    break;
                default:
                    throw new InvalidDataException("Invalid row operation received");
            }
            // emptySheet doubles as needsAutoFit, so widths are adjusted only when the sheet
            // started empty, and only in the per-cell branch.
            RowWriteOperation(worksheet, writeRange, userData, valueDict, emptySheet);
        }

        /// <summary>
        /// Writes one column of values from writeValue JSON, starting at the header row when
        /// hasHeader is set and at row 1 otherwise. The JSON may be an object with one key mapping
        /// to a list, or a plain list; an object key that worksheet.Columns rejects is kept as the
        /// first value, while a key it accepts as a column reference is dropped. For a key K that
        /// Columns rejects, {K: [a, b]} yields K, a, b; a plain list [a, b] yields a, b.
        /// </summary>
        private void ColumnWriteOperation(Worksheet worksheet, Range range, ExcelUserData userData, string writeValue)
        {
            String funcname = classname + ".ColumnWriteOperation";
            logger.Entry(funcname);
            List<List<String>> values = new List<List<string>>();
            if (values == null) throw new InvalidDataException("Invalid column data received");
            try
            {
                // Any exception in this loop, including JSON that is not an object of lists, moves
                // control to the catch, which reparses the whole text as a plain list and adds it
                // to whatever is already in values.
                foreach (var keyValue in RPAUtils.Deserialize<Dictionary<string, List<String>>>(writeValue))
                {
                    List<string> valueList = new List<string>();
                    //to detect if first one is header
                    try
                    {
                        //If we can find it as index, it was header
                        Range indexColumn = worksheet.Columns[keyValue.Key];
                    }
                    catch
                    {
                        // Reached only when worksheet.Columns rejects the key as a column
                        // reference; the key is then treated as header text and written first.
                        valueList.Add(keyValue.Key);
                    }
                    valueList.AddRange(keyValue.Value);
                    values.Add(valueList);
                }
            }
            catch
            {
                // A failure here is not caught locally; a JsonReaderException is mapped to
                // InvalidDataException in Run.
                List<String> valueList = RPAUtils.Deserialize<List<String>>(writeValue);
                values.Add(valueList);
            }

            // Exactly one list is accepted; an object with two keys produces two lists and is
            // rejected.
            if (values.Count != 1) throw new InvalidDataException("Only Single column write is allowed");
            List<string> valuesToWrite = values[0];
            //first row needs to excluded
            Range headerRange = null;
            if (userData.hasHeader)
            {
                headerRange = FindHeaderRowRangeForUserData(worksheet, userData);
            }
            // The first value lands on the header row itself, not below it; range is a whole
            // column, so Cells[firstRow, 1] is that absolute row.
            int firstRow = headerRange != null ? headerRange.Row : 1;
            if (isBulkWriteFlow)
            {
                //bulk update the range
                object[,] valueArray = new object[valuesToWrite.Count, 1];
                // Copies the list into an N-by-1 array so the column is written in one Value2
                // assignment.
                for (int i = 0; i < valuesToWrite.Count; i++)
                {
                    valueArray[i, 0] = valuesToWrite[i];
                }
                //range will start from firstRow
                Range rangeToWrite = range.Cells[firstRow, 1];
                // Inclusive end row: three values from firstRow 2 fill rows 2 through 4.
                Range rangeEndToWrite = range.Cells[firstRow + valuesToWrite.Count - 1, 1];
                Range writeRange = worksheet.Range[rangeToWrite, rangeEndToWrite];
                writeRange.Value2 = valueArray;
                // Widths are adjusted for the whole target column.
                range.EntireColumn.AutoFit();
                return;
            }
            for (int i = 0; i < valuesToWrite.Count; i++)
            {
                range.Cells[i + firstRow] = valuesToWrite[i];
            }
            range.EntireColumn.AutoFit();
        }

        /// <summary>
        /// Chooses the target column and passes the substituted write_value to
        /// ColumnWriteOperation. First appends after the last used column, or uses column A on an
        /// empty sheet; Specific resolves selector.col_no through ColumnForAlphanumericIndex and
        /// may insert cells there first.
        /// </summary>
        private void WriteColumn(Worksheet worksheet, ExcelUserData userData)
        {
            String funcname = classname + ".WriteColumn";
            logger.Entry(funcname);
            ExcelDataSelector selector = userData.selector;
            Range column;
            ExcelReadOption columnOption = selector.columnOption;
            switch (columnOption)
            {
                case ExcelReadOption.First: // write into last column
                    // A backward search by columns finds the right-most column holding any value
                    // or formula, or null on an empty sheet.
                    Range lastCell = worksheet.Cells.Find("*", LookIn: XlFindLookIn.xlFormulas, SearchOrder: XlSearchOrder.xlByColumns, SearchDirection: XlSearchDirection.xlPrevious);
                    double? lastColumnIndex = lastCell?.Column;
                    // 2^14 is the Excel column count; with the last used column already at 16384
                    // there is nowhere to append.
                    if ((lastColumnIndex ?? 0) >= Math.Pow(2, 14))
                    {
                        throw new InvalidOperationException("Sheet reached the maximum column");
                    }
                    column = worksheet.Columns[(lastCell?.Column ?? 0) + 1];
                    break;
                case ExcelReadOption.Specific:
                    string colNo = rpaCommand.ReplaceText(selector.col_no);
                    Range InsertColumn = ColumnForAlphanumericIndex(worksheet, colNo);
                    switch (userData.write.writeOption)
                    {
                        case ExcelWriteOption.ShiftDown:
                            InsertColumn.Insert(XlInsertShiftDirection.xlShiftDown,
                                XlInsertFormatOrigin.xlFormatFromRightOrBelow);
                            break;
                        case ExcelWriteOption.ShiftRight:
                            InsertColumn.Insert(XlInsertShiftDirection.xlShiftToRight,
                                XlInsertFormatOrigin.xlFormatFromRightOrBelow);
                            break;
                    }
                    // Resolved again after the insert, so the write goes to the column now at
                    // col_no.
                    column = ColumnForAlphanumericIndex(worksheet, colNo);
                    break;
                default:
                    throw new InvalidServerContractException("Invalid column operation received");
            }
            // Placeholders are substituted in the whole JSON text before it is parsed.
            ColumnWriteOperation(worksheet, column, userData, rpaCommand.ReplaceText(userData.write.write_value.ToString()));
        }

        /// <summary>
        /// Fills the rectangle from fromCell to toCell with one array assignment. Item i of
        /// writeValueList becomes array row i, and each key is placed by its indexPair column minus
        /// fromCell's column; keys missing from indexPair, columns outside the rectangle and rows
        /// past its height are dropped. Every slot left null is written as an empty cell.
        /// </summary>
        private void RangeBulkWriteOperation(Worksheet worksheet, Range fromCell, Range toCell, ExcelUserData userData, List<Dictionary<string, string>> writeValueList, Dictionary<string, int> indexPair)
        {
            String funcname = classname + ".RangeWriteOperation";
            logger.Entry(funcname);

            //write into the range
            Range range = worksheet.Range[(string)fromCell[1, 1].Address, (string)toCell[1, 1].Address];
            //Now, fill in the values
            int totalRows = toCell.Row + 1 - fromCell.Row;
            // Sizes are inclusive; fromCell B2 and toCell D4 give a 3-by-3 array.
            int totalColumns = toCell.Column + 1 - fromCell.Column;
            object[,] valueArray = new object[totalRows, totalColumns];
            int rowNo = 0;
            int firstCellColumnIndex = fromCell.Column;
            foreach (Dictionary<string, string> data in writeValueList)
            {
                //data is array of key-value pair for each row, apply to indexPair to write on appropriate column
                foreach (KeyValuePair<string, string> keyValue in data)
                {
                    if (indexPair.ContainsKey(keyValue.Key))
                    {
                        // With fromCell in column B (2), a key mapped to column C (3) goes to
                        // array column 1.
                        int valueArrayColumnIndex = indexPair[keyValue.Key] - firstCellColumnIndex;
                        // Rows past totalRows are ignored, so extra items in writeValueList are
                        // not written.
                        if (valueArrayColumnIndex >= 0 && valueArrayColumnIndex < totalColumns && rowNo < totalRows)
                        {
                            valueArray[rowNo, valueArrayColumnIndex] = keyValue.Value;
                        }
                    }
                }
                rowNo++;
            }
            // One COM call writes the whole rectangle, then every column it covers is auto-fitted.
            range.Value2 = valueArray;
            range.EntireColumn.AutoFit();
        }

        /// <summary>
        /// Per-cell counterpart of RangeBulkWriteOperation, used when isBulkWriteFlow is false.
        /// rowNo counts rows relative to fromCell from 1; on a sheet that started empty with
        /// hasHeader, the first item's keys are written as headers into fromCell's row and data
        /// starts one row lower. Only the columns actually filled are auto-fitted, and only if the
        /// sheet started empty.
        /// </summary>
        private void RangeWriteOperation(Worksheet worksheet, Range fromCell, Range toCell, ExcelUserData userData, List<Dictionary<string, string>> writeValueList)
        {
            String funcname = classname + ".RangeWriteOperation";
            logger.Entry(funcname);

            //Check if current sheet is empty or not
            bool emptySheet = IsEmptySheet(worksheet);
            int rowNo = 1;
            Range headerRow = null;
            if (userData.hasHeader)
            {
                // User requested to modify the header and sheet is empty
                if (emptySheet)
                {
                    // Header names come only from the first item's keys, in their order, starting
                    // at fromCell's column.
                    Dictionary<string, string> firstRowProvided = writeValueList[0];
                    int headerCol = 1;
                    foreach (var columnHeader in firstRowProvided)
                    {
                        Range columnHeaderRange = fromCell.Cells[rowNo, headerCol];
                        columnHeaderRange.Value2 = columnHeader.Key;
                        headerCol++;
                    }
                    rowNo++;
                }
                // Looked up after the optional header write, so it can find the headers just
                // created.
                headerRow = FindHeaderRowRangeForUserData(worksheet, userData);
            }

            Range firstCell = null, lastCell = null;
            foreach (Dictionary<string, string> data in writeValueList)
            {
                //Check if it has header then find proper column to write rather that provided column
                if (userData.hasHeader)
                {
                    foreach (KeyValuePair<string, string> keyValue in data)
                    {
                        // The same whole-cell header match as the bulk path, repeated for every
                        // data row.
                        Range searchColumn = headerRow.Find(keyValue.Key, LookAt: XlLookAt.xlWhole, SearchDirection: XlSearchDirection.xlNext);
                        //Write the value on provided header if new header was created
                        if (searchColumn == null)
                        {
                            // A missing header is placed after the last used header cell, but its
                            // text is written only when that column does not pass toCell's column.
                            int lastColumn = headerRow.Cells.Find("*", LookIn: XlFindLookIn.xlValues, SearchOrder: XlSearchOrder.xlByColumns, SearchDirection: XlSearchDirection.xlPrevious).Column;
                            searchColumn = headerRow.Cells[lastColumn + 1];
                            if (toCell == null || searchColumn.Column <= toCell.Column)
                            {
                                searchColumn.Value2 = keyValue.Key;
                            }
                        }
                        // Turns the sheet column into a 1-based offset from fromCell, as Cells on
                        // fromCell expects; a header in D with fromCell in B gives 3.
                        int jumpForwardCount = searchColumn.Column - fromCell.Column + 1;
                        if (toCell == null || jumpForwardCount <= toCell.Column)
                        {
                            Range fillCell = fromCell.Cells[rowNo, jumpForwardCount];
                            fillCell.Value2 = keyValue.Value;
                            // Tracks the left-most and right-most filled cells across all rows for
                            // the final auto-fit.
                            if (firstCell == null || firstCell.Column > fillCell.Column)
                            {
                                firstCell = fillCell;
                            }
                            if (lastCell == null || lastCell.Column < fillCell.Column)
                            {
                                lastCell = fillCell;
                            }
                        }
                    }
                }
                else
                {
                    //Now search for index pair that are as per provided key value
                    foreach (KeyValuePair<string, string> keyValue in data)
                    {
                        // Without headers the key is a column reference, and the offset is
                        // computed the same way.
                        Range searchRange = worksheet.Columns[keyValue.Key];
                        int jumpForwardCount = searchRange.Column - fromCell.Column + 1;
                        //column cannot be out of range of search
                        if (toCell == null || jumpForwardCount <= toCell.Column)
                        {
                            Range fillCell = fromCell.Cells[rowNo, jumpForwardCount];
                            if (firstCell == null)
                            {
                                firstCell = fillCell;
                            }
                            lastCell = fillCell;
                            fillCell.Value2 = keyValue.Value;
                        }
                    }
                }
                rowNo++;
                // Stops once rowNo exceeds toCell.Row; with toCell null every item is written.
                if (toCell != null && rowNo > toCell.Row) break;//Now search more rows
            }
            //Do the auto resize operation on empty sheet
            if (emptySheet && firstCell != null && lastCell != null) worksheet.Range[firstCell[1, 1].Address, lastCell[1, 1].Address].EntireColumn.AutoFit();
        }

        /// <summary>
        /// Writes a list of JSON objects as a block of rows starting at col_from and row_from; a
        /// missing col_to or row_to is derived from the first object's key count and the number of
        /// objects. With hasHeader, keys are matched to header columns, a header is seeded on an
        /// empty sheet, the block moves below the header if they overlap, and it is sized to the
        /// last header when col_to is missing; without it, the map covers the block's own columns.
        /// Cells may then be inserted, the corners are re-resolved from their text, and the bulk or
        /// per-cell writer runs.
        /// </summary>
        private void WriteRange(Worksheet worksheet, ExcelUserData userData)
        {
            String funcname = classname + ".WriteRange";
            logger.Entry(funcname);
            ExcelDataSelector selector = userData.selector;
            List<Dictionary<string, string>> writeValueList = RPAUtils.Deserialize<List<Dictionary<string, string>>>(
                rpaCommand.ReplaceText(userData.write.write_value.ToString()));
            // Rejects a missing list, an empty list and a first object with no keys, since the
            // first object's keys size the block and name the headers.
            if (writeValueList == null || writeValueList.Count == 0 || writeValueList[0].Count == 0) throw new InvalidDataException("Invalid range data received");

            //if row no is not provided, need to find from the header
            String startingRow = rpaCommand.ReplaceText(selector.row_from);
            //write into the range
            Range firstColumn = ColumnForAlphanumericIndex(worksheet, rpaCommand.ReplaceText(selector.col_from));
            // The start cell is col_from's column at row_from, both after placeholder
            // substitution.
            Range firstCell = firstColumn.Cells[startingRow];
            //we need to fill empty values if needed
            String columnTo = rpaCommand.ReplaceText(selector.col_to);
            String rowTo = rpaCommand.ReplaceText(selector.row_to);
            if (columnTo.IsNullOrEmpty())
            {
                // Width from the first object's key count; starting in column B (2) with three
                // keys gives columnTo 4, later resolved as the end column.
                columnTo = Convert.ToString(firstCell.Column + writeValueList[0].Count - 1);
            }
            if (rowTo.IsNullOrEmpty())
            {
                // Height from the object count; starting at row 5 with ten objects gives rowTo 14.
                rowTo = Convert.ToString(firstCell.Row + writeValueList.Count - 1);
            }
            Range lastColumn = ColumnForAlphanumericIndex(worksheet, columnTo);
            Range lastCell = lastColumn.Cells[rowTo];
            // Checked after the corners are resolved and before any header is written.
            bool emptySheet = IsEmptySheet(worksheet);

            Dictionary<string, int> indexPair;
            if (userData.hasHeader)
            {
                Range headerRow = null;
                // On an empty sheet a header row must be found or made before keys can be mapped.
                if (emptySheet)
                {
                    //This means we don't have header if header_index is provided from client
                    if (userData.header_index == null)
                    {
                        int rowToInsertHeader = 1;

                        // The seed header goes in the row just above the start cell, or in row 1
                        // when the block starts at row 1.
                        if (firstCell.Row > 1)
                        {
                            rowToInsertHeader = firstCell.Row - 1;
                        }
                        // Only the first key of the first object is written here, in firstCell's
                        // own column.
                        firstCell.EntireColumn.Cells[rowToInsertHeader].Value2 = writeValueList[0].First().Key;
                    }
                    headerRow = FindHeaderRowRangeForUserData(worksheet, userData);

                    // Falls back to row 1 when no header row can be found.
                    if (headerRow == null)
                    {
                        //We need to create header
                        //This will be used to write header first
                        headerRow = worksheet.Rows[1];
                    }

                    //We need to move forward on header and range if they intersect on first index
                    if (application.Intersect(headerRow, firstCell) != null)
                    {
                        // When the start cell lies on the header row, both corners move down one
                        // row so data does not overwrite headers; a block starting at B1 moves to
                        // B2.
                        firstCell = firstCell.EntireColumn.Cells[firstCell.Row + 1];
                        lastCell = lastCell.EntireColumn.Cells[lastCell.Row + 1];
                        // The rows below are taken again after the shift, so they move too.
                        startingRow = Convert.ToString(firstCell.Row);
                        rowTo = Convert.ToString(lastCell.Row);
                    }
                }
                else
                {
                    headerRow = FindHeaderRowRangeForUserData(worksheet, userData);
                }

                //Get dictionary of index for each column(header) in sheet
                columnTo = rpaCommand.ReplaceText(selector.col_to);
                // col_to is read again from the selector because columnTo may hold a computed
                // width; an explicit col_to caps new headers at that column, and keys beyond it
                // are dropped from the map.
                if (columnTo.IsNonNullNonEmpty())
                {
                    lastColumn = ColumnForAlphanumericIndex(worksheet, columnTo);
                    //If the column index to is provided, we can't build new header
                    indexPair = GetHeaderIndexPairAndWriteAdditionalHeadersIfNeeded(headerRow, writeValueList[0], lastColumn.Column);
                }
                else
                {
                    //Set to allowed value to be be able to store new headers if needed and bulk write on last allowed column
                    indexPair = GetHeaderIndexPairAndWriteAdditionalHeadersIfNeeded(headerRow, writeValueList[0], (int)Math.Pow(2, 14));
                    //Get the newly updated headerRow as the remaining row are not needed.
                    lastColumn = UsedRangeInRow(headerRow).Item2.EntireColumn;
                    // Without an explicit col_to the block spans to the last used header, covering
                    // headers just appended and ones absent from the data; columnTo becomes that
                    // column number.
                    columnTo = Convert.ToString(lastColumn.Column);
                    //Update the lastCell here.
                    lastCell = lastColumn.Cells[rowTo];
                }
            }
            else
            {
                // Without headers the map holds every column of the block keyed by
                // ColumnNameOfRange, so data keys must match those names to be written.
                indexPair = new Dictionary<string, int>();
                //We don't have header flag
                //We don't create column headers here
                //Get the column to occupy for result
                for (int colIndex = firstCell.Column; colIndex <= lastCell.Column; colIndex++)
                {
                    //index pair of column index and actual column index starts directly from col_from
                    indexPair.Add(ColumnNameOfRange(worksheet.Columns[colIndex]), colIndex);
                }
            }
            //Create the range to be written
            Range actualRowRange = worksheet.Range[(string)firstCell[1, 1].Address, (string)lastCell[1, 1].Address];
            // ShiftDown or ShiftRight inserts blank cells the size of the block before writing;
            // other options overwrite in place.
            switch (userData.write.writeOption)
            {
                case ExcelWriteOption.ShiftDown:
                    actualRowRange.Insert(XlInsertShiftDirection.xlShiftDown,
                        XlInsertFormatOrigin.xlFormatFromRightOrBelow);
                    break;
                case ExcelWriteOption.ShiftRight:
                    actualRowRange.Insert(XlInsertShiftDirection.xlShiftToRight,
                        XlInsertFormatOrigin.xlFormatFromRightOrBelow);
                    break;
            }
            //Refresh the values so we know the created columns as well
            firstColumn = ColumnForAlphanumericIndex(worksheet, rpaCommand.ReplaceText(selector.col_from));
            // Corners are resolved again from their text after the insert, so they point at the
            // cells now at those addresses, including any row shift made for an overlapping
            // header.
            firstCell = firstColumn.Cells[startingRow];
            // columnTo is the selector's end column, or else the computed one.
            lastColumn = ColumnForAlphanumericIndex(worksheet, columnTo);
            lastCell = lastColumn.Cells[rowTo];

            // Both writers receive the same corners; only the bulk one uses indexPair.
            if (isBulkWriteFlow)
            {
                RangeBulkWriteOperation(worksheet, firstCell, lastCell, userData, writeValueList, indexPair);
            }
            else
            {
                RangeWriteOperation(worksheet, firstCell, lastCell, userData, writeValueList);
            }
        }
    }
}
