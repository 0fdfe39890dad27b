/*
 * Finds the first empty row and column after the data on one worksheet of the task's workbook, and
 * stores them with the sheet name as the task's output. ValidateRunServerContract has to pass
 * first, because Run reads the firstFreeRowColumn settings without checking them for null. Run
 * picks the sheet and searches backward for the last filled row and column. It then steps forward
 * while the next row or column still has values. The result is exposed through outputUserData and
 * published with AddOutputVariable.
 */
using Microsoft.Office.Interop.Excel;
using System;
using Excel = Microsoft.Office.Interop.Excel;


namespace ZALLATRA
{
    class FirstFreeRowColumn : ExcelAutomationTask
    {
        /// <summary>
        /// Stays null until Run succeeds, and outputUserData returns it as it is.
        /// </summary>
        FirstFreeRowColumnOutput outputData = null;

        private static string classname = "FirstFreeRowColumn";

        public override IOutputUserData outputUserData
        {
            get
            {
                return this.outputData;
            }
        }

        public override void ValidateRunServerContract()
        {
            base.ValidateRunServerContract();
            // The base checks run first, then the firstFreeRowColumn block is required.
            if (this.runTaskData.rpa_config.excel_user_data.firstFreeRowColumn == null)
                throw new InvalidServerContractException("FirstFreeRowColumn must not be null");
        }

        public override void Run()
        {
            string fname = classname + ".Run";
            logger.Entry(fname);
            ExcelUserData excel_user_data = this.runTaskData.rpa_config.excel_user_data;
            FirstFreeRowColumnUserData requireData = excel_user_data.firstFreeRowColumn;
            try
            {
                // Only SpecificSheet switches sheets, using the configured name after ReplaceText;
                // otherwise the sheet that is already active is searched.
                if (requireData.sheetBy == ExcelSelectSheetBy.SpecificSheet)
                {
                    workbook.Worksheets[rpaCommand.ReplaceText(excel_user_data.sheet_name, 1)].Activate();
                }
                Excel.Worksheet ws = (Excel.Worksheet)this.workbook.ActiveSheet;
                // A wildcard search by rows, going backward from the start, lands on the last row
                // that holds any value.
                Excel.Range rng = ws.Cells.Find("*", System.Reflection.Missing.Value,
              System.Reflection.Missing.Value,
              System.Reflection.Missing.Value,
              Excel.XlSearchOrder.xlByRows,
              Excel.XlSearchDirection.xlPrevious,
              false,
              System.Reflection.Missing.Value,
              System.Reflection.Missing.Value);
                // No match means the sheet is empty, so the first free cell is A1.
                if (rng == null)
                {
                    this.outputData = new FirstFreeRowColumnOutput
                    {
                        sheet_name = ws.Name,
                        free_row = 1,
                        free_column = "A"
                    };
                }
                else
                {
                    Excel.Range next = rng;
                    // Moves down while the row just below still has a value. For example, if the
                    // search finds row 5, row 6 has data and row 7 is empty, rng ends on row 6 and
                    // free_row becomes 7.
                    while (next != null)
                    {
                        rng = next;
                        next = ws.Rows[rng.Row + 1].Find(What: "*",
                            SearchOrder: Excel.XlSearchOrder.xlByRows,
                            SearchDirection: Excel.XlSearchDirection.xlPrevious,
                            MatchCase: false);
                    }
                    // The same search by columns gives the last used column, and the loop below
                    // steps right in the same way.
                    Excel.Range rng1 = ws.Cells.Find("*", System.Reflection.Missing.Value,
              System.Reflection.Missing.Value,
              System.Reflection.Missing.Value,
              Excel.XlSearchOrder.xlByColumns,
              Excel.XlSearchDirection.xlPrevious,
              false,
              System.Reflection.Missing.Value,
              System.Reflection.Missing.Value);
                    next = rng1;
                    while (next != null)
                    {
                        rng1 = next;
                        next = ws.Columns[rng1.Column + 1].Find(What: "*",
                            SearchOrder: Excel.XlSearchOrder.xlByRows,
                            SearchDirection: Excel.XlSearchDirection.xlPrevious,
                            MatchCase: false);
                    }
                    // Passes the column after the last used one as a number string, and the name
                    // of the returned range becomes free_column.
                    Excel.Range rng2 = this.ColumnForAlphanumericIndex(ws, (rng1.Column + 1).ToString());
                    this.outputData = new FirstFreeRowColumnOutput
                    {
                        sheet_name = ws.Name,
                        free_row = rng.Row + 1,
                        free_column = ColumnNameOfRange(rng2)
                    };
                }
                // The output variable is added only when the search has succeeded.
                AddOutputVariable(this.runTaskData);
            }
            catch (Exception ex)
            {
                // Two COM HResults are turned into the task's own exceptions, and any other error
                // is thrown again.
                if (ex.HResult == -2146827284)
                {
                    throw new ExcelMaxRowColumnReachedException("Maximum Row/Column reached in the specified sheet.");
                }
                if (ex.HResult == -2147352565)
                {
                    throw new ExcelSheetNotFoundException("Sheet does not exist.");
                }
                throw ex;
            }
        }


    }
}
