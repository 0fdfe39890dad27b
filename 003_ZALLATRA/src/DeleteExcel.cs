/*
 * Deletes data from an Excel workbook as an automation task. Run substitutes placeholders in the
 * configured sheet name with rpaCommand.ReplaceText, activates that sheet and branches on the
 * selector's dataSelectFrom to delete a cell, a row, a column, a rectangular range or the whole
 * sheet. The helpers use the inherited workbook, rpaCommand and application members, and each one
 * runs its addresses through ReplaceText before using them. ValidateRunServerContract rejects a
 * null selector, which Run and the helpers dereference without checking. COM errors raised while
 * resolving ranges or sheets are turned into task exceptions by their HResult.
 */
using System;
using Microsoft.Office.Interop.Excel;

namespace ZALLATRA
{
    class DeleteExcel : ExcelAutomationTask
    {
        /// <summary>
        /// Used as the prefix of every method name passed to logger.Entry.
        /// </summary>
        private static string classname = "DeleteExcel";

        public override string configPopupTitle
        {
            get
            {
                return "Delete data from Excel";
            }
        }

        /// <summary>
        /// Runs the base checks first, then adds the selector requirement that is specific to this
        /// task.
        /// </summary>
        public override void ValidateRunServerContract()
        {
            string method = classname + ".ValidateRunServerContract";
            logger.Entry(method);

            base.ValidateRunServerContract();

            // Every delete path reads selector members directly, so a null selector would
            // otherwise fail later with a NullReferenceException.
            if (runTaskData.rpa_config.excel_user_data.selector == null)
            {
                throw new InvalidServerContractException("Data Selector must not be null");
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
                // If the sheet name does not exist, the indexer raises a COM error whose HResult
                // is turned into ExcelSheetNotFoundException below.
                Worksheet worksheet = workbook.Worksheets[rpaCommand.ReplaceText(userData.sheet_name)];
                worksheet.Activate();

                var selector = userData.selector;
                // Any dataSelectFrom value outside these five cases throws instead of silently
                // doing nothing.
                switch (selector.dataSelectFrom)
                {
                    case ExcelDataFrom.Cell:
                        DeleteCell(worksheet, userData);
                        break;

                    case ExcelDataFrom.Row:
                        DeleteRow(worksheet, userData);
                        break;

                    case ExcelDataFrom.Column:
                        DeleteColumn(worksheet, userData);
                        break;

                    case ExcelDataFrom.SpecificRange:
                        DeleteRange(worksheet, userData);
                        break;

                    case ExcelDataFrom.EntireWorkSheet:
                        DeleteSheet(worksheet);
                        break;

                    default:
                        throw new InvalidServerContractException("Data select info is not proper");
                }
            }
            catch (Exception ex)
            {
                // Map HRESULT values of range and sheet errors to task exceptions
                if (ex.HResult == -2146827284 || ex.HResult == -2147352571)
                {
                    throw new ExcelInvalidRangeException("Invalid cell address or range provided.");
                }
                else if (ex.HResult == -2147352565)
                {
                    throw new ExcelSheetNotFoundException("Sheet does not exist.");
                }
                else
                {
                    // Exceptions whose HResult is not one of the three listed codes are thrown
                    // again.
                    throw ex;
                }
            }
        }
        /// <summary>
        /// Passing the same address as both corners gives a range that holds just that cell. If
        /// shiftOption is neither ShiftLeft nor ShiftUp, no case matches and nothing is deleted.
        /// </summary>
        private void DeleteCell(Worksheet worksheet, ExcelUserData userData)
        {
            var method = classname + ".DeleteCell";
            logger.Entry(method);

            var selector = userData.selector;
            var cell_ref = rpaCommand.ReplaceText(selector.cell_addr);
            var cell = worksheet.Range[cell_ref, cell_ref];

            switch (userData.delete.shiftOption)
            {
                case ExcelShiftOption.ShiftLeft:
                    cell.Delete(XlDeleteShiftDirection.xlShiftToLeft);
                    break;

                case ExcelShiftOption.ShiftUp:
                    cell.Delete(XlDeleteShiftDirection.xlShiftUp);
                    break;
            }

        }

        /// <summary>
        /// The whole sheet row is deleted, and the row is found by indexing Rows with the
        /// substituted row_no text.
        /// </summary>
        private void DeleteRow(Worksheet worksheet, ExcelUserData userData)
        {
            var method = classname + ".DeleteRow";
            logger.Entry(method);

            var selector = userData.selector;
            Range rowNumber = worksheet.Rows[rpaCommand.ReplaceText(selector.row_no)];
            var includeHidden = userData.delete.includeHidden;
            // Both branches delete the row, so includeHidden only changes the outcome when the row
            // is hidden: a hidden row is kept unless includeHidden is true.
            if (includeHidden)
            {
                rowNumber.Delete();
            }
            else if (!rowNumber.Hidden)
            {
                rowNumber.Delete();
            }
        }

        /// <summary>
        /// The column is resolved by ColumnForAlphanumericIndex and is then deleted under the same
        /// hidden-row rule as DeleteRow.
        /// </summary>
        private void DeleteColumn(Worksheet worksheet, ExcelUserData userData)
        {
            var method = classname + ".DeleteColumn";
            logger.Entry(method);

            var selector = userData.selector;
            var colNum = rpaCommand.ReplaceText(selector.col_no);

            Range col = ColumnForAlphanumericIndex(worksheet, colNum);
            var includeHidden = userData.delete.includeHidden;
            if (includeHidden)
            {
                col.Delete();
            }
            else if (!col.Hidden)
            {
                col.Delete();
            }
        }
        private void DeleteRange(Worksheet worksheet, ExcelUserData userData)
        {
            var method = classname + ".DeleteRange";
            logger.Entry(method);

            var selector = userData.selector;
            var fromColumn = ColumnForAlphanumericIndex(worksheet, rpaCommand.ReplaceText(selector.col_from));
            var toColumn = ColumnForAlphanumericIndex(worksheet, rpaCommand.ReplaceText(selector.col_to));
            // Builds the full target rectangle and throws if it overlaps any table (ListObject) on
            // the sheet. If there is no overlap it returns false, so the deletion below runs.
            bool IntersectingTableOperation()
            {

                // Cells[n] on a single column range selects the nth cell down, so row_from selects
                // that row within fromColumn.
                Range fromCell = fromColumn.Cells[rpaCommand.ReplaceText(selector.row_from)];
                Range toCell = toColumn.Cells[rpaCommand.ReplaceText(selector.row_to)];
                var range = worksheet.Range[fromCell.get_Address(), toCell.get_Address()];

                var startRow = fromCell.Row;
                var endRow = toCell.Row;

                foreach (ListObject listObject in worksheet.ListObjects)
                {
                    if (application.Intersect(range, listObject.Range) != null)
                    {
                        throw new InvalidOperationException("Deleting the portion of table is not supported yet");
                    }
                }

                return false;
            }
            if(!IntersectingTableOperation())
            {
                // int.Parse throws a FormatException if the substituted row text is not numeric.
                int rowStart = int.Parse(rpaCommand.ReplaceText(selector.row_from));
                int rowEnd = int.Parse(rpaCommand.ReplaceText(selector.row_to));
                var includeHidden = userData.delete.includeHidden;
                // The loop runs from the bottom row upward. Each ShiftUp deletion moves only the
                // cells below it, so rows still waiting to be deleted keep their numbers. For
                // example, with rows 2 to 4, the code deletes row 4, then 3, then 2.
                for (int row = rowEnd; row >= rowStart; row--)
                {
                    Range rowAddress = worksheet.Rows[row];

                    // The hidden check uses the row's own state on the sheet. Hidden rows are
                    // skipped unless includeHidden is true.
                    if (includeHidden || !rowAddress.Hidden)
                    {
                        Range cell = fromColumn.Cells[row];
                        Range toCell = toColumn.Cells[row];
                        // This is the slice of the current row that runs from fromColumn to
                        // toColumn.
                        var cellRange = worksheet.Range[cell.get_Address(), toCell.get_Address()];

                        switch (userData.delete.shiftOption)
                        {
                            case ExcelShiftOption.ShiftLeft:
                                cellRange.Delete(XlDeleteShiftDirection.xlShiftToLeft);
                                break;

                            case ExcelShiftOption.ShiftUp:
                                cellRange.Delete(XlDeleteShiftDirection.xlShiftUp);
                                break;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Deletes the worksheet itself from the workbook, rather than clearing cells on it.
        /// </summary>
        public void DeleteSheet(Worksheet worksheet)
        {
            var method = classname + ".DeleteSheet";
            logger.Entry(method);

            worksheet.Delete();
        }
    }
}
