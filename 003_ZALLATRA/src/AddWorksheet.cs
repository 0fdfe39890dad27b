/*
 * Appends a new worksheet after the last one in the open workbook, names it from the configured
 * sheet name after text replacement, and publishes the resulting name as the task's output.
 */
using Microsoft.Office.Interop.Excel;
using System;
namespace ZALLATRA
{
    class AddWorksheet : ExcelAutomationTask
    {
        private static string classname = "AddWorksheet";

        private AddNewSheetOutput outputData;

        public override IOutputUserData outputUserData
        {
            get
            {
                return outputData;
            }
        }

        public override void Run()
        {
            string methodName = classname + ".Run";
            logger.Entry(methodName);
            ExcelUserData euData = runTaskData.rpa_config.excel_user_data;
            Sheets TSheets = workbook.Worksheets;
            try
            {
                // Passing the current last sheet as After puts the new sheet at the end of the tab
                // order.
                Worksheet worksheet = TSheets.Add(After: TSheets[TSheets.Count]);
                worksheet.Name = rpaCommand.ReplaceText(euData.sheet_name, 1);
                outputData = new AddNewSheetOutput() { sheet_name = worksheet.Name };
                AddOutputVariable(runTaskData);
            }
            catch (Exception ex)
            {
                string GET_PROPERTY_ERROR_MSG = "Unable to get the Add property of the Sheets class";
                // Only this exact HResult and message pair is reported as a modify-password
                // problem; any other failure is rethrown.
                if (ex.HResult == -2146827284 && ex.Message == GET_PROPERTY_ERROR_MSG)
                {
                    throw new ExcelIncorrectModifyPasswordException("Modify password provided in 'Open Excel' is either incorrect or empty.");
                }
                throw ex;
            }        
        }
    }
}
