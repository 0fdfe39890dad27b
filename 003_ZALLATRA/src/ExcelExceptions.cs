using Microsoft.Office.Interop.Excel;
using System;

namespace ZALLATRA
{
    /**
		 *  @brief         Exception thrown if excel application not installed
		 */
    public class ExcelNotInstalled : Exception
    {
        public ExcelNotInstalled(string message) : base(message) { }
    }

    /** 
     *  @brief         Exception thrown if given file path does not exist
     */
    public class ExcelFileNotFoundException : Exception
    {
        public ExcelFileNotFoundException(string message) : base(message) { }
    }

    /**
     *  @brief         Exception thrown if file not selected in open window
     */
    public class ExcelOperationCancelledException : Exception
    {
        public ExcelOperationCancelledException(string message) : base(message) { }
    }

    /**
     *  @brief         Exception thrown if wrong password is given to open the protected excel file
     */
    public class ExcelIncorrectPasswordException : Exception
    {
        public ExcelIncorrectPasswordException(string message) : base(message) { }
    }

    /**
     *  @brief         Exception thrown if wrong modify password is give to open the protected excel file
     */
    public class ExcelIncorrectModifyPasswordException : Exception
    {
        public ExcelIncorrectModifyPasswordException(string message) : base(message) { }
    }

    /**
     *  @brief         Exception thrown if the specified range is incorrect
     */
    public class ExcelInvalidRangeException : Exception
    {
        public ExcelInvalidRangeException(string message) : base(message) { }
    }

    /**
     *  @brief         Exception thrown if check if file do not contain a specified sheet
     */
    public class ExcelSheetNotFoundException : Exception
    {
        public ExcelSheetNotFoundException(string message) : base(message) { }
    }

    /**
     *  @brief         Exception thrown if maximum number of row/ column is already reached and cannot write more
     */
    public class ExcelMaxRowColumnReachedException : Exception
    {
        public ExcelMaxRowColumnReachedException(string message) : base(message) { }
    }

    /**
     *  @brief         Exception thrown if duplicate headers found in the excel file
     */
    public class ExcelDuplicateHeadersFoundException : Exception
    {
        public ExcelDuplicateHeadersFoundException(string message) : base(message) { }
    }

    /**
     *  @brief         Exception thrown if sheet protected
     */
    public class ExcelSheetProtectedException : Exception
    {
        public ExcelSheetProtectedException(string message) : base(message) { }
    }

    /**
     *  @brief         Exception thrown if write data operation in excel interrupted
     */
    public class ExcelWriteInterruptedException : Exception
    {
        public ExcelWriteInterruptedException(string message) : base(message) { }
    }

    /**
     *  @brief         Exception thrown if specified table not found
     */
    public class ExcelTableNotFoundException : Exception
    {
        public ExcelTableNotFoundException(string message) : base(message) { }
    }

    /**
     *  @brief         Exception thrown if empty header found
     */
    public class ExcelEmptyHeaderFoundException : Exception
    {
        /// <summary>
        /// Carries an empty message, so any text shown for it must come from the handler.
        /// </summary>
        public ExcelEmptyHeaderFoundException() : base(string.Empty) { }
    }

    /**
    * @brief   Excel add row/ column
    */
    class AddRowColumn : ExcelAutomationTask
    {
        private static string classname = "AddRowColumn";

        /// <summary>
        /// Rejects the contract before Run when the add row-column settings are missing, after the
        /// base checks pass.
        /// </summary>
        public override void ValidateRunServerContract()
        {
            string methodName = classname + ".ValidateRunServerContract";
            logger.Entry(methodName);

            // Base checks go first so the shared contract data is validated before addRowColumn is
            // read from it.
            base.ValidateRunServerContract();

            if (runTaskData.rpa_config.excel_user_data.addRowColumn == null)
                throw new InvalidServerContractException("Invalid contract received");
        }

        /// <summary>
        /// Inserts number rows (or columns) at index, shifting the rest down (or right), as
        /// WriteExcel does.
        /// </summary>
        public override void Run()
        {
            string methodName = classname + ".Run";
            logger.Entry(methodName);
            ExcelUserData userData = runTaskData.rpa_config.excel_user_data;
            AddRowColumnUserData add = userData.addRowColumn;
            try
            {
                Worksheet worksheet = workbook.Worksheets[rpaCommand.ReplaceText(userData.sheet_name, 1)];
                worksheet.Activate();
                string index = rpaCommand.ReplaceText(add.index, 1);
                if (add.type == ExcelAddType.row)
                {
                    Range first = worksheet.Rows[index];
                    Range last = worksheet.Rows[first.Row + add.number - 1];
                    worksheet.Range[first, last].Insert(XlInsertShiftDirection.xlShiftDown,
                        XlInsertFormatOrigin.xlFormatFromRightOrBelow);
                }
                else
                {
                    Range first = ColumnForAlphanumericIndex(worksheet, index);
                    Range last = worksheet.Columns[first.Column + add.number - 1];
                    worksheet.Range[first, last].Insert(XlInsertShiftDirection.xlShiftToRight,
                        XlInsertFormatOrigin.xlFormatFromRightOrBelow);
                }
            }
            catch (Exception e)
            {
                throw RangeOrSheetError(e);
            }
        }
    }
}
