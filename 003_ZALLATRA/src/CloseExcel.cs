using System;

namespace ZALLATRA
{
    /// <summary>
    /// Closes the workbook of this task's Excel instance, saving it first when asked, and quits that instance.
    /// </summary>
    class CloseExcel : ExcelAutomationTask
    {
        private static string classname = "CloseExcel";

        public override void Run()
        {
            string methodName = classname + ".Run";
            logger.Entry(methodName);
            throw new NotImplementedException("[excel]");
        }
    }
}
