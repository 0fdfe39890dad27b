namespace ZALLATRA
{
    /// <summary>
    /// The client app asks for the text inside keyRect of the file (pageNo is zero-based for a
    /// PDF); the agent fills keyText and sends the same object back.
    /// </summary>
    public class SocketGetKeyText : SocketData
    {
        public string filePath { get; set; }
        public string keyText { get; set; }
        public Rect keyRect { get; set; }
        public string password { get; set; }
        public int pageNo { get; set; }
    }
}
