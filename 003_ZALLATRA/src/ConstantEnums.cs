/*
 * Declares the enumerations, string constants and two small structs the program works with: socket
 * message kinds and subtypes, log, search, OCR and output modes, command and task statuses, dialog
 * results, and condition and tree-scope selectors. Most enums number their members implicitly from
 * zero. Several pin explicit starting values instead, so their stored integers do not match
 * declaration position. SYSTEMTIME is laid out for native interop.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using ZALLATRA.PDFProcessing;
namespace ZALLATRA
{
    public enum SocketDataType
    {
        /// <summary>
        /// Numbering is implicit from zero, so Authenticate is 0; inserting a member above another
        /// shifts every later number.
        /// </summary>
        Authenticate,
        Log,
        CloseClient,
        InfoScreenStatus,
        PDFConfiguration,
        OCRConfiguration,
        OCRScreenConfiguration,
        Hide,
        InfoLabel,
        /// <summary>
        /// Not sent over the socket: the socket server passes it to a ClientController once its
        /// client has authenticated and the acknowledgement has been sent.
        /// </summary>
        ConnectionAutheticationSent
    }
    public enum SourceType { File, Folder }

    public enum SocketDataSubType
    {
        None, GetFieldName, PDFConfigOutPut, OCRConfigOutPut, OpenFileDialog
    }
    public enum SocketSubtype
    {
        None, GetKeyText
    }
    internal enum SocketIDPReadMode
    {
        fixedPosition, keyValue
    }
    public enum SocketDocumentType
    {
        pdf, image, doc, ppt
    }
    public enum SocketLogType { Entry, Call, Info, Error, Debug }
    public enum VAlignmentType { sheetDefault, top, center, bottom }
    public enum SearchMode
    {
        EntireText,
        FixedPosition,
        KeyValue,
        InScreen
    }
    public enum OcrSource
    {
        Screen,
        Image,
        ForegroundWindow
    }

    public enum RecodingViewState
    {
        Initial,
        UserWarnedIdleState,
        StartRecording,
        Cancelled,
        StopRecording,
        TimeOut
    }
    public enum RequestType { post, put, get }
    /// <summary>
    /// Command status
    /// </summary>
    public enum RunCommandStatus
    {
        /// <summary>
        /// Numbering starts at 1, so the members run from notInMemQueue at 1 to toDelete at 9, and
        /// a zero-initialized value matches no status.
        /// </summary>
        notInMemQueue = 1,
        yetToStart,
        processing,
        waitingForNextBatch,
        toBePaused,
        paused,
        toBeResumed,
        completed,
        toDelete
    }
    /// <summary>
    /// Task status
    /// </summary>
    public enum RunTaskStatus
    {
        /// <summary>
        /// Processing is 1 and completed is 2; 0 is not a member.
        /// </summary>
        processing = 1, completed
    }
    public enum Registeration { started, ended }

    public enum MsgType
    {
        Connection,
        RpaCommand,
        GenericTask,
        AbortTask,
        Trigger
    }

    /// <summary>
    /// Holds only const members, so their values are copied into each use at compile time.
    /// </summary>
    public struct TextConstants
    {
        public const string PROXY_CONFIGURATION = "Proxy Configuration";
        public const string REGISTER = "Register";

        public const string INFO = "Info";
    }
    enum UpdateType
    {
        NO_UPDATE = 0,
        MANUAL_UPDATE = 1,
        /// <summary>
        /// Takes 2 by following MANUAL_UPDATE = 1.
        /// </summary>
        AUTO_UPDATE
    }

    public enum OutputType { text, dictionary, array, dictionaryOfArray }
    public enum ReadMode { EntireDoc, QueryToDoc }
    public enum SysDialogResult
    {
        /// <summary>
        /// Confirmed is 1, cancelled is 2 and timedOut is 3, leaving 0 unassigned.
        /// </summary>
        confirmed = 1,
        cancelled,
        timedOut
    }

    /// <summary>
    /// The fields follow the eight 16-bit words of the Win32 SYSTEMTIME in order, and a struct gets
    /// sequential layout by default, so reordering them would misplace values that native calls
    /// write.
    /// </summary>
    public struct SYSTEMTIME
    {
        /// <summary>
        /// Each field is marshaled as an unsigned 16-bit word though declared as signed short;
        /// every calendar value up to 32767 reads the same either way.
        /// </summary>
        [MarshalAs(UnmanagedType.U2)]
        public short Year;
        [MarshalAs(UnmanagedType.U2)]
        public short Month;
        [MarshalAs(UnmanagedType.U2)]
        public short DayOfWeek;
        [MarshalAs(UnmanagedType.U2)]
        public short Day;
        [MarshalAs(UnmanagedType.U2)]
        public short Hour;
        [MarshalAs(UnmanagedType.U2)]
        public short Minute;
        [MarshalAs(UnmanagedType.U2)]
        public short Second;
        [MarshalAs(UnmanagedType.U2)]
        public short Milliseconds;
    }

    internal struct WINDOWINFO
    {
        public uint ownerpid;
        public uint childpid;
    }

    enum ZALLATRA_And_Condition
    {
        /// <summary>
        /// Implicit numbering from 0 in declaration order means new members belong at the end to
        /// keep existing values.
        /// </summary>
        NULL,
        ID_TYPE,
        ID_TYPE_NAME,
        ID_TYPE_CLASSNAME,
        NAME,
        CLASSNAME,
        PID,
        TRUE,
        PID_TYPE_CLASSNAME,
        TYPE_NAME,
        NAME_CLASSNAME,
        PID_ID_TYPE_CLASSNAME,
        TYPE_CLASSNAME,
        FW_NAME_TYPE,
        PID_ID_TYPE
    }
    enum ZALLATRA_TreeScope
    {
        /// <summary>
        /// Explicit values 0 to 6 fix each scope's number regardless of member order.
        /// </summary>
        None = 0,
        Element = 1,
        Children = 2,
        Descendants = 3,
        Subtree = 4,
        Parent = 5,
        Ancestors = 6
    }




}
