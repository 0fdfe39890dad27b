using System.Collections.Generic;

namespace ZALLATRA
{
    /// <summary>
    /// Opens the client app's field marking for a PDF or image: the files offered, where the
    /// client saves its field images, the read mode and, when one field is re-indicated, that
    /// field. Internal because SocketIDPReadMode is.
    /// </summary>
    internal class SocketIDPUserData : SocketData
    {
        public string screenshotSaveFolderPath { get; set; }
        public SocketDocumentType documentType { get; set; }
        /// <summary>
        /// Upper bound on how many fields the client may mark.
        /// </summary>
        public int maxLimit { get; set; }
        public bool isMultiple { get; set; }
        public SocketIDPReadMode readMode { get; set; }
        public SocketFieldModel individualIndicateField { get; set; }
        public SocketKeyValueModel individualIndicatekeyVal { get; set; }
        public List<SocketIDPFilesUserData> files { get; set; }
    }

    /// <summary>
    /// One file offered to the client app, with its password when it has one.
    /// </summary>
    public class SocketIDPFilesUserData : SocketData
    {
        public string path { get; set; }
        public string password { get; set; }

        public static SocketIDPFilesUserData Create(string path, string password = null)
        {
            return new SocketIDPFilesUserData
            {
                path = path,
                password = password
            };
        }
    }
}
