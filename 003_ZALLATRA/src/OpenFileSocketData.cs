using System;

namespace ZALLATRA
{
    /// <summary>
    /// The client app asks the agent to show an open-file dialog owned by its window; the agent
    /// fills path with the chosen file and sends the same object back.
    /// </summary>
    public class OpenFileSocketData : SocketData
    {
        public string path { get; set; }
        public string filter { get; set; }
        public IntPtr windowHandle { get; set; }
    }
}
