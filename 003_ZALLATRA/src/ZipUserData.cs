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
                // "none" maps to the default level, the same as "normal", so it does not turn
                // compression off.
                switch (comp)
                {
                    case FilesAndFolderConstants.none: return Deflater.CompressionLevel.DEFAULT_COMPRESSION;
                    case FilesAndFolderConstants.low: return Deflater.CompressionLevel.BEST_SPEED;
                    case FilesAndFolderConstants.normal: return Deflater.CompressionLevel.DEFAULT_COMPRESSION;
                    case FilesAndFolderConstants.high: return Deflater.CompressionLevel.BEST_COMPRESSION;
                    // Null or unrecognised values also use the default level.
                    default: return Deflater.CompressionLevel.DEFAULT_COMPRESSION;
                }
            }
        }
    }
}
