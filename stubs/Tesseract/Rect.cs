// Stand-in for the Tesseract .NET wrapper's Tesseract.Rect: a pixel rectangle of the image,
// top-left corner plus size, as used for the region of interest and the bounding boxes.
namespace Tesseract
{
    public struct Rect
    {
        public static readonly Rect Empty = new Rect();

        public Rect(int x, int y, int width, int height)
        {
            X1 = x;
            Y1 = y;
            Width = width;
            Height = height;
        }

        public int X1 { get; }
        public int Y1 { get; }
        public int Width { get; }
        public int Height { get; }
        public int X2 { get { return X1 + Width; } }
        public int Y2 { get { return Y1 + Height; } }

        public override string ToString()
        {
            return string.Format("[Rect X={0}, Y={1}, Width={2}, Height={3}]", X1, Y1, Width, Height);
        }
    }
}
