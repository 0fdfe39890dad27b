/*
 * Holds string constants that name the action types a task can carry, the agent's connection and
 * credential settings, mouse click codes, and a description of a Windows UI element. RPA_Events
 * values are compared against task types, as DataConverter does with webTypeInto. UIElementDetails
 * numbers each instance from a shared static counter. It can build a WindowsConfig from its own
 * locator fields and compare itself with another element field by field.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

#nullable enable

namespace ZALLATRA
{
    #region Operation

    /// <summary>
    /// The values are the wire names of task actions, and some differ from the constant names:
    /// click is "onClick" and webExtractTableData is "webExtractTabularData". Match on the value,
    /// not the name.
    /// </summary>
    public class RPA_Events
    {
        public const string openApp = "openApp";
        public const string click = "onClick";
        public const string settext = "setText";
        public const string gettext = "getText";
        public const string saveDialog = "saveFile";
        public const string openFile = "openFile";
        public const string workFlow = "workFlow";
        public const string check = "setCheckbox";
        public const string getCheckbox = "getCheckboxState";
        public const string record = "record";
        public const string sendHotKeys = "hotKeys";
        public const string selectRadioButton = "selectRadioButton";
        public const string getRadioButton = "getRadioButtonState";
        public const string getSelectedRadioButtonValue = "getSelectedRadioButton";
        public const string selectItem = "selectItem";
        public const string typeInto = "typeInto";
        public const string checkExists = "checkExists";
        public const string closeApp = "closeApp";
        public const string winHover = "winHover";
        public const string openURL = "openURL";
        public const string webSetText = "webSetText";
        public const string webGetText = "webGetText";
        public const string webClick = "webClick";
        public const string webScroll = "webScroll";
        public const string webSendHotKeys = "webSendHotKeys";
        public const string closeBrowser = "closeBrowser";
        public const string selectdate = "selectDate";
        public const string getDate = "getDate";
        public const string webSwitchTo = "webSwitchTo";
        public const string refresh = "refresh";
        public const string goForward = "goForward";
        public const string goBack = "goBack";
        public const string webSelectItem = "webSelectItem";
        public const string webSetCheckbox = "webSetCheckbox";
        public const string webGetCheckboxState = "webGetCheckboxState";
        public const string webSetRadioButton = "webSetRadioButton";
        public const string hover = "hover";
        public const string webTypeInto = "webTypeInto";
        public const string webCheckExists = "webCheckExists";
        public const string webExtractTableData = "webExtractTabularData";
        public const string webGetElementSelector = "webGetElementSelector";
        public const string openExcel = "openExcel";
        public const string readExcel = "readExcel";
        public const string saveExcel = "saveExcel";
        public const string writeExcel = "writeExcel";
        public const string deleteExcel = "deleteExcel";
        public const string switchSheet = "switchSheet";
        public const string addWorksheet = "addWorksheet";
        public const string closeExcel = "closeExcel";
        public const string getAllWorksheets = "getAllWorksheets";
        public const string firstFreeRowColumn = "firstFreeRowColumn";
        public const string runMacro = "runMacro";
        public const string filterExcel = "filterExcel";
        public const string addRowColumn = "addRowColumn";
        public const string findReplace = "findReplaceExcel";
        public const string formatExcel = "formatExcel";
        public const string autofillRange = "autoFill";
        public const string browse = "browse";
        public const string getFileFolder = "getFileFolder";
        public const string filesCreateFolder = "filesCreateFolder";
        public const string filesCopyMove = "filesCopyMove";
        public const string filesCheckExists = "filesCheckExists";
        public const string filesDelete = "filesDelete";
        public const string filesRename = "filesRename";
        public const string filesUnzip = "filesUnzip";
        public const string filesZip = "filesZip";
        public const string pdfTextExists = "checkExistsPDF";
        public const string pdfExtractText = "extractTextPDF";
        public const string pdfFormFiller = "formFillerPDF";
        public const string ocrTextExists = "checkExistsOCR";
        public const string ocrGetText = "extractTextOCR";
        public const string ocrMoveMouseToText = "MouseMoveToTextOCR";
        public const string extractTextAI = "extractTextAI";
    }

    /// <summary>
    /// Plain public fields rather than properties; Newtonsoft serializes public fields too, so
    /// these map to JSON keys by their names.
    /// </summary>
    public class RPA_Config
    {
        public string? agentId;
        public string? prd;
        public string? encapiKey;
        public string? https_url;
        public string? dms_url;
        public bool proxyConfigured;
        public string? proxyServer;
        public string? proxyUsername;
        public string? proxyPassword;
        public string? proxyPort;
        public string? refreshToken;
        public string? accountsUrl;
        public string? clientId;
        public string? clientSecret;
        public string? zsoid;
        public string? accessToken;
        public string? generatedTime;
        public string? deviceId;
        public string? agentKey;
        public string? zuid;
        public string? keyMask;

        public string? dev;
        public string? nativeDll;
    }
    #endregion

    #region RPA Mouse Click
    public class RPA_Mouse_Click
    {
        public string? click_type;
        public string? button_Type;
    }
    /// <summary>
    /// Click and button codes are digit strings rather than enums, so they are compared against the
    /// RPA_Mouse_Click fields with string equality.
    /// </summary>
    public class RPA_Mouse_Click_Type
    {
        public const string singleClick = "0";
        public const string doubleClick = "1";
        public const string upClick = "2";
        public const string downClick = "3";
    }
    public class RPA_Mouse_Button_Type
    {
        public const string leftButton = "0";
        public const string rightButton = "1";
        public const string middleButton = "2";
    }
    #endregion

    public class UIElementDetails
    {
        public string? fw_id;
        public string? a_id;
        public string? name;
        public string? loc_ctrl_type;
        public string? program_name;
        public bool is_multi_root_win;
        public string? app_id;
        public string? app_path;
        public string? c_name;
        public bool is_multi_line;

        /// <summary>
        /// Shared across all instances and incremented in the constructor, so each new object gets
        /// the next number: the first gets 1, the second 2.
        /// </summary>
        private static int count ;
        /// <summary>
        /// Holds this sequence number; it is not an override of GetHashCode, and Equals does not
        /// compare it.
        /// </summary>
        public int hashCode ;

        /// <summary>
        /// Multi-line text for logs listing eight locator fields; is_multi_root_win, is_multi_line
        /// and hashCode are not included.
        /// </summary>
        public string Description()
        {
            return string.Format("### \n Framework Id - {0} \n Automation Id - {1} \n Name - {2} \n Localized Ctrl Type - {3} \n Programmatic Name - {4} \n App Id - {5} \n App Path - {6} \n Class Name - {7} \n ###",
                this.fw_id, this.a_id, this.name, this.loc_ctrl_type, this.program_name, this.app_id, this.app_path, this.c_name);
        }

        public UIElementDetails()
        {
            UIElementDetails.count++;
            this.hashCode = UIElementDetails.count;
        }

        /// <summary>
        /// app_id and app_path come from the arguments rather than this object's fields, so the
        /// caller decides which application the returned WindowsConfig targets. Every other locator
        /// field is copied over.
        /// </summary>
        public WindowsConfig WindowsConfigInstance(string appId, string appPath)
        {
            return new WindowsConfig()
            {
                app_id = appId,
                app_path = appPath,
                a_id = this.a_id,
                c_name = this.c_name,
                fw_id = this.fw_id,
                is_multi_line = this.is_multi_line,
                is_multi_root_win = this.is_multi_root_win,
                loc_ctrl_type = this.loc_ctrl_type,
                name = this.name,
                program_name = this.program_name,
            };
        }

        /// <summary>
        /// Two elements match when all eight string locator fields are equal by ordinal comparison,
        /// with two nulls counting as equal. The two bool flags and hashCode are not compared, so
        /// instances with different sequence numbers can still match.
        /// </summary>
        public bool Equals(UIElementDetails incomming)
        {
            string methodName = "UIElementDetails.Equals";
            RPALogger.GetLogger().Entry(methodName);

            bool isMatch = String.Equals(this.fw_id, incomming.fw_id) &&
                String.Equals(this.name, incomming.name) &&
                String.Equals(this.program_name, incomming.program_name) &&
                String.Equals(this.app_id, incomming.app_id) &&
                String.Equals(this.app_path, incomming.app_path) &&
                String.Equals(this.a_id, incomming.a_id) &&
                String.Equals(this.c_name, incomming.c_name) &&
                String.Equals(this.loc_ctrl_type, incomming.loc_ctrl_type);

            return isMatch;
        }
    }
}
