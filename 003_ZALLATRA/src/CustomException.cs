/*
 * Named exception types. Each is a thin subclass of Exception that only passes its message to the
 * base constructor. Callers can catch a specific failure, such as an unknown task, a closed
 * application, a missing output variable or a reached file size limit, without testing the message
 * text.
 */
using System;

namespace ZALLATRA
{
    public class UnKnownTaskRecievedException : Exception
    {
        /// <summary>
        /// Only a message constructor is declared, so none of these types can be created without a
        /// message or wrap an inner exception.
        /// </summary>
        public UnKnownTaskRecievedException(string message) : base(message) { }
    }
    public class ManualUpdateInitiatedException : Exception
    {
        public ManualUpdateInitiatedException(string message) : base(message) { }
    }
    public class ApplicationClosedException : Exception
    {
        public ApplicationClosedException(string message) : base(message) { }
    }

    public class OutputVariableNotFoundException : Exception
    {
        public OutputVariableNotFoundException(string message) : base(message) { }
    }
    public class OpenAppNotFoundException : Exception
    {
        public OpenAppNotFoundException(string message) : base(message) { }
    }
    public class InvalidServerContractException : Exception
    {
        public InvalidServerContractException(string message) : base(message) { }
    }

    public class InternalErrorException : Exception
    {
        public InternalErrorException(string message) : base(message) { }
    }

    public class OpenURLTaskNotConfiguredException : Exception
    {
        public OpenURLTaskNotConfiguredException(string message) : base(message) { }
    }    

    public class FileSizeLimitReachedException : Exception
    {
        public FileSizeLimitReachedException(string message) : base(message) { }
    }
    // This exception is thrown when an incorrect password is provided for a password-protected PDF
    public class IncorrectPDFPasswordException : Exception
    {
        public IncorrectPDFPasswordException(string message) : base(message) { }
    }
}
