/*
 * Data shapes for key-based text extraction settings and their output. A key entry adds to the
 * plain field data the key rectangle, the key's bounding rect, its stored text and occurrence, a
 * match mode and an optional anchor that must come before the key.
 */
using Newtonsoft.Json;

namespace ZALLATRA.PDFProcessing
{
    public class ExtractTextUserDataKeyValue : ExtractTextUserDataField
    {
        public Rect k_rect { get; set; }
        public RectWithDelX b_rect { get; set; }
        public string text { get; set; }
        public int key_ocur { get; set; }
        public string key_match { get; set; }

        public string anchor { get; set; }
        /// <summary>
        /// Stored as text and parsed to an integer only when the key is searched; the anchor runs
        /// to skip default to 1.
        /// </summary>
        public string anchor_ocur { get; set; }

        /// <summary>
        /// Maps key_match "contains", "starts" or "ends" to its pattern; null or any other string
        /// gives exact. Being JsonIgnore, only key_match itself is serialized.
        /// </summary>
        [JsonIgnore]
        public KeyMatchPattern key_match_pattern
        {
            get
            {
                KeyMatchPattern pattern = KeyMatchPattern.exact;
                switch(key_match)
                {
                    case "contains":
                        pattern = KeyMatchPattern.contains;
                        break;
                    case "starts":
                        pattern = KeyMatchPattern.starts;
                        break;
                    case "ends":
                        pattern = KeyMatchPattern.ends;
                        break;
                    default:
                        pattern = KeyMatchPattern.exact;
                        break;
                }

                return pattern;
            }
        }
    }

    public class ExtractTextOutputUserData : IOutputUserData
    {
        public string o_type { get; set; }
        /// <summary>
        /// Holds one string in all-text mode and a name-to-text dictionary in the fixed and
        /// key/value modes.
        /// </summary>
        public object pdf_extract_text { get; set; }
    }
}
