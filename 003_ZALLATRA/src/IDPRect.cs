namespace ZALLATRA
{
    /// <summary>
    /// Pixel rectangle of the IDP (PDF and OCR) configuration: x and y are the top-left corner,
    /// as stored in v_rect, k_rect and b_rect and as exchanged with the client app. A class, so
    /// a missing rectangle in the JSON stays null.
    /// </summary>
    public class Rect
    {
        public int x { get; set; }
        public int y { get; set; }
        public int width { get; set; }
        public int height { get; set; }

        /// <summary>
        /// Grows the rectangle in place by the given width and height deltas; 0 leaves it as it
        /// is.
        /// </summary>
        public void AdjustDelta(int deltaWidth, int deltaHeight)
        {
            width += deltaWidth;
            height += deltaHeight;
        }
    }

    /// <summary>
    /// Bounding box of the key text's words; delta_x is the gap between the first word found and
    /// the leftmost word, so the box can be placed again around the first word at run time.
    /// </summary>
    public class RectWithDelX : Rect
    {
        public int delta_x { get; set; }
    }
}
