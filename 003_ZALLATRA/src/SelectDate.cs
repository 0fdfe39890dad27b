using System;

namespace ZALLATRA
{
    /// <summary>
    /// Sets the date of a date picker control (SysDateTimePick32 and the like) of a Windows
    /// application.
    /// </summary>
    internal class SelectDate : ElementStepTask
    {
        readonly string className = "SelectDate";

        public override void ValidateRunServerContract()
        {
            string thisMethod = className + ".ValidateRunServerContract";
            logger.Entry(thisMethod);
            CommonServerContractValidation();
        }

        protected override void FillUserData(UserData userData)
        {
            userData.set_text_value = autoBase.GetTextFromElement() ?? "";
        }

        /// <summary>
        /// A click on a date picker's button stands for the picker.
        /// </summary>
        public override ZALLATRAAutomationBase GetRightAutomationBase(int X, int Y, ZALLATRAAutomationBase automation)
        {
            return IsDatePicker(rpaCommand.lastParentAutEle) && !IsDatePicker(automation) ? rpaCommand.lastParentAutEle : automation;
        }

        public override bool IsHighlightAllowedInConfig(ZALLATRAAutomationBase automationBase)
        {
            return IsDatePicker(automationBase);
        }

        /// <summary>
        /// A Win32 date picker pane, or a WPF or XAML date picker.
        /// </summary>
        public static bool IsDatePicker(ZALLATRAAutomationBase automationBase)
        {
            string cName = automationBase?.elementDetails?.c_name;
            return cName != null && (cName == "SysDateTimePick32" || cName.Contains("DatePicker"));
        }

        /// <summary>
        /// Sets the picker to the date in set_text_value (text when that is absent).
        /// </summary>
        public override void Run()
        {
            string thisMethod = className + ".Run";
            logger.Entry(thisMethod);
            ZALLATRAAutomationBase element = FindConfiguredElement();
            UserData userData = runTaskData.rpa_config.win_user_data ?? new UserData();
            element.SelectDateTimeItem(rpaCommand.ReplaceText(userData.set_text_value ?? userData.text, 1));
        }
    }
}
