/*
 * Holds a rectangle as origin plus size in plain ints, with field-wise comparison and in-place
 * copy.
 */
namespace ZALLATRA
{
    // ─────────────────────────────────────────────────────────────────────────
    // RECT: screen-space bounding rectangle used by MouseTracker and the
    // automation base layer.
    // ─────────────────────────────────────────────────────────────────────────
    public struct RECT
    {
        public int X, Y, Width, Height;

        public bool IsEqual(RECT rec) =>
            X == rec.X && Y == rec.Y && Width == rec.Width && Height == rec.Height;

        /// <summary>
        /// Mutates in place; called on a readonly field or a returned copy, the change is lost.
        /// </summary>
        public void Copy(RECT rec)
        {
            X = rec.X; Y = rec.Y; Width = rec.Width; Height = rec.Height;
        }

        public static RECT ZeroRECT() => new RECT { X = 0, Y = 0, Width = 0, Height = 0 };
    }
}
