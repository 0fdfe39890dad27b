/*
 * Declares the abstract contract for a UI Automation element wrapper. It covers finding elements
 * by screen point, window handle, parent, condition or index, reading and changing their state,
 * and clicking, focusing, selecting and capturing element images. Four public fields hold
 * per-instance data that both derived classes and callers can read and write. Lookups that return
 * ZALLATRAAutomationBase hand back a found element wrapped in the same abstraction, so further
 * calls can chain from it. No member has a body here, so all behaviour comes from derived classes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Automation;
using System.Windows.Forms;
using Action = System.Action;
using Point = System.Windows.Point;

namespace ZALLATRA
{
    /// <summary>
    /// Internal, so only code in the same assembly can see it or derive from it.
    /// </summary>
    internal abstract class ZALLATRAAutomationBase
    {
        /// <summary>
        /// Public and mutable, and nothing here assigns it, so it stays 0 until a derived class or
        /// caller sets it; no shown code ties it to what GetPId returns.
        /// </summary>
        public int pid;
        /// <summary>
        /// Reference field, so it is null until assigned.
        /// </summary>
        public UIElementDetails elementDetails;
        public string imageStr;
        /// <summary>
        /// Starts as the default RECT value; StoreBoundingRectangle and GetBoundingRectangle are
        /// separate abstract members, and this class does not keep them in step with the field.
        /// </summary>
        public RECT boundingRectangle;

        abstract public void GetElementFromPoint(int x, int y);
        abstract public UIElementDetails GetElementDetailsFromPoint(int x, int y);
        abstract public UIElementDetails GetElementDetailsFromPointAndSaveImage(int x, int y);
        /// <summary>
        /// The parent is passed as another instance of this abstraction, so a search can start from
        /// an element found by an earlier lookup.
        /// </summary>
        abstract public void GetElement(ZALLATRAAutomationBase parentElementBase, UIElementDetails elementDetails, ZALLATRA_And_Condition enumCondition, int index);
        abstract public ZALLATRAAutomationBase GetParent();
        abstract public void GetAllSameElementsFromParent(ControlType controlType);
        abstract public ZALLATRAAutomationBase GetElementFromArray(UIElementDetails details);
        abstract public ZALLATRAAutomationBase GetRootElement();
        abstract public void GetAllElements(ZALLATRA_TreeScope scope, UIElementDetails details, ZALLATRA_And_Condition enumCondition);
        abstract public void GetElementFromHandle(IntPtr handle);
        abstract public ZALLATRAAutomationBase GetElementFromArrayByIndex(int index);
        abstract public string GetAppIDFromTaskBar(string packageName);
        abstract public RECT GetBoundingRectangle();
        abstract public void GetAppRootElement(int pid, string rootWindowParents, uint startTime, uint w_for_element, string appIdOrPath);
        abstract public bool IsProcessAliveOnFindingRootWindow(string app, int pid, uint startTime, uint w_for_element);
        abstract public bool IsMultiRootWindow();
        abstract public bool IsTextElementEditable();
        abstract public string GetTextFromElement();
        abstract public bool CheckIsReadOnlyElement();
        abstract public bool IsElementAvailable();
        abstract public bool IsElementOffScreen();
        abstract public bool IsKeyBoardFocusable();
        abstract public void GetAllDescendantElementsWith(ControlType controlType);
        abstract public void SetTextInElement(string value);
        abstract public void SetFocusAndSetTextInElement(string value);
        abstract public bool IsRootElement();
        abstract public void SaveElementImageRect();
        abstract public void PrintElementDetails();
        abstract public void GetSaveDialog();
        abstract public void ClickElement();
        abstract public void ClickParentElement();
        abstract public void SetFocus();
        abstract public bool GetCheckboxState();
        abstract public string GetSelectedTextInListBox();
        /// <summary>
        /// Returns the selected text and also reports the index through the out parameter, which C#
        /// requires every normal return path of an override to assign.
        /// </summary>
        abstract public string GetSelectedTextInListBoxWithIndex(out int index);
        abstract public string GetSelectedTextInConboBox();
        abstract public string GetSelectedTextInComboBoxWithIndex(out int index);
        abstract public bool GetRadioButtonState();
        abstract public string GetSelectedRadioButtonFromGroup();
        abstract public void ToggleCheckBox();
        abstract public int GetToggleState();
        abstract public void Select();
        abstract public void SelectListBoxItem(string itemVal);
        abstract public void SelectListBoxItemByIndex(int index);
        abstract public void SelectComboBoxItem(string itemVal);
        abstract public void SelectComboBoxItemByIndex(int index);
        abstract public void SelectDateTimeItem(string itemVal);
        abstract public int GetElementArrayLength();
        abstract public void FetchElementDetails();
        abstract public IntPtr GetNativeWindowHandle();
        abstract public ZALLATRAAutomationBase GetTreeConrolElement();
        abstract public void GetAllChildElementsWith(ControlType controlType);
        /// <summary>
        /// Checks against a supplied application root element and reports both a bool and, through
        /// the out parameter, an index.
        /// </summary>
        abstract public bool IsDuplicateCtrl(ZALLATRAAutomationBase appRootElement, out int index);
        abstract public List<WindowsConfig> GetElementPath(ZALLATRAAutomationBase rootEle);
        abstract public void StoreBoundingRectangle();
        abstract public void SaveElementImageWithInRect();
        abstract public bool IsSaveFileDialog();
        abstract public bool IsOpenFileDialog();
        abstract public bool GetRootElementForElement(int pid, WindowsConfig winConf);
        /// <summary>
        /// Returns the window configuration and passes the located root window back through the out
        /// parameter.
        /// </summary>
        abstract public WindowsConfig GetRootWindowAndConfig(out ZALLATRAAutomationBase rootElement);
        abstract public bool IsElementAvailableInArray();
        abstract public int GetPId();
        abstract public void GetOkButtonFromDialog(ZALLATRAAutomationBase parentElementBase);
        abstract public bool IsEligibleForSelectItem();
        abstract public void AccessTrackRootElement();

        /// <summary>
        /// To check whether an element parent is a combobox
        /// </summary>
        /// <returns></returns>
        abstract public bool IsParentComboBox();

        /// <summary>
        /// Add an event handler for detecting focus event
        /// </summary>
        abstract public void AddFocusChangedEventHandler();

        /// <summary>
        /// Remove an event handler that is used for focus change event
        /// </summary>
        abstract public void RemoveFocusChangedEventHandler();

        /// <summary>
        /// Get root windows' configuration for a dialog
        /// </summary>
        abstract public WindowsConfig GetRootWindowConfigForDialog();

        /// <summary>
        /// Protected, so only derived classes can call it; being abstract already blocks direct
        /// construction.
        /// </summary>
        protected ZALLATRAAutomationBase()
        {
        }
    }
}
