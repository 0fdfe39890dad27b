using Microsoft.Office.Interop.Excel;
using System;

namespace ZALLATRA
{
    /// <summary>
    /// Fills a target range from a source cell or range with the chosen autofill type.
    /// </summary>
    class AutoFillRange : ExcelAutomationTask
    {
        private static string classname = "AutoFillRange";

        public override string configPopupTitle { get { return UITextConstants.EXCEL_AUTOFILL_RANGE; } }

        /// <summary>
        /// The source is auto_fill.src_range and the target the selector; Excel fills a destination
        /// that holds the source, so the destination spans both.
        /// </summary>
        public override void Run()
        {
            string methodName = classname + ".Run";
            logger.Entry(methodName);
            ExcelUserData userData = runTaskData.rpa_config.excel_user_data;
            try
            {
                Worksheet worksheet = workbook.Worksheets[rpaCommand.ReplaceText(userData.sheet_name, 1)];
                worksheet.Activate();
                Range source = RangeOfSelector(worksheet, userData.auto_fill.src_range);
                Range target = RangeOfSelector(worksheet, userData.selector);
                source.AutoFill(worksheet.Range[source, target], userData.auto_fill.type);
            }
            catch (Exception e)
            {
                throw RangeOrSheetError(e);
            }
        }

        private Range RangeOfSelector(Worksheet worksheet, ExcelDataSelector selector)
        {
            if (selector.dataSelectFrom == ExcelDataFrom.Cell)
            {
                return worksheet.Range[rpaCommand.ReplaceText(selector.cell_addr, 1)];
            }
            return worksheet.Range[rpaCommand.ReplaceText(selector.col_from, 1) + rpaCommand.ReplaceText(selector.row_from, 1),
                rpaCommand.ReplaceText(selector.col_to, 1) + rpaCommand.ReplaceText(selector.row_to, 1)];
        }
    }
}
