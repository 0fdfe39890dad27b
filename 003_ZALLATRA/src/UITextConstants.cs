/*
 * Keeps the agent's user-facing text as compile-time string constants. Most are plain sentences.
 * Several are RTF documents written with doubled backslashes, some are composite-format templates
 * with a {0} slot, and a few are fragments whose leading or trailing spaces let them be joined
 * directly. Const values are inlined into referencing assemblies, so an edit reaches those
 * assemblies only when they are rebuilt. Braces, newlines and spacing are part of each value, so
 * changing them changes what is shown.
 */
namespace ZALLATRA
{
    /// <summary>
    /// A static holder with no instance members: every member is a const string.
    /// </summary>
    public class UITextConstants
    {
        //Agent Init Validation
        public const string C_PLUS_PLUS_DLL_MISSING = "Unable to launch the Evdeza RPA agent due to a missing VC++ 2015–2022 redistributable\npackage in the system. Please download and install it here, and then restart the agent."; //No I18N
        public const string AGENT_ALREADY_RUNNING = "RPA agent is already running.";

        //Config Help Tip
        public const string CONFIG_INDICATE_HELPTIP_MESSAGE = "{\\rtf1\\ansi{\\fonttbl\\f0\\fnil\\fcharset0 Lato - Regular;\\f1\\fnil\\fcharset0 Lato-Semibold;}{\\colortbl;\\red255\\green255\\blue255;}\\ql\\f0\\fs22To select a highlighted element, press \\f1\\b Ctrl \\f0\\b0 + \\f1\\b Click\\f0\\b0  together.\\line To select a highlighted element that disappears when clicked, press \\f1\\b Shift  \\f0\\b0 +  \\f1\\b Click\\f0\\b0  together.\\line To cancel any operation, press \\f1\\b Alt \\f0\\b0 + \\f1\\b C\\f0\\b0  together.\\line}";
        /// <summary>
        /// Plain text, unlike the RTF help tip just above it. It has no RTF control words, so it
        /// shows correctly in any ordinary text control.
        /// </summary>
        public const string CONFIG_TIMEOUT_HELPTIP_MESSAGE = "Please indicate an UI element in the application to automate.";

        //Recording Panels
        public const string RECORDING_IDLE_MESSAGE = "Windows App recorder is idle. Start recording?";
        /// <summary>
        /// An RTF document. \rtf1 opens it, \fonttbl declares fonts f0 and f1, \b and \b0 turn bold
        /// on and off, and \fs20 sets a 10-point size, since RTF sizes are in half-points. It has
        /// single braces and no {0}, so passing it to string.Format would throw FormatException.
        /// </summary>
        public const string RECORDING_INITIATION_MESSAGE = "{\\rtf1\\ansi{\\fonttbl\\f0\\fnil\\fcharset0 Lato - Regular;\\f1\\fnil\\fcharset0 Lato-Semibold;}{\\colortbl;\\red255\\green255\\blue255;}\\ql\\f0\\fs20Click \\f1\\b Start \\f0\\b0 to begin recording}";

        public const string RECORDING_MESSAGE = "Recording in progress";

        public const string START = "Start";
        public const string STOP = "Stop";
        public const string SAVE = "Save";

        //Agent UI
        public const string UNREGISTRATION_MESSAGE = "Unregistering an agent will abort all running RPA processes and exit the agent.\nYou'll need to manually start the agent again if required.";
        public const string CONFIRM = "Confirm";
        public const string CANCEL = "Cancel";
        public const string EDIT_PROXY = "Edit proxy";
        public const string AGENT_KEY = "Agent key";
        public const string SWITCH_TO_BROWSER = "Please switch to the browser after registering the agent";
        public const string SET_PROXY = "Set proxy";
        public const string REGISTER_AGENT = "Register agent";

        /// <summary>
        /// Both values begin with "| ", and the bar and space are part of the text.
        /// AGENT_UPDATE_AVAILABLE needs one argument for its {0}.
        /// </summary>
        public const string AGENT_UP_TO_DATE = "| Agent is up to date.";
        public const string AGENT_UPDATE_AVAILABLE = "| New agent version '{0}' available.";

        public const string UPDATE_NOW = "Update now";

        public const string CONNECTED = "Connected";
        public const string CONNECTING_AGENT = "Connecting...";
        public const string CONNECTION_FAILED = "Connection Failed";
        public const string UPDATING_AGENT = "Updating agent...";

        public const string AGENT_NOT_REGISTERED_MESSAGE = "Agent not registered.";
        public const string REGISTER = "Register";

        /// <summary>
        /// The four connection messages come in named and unnamed pairs. The named ones carry {0}
        /// and need one argument, while the unnamed ones have no placeholder and are shown as is.
        /// </summary>
        public const string UNNAMED_AGENT_CONNECTION_MESSAGE = "Agent connected to the server.";
        public const string UNNAMED_AGENT_REG_AND_CONNECTION_MESSAGE = "The Agent is registered and connected to the server.";
        public const string NAMED_AGENT_REG_AND_CONNECTION_MESSAGE = "The Agent '{0}' is registered and connected to the server.";
        public const string NAMED_AGENT_CONNECTION_MESSAGE = "Agent '{0}' connected to the server.";
        public const string UNNAMED_AGENT_NOT_CONNECTION_MESSAGE = "Agent not connected to the server.";
        public const string NAMED_AGENT_NOT_CONNECTION_MESSAGE = "Agent '{0}' isn't connected to the server.";
        /// <summary>
        /// Starts with two newlines, so text joined after it lands below a blank line. For example,
        /// "Agent not connected." + REASON + "timeout" shows the first sentence, an empty line,
        /// then "Reason: timeout".
        /// </summary>
        public const string REASON = "\n\nReason: ";

        public const string AGENT_STATUS = "Agent Status";

        public const string MINIMUM_SUPPORTED_VERSION_MESSAGE = "Your agent version is older than the minimum supported version.\nPlease update to the latest version.";

        public const string UPDATE = "Update";

        public const string CONNECTIVITY_STATUS = "Connectivity Status";

        /// <summary>
        /// The same "1" as AgentConstants.UNREGISTRATION_FAILED. They are separate constants, so a
        /// change to one does not reach the other.
        /// </summary>
        public const string UNREGISTRATION_FAILED = "1";

        /// <summary>
        /// AGENT_VERSION here and MINIMUM_SUPPORTED_VERSION below are both "1.0.0", while
        /// AgentConstants.DEFAULT_MINIMUM_SUPPORT_VERSION is "2.0.0".
        /// </summary>
        public const string AGENT_VERSION = "1.0.0";

        public const string AGENT_REGISTERED_MESSAGE = "The agent is already registered.";

        //Generic Constants
        public const string OK = "Ok";

        //AUTHERROR MESSAGES
        public const string IMPROPER_AGENT_INSTALLATION_KEY_FORMAT = "Agent installation key isn't in a proper format. Copy the key from your Evdeza RPA account and try again.";

        /// <summary>
        /// A single sentence without line breaks, unlike several registration messages that use \n.
        /// </summary>
        public const string O_AUTH_TOKEN_FAILURE = "Operation failed due to an internal server error. Please try again. If the issue persists, please contact support";

        public const string PROVIDE_AGENT_NAME = "Please provide an agent name";

        /// <summary>
        /// AGENT_REGISTRATION_FAILURE, NO_SERVER_RESPONSE and INTERNAL_ERROR hold identical text.
        /// Because the names are distinct, one case's wording can change without touching the
        /// others.
        /// </summary>
        public const string AGENT_REGISTRATION_FAILURE = "Agent registration failed due to server error. Please try again in a few minutes.";

        public const string NO_SERVER_RESPONSE = "Agent registration failed due to server error. Please try again in a few minutes.";

        public const string INTERNAL_ERROR = "Agent registration failed due to server error. Please try again in a few minutes.";

        /// <summary>
        /// Shown for a key that is already in use, which is a separate case from the key-format and
        /// not-found messages around it.
        /// </summary>
        public const string AGENT_ALREADY_REGISTERED = "This agent key is already in use by another agent.";

        public const string AGENT_NOT_FOUND = "Registration failed because the agent information isn't available on the server. Please create a new agent from your RPA account and try again.";

        /// <summary>
        /// Ends with "Reason : ", with a space before the colon, so the cause text is appended
        /// directly after it.
        /// </summary>
        public const string AGENT_REGISTRATION_ERROR = "Agent registration failed.\nReason : ";

        //EXCEL
        public const string EXCEL_ALREADY_RUNNUNG_INSTANCES = "One or more Excel processes are already running. It's recommended to close all Excel processes before running automation processes. The following Excel processes are currently running :";
        /// <summary>
        /// EXCEL_ALREADY_RUNNUNG_INSTANCES above ends with a colon, so the process names follow it.
        /// </summary>
        public const string EXCEL_CLOSE_ALL_AND_CONTINUE = "Close all and continue";
        /// <summary>
        /// This value keeps a trailing space, as does EXCEL_MULTI_ROW_SELECTION_UNAVAILABLE below.
        /// Any exact string comparison against either must include that space.
        /// </summary>
        public const string EXCEL_CANCEL_EXECUTION = "Cancel execution ";
        public const string EXCEL_DUPLICATE_HEADER = "Duplicate column headers found in the selected row.";
        public const string EXCEL_EMPTY_HEADER = "Empty header found in the selected row.";
        public const string EXCEL_INVALID_RANGE = "Invalid range selected.";
        public const string EXCEL_SELECTED_CELL = "Selected cell";
        public const string EXCEL_SELECTED_ROW = "Selected row";
        public const string EXCEL_SELECTED_COLUMN = "Selected column";
        public const string EXCEL_SELECTED_RANGE = "Selected range";
        public const string EXCEL_ENTIRE_SHEET = "Entire sheet";
        public const string EXCEL_SHEET_NOT_FOUND = "Sheet doesn't exist.";
        public const string EXCEL_INVALID_SELECTION = "Invalid selection. Select a row with column headers.";
        public const string EXCEL_SHEET_SELECTION_UNAVAILABLE = "Can't write to entire sheet. Select a cell, range, row, or column.";
        public const string EXCEL_MULTI_ROW_SELECTION_UNAVAILABLE = "Can't write to multiple rows. Select a single row or range. ";
        public const string EXCEL_TABLE_NOT_FOUND = "Table not found in the specified sheet.";

        /// <summary>
        /// Labels for table, sheet and operation choices. Each is a fixed caption with no
        /// placeholder.
        /// </summary>
        public const string EXCEL_SELECTED_TABLE = "Selected table";
        public const string EXCEL_SELECTED_SHEET = "Selected sheet";
        public const string EXCEL_READ = "Read data from Excel";
        public const string EXCEL_DELETE = "Delete data from Excel";
        public const string EXCEL_FILTER = "Filter Excel";
        public const string EXCEL_FIND_AND_REPLACE = "Find and Replace";
        public const string EXCEL_FORMAT = "Format Excel";
        public const string EXCEL_WRITE = "Write to Excel";
        public const string EXCEL_SWITCH_SHEET = "Switch sheet configuration";
        public const string EXCEL_SELECTED_TABLE_RANGE = "Selected table range";
        public const string EXCEL_AUTOFILL_RANGE = "Autofill Range";

        public const string INDICATE = "Indicate";

        /// <summary>
        /// A single word "Invalid", separate from the longer EXCEL_INVALID_RANGE and
        /// EXCEL_INVALID_SELECTION sentences.
        /// </summary>
        public const string INVALID = "Invalid";
        public const string EXCEL_SELECTED_HEADER_ROW = "Selected header row";
        public const string EXCEL_NOT_INSTALLED = "Excel not installed.";

        public const string EXCEL_OPERATION_TIMEOUT = "Operation has timed out. Please try again.";

        public const string EXCEL_CANCELLED_BY_USER = "Excel execution canceled by the user.";

        /// <summary>
        /// PROCESS_TRIGGER_WAITING ends with a space and the four fragments after it start with
        /// one, so they join without extra spacing. For example, the waiting text + "app.exe" +
        /// DESKTOP_TRIGGER_TO_BE + DESKTOP_TRIGGER_STARTED + DESKTOP_TRIGGER_OR +
        /// DESKTOP_TRIGGER_STOPPED gives "...windows process app.exe to be started or stopped".
        /// </summary>
        public const string PROCESS_TRIGGER_WAITING = "Agent is waiting for the windows process ";
        public const string DESKTOP_TRIGGER_TO_BE = " to be";
        public const string DESKTOP_TRIGGER_STARTED = " started";
        public const string DESKTOP_TRIGGER_OR = " or";
        public const string DESKTOP_TRIGGER_STOPPED = " stopped";

        //Folder Trigger
        public const string FILE_TRIGGER_WAITING = "The agent is waiting for an action to be performed at \\line";

        //Browseropen
        public const string PROXY_EMPTY_FIELDS = "Please enter values for all mandatory (*) fields. ";
        /// <summary>
        /// The folder-trigger text above ends with the RTF \line control word, so it breaks the
        /// line only inside RTF content. PROXY_EMPTY_FIELDS just above keeps a trailing space.
        /// </summary>
        public const string PROXY_NOT_CONNECTED = "Unable to connect to the proxy server. Please verify your proxy configuration.";
        public const string SET_PROXY_FAILED_DUE_TO_NO_INTERNET = "Unable to connect to the proxy server. Please check your network settings and try again.";

        /// <summary>
        /// The leading space is part of the recorder title text.
        /// </summary>
        public const string AGENT_UI_RECORDER = " Evdeza RPA - Windows App Recorder";

        /// <summary>
        /// This missing-key text equals AGENT_KEY_PLACEHOLDER, and the improper-format text equals
        /// IMPROPER_AGENT_INSTALLATION_KEY_FORMAT. They are independent constants, so an edit must
        /// be repeated to keep each pair matching.
        /// </summary>
        public const string AGENT_REGISTRATION_KEY_MISSING_HELPTIP = "Copy and paste the agent installation key from your Evdeza RPA account.";
        public const string AGENT_REGISTRATION_KEY_IMPROPER_FORMAT_HELPTIP = "Agent installation key isn't in a proper format. Copy the key from your Evdeza RPA account and try again.";

        public const string AGENT_KEY_PLACEHOLDER = "Copy and paste the agent installation key from your Evdeza RPA account.";

        public const string AGENT_NAME_PLACEHOLDER = "Enter the agent name.";

        /// <summary>
        /// Both update notices state a 30-second countdown, and THREE_ZERO + SECONDS below joins to
        /// "30 seconds". The number lives only in text, so any change to it must be made in each
        /// string.
        /// </summary>
        public const string AGENT_MANDATORY_VERSION_UPDATE = "Mandatory agent update available. Auto-update will start in 30 seconds";

        public const string AGENT_LATEST_VERSION_UPDATE = "Latest agent update available. Auto-update will start in 30 seconds";

        public const string RECORD_STOPPED_DUE_TO_NO_INTERNET = "Recording stopped due to no internet connection. Please check your network connection and try again.";
        public const string RECORD_STOPPED_DUE_TO_SERVER_ERROR = "Recording stopped due to an internal server error. Please try again. ";

        public const string AGENT_UPDATE = "Evdeza RPA Agent - Update";

        /// <summary>
        /// The trailing space makes THREE_ZERO + SECONDS read "30 seconds" rather than "30seconds".
        /// </summary>
        public const string THREE_ZERO = "30 ";

        public const string SECONDS = "seconds";

        public const string CONTINUE = "Continue";

        public const string TRY_AGAIN = "Try again";
        /// <summary>
        /// In a regular C# literal, \" yields a plain quote, so these messages show "Update" in
        /// quotation marks.
        /// </summary>
        public const string BELOW_MIN_SUPPORTED_VERSION_AUTOUPDATE_ENABLED = "Your user account doesn't have administrator privileges to enable auto-update. Your agent version is older than the minimum supported version. Please click the \"Update\" button to manually update the agent.";
        public const string BELOW_MIN_SUPPORTED_VERSION_AUTOUPDATE_DISABLED = "Your agent version is lower than minimum supported version. Please click the \"Update\" button to manually update the agent.";

        public const string ROLL_BACK = "Roll back";
        public const string REMIND_ME_LATER = "Remind me later";
        public const string DONT_SHOW_AGAIN = "Don't show again";
        /// <summary>
        /// \n splits these messages into two lines wherever the display honours newline characters.
        /// </summary>
        public const string NO_DOWNLOAD_URL = "Failed to update Evdeza RPA agent. The latest version isn't available for download.\nPlease contact support for assistance.";

        public const string UPDATE_FAILED_TRY_AGAIN = "Failed to update Evdeza RPA Agent. Please try again.";

        public const string AGENT_UPDATE_FAILED = "Evdeza RPA Agent - Update failed";

        /// <summary>
        /// The \n puts the try-again and roll-back choice on its own line.
        /// </summary>
        public const string UPDATE_FAILED_TRYAGAIN_OR_ROLLBACK = "Failed to update Evdeza RPA agent.\nPlease try again or roll back to an older version of the agent.";

        public const string UPDATE_CONFIRMATION_HELPTIP = "Updating the Evdeza RPA Agent will stop any currently running RPA flows.\nTo proceed, click \"Confirm\".";

        public const string UNREGISTER = "Unregister";

        public const string NO_ADMIN_PRIVILEGE = "Evdeza RPA agent requires administrator privileges to enable automatic updates.\nDo you want to restart the agent in administrator mode?";
        /// <summary>
        /// Contains a \n in mid-sentence, so the line break falls after "new".
        /// </summary>
        public const string AUTOUPDATE_CONFIRMATION = "'Auto update' is enabled. Your agent will be updated automatically when a new \nversion is available. Click Proceed to confirm.";

        public const string PROCEED = "Proceed";

        public const string RESUME = "Resume";
        public const string PAUSE = "Pause";
        public const string INFO = "Info";

        /// <summary>
        /// The same text as AgentConstants.EVDEZA_RPA_AGENT, kept as an independent constant.
        /// </summary>
        public const string EVDEZA_RPA_AGENT = "Evdeza RPA Agent";

        public const string UPDATE_AGENT_AUTOMATICALLY = "Update agent automatically";
        public const string VERSION = "Version:";

        public const string AGENT_NAME = "Agent name";

        public const string MINIMUM_SUPPORTED_VERSION = "1.0.0";

        public const string REMOVE_PROXY = "Remove proxy";

        public const string SERVER = "Server";
        public const string PORT = "Port";
        public const string USERNAME = "Username";
        public const string PASSWORD = "Password";

        public const string EXCEL = "Microsoft Excel Automation";

        //BROWSEFOLDERTASK and BROWSEFILETASK
        public const string BROWSE_FOLDER = "Browse for Folder";
        /// <summary>
        /// The singular and plural forms are separate values. BROWSE_FOLDER here uses lowercase
        /// "for" while AgentConstants.BROWSE_FOLDER uses "For", so an ordinal comparison between
        /// them is false.
        /// </summary>
        public const string BROWSE_FOLDERS = "Browse for Folders";
        public const string BROWSE_CONFIRM_BUTTON_TITLE = "Select";

        //FILEBROWSETASK
        public const string BROWSE_FILE = "Browse for File";
        public const string BROWSE_FILES = "Browse for Files";

        public const string SELECT_EXCEL = "Select Excel file";

        public const string AUTHENTICATION_FAILURE = "Authentication Failure";
        public const string AGENT_DISABLED = "Agent is disabled.";
        public const string INCORRECT_AGENT_KEY = "Agent Key is incorrect";

        /// <summary>
        /// A window title built from a fixed prefix and " - Unregister agent", written out in full
        /// rather than joined from HYPHEN.
        /// </summary>
        public const string UNREGISTER_TITLE = "Evdeza RPA - Unregister agent";

        public const string REGISTRATION_FAILED_DUE_TO_NO_INTERNET = "Unable to complete registration due to no Internet connection. Please check your network settings and try again.";

        public const string CONFIG_FAILED_DUE_TO_NO_INTERNET = "Unable to complete task configuration due to no Internet connection. Please check your network settings and try again";

        public const string MIGRATION_FAILED = "An internal error has occurred after the agent update.\nPlease contact support for assistance.";

        public const string PREVENT_SCREEN_LOCK_MESSAGE = "Continuing will prevent the screen from automatically locking while the agent is running. You can still lock the screen manually.";

        public const string SCHEDULER_AUTHOR = "Evdeza Corporation Private Limited";

        public const string SCHEDULER_AGENT_DESC = "This scheduled task was created by Evdeza RPA Agent";

        /// <summary>
        /// The elevated and non-elevated restart messages differ. Only the non-elevated one warns
        /// that automatic updates may fail.
        /// </summary>
        public const string ELEVATE_AGENT_RESTART = "Switching agent privileges requires a restart of the agent.\nCurrently running executions will be stopped.";

        public const string NON_ELEVATE_AGENT_RESTART = "Changing agent privileges requires a manual restart. Any currently running executions will be stopped and \nautomatic updates may fail. Exit the agent?";

        public const string EXIT_AGENT = "Exit Agent";

        public const string UPDATE_AGENT_RESTART = "Switching agent privileges requires a manual restart. Proceed with manual restart?";

        /// <summary>
        /// Both entry-failure messages use \n to separate the failure from what still works.
        /// </summary>
        public const string SCHEDULER_ENTRY_FAILURE = "There were some issues configuring the system to allow the agent to run with administrator privileges automatically at startup.\nWhile the agent can run as an administrator now, it won't automatically do so during system logon. ";

        public const string REGISTRY_ENTRY_FAILURE = "There were some issues configuring the system to allow the agent to run with administrator privileges automatically.\nWhile the agent can run as an administrator now, for further launches, the agent will run based on your user privileges.";

        public const string RESTART = "Restart";
        public const string AUTO_UPDATE_ELEVATION = "Enabling auto updates ensures your RPA agent\nalways has the latest version and updates.";

        public const string DB_MISSING_MSG = "Database missing. Kindly uninstall the agent and Try Again.";

        public const string PAUSE_STATUS = "Executions have been paused";

        /// <summary>
        /// Composite-format RTF. Every literal brace is doubled so that string.Format emits single
        /// braces, and the one argument for {0} appears in bold. Without string.Format the doubled
        /// braces stay doubled and the RTF does not parse as intended.
        /// </summary>
        public const string EXECUTION_PAUSE_CONFIRMATION_DURING_EXECUTION = "{{\\rtf1\\ansi{{\\fonttbl\\f0\\fnil\\fcharset0 Lato - Regular; \\f1\\fnil\\fcharset0 Lato-Semibold;}}{{\\colortbl;\\red255\\green255\\blue255;}}\\ql\\f0\\fs22 This will \\f1\\b pause \\f0\\b0 execution of the current RPA flow, \\f1\\b {0} \\f0\\b0 on this machine and queue any pending RPA flows that are waiting to run.}}";
        public const string EXECUTION_RESUME_CONFIRMATION_DURING_EXECUTION = "{{\\rtf1\\ansi{{\\fonttbl\\f0\\fnil\\fcharset0 Lato - Regular; \\f1\\fnil\\fcharset0 Lato-Semibold;}}{{\\colortbl;\\red255\\green255\\blue255;}}\\ql\\f0\\fs22 This will \\f1\\b resume \\f0\\b0 your paused flow, \\f1\\b {0} \\f0\\b0 and process any pending RPA flows waiting to run on this machine.}}";

        /// <summary>
        /// Single braces and no placeholder. Unlike the two strings above, these are finished RTF,
        /// and string.Format on them would throw FormatException because of the braces.
        /// </summary>
        public const string EXECUTION_PAUSE_CONFIRMATION = "{\\rtf1\\ansi{\\fonttbl\\f0\\fnil\\fcharset0 Lato - Regular; \\f1\\fnil\\fcharset0 Lato-Semibold;}{\\colortbl;\\red255\\green255\\blue255;}\\ql\\f0\\fs22 This will temporarily \\f1\\b pause \\f0\\b0 all \\f1\\b RPA flow \\f0\\b0 executions that are configured to run on this machine, including those scheduled to run later.}";
        public const string EXECUTION_RESUME_CONFIRMATION = "{\\rtf1\\ansi{\\fonttbl\\f0\\fnil\\fcharset0 Lato - Regular; \\f1\\fnil\\fcharset0 Lato-Semibold;}{\\colortbl;\\red255\\green255\\blue255;}\\ql\\f0\\fs22 This will \\f1\\b resume \\f0\\b0 executions on this machine, allowing any configured \\f1\\b RPA flows \\f0\\b0 to run as scheduled.}";

        /// <summary>
        /// Finished RTF with single braces, not a format string. Each \f1\b ... \f0\b0 pair marks a
        /// bold run in the second font.
        /// </summary>
        public const string NATIVE_DLL_MISSING_MSG = "{\\rtf1\\ansi{\\fonttbl\\f0\\fnil\\fcharset0 Lato - Regular;\\f1\\fnil\\fcharset0 Lato-Semibold;}\\ql\\f0\\fs22 The file ZALLATRANativeModule.dll, required for indicating UI elements, has issues or is missing from your system. For further assistance, write to the Evdeza RPA team at \\f1\\b support@agent-help.example \\f0\\b0}";
    }
}
