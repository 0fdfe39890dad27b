/*
 * Reads data from an Excel worksheet through COM interop in one of five shapes: a single cell, one
 * row, one column, a block of columns and rows, or the whole sheet. Run chooses a ReadFrom* method
 * from selector.dataSelectFrom. Each of those methods sets outputData and then calls
 * AddOutputVariable, so outputUserData, needsTruncate and truncatedData all reflect the most
 * recent read. Config handles the "get_headers" request: it opens a config workbook, works out
 * which columns the selector covers, sends them to the server as a ConfigResponse, and closes
 * Excel again. Hidden rows and columns are skipped unless read.includeHidden is set. When
 * includeHidden is set and includeDataFormat is not, the column, range and sheet readers fetch
 * Value2 as one bulk array instead of going cell by cell.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.IO;
using Excel = Microsoft.Office.Interop.Excel;
using System.Text.RegularExpressions;

namespace ZALLATRA
{
    /// <summary>
    /// Task that reads sheet contents according to excel_user_data. At run time it is driven by
    /// runTaskData.rpa_config; at setup it is driven by confData.adtnl_info.task_config.
    /// </summary>
    internal class ReadExcel : ExcelAutomationTask
    {
        /// <summary>
        /// Prefix used to build the method names passed to logger.Entry.
        /// </summary>
        static string classname = "ReadExcel";
        /// <summary>
        /// Holds the result of the latest read. It is assigned only by the ReadFrom* methods, so it
        /// stays null until Run has read something.
        /// </summary>
        private ExcelReadDataOutput outputData;

        /// <summary>
        /// Exposes whichever output the last read produced, which may be a string, a dictionary, a
        /// dictionary of lists or a list of dictionaries.
        /// </summary>
        public override IOutputUserData outputUserData => outputData;
        public override string configPopupTitle => "Read data from Excel";
        protected override bool entireSheetConfigAllowed => true;

        /// <summary>
        /// True only when the last read produced a list of row dictionaries (range or entire-sheet
        /// reads) longer than cur_batch_op_threshold. For example, 1200 rows with a threshold of
        /// 1000 gives true. Cell, row and column reads produce other types, so the 'as' cast yields
        /// null and the result is false.
        /// </summary>
        public override bool needsTruncate {
            get {
                var exceldata = outputData.excel_read_data as List<Dictionary<string, string>>;
                var rpa_data = rpaCommand.dmsMessage.msg.rpaData;
                return exceldata != null && exceldata.Count > rpaCommand.cur_batch_op_threshold;
            }
        }

        /// <summary>
        /// Keeps only the first cur_batch_op_threshold rows, e.g. 1000 of 1200, and labels them as
        /// array output. The cast here is not guarded, so this holds only for list outputs, which
        /// is the only case in which needsTruncate can be true.
        /// </summary>
        public override Dictionary<string, object> truncatedData {
            get {
                var exceldata = (outputData.excel_read_data as List<Dictionary<string, string>>).Take(rpaCommand.cur_batch_op_threshold).ToList();
                return new Dictionary<string, object>()
                {
                    { "o_type" , RPAUtils.OutputTypeValue(OutputType.array)},
                    { "excel_read_data" , exceldata },
                };
            }
        }

        /// <summary>
        /// The base checks run first. Then both selector and read must be present, because Run
        /// switches on selector.dataSelectFrom and every reader consults read.includeHidden or
        /// read.includeDataFormat.
        /// </summary>
        public override void ValidateRunServerContract()
        {
            base.ValidateRunServerContract();
            ExcelUserData userData = runTaskData.rpa_config.excel_user_data;
            if (userData.selector == null || userData.read == null)
            {
                throw new InvalidServerContractException("Data Selector must not be null");
            }
        }

        /// <summary>
        /// Only the "get_headers" sub-type is handled here, by answering with the column list.
        /// Every other sub-type goes to base.Config unchanged.
        /// </summary>
        public override bool Config(ref object confOut, object confIn = null)
        {
            string methodname = classname + ".Config(::)";
            logger.Entry(methodname);
            if (confData.sub_type == "get_headers")
            {
                return RefreshColoumNames();
            }
            return base.Config(ref confOut, confIn);
        }

        /// <summary>
        /// Answers a setup request with the list of columns the configured selector would read.
        /// Columns are named from the header row when hasHeader is set; otherwise row 0 is passed
        /// to ExcelColumnTypeForColumn. The list is sent to the server as excel_config.col_list and
        /// the command is completed. It returns true on success. On any failure it closes the
        /// config Excel instance and throws, with some COM errors mapped to typed exceptions.
        /// </summary>
        private bool RefreshColoumNames()
        {
            // Must run before the workbook is touched below. The instance it opens is released by
            // CloseConfigExcelInstance on both the success path and the catch path.
            OpenExcelForConfig(false);
            var task_data = confData.adtnl_info.task_config;
            ExcelUserData userData = task_data.excel_user_data;
            try
            {
                // The sheet name passes through rpaCommand.ReplaceText before lookup, as the
                // column values do below. A lookup failure is handled by the catch at the end.
                Excel.Worksheet worksheet = workbook.Worksheets[rpaCommand.ReplaceText(userData.sheet_name)];
                worksheet.Activate();

                List<ExcelColumn> col_list;
                ExcelDataSelector selector = userData.selector;
                Excel.Range header_range = null;

                // When there is a header, its row number is passed to every
                // ExcelColumnTypeForColumn call below; without a header those calls receive 0.
                if (userData.hasHeader)
                {
                    header_range = FindHeaderRowRangeForUserData(worksheet, userData);
                    // The header is validated before any column is built, so a bad header stops
                    // the whole request instead of producing a partial list.
                    ValidateDuplicateOrEmptyHeader(worksheet, header_range);
                }

                switch (selector.dataSelectFrom)
                {
                    case ExcelDataFrom.Column:
                        {
                            Excel.Range firstF;
                            Excel.Range lastF;
                            string colFinal;

                            switch (selector.columnOption)
                            {
                                // First: starts at the column of the first filled cell. When
                                // hidden columns are excluded, it scans right for the first
                                // visible column, up to 2^14 = 16384, Excel's column count.
                                // Example: data starts in B, B is hidden and C is visible, giving
                                // "3".
                                case ExcelReadOption.First:
                                    firstF = FirstFilledCellOfRange(worksheet.Cells);
                                    int colF = firstF.Column;
                                    colFinal = colF.ToString();
                                    if (!userData.read.includeHidden)
                                    {
                                        // If every column from the first filled one onward is
                                        // hidden, colFinal keeps the first filled column's number.
                                        for (int i = firstF.Column; i <= Math.Pow(2, 14); i++)
                                        {
                                            var col = worksheet.Columns[i];
                                            if (col.Hidden == false)
                                            {
                                                colF = col.Column;
                                                colFinal = colF.ToString();
                                                break;
                                            }
                                        }
                                    }

                                    break;

                                // Last: Find("*") searching by columns in the xlPrevious direction
                                // returns the rightmost filled cell. A null result falls back to
                                // column 1 for colL.
                                case ExcelReadOption.Last:
                                    lastF = worksheet.Cells.Find("*", System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value,
                                                    Excel.XlSearchOrder.xlByColumns, Excel.XlSearchDirection.xlPrevious, false,
                                                    System.Reflection.Missing.Value, System.Reflection.Missing.Value);

                                    var colL = lastF != null ? lastF.Column : 1;
                                    colFinal = colL.ToString();
                                    if (!userData.read.includeHidden)
                                    {
                                        // Walks left from the last filled column to the nearest
                                        // visible one, e.g. F hidden and E visible gives "5".
                                        for (int i = lastF.Column; i >= 1; i--)
                                        {
                                            var col = worksheet.Columns[i];
                                            if (col.Hidden == false)
                                            {
                                                colL = col.Column;
                                                colFinal = colL.ToString();
                                                break;
                                            }
                                        }
                                    }
                                    break;

                                // Specific: col_no may be a number counted over visible columns or
                                // a column letter. When hidden columns are excluded,
                                // VisibleColumnNumber turns a number into a real sheet column.
                                case ExcelReadOption.Specific:
                                    var col_no = rpaCommand.ReplaceText(selector.col_no);
                                    colFinal = col_no;
                                    if (!userData.read.includeHidden)
                                    {
                                        colFinal = VisibleColumnNumber(worksheet, col_no);
                                    }
                                    break;

                                default:
                                    throw new InvalidServerContractException("Column info not proper");
                            }

                            // colFinal holds either a column number or a letter, and
                            // ColumnForAlphanumericIndex resolves it to a column Range. A single
                            // selected column with no name is an error here, whereas the range
                            // case below quietly drops nameless columns.
                            ExcelColumn obj = ExcelColumnTypeForColumn(ColumnForAlphanumericIndex(worksheet, colFinal), header_range?.Row ?? 0);

                            if (obj.name.IsNullOrEmpty())
                            {
                                throw new ExcelEmptyHeaderFoundException();
                            }

                            col_list = new List<ExcelColumn>()
                                {
                                    obj,
                                };
                        }
                        break;

                    // SpecificRange: takes every column from col_from to col_to inclusive,
                    // skipping hidden ones unless they are included. Example: B..E with D hidden
                    // yields B, C and E, minus any whose computed name is empty.
                    case ExcelDataFrom.SpecificRange:
                        {
                            var c_from = rpaCommand.ReplaceText(selector.col_from);
                            var c_to = rpaCommand.ReplaceText(selector.col_to);

                            var range_from = ColumnForAlphanumericIndex(worksheet, c_from);
                            var range_to = ColumnForAlphanumericIndex(worksheet, c_to);

                            col_list = new List<ExcelColumn>();
                            // Both ends are resolved to column Ranges first, and their Column
                            // numbers bound the loop. If col_from lies right of col_to, the loop
                            // runs zero times.
                            for (int i = range_from.Column; i <= range_to.Column; i++)
                            {
                                var col = worksheet.Columns[i];
                                if (!userData.read.includeHidden && col.Hidden == true)
                                {
                                    continue;
                                }
                                ExcelColumn obj = ExcelColumnTypeForColumn(col, header_range?.Row ?? 0);
                                if (!obj.name.IsNullOrEmpty())
                                {
                                    col_list.Add(obj);
                                }
                            }
                            break;
                        }

                    // Row and EntireWorkSheet share one column set. With a header it is the used
                    // span of the header row. Without one it runs from the first filled cell's
                    // column to the rightmost filled column. Unlike SpecificRange, columns with
                    // empty names are kept.
                    case ExcelDataFrom.Row:
                    case ExcelDataFrom.EntireWorkSheet:
                        Excel.Range first, last;

                        if (header_range != null)
                        {
                            // UsedRangeInRow supplies the first and last used cells of the header
                            // row, and only their Column numbers are used.
                            Tuple<Excel.Range, Excel.Range> pair = UsedRangeInRow(header_range);
                            first = pair.Item1;
                            last = pair.Item2;
                        }
                        else
                        {
                            first = FirstFilledCellOfRange(worksheet.Cells);
                            last = worksheet.Cells.Find("*", System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value,
                                            Excel.XlSearchOrder.xlByColumns, Excel.XlSearchDirection.xlPrevious, false,
                                            System.Reflection.Missing.Value, System.Reflection.Missing.Value);
                        }

                        col_list = new List<ExcelColumn>();
                        for (int i = first.Column; i <= last.Column; i++)
                        {
                            Excel.Range col = worksheet.Columns[i];
                            if (!userData.read.includeHidden && col.Hidden == true)
                            {
                                continue;
                            }
                            col_list.Add(ExcelColumnTypeForColumn(col, header_range?.Row ?? 0));
                        }
                        break;

                    default:
                        throw new InvalidServerContractException("Row info is not proper");
                }

                // Excel is closed before the reply is built. The catch block closes it as well, so
                // the config instance is released on both paths.
                CloseConfigExcelInstance();

                // adtnl_info and excel_instance are cleared before serialising, and the Ignore
                // settings omit null and default-valued members from the JSON.
                confData.ret_obj.ret_value = new RPAConfig() { excel_config = new ExcelConfig() { col_list = col_list } };
                confData.adtnl_info = null;
                confData.excel_instance = null;

                var conf = new ConfigResponse()
                {
                    opr = message.msg.opr,
                    data = confData
                };
                // The reply carries the same opr as the incoming message, so the server can match
                // it to its request.
                zallatraAutomation.SendJsonDataToServer(RPAUtils.Serialize(conf, NullValueHandling.Ignore, DefaultValueHandling.Ignore));
                // The command is marked complete with ErrorCode.none only after the reply has been
                // sent.
                rpaCommand.CompleteCommand(ErrorCode.none);
            }
            catch (Exception ex)
            {
                CloseConfigExcelInstance();
                // These HResult values become range or sheet exceptions, and any ArgumentException
                // becomes ExcelDuplicateHeadersFoundException. Anything else, including
                // ExcelEmptyHeaderFoundException thrown above, is rethrown.
                if (ex.HResult == -2146827284 || ex.HResult == -2147352571)
                {
                    throw new ExcelInvalidRangeException("Invalid cell address or range provided.");
                }
                else if (ex.HResult == -2147352565)
                {
                    throw new ExcelSheetNotFoundException("Sheet does not exist.");
                }
                else if (ex is ArgumentException)
                {
                    throw new ExcelDuplicateHeadersFoundException("Duplicate Column name found");
                }
                throw ex;
            }
            // Reached only when no exception escaped the try block.
            return true;
        }

        /// <summary>
        /// Looks up the sheet, activates it, and hands off to the reader matching dataSelectFrom.
        /// Each reader stores its result in outputData and registers it as an output variable. The
        /// Cell case exists only here, not in RefreshColoumNames.
        /// </summary>
        public override void Run()
        {
            string methodname = classname + ".Run";
            logger.Entry(methodname);
            ExcelUserData userData = runTaskData.rpa_config.excel_user_data;
            try
            {
                Excel.Worksheet worksheet = workbook.Worksheets[rpaCommand.ReplaceText(userData.sheet_name)];
                worksheet.Activate();

                switch (userData.selector.dataSelectFrom)
                {
                    case ExcelDataFrom.Cell:
                        ReadFromCell(worksheet, userData);
                        break;

                    case ExcelDataFrom.Row:
                        ReadFromRow(worksheet, userData);
                        break;

                    case ExcelDataFrom.Column:
                        ReadFromColumn(worksheet, userData);
                        break;

                    case ExcelDataFrom.SpecificRange:
                        ReadFromSpecificRange(worksheet, userData);
                        break;

                    case ExcelDataFrom.EntireWorkSheet:
                        ReadFromEntireSheet(worksheet, userData);
                        break;

                    default:
                        throw new InvalidDataException("Row info is not proper");
                }
            }
            catch (Exception ex)
            {
                // Uses the same mapping as the config path, plus one extra HResult that becomes
                // InternalErrorException carrying the original message. In the readers, repeated
                // header text makes Dictionary.Add throw ArgumentException, which surfaces here as
                // duplicate headers. int.Parse on non-numeric row text throws FormatException,
                // which is not an ArgumentException and is rethrown as is.
                if (ex.HResult == -2146827284 || ex.HResult == -2147352571)
                {
                    throw new ExcelInvalidRangeException("Invalid cell address or range provided.");
                }
                else if (ex.HResult == -2147352565)
                {
                    throw new ExcelSheetNotFoundException("Sheet does not exist.");
                }
                else if (ex is ArgumentException)
                {
                    throw new ExcelDuplicateHeadersFoundException("Duplicate Column name found");
                }
                else if (ex.HResult == -2146777998)
                {
                    throw new InternalErrorException("Excel might be interrupted with " + ex.Message);
                }
                throw ex;
            }
        }

        /// <summary>
        /// Logs entry and passes runTaskData to the inherited overload. Each reader calls it only
        /// after outputData has been assigned, so the variable sees the new result.
        /// </summary>
        private void AddOutputVariable()
        {
            string methodname = classname + ".AddOutputVariable";
            logger.Entry(methodname);
            AddOutputVariable(runTaskData);
        }

        /// <summary>
        /// A numeric col_no counted over visible columns only, as a sheet column number. For
        /// example, if B is hidden, 2 maps to sheet column 3 (C). A non-numeric value such as a
        /// column letter is returned as given.
        /// </summary>
        private static string VisibleColumnNumber(Excel.Worksheet worksheet, string col_no)
        {
            int index;
            int r = 0;
            // Only text that parses as Int32 is remapped. A number larger than the count of
            // visible columns among the first 16384 also comes back unchanged.
            if (Int32.TryParse(col_no, out index))
            {
                for (int i = 1; i <= Math.Pow(2, 14); i++)
                {
                    var col = worksheet.Columns[i];
                    if (col.Hidden == false)
                    {
                        r++;
                    }

                    // The check runs after counting, so a negative index never matches and the
                    // scan runs to the last column, leaving col_no as it is.
                    if (r == index)
                    {
                        return i.ToString();
                    }
                }
            }
            return col_no;
        }

        /// <summary>
        /// Returns Value2 as a 1-based object[,]. A single cell's scalar is wrapped as [1, 1].
        /// </summary>
        private static object[,] AsArray2D(object value)
        {
            object[,] array = value as object[,];
            if (array != null)
            {
                return array;
            }
            // Array.CreateInstance with lower bounds {1, 1} mirrors the 1-based arrays that Value2
            // returns for multi-cell ranges. This lets callers index both shapes from 1, for
            // example a one-cell range "C5:C5".
            array = (object[,])Array.CreateInstance(typeof(object), new int[] { 1, 1 }, new int[] { 1, 1 });
            array[1, 1] = value;
            return array;
        }

        /// <summary>
        /// Reads the single cell at cell_addr. With includeDataFormat it takes Text, the displayed
        /// string; otherwise it takes Value. A null result becomes "". The output is a plain string
        /// and no o_type is set, so needsTruncate reports false for it.
        /// </summary>
        void ReadFromCell(Excel.Worksheet worksheet, ExcelUserData userData)
        {
            string methodname = classname + ".ReadFromCell";
            logger.Entry(methodname);
            bool includeFormat = userData.read.includeDataFormat;
            string cell = rpaCommand.ReplaceText(userData.selector.cell_addr);
            // Range[cell, cell] with the same address on both ends gives just that cell.
            Excel.Range obj = worksheet.Range[cell, cell];
            string data = Convert.ToString(includeFormat ? obj.Text : obj.Value);
            if (data == null)
            {
                data = "";
            }
            outputData = new ExcelReadDataOutput() { excel_read_data = data };
            AddOutputVariable();
        }

        /// <summary>
        /// Maps each sheet column number in the header row's used span to its header text. Example:
        /// headers in B1:D1 give {2:"Id", 3:"Name", 4:"Qty"}. Cells whose value converts to null
        /// are left out, and null is returned when UsedRangeInRow finds no used span.
        /// </summary>
        Dictionary<int, string> HeaderColumnIndex(Excel.Range headerRange)
        {
            Tuple<Microsoft.Office.Interop.Excel.Range, Microsoft.Office.Interop.Excel.Range> usedRange = UsedRangeInRow(headerRange);

            Excel.Range lastFilledCell = usedRange?.Item2;
            Excel.Range firstFilledCell = usedRange?.Item1;

            if (lastFilledCell == null || firstFilledCell == null)
            {
                return null;
            }

            Dictionary<int, string> colIndexes = new Dictionary<int, string>();
            for (int col = firstFilledCell.Column; col <= lastFilledCell.Column; col++)
            {
                // Cells[col] on the header row range addresses the cell at that column number, so
                // the key matches the sheet column used when reading data rows.
                string header = Convert.ToString(headerRange.Cells[col].Value);
                if (header != null)
                {
                    colIndexes.Add(col, header);
                }
            }
            return colIndexes;
        }

        /// <summary>
        /// Reads one row into a dictionary from column name to cell string. Column keys come from
        /// the header row, or are the letters A up to the rightmost filled column. The row is
        /// picked by rowOption. An empty sheet yields an empty dictionary, still typed as
        /// dictionary output.
        /// </summary>
        void ReadFromRow(Excel.Worksheet worksheet, ExcelUserData userData)
        {
            string methodname = classname + ".ReadFromRow";
            logger.Entry(methodname);
            Dictionary<string, string> col_dictionary = new Dictionary<string, string>();

            if (!IsEmptySheet(worksheet))
            {
                ExcelDataSelector selector = userData.selector;
                int firstRowIndex; //Row Location
                Dictionary<int, string> colIndexes;

                if (userData.hasHeader)
                {
                    Excel.Range header_range = FindHeaderRowRangeForUserData(worksheet, userData);

                    colIndexes = HeaderColumnIndex(header_range);
                    // Data rows begin directly below the header, so First can never return the
                    // header row.
                    firstRowIndex = header_range.Row + 1;
                }
                else
                {
                    // Without a header, First starts at the first filled cell's row. Every column
                    // from A to the rightmost filled column is keyed by its letter, including
                    // empty columns left of the data.
                    var first = FirstFilledCellOfRange(worksheet.Cells);
                    firstRowIndex = first.Row;
                    colIndexes = new Dictionary<int, string>();
                    var last = worksheet.Cells.Find("*", System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value,
                                                    Excel.XlSearchOrder.xlByColumns, Excel.XlSearchDirection.xlPrevious, false,
                                                     System.Reflection.Missing.Value, System.Reflection.Missing.Value);
                    int lastCol = last.Column;

                    for (int col = 1; col <= lastCol; col++)
                    {
                        string header = ColumnNameOfRange(worksheet.Columns[col]);
                        colIndexes.Add(col, header);
                    }
                }

                int rowFinal = 0;

                switch (selector.rowOption)
                {
                    // First: the first data row. If hidden rows are excluded and that row is
                    // hidden, it scans down to the last filled row for a visible one. If none is
                    // found, rowFinal stays 0 and the "Row not visible" error below follows.
                    case ExcelReadOption.First:
                        {
                            if (!userData.read.includeHidden)
                            {
                                if (worksheet.Rows[firstRowIndex].Hidden == false)
                                {
                                    rowFinal = firstRowIndex;
                                }
                                else
                                {
                                    var last = worksheet.Cells.Find("*", System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value,
                                                                     Excel.XlSearchOrder.xlByRows, Excel.XlSearchDirection.xlPrevious, false,
                                                                             System.Reflection.Missing.Value, System.Reflection.Missing.Value);
                                    for (int i = firstRowIndex + 1; i <= last.Row; i++)
                                    {
                                        var row = worksheet.Rows[i];
                                        if (row.Hidden == false)
                                        {
                                            rowFinal = i;
                                            break;
                                        }
                                    }
                                }
                            }
                            else //if hidden rows are included
                            {
                                rowFinal = firstRowIndex;
                            }
                        }
                        break;

                    // Last: the row of the last filled cell, found by searching by rows in the
                    // xlPrevious direction. With includeHidden it walks down, up to 2^20 = 1048576
                    // rows, and extends rowFinal over each following row that is hidden and still
                    // has a filled cell. The first visible or empty row ends the walk. Example:
                    // found 40, rows 41–42 hidden with data, row 43 visible gives 42.
                    case ExcelReadOption.Last:
                        var lastRowIndex = worksheet.Cells.Find("*", System.Reflection.Missing.Value, System.Reflection.Missing.Value, Excel.XlLookAt.xlPart,
                                        Excel.XlSearchOrder.xlByRows, Excel.XlSearchDirection.xlPrevious, false, Type.Missing, Type.Missing).Row;

                        rowFinal = lastRowIndex;
                        // Without includeHidden the found row is used as is. If that row is
                        // hidden, the loop below stops at its first cell and the dictionary stays
                        // empty.
                        if (userData.read.includeHidden)
                        {
                            for (int r = lastRowIndex + 1; r <= Math.Pow(2, 20); r++)
                            {
                                var row = worksheet.Rows[r];
                                var col = row.Find("*", System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value,
                                                    Excel.XlSearchOrder.xlByColumns, Excel.XlSearchDirection.xlPrevious, false,
                                                    System.Reflection.Missing.Value, System.Reflection.Missing.Value);

                                if (row.Hidden == false || col == null)
                                {
                                    break;
                                }
                                rowFinal = r;
                            }
                        }
                        break;

                    // Specific: row_no is a plain sheet row number after text replacement, and
                    // non-numeric text makes int.Parse throw. Whether the row is hidden is handled
                    // in the cell loop below, not here.
                    case ExcelReadOption.Specific:
                        rowFinal = int.Parse(rpaCommand.ReplaceText(selector.row_no));
                        break;

                    default:
                        throw new InvalidServerContractException("Row info is not proper");
                }

                // 0 means no row was chosen, e.g. First with every candidate row hidden. A
                // Specific row_no of "0" also ends up here.
                if (rowFinal == 0)
                {
                    //row is not visible
                    throw new InvalidDataException("Row not visible");
                }

                // Rows[rowFinal] spans the whole row, so Cells[item.Key] below addresses the sheet
                // column number directly.
                Excel.Range row_final = worksheet.Rows[rowFinal];

                bool includeFormat = userData.read.includeDataFormat;
                // All cells of one row share the same EntireRow.Hidden, so the break either fires
                // on the first column or never. Hidden columns are skipped one by one.
                foreach(var item in colIndexes)
                {
                    Excel.Range cell = row_final.Cells[item.Key];
                    if (!userData.read.includeHidden && cell.EntireRow.Hidden == true)
                    {
                        break;
                    }
                    if (!userData.read.includeHidden && cell.EntireColumn.Hidden == true)
                    {
                        continue;
                    }
                    // Text gives the displayed, formatted string. Value2 gives the stored value
                    // without Excel's date and currency conversion. A repeated header key makes
                    // Add throw ArgumentException.
                    String val = Convert.ToString(includeFormat ? cell.Text : cell.Value2);
                    if (val == null)
                    {
                        val = "";
                    }
                    col_dictionary.Add(item.Value, val);
                }
            }

            // The dictionary output is typed as a dictionary, so needsTruncate is false for it.
            outputData = new ExcelReadDataOutput() { o_type = RPAUtils.OutputTypeValue(OutputType.dictionary), excel_read_data = col_dictionary };
            AddOutputVariable();
        }

        /// <summary>
        /// Reads one column into {name: [values]}, from the row below the header (or from row 1)
        /// down to the column's own last filled cell. The column is chosen the same way as in
        /// RefreshColoumNames. Cells may be read one by one or as one bulk Value2 array.
        /// </summary>
        void ReadFromColumn(Excel.Worksheet worksheet, ExcelUserData userData)
        {
            string methodname = classname + ".ReadFromColumn";
            logger.Entry(methodname);
            Dictionary<string, List<string>> col_dictionary = new Dictionary<string, List<string>>();
            string colFinal = "";

            ExcelDataSelector selector = userData.selector;

            switch (selector.columnOption)
            {
                case ExcelReadOption.First:
                    {
                        Excel.Range firstF = FirstFilledCellOfRange(worksheet.Cells);
                        colFinal = firstF.Column.ToString();// finds first column with data in it
                        if (!userData.read.includeHidden)
                        {
                            // Scans right, up to 16384 columns, for the first visible column,
                            // starting from the first filled one.
                            for (int i = firstF.Column; i <= Math.Pow(2, 14); i++)
                            {
                                var col = worksheet.Columns[i];
                                if (col.Hidden == false)
                                {
                                    colFinal = col.Column.ToString();
                                    break;
                                }
                            }
                        }
                    }
                    break;

                case ExcelReadOption.Last:
                    {
                        Excel.Range lastF = worksheet.Cells.Find("*", System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value,
                                                    Excel.XlSearchOrder.xlByColumns, Excel.XlSearchDirection.xlPrevious, false,
                                                    System.Reflection.Missing.Value, System.Reflection.Missing.Value);

                        colFinal = (lastF != null ? lastF.Column : 1).ToString(); // finds last column with data in it
                        if (!userData.read.includeHidden)
                        {
                            // A null lastF starts the leftward scan at column 1, so colFinal falls
                            // to the nearest visible column at or left of the last filled one.
                            for (int i = lastF != null ? lastF.Column : 1; i >= 1; i--)
                            {
                                var col = worksheet.Columns[i];
                                if (col.Hidden == false)
                                {
                                    colFinal = col.Column.ToString();
                                    break;
                                }
                            }
                        }
                    }
                    break;

                case ExcelReadOption.Specific:
                    {
                        colFinal = rpaCommand.ReplaceText(selector.col_no);
                        // As at setup, hidden columns excluded.
                        if (!userData.read.includeHidden)
                        {
                            colFinal = VisibleColumnNumber(worksheet, colFinal);
                        }
                        break;
                    }

                default:
                    throw new InvalidServerContractException("Column info not proper");
            }
            // colFinal is a column number or letter at this point, and is resolved to the whole
            // column Range.
            Excel.Range rangeCol = ColumnForAlphanumericIndex(worksheet, colFinal);
            string colName = "";
            int firstRowNumber;
            // With a header, the key is the header cell's text in the selected column, and data
            // begins one row below the header.
            if (userData.hasHeader)
            {
                Excel.Range header_range = FindHeaderRowRangeForUserData(worksheet, userData);
                string val = Convert.ToString(header_range.Cells.Item[rangeCol.Column].Value);
                if (val == null)
                {
                    val = "";
                }
                colName = val;
                firstRowNumber = header_range.Row + 1;
            }
            else
            {
                // Without a header, the key is the column's letter taken from its A1 address. For
                // "$C:$C", the regex captures the letters between "$" and ":", giving "C", and the
                // 3 groups are the whole match plus the two captures. Data then starts at row 1.
                string rangeString = rangeCol.Address[Type.Missing, Type.Missing, Excel.XlReferenceStyle.xlA1, Type.Missing, Type.Missing];
                System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex("(\\$)(\\w*):");
                if (r.IsMatch(rangeString))
                {
                    System.Text.RegularExpressions.Match m = r.Match(rangeString);
                    if (m.Groups.Count == 3)
                    {
                        colName = m.Groups[2].Value;
                    }
                }
                firstRowNumber = 1;
            }
            List<string> colContents = new List<string>();
            // The search is limited to this column, so the last row is the column's own last
            // filled cell. An empty column leaves lastRowNumber at 0 and the list empty.
            var lastCell = rangeCol.Cells.Find("*", System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value,
                                        Excel.XlSearchOrder.xlByRows, Excel.XlSearchDirection.xlPrevious, false,
                                        System.Reflection.Missing.Value, System.Reflection.Missing.Value);
            int lastRowNumber = 0;
            if (lastCell != null)
            {
                lastRowNumber = lastCell.Row;
            }
            // toggle records that this method unhid the column, so finally hides it again whether
            // or not reading throws.
            bool toggle = false;
            try
            {
                bool includeFormat = userData.read.includeDataFormat;
                // With includeDataFormat, a hidden column is shown while its cells are read.
                if (includeFormat && rangeCol.Hidden == true)
                {
                    rangeCol.Hidden = false;
                    toggle = true;
                }
                // Bulk path: one Value2 read over the whole span. Example: column C, header in row
                // 1, last filled row 57 gives "C2:C57". AsArray2D covers the case where the span
                // is a single cell.
                if (!includeFormat && userData.read.includeHidden && lastRowNumber >= firstRowNumber)
                {
                    string columnName = ColumnNameOfRange(rangeCol);
                    string rangeString = columnName + firstRowNumber.ToString() + ":" + columnName + lastRowNumber.ToString();
                    Excel.Range rangeData = worksheet.Range[rangeString];
                    object[,] arraydata = AsArray2D(rangeData.Value2);
                    for (int i = 1; i <= arraydata.GetLength(0); i++) //iterate on rows
                    {
                        string data = Convert.ToString(arraydata[i, 1]); //gets first column
                        colContents.Add(data);
                    }
                }
                else
                {
                    // Cell-by-cell path. When hidden rows are excluded and this method unhid the
                    // column, the non-short-circuit & triggers the break on the first row and the
                    // list stays empty.
                    for (int i = firstRowNumber; i <= lastRowNumber; i++)
                    {
                        Excel.Range cell = rangeCol.Cells[i];
                        if (!userData.read.includeHidden & toggle)
                            break;
                        // When hidden rows are excluded, such rows are skipped without adding an
                        // entry, so list positions no longer match sheet rows.
                        if (userData.read.includeHidden ? false : cell.EntireRow.Hidden == true)
                            continue;
                        String val = Convert.ToString(includeFormat ? cell.Text : cell.Value2);
                        colContents.Add(val);
                    }
                }
                // The dictionary always holds exactly one key here, the selected column's name.
                col_dictionary.Add(colName, colContents);

                outputData = new ExcelReadDataOutput() { o_type = RPAUtils.OutputTypeValue(OutputType.dictionaryOfArray), excel_read_data = col_dictionary };
                AddOutputVariable();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Runs after both success and failure, restoring the column's hidden state that
                // was changed above.
                if (toggle)
                {
                    rangeCol.Hidden = true;
                }
            }
        }

        /// <summary>
        /// Reads rows row_from..row_to across columns col_from..col_to into a list with one
        /// dictionary per row. Keys are header texts, or column letters when there is no header. An
        /// empty sheet yields an empty list. The result is array output, so it can be truncated.
        /// </summary>
        void ReadFromSpecificRange(Excel.Worksheet worksheet, ExcelUserData userData)
        {
            string methodname = classname + ".ReadFromSpecificRange";
            logger.Entry(methodname);
            List<Dictionary<string, string>> resultList = new List<Dictionary<string, string>>();

            if (!IsEmptySheet(worksheet))
            {
                ExcelDataSelector selector = userData.selector;
                bool includeFormat = userData.read.includeDataFormat;
                var include_hidden = userData.read.includeHidden;
                Excel.Range headerRange = null;
                Excel.Range col_from = ColumnForAlphanumericIndex(worksheet, rpaCommand.ReplaceText(selector.col_from));
                Excel.Range col_to = ColumnForAlphanumericIndex(worksheet, rpaCommand.ReplaceText(selector.col_to));
                // row_from and row_to are parsed as sheet row numbers and kept as whole-row
                // Ranges. Only their Row values are used later.
                Excel.Range row_from = worksheet.Rows[int.Parse(rpaCommand.ReplaceText(selector.row_from))];
                Excel.Range row_to = worksheet.Rows[int.Parse(rpaCommand.ReplaceText(selector.row_to))];

                // Bulk path: a single Value2 array over the rectangle, which needs no per-cell
                // hidden checks because hidden cells are included.
                if (!includeFormat && include_hidden)
                {
                    string firstColumn = ColumnNameOfRange(col_from);
                    string lastColumn = ColumnNameOfRange(col_to);
                    // Example: columns B to E over rows 3 to 10 gives "B3:E10".
                    string range = firstColumn + row_from.Row + ":" + lastColumn + row_to.Row;
                    Excel.Range rangeData = worksheet.Range[range];
                    bool headerPresent = false;
                    List<string> headerData = new List<string>();

                    if (userData.hasHeader)
                    {
                        headerRange = FindHeaderRowRangeForUserData(worksheet, userData);
                        // headerPresent is true only when the range starts on the header row. In
                        // that case the first array row is skipped below.
                        headerPresent = (headerRange.Row == row_from.Row);//This variable becomes false if the range selected to read from doesnt contain the header row
                        string firstRowNumber = headerRange.Row.ToString(); //This row will always contain data since it should contain header
                        // Header values are read across the same columns on the header row, so
                        // headerData[Col - 1] lines up with array column Col.
                        string Hrange = firstColumn + firstRowNumber + ":" + lastColumn + firstRowNumber;
                        Excel.Range HRangeData = worksheet.Range[Hrange];
                        object[,] Harraydata = AsArray2D(HRangeData.Value2);

                        for (int i = 1; i <= Harraydata.GetLength(1); i++)
                        {
                            headerData.Add(Convert.ToString(Harraydata[1, i])); //gets first Row
                        }
                    }
                    else
                    {
                        for (int i = col_from.Column; i <= col_to.Column; i++)
                        {
                            //Without a header the column name is used, ex A, B, C etc
                            headerData.Add(ColumnNameOfRange(worksheet.Columns[i]));
                        }
                    }

                    object[,] arraydata = AsArray2D(rangeData.Value2);
                    // Starts at array row 2 when the range's first row is the header, otherwise at
                    // row 1.
                    for (int Row = headerPresent ? 2 : 1; Row <= arraydata.GetLength(0); Row++)
                    {
                        Dictionary<string, string> col_dictionary = new Dictionary<string, string>();
                        for (int Col = 1; Col <= arraydata.GetLength(1); Col++)
                        {
                            string data = Convert.ToString(arraydata[Row, Col]);
                            // Two columns with the same header text make Add throw
                            // ArgumentException, which Run reports as duplicate headers.
                            col_dictionary.Add(headerData[Col - 1], data);
                        }
                        resultList.Add(col_dictionary);
                    }
                }
                else
                {
                    // Cell path: the header range is needed both to skip the header row and to
                    // name each column.
                    if (userData.hasHeader)
                    {
                        headerRange = FindHeaderRowRangeForUserData(worksheet, userData);
                    }

                    for (int i = row_from.Row; i <= row_to.Row; i++)
                    {
                        // Here the header row is skipped wherever it falls inside the range, not
                        // only at its start.
                        if (!(headerRange != null && headerRange.Row == i))
                        {
                            Dictionary<string, string> col_dictionary = new Dictionary<string, string>();
                            Excel.Range row = worksheet.Rows[i];
                            // A hidden row, when hidden rows are excluded, adds no dictionary at
                            // all, rather than an empty one.
                            if (!(userData.read.includeHidden ? false : row.Hidden == true))
                            {
                                for (int j = col_from.Column; j <= col_to.Column; j++)
                                {
                                    Excel.Range cell = row.Cells[j];
                                    if (userData.read.includeHidden ? false : cell.EntireColumn.Hidden == true)
                                    {
                                        continue;
                                    }
                                    string col_name = string.Empty;

                                    if (userData.hasHeader)
                                    {
                                        // The key is the header cell's text in the same sheet
                                        // column. A blank header gives the key "".
                                        Excel.Range header = headerRange.Cells[j];
                                        string val = Convert.ToString(header.Value);
                                        if (val != null) { col_name = val; }
                                    }
                                    else
                                    {
                                        col_name = ColumnNameOfRange(worksheet.Columns[j]);
                                    }

                                    string cell_val;

                                    // With includeDataFormat, Text is used unless it is null or
                                    // empty, in which case Value2 is used instead.
                                    if (includeFormat)
                                    {
                                        string text = Convert.ToString(cell.Text);
                                        cell_val = ExtensionClass.IsNonNullNonEmpty(text) ? text : Convert.ToString(cell.Value2);
                                    }
                                    else
                                    {
                                        cell_val = Convert.ToString(cell.Value2);
                                    }

                                    if (cell_val == null)
                                        cell_val = string.Empty;

                                    // Several blank headers in one row all map to "", so the
                                    // second one makes Add throw.
                                    col_dictionary.Add(col_name, cell_val);
                                }
                                resultList.Add(col_dictionary);
                            }
                        }
                    }
                }
            }
            outputData = new ExcelReadDataOutput() { o_type = RPAUtils.OutputTypeValue(OutputType.array), excel_read_data = resultList };
            AddOutputVariable();
        }

        /// <summary>
        /// Reads every data row of the sheet into a list with one dictionary per row. Keys are
        /// header texts, or column letters when there is no header. Trailing hidden rows are
        /// included when includeHidden is set. An empty sheet yields an empty list. The result is
        /// array output and can be truncated.
        /// </summary>
        void ReadFromEntireSheet(Excel.Worksheet worksheet, ExcelUserData userData)
        {
            string methodname = classname + ".ReadFromEntireSheet";
            logger.Entry(methodname);
            List<Dictionary<string, string>> resultList = new List<Dictionary<string, string>>();

            if (!IsEmptySheet(worksheet))
            {
                // endRowNo is the row of the last filled cell, found by searching by rows in the
                // xlPrevious direction.
                int endRowNo = worksheet.Cells.Find("*", System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value,
                                                Excel.XlSearchOrder.xlByRows, Excel.XlSearchDirection.xlPrevious, false,
                                                System.Reflection.Missing.Value, System.Reflection.Missing.Value).Row;

                bool includeHidden = userData.read.includeHidden;
                bool includeFormat = userData.read.includeDataFormat;

                // Extends endRowNo through following rows that are hidden and have a filled cell,
                // up to 2^20 rows, stopping at the first visible or empty row. This is the same
                // walk as ReadFromRow's Last option.
                if (includeHidden)
                {
                    for (int i = endRowNo + 1; i <= Math.Pow(2, 20); i++)
                    {
                        Excel.Range row = worksheet.Rows[i];
                        var data = row.Find("*", System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value,
                                                Excel.XlSearchOrder.xlByColumns, Excel.XlSearchDirection.xlPrevious, false,
                                                System.Reflection.Missing.Value, System.Reflection.Missing.Value);
                        if (row.Hidden == false || data == null)
                        {
                            break;
                        }
                        endRowNo = i;
                    }
                }

                Excel.Range headerRange = null;
                if (!includeFormat && includeHidden)
                {
                    List<string> headerList = new List<string>();
                    // "A" is only a starting value; both branches below replace colRangeStart
                    // before it is used.
                    string colRangeStart = "A";
                    string colRangeEnd = "";
                    bool headerPresent = false;

                    if (userData.hasHeader)
                    {
                        headerRange = FindHeaderRowRangeForUserData(worksheet, userData);
                        Tuple<Excel.Range, Excel.Range> usedRange = UsedRangeInRow(headerRange);
                        // A header row with no used span ends the read with
                        // ExcelEmptyHeaderFoundException.
                        if (usedRange == null) { throw new ExcelEmptyHeaderFoundException(); }

                        // The bulk range starts at the first used header cell, e.g. "$B$1". The
                        // header names come from that header span's single row.
                        colRangeStart = usedRange.Item1.Address[Type.Missing, Type.Missing, Excel.XlReferenceStyle.xlA1, Type.Missing, Type.Missing];
                        object[,] headerArray = AsArray2D(worksheet.Range[colRangeStart + ":" + usedRange.Item2.Address[Type.Missing, Type.Missing, Excel.XlReferenceStyle.xlA1, Type.Missing, Type.Missing]].Value2);
                        for (int hcol = 1; hcol <= headerArray.GetLength(1); hcol++)
                        {
                            headerList.Add(Convert.ToString(headerArray[1, hcol])); //gets first Row
                        }

                        // The end address is built from the header's last column letter and
                        // endRowNo, the last data row with trailing hidden rows included, e.g.
                        // "D" + 57 gives "D57", so the bulk range covers every data row under the
                        // header.
                        colRangeEnd = ColumnNameOfRange(usedRange.Item2.EntireColumn) + endRowNo;
                        // The bulk range begins on the header row, so the first array row is
                        // skipped below.
                        headerPresent = true;
                    }
                    else
                    {
                        // Without a header, the range runs from the first filled cell to the
                        // rightmost filled column at endRowNo. Example: first filled B2, last
                        // column F, endRowNo 30 gives "$B$2:F30". Columns are keyed by their
                        // letters.
                        Excel.Range firstF = FirstFilledCellOfRange(worksheet.Cells);
                        Excel.Range lastF = worksheet.Cells.Find("*", System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value,
                                        Excel.XlSearchOrder.xlByColumns, Excel.XlSearchDirection.xlPrevious, false,
                                        System.Reflection.Missing.Value, System.Reflection.Missing.Value);

                        for (int col = firstF.Column; col <= lastF.Column; col++)
                        {
                            headerList.Add(ColumnNameOfRange(worksheet.Columns[col]));
                        }
                        colRangeStart = firstF.Address[Type.Missing, Type.Missing, Excel.XlReferenceStyle.xlA1, Type.Missing, Type.Missing];
                        colRangeEnd = ColumnNameOfRange(lastF.EntireColumn) + endRowNo;
                    }

                    string range = colRangeStart + ":" + colRangeEnd;
                    Excel.Range rangeData = worksheet.Range[range]; //with hidden

                    object[,] arraydata = AsArray2D(rangeData.Value2);
                    // With a header, array row 1 is the header, so data starts at 2; otherwise
                    // every array row is data.
                    for (int Row = headerPresent ? 2 : 1; Row <= arraydata.GetLength(0); Row++)
                    {
                        Dictionary<string, string> col_dictionary = new Dictionary<string, string>();
                        for (int Col = 1; Col <= arraydata.GetLength(1); Col++)
                        {
                            string data = Convert.ToString(arraydata[Row, Col]);
                            // The keys come from headerList by column position, so repeated header
                            // texts make Add throw ArgumentException.
                            col_dictionary.Add(headerList[Col - 1], data);
                        }
                        resultList.Add(col_dictionary);
                    }
                }
                else
                {
                    // Cell path: endColNo starts as the rightmost filled column on the sheet. With
                    // a header it narrows to the header row's last filled column, when that row
                    // has one.
                    Excel.Range headerCell = worksheet.Cells.Find("*", System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value,
                                        Excel.XlSearchOrder.xlByColumns, Excel.XlSearchDirection.xlPrevious, false,
                                        System.Reflection.Missing.Value, System.Reflection.Missing.Value);
                    int endColNo = headerCell.Column;
                    if (userData.hasHeader)
                    {
                        headerRange = FindHeaderRowRangeForUserData(worksheet, userData);
                        var cell = headerRange.Cells.Find("*", System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value,
                                Excel.XlSearchOrder.xlByColumns, Excel.XlSearchDirection.xlPrevious, false,
                                System.Reflection.Missing.Value, System.Reflection.Missing.Value);
                        if (cell != null)
                        {
                            endColNo = cell.Column;
                        }
                    }

                    // Data starts one row below the header. Without a header the loop starts at
                    // row 1, and rows after endRowNo are not read.
                    for (int row = ((headerRange != null) ? headerRange.Row : 0) + 1; row <= endRowNo; row++)
                    {
                        Dictionary<string, string> col_dictionary = new Dictionary<string, string>();
                        var rowData = worksheet.Rows[row];
                        // A hidden row, when hidden rows are excluded, adds nothing to resultList.
                        if (!(userData.read.includeHidden ? false : rowData.Hidden == true))
                        {
                            // Every row starts at the column of the sheet's first filled cell,
                            // which is looked up again for each row.
                            for (int col = FirstFilledCellOfRange(worksheet.Cells).Column; col <= endColNo; col++)
                            {
                                var cell = rowData.Cells[col];
                                if (userData.read.includeHidden ? false : cell.EntireColumn.Hidden == true)
                                {
                                    continue;
                                }
                                string header = "";

                                if (userData.hasHeader)
                                {
                                    // The key is the header cell's text in the same sheet column.
                                    // A blank header gives "".
                                    object headerCellVal = headerRange.Cells[col];
                                    string val = Convert.ToString(((Excel.Range)headerCellVal).Value);
                                    if (val != null) { header = val; }
                                }
                                else
                                {
                                    header = ColumnNameOfRange(worksheet.Columns[col]);
                                }

                                string data;

                                // As in the range reader, formatted text is used unless it is
                                // empty, in which case Value2 is used.
                                if (includeFormat)
                                {
                                    string text = Convert.ToString(cell.Text);
                                    data = ExtensionClass.IsNonNullNonEmpty(text) ? text : Convert.ToString(cell.Value2);
                                }
                                else
                                {
                                    data = Convert.ToString(cell.Value2);
                                }

                                if (data == null)
                                {
                                    data = "";
                                }
                                // Keys repeat when header texts repeat, and the Add then throws
                                // ArgumentException.
                                col_dictionary.Add(header, data);
                            }
                            resultList.Add(col_dictionary);
                        }
                    }
                }
            }
            // Array output again, so needsTruncate and truncatedData apply to this result.
            outputData = new ExcelReadDataOutput() { o_type = RPAUtils.OutputTypeValue(OutputType.array), excel_read_data = resultList };
            AddOutputVariable();
        }
    }
}
