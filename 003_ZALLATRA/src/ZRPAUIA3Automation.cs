using System;
using System.Collections.Generic;
using UIAutomationClient;
using ControlType = System.Windows.Automation.ControlType;

namespace ZALLATRA
{
    /// <summary>
    /// The desktop automation back end over UI Automation 3 (the CUIAutomation8 COM object). An
    /// instance holds one current element and, after a GetAll/FindAll style call, an array of
    /// found elements. Windows only: nothing here is called while the agent starts.
    /// </summary>
    internal class ZRPAUIA3Automation : ZALLATRAAutomationBase
    {
        private static RPALogger logger = RPALogger.GetLogger();
        static string className = "ZRPAUIA3Automation";

        private static IUIAutomation uiAutomation;
        private static readonly object automationLock = new object();

        private IUIAutomationElement element;
        private IUIAutomationElementArray elementArray;
        private IUIAutomationFocusChangedEventHandler focusChangedEventHandler;

        public ZRPAUIA3Automation()
        {
        }

        /// <summary>
        /// One UI Automation object for the process, created on first use, so that constructing
        /// this class touches no COM.
        /// </summary>
        private static IUIAutomation Automation
        {
            get
            {
                lock (automationLock)
                {
                    if (uiAutomation == null)
                    {
                        uiAutomation = (IUIAutomation)new CUIAutomation8();
                    }
                    return uiAutomation;
                }
            }
        }

        /// <summary>
        /// Wraps a found element in a new instance with its details read.
        /// </summary>
        private static ZRPAUIA3Automation FromElement(IUIAutomationElement uiElement)
        {
            ZRPAUIA3Automation automation = new ZRPAUIA3Automation();
            automation.element = uiElement;
            automation.FetchElementDetails();
            return automation;
        }

        /// <summary>
        /// The pattern object of the current element, or an InvalidOperationException naming the
        /// pattern when the element does not support it.
        /// </summary>
        private T GetPattern<T>(int patternId) where T : class
        {
            T pattern = element.GetCurrentPattern(patternId) as T;
            if (pattern == null)
            {
                throw new InvalidOperationException(typeof(T).Name + " is not supported by the element");
            }
            return pattern;
        }

        public override void GetElementFromPoint(int x, int y)
        {
            element = Automation.ElementFromPoint(new tagPOINT() { x = x, y = y });
            FetchElementDetails();
        }

        public override UIElementDetails GetElementDetailsFromPoint(int x, int y)
        {
            GetElementFromPoint(x, y);
            return elementDetails;
        }

        public override UIElementDetails GetElementDetailsFromPointAndSaveImage(int x, int y)
        {
            throw new NotImplementedException("[desktop]");
        }

        public override void GetElement(ZALLATRAAutomationBase parentElementBase, UIElementDetails elementDetails, ZALLATRA_And_Condition enumCondition, int index)
        {
            throw new NotImplementedException("[desktop]");
        }

        /// <summary>
        /// The parent in the control view; the returned instance holds no element above the
        /// desktop root.
        /// </summary>
        public override ZALLATRAAutomationBase GetParent()
        {
            return FromElement(Automation.ControlViewWalker.GetParentElement(element));
        }

        public override void GetAllSameElementsFromParent(ControlType controlType)
        {
            throw new NotImplementedException("[desktop]");
        }

        public override ZALLATRAAutomationBase GetElementFromArray(UIElementDetails details)
        {
            throw new NotImplementedException("[desktop]");
        }

        /// <summary>
        /// The desktop, root of every window.
        /// </summary>
        public override ZALLATRAAutomationBase GetRootElement()
        {
            return FromElement(Automation.GetRootElement());
        }

        public override void GetAllElements(ZALLATRA_TreeScope scope, UIElementDetails details, ZALLATRA_And_Condition enumCondition)
        {
            throw new NotImplementedException("[desktop]");
        }

        public override void GetElementFromHandle(IntPtr handle)
        {
            element = Automation.ElementFromHandle(handle);
            FetchElementDetails();
        }

        public override ZALLATRAAutomationBase GetElementFromArrayByIndex(int index)
        {
            return FromElement(elementArray.GetElement(index));
        }

        public override string GetAppIDFromTaskBar(string packageName)
        {
            throw new NotImplementedException("[desktop]");
        }

        /// <summary>
        /// Screen rectangle of the element as position and size.
        /// </summary>
        public override RECT GetBoundingRectangle()
        {
            tagRECT rect = element.CurrentBoundingRectangle;
            return new RECT() { X = rect.left, Y = rect.top, Width = rect.right - rect.left, Height = rect.bottom - rect.top };
        }

        public override void GetAppRootElement(int pid, string rootWindowParents, uint startTime, uint w_for_element, string appIdOrPath)
        {
            throw new NotImplementedException("[desktop]");
        }

        public override bool IsProcessAliveOnFindingRootWindow(string app, int pid, uint startTime, uint w_for_element)
        {
            throw new NotImplementedException("[desktop]");
        }

        public override bool IsMultiRootWindow()
        {
            throw new NotImplementedException("[desktop]");
        }

        public override bool IsTextElementEditable()
        {
            throw new NotImplementedException("[desktop]");
        }

        public override string GetTextFromElement()
        {
            throw new NotImplementedException("[desktop]");
        }

        public override bool CheckIsReadOnlyElement()
        {
            return GetPattern<IUIAutomationValuePattern>(UIA_PatternIds.UIA_ValuePatternId).CurrentIsReadOnly != 0;
        }

        /// <summary>
        /// True once a lookup has found an element; it does not ask whether the element still
        /// exists on screen.
        /// </summary>
        public override bool IsElementAvailable()
        {
            return element != null;
        }

        public override bool IsElementOffScreen()
        {
            return element.CurrentIsOffscreen != 0;
        }

        public override bool IsKeyBoardFocusable()
        {
            return element.CurrentIsKeyboardFocusable != 0;
        }

        public override void GetAllDescendantElementsWith(ControlType controlType)
        {
            elementArray = element.FindAll(TreeScope.TreeScope_Descendants, Automation.CreatePropertyCondition(UIA_PropertyIds.UIA_ControlTypePropertyId, controlType.Id));
        }

        public override void SetTextInElement(string value)
        {
            string methodName = className + ".SetTextInElement";
            logger.Entry(methodName);
            GetPattern<IUIAutomationValuePattern>(UIA_PatternIds.UIA_ValuePatternId).SetValue(value);
        }

        public override void SetFocusAndSetTextInElement(string value)
        {
            string methodName = className + ".SetFocusAndSetTextInElement";
            logger.Entry(methodName);
            SetFocus();
            SetTextInElement(value);
        }

        /// <summary>
        /// True for the desktop root, and for an instance without element (the parent of the
        /// root), so that walks up the parents end there.
        /// </summary>
        public override bool IsRootElement()
        {
            if (element == null)
            {
                return true;
            }
            return Automation.CompareElements(element, Automation.GetRootElement()) != 0;
        }

        public override void SaveElementImageRect()
        {
            throw new NotImplementedException("[desktop]");
        }

        public override void PrintElementDetails()
        {
            string methodName = className + ".PrintElementDetails";
            logger.Info(methodName, elementDetails == null ? "No element details" : elementDetails.Description());
        }

        public override void GetSaveDialog()
        {
            throw new NotImplementedException("[desktop]");
        }

        public override void ClickElement()
        {
            throw new NotImplementedException("[desktop]");
        }

        public override void ClickParentElement()
        {
            throw new NotImplementedException("[desktop]");
        }

        public override void SetFocus()
        {
            element.SetFocus();
        }

        /// <summary>
        /// True only when the toggle state is On; Off and Indeterminate give false.
        /// </summary>
        public override bool GetCheckboxState()
        {
            return GetPattern<IUIAutomationTogglePattern>(UIA_PatternIds.UIA_TogglePatternId).CurrentToggleState == ToggleState.ToggleState_On;
        }

        public override string GetSelectedTextInListBox()
        {
            throw new NotImplementedException("[desktop]");
        }

        public override string GetSelectedTextInListBoxWithIndex(out int index)
        {
            throw new NotImplementedException("[desktop]");
        }

        public override string GetSelectedTextInConboBox()
        {
            throw new NotImplementedException("[desktop]");
        }

        public override string GetSelectedTextInComboBoxWithIndex(out int index)
        {
            throw new NotImplementedException("[desktop]");
        }

        public override bool GetRadioButtonState()
        {
            return GetPattern<IUIAutomationSelectionItemPattern>(UIA_PatternIds.UIA_SelectionItemPatternId).CurrentIsSelected != 0;
        }

        public override string GetSelectedRadioButtonFromGroup()
        {
            throw new NotImplementedException("[desktop]");
        }

        public override void ToggleCheckBox()
        {
            string methodName = className + ".ToggleCheckBox";
            logger.Entry(methodName);
            GetPattern<IUIAutomationTogglePattern>(UIA_PatternIds.UIA_TogglePatternId).Toggle();
        }

        /// <summary>
        /// 0 Off, 1 On, 2 Indeterminate.
        /// </summary>
        public override int GetToggleState()
        {
            return (int)GetPattern<IUIAutomationTogglePattern>(UIA_PatternIds.UIA_TogglePatternId).CurrentToggleState;
        }

        public override void Select()
        {
            string methodName = className + ".Select";
            logger.Entry(methodName);
            GetPattern<IUIAutomationSelectionItemPattern>(UIA_PatternIds.UIA_SelectionItemPatternId).Select();
        }

        public override void SelectListBoxItem(string itemVal)
        {
            throw new NotImplementedException("[desktop]");
        }

        public override void SelectListBoxItemByIndex(int index)
        {
            throw new NotImplementedException("[desktop]");
        }

        public override void SelectComboBoxItem(string itemVal)
        {
            throw new NotImplementedException("[desktop]");
        }

        public override void SelectComboBoxItemByIndex(int index)
        {
            throw new NotImplementedException("[desktop]");
        }

        public override void SelectDateTimeItem(string itemVal)
        {
            throw new NotImplementedException("[desktop]");
        }

        /// <summary>
        /// Number of elements found by the last GetAll call; 0 before any.
        /// </summary>
        public override int GetElementArrayLength()
        {
            return elementArray == null ? 0 : elementArray.Length;
        }

        /// <summary>
        /// Reads the identifying properties of the current element into a new elementDetails and
        /// sets pid. Without an element nothing changes, so elementDetails keeps its last value.
        /// program_name is the numeric control type id (e.g. "50000" for a button).
        /// </summary>
        public override void FetchElementDetails()
        {
            if (element == null)
            {
                return;
            }
            UIElementDetails details = new UIElementDetails();
            details.fw_id = element.CurrentFrameworkId;
            details.a_id = element.CurrentAutomationId;
            details.name = element.CurrentName;
            details.loc_ctrl_type = element.CurrentLocalizedControlType;
            details.program_name = element.CurrentControlType.ToString();
            details.c_name = element.CurrentClassName;
            pid = element.CurrentProcessId;
            elementDetails = details;
        }

        public override IntPtr GetNativeWindowHandle()
        {
            return element.CurrentNativeWindowHandle;
        }

        public override ZALLATRAAutomationBase GetTreeConrolElement()
        {
            throw new NotImplementedException("[desktop]");
        }

        public override void GetAllChildElementsWith(ControlType controlType)
        {
            elementArray = element.FindAll(TreeScope.TreeScope_Children, Automation.CreatePropertyCondition(UIA_PropertyIds.UIA_ControlTypePropertyId, controlType.Id));
        }

        public override bool IsDuplicateCtrl(ZALLATRAAutomationBase appRootElement, out int index)
        {
            throw new NotImplementedException("[desktop]");
        }

        public override List<WindowsConfig> GetElementPath(ZALLATRAAutomationBase rootEle)
        {
            throw new NotImplementedException("[desktop]");
        }

        public override void StoreBoundingRectangle()
        {
            boundingRectangle = GetBoundingRectangle();
        }

        public override void SaveElementImageWithInRect()
        {
            throw new NotImplementedException("[desktop]");
        }

        public override bool IsSaveFileDialog()
        {
            throw new NotImplementedException("[desktop]");
        }

        public override bool IsOpenFileDialog()
        {
            throw new NotImplementedException("[desktop]");
        }

        public override bool GetRootElementForElement(int pid, WindowsConfig winConf)
        {
            throw new NotImplementedException("[desktop]");
        }

        public override WindowsConfig GetRootWindowAndConfig(out ZALLATRAAutomationBase rootElement)
        {
            throw new NotImplementedException("[desktop]");
        }

        public override bool IsElementAvailableInArray()
        {
            return GetElementArrayLength() > 0;
        }

        public override int GetPId()
        {
            return pid;
        }

        public override void GetOkButtonFromDialog(ZALLATRAAutomationBase parentElementBase)
        {
            throw new NotImplementedException("[desktop]");
        }

        public override bool IsEligibleForSelectItem()
        {
            throw new NotImplementedException("[desktop]");
        }

        public override void AccessTrackRootElement()
        {
            throw new NotImplementedException("[desktop]");
        }

        public override bool IsParentComboBox()
        {
            IUIAutomationElement parent = Automation.ControlViewWalker.GetParentElement(element);
            return parent != null && parent.CurrentControlType == ControlType.ComboBox.Id;
        }

        /// <summary>
        /// Registers an empty focus handler for this instance's lifetime; a second call without
        /// RemoveFocusChangedEventHandler keeps the first registration.
        /// </summary>
        public override void AddFocusChangedEventHandler()
        {
            string methodName = className + ".AddFocusChangedEventHandler";
            logger.Entry(methodName);
            if (focusChangedEventHandler == null)
            {
                focusChangedEventHandler = new FocusChangedEventHandler();
                Automation.AddFocusChangedEventHandler(null, focusChangedEventHandler);
            }
        }

        public override void RemoveFocusChangedEventHandler()
        {
            string methodName = className + ".RemoveFocusChangedEventHandler";
            logger.Entry(methodName);
            if (focusChangedEventHandler != null)
            {
                Automation.RemoveFocusChangedEventHandler(focusChangedEventHandler);
                focusChangedEventHandler = null;
            }
        }

        public override WindowsConfig GetRootWindowConfigForDialog()
        {
            throw new NotImplementedException("[desktop]");
        }
    }
}
