using System.Collections.Generic;

namespace ZALLATRA
{
    /// <summary>
    /// The client app's answer when field marking ends: confirmed or cancelled, whether it timed
    /// out, the file used, and the marked fields (fixed position) or keys and values (key value).
    /// Internal because SocketIDPReadMode is.
    /// </summary>
    internal class SocketIDPConfigConfirmData : SocketData
    {
        public string path { get; set; }
        public bool timedOut { get; set; }
        public string password { get; set; }
        public SocketIDPReadMode readMode { get; set; }
        public IDPConfigResult result { get; set; }
        public List<SocketKeyValueModel> keyValues { get; set; }
        public List<SocketFieldModel> fields { get; set; }
    }
}
