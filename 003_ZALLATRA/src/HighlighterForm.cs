using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZALLATRA
{
    /// <summary>
    /// The frame drawn around the element under the pointer while an element is captured or an
    /// app recorded (ZALLATRAAutomation.highlighter): a borderless, topmost window that lets clicks
    /// through and never takes the focus. The tracker shows and hides it from its own thread, so
    /// Visible passes to the thread that made it.
    /// </summary>
    internal class HighlighterForm : Form
    {
        /// <summary>
        /// Width of the frame, drawn outside the element's rectangle.
        /// </summary>
        public const int BORDER = 3;
        private const int WS_EX_TRANSPARENT = 0x00000020;
        private const int WS_EX_TOOLWINDOW = 0x00000080;
        private const int WS_EX_LAYERED = 0x00080000;
        private const int WS_EX_NOACTIVATE = 0x08000000;

        public HighlighterForm()
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            TopMost = true;
            BackColor = Color.Magenta;
            TransparencyKey = Color.Magenta;
            // The handle is made now, on the UI thread, so that later calls from the tracker's
            // thread find it.
            CreateHandle();
        }

        protected override bool ShowWithoutActivation { get { return true; } }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams createParams = base.CreateParams;
                createParams.ExStyle |= WS_EX_TRANSPARENT | WS_EX_TOOLWINDOW | WS_EX_LAYERED | WS_EX_NOACTIVATE;
                return createParams;
            }
        }

        protected override void SetVisibleCore(bool value)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => SetVisibleCore(value)));
                return;
            }
            base.SetVisibleCore(value);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            using (Pen pen = new Pen(Color.Red, BORDER))
            {
                e.Graphics.DrawRectangle(pen, BORDER / 2, BORDER / 2, Width - BORDER, Height - BORDER);
            }
        }
    }
}
