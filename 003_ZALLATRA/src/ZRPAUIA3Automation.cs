using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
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

        private const string DIALOG_CLASS = "#32770";
        private const string DATE_TIME_PICKER_CLASS = "SysDateTimePick32";
        private const string TASKBAR_CLASS = "Shell_TrayWnd";
        private const string TASKBAR_APPID_PREFIX = "Appid: ";
        /// <summary>
        /// Window of ApplicationFrameHost that frames a packaged app's window.
        /// </summary>
        private const string FRAME_WINDOW_CLASS = "ApplicationFrameWindow";
        /// <summary>
        /// Automation ids of the file name box of the common Open and Save dialogs.
        /// </summary>
        private const string OPEN_FILE_NAME_ID = "1148";
        private const string SAVE_FILE_NAME_ID = "FileNameControlHost";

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
            return GetPattern<T>(element, patternId);
        }

        private static T GetPattern<T>(IUIAutomationElement target, int patternId) where T : class
        {
            T pattern = target.GetCurrentPattern(patternId) as T;
            if (pattern == null)
            {
                throw new InvalidOperationException(typeof(T).Name + " is not supported by the element");
            }
            return pattern;
        }

        /// <summary>
        /// The UI Automation element an instance holds; null for none or another back end.
        /// </summary>
        private static IUIAutomationElement ElementOf(ZALLATRAAutomationBase automationBase)
        {
            return (automationBase as ZRPAUIA3Automation)?.element;
        }

        /// <summary>
        /// The search condition named by enumCondition: the parts of its name (ID, TYPE, NAME,
        /// CLASSNAME, PID, FW) are ANDed, each matching that field of details (PID: processId).
        /// TRUE matches every element; NULL matches the fields of details that are not empty.
        /// </summary>
        private static IUIAutomationCondition CreateCondition(UIElementDetails details, ZALLATRA_And_Condition enumCondition, int processId)
        {
            string[] parts = enumCondition.ToString().Split('_');
            bool isNull = enumCondition == ZALLATRA_And_Condition.NULL;
            List<IUIAutomationCondition> conditions = new List<IUIAutomationCondition>();
            if (parts.Contains("ID") || (isNull && !string.IsNullOrEmpty(details.a_id)))
            {
                conditions.Add(Automation.CreatePropertyCondition(UIA_PropertyIds.UIA_AutomationIdPropertyId, details.a_id ?? ""));
            }
            if (parts.Contains("TYPE") || (isNull && !string.IsNullOrEmpty(details.program_name)))
            {
                conditions.Add(Automation.CreatePropertyCondition(UIA_PropertyIds.UIA_ControlTypePropertyId, int.Parse(details.program_name)));
            }
            if (parts.Contains("NAME") || (isNull && !string.IsNullOrEmpty(details.name)))
            {
                conditions.Add(Automation.CreatePropertyCondition(UIA_PropertyIds.UIA_NamePropertyId, details.name ?? ""));
            }
            if (parts.Contains("CLASSNAME") || (isNull && !string.IsNullOrEmpty(details.c_name)))
            {
                conditions.Add(Automation.CreatePropertyCondition(UIA_PropertyIds.UIA_ClassNamePropertyId, details.c_name ?? ""));
            }
            if (parts.Contains("FW") || (isNull && !string.IsNullOrEmpty(details.fw_id)))
            {
                conditions.Add(Automation.CreatePropertyCondition(UIA_PropertyIds.UIA_FrameworkIdPropertyId, details.fw_id ?? ""));
            }
            if (parts.Contains("PID"))
            {
                conditions.Add(Automation.CreatePropertyCondition(UIA_PropertyIds.UIA_ProcessIdPropertyId, processId));
            }
            IUIAutomationCondition condition = conditions.Count == 0 ? Automation.CreateTrueCondition() : conditions[0];
            for (int i = 1; i < conditions.Count; i++)
            {
                condition = Automation.CreateAndCondition(condition, conditions[i]);
            }
            return condition;
        }

        /// <summary>
        /// Equal strings, an empty property value (which may come back as null) equal to "".
        /// </summary>
        private static bool Same(string value, string expected)
        {
            return (value ?? "") == (expected ?? "");
        }

        private static TreeScope ToTreeScope(ZALLATRA_TreeScope scope)
        {
            switch (scope)
            {
                case ZALLATRA_TreeScope.Element: return TreeScope.TreeScope_Element;
                case ZALLATRA_TreeScope.Children: return TreeScope.TreeScope_Children;
                case ZALLATRA_TreeScope.Subtree: return TreeScope.TreeScope_Subtree;
                case ZALLATRA_TreeScope.Parent: return TreeScope.TreeScope_Parent;
                case ZALLATRA_TreeScope.Ancestors: return TreeScope.TreeScope_Ancestors;
                default: return TreeScope.TreeScope_Descendants;
            }
        }

        /// <summary>
        /// The top-level windows (children of the desktop) of a process, then the frames of
        /// ApplicationFrameHost that hold a window of it (packaged apps).
        /// </summary>
        private static List<IUIAutomationElement> TopLevelWindows(int processId)
        {
            List<IUIAutomationElement> windows = new List<IUIAutomationElement>();
            IUIAutomationElement root = Automation.GetRootElement();
            IUIAutomationElementArray own = root.FindAll(TreeScope.TreeScope_Children, Automation.CreatePropertyCondition(UIA_PropertyIds.UIA_ProcessIdPropertyId, processId));
            for (int i = 0; own != null && i < own.Length; i++)
            {
                windows.Add(own.GetElement(i));
            }
            IUIAutomationElementArray frames = root.FindAll(TreeScope.TreeScope_Children, Automation.CreatePropertyCondition(UIA_PropertyIds.UIA_ClassNamePropertyId, FRAME_WINDOW_CLASS));
            for (int i = 0; frames != null && i < frames.Length; i++)
            {
                IUIAutomationElement frame = frames.GetElement(i);
                WINDOWINFO info = new WINDOWINFO() { ownerpid = (uint)frame.CurrentProcessId };
                NativeUtils.EnumChildWindows(frame.CurrentNativeWindowHandle, FindChildOfOtherProcess, ref info);
                if (info.childpid == (uint)processId)
                {
                    windows.Add(frame);
                }
            }
            return windows;
        }

        /// <summary>
        /// EnumChildWindows callback: stops at the first child window of a process other than
        /// the owner's and keeps that process id.
        /// </summary>
        private static bool FindChildOfOtherProcess(IntPtr hWnd, ref WINDOWINFO info)
        {
            uint processId;
            NativeUtils.GetWindowThreadProcessId(hWnd, out processId);
            if (processId != 0 && processId != info.ownerpid)
            {
                info.childpid = processId;
                return false;
            }
            return true;
        }

        /// <summary>
        /// The first top-level window of the process, or the one named windowName when given.
        /// </summary>
        private static IUIAutomationElement FindTopLevelWindow(int processId, string windowName)
        {
            return TopLevelWindows(processId).FirstOrDefault(window => string.IsNullOrEmpty(windowName) || window.CurrentName == windowName);
        }

        /// <summary>
        /// The element's ancestor that is a child of the desktop (the element itself when it is
        /// one, the desktop for the desktop).
        /// </summary>
        private static IUIAutomationElement TopLevelWindowOf(IUIAutomationElement uiElement)
        {
            IUIAutomationElement root = Automation.GetRootElement();
            IUIAutomationElement current = uiElement;
            IUIAutomationElement parent = Automation.ControlViewWalker.GetParentElement(current);
            while (parent != null && Automation.CompareElements(parent, root) == 0)
            {
                current = parent;
                parent = Automation.ControlViewWalker.GetParentElement(current);
            }
            return current;
        }

        /// <summary>
        /// Screenshot of the area into the capture image (ZALLATRAAutomation.captureImageName in
        /// the application data folder, sent with the config) and imageStr as its base64.
        /// </summary>
        private void SaveImage(Rectangle area)
        {
            string methodName = className + ".SaveImage";
            logger.Entry(methodName);
            string imagePath = Path.Combine(Application.UserAppDataPath, ZALLATRAAutomation.captureImageName);
            using (Bitmap bitmap = new Bitmap(Math.Max(area.Width, 1), Math.Max(area.Height, 1)))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    graphics.CopyFromScreen(area.X, area.Y, 0, 0, bitmap.Size);
                }
                bitmap.Save(imagePath, ImageFormat.Png);
            }
            imageStr = Convert.ToBase64String(File.ReadAllBytes(imagePath));
        }

        /// <summary>
        /// Left click at the element's clickable point, or at its centre when it has none.
        /// </summary>
        private static void Click(IUIAutomationElement target)
        {
            tagPOINT point;
            if (target.GetClickablePoint(out point) == 0)
            {
                tagRECT rect = target.CurrentBoundingRectangle;
                point = new tagPOINT() { x = (rect.left + rect.right) / 2, y = (rect.top + rect.bottom) / 2 };
            }
            NativeUtils.SetCursorPos(point.x, point.y);
            NativeUtils.mouse_event(NativeUtils.MOUSEEVENTF_LEFTDOWN | NativeUtils.MOUSEEVENTF_LEFTUP, 0, 0, 0, 0);
        }

        /// <summary>
        /// The element, or for one of its items the nearest ancestor of the container type.
        /// </summary>
        private IUIAutomationElement ItemContainer(ControlType containerType)
        {
            IUIAutomationElement container = element;
            while (container != null && container.CurrentControlType != containerType.Id)
            {
                container = Automation.ControlViewWalker.GetParentElement(container);
            }
            return container ?? element;
        }

        private static IUIAutomationElementArray ListItemsOf(IUIAutomationElement container)
        {
            return container.FindAll(TreeScope.TreeScope_Descendants, Automation.CreatePropertyCondition(UIA_PropertyIds.UIA_ControlTypePropertyId, ControlType.ListItem.Id));
        }

        /// <summary>
        /// Name of the first selected item and its index among the container's list items;
        /// empty and -1 when nothing is selected.
        /// </summary>
        private static string GetSelectedItem(IUIAutomationElement container, out int index)
        {
            index = -1;
            IUIAutomationElementArray selected = GetPattern<IUIAutomationSelectionPattern>(container, UIA_PatternIds.UIA_SelectionPatternId).GetCurrentSelection();
            if (selected == null || selected.Length == 0)
            {
                return string.Empty;
            }
            IUIAutomationElement item = selected.GetElement(0);
            IUIAutomationElementArray items = ListItemsOf(container);
            for (int i = 0; i < items.Length; i++)
            {
                if (Automation.CompareElements(items.GetElement(i), item) != 0)
                {
                    index = i;
                    break;
                }
            }
            return item.CurrentName;
        }

        /// <summary>
        /// Selects the list item named itemVal, or when itemVal is null the one at index; a drop
        /// down is opened for it and closed again. ItemNotFoundException when there is none.
        /// </summary>
        private static void SelectItem(IUIAutomationElement container, string itemVal, int index)
        {
            IUIAutomationExpandCollapsePattern expandCollapse = container.GetCurrentPattern(UIA_PatternIds.UIA_ExpandCollapsePatternId) as IUIAutomationExpandCollapsePattern;
            if (expandCollapse != null && expandCollapse.CurrentExpandCollapseState == ExpandCollapseState.ExpandCollapseState_Collapsed)
            {
                expandCollapse.Expand();
            }
            try
            {
                IUIAutomationElementArray items = ListItemsOf(container);
                IUIAutomationElement item = null;
                for (int i = 0; item == null && i < items.Length; i++)
                {
                    if (itemVal == null ? i == index : items.GetElement(i).CurrentName == itemVal)
                    {
                        item = items.GetElement(i);
                    }
                }
                if (item == null)
                {
                    throw new ItemNotFoundException("Cannot locate option with value " + (itemVal ?? index.ToString()));
                }
                (item.GetCurrentPattern(UIA_PatternIds.UIA_ScrollItemPatternId) as IUIAutomationScrollItemPattern)?.ScrollIntoView();
                GetPattern<IUIAutomationSelectionItemPattern>(item, UIA_PatternIds.UIA_SelectionItemPatternId).Select();
            }
            finally
            {
                if (expandCollapse != null && expandCollapse.CurrentExpandCollapseState == ExpandCollapseState.ExpandCollapseState_Expanded)
                {
                    expandCollapse.Collapse();
                }
            }
        }

        /// <summary>
        /// True for a common file dialog window holding the file name box of that id.
        /// </summary>
        private bool IsFileDialogWith(string fileNameId)
        {
            string methodName = className + ".IsFileDialogWith";
            try
            {
                if (element == null || element.CurrentClassName != DIALOG_CLASS)
                {
                    return false;
                }
                return element.FindFirst(TreeScope.TreeScope_Descendants, Automation.CreatePropertyCondition(UIA_PropertyIds.UIA_AutomationIdPropertyId, fileNameId)) != null;
            }
            catch (COMException ex)
            {
                // The element went away meanwhile.
                logger.Exception(methodName, ex);
                return false;
            }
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
            string methodName = className + ".GetElementDetailsFromPointAndSaveImage";
            logger.Entry(methodName);
            GetElementFromPoint(x, y);
            SaveElementImageWithInRect();
            return elementDetails;
        }

        public override void GetElement(ZALLATRAAutomationBase parentElementBase, UIElementDetails elementDetails, ZALLATRA_And_Condition enumCondition, int index)
        {
            string methodName = className + ".GetElement";
            logger.Entry(methodName);
            element = null;
            try
            {
                IUIAutomationElement parent = ElementOf(parentElementBase) ?? Automation.GetRootElement();
                int parentPid = parentElementBase == null ? 0 : parentElementBase.pid;
                IUIAutomationElementArray found = parent.FindAll(TreeScope.TreeScope_Descendants, CreateCondition(elementDetails, enumCondition, parentPid));
                int position = Math.Max(index, 0);
                if (found != null && position < found.Length)
                {
                    element = found.GetElement(position);
                    FetchElementDetails();
                }
            }
            catch (COMException ex)
            {
                // The parent or the match went away meanwhile: nothing is found this time.
                logger.Exception(methodName, ex);
                element = null;
            }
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
            string methodName = className + ".GetAllSameElementsFromParent";
            logger.Entry(methodName);
            // For an element of the type itself (a radio button) the array holds it and its
            // siblings of that type; for a container (the group) its children of that type.
            IUIAutomationElement container = element;
            if (element.CurrentControlType == controlType.Id)
            {
                container = Automation.ControlViewWalker.GetParentElement(element) ?? element;
            }
            elementArray = container.FindAll(TreeScope.TreeScope_Children, Automation.CreatePropertyCondition(UIA_PropertyIds.UIA_ControlTypePropertyId, controlType.Id));
        }

        public override ZALLATRAAutomationBase GetElementFromArray(UIElementDetails details)
        {
            string methodName = className + ".GetElementFromArray";
            logger.Entry(methodName);
            for (int i = 0; i < GetElementArrayLength(); i++)
            {
                ZRPAUIA3Automation candidate = FromElement(elementArray.GetElement(i));
                UIElementDetails found = candidate.elementDetails;
                if (Same(found.a_id, details.a_id) && Same(found.name, details.name) &&
                    found.program_name == details.program_name &&
                    (string.IsNullOrEmpty(details.c_name) || found.c_name == details.c_name))
                {
                    return candidate;
                }
            }
            return new ZRPAUIA3Automation();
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
            string methodName = className + ".GetAllElements";
            logger.Entry(methodName);
            elementArray = null;
            try
            {
                IUIAutomationElement searchRoot = element ?? Automation.GetRootElement();
                elementArray = searchRoot.FindAll(ToTreeScope(scope), CreateCondition(details, enumCondition, pid));
            }
            catch (COMException ex)
            {
                logger.Exception(methodName, ex);
            }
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
            string methodName = className + ".GetAppIDFromTaskBar";
            logger.Entry(methodName);
            IUIAutomationElement taskBar = Automation.GetRootElement().FindFirst(TreeScope.TreeScope_Children, Automation.CreatePropertyCondition(UIA_PropertyIds.UIA_ClassNamePropertyId, TASKBAR_CLASS));
            if (taskBar == null || string.IsNullOrEmpty(packageName))
            {
                return null;
            }
            IUIAutomationElementArray buttons = taskBar.FindAll(TreeScope.TreeScope_Descendants, Automation.CreatePropertyCondition(UIA_PropertyIds.UIA_ControlTypePropertyId, ControlType.Button.Id));
            for (int i = 0; i < buttons.Length; i++)
            {
                // A running packaged app's button is named "Appid: <AppUserModelID>".
                string appId = buttons.GetElement(i).CurrentAutomationId ?? "";
                if (appId.StartsWith(TASKBAR_APPID_PREFIX, StringComparison.OrdinalIgnoreCase))
                {
                    appId = appId.Substring(TASKBAR_APPID_PREFIX.Length);
                }
                if (appId.StartsWith(packageName, StringComparison.OrdinalIgnoreCase))
                {
                    return appId;
                }
            }
            return null;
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
            string methodName = className + ".GetAppRootElement";
            logger.Entry(methodName);
            element = null;
            do
            {
                try
                {
                    element = FindTopLevelWindow(pid, rootWindowParents);
                    if (element == null && appIdOrPath != null && !appIdOrPath.Contains("!"))
                    {
                        // A launcher may hand over to another process of the same program.
                        foreach (Process process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(appIdOrPath)))
                        {
                            element = element ?? FindTopLevelWindow(process.Id, rootWindowParents);
                        }
                    }
                    if (element != null)
                    {
                        FetchElementDetails();
                        return;
                    }
                }
                catch (COMException ex)
                {
                    logger.Exception(methodName, ex);
                    element = null;
                }
                Thread.Sleep(200);
            }
            while (IsProcessAliveOnFindingRootWindow(appIdOrPath, pid, startTime, w_for_element));
        }

        public override bool IsProcessAliveOnFindingRootWindow(string app, int pid, uint startTime, uint w_for_element)
        {
            string methodName = className + ".IsProcessAliveOnFindingRootWindow";
            if (!ExtensionClass.IsTimeDiffNotGreaterThan(startTime, w_for_element))
            {
                return false;
            }
            try
            {
                if (pid > 0)
                {
                    Process.GetProcessById(pid);
                    return true;
                }
            }
            catch (ArgumentException)
            {
                // No process with that id any more.
            }
            if (app == null || app.Contains("!"))
            {
                return false;
            }
            bool alive = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(app)).Length > 0;
            if (!alive)
            {
                logger.Info(methodName, "No process left for " + app);
            }
            return alive;
        }

        public override bool IsMultiRootWindow()
        {
            IUIAutomationElementArray windows = Automation.GetRootElement().FindAll(TreeScope.TreeScope_Children, Automation.CreatePropertyCondition(UIA_PropertyIds.UIA_ProcessIdPropertyId, pid));
            bool isMultiRoot = windows != null && windows.Length > 1;
            if (elementDetails != null)
            {
                elementDetails.is_multi_root_win = isMultiRoot;
            }
            return isMultiRoot;
        }

        public override bool IsTextElementEditable()
        {
            IUIAutomationValuePattern valuePattern = element.GetCurrentPattern(UIA_PatternIds.UIA_ValuePatternId) as IUIAutomationValuePattern;
            return valuePattern != null && valuePattern.CurrentIsReadOnly == 0 &&
                element.CurrentIsEnabled != 0 && element.CurrentIsKeyboardFocusable != 0;
        }

        public override string GetTextFromElement()
        {
            string methodName = className + ".GetTextFromElement";
            logger.Entry(methodName);
            IUIAutomationValuePattern valuePattern = element.GetCurrentPattern(UIA_PatternIds.UIA_ValuePatternId) as IUIAutomationValuePattern;
            if (valuePattern != null)
            {
                return valuePattern.CurrentValue;
            }
            IUIAutomationTextPattern textPattern = element.GetCurrentPattern(UIA_PatternIds.UIA_TextPatternId) as IUIAutomationTextPattern;
            if (textPattern != null)
            {
                return textPattern.DocumentRange.GetText(-1);
            }
            return element.CurrentName;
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
            string methodName = className + ".SaveElementImageRect";
            logger.Entry(methodName);
            RECT rect = GetBoundingRectangle();
            SaveImage(new Rectangle(rect.X, rect.Y, rect.Width, rect.Height));
        }

        public override void PrintElementDetails()
        {
            string methodName = className + ".PrintElementDetails";
            logger.Info(methodName, elementDetails == null ? "No element details" : elementDetails.Description());
        }

        public override void GetSaveDialog()
        {
            string methodName = className + ".GetSaveDialog";
            logger.Entry(methodName);
            if (element != null && IsSaveFileDialog())
            {
                return;
            }
            IUIAutomationElement searchRoot = element ?? Automation.GetRootElement();
            IUIAutomationElementArray dialogs = searchRoot.FindAll(TreeScope.TreeScope_Descendants, Automation.CreateAndCondition(
                Automation.CreatePropertyCondition(UIA_PropertyIds.UIA_ControlTypePropertyId, ControlType.Window.Id),
                Automation.CreatePropertyCondition(UIA_PropertyIds.UIA_ClassNamePropertyId, DIALOG_CLASS)));
            element = null;
            for (int i = 0; dialogs != null && i < dialogs.Length; i++)
            {
                element = dialogs.GetElement(i);
                if (IsSaveFileDialog())
                {
                    FetchElementDetails();
                    return;
                }
            }
            element = null;
        }

        public override void ClickElement()
        {
            string methodName = className + ".ClickElement";
            logger.Entry(methodName);
            Click(element);
        }

        public override void ClickParentElement()
        {
            string methodName = className + ".ClickParentElement";
            logger.Entry(methodName);
            Click(Automation.ControlViewWalker.GetParentElement(element));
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
            int index;
            return GetSelectedTextInListBoxWithIndex(out index);
        }

        public override string GetSelectedTextInListBoxWithIndex(out int index)
        {
            string methodName = className + ".GetSelectedTextInListBoxWithIndex";
            logger.Entry(methodName);
            return GetSelectedItem(ItemContainer(ControlType.List), out index);
        }

        public override string GetSelectedTextInConboBox()
        {
            string methodName = className + ".GetSelectedTextInConboBox";
            logger.Entry(methodName);
            IUIAutomationElement comboBox = ItemContainer(ControlType.ComboBox);
            IUIAutomationValuePattern valuePattern = comboBox.GetCurrentPattern(UIA_PatternIds.UIA_ValuePatternId) as IUIAutomationValuePattern;
            if (valuePattern != null)
            {
                return valuePattern.CurrentValue;
            }
            int index;
            return GetSelectedItem(comboBox, out index);
        }

        public override string GetSelectedTextInComboBoxWithIndex(out int index)
        {
            string methodName = className + ".GetSelectedTextInComboBoxWithIndex";
            logger.Entry(methodName);
            return GetSelectedItem(ItemContainer(ControlType.ComboBox), out index);
        }

        public override bool GetRadioButtonState()
        {
            return GetPattern<IUIAutomationSelectionItemPattern>(UIA_PatternIds.UIA_SelectionItemPatternId).CurrentIsSelected != 0;
        }

        public override string GetSelectedRadioButtonFromGroup()
        {
            string methodName = className + ".GetSelectedRadioButtonFromGroup";
            logger.Entry(methodName);
            for (int i = 0; i < GetElementArrayLength(); i++)
            {
                IUIAutomationElement radioButton = elementArray.GetElement(i);
                IUIAutomationSelectionItemPattern selectionItem = radioButton.GetCurrentPattern(UIA_PatternIds.UIA_SelectionItemPatternId) as IUIAutomationSelectionItemPattern;
                if (selectionItem != null && selectionItem.CurrentIsSelected != 0)
                {
                    return radioButton.CurrentName;
                }
            }
            return string.Empty;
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
            string methodName = className + ".SelectListBoxItem";
            logger.Entry(methodName);
            SelectItem(ItemContainer(ControlType.List), itemVal, -1);
        }

        public override void SelectListBoxItemByIndex(int index)
        {
            string methodName = className + ".SelectListBoxItemByIndex";
            logger.Entry(methodName);
            SelectItem(ItemContainer(ControlType.List), null, index);
        }

        public override void SelectComboBoxItem(string itemVal)
        {
            string methodName = className + ".SelectComboBoxItem";
            logger.Entry(methodName);
            SelectItem(ItemContainer(ControlType.ComboBox), itemVal, -1);
        }

        public override void SelectComboBoxItemByIndex(int index)
        {
            string methodName = className + ".SelectComboBoxItemByIndex";
            logger.Entry(methodName);
            SelectItem(ItemContainer(ControlType.ComboBox), null, index);
        }

        public override void SelectDateTimeItem(string itemVal)
        {
            string methodName = className + ".SelectDateTimeItem";
            logger.Entry(methodName);
            if (element.CurrentClassName != DATE_TIME_PICKER_CLASS)
            {
                GetPattern<IUIAutomationValuePattern>(UIA_PatternIds.UIA_ValuePatternId).SetValue(itemVal);
                return;
            }
            DateTime date = DateTime.Parse(itemVal);
            SYSTEMTIME systemTime = new SYSTEMTIME()
            {
                Year = (short)date.Year,
                Month = (short)date.Month,
                DayOfWeek = (short)date.DayOfWeek,
                Day = (short)date.Day,
                Hour = (short)date.Hour,
                Minute = (short)date.Minute,
                Second = (short)date.Second,
                Milliseconds = (short)date.Millisecond
            };
            int size = Marshal.SizeOf(typeof(SYSTEMTIME));
            byte[] buffer = new byte[size];
            GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try
            {
                Marshal.StructureToPtr(systemTime, handle.AddrOfPinnedObject(), false);
            }
            finally
            {
                handle.Free();
            }
            // DTM_SETSYSTEMTIME reads the SYSTEMTIME from the picker's own process, so it is
            // written there first.
            IntPtr process = NativeUtils.OpenProcess(NativeUtils.PROCESS_VM_OPERATION | NativeUtils.PROCESS_VM_READ | NativeUtils.PROCESS_VM_WRITE, false, element.CurrentProcessId);
            if (process == IntPtr.Zero)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            IntPtr remote = IntPtr.Zero;
            try
            {
                remote = NativeUtils.VirtualAllocEx(process, IntPtr.Zero, (UIntPtr)size, NativeUtils.MEM_COMMIT | NativeUtils.MEM_RESERVE, NativeUtils.PAGE_READWRITE);
                UIntPtr written;
                if (remote == IntPtr.Zero || !NativeUtils.WriteProcessMemory(process, remote, buffer, (UIntPtr)size, out written))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
                if (NativeUtils.SendMessage(element.CurrentNativeWindowHandle, (int)DateTimePicker32Messages.DTM_SETSYSTEMTIME, (int)DateTimePicker32Constants.GDT_VALID, remote) == IntPtr.Zero)
                {
                    throw new InvalidOperationException("The date-time picker did not take the date " + itemVal);
                }
            }
            finally
            {
                if (remote != IntPtr.Zero)
                {
                    NativeUtils.VirtualFreeEx(process, remote, UIntPtr.Zero, NativeUtils.MEM_RELEASE);
                }
                NativeUtils.CloseHandle(process);
            }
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
            IUIAutomationElement ancestor = Automation.ControlViewWalker.GetParentElement(element);
            while (ancestor != null && ancestor.CurrentControlType != ControlType.Tree.Id)
            {
                ancestor = Automation.ControlViewWalker.GetParentElement(ancestor);
            }
            return ancestor == null ? new ZRPAUIA3Automation() : FromElement(ancestor);
        }

        public override void GetAllChildElementsWith(ControlType controlType)
        {
            elementArray = element.FindAll(TreeScope.TreeScope_Children, Automation.CreatePropertyCondition(UIA_PropertyIds.UIA_ControlTypePropertyId, controlType.Id));
        }

        public override bool IsDuplicateCtrl(ZALLATRAAutomationBase appRootElement, out int index)
        {
            string methodName = className + ".IsDuplicateCtrl";
            logger.Entry(methodName);
            index = 0;
            IUIAutomationElement searchRoot = ElementOf(appRootElement) ?? Automation.GetRootElement();
            IUIAutomationElementArray matches = searchRoot.FindAll(TreeScope.TreeScope_Descendants, CreateCondition(elementDetails, ZALLATRA_And_Condition.ID_TYPE_NAME, pid));
            if (matches == null || matches.Length < 2)
            {
                return false;
            }
            for (int i = 0; i < matches.Length; i++)
            {
                if (Automation.CompareElements(matches.GetElement(i), element) != 0)
                {
                    index = i;
                    return true;
                }
            }
            return false;
        }

        public override List<WindowsConfig> GetElementPath(ZALLATRAAutomationBase rootEle)
        {
            string methodName = className + ".GetElementPath";
            logger.Entry(methodName);
            List<WindowsConfig> path = new List<WindowsConfig>();
            IUIAutomationElement root = ElementOf(rootEle);
            IUIAutomationElement current = element;
            while (current != null)
            {
                path.Add(FromElement(current).elementDetails.WindowsConfigInstance(null, null));
                if (root != null && Automation.CompareElements(current, root) != 0)
                {
                    break;
                }
                current = Automation.ControlViewWalker.GetParentElement(current);
            }
            return path;
        }

        public override void StoreBoundingRectangle()
        {
            boundingRectangle = GetBoundingRectangle();
        }

        public override void SaveElementImageWithInRect()
        {
            string methodName = className + ".SaveElementImageWithInRect";
            logger.Entry(methodName);
            // Only the part of the element that is on the screen is captured.
            RECT rect = GetBoundingRectangle();
            SaveImage(Rectangle.Intersect(new Rectangle(rect.X, rect.Y, rect.Width, rect.Height), SystemInformation.VirtualScreen));
        }

        public override bool IsSaveFileDialog()
        {
            return IsFileDialogWith(SAVE_FILE_NAME_ID);
        }

        public override bool IsOpenFileDialog()
        {
            return IsFileDialogWith(OPEN_FILE_NAME_ID);
        }

        public override bool GetRootElementForElement(int pid, WindowsConfig winConf)
        {
            string methodName = className + ".GetRootElementForElement";
            logger.Entry(methodName);
            element = null;
            // As in the control-root cache, the class name of a Win32 dialog root is not compared.
            bool isRootOfDialog = winConf.fw_id?.Equals("Win32", StringComparison.OrdinalIgnoreCase) == true &&
                winConf.program_name?.Equals(ControlType.Window.Id.ToString()) == true;
            foreach (IUIAutomationElement window in TopLevelWindows(pid))
            {
                if (Same(window.CurrentAutomationId, winConf.a_id) && Same(window.CurrentName, winConf.name) &&
                    Same(window.CurrentLocalizedControlType, winConf.loc_ctrl_type) &&
                    window.CurrentControlType.ToString() == winConf.program_name &&
                    (isRootOfDialog || Same(window.CurrentClassName, winConf.c_name)))
                {
                    element = window;
                    FetchElementDetails();
                    return true;
                }
            }
            return false;
        }

        public override WindowsConfig GetRootWindowAndConfig(out ZALLATRAAutomationBase rootElement)
        {
            string methodName = className + ".GetRootWindowAndConfig";
            logger.Entry(methodName);
            ZRPAUIA3Automation root = FromElement(TopLevelWindowOf(element));
            rootElement = root;
            // Marks this element when its app has several top-level windows, so its config tells
            // the run to search all of them.
            IsMultiRootWindow();
            WindowsConfig config = root.elementDetails.WindowsConfigInstance(null, null);
            config.is_multi_root_win = elementDetails.is_multi_root_win;
            return config;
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
            string methodName = className + ".GetOkButtonFromDialog";
            logger.Entry(methodName);
            element = null;
            IUIAutomationElement dialog = ElementOf(parentElementBase);
            if (dialog != null)
            {
                // The default button of a dialog has the control id IDOK, 1.
                element = dialog.FindFirst(TreeScope.TreeScope_Children, Automation.CreatePropertyCondition(UIA_PropertyIds.UIA_AutomationIdPropertyId, "1"));
            }
        }

        public override bool IsEligibleForSelectItem()
        {
            int controlType = element.CurrentControlType;
            if (controlType == ControlType.List.Id || controlType == ControlType.ComboBox.Id)
            {
                return true;
            }
            if (controlType != ControlType.ListItem.Id)
            {
                return false;
            }
            IUIAutomationElement parent = Automation.ControlViewWalker.GetParentElement(element);
            return parent != null && (parent.CurrentControlType == ControlType.List.Id || parent.CurrentControlType == ControlType.ComboBox.Id);
        }

        public override void AccessTrackRootElement()
        {
            string methodName = className + ".AccessTrackRootElement";
            logger.Entry(methodName);
            element = TopLevelWindowOf(element);
            FetchElementDetails();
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
                // Called by the mouse tracker outside its try: without UI Automation (no COM, as
                // on Mono) this is logged and the tracker goes on.
                try
                {
                    focusChangedEventHandler = new FocusChangedEventHandler();
                    Automation.AddFocusChangedEventHandler(null, focusChangedEventHandler);
                }
                catch (Exception ex)
                {
                    logger.Exception(methodName, ex);
                    focusChangedEventHandler = null;
                }
            }
        }

        public override void RemoveFocusChangedEventHandler()
        {
            string methodName = className + ".RemoveFocusChangedEventHandler";
            logger.Entry(methodName);
            if (focusChangedEventHandler != null)
            {
                try
                {
                    Automation.RemoveFocusChangedEventHandler(focusChangedEventHandler);
                }
                catch (Exception ex)
                {
                    logger.Exception(methodName, ex);
                }
                focusChangedEventHandler = null;
            }
        }

        public override WindowsConfig GetRootWindowConfigForDialog()
        {
            string methodName = className + ".GetRootWindowConfigForDialog";
            logger.Entry(methodName);
            ZRPAUIA3Automation owner = FromElement(TopLevelWindowOf(element));
            string appPath;
            string appId = RPAUtils.GetAppIdOrPathByPid(owner.pid, out appPath);
            WindowsConfig config = owner.elementDetails.WindowsConfigInstance(appId, appPath);
            // The run finds the dialog's app among the running apps by its program name (the file
            // name without extension), so that name stands in for the window title.
            if (!string.IsNullOrEmpty(appPath))
            {
                config.name = Path.GetFileNameWithoutExtension(appPath);
            }
            return config;
        }
    }
}
