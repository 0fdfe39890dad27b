using System;

namespace ZALLATRA
{
    /// <summary>
    /// Reads the date of a date picker control of a Windows application.
    /// </summary>
    internal class GetDate : SelectDate
    {
        readonly string className = "GetDate";

        public override void ValidateRunServerContract()
        {
            string thisMethod = className + ".ValidateRunServerContract";
            logger.Entry(thisMethod);
            CommonServerContractValidation();
        }

        protected override void FillUserData(UserData userData)
        {
            userData.get_text_value = autoBase.GetTextFromElement() ?? "";
        }

        /// <summary>
        /// The picker's date as it shows it, in get_text_value.
        /// </summary>
        public override void Run()
        {
            string thisMethod = className + ".Run";
            logger.Entry(thisMethod);
            ZALLATRAAutomationBase element = FindConfiguredElement();
            runTaskData.rpa_config.win_user_data = new UserData() { get_text_value = element.GetTextFromElement() };
            AddOutputVariable(runTaskData);
        }
    }
}
