/*
 * Plain data classes for OCR options and results, shaped for Newtonsoft JSON through its
 * attributes. OcrUserData bundles the browse paths with get-text and click options.
 * GetTextUserData lists plain fields and key-value entries. Each key-value entry turns its
 * key_match string into a KeyMatchPattern by comparing it against IDPConstants. The response
 * classes implement IOutputUserData.
 */
using Newtonsoft.Json;

namespace ZALLATRA
{
    public class OcrUserData
    {
        public BrowsePath[] path { get; set; }
        public BrowsePath[] exec_path { get; set; }
        public GetTextUserData get_text { get; set; }
        public ClickUserData click { get; set; }
    }

    public class TextExistsUserData
    {
        public string text { get; set; }
    }

    public class TextExistsResponse : IOutputUserData
    {
        /// <summary>
        /// When the JSON omits this property, Newtonsoft assigns the member's default value, which
        /// is false for a bool.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool text_exists { get; set; }
    }

    public class GetTextUserData
    {
        public SearchMode r_mode { get; set; }
        public GetTextUserDataField[] fields { get; set; }
        public GetTextUserDataKeyValue[] k_value { get; set; }
        public string scale { get; set; }
        public OcrAdvOpt adv_options { get; set; }
    }

    public class OcrAdvOpt
    {
        public bool invert { get; set; }
        public bool pre_process { get; set; }
    }

    public class ClickUserData
    {
        public OcrSource source { get; set; }
        public SearchMode mode { get; set; }
        public string textToFind { get; set; }
        public Rect rectangle { get; set; }
        public int occurrence { get; set; }
        public bool performClick { get; set; }
    }

    public class GetTextResponse : IOutputUserData
    {
        public string text { get; set; }
    }

    public class GetTextUserDataField
    {
        public string image { get; set; }
        public string name { get; set; }
        public Rect v_rect { get; set; }
    }

    /// <summary>
    /// Inherits image, name and v_rect, so each key-value entry also carries the value rectangle
    /// alongside its own key and bounding rectangles.
    /// </summary>
    public class GetTextUserDataKeyValue : GetTextUserDataField
    {
        public Rect k_rect { get; set; }
        public RectWithDelX b_rect { get; set; }
        public string text { get; set; }
        public int key_ocur { get; set; }
        public string anchor { get; set; }
        public string anchor_ocur { get; set; }
        public string key_match { get; set; }

        /// <summary>
        /// Computed from key_match on every read, and JsonIgnore keeps it out of Newtonsoft
        /// serialization and deserialization.
        /// </summary>
        [JsonIgnore]
        public KeyMatchPattern key_match_pattern
        {
            get
            {
                KeyMatchPattern kMatPat = KeyMatchPattern.exact;
                // The comparison is ordinal and case-sensitive, so "contains", "starts" and "ends"
                // map to their patterns. Any other value falls to exact, including null, "exact"
                // itself and "Starts".
                switch (key_match)
                {
                    case IDPConstants.contains:
                        kMatPat = KeyMatchPattern.contains;
                        break;
                    case IDPConstants.starts:
                        kMatPat = KeyMatchPattern.starts;
                        break;
                    case IDPConstants.ends:
                        kMatPat = KeyMatchPattern.ends;
                        break;
                    default:
                        kMatPat = KeyMatchPattern.exact;
                        break;
                }
                return kMatPat;
            }
        }
    }

    public class ExtractTextOutputUserData : IOutputUserData
    {
        public string o_type { get; set; }
        public object ocr_extract_text { get; set; }
    }
}

namespace ZALLATRA
{
    /// <summary>
    /// These are the string values that key_match is compared against in the switch above.
    /// </summary>
    public class IDPConstants
    {
        public const string index = "index";
        public const string contains = "contains";
        public const string starts = "starts";
        public const string ends = "ends";
        public const string exact = "exact";
    }
}
