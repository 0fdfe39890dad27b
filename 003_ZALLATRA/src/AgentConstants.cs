/*
 * Gathers the agent's fixed values as compile-time constants: option and setting names, short key
 * strings, server API paths, browser-driver download names, message text, key names and timeouts.
 * Const values are copied into each referencing assembly at build time, so a changed value reaches
 * other assemblies only after they are rebuilt. The class holds no state, and Button_Font is its
 * only code that runs. Several values are composite-format templates whose {0} and {1}
 * placeholders need matching arguments.
 */
using System.Drawing;

namespace ZALLATRA
{
    class AgentConstants
    {
        /// <summary>
        /// These option values are compared as strings, so the exact lowercase spelling matters.
        /// </summary>
        public class FileExistsOptions
        {
            public const string NO_REPLACE = "no_replace";
            public const string REPLACE = "replace";
            public const string NO_SAVE = "no_save";
        }
        
        /// <summary>
        /// Setting names, followed by the text forms of true and false for settings whose values
        /// are stored as strings.
        /// </summary>
        public class RPASettings
        {
            public const string configHelpTipSkipped = "configHelpTipSkipped";
            public const string upgradeRequired = "upgradeRequired";
            public const string minimumSupportVersion = "minimumSupportVersion";
            public const string indicateElementTipSkipped = "indicateElementTipSkipped";
            public const string pauseStateEnabled = "pauseStateEnabled";
            public const string runInNxtLaunch = "runInNxtLaunch";
            public const string autoUpdateIntimateFormSkipped = "autoUpdateIntimateFormSkipped";
            public const string lastMigrationFailed = "lastMigrationFailed";
            public const string preventScreenLock = "preventScreenLock";
            public const string schedulerRunning = "schedulerRunning";

            /// <summary>
            /// Booleans are kept as the lowercase text "true" and "false". C# string equality is
            /// ordinal and case-sensitive, so "True" does not equal TRUE.
            /// </summary>
            public const string TRUE = "true";
            public const string FALSE = "false";

            /// <summary>
            /// Dotted version text "2.0.0". UITextConstants.MINIMUM_SUPPORTED_VERSION is a separate
            /// constant holding "1.0.0", so changing one leaves the other as it is.
            /// </summary>
            public const string DEFAULT_MINIMUM_SUPPORT_VERSION = "2.0.0";
        }

        //DO NOT CHANGE ANY OF THE BELOW VALUES 

        public const string JSON_CONTENT_TYPE = "application/json";
        public const string EVDEZA_RPA_AGENT = "Evdeza RPA Agent";

        public const string BRATATOR = "BrataTor";

        public const string HYPHEN = " - ";
        public const string ZALLATRA_SETTINGS_DB = "ZALLATRASettings.db";
        /// <summary>
        /// A char rather than a string, so it can be passed straight to string.Split(char) or
        /// IndexOf(char).
        /// </summary>
        public const char STRING_SEPERATOR = '#';

        public const char FORWARD_SLASH = '/';

        /// <summary>
        /// Short key strings such as "aid", "sid" and "did" start here. No two in this block share
        /// a value, and that keeps each name tied to its own value.
        /// </summary>
        public const string AGENT_ID = "aid";

        public const string DMS_URL = "d_domain";

        public const string ACCOUNT_URL = "a_url";
        public const string REFRESH_TOKEN = "c_tok";
        public const string ZSOID = "sid";
        public const string CLIENT_ID = "c_id";
        public const string CLIENT_SECRET = "c_sec";
        public const string PROXY_DETAILS = "prDet";
        public const string LOG_LEVEL = "logLev";

        public const string PRODUCT_CODE = "prd";

        public const string X_CLUSTER = "xCl";

        public const string AGENT_KEY = "akey";
        public const string HTTPS_URL = "url";

        public const string DEVICE_ID = "did";
        public const string ZUID = "zuid";

        public const string KEYMASK = "keyMask";

        public const string DEV = "dev";

        public const string NATIVE_DLL = "dll";

        public const string PRESENT = "PRESENT";

        public const string CLIENT_ID_KEY = "client_id";
        public const string CLIENT_SECRET_KEY = "client_secret";
        /// <summary>
        /// A path that begins with a slash, so it is appended to a base URL rather than used alone.
        /// The API paths below follow the same form.
        /// </summary>
        public const string OAUTH_URL = "/oauth/v2/token";
        public const string GRANT_TYPE = "grant_type";
        public const string REFRESH_TOKEN_KEY = "refresh_token";
        public const string ACCESS_TOKEN_KEY = "access_token";
        public const string ACCESS_TOKEN = "a_t";
        public const string GENERATED_TIME = "g_ti";
        /// <summary>
        /// 3,300,000 ms is 55 minutes.
        /// </summary>
        public const long EXPIRY_TIME_IN_MILLIS = 3300000;

        public const string UPLOAD_THUMBNAIL_URL = "/api/agents/rpa/uploadRPAThumbnail";
        public const string EXECUTE_URL = "/api/agents/rpa/updateExecutedRPATask";
        public const string UPLOAD_SETUP_URL = "/api/agents/rpa/uploadRPAStep";
        /// <summary>
        /// Each of these two holds one {0} placeholder, so string.Format needs at least one
        /// argument. With none it throws FormatException.
        /// </summary>
        public const string UPGRADE_CHECK_URL = "/api/agents/{0}/autoupgradecheck";
        public const string UPGRADE_URL = "/api/agents/{0}/executedtasks/AGENT_UPGRADED";
        /// <summary>
        /// A property rather than a const, because a Font cannot be a compile-time constant. Its
        /// getter calls LatoFont.Font(9, SemiBold) on every read.
        /// </summary>
        public static Font Button_Font { get { return LatoFont.Font(9, LatoFontStyle.SemiBold); } }
        /// <summary>
        /// Includes the "://" separator, so a domain constant such as CHROME_DRIVE_URL_DOMAIN can
        /// be appended directly.
        /// </summary>
        public const string HTTPS_URL_SCHEME = "https://";

        
        public const string CHROME_DRIVE_URL_DOMAIN = "chromedriver.storage.googleapis.com";

        /// <summary>
        /// One {0} placeholder. Formatting with "32" gives chromedriver_win32.zip.
        /// </summary>
        public const string CHROME_ZIP_OLD_FILE_NAME = "chromedriver_win{0}.zip";
        public const string CHROME_DRIVER_NAME = "chromedriver.exe";

        /// <summary>
        /// These names have no .zip extension, unlike CHROME_ZIP_OLD_FILE_NAME above.
        /// </summary>
        public const string CHROME_ZIP_FILE_NAME_64 = "chromedriver-win64";
        public const string CHROME_ZIP_FILE_NAME_32 = "chromedriver-win32";

        public const string EDGE_DRIVE_URL_DOMAIN = "msedgedriver.microsoft.com";
        public const string EDGE_ZIP_FILE_NAME = "edgedriver_win{0}.zip";
        public const string EDGE_DRIVER_NAME = "msedgedriver.exe";

        public const string FIREFOX_DRIVE_URL_DOMAIN = "github.com/mozilla/geckodriver/releases/download";
        /// <summary>
        /// Two placeholders, filled in order. Formatting with "x" and "64" gives
        /// geckodriver-vx-win64.zip.
        /// </summary>
        public const string FIREFOX_ZIP_FILE_NAME = "geckodriver-v{0}-win{1}.zip";
        public const string FIREFOX_DRIVER_NAME = "geckodriver.exe";

        public const string DMS_UNIQUE_ID = "dms_unique_id";
        public const string STATUS = "status";
        public const string MESSAGE = "message";
        public const string ERROR_CODE = "error_code";
        public const string ERROR = "error";
        public const string PAGE_NOT_FOUND = "pageNotFound";
        public const string NO_NETWORK = "Send failure due to no network";

        public const string TASK_ID = "task_id";

        public const string SHIFT = "shift";
        public const string ALT = "alt";
        public const string CTRL = "ctrl";
        public const string WIN = "win";

        public const string INVALID_CODE = "invalid_code";

        public const string INTERNET_LOST = "There was no internet connection available.";
        public const string SUCCESS = "Success";
        public const string YES = "Yes";
        public const string NO = "No";

        public const string AGENT_CRASHED = "agent_crashed";
        public const string USER_MANUALLY_UPDATED = "Execution is aborted as the agent was manually updated by user"; //No I18N
        public const string AGENT_UNREGISTERED = "Operation is aborted as the agent was unregistered by the user";
        public const string AGENT_BELOW_MIN_SUPPORTED_VERSION = "Agent is below minimum supported version"; //No I18N
        public const string AGENT_EXITED = "Operation is aborted as the agent was exited by user";

        public const string BROWSE_FOLDER = "Browse For Folder";

        public const string CHOOSE_FOLDER = "choose_folder";

        public const string OPR_CANCELLED = "Operation cancelled by the User";

        /// <summary>
        /// Three redistributable download addresses, one per processor architecture: x86, x64 and
        /// ARM64.
        /// </summary>
        public const string X86_DLL_URL = "https://aka.ms/vs/17/release/vc_redist.x86.exe";
        public const string X64_DLL_URL = "https://aka.ms/vs/17/release/vc_redist.x64.exe";
        public const string ARM64_DLL_URL = "https://aka.ms/vs/17/release/vc_redist.arm64.exe";

        //KEYANDMOUSE CONSTANTS/ DO NOT CHANGE. 
        public const string ENTER = "Enter";
        public const string ARROW_DOWN = "ArrowDown";
        public const string ARROW_UP = "ArrowUp";
        public const string ARROW_LEFT = "ArrowLeft";
        public const string ARROW_RIGHT = "ArrowRight";
        public const string TAB = "Tab";
        public const string ESCAPE = "Escape";
        public const string HOME = "Home";
        public const string END = "End";
        public const string PAGE_UP = "PageUp";
        public const string PAGE_DOWN = "PageDown";

        //KeyandMouse Constants end
        public const string DATA = "data";
        public const string RESULT = "result";
        public const string IS_COMPLETED = "is_completed";

        /// <summary>
        /// CONTAINS_ELEMENT and CONTAINS_TEXT are 0 and 1, and REPLACE_TEXT and APPEND_TEXT reuse 0
        /// and 1. An int on its own therefore does not tell which pair it belongs to.
        /// </summary>
        public const int CONTAINS_ELEMENT = 0;
        public const int CONTAINS_TEXT = 1;

        public const int REPLACE_TEXT = 0;
        public const int APPEND_TEXT = 1;

        /// <summary>
        /// String counterparts, "element" and "text", for the same two contains cases.
        /// </summary>
        public const string WEB_CONTAINS_ELEMENT = "element";
        public const string WEB_CONTAINS_TEXT = "text";

        public const string SESSION_ID_PARAM = "sessionId";
        public const string EXECUTED_TASK_PARAM = "executedTask";

        public const string DMS_UNIQUE_ID_PARAM = "dmsUniqueId";

        public const string TRANSACTION_ID = "trans_id";

        public const string USER_ZUID = "user_zuid";

        public const string TRANSACTION_TIME = "trans_time";

        public const string IS_DEBUG = "is_debug";

        public const string LOCALE = "locale";

        public const string NXT_BATCH_FIRST_TASK_ERROR = "errorCode";

        public const string ENABLED = "ENABLED";
        public const string HTTPS_REQUEST_TIMEDOUT = "timedOut";
        public const string UNAUTHORIZED_TOKEN = "tokenUnauthorized";

        public const string AGENT_DATA_ENCRIPTION_KEY = "dynamic";

        public const string DEV_WEBCLIENT_KEY_CONST = "dev=t";

        public const string WINDOWS_TERMINAL = "WindowsTerminal";

        public const string AGENT_NAME = "agentname";

        public const string COMMAND_EXE_STATUS = "commandExeStatus";

        public const string PENDING_PAUSE_RESUME_DATA = "pendingPauseResumeData";

        /// <summary>
        /// Durations are in milliseconds, so 1000 is one second. Some are uint and some are int. In
        /// C#, uint plus int promotes to long, and passing a uint where an int is expected needs a
        /// cast.
        /// </summary>
        public const uint ONE_SECOND = 1000;

        public const uint TWO_SECONDS = 2000;

        public const uint FIVE_SECONDS = 5000;

        public const uint SIX_SECONDS = 6000;

        public const uint TEN_SECONDS = 10000;

        public const uint FIFTEEN_SECONDS = 15000;

        public const int TWENTY_SECONDS = 20000;

        public const int THIRTY_SECONDS = 30000;

        public const int SIXTY_SECONDS = 60000;

        public const uint TWO_MINUTES = 120000;

        public const int FIVE_MINUTES = 300000;

        public const int SEVEN_MINUTES = 420000;

        /// <summary>
        /// A bare 3 with no unit in its name, unlike the millisecond values around it.
        /// </summary>
        public const int PROXYTIMEOUT = 3;

        /// <summary>
        /// Built from SIXTY_SECONDS: 25 × 60000 = 1,500,000 ms and 30 × 60000 = 1,800,000 ms.
        /// Changing SIXTY_SECONDS changes both.
        /// </summary>
        public const int TWENTY_FIVE_MINUTES = 25 * SIXTY_SECONDS;

        public const int THIRTY_MINUTES = 30 * SIXTY_SECONDS;

        /// <summary>
        /// 9 × 1024 × 1024 = 9,437,184 bytes.
        /// </summary>
        public const int NINE_MB_IN_BYTES = 9 * 1024 * 1024;
        /// <summary>
        /// 495,000 ms is 8 minutes 15 seconds.
        /// </summary>
        public const int HTTP_REQ_TIMEOUT = 495000;

        public const int THIRTY_FIVE_SECONDS = 35000;

        /// <summary>
        /// The Win32 message WM_SETICON is 0x80, and ICON_BIG = 1 selects the large icon. Both must
        /// match the Windows definitions exactly.
        /// </summary>
        public const int WM_SETICON = 0x80;

        public const int ICON_BIG = 1;

        public const int IDP_CONFIG_MAX_LIMIT = 50;

        /// <summary>
        /// 50 × 1024 × 1024 = 52,428,800 bytes, which fits in an int (maximum 2,147,483,647).
        /// </summary>
        public const int FIFTY_MB = 50 * 1024 * 1024;

        /// <summary>
        /// File names of the Visual C++ runtime DLLs: the MFC library and two vcruntime files.
        /// </summary>
        public const string MFC_DLL = "mfc140u.dll";

        public const string VCR_DLL = "vcruntime140.dll";

        public const string VCR_1_DLL = "vcruntime140_1.dll";

        /// <summary>
        /// A plain count of 100, not a duration.
        /// </summary>
        public const int SEND_HOT_KEYS_REPEAT_LIMIT = 100;

        public const string INVALID_SERVER_CONTRACT = "Invalid Server Contract";

        public const string BROWSER_NOT_FOUND = "Browser binary not found";

        public const string OPTION_NOT_FOUND = "Cannot locate option with value";

        /// <summary>
        /// Status codes kept as the text "0" and "1", not as ints.
        /// UITextConstants.UNREGISTRATION_FAILED repeats the "1" as a separate constant.
        /// </summary>
        public const string UNREGISTRATION_SUCCESSFUL = "0";

        public const string UNREGISTRATION_FAILED = "1";

        public const int RUNNING_QUEUE_SIZE = 10;

        public const string AUTHENTICATION_REQUIRED = "AuthenticationRequired";

        /// <summary>
        /// Typed long, unlike the int RUNNING_QUEUE_SIZE, so comparing it with an int count widens
        /// the int.
        /// </summary>
        public const long MAX_BROWSER_PROFILE_COUNT = 100;
    }
}
