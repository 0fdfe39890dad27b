using System;
using System.Windows.Automation;

namespace ZALLATRA
{
    /// <summary>
    /// Selects an item of a list box or combo box of a Windows application, by value or by index.
    /// The desktop step of the map key selectItem; the web one is ZALLATRA.WebAutomation.SelectItem.
    /// </summary>
    internal class SelectItem : ElementStepTask
    {
        readonly string className = "SelectItem";

        public override void ValidateRunServerContract()
        {
            string thisMethod = className + ".ValidateRunServerContract";
            logger.Entry(thisMethod);
            CommonServerContractValidation();
        }

        /// <summary>
        /// The selected item and its index; a recorded click on an item is the selection of that
        /// item in its list or combo box.
        /// </summary>
        protected override void FillUserData(UserData userData)
        {
            userData.select_action = "value";
            if (rpaCommand.operation == "RECORD" && IsControlType(autoBase, ControlType.ListItem) && rpaCommand.lastParentAutEle != null)
            {
                userData.selected_item = autoBase.elementDetails.name;
                autoBase = rpaCommand.lastParentAutEle;
                elementIndex = 0;
                return;
            }
            int index;
            userData.selected_item = IsControlType(autoBase, ControlType.ComboBox) ? autoBase.GetSelectedTextInComboBoxWithIndex(out index) : autoBase.GetSelectedTextInListBoxWithIndex(out index);
            userData.selected_idx = index.ToString();
        }

        /// <summary>
        /// A click on an item stands for its list or combo box.
        /// </summary>
        public override ZALLATRAAutomationBase GetRightAutomationBase(int X, int Y, ZALLATRAAutomationBase automation)
        {
            if (IsControlType(automation, ControlType.ListItem) && rpaCommand.lastParentAutEle?.IsEligibleForSelectItem() == true)
            {
                return rpaCommand.lastParentAutEle;
            }
            return automation;
        }

        public override bool IsHighlightAllowedInConfig(ZALLATRAAutomationBase automationBase)
        {
            return automationBase.IsEligibleForSelectItem();
        }

        /// <summary>
        /// select_action "index" selects the item at selected_idx, any other the item whose text
        /// is selected_item, in a combo box or a list box.
        /// </summary>
        public override void Run()
        {
            string thisMethod = className + ".Run";
            logger.Entry(thisMethod);
            ZALLATRAAutomationBase element = FindConfiguredElement();
            UserData userData = runTaskData.rpa_config.win_user_data ?? new UserData();
            bool comboBox = IsControlType(element, ControlType.ComboBox);
            if (userData.select_action == "index")
            {
                int index = int.Parse(rpaCommand.ReplaceText(userData.selected_idx, 1));
                if (comboBox)
                {
                    element.SelectComboBoxItemByIndex(index);
                }
                else
                {
                    element.SelectListBoxItemByIndex(index);
                }
                return;
            }
            string item = rpaCommand.ReplaceText(userData.selected_item);
            if (comboBox)
            {
                element.SelectComboBoxItem(item);
            }
            else
            {
                element.SelectListBoxItem(item);
            }
        }
    }
}
