/*
 * Describes a named field by page number, value rectangle and value image path; the key-value
 * subtype adds a key rectangle, a key image and a server-text flag.
 */
namespace ZALLATRA
{
    public class SocketFieldModel
    {
        public string name { get; set; }
        public Rect valueRect { get; set; }
        public int pageNo { get; set; }
        public string valueImgPath { get; set; }
    }

    public class SocketKeyValueModel : SocketFieldModel
    {
        public Rect keyRect { get; set; }
        public string keyImgPath { get; set; }
        public bool useTextFromServer { get; set; } = false;
    }
}
