/*
 * Runs Windows UI Automation steps. It finds a configured control at run time and captures the
 * control the user clicked while configuring or recording. At run time FindConfiguredElement
 * stamps the start tick ht and copies the control's search fields into elementDetails. It then
 * resolves the control root through ctrlRootBase, which caches roots per app key in
 * rpaCommand.multiRootElementDict, and polls until the element appears or wait_for_el runs out.
 * During capture, CaptureElement calls PreConfig to take rpaCommand's last clicked element and
 * root, then settles the duplicate index. It then writes the control into confData (CONFIG) or
 * recordTaskData (record) along with the step's user data.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Automation;
using System.Windows.Forms;
using static ZALLATRA.Globals;
using static ZALLATRA.RPAUtils;

namespace ZALLATRA
{
    class UIAutomationTask : ZALLATRATask
    {
        /// <summary>
        /// PreConfig sets one of these two from rpaCommand.appIdOrAppPath: a value containing "!"
        /// goes to appId, any other to appPath.
        /// </summary>
        protected string appId;
        protected string appPath;
        protected string fileName;
        protected FileStream fileStream;
        /// <summary>
        /// Search fields for the control being looked up; FetchElementDetailsFromWindowsConfig
        /// fills them before FindConfiguredElement or GetTextElement searches.
        /// </summary>
        protected UIElementDetails elementDetails;
        /// <summary>
        /// Index among identical controls found by CheckIsDuplicateCtrl in record mode;
        /// FetchRecordTaskData writes it to ele_idx.
        /// </summary>
        protected int elementIndex;
        /// <summary>
        /// Path from the captured element up to rootEle, built by GetXPath without its last
        /// (control root) entry.
        /// </summary>
        private List<WindowsConfig> xPath;
        public SystemDialog systemDialog;
        /// <summary>
        /// Tick count at which FindConfiguredElement started; the ctrlRootBase retry loop and
        /// GetRootWindowForDialog measure wait_for_el from it, so it must be set before they run.
        /// </summary>
        protected uint ht;
        /// <summary>
        /// Root config of the current step, set either by the ctrlRootBase getter (from the run
        /// config) or by PreConfig (from the last capture); RemoveFromCtrlRootBase matches cached
        /// roots against this field.
        /// </summary>
        protected WindowsConfig rootWinConf;
        /// <summary>
        /// Placeholders only: PreConfig replaces autoBase with rpaCommand.lastAutEle and rootEle
        /// with rpaCommand.lastRootCtrlWin.
        /// </summary>
        protected ZALLATRAAutomationBase autoBase = new ZRPAUIA3Automation();
        protected ZALLATRAAutomationBase rootEle = new ZRPAUIA3Automation();
        private readonly string className = "UIAutomationTask";
        /// <summary>
        /// User data is read from the run config's win_user_data.
        /// </summary>
        public override IOutputUserData outputUserData { get { return runTaskData.rpa_config.win_user_data; } }

        /// <summary>
        /// Fails when configuredAppList is null, which happens when confData or its app_list is
        /// missing.
        /// </summary>
        public override void ValidateConfigServerContract()
        {
            var methodName = className + ".ValidateConfigServerContract";
            logger.Entry(methodName);
            if (configuredAppList == null) {
                throw new InvalidServerContractException("Invalid Server Contract");
            }
        }

        public override void ValidateRunServerContract()
        {
        }


        public override void ValidateRecordServerContract()
        {
        }

        /// <summary>
        /// A step on a child app (one an earlier openApp marked is_child_app) first finds the
        /// child's window and reports its process to that openApp's output variable.
        /// </summary>
        public override void PreRun()
        {
            PerformChildAppOpenProcess();
        }

        /// <summary>
        /// A run step needs a wait time and a control description, because FindConfiguredElement
        /// and the ctrlRootBase loop parse wait_for_el and read win_config.
        /// </summary>
        public void CommonServerContractValidation()
        {
            var methodName = className + ".CommonServerContractValidation";
            logger.Entry(methodName);
            if(ExtensionClass.IsNull(runTaskData.rpa_config?.c_user_data?.wait_for_el) ||
                ExtensionClass.IsNull(runTaskData.rpa_config.win_config)) {
                throw new InvalidServerContractException("Invalid Server Contract");
            }
        }

        /// <summary>
        /// App-level root cached in rpaCommand.rootElementDict, or null when the app has no entry
        /// there; the ctrlRootBase getter falls back to it when the step has no root_config.
        /// </summary>
        ZALLATRAAutomationBase appRootBase
        {
            get
            {
                ZALLATRAAutomationBase appRootElement = null;
                var window = runTaskData.rpa_config.win_config;

                // An empty app_id falls back to the path: with app_id "" and app_path set, the
                // lookup key is the path.
                string key = ExtensionClass.IsNullOrEmpty(window.app_id) ? window.app_path : window.app_id;

                if(key != null && rpaCommand.rootElementDict.ContainsKey(key))
                {
                    rpaCommand.rootElementDict.TryGetValue(key, out appRootElement);
                }
                return appRootElement;
            }
        }


        /// <summary>
        /// Removes the RootWinConfig from the ctrlRootbase if the control root is abandoned in config.
        /// </summary>
        /// <param name="ctrlRootWinConf"></param>
        public void RemoveFromCtrlRootBase(WindowsConfig ctrlRootWinConf)
        {
            var methodName = className + ".RemoveFromCtrlRootBase";
            logger.Entry(methodName);
            var key = ExtensionClass.IsNonNullNonEmpty(ctrlRootWinConf.app_id) ? ctrlRootWinConf.app_id : ctrlRootWinConf.app_path;

            List<ZALLATRAAutomationBase> ctrlRootBaseList;
            var res = rpaCommand.multiRootElementDict.TryGetValue(key, out ctrlRootBaseList);
            if(res)
            {
                for (int i = 0; i < ctrlRootBaseList.Count; i++)
                {
                    var ctrlBase = ctrlRootBaseList[i];
                    if(rootWinConf.a_id == ctrlBase.elementDetails.a_id
                        && rootWinConf.c_name == ctrlBase.elementDetails.c_name
                        && rootWinConf.loc_ctrl_type == ctrlBase.elementDetails.loc_ctrl_type
                        && rootWinConf.name == ctrlBase.elementDetails.name)
                    {
                        ctrlRootBaseList.Remove(ctrlBase);
                    }
                }
            }
        }

        //Always Highlight and RunConfig flows should not create elementBase here.
        public ZALLATRAAutomationBase ctrlRootBase
        {
            // A cached root for the app is returned when one matches root_config. Otherwise the
            // app's process id is looked up and a new root is built, retrying until wait_for_el
            // has passed since ht. A root that is found is appended to the app's list in
            // multiRootElementDict, so later steps with the same root reuse it.
            get
            {
                var methodName = className + ".ctrlRootBase";

                /** multiRootElementDict
                 * key => appId or appPath
                 * value => list of ctrlRootBase for same app
                 */
                rootWinConf = runTaskData.rpa_config.win_config.root_config;

                // Without a control root the step searches from the app root, which can be null.
                if (ExtensionClass.IsNull(rootWinConf))
                {
                    return this.appRootBase;
                }

                var window = runTaskData.rpa_config.win_config;
                ZALLATRAAutomationBase ctrlRootBase = null;
                List<ZALLATRAAutomationBase> ctrlRootBaseList;
                string key = null;

                //app id
                if (ExtensionClass.IsNonNullNonEmpty(window.app_id))
                {
                    // Under an app_id key a cached root must equal root_config in all four of
                    // a_id, c_name, loc_ctrl_type and name.
                    var res = rpaCommand.multiRootElementDict.TryGetValue(window.app_id, out ctrlRootBaseList);
                    if (res)
                    {
                        foreach (var ctrlRootBaseElement in ctrlRootBaseList)
                        {
                            if (rootWinConf.a_id == ctrlRootBaseElement.elementDetails.a_id
                                && rootWinConf.c_name == ctrlRootBaseElement.elementDetails.c_name
                                && rootWinConf.loc_ctrl_type == ctrlRootBaseElement.elementDetails.loc_ctrl_type
                                && rootWinConf.name == ctrlRootBaseElement.elementDetails.name)
                            {
                                return ctrlRootBaseElement;
                            }
                        }
                    }
                    // The key is set even when nothing was cached, so a newly built root is stored
                    // under it below.
                    key = window.app_id;
                }
                //app path
                else if (ExtensionClass.IsNonNullNonEmpty(window.app_path))
                {
                    var res = rpaCommand.multiRootElementDict.TryGetValue(window.app_path, out ctrlRootBaseList);
                    if (res)
                    {
                        // A Win32 root whose program_name is the Window control type id matches
                        // without comparing class names; for example, root_config with fw_id
                        // "win32" and that program_name matches a cached root whose c_name
                        // differs.
                        var isRootOfDialog = rootWinConf.fw_id?.Equals("Win32", StringComparison.OrdinalIgnoreCase) == true &&
                            rootWinConf.program_name?.Equals(ControlType.Window.Id.ToString()) == true;
                        foreach (var ctrlRootBaseElement in ctrlRootBaseList)
                        {
                            if (rootWinConf.a_id == ctrlRootBaseElement.elementDetails.a_id)
                            {
                                if(isRootOfDialog || rootWinConf.c_name == ctrlRootBaseElement.elementDetails.c_name)
                                {
                                    if (rootWinConf.loc_ctrl_type == ctrlRootBaseElement.elementDetails.loc_ctrl_type
                                        && rootWinConf.name == ctrlRootBaseElement.elementDetails.name)
                                    {
                                        return ctrlRootBaseElement;
                                    }
                                }
                            }
                        }
                    }
                    key = window.app_path;
                }

                // if execution reached here than ctrlRootBase is null.
                if(ctrlRootBase == null)
                {
                    // When both app_id and app_path are empty, key stays null for this lookup; a
                    // result of -1 means the app is not in the running-app dictionary and the step
                    // fails at once.
                    int processId;
                    this.zallatraAutomation.GetProcessIdFromRunningAppDict(key, out processId);

                    if(processId == -1)
                    {
                        logger.Error(methodName, "Unable to find app root element for app path or id : " + key);
                        throw new ElementNotAvailableException();
                    }

                    // Each pass builds a fresh element; only a COM exception pauses 200 ms, while
                    // an attempt that finds nothing retries at once.
                    uint innerStartTime = NativeUtils.GetTickCount();
                    while(ExtensionClass.IsTimeDiffNotGreaterThan(this.ht, uint.Parse(this.runTaskData.rpa_config.c_user_data.wait_for_el)))
                    {
                        try
                        {
                            ctrlRootBase = new ZRPAUIA3Automation();
                            innerStartTime = NativeUtils.GetTickCount();
                            ctrlRootBase.GetRootElementForElement(processId, rootWinConf);
                            ctrlRootBase.FetchElementDetails();
                            logger.Info(methodName, $"GetRootElementForElement time diff: {NativeUtils.GetTickCount() - innerStartTime} startTime diff: {NativeUtils.GetTickCount() - ht}");

                            /*only form and keep if we have correct controlroot element*/
                            if (ctrlRootBase.IsElementAvailable() || ctrlRootBase.IsElementAvailableInArray())
                            {
                                // An unavailable root is never cached; a found root is appended to
                                // the app's existing list or starts a new one.
                                if (rpaCommand.multiRootElementDict.ContainsKey(key))
                                {
                                    rpaCommand.multiRootElementDict[key].Add(ctrlRootBase);
                                    var tempList = rpaCommand.multiRootElementDict[key];
                                    logger.Info(methodName, $"key: {key} rpaCommand.multiRootElementDict.Count :{rpaCommand.multiRootElementDict.Count} List Count:{tempList.Count}");
                                }
                                else
                                {
                                    ctrlRootBaseList = new List<ZALLATRAAutomationBase>();
                                    rpaCommand.multiRootElementDict.Add(key, ctrlRootBaseList);
                                    ctrlRootBaseList.Add(ctrlRootBase);
                                    logger.Info(methodName, $"key: {key} rpaCommand.multiRootElementDict.Count :{rpaCommand.multiRootElementDict.Count}");
                                }
                                break;
                            }
                        }
                        catch(COMException com)
                        {
                            logger.Info(methodName, $"GetRootElementForElement time diff: {NativeUtils.GetTickCount() - innerStartTime} startTime diff: {NativeUtils.GetTickCount() - ht}");
                            logger.Exception(methodName, com);
                            Thread.Sleep(200);
                        }
                    } 
                }
                // If the wait ends first, the last unavailable attempt is returned uncached, or
                // null when the loop never ran.
                return ctrlRootBase;
            }
        }

        /// <summary>
        /// Null unless confData and its app_list are both present.
        /// </summary>
        public override List<AppDetails> configuredAppList
        {
            get
            {
                if (!ExtensionClass.IsNull(confData) && !ExtensionClass.IsNull(confData.app_list)) {
                    return confData.app_list;
                }
                return null;
            }
        }

#region Config

        /// <summary>
        /// Aborting a config completes the command with userCancelledOperation.
        /// </summary>
        public override void AbortConfigOperation()
        {
            var methodName = className + ".AbortConfigOperation";
            logger.Entry(methodName);
            SendUserCancelledError();
        }

        /// <summary>
        /// Returning false ends the capture before anything is written. On success autoBase,
        /// rootEle and rootWinConf hold the clicked element and its control root, and in CONFIG
        /// mode confData.win_config is already built.
        /// </summary>
        public bool PreConfig(int x, int y)
        {
            var methodName = className + ".PreConfig";
            logger.Entry(methodName);
            //configures the app.
            string appIdOrPath = rpaCommand.appIdOrAppPath;
            // No app under the click means there is nothing to capture.
            if (appIdOrPath == null)
            {
                return false;
            }

            if (appIdOrPath.Contains("!"))
            {
                appId = appIdOrPath;
            }
            else
            {
                appPath = appIdOrPath;
            }

            // Clicks on BrataTor.exe are not configured or recorded.
            if(appIdOrPath.Contains("BrataTor.exe"))
                return false;

            if (rpaCommand.operation == "CONFIG")
            {
                autoBase = rpaCommand.lastAutEle;

                // The call takes autoBase by ref and so may replace it; a refusal ends the
                // capture.
                if(!rpaCommand.IsAutobaseHighlightAllowedForCurrentConfig(ref autoBase))
                {
                    return false;
                }

                autoBase.SaveElementImageWithInRect();
            }
            else
            {
                // The first click in an app not yet recorded adds an openApp step for the same
                // point, given the current order, so it precedes this step. Failing to record it,
                // or an exception, ends the capture.
                if (!rpaCommand.IsAppInRecordedAppList(appIdOrPath))
                {
                    try
                    {
                        object outputData = null;
                        Point point = new Point(x, y);
                        var openAppTask = rpaCommand.CreateClassInstance(rpaCommand.recordData, "openApp", this.message);
                        bool doOpenAppTask = openAppTask.Record(ref outputData, point);
                        if (doOpenAppTask)
                        {
                            rpaCommand.tasks.Add(openAppTask);
                            openAppTask.recordTaskData.order = rpaCommand.order;
                            openAppTask.recordTaskData.type = "openApp";
                            rpaCommand.order++;
                        } else
                        {
                            logger.Info(methodName, "Unable to record Open app task before recording the corresponding task.");
                            return false;
                        }
                    }
                    catch(Exception e)
                    {
                        logger.Info(methodName, "Exception occurred while recording Open app task before recording the corresponding task.");
                        logger.Exception(methodName, e);
                        return false;
                    }
                }

                // The counter rises first, so the image name uses the new value: counter 3 becomes
                // 4 and the file is "file4.jpeg".
                rpaCommand.counter++;
                this.data = new RecordTaskData();
                autoBase = rpaCommand.lastAutEle;
                var recRect = autoBase.boundingRectangle;
                strFile = "file" + rpaCommand.counter + ".jpeg";
                fileName = RPAUtils.SaveRecElementImage(recRect, rpaCommand.batchFolderName, strFile);
            }

            // The root config of the last capture is tagged with this step's app id and path,
            // overwriting what it held.
            rootWinConf = rpaCommand.lastRootWinConf;
            rootEle = rpaCommand.lastRootCtrlWin;
            rootWinConf.app_id = appId;
            rootWinConf.app_path = appPath;

            // In CONFIG mode confData.win_config must exist before CaptureElement calls
            // CheckIsDuplicateCtrl, which writes ele_idx into it.
            if(rpaCommand.operation == "CONFIG")
                FetchConfData();
            return true;
        }

        /// <summary>
        /// The base type captures nothing; ElementStepTask overrides this and Record.
        /// </summary>
        public override bool Config(ref dynamic confOut, dynamic confIn = null)
        {
            var methodName = className + ".Config";
            logger.Entry(methodName);
            return false;
        }

#endregion

        public override bool Record(ref dynamic recOut, dynamic recIn = null)
        {
            return false;
        }

        /// <summary>
        /// The process comes forward only when the app is found in the running-app dictionary and
        /// has not exited.
        /// </summary>
        public void BringTheAppToFront()
        {
            var methodName = className + ".BringTheAppToFront";
            logger.Entry(methodName);
            var window = runTaskData.rpa_config.win_config;
            string key = ExtensionClass.IsNullOrEmpty(window.app_id) ? window.app_path : window.app_id;
            AppInfo appInfo;
            bool res = zallatraAutomation.GetProcessInfoFromRunningAppDict(new AppDetails() { appIdOrAppPath = key }, out appInfo);

            if(res == true && !appInfo.process.HasExited)
            {
                rpaCommand.SetAppToForeGroundApp(appInfo.process);
            }

        }

#region Run

        public override void Run()
        {
            
        }


        /// <summary>
        /// Default hook: highlighting is allowed for every element.
        /// </summary>
        public virtual bool IsHighlightAllowedInConfig(ZALLATRAAutomationBase automationBase)
        {
            return true;
        }
        /// <summary>
        /// Default hook: the element under the point is used as given.
        /// </summary>
        public virtual ZALLATRAAutomationBase GetRightAutomationBase (int X, int Y, ZALLATRAAutomationBase automation)
        {
            return automation;
        }

        /// <summary>
        /// The step's control (win_config) under its control root, searched every 200 ms until
        /// wait_for_el from now (ht) (through every top-level window of a multi-root app); the root
        /// comes to the front once it is found. Unavailable when not found in time.
        /// </summary>
        protected ZALLATRAAutomationBase FindConfiguredElement(bool mustExist = true)
        {
            var methodName = className + ".FindConfiguredElement";
            logger.Entry(methodName);
            // ht is stamped before ctrlRootBase is read, because the root lookup's retry loop
            // measures its wait from it.
            ht = NativeUtils.GetTickCount();
            WindowsConfig window = runTaskData.rpa_config.win_config;
            // Search fields must be filled before the first search below.
            FetchElementDetailsFromWindowsConfig(window);
            // The root is resolved once per call; this can throw ElementNotAvailableException when
            // the app is not running.
            ZALLATRAAutomationBase ctrlRootHolder = ctrlRootBase;
            ZALLATRAAutomationBase element = new ZRPAUIA3Automation();
            uint waitForEl = uint.Parse(runTaskData.rpa_config.c_user_data.wait_for_el);
            while (!element.IsElementAvailable() && ExtensionClass.IsTimeDiffNotGreaterThan(ht, waitForEl))
            {
                if (window.is_multi_root_win)
                {
                    element = zallatraAutomation.GetElementFromMultiRootWindow(ctrlRootHolder, elementDetails, waitForEl, ht);
                }
                else
                {
                    // ele_idx selects which of several controls matching id, type and name is
                    // taken.
                    element.GetElement(ctrlRootHolder, elementDetails, ZALLATRA_And_Condition.ID_TYPE_NAME, window.ele_idx);
                }
                if (!element.IsElementAvailable())
                {
                    Thread.Sleep(200);
                }
            }
            if (element.IsElementAvailable() && ctrlRootHolder != null)
            {
                // Passing root_config makes BringCtrlRootWindowFront skip menu-item roots and lets
                // it rebuild a stale cached root.
                BringCtrlRootWindowFront(ctrlRootHolder, window.root_config);
            }
            // With mustExist false the caller gets a possibly unavailable element to test itself.
            if (mustExist)
            {
                CheckElementValidation(element, runTaskData.type);
            }
            return element;
        }

        /// <summary>
        /// A clicked label stands for the control it belongs to (its parent of this type).
        /// </summary>
        protected ZALLATRAAutomationBase LabelOwner(ZALLATRAAutomationBase automation, ControlType ownerType)
        {
            // Uses the parent stored with the last capture rather than searching the tree.
            if (IsControlType(automation, ControlType.Text) && IsControlType(rpaCommand.lastParentAutEle, ownerType))
            {
                return rpaCommand.lastParentAutEle;
            }
            return automation;
        }

        /// <summary>
        /// Config and Record of a step on the clicked control (confIn or recIn, the point): the
        /// element PreConfig took, its index among same controls, the step's own user data from
        /// fill, then the config answer or the record step.
        /// </summary>
        protected bool CaptureElement(object point, Action<UserData> fill)
        {
            var methodName = className + ".CaptureElement";
            logger.Entry(methodName);
            if (point == null)
            {
                return false;
            }
            // The point must be a boxed Point; any other type throws InvalidCastException.
            Point pt = (Point)point;
            if (!PreConfig(pt.X, pt.Y))
            {
                return false;
            }
            // Runs after PreConfig, which in CONFIG mode has already built confData.win_config.
            CheckIsDuplicateCtrl();
            UserData userData = new UserData();
            // A null fill leaves the user data empty.
            fill?.Invoke(userData);
            if (rpaCommand.operation == "CONFIG")
            {
                confData.win_user_data = userData;
                PostConfig();
            }
            else
            {
                // Called after CheckIsDuplicateCtrl so elementIndex is current when written to
                // ele_idx.
                FetchRecordTaskData();
                recordTaskData.win_user_data = userData;
            }
            return true;
        }

        /// <summary>
        /// Whether the element is of one of these control types (program_name holds the id).
        /// </summary>
        protected static bool IsControlType(ZALLATRAAutomationBase automationBase, params ControlType[] controlTypes)
        {
            int controlType;
            // program_name holds the numeric control type id as text; null or non-numeric text
            // gives false instead of throwing.
            return int.TryParse(automationBase?.elementDetails?.program_name, out controlType) && controlTypes.Any(type => type.Id == controlType);
        }

        /// <summary>
        /// Builds the control's config from autoBase with the app id and path, attaching the root
        /// config; in CONFIG mode CheckIsDuplicateCtrl can later overwrite the ele_idx set here.
        /// </summary>
        public void FetchConfData()
        {
            var methodName = className + ".FetchConfData";
            logger.Entry(methodName);
            this.confData.win_config = autoBase.elementDetails.WindowsConfigInstance(appId, appPath);
            this.confData.win_config.root_config = rootWinConf;
            this.confData.win_config.ele_idx = elementIndex;
        }

        /// <summary>
        /// Record counterpart of FetchConfData, writing into recordTaskData.
        /// </summary>
        public void FetchRecordTaskData()
        {
            var methodName = className + ".FetchRecordTaskData";
            logger.Entry(methodName);
            this.recordTaskData.win_config = autoBase.elementDetails.WindowsConfigInstance(appId, appPath);
            this.recordTaskData.win_config.root_config = rootWinConf;
            this.recordTaskData.win_config.ele_idx = elementIndex;
        }

        /// <summary>
        /// One try under the given root comes first. Each further pass re-resolves the root through
        /// ctrlRootBase and tries the Chrome-specific condition for Chrome elements, then the NULL
        /// condition. The 200 ms sleep still runs once after a find, before the loop ends.
        /// </summary>
        public ZALLATRAAutomationBase GetTextElement(ZALLATRAAutomationBase appRootElement, uint startTime)
        {
            var methodName = className + ".GetTextElement";
            logger.Entry(methodName);
            ZALLATRAAutomationBase textElement = new ZRPAUIA3Automation();
            textElement.GetElement(appRootElement, elementDetails, ZALLATRA_And_Condition.ID_TYPE_NAME, runTaskData.rpa_config.win_config.ele_idx);

            while (!textElement.IsElementAvailable() && ExtensionClass.IsTimeDiffNotGreaterThan(startTime, uint.Parse(runTaskData.rpa_config.c_user_data.wait_for_el)))
            {
                if (!textElement.IsElementAvailable())
                {
                    appRootElement = this.ctrlRootBase;
                }

                if (elementDetails.fw_id?.Equals("Chrome") == true)
                {
                    textElement.GetElement(appRootElement, elementDetails, ZALLATRA_And_Condition.FW_NAME_TYPE, runTaskData.rpa_config.win_config.ele_idx);
                }

                if (!textElement.IsElementAvailable())
                {
                    textElement.GetElement(appRootElement, elementDetails, ZALLATRA_And_Condition.NULL, runTaskData.rpa_config.win_config.ele_idx);
                }

                if (textElement.IsElementAvailable())
                {
                    BringCtrlRootWindowFront(appRootElement);
                }
                Thread.Sleep(200);
            }
            return textElement;
        }

        /// <summary>
        /// Both loops share startTime, so finding the toolbar and finding the edit together fit
        /// inside one wait_for_el. The path is typed with its variables replaced and confirmed with
        /// Enter. Not finding either control in time throws ElementNotAvailableException.
        /// </summary>
        public void SetPath(string path, ZALLATRAAutomationBase saveDlg, uint startTime)
        {
		    var methodName = className + ".SetPath";
            logger.Entry(methodName);
            UIElementDetails toolBarDetails = new UIElementDetails();
            toolBarDetails.c_name = "ToolbarWindow32";
            toolBarDetails.program_name = ControlType.ToolBar.Id.ToString();
            toolBarDetails.a_id = "1001";
            ZALLATRAAutomationBase toolBar = new ZRPAUIA3Automation();
            while (ExtensionClass.IsTimeDiffNotGreaterThan(startTime, uint.Parse(runTaskData.rpa_config.c_user_data.wait_for_el)))
            {
                toolBar.GetElement(saveDlg, toolBarDetails, ZALLATRA_And_Condition.ID_TYPE_CLASSNAME, runTaskData.rpa_config.win_config.ele_idx);
                if (toolBar.IsElementAvailable()) {
                    break;
                }
                Thread.Sleep(200);
            }
            bool pathSet = false;

            if (toolBar.IsElementAvailable())
            {
                // Clicks 15 px right and 10 px below the toolbar's top-left corner.
                NativeUtils.SetCursorPos(toolBar.GetBoundingRectangle().X + 15, toolBar.GetBoundingRectangle().Y + 10);
                // left button down and up
                NativeUtils.mouse_event(0x0002 | 0x0004, 0, 0, 0, 0);
                // The same details object is reused, so c_name stays "ToolbarWindow32" while the
                // search uses ID_TYPE.
                toolBarDetails.program_name = ControlType.Edit.Id.ToString();
                toolBarDetails.a_id = "41477";
                ZALLATRAAutomationBase newPathEdit = new ZRPAUIA3Automation();
                while (ExtensionClass.IsTimeDiffNotGreaterThan(startTime, uint.Parse(runTaskData.rpa_config.c_user_data.wait_for_el)))
                {
                    newPathEdit.GetElement(saveDlg, toolBarDetails, ZALLATRA_And_Condition.ID_TYPE, runTaskData.rpa_config.win_config.ele_idx);
                    if (newPathEdit.IsElementAvailable())
                    {
                        newPathEdit.SetTextInElement(rpaCommand.ReplaceText(path, 1));
                        pathSet = true;
                        SendKeys.SendWait("{ENTER}");
                        break;
                    }
                    Thread.Sleep(200);
                }
            }
            if (!pathSet) {
                throw new ElementNotAvailableException("Path Element is not available");
            }
        }

        /// <summary>
        /// Replaces variables in the path and name in place; only the directory must exist, and the
        /// file name is not checked.
        /// </summary>
        public void ProcessFileNameAndFilePath()
        {
            var methodName = className + ".ProcessFileNameAndFilePath";
            logger.Entry(methodName);
            runTaskData.rpa_config.win_user_data.f_path = rpaCommand.ReplaceText(runTaskData.rpa_config.win_user_data.f_path, 1);
            runTaskData.rpa_config.win_user_data.f_name = rpaCommand.ReplaceText(runTaskData.rpa_config.win_user_data.f_name, 1);

            if (!Directory.Exists(runTaskData.rpa_config.win_user_data.f_path))
            {
                logger.Error(methodName, "Path provided by the user is Invalid");
                throw new InvalidFileOrFolderException("Path provided by the user is Invalid");
            }
        }

        /// <summary>
        /// The local rootWinConf hides the field of the same name. A root named in config is looked
        /// for among running apps, waiting from ht; when it has no name, or no app or root is
        /// found, the call falls back to GetRootElement.
        /// </summary>
        public ZALLATRAAutomationBase GetRootWindowForDialog()
        {
            var methodName = className + ".GetRootWindowForDialog";
            logger.Entry(methodName);
            ZALLATRAAutomationBase ctrlBase = new ZRPAUIA3Automation();
            WindowsConfig rootWinConf = runTaskData.rpa_config.win_config.root_config;
            if (!string.IsNullOrEmpty(rootWinConf?.name))
            {
                string key;
                var process = zallatraAutomation.GetProcessFromRunningAppDictUsingAppName(rootWinConf.name, out key);
                if (process != null)
                {
                    ctrlBase.GetAppRootElement(process.Id, null, this.ht, uint.Parse(runTaskData.rpa_config.c_user_data.wait_for_el), key);
                    if(ctrlBase.IsElementAvailable()) return ctrlBase;
                }
            }
            return ctrlBase.GetRootElement();
        }

        /// <summary>
        /// If rpaType is null and the element is unavailable, ToLower throws NullReferenceException
        /// before the intended exception.
        /// </summary>
        public void CheckElementValidation(ZALLATRAAutomationBase automationBase, string rpaType)
        {
            if (!automationBase.IsElementAvailable())
            {
                throw new ElementNotAvailableException("Element not captured for the task "+rpaType.ToLower());
            }
        }

        /// <summary>
        /// Replaces elementDetails with a new object holding six fields of the config; ele_idx is
        /// not copied and is passed to the searches separately.
        /// </summary>
        public void FetchElementDetailsFromWindowsConfig(WindowsConfig winConf)
        {
            var methodName = className + ".FetchElementDetailsFromWindowsConfig";
            logger.Entry(methodName);
            elementDetails = new UIElementDetails();
            elementDetails.a_id = winConf.a_id;
            elementDetails.c_name = winConf.c_name;
            elementDetails.loc_ctrl_type = winConf.loc_ctrl_type;
            elementDetails.name = winConf.name;
            elementDetails.program_name = winConf.program_name;
            elementDetails.fw_id = winConf.fw_id;
        }

        /// <summary>
        /// Needs confData.win_config, which FetchConfData builds; an empty path from GetElementPath
        /// makes RemoveAt(-1) throw ArgumentOutOfRangeException.
        /// </summary>
        public void GetXPath()
        {
            string methodName = className + ".GetXPath";
            logger.Entry(methodName);
            if (autoBase?.IsElementAvailable() == true)
            {
                xPath = autoBase.GetElementPath(rootEle);
                xPath.RemoveAt(xPath.Count - 1); //remove control root object
                confData.win_config.x_path = xPath;
            }
        }

        /// <summary>
        /// The index is counted within rpaCommand.lastRootCtrlWin. CONFIG writes it straight into
        /// confData, while record keeps it for FetchRecordTaskData. When the control is not a
        /// duplicate, neither value changes.
        /// </summary>
        public void CheckIsDuplicateCtrl()
        {
            string methodName = className + ".CheckIsDuplicateCtrl";
            logger.Entry(methodName);
            int index = 0;
            if(autoBase.IsDuplicateCtrl(rpaCommand.lastRootCtrlWin, out index))
            {
                if(rpaCommand.operation == "CONFIG")
                {
                    confData.win_config.ele_idx = index;
                }
                else
                {
                    elementIndex = index;
                }
            }
        }

        /// <summary>
        ///  check if autobase is other than app control eg, file dialog and print dialoge so that it can be configured on first click
        /// </summary>
        public bool IsAutoBaseFromSystemDialog(ZALLATRAAutomationBase automationBase)
        {
            if (automationBase.IsOpenFileDialog() || automationBase.IsSaveFileDialog())
            {
                 return true;
            }
            return false;
        }

        /// <summary>
        /// method to check wheather the given app id or path is in the list of configured apps or not
        /// </summary>
        /// <param name="app"></param>
        /// <returns></returns>
        public bool IsAppInConfiguredAppList(string app)
        {
            var appList = this.configuredAppList;
            if(appList != null)
            {
                foreach(AppDetails app1 in appList)
                {
                    if (app1.appIdOrAppPath == app)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Retries with no pause until the button is found or wait_for_el has passed since
        /// startTime, always taking index 0; the elementDetails parameter hides the field.
        /// </summary>
        public ZALLATRAAutomationBase GetButtonInDialogBox(ZALLATRAAutomationBase dialogBox, uint startTime, uint w_for_ele, UIElementDetails elementDetails)
        {
            var methodName = className + ".GetButtonInDialogBox";
            logger.Entry(methodName);
            ZALLATRAAutomationBase button = new ZRPAUIA3Automation();
            while (ExtensionClass.IsTimeDiffNotGreaterThan(startTime, uint.Parse(runTaskData.rpa_config.c_user_data.wait_for_el)) && !button.IsElementAvailable())
            {
                button.GetElement(dialogBox, elementDetails, ZALLATRA_And_Condition.ID_TYPE_CLASSNAME, 0);
                button.FetchElementDetails();
            }
            return button;
        }

        /// <summary>
        /// Status is set to completed for every outcome. A confirmed dialog sends a ConfigResponse
        /// carrying only the chosen path; app_list is nulled so NullValueHandling.Ignore leaves it
        /// out. Cancel and timeout complete with their error codes.
        /// </summary>
        public void HandleFileDialog(SysDialogResult state, string selectedPath)
        {
            string methodName = className + ".HandleFileDialog";
            logger.Entry(methodName);
            rpaCommand.status = RunCommandStatus.completed;
            switch (state)
            {
                case SysDialogResult.confirmed:
                    confData.app_list = null;
                    confData.ret_obj.ret_value = new RPAConfig()
                    {
                        win_user_data = new UserData
                        {
                            f_path = selectedPath
                        }
                    };
                    var response = new ConfigResponse();
                    response.opr = message.msg.opr;
                    response.data = this.confData;
                    string output = RPAUtils.Serialize(response, Newtonsoft.Json.NullValueHandling.Ignore, Newtonsoft.Json.DefaultValueHandling.Ignore);
                    zallatraAutomation.SendJsonDataToServer(output);
                    rpaCommand.CompleteCommand(ErrorCode.none);
                    break;
                case SysDialogResult.cancelled:
                    rpaCommand.CompleteCommand(ErrorCode.userCancelledOperation, ErrorConstants.GetErrorMsg(ErrorCode.userCancelledOperation));
                    break;
                case SysDialogResult.timedOut:
                    rpaCommand.CompleteCommand(ErrorCode.operationTimeout, ErrorConstants.GetErrorMsg(ErrorCode.operationTimeout));
                    break;
            }
        }

        public void BringCtrlRootWindowFront(ZALLATRAAutomationBase ctrlRootBase, WindowsConfig conf = null)
        {
            var methodName = className + ".BringCtrlRootWindowFront";
            // int.Parse throws on a non-numeric program_name; a menu-item root is never brought
            // forward.
            if (conf != null && int.Parse(conf.program_name) == ControlType.MenuItem.Id)
            {
                return; 
            }

            try
            {
                IntPtr windowId = ctrlRootBase.GetNativeWindowHandle();
                if (windowId != IntPtr.Zero)
                {
                    NativeUtils.SetForegroundWindow(windowId);
                }
            }
            catch(COMException ce)
            {
                logger.Exception(methodName, ce);
                if(conf != null)
                {
                    //A System.Runtime.InteropServices.COMException can be thrown if an error is returned when an element from the cached element tree is referenced. 
                    RemoveFromCtrlRootBase(conf);
                    // this.ctrlRootBase reads the property, not the parameter, so a new root is
                    // built and tried; each further COM error repeats this removal and retry.
                    // Without conf the error is only logged.
                    BringCtrlRootWindowFront(this.ctrlRootBase, conf);
                }
            }
        }

        public void SendUserCancelledError()
        {
            string methodName = className + ".SendUserCancelledError";
            logger.Entry(methodName);
            // Completes the command with userCancelledOperation and a fixed message.
            rpaCommand.CompleteCommand(ErrorCode.userCancelledOperation, "Operation cancelled by the User");
        }

#endregion

    }

    /// <summary>
    /// A step on the control the user clicks: its config answer and its recorded step are that
    /// control (CaptureElement) with the step's own user data (FillUserData).
    /// </summary>
    class ElementStepTask : UIAutomationTask
    {
        /// <summary>
        /// Config and Record both go through CaptureElement; only which argument holds the point
        /// differs.
        /// </summary>
        public override bool Config(ref object confOut, object confIn = null)
        {
            logger.Entry(GetType().Name + ".Config");
            return CaptureElement(confIn, FillUserData);
        }

        public override bool Record(ref object recOut, object recIn = null)
        {
            logger.Entry(GetType().Name + ".Record");
            return CaptureElement(recIn, FillUserData);
        }

        /// <summary>
        /// What the config answer or the recorded step (rpaCommand.operation) carries besides the
        /// control.
        /// </summary>
        protected virtual void FillUserData(UserData userData)
        {
        }
    }
}
