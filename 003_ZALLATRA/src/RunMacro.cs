
namespace ZALLATRA
{
    /// <summary>
    /// Runs a macro of the workbook of this task's Excel instance, with the given arguments.
    /// </summary>
    class RunMacro : ExcelAutomationTask
    {
        private static string classname = "RunMacro";

        private RunMacroOutput outputData;

        public override IOutputUserData outputUserData
        {
            get
            {
                return outputData;
            }
        }

        /// <summary>
        /// A non-empty macro_arg is passed as the macro's one argument; the macro's return value is
        /// the output.
        /// </summary>
        public override void Run()
        {
            string methodName = classname + ".Run";
            logger.Entry(methodName);
            MacroUserData macro = runTaskData.rpa_config.excel_user_data.macro;
            string argument = rpaCommand.ReplaceText(macro.macro_arg);
            object result = ExtensionClass.IsNullOrEmpty(argument)
                ? application.Run(rpaCommand.ReplaceText(macro.macro_name))
                : application.Run(rpaCommand.ReplaceText(macro.macro_name), argument);
            outputData = new RunMacroOutput { macro_output = result };
            AddOutputVariable(runTaskData);
        }
    }
}
