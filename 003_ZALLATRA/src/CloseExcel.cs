using Microsoft.Office.Interop.Excel;

namespace ZALLATRA
{
    /// <summary>
    /// Closes the workbook of this task's Excel instance, saving it first when asked, and quits that instance.
    /// </summary>
    class CloseExcel : ExcelAutomationTask
    {
        private static string classname = "CloseExcel";

        public override void ValidateRunServerContract()
        {
            string methodName = classname + ".ValidateRunServerContract";
            logger.Entry(methodName);
            base.ValidateRunServerContract();
            if (runTaskData.rpa_config.excel_user_data.close == null)
                throw new InvalidServerContractException("Invalid contract received");
        }

        /// <summary>
        /// The instance's holder is dropped, so later steps of the command find no workbook.
        /// </summary>
        public override void Run()
        {
            string methodName = classname + ".Run";
            logger.Entry(methodName);
            Application excel = application;
            workbook.Close(runTaskData.rpa_config.excel_user_data.close.save_b_close);
            excel.Quit();
            RemoveRunHolder();
        }
    }
}
