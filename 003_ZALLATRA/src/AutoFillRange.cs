using System;

namespace ZALLATRA
{
    /// <summary>
    /// Fills a target range from a source cell or range with the chosen autofill type.
    /// </summary>
    class AutoFillRange : ExcelAutomationTask
    {
        private static string classname = "AutoFillRange";

        public override void Run()
        {
            string methodName = classname + ".Run";
            logger.Entry(methodName);
            throw new NotImplementedException("[excel]");
        }
    }
}
