using System;

namespace ZALLATRA
{
    /// <summary>
    /// Runs a macro of the workbook of this task's Excel instance, with the given arguments.
    /// </summary>
    class RunMacro : ExcelAutomationTask
    {
        private static string classname = "RunMacro";

        public override void Run()
        {
            string methodName = classname + ".Run";
            logger.Entry(methodName);
            throw new NotImplementedException("[excel]");
        }
    }
}
