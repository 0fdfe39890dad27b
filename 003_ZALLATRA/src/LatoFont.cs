using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Runtime.InteropServices;

namespace ZALLATRA
{
    /// <summary>
    /// Fonts of the embedded Lato faces (Properties.Resources.Lato_Regular, Lato_Semibold,
    /// Lato_Bold). Each face is loaded once into its own private font collection, so every style
    /// has exactly one family; the fonts are not installed on the system. Where the graphics
    /// library cannot use a private font (Mono's libgdiplus reports its family as not found),
    /// the face is asked for by name, which finds an installed Lato or else the default font.
    /// </summary>
    static class LatoFont
    {
        private static RPALogger logger = RPALogger.GetLogger();
        static string className = "LatoFont";

        private static readonly object fontLock = new object();
        private static readonly Dictionary<LatoFontStyle, PrivateFontCollection> fontCollections = new Dictionary<LatoFontStyle, PrivateFontCollection>();

        [DllImport("gdi32.dll")]
        private static extern IntPtr AddFontMemResourceEx(IntPtr pbFont, uint cbFont, IntPtr pdv, [In] ref uint pcFonts);

        /// <summary>
        /// A Lato font of the given size in points. Bold is the Bold face drawn with FontStyle.Bold;
        /// Regular and SemiBold are their own faces drawn regular.
        /// </summary>
        public static Font Font(int size, LatoFontStyle style)
        {
            FontStyle fontStyle = style == LatoFontStyle.Bold ? FontStyle.Bold : FontStyle.Regular;
            FontFamily family = GetFamily(style);
            if (family == null)
            {
                return new Font(style == LatoFontStyle.SemiBold ? "Lato Semibold" : "Lato", size, fontStyle, GraphicsUnit.Point);
            }
            if (!family.IsStyleAvailable(fontStyle))
            {
                fontStyle = FontStyle.Regular;
            }
            return new Font(family, size, fontStyle, GraphicsUnit.Point);
        }

        /// <summary>
        /// The private family of the style, or null when it could not be loaded or is not usable.
        /// </summary>
        private static FontFamily GetFamily(LatoFontStyle style)
        {
            string methodName = className + ".GetFamily";
            lock (fontLock)
            {
                PrivateFontCollection collection;
                if (!fontCollections.TryGetValue(style, out collection))
                {
                    collection = LoadFont(style);
                    if (collection != null)
                    {
                        try
                        {
                            // Measuring is where an unusable private font fails.
                            using (Font probe = new Font(collection.Families[0], 10, FontStyle.Regular, GraphicsUnit.Point))
                            {
                                probe.GetHeight();
                            }
                        }
                        catch (Exception ex)
                        {
                            logger.Info(methodName, "Embedded Lato font not usable here, using the font by name: " + ex.Message);
                            collection = null;
                        }
                    }
                    fontCollections[style] = collection;
                }
                if (collection == null || collection.Families.Length == 0)
                {
                    return null;
                }
                return collection.Families[0];
            }
        }

        private static PrivateFontCollection LoadFont(LatoFontStyle style)
        {
            string methodName = className + ".LoadFont";
            logger.Entry(methodName);
            try
            {
                byte[] fontData;
                switch (style)
                {
                    case LatoFontStyle.Bold:
                        fontData = Properties.Resources.Lato_Bold;
                        break;
                    case LatoFontStyle.SemiBold:
                        fontData = Properties.Resources.Lato_Semibold;
                        break;
                    default:
                        fontData = Properties.Resources.Lato_Regular;
                        break;
                }
                // The memory is never freed: the collection reads the font from it for as long
                // as the process runs.
                IntPtr fontPtr = Marshal.AllocCoTaskMem(fontData.Length);
                Marshal.Copy(fontData, 0, fontPtr, fontData.Length);
                PrivateFontCollection collection = new PrivateFontCollection();
                collection.AddMemoryFont(fontPtr, fontData.Length);
                // GDI text (TextRenderer, which labels and buttons use) only sees a memory font
                // that is also added to GDI. gdi32 does not exist outside Windows, where GDI+
                // alone draws the text.
                try
                {
                    uint fontCount = 0;
                    AddFontMemResourceEx(fontPtr, (uint)fontData.Length, IntPtr.Zero, ref fontCount);
                }
                catch (Exception ex)
                {
                    logger.Info(methodName, "GDI font registration not available: " + ex.Message);
                }
                return collection;
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
                return null;
            }
        }
    }
}
