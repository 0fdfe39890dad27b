/*
 * Data contracts for PDF tasks read with Newtonsoft.Json, plus constants for the index key, match
 * kinds and the field-indicate subtype. ExtractTextUserData.pageNumbers turns a page pattern into
 * a sorted list of page numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace ZALLATRA.PDFProcessing
{
    public class IDPConstants
    {
        public const string index = "index";
        public const string contains = "contains";
        public const string starts = "starts";
        public const string ends = "ends";
        public const string exact = "exact";
    }

    public class IDPSubtypeConstants
    {
        public const string fieldIndicate = "field_indicate";
    }

    public class DocumentConfig
    {
    }

    public class PDFUserData
    {
        public BrowsePath[] path { get; set; }
        public BrowsePath[] exec_path { get; set; }
        public TextExistsUserData exist { get; set; }
        public ExtractTextUserData get_text { get; set; }
        public FormFillerUserData form_filler { get; set; }
    }

    public class TextExistsUserData
    {
        public string text { get; set; }
    }

    public class TextExistsResponse : IOutputUserData
    {
        /// <summary>
        /// Populate fills a missing text_exists with the default value, false.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool text_exists { get; set; }
    }

    public class ExtractTextUserData
    {
        /// <summary>
        /// A missing r_mode is filled with the enum's default value.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public ExtractTextReadMode r_mode { get; set; }

        public string page_no { get; set; }

        public ExtractTextUserDataField[] fields { get; set; }

        public ExtractTextUserDataKeyValue[] k_value { get; set; }

        /// <summary>
        /// Whitespace is removed, then each comma item is a page or an inclusive range: "1-3, 5"
        /// gives [1, 2, 3, 5]. A reversed range such as "5-3" adds nothing, and duplicates are
        /// kept. An item with two dashes throws; empty or non-numeric parts throw FormatException
        /// from int.Parse.
        /// </summary>
        public int[] pageNumbers(string pageNoPattern)
        {
            // An empty pattern returns null, not an empty array.
            if (pageNoPattern.IsNullOrEmpty())
            {
                return null;
            }

            var values = new List<int>();
            foreach (var item in Regex.Replace(pageNoPattern, @"\s+", "").Split(','))
            {
                var parts = item.Split('-');
                if (parts.Length == 2)
                {
                    var start = int.Parse(parts[0]);
                    var end = int.Parse(parts[1]);
                    for (var single = start; single <= end; single++) {
                        values.Add(single);
                    }
                }
                else if (parts.Length == 1)
                {
                    var number = int.Parse(parts[0]);
                    values.Add(number);
                }
                else
                {
                    throw new Exception("Wrong page_no received");
                }
            }
            
            values.Sort();
            return values.ToArray();
        }
    }

    public class ExtractTextUserDataField
    {
        public string image { get; set; }
        public string name { get; set; }
        /// <summary>
        /// Here page_no is a single int, while ExtractTextUserData.page_no is a string pattern for
        /// pageNumbers.
        /// </summary>
        public int page_no { get; set; }
        public Rect v_rect { get; set; }
    }
}
