/*
 * Three exception types that carry only a message and no inner exception. A caller can tell these
 * failures apart only by type and message.
 */
using System;

namespace ZALLATRA
{
    public class InvalidUnzipPassswordException : Exception
    {
        public InvalidUnzipPassswordException(string message) 
            : base(message) { }
    }

    public class FileFolderInUseException : Exception
    {
        public FileFolderInUseException(string message)
            : base(message) { }
    }

    public class DestinationSubfolderException : Exception
    {
        public DestinationSubfolderException(string message)
            : base(message) { }
    }
}
