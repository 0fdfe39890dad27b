// Stand-in for UIAutomationTypes' System.Windows.Automation.ControlType: the control types the agent names,
// with UI Automation's control type ids (UIA_ButtonControlTypeId = 50000 and on).
namespace System.Windows.Automation
{
    public class ControlType : AutomationIdentifier
    {
        public static readonly ControlType Button = new ControlType(50000);
        public static readonly ControlType CheckBox = new ControlType(50002);
        public static readonly ControlType ComboBox = new ControlType(50003);
        public static readonly ControlType Edit = new ControlType(50004);
        public static readonly ControlType ListItem = new ControlType(50007);
        public static readonly ControlType List = new ControlType(50008);
        public static readonly ControlType MenuItem = new ControlType(50011);
        public static readonly ControlType RadioButton = new ControlType(50013);
        public static readonly ControlType TabItem = new ControlType(50019);
        public static readonly ControlType Text = new ControlType(50020);
        public static readonly ControlType ToolBar = new ControlType(50021);
        public static readonly ControlType Tree = new ControlType(50023);
        public static readonly ControlType TreeItem = new ControlType(50024);
        public static readonly ControlType Group = new ControlType(50026);
        public static readonly ControlType DataItem = new ControlType(50029);
        public static readonly ControlType Document = new ControlType(50030);
        public static readonly ControlType Window = new ControlType(50032);
        public static readonly ControlType Pane = new ControlType(50033);

        ControlType(int id) : base(id)
        {
        }
    }
}
