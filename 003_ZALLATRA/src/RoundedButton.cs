using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ZALLATRA
{
    /// <summary>
    /// Flat button painted as a rounded rectangle: filled with BackgroundColor (the BackColor),
    /// outlined with BorderColor when BorderSize is above 0, and its text drawn in TextColor (the
    /// ForeColor). A transparent background leaves only the border and the text. A disabled
    /// button is painted faded.
    /// </summary>
    public class RoundedButton : Button
    {
        private int borderSize = 0;
        private int borderRadius = 4;
        private Color borderColor = Color.FromArgb(20, 124, 237);

        public RoundedButton()
        {
            FlatStyle = FlatStyle.Flat;
            FlatAppearance.BorderSize = 0;
            BackColor = Color.FromArgb(20, 124, 237);
            ForeColor = Color.White;
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor, true);
        }

        [Category("Appearance")]
        public int BorderSize
        {
            get { return borderSize; }
            set { borderSize = value; Invalidate(); }
        }

        [Category("Appearance")]
        public int BorderRadius
        {
            get { return borderRadius; }
            set { borderRadius = value; Invalidate(); }
        }

        [Category("Appearance")]
        public Color BorderColor
        {
            get { return borderColor; }
            set { borderColor = value; Invalidate(); }
        }

        [Category("Appearance")]
        public Color BackgroundColor
        {
            get { return BackColor; }
            set { BackColor = value; }
        }

        [Category("Appearance")]
        public Color TextColor
        {
            get { return ForeColor; }
            set { ForeColor = value; }
        }

        private static GraphicsPath GetRoundedPath(RectangleF rect, float radius)
        {
            GraphicsPath path = new GraphicsPath();
            if (radius <= 0)
            {
                path.AddRectangle(rect);
                return path;
            }
            float diameter = Math.Min(radius * 2, Math.Min(rect.Width, rect.Height));
            path.StartFigure();
            path.AddArc(rect.X, rect.Y, diameter, diameter, 180, 90);
            path.AddArc(rect.Right - diameter, rect.Y, diameter, diameter, 270, 90);
            path.AddArc(rect.Right - diameter, rect.Bottom - diameter, diameter, diameter, 0, 90);
            path.AddArc(rect.X, rect.Bottom - diameter, diameter, diameter, 90, 90);
            path.CloseFigure();
            return path;
        }

        /// <summary>
        /// A disabled button shows its colours half way to the colour behind them.
        /// </summary>
        private Color Faded(Color color, Color behind)
        {
            if (Enabled || color.A == 0)
            {
                return color;
            }
            return Color.FromArgb(color.A, (color.R + behind.R) / 2, (color.G + behind.G) / 2, (color.B + behind.B) / 2);
        }

        private static TextFormatFlags AlignmentFlags(ContentAlignment alignment)
        {
            TextFormatFlags flags = TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis;
            switch (alignment)
            {
                case ContentAlignment.TopLeft: return flags | TextFormatFlags.Top | TextFormatFlags.Left;
                case ContentAlignment.TopCenter: return flags | TextFormatFlags.Top | TextFormatFlags.HorizontalCenter;
                case ContentAlignment.TopRight: return flags | TextFormatFlags.Top | TextFormatFlags.Right;
                case ContentAlignment.MiddleLeft: return flags | TextFormatFlags.VerticalCenter | TextFormatFlags.Left;
                case ContentAlignment.MiddleRight: return flags | TextFormatFlags.VerticalCenter | TextFormatFlags.Right;
                case ContentAlignment.BottomLeft: return flags | TextFormatFlags.Bottom | TextFormatFlags.Left;
                case ContentAlignment.BottomCenter: return flags | TextFormatFlags.Bottom | TextFormatFlags.HorizontalCenter;
                case ContentAlignment.BottomRight: return flags | TextFormatFlags.Bottom | TextFormatFlags.Right;
                default: return flags | TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter;
            }
        }

        protected override void OnPaint(PaintEventArgs pevent)
        {
            Graphics graphics = pevent.Graphics;
            // The corners outside the rounded shape show the parent's colour.
            Color surfaceColor = Parent != null ? Parent.BackColor : SystemColors.Control;
            if (surfaceColor.A == 255)
            {
                graphics.Clear(surfaceColor);
            }
            else
            {
                base.OnPaintBackground(pevent);
            }

            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            float inset = borderSize > 0 ? borderSize / 2f : 0f;
            RectangleF shape = new RectangleF(inset, inset, Width - 1 - 2 * inset, Height - 1 - 2 * inset);
            using (GraphicsPath path = GetRoundedPath(shape, borderRadius))
            {
                Color fillColor = Faded(BackColor, surfaceColor);
                if (fillColor.A > 0)
                {
                    using (SolidBrush brush = new SolidBrush(fillColor))
                    {
                        graphics.FillPath(brush, path);
                    }
                }
                Color outlineColor = Faded(borderColor, surfaceColor);
                if (borderSize > 0 && outlineColor.A > 0)
                {
                    using (Pen pen = new Pen(outlineColor, borderSize))
                    {
                        pen.Alignment = PenAlignment.Center;
                        graphics.DrawPath(pen, path);
                    }
                }
            }
            graphics.SmoothingMode = SmoothingMode.Default;

            // Text on a filled button keeps its colour against the faded fill.
            Color textColor = BackColor.A > 0 ? ForeColor : Faded(ForeColor, surfaceColor);
            Rectangle textBounds = new Rectangle(Padding.Left + 2, Padding.Top, Width - Padding.Horizontal - 4, Height - Padding.Vertical);
            TextRenderer.DrawText(graphics, Text, Font, textBounds, textColor, AlignmentFlags(TextAlign));
        }
    }
}
