/*
 * Turns ErrorCode values into human-readable messages. GetErrorMsg looks the code up in a static
 * dictionary whose values are the string constants declared in ErrorMsgs. That dictionary is the
 * only link between the two classes, so a code gets a message only if it has an entry there.
 * ErrorMsgs also declares texts that no entry refers to, which callers can use by name. A lookup
 * miss yields null rather than throwing.
 */
using System.Collections.Generic;

namespace ZALLATRA
{
    public class ErrorConstants
    {
        /// <summary>
        /// Returns the mapped message for errorCode, or null when the code has no entry. For
        /// example, ErrorCode.agentBusy yields the AGENT_BUSY text, while a code absent from map
        /// yields null, so callers must handle null before displaying or concatenating the result.
        /// </summary>
        public static string GetErrorMsg(ErrorCode errorCode)
        {
            string val = null;
            // TryGetValue is used instead of the indexer, which would throw KeyNotFoundException
            // for unmapped codes.
            if (map.TryGetValue(errorCode, out val))
            {
                return val;
            }
            return null;
        }
        /// <summary>
        /// Built by a collection initializer, which calls Add for each entry, so listing the same
        /// ErrorCode twice throws ArgumentException during type initialization and every later use
        /// of ErrorConstants fails. The field is public and not readonly, so entries added or
        /// removed elsewhere at run time change what GetErrorMsg returns.
        /// </summary>
        public static Dictionary<ErrorCode, string> map = new Dictionary<ErrorCode, string>()
        {
           {ErrorCode.agentBusy, ErrorMsgs.AGENT_BUSY},
           {ErrorCode.operationTimeout, ErrorMsgs.OPERATION_TIME_OUT},
           {ErrorCode.userSessionLocked, ErrorMsgs.SESSION_LOCKED},
           {ErrorCode.userCancelledOperation , ErrorMsgs.OPERATION_CANCELLED},
           {ErrorCode.internalError, ErrorMsgs.INTERNAL_ERROR},
           {ErrorCode.dataStructureMismatch , ErrorMsgs.DS_MISMATCH},
           {ErrorCode.executionNextBatchNotReceived, ErrorMsgs.NXT_BATCH_NOT_RECEIVED},
           {ErrorCode.recordBatchInternalServerError , ErrorMsgs.RECORD_INTERNAL_SERVER_ERROR},
           {ErrorCode.agentCrashed, ErrorMsgs.AGENT_CRASHED},
           {ErrorCode.agentUnregistered, ErrorMsgs.AGENT_UNREGISTERED},
           {ErrorCode.userInitiatedManualUpdate, ErrorMsgs.USER_MANUALLY_UPDATED},
           {ErrorCode.agentBelowMinSupportedVersion , ErrorMsgs.AGENT_BELOW_MIN_SUPPORTED_VERSION},
           {ErrorCode.agentExited , ErrorMsgs.AGENT_EXITED},
           {ErrorCode.invalidServerContract , ErrorMsgs.INVALID_SERVER_CONTRACT},
           {ErrorCode.autoUpdateEnabledNoAdminPrivilege , ErrorMsgs.NO_ADMIN_PRIVILAGE},
           {ErrorCode.exeOutputInternalServerError , ErrorMsgs.EXE_OP_INTERNAL_ERROR},
           {ErrorCode.updateAvailable , ErrorMsgs.UPDATE_AVAILABLE},
           {ErrorCode.networkFailure, ErrorMsgs.INTERNET_LOST},
           {ErrorCode.outputReachedMaxSize , ErrorMsgs.OUTPUT_DATA_MAX_SIZE},
           {ErrorCode.maxFileSizeExceeded, ErrorMsgs.FILE_SIZE_LIMIT_REACHED_ERROR},
           {ErrorCode.executionTerminated , ErrorMsgs.TERMINATE_EXECUTION},
           {ErrorCode.passwordRqdOrIncorrect, ErrorMsgs.INCORRECT_PASWRD_OR_PASWRD_RQD}
        };
    }
    /// <summary>
    /// Message texts are compile-time constants, so their values are copied into any referencing
    /// assembly when it is compiled, and changing a text requires recompiling those callers.
    /// </summary>
    public class ErrorMsgs
    {
        public const string USER_MANUALLY_UPDATED = "Execution is aborted as the agent was manually updated by user";
        public const string AGENT_BUSY = "Agent is busy unable to perform this operation.";
        public const string OPERATION_TIME_OUT = "Operation is aborted since there is no action performed for the operation.";
        /// <summary>
        /// This text and APP_NOT_FOUND, UNKNOWN_ERROR, UNKNOWN_TASK, OPT_NOT_FOUND,
        /// VARIABLE_MISMATCH, APP_CLOSED and APP_NOT_CLOSED have no entry in the initial map.
        /// GetErrorMsg therefore does not return them unless entries are added, and they are
        /// reachable only by name.
        /// </summary>
        public const string ELEMENT_NOT_AVAILABLE = "UI element not available.";
        public const string APP_NOT_FOUND = "Application not found in the user machine.";
        public const string SESSION_LOCKED = "Unable to perform the operation since the user is not logged in or user session locked in the system.";
        public const string OPERATION_CANCELLED = "Operation cancelled by the User.";
        public const string INTERNAL_ERROR = "Unknown action received.";
        public const string DS_MISMATCH = "Invalid data received.";
        public const string UNKNOWN_ERROR = "Unknown error occurred.";
        public const string NXT_BATCH_NOT_RECEIVED = "Aborting the execution, since next batch not received.";
        public const string UNKNOWN_TASK = "Unknown task received.";
        public const string RECORD_INTERNAL_SERVER_ERROR = "Some internal server error occurred in previously recorded batch.";
        /// <summary>
        /// Unlike the sentence-style texts around it, this value is a lowercase token, and it is
        /// exactly what GetErrorMsg returns for ErrorCode.agentCrashed.
        /// </summary>
        public const string AGENT_CRASHED = "agent_crashed";
        public const string OPT_NOT_FOUND = "Cannot locate option with value";
        public const string AGENT_UNREGISTERED = "Operation is aborted as the agent was unregistered by the user";
        public const string AGENT_BELOW_MIN_SUPPORTED_VERSION = "Agent is below minimum supported version";
        public const string VARIABLE_MISMATCH = "Variable Mismatch error.";
        public const string APP_CLOSED = "The Application is already closed";
        public const string APP_NOT_CLOSED = "OpenApp not found";
        public const string AGENT_EXITED = "Operation is aborted as the agent was exited by user";
        public const string INVALID_SERVER_CONTRACT = "Invalid Server Contract";
        public const string NO_ADMIN_PRIVILAGE = "There is no administartor privilege to perform auto update of latest version.";
        public const string EXE_OP_INTERNAL_ERROR = "Some error occured in the executed RPA tasks.";
        public const string UPDATE_AVAILABLE = "User supposed to manually update the agent.";
        public const string INTERNET_LOST = "There was no internet connection available.";
        public const string OUTPUT_DATA_MAX_SIZE = "Output data maximum size reached";
        public const string FILE_SIZE_LIMIT_REACHED_ERROR = "File size is larger than expected";
        public const string TERMINATE_EXECUTION = "The Execution has been terminated by the user.";
        public const string INCORRECT_PASWRD_OR_PASWRD_RQD = "Incorrect password or password required";
    }
}
