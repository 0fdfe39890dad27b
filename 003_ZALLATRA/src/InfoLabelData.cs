/*
 * Socket data carrying label text and a dot-loading flag that defaults to off.
 */
namespace ZALLATRA
{
    public class InfoLabelData : SocketData
    {
        public string text { get; set; }
        public bool dotLoadingIndication { get; set; } = false;
    }
}
