/*
 * Zip options: a compression string and a password marked MaskKey. compressionLevel maps the
 * string to a SharpZipLib Deflater level and is kept out of JSON.
 */
using ICSharpCode.SharpZipLib.Zip.Compression;
using Newtonsoft.Json;

namespace ZALLATRA
{
    public class ZipUserData
    {
        public string comp { get; set; }
        [MaskKey] public string o_pass { get; set; }

        [JsonIgnore]
        public Deflater.CompressionLevel compressionLevel
        {
            get
            {
                // "none" stores the data uncompressed (level 0).
                switch (comp)
                {
                    case FilesAndFolderConstants.none: return Deflater.CompressionLevel.NO_COMPRESSION;
                    // "low" uses the fastest level, giving up some size for speed.
                    case FilesAndFolderConstants.low: return Deflater.CompressionLevel.BEST_SPEED;
                    case FilesAndFolderConstants.normal: return Deflater.CompressionLevel.DEFAULT_COMPRESSION;
                    case FilesAndFolderConstants.high: return Deflater.CompressionLevel.BEST_COMPRESSION;
                    // Null or any unknown string, such as "medium", gets the same default level as
                    // "normal".
                    default: return Deflater.CompressionLevel.DEFAULT_COMPRESSION;
                }
            }
        }
    }
}
