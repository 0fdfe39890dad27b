/*
 * Reads the state or text of a UI element, or moves the mouse pointer over one, as tasks built on
 * UIAutomationTask. The four Get tasks share one pattern. Config and Record take a screen point,
 * let PreConfig resolve the element under it, capture the current value into user data and run the
 * duplicate-control check. Config then calls PostConfig, while Record fills recordTaskData.
 * GetRightAutomationBase and IsHighlightAllowedInConfig decide which element a point maps to and
 * whether it may be highlighted, mostly by parsing program_name as an int and comparing it with UI
 * Automation control type ids. At run time the element is rebuilt from the saved win_config, found
 * by polling until the wait_for_el timeout or by GetTextElement, validated, and its value is
 * stored in runTaskData before AddOutputVariable is called.
 */
using System;
using System.Linq;

namespace ZALLATRA
{
    /// <summary>
    /// Reads whether a checkbox is checked, both when the task is configured or recorded at a
    /// screen point and when it runs, and stores the result as the text of a bool in
    /// win_user_data.is_checked.
    /// </summary>
    internal class GetCheckBoxState: UIAutomationTask
    {
        /// <summary>
        /// Prefix for the method names passed to logger.Entry.
        /// </summary>
        readonly string className = "GetCheckBoxState";
        public override void ValidateRunServerContract()
        {
            string thisMethod = className + ".ValidateRunServerContract";
            logger.Entry(thisMethod);
            CommonServerContractValidation();
        }
        /// <summary>
        /// confIn must be a boxed System.Drawing.Point: null returns false before the cast, and any
        /// other type makes the unboxing cast throw InvalidCastException. The steps run in a fixed
        /// order. PreConfig resolves the element under the point into autoBase, Config() may swap
        /// it for a checkbox parent, and only then is the state read, so the value comes from the
        /// checkbox and not from a child element.
        /// </summary>
        public override bool Config(ref object confOut, object confIn = null)
        {
            string thisMethod = className + ".Config(int x, int y)";
            logger.Entry(thisMethod);
            if (confIn == null)
                return false;
            System.Drawing.Point pt = (System.Drawing.Point)confIn;
            if (PreConfig(pt.X, pt.Y) == false)
                return false;
            
            Config();
            
            confData.win_user_data = new ZALLATRA.UserData();
            // bool.ToString yields "True" or "False", so is_checked holds one of those two
            // strings.
            confData.win_user_data.is_checked = autoBase.GetCheckboxState().ToString();
            
            CheckIsDuplicateCtrl();
            PostConfig();
            return true;
        }
        /// <summary>
        /// If the element under the point is not itself a checkbox but rpaCommand.lastParentAutEle
        /// is, that parent becomes autoBase. The parent takes over the hit element's imageStr, so
        /// the captured image stays the one taken at the point. Example: a point on a child element
        /// inside a checkbox ends with autoBase set to the checkbox.
        /// </summary>
        void Config()
        { 
            string thisMethod = className + ".Config";
            logger.Entry(thisMethod);
            // program_name holds a control type id as text; a non-numeric value makes int.Parse
            // throw FormatException.
            if (int.Parse(autoBase.elementDetails.program_name) != System.Windows.Automation.ControlType.CheckBox.Id)
            {
                var lastParentelement = rpaCommand.lastParentAutEle;
                if (int.Parse(lastParentelement.elementDetails.program_name) == System.Windows.Automation.ControlType.CheckBox.Id)
                {
                    lastParentelement.imageStr = autoBase.imageStr;
                    autoBase = lastParentelement;
                }
            }
        }
        /// <summary>
        /// Maps a Text element whose last parent is a checkbox to that parent, so a point on a
        /// checkbox's text is treated as the checkbox. Any other element is returned unchanged.
        /// </summary>
        public override ZALLATRAAutomationBase GetRightAutomationBase(
            int X, int Y,
            ZALLATRAAutomationBase uia3automation)
        {
            if (int.Parse(uia3automation.elementDetails.program_name) == System.Windows.Automation.ControlType.Text.Id)
            {
                var lastParentelement = rpaCommand.lastParentAutEle;
                if (int.Parse(lastParentelement.elementDetails.program_name) == System.Windows.Automation.ControlType.CheckBox.Id)
                {
                    return lastParentelement;
                }
            }
            return uia3automation;
        }
        /// <summary>
        /// Highlighting is allowed only for elements whose control type id is CheckBox.
        /// </summary>
        public override bool IsHighlightAllowedInConfig(ZALLATRAAutomationBase automationBase)
        {
            if (int.Parse(automationBase.elementDetails.program_name) == System.Windows.Automation.ControlType.CheckBox.Id)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Unlike Config, Run does not take the element from a screen point. It rebuilds the
        /// element from the saved win_config, and a fresh ZRPAUIA3Automation is filled by
        /// GetElement under ctrlRootBase.
        /// </summary>
        public override void Run()
        {
            string thisMethod = className + ".Run";
            logger.Entry(thisMethod);

            // Start time for the wait_for_el timeout checked in the loop below.
            ht = NativeUtils.GetTickCount();

            ZALLATRAAutomation zallatraAutomation = ZALLATRAAutomation.GetInstance();

            FetchElementDetailsFromWindowsConfig(runTaskData.rpa_config.win_config);
            ZALLATRAAutomationBase autoBase = new ZRPAUIA3Automation();
            ZALLATRAAutomationBase ctrlRootHolder = ctrlRootBase;

            // Retries the lookup with a 200 ms pause until the element is available or the time
            // since ht exceeds wait_for_el. uint.Parse throws if wait_for_el is not a non-negative
            // integer string. When the timeout is reached the loop ends without the element, and
            // that case is left to CheckElementValidation.
            while (autoBase.IsElementAvailable() == false)
            {
                if (ExtensionClass.IsTimeDiffNotGreaterThan(ht, uint.Parse(runTaskData.rpa_config.c_user_data.wait_for_el)) == true)
                {
                    autoBase.GetElement(ctrlRootHolder, elementDetails, ZALLATRA_And_Condition.ID_TYPE_NAME, runTaskData.rpa_config.win_config.ele_idx);
                    System.Threading.Thread.Sleep(200);
                }
                else
                    break;
            }

            CheckElementValidation(autoBase, runTaskData.type);

            // Same "True"/"False" string that Config stores, written into runTaskData before
            // AddOutputVariable is called with it.
            bool checkBoxState = autoBase.GetCheckboxState();
            UserData userData = new UserData();
            userData.is_checked = checkBoxState.ToString();
            runTaskData.rpa_config.win_user_data = userData;
            AddOutputVariable(runTaskData);
        }
        /// <summary>
        /// Handles the point the same way as Config, including the swap to a checkbox parent. The
        /// state goes into recordTaskData instead of confData, and PostConfig is not called.
        /// </summary>
        public override bool Record(ref object recOut, object recIn = null)
        {
            string thisMethod = className + ".Record";
            logger.Entry(thisMethod);
            if (recIn == null)
                return false;
            System.Drawing.Point pt = (System.Drawing.Point)recIn;
            if (PreConfig(pt.X, pt.Y) == false)
                return false;

            Config();

            CheckIsDuplicateCtrl();
            FetchRecordTaskData();

            // Assigned after FetchRecordTaskData, so whatever that call leaves in
            // recordTaskData.win_user_data is replaced by the fresh state.
            recordTaskData.win_user_data = new ZALLATRA.UserData();
            recordTaskData.win_user_data.is_checked = autoBase.GetCheckboxState().ToString();

            return true;
        }
    }

    /// <summary>
    /// Follows the GetCheckBoxState pattern for a single radio button, using GetRadioButtonState
    /// and mapping text elements to a RadioButton parent.
    /// </summary>
    internal class GetRadioButtonState: UIAutomationTask
    {
        readonly string className = "GetRadioButtonState";
        public override void ValidateRunServerContract()
        {
            string thisMethod = className + ".ValidateRunServerContract";
            logger.Entry(thisMethod);
            CommonServerContractValidation();
        }
        /// <summary>
        /// Unlike the checkbox task, no step swaps autoBase for a parent here, so the state is read
        /// from whatever element PreConfig resolved.
        /// </summary>
        public override bool Config(ref object confOut, object confIn = null)
        {
            string thisMethod = className + ".Config";
            logger.Entry(thisMethod);
            if (confIn == null)
                return false;
            System.Drawing.Point pt = (System.Drawing.Point)confIn;
            if (PreConfig(pt.X, pt.Y) == false)
                return false;
            
            confData.win_user_data = new ZALLATRA.UserData();
            confData.win_user_data.is_checked = autoBase.GetRadioButtonState().ToString();
            
            CheckIsDuplicateCtrl();
            PostConfig();
            return true;
        }
        public override void Run()
        {
            string thisMethod = className + ".Run";
            logger.Entry(thisMethod);

            ht = NativeUtils.GetTickCount();

            ZALLATRAAutomation zallatraAutomation = ZALLATRAAutomation.GetInstance();

            FetchElementDetailsFromWindowsConfig(runTaskData.rpa_config.win_config);
            ZALLATRAAutomationBase autoBase = new ZRPAUIA3Automation();
            ZALLATRAAutomationBase ctrlRootHolder = ctrlRootBase;

            // Same polling as the checkbox task: 200 ms between GetElement attempts until the
            // element exists or wait_for_el has passed.
            while (autoBase.IsElementAvailable() == false)
            {
                if (ExtensionClass.IsTimeDiffNotGreaterThan(ht, uint.Parse(runTaskData.rpa_config.c_user_data.wait_for_el)) == true)
                {
                    autoBase.GetElement(ctrlRootHolder, elementDetails, ZALLATRA_And_Condition.ID_TYPE_NAME, runTaskData.rpa_config.win_config.ele_idx);
                    System.Threading.Thread.Sleep(200);
                }
                else
                    break;
            }

            CheckElementValidation(autoBase, runTaskData.type);

            bool radioButtonState = autoBase.GetRadioButtonState();
            UserData userData = new UserData();
            userData.is_checked = radioButtonState.ToString();
            runTaskData.rpa_config.win_user_data = userData;
            AddOutputVariable(runTaskData);
        }
        /// <summary>
        /// A Text element whose last parent is a RadioButton resolves to that parent; anything else
        /// passes through unchanged.
        /// </summary>
        public override ZALLATRAAutomationBase GetRightAutomationBase(
            int X, int Y,
            ZALLATRAAutomationBase uia3automation)
        {
            if (int.Parse(uia3automation.elementDetails.program_name) == System.Windows.Automation.ControlType.Text.Id)
            {
                var lastParentelement = rpaCommand.lastParentAutEle;
                if (int.Parse(lastParentelement.elementDetails.program_name) == System.Windows.Automation.ControlType.RadioButton.Id)
                {
                    return lastParentelement;
                }
            }
            return uia3automation;
        }
        public override bool IsHighlightAllowedInConfig(ZALLATRAAutomationBase automationBase)
        {
            if (int.Parse(automationBase.elementDetails.program_name) == System.Windows.Automation.ControlType.RadioButton.Id)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Reads the state from the resolved element without a parent swap. It fills recordTaskData
        /// after FetchRecordTaskData, so the fresh value replaces any user data already there.
        /// </summary>
        public override bool Record( ref object recOut, object recIn = null)
        {
            string thisMethod = className + ".Record";
            logger.Entry(thisMethod);
            if (recIn == null)
                return false;
            System.Drawing.Point pt = (System.Drawing.Point)recIn;
            if (PreConfig(pt.X, pt.Y) == false)
                return false;

            CheckIsDuplicateCtrl();
            FetchRecordTaskData();

            recordTaskData.win_user_data = new ZALLATRA.UserData();
            recordTaskData.win_user_data.is_checked = autoBase.GetRadioButtonState().ToString();

            return true;
        }
        
    }

    /// <summary>
    /// Reports which radio button in a group is selected, as the string returned by
    /// GetSelectedRadioButtonFromGroup, in win_user_data.selected_radio_button.
    /// </summary>
    internal class GetSelectedRadioButton: UIAutomationTask
    {
        readonly string className = "GetSelectedRadioButton";
        public override void ValidateRunServerContract()
        {
            string thisMethod = className + ".ValidateRunServerContract";
            logger.Entry(thisMethod);
            CommonServerContractValidation();
        }
        public override bool Config(ref object confOut, object confIn = null)
        {
            string thisMethod = className + ".Config";
            logger.Entry(thisMethod);
            if (confIn == null)
                return false;
            System.Drawing.Point pt = (System.Drawing.Point)confIn;
            if (PreConfig(pt.X, pt.Y) == false)
                return false;

            // After PreConfig, the element details are fetched again directly from the point.
            autoBase.GetElementDetailsFromPoint(pt.X, pt.Y);

            confData.win_user_data = new ZALLATRA.UserData();
            // The RadioButton elements under the parent are gathered first, and the selected one
            // is asked for afterward. Run and Record keep the same order.
            autoBase.GetAllSameElementsFromParent(System.Windows.Automation.ControlType.RadioButton);
            confData.win_user_data.selected_radio_button = autoBase.GetSelectedRadioButtonFromGroup();

            CheckIsDuplicateCtrl();
            PostConfig();
            return true;
        }
        public override void Run()
        {
            string thisMethod = className + ".Run";
            logger.Entry(thisMethod);

            ht = NativeUtils.GetTickCount();

            ZALLATRAAutomation zallatraAutomation = ZALLATRAAutomation.GetInstance();

            FetchElementDetailsFromWindowsConfig(runTaskData.rpa_config.win_config);
            ZALLATRAAutomationBase autoBase = new ZRPAUIA3Automation();
            ZALLATRAAutomationBase ctrlRootHolder = ctrlRootBase;

            while (autoBase.IsElementAvailable() == false)
            {
                if (ExtensionClass.IsTimeDiffNotGreaterThan(ht, uint.Parse(runTaskData.rpa_config.c_user_data.wait_for_el)) == true)
                {
                    autoBase.GetElement(ctrlRootHolder, elementDetails, ZALLATRA_And_Condition.ID_TYPE_NAME, runTaskData.rpa_config.win_config.ele_idx);
                    System.Threading.Thread.Sleep(200);
                }
                else
                    break;
            }
            
            CheckElementValidation(autoBase, runTaskData.type);
            

            // Same gathering step as Config, done on the element found at run time.
            autoBase.GetAllSameElementsFromParent(System.Windows.Automation.ControlType.RadioButton);

            string selectedRadio = autoBase.GetSelectedRadioButtonFromGroup();
            UserData userData = new UserData();
            userData.selected_radio_button = selectedRadio;
            runTaskData.rpa_config.win_user_data = userData;
            AddOutputVariable(runTaskData);
        }
        /// <summary>
        /// A RadioButton whose last parent is a Group is replaced by that Group, so configuration
        /// works on the whole group. Example: a point on one of three buttons in a group yields the
        /// group element.
        /// </summary>
        public override ZALLATRAAutomationBase GetRightAutomationBase(
            int X, int Y,
            ZALLATRAAutomationBase uia3automation)
        {
            if(int.Parse(uia3automation.elementDetails.program_name) == System.Windows.Automation.ControlType.RadioButton.Id)
            {
                var lastParentelement = rpaCommand.lastParentAutEle;
                if (int.Parse(lastParentelement.elementDetails.program_name) == System.Windows.Automation.ControlType.Group.Id)
                {
                    uia3automation = lastParentelement;
                }
            }
            return uia3automation;
        }
        /// <summary>
        /// Has a side effect: it gathers the RadioButton elements into automationBase before
        /// testing. It returns true only for a Group with at least one gathered element, so a lone
        /// RadioButton or an empty Group is not highlighted.
        /// </summary>
        public override bool IsHighlightAllowedInConfig(ZALLATRAAutomationBase automationBase)
        {
            automationBase.GetAllSameElementsFromParent(System.Windows.Automation.ControlType.RadioButton);

            if (int.Parse(automationBase.elementDetails.program_name) == System.Windows.Automation.ControlType.Group.Id &&
                automationBase.GetElementArrayLength() > 0)
            {
                return true;
            }
            return false;
        }
        public override bool Record(ref object recOut, object recIn = null)
        {
            string thisMethod = className + ".Record";
            logger.Entry(thisMethod);
            if (recIn == null)
                return false;
            System.Drawing.Point pt = (System.Drawing.Point)recIn;
            if (PreConfig(pt.X, pt.Y) == false)
                return false;

            CheckIsDuplicateCtrl();
            FetchRecordTaskData();

            recordTaskData.win_user_data = new ZALLATRA.UserData();

            // Gathered after FetchRecordTaskData, immediately before the selection is read.
            autoBase.GetAllSameElementsFromParent(System.Windows.Automation.ControlType.RadioButton);

            recordTaskData.win_user_data.selected_radio_button = autoBase.GetSelectedRadioButtonFromGroup();

            return true;
        }
        
    }
    /// <summary>
    /// Reads an element's text through GetTextFromElement, for a fixed set of control types at run
    /// time.
    /// </summary>
    internal class GetText : UIAutomationTask
    {
        readonly string className = "GetText";
        public override void ValidateRunServerContract()
        {
            string thisMethod = className + ".ValidateRunServerContract";
            logger.Entry(thisMethod);
            CommonServerContractValidation();
        }
        public override bool Config(ref object confOut, object confIn = null)
        { 
            string thisMethod = className + ".Config";
            logger.Entry(thisMethod);
            if (confIn == null)
                return false;
            System.Drawing.Point pt = (System.Drawing.Point)confIn;
            if (PreConfig(pt.X, pt.Y) == false)
                return false;
            

            confData.win_user_data = new ZALLATRA.UserData();

            // A null text is stored as an empty string, so the configured value is never null.
            confData.win_user_data.get_text_value = autoBase.GetTextFromElement();
            if (confData.win_user_data.get_text_value == null)
            {
                confData.win_user_data.get_text_value = "";
            }

            CheckIsDuplicateCtrl();
            PostConfig();            
            
            return true;
        }
        public override void Run()
        {
            string thisMethod = className + ".Run";
            logger.Entry(thisMethod);

            ht = NativeUtils.GetTickCount();
            ZALLATRAAutomationBase ctrlRootHolder = ctrlRootBase;
            ZALLATRAAutomation zallatraAutomation = ZALLATRAAutomation.GetInstance();

            // The saved control type id decides up front whether Run reads anything at all.
            int proName = int.Parse(runTaskData.rpa_config.win_config.program_name);

            // Text is read for these cases: Edit, Text, ListItem, RadioButton, CheckBox, DataItem,
            // Document, TreeItem, ComboBox and Button; any element whose c_name contains
            // "TextBox"; and a Pane whose c_name contains "Scintilla" or equals
            // "SysDateTimePick32". For any other type the method returns without setting
            // win_user_data or calling AddOutputVariable. Example: a Pane with c_name
            // "SysDateTimePick32" passes, while a Pane with another c_name does not.
            if (proName == System.Windows.Automation.ControlType.Edit.Id ||
                proName == System.Windows.Automation.ControlType.Text.Id ||
                proName == System.Windows.Automation.ControlType.ListItem.Id ||
                proName == System.Windows.Automation.ControlType.RadioButton.Id ||
                proName == System.Windows.Automation.ControlType.CheckBox.Id ||
                proName == System.Windows.Automation.ControlType.DataItem.Id ||
                proName == System.Windows.Automation.ControlType.Document.Id ||
                proName == System.Windows.Automation.ControlType.TreeItem.Id ||
                proName == System.Windows.Automation.ControlType.ComboBox.Id ||
                proName == System.Windows.Automation.ControlType.Button.Id ||
                ((runTaskData.rpa_config.win_config.c_name.Contains("TextBox"))) ||
                ((proName == System.Windows.Automation.ControlType.Pane.Id) &&
                    (runTaskData.rpa_config.win_config.c_name.Contains("Scintilla") ||
                        runTaskData.rpa_config.win_config.c_name == "SysDateTimePick32")))
            {
                FetchElementDetailsFromWindowsConfig(runTaskData.rpa_config.win_config);

                // GetTextElement does the lookup under ctrlRootBase from the start time ht, in
                // place of the polling loop the other tasks use.
                ZALLATRAAutomationBase mytextautoBase = GetTextElement(ctrlRootHolder, ht);

                CheckElementValidation(mytextautoBase, runTaskData.type);

                // Element details are refreshed before the text is read.
                mytextautoBase.FetchElementDetails();

                string bsText = mytextautoBase.GetTextFromElement();

                runTaskData.rpa_config.win_user_data = new UserData();
                // Unlike Config and Record, the text is stored as returned, without mapping null
                // to "".
                runTaskData.rpa_config.win_user_data.get_text_value = bsText;
                AddOutputVariable(runTaskData);
            }
        }
        /// <summary>
        /// A Button whose last parent is a Pane with c_name "SysDateTimePick32" resolves to that
        /// Pane. A point on the picker's button therefore configures the picker pane, which Run
        /// accepts as a Pane.
        /// </summary>
        public override ZALLATRAAutomationBase GetRightAutomationBase(
            int X, int Y,
            ZALLATRAAutomationBase uia3automation)
        {
            var lastParentelement = rpaCommand.lastParentAutEle;
            if ((int.Parse(uia3automation.elementDetails.program_name) == System.Windows.Automation.ControlType.Button.Id) &&
                (int.Parse(lastParentelement.elementDetails.program_name) == System.Windows.Automation.ControlType.Pane.Id) &&
                lastParentelement.elementDetails.c_name == "SysDateTimePick32")
            {
                return lastParentelement;
            }
            return uia3automation;
        }
        /// <summary>
        /// Decides in stages. The first test accepts Document, Edit, ComboBox, ListItem,
        /// RadioButton and CheckBox, and a Pane whose c_name contains "Scintilla" or equals
        /// "SysDateTimePick32". Because &amp;&amp; binds tighter than ||, it also accepts any
        /// element whose c_name contains "TextBox", whatever its type.
        /// </summary>
        public override bool IsHighlightAllowedInConfig(ZALLATRAAutomationBase automationBase)
        {
            int progName = int.Parse(automationBase.elementDetails.program_name);
            string cName = automationBase.elementDetails.c_name;

            if (progName == System.Windows.Automation.ControlType.Document.Id ||
                (progName == System.Windows.Automation.ControlType.Edit.Id) ||
                    (progName == System.Windows.Automation.ControlType.ComboBox.Id) ||
                    (progName == System.Windows.Automation.ControlType.ListItem.Id) ||
                    (progName == System.Windows.Automation.ControlType.RadioButton.Id) ||
                    (progName == System.Windows.Automation.ControlType.CheckBox.Id) ||
                    ((progName == System.Windows.Automation.ControlType.Pane.Id) &&
                        (cName.Contains("Scintilla") || cName == "SysDateTimePick32") || cName.Contains("TextBox")))
            {
                return true;
            }

            // A Text element is accepted when its last parent is none of TabItem, MenuItem,
            // CheckBox, RadioButton or ListItem, and also when the parent is a Button named
            // "CalendarDatePicker". Example: text whose parent is a CheckBox is refused here.
            if (progName == System.Windows.Automation.ControlType.Text.Id)
            {
                UIElementDetails uIElementDetails = rpaCommand.lastParentAutEle.elementDetails;
                int progNameParentCtrl = int.Parse(uIElementDetails.program_name);
                if ((progNameParentCtrl != System.Windows.Automation.ControlType.TabItem.Id &&
                    progNameParentCtrl != System.Windows.Automation.ControlType.MenuItem.Id &&
                    progNameParentCtrl != System.Windows.Automation.ControlType.CheckBox.Id &&
                    progNameParentCtrl != System.Windows.Automation.ControlType.RadioButton.Id &&
                    progNameParentCtrl != System.Windows.Automation.ControlType.ListItem.Id) ||
                    (progNameParentCtrl == System.Windows.Automation.ControlType.Button.Id &&
                    uIElementDetails.c_name.Equals("CalendarDatePicker")))
                {
                    return true;
                }
            }
            else if (progName == System.Windows.Automation.ControlType.Button.Id)
            {
                // A Button qualifies only when it has no Text children. This call collects Text
                // children into automationBase, and the count is checked next.
                automationBase.GetAllChildElementsWith(System.Windows.Automation.ControlType.Text);
                if (automationBase.GetElementArrayLength() == 0)
                {
                    return true;
                }
            }
            else if (progName == System.Windows.Automation.ControlType.TreeItem.Id ||
                        progName == System.Windows.Automation.ControlType.DataItem.Id)
            {
                if (automationBase.elementDetails.fw_id == "WPF")
                {
                    if (automationBase.elementDetails.c_name == "TreeViewItem" ||
                        automationBase.elementDetails.c_name == "ListViewItem")
                    {
                        return false;
                    }
                }
                else if (automationBase.elementDetails.fw_id == "XAML")
                {
                    if (automationBase.elementDetails.c_name == "Windows.UI.Xaml.Controls.TreeViewItem")
                    {
                        return false;
                    }
                }
                return true;
            }
            else if (progName == System.Windows.Automation.ControlType.Pane.Id)
            {
                if (automationBase.elementDetails.c_name == "SysDateTimePick32")
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Mirrors Config: text is taken from the resolved element and null becomes "". The result
        /// goes to recordTaskData after FetchRecordTaskData, and PostConfig is not called.
        /// </summary>
        public override bool Record(ref object recOut, object recIn = null)
        {
            string thisMethod = className + ".Record";
            logger.Entry(thisMethod);
            if (recIn == null)
                return false;
            System.Drawing.Point pt = (System.Drawing.Point)recIn;
            if (PreConfig(pt.X, pt.Y) == false)
                return false;

            CheckIsDuplicateCtrl();

            FetchRecordTaskData();

            recordTaskData.win_user_data = new ZALLATRA.UserData();

            string text = autoBase.GetTextFromElement();
            if (text == null)
                text = "";

            recordTaskData.win_user_data.get_text_value = text;
            return true;
        }
    }

    
    /// <summary>
    /// Moves the mouse pointer to the centre of an element at run time. Configuration only resolves
    /// the element and runs the duplicate check, storing no user data.
    /// </summary>
    internal class Hover : UIAutomationTask
    {
        readonly string className = "Hover";
        public override void ValidateRunServerContract()
        {
            string thisMethod = className + ".ValidateRunServerContract";
            logger.Entry(thisMethod);
            CommonServerContractValidation();
        }
        public override bool Config(ref object confOut, object confIn = null)
        { 
            string thisMethod = className + ".Config";
            logger.Entry(thisMethod);
            if (confIn == null)
                return false;
            System.Drawing.Point pt = (System.Drawing.Point)confIn;
            if (PreConfig(pt.X, pt.Y) == false)
                return false;
            
            CheckIsDuplicateCtrl();
            PostConfig();
            return true;
        }
        public override void Run()
        {
            string thisMethod = className + ".Run";
            logger.Entry(thisMethod);

            // Any exception is logged with the method name and rethrown, so failures still reach
            // the caller.
            try
            {
                ht = NativeUtils.GetTickCount();
                FetchElementDetailsFromWindowsConfig(runTaskData.rpa_config.win_config);

                // Polls at 200 ms intervals like the other tasks, but works on the autoBase field.
                // When is_multi_root_win is true, it replaces autoBase with the element
                // GetElementFromMultiRootWindow returns, passing the same timeout and start time.
                while (autoBase.IsElementAvailable() == false)
                {
                    if (ExtensionClass.IsTimeDiffNotGreaterThan(ht, uint.Parse(runTaskData.rpa_config.c_user_data.wait_for_el)) == true)
                    {
                        ZALLATRAAutomationBase ctrlRootHolder = ctrlRootBase;
                        if (runTaskData.rpa_config.win_config.is_multi_root_win == false)
                            autoBase.GetElement(ctrlRootHolder, elementDetails, ZALLATRA_And_Condition.ID_TYPE_NAME, runTaskData.rpa_config.win_config.ele_idx);
                        else
                            autoBase = zallatraAutomation.GetElementFromMultiRootWindow(ctrlRootHolder, elementDetails,
                                    uint.Parse(runTaskData.rpa_config.c_user_data.wait_for_el), ht);

                        System.Threading.Thread.Sleep(200);
                    }
                    else
                        break;
                }

                CheckElementValidation(autoBase, runTaskData.type);

                // Focus is set on the element before the cursor moves.
                autoBase.SetFocus();
                // The target is the rectangle's centre, using integer division. Example: a
                // rectangle at X 100, Y 50, 41 wide and 20 high gives the point 120, 60.
                NativeUtils.SetCursorPos(autoBase.GetBoundingRectangle().X + (autoBase.GetBoundingRectangle().Width / 2),
                            autoBase.GetBoundingRectangle().Y + (autoBase.GetBoundingRectangle().Height / 2));
            }
            catch (Exception e)
            {
                logger.Exception(thisMethod, e);
                throw e;
            }
        }
    }
}
