/*
 * Numeric error codes for task results, grouped by range. General agent and execution errors sit
 * in the 1000s, spreadsheet errors start at 1100, web errors at 1200, and file and folder errors
 * at 1301. After those come single codes for key text, PDF pages and passwords. Each member has an
 * explicit number, so adding or reordering members does not change any existing value.
 */
namespace ZALLATRA
{
    public enum ErrorCode
    {
        /// <summary>
        /// none is 0, which is also the default value of an unset ErrorCode.
        /// </summary>
        none = 0,
        /// <summary>
        /// General agent, connection and execution errors run from 1001 to 1032, and 1028 is not
        /// assigned.
        /// </summary>
        agentBusy = 1001,
        operationTimeout = 1002,
        elementNotAvailable = 1003,
        applicationNotFound = 1004,
        userSessionLocked = 1005,
        userCancelledOperation = 1006,
        internalError = 1007,
        dataStructureMismatch = 1008,
        unknownError = 1009,
        executionNextBatchNotReceived = 1010,
        unknownTask = 1011,
        recordBatchInternalServerError = 1012,
        agentCrashed = 1013,
        optionNotFound = 1014,
        agentUnregistered = 1015,
        userInitiatedManualUpdate = 1016,
        agentBelowMinSupportedVersion = 1017,
        outputVariableNotFound = 1018,
        applicationClosed = 1019,
        openAppNotFound = 1020,
        agentExited = 1021,
        invalidServerContract = 1022,
        autoUpdateEnabledNoAdminPrivilege = 1023,
        exeOutputInternalServerError = 1024,
        updateAvailable = 1025,
        networkFailure = 1026,
        outputReachedMaxSize = 1027,
        executionTerminated = 1029,
        maxFileSizeExceeded = 1030,
        manualUpdateInProgress = 1031,
        manualUpdatePending = 1032,

        //excel 1100
        excelFileNotFound = 1100,
        excelOperationCancelledByUser = 1101,
        excelIncorrectOpenPassword = 1102,
        excelIncorrectModifyPassword = 1103,
        excelInvalidRange = 1104,
        excelSheetNotExist = 1105,
        excelMaxRowColumnReached = 1106,
        excelEmptyOrDuplicateColumnName = 1107,
        excelNotInstalled = 1108,
        excelOperationTimedOut = 1109,
        excelTableNotFound = 1110,


        //web 1200
        browserNotFound = 1200,
        elementInvisible = 1201,
        elementDisabled = 1202,
        browserInstanceError = 1203,
        invalidURL = 1204,

        //ff - file folder 1300
        ffInvalidFileOrFolder = 1301,
        ffInvalidUnzipPassword = 1302,
        ffFileOrFolderInUse = 1303,
        ffDestinationSubfolder = 1304,

        /// <summary>
        /// keyTextNotFound is the only code in the 1400 range.
        /// </summary>
        keyTextNotFound = 1401,

        //pdf 1500
        pdfPageNotFound = 1501,
        passwordRqdOrIncorrect = 1601



    }
}
