using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ZALLATRA
{
    /// <summary>
    /// Text box that shows PlaceHolderText in grey while it is empty and not focused. The
    /// placeholder is held as the box's own text, but Text reads empty while it shows, so callers
    /// only ever see what the user entered. removePlaceHolder() takes the placeholder away before
    /// text is filled in from code.
    /// </summary>
    public class ZALLATRATextBox : TextBox
    {
        private static RPALogger logger = RPALogger.GetLogger();
        static string className = "ZALLATRATextBox";

        private string placeHolderText = string.Empty;
        private bool isPlaceHolderShown = false;
        private Color textColor = SystemColors.WindowText;
        private Color placeHolderColor = Color.Gray;

        public ZALLATRATextBox()
        {
        }

        [Category("Appearance")]
        public string PlaceHolderText
        {
            get { return placeHolderText; }
            set
            {
                placeHolderText = value ?? string.Empty;
                if (isPlaceHolderShown)
                {
                    // Replaces the shown placeholder with the new one.
                    base.Text = placeHolderText;
                }
                else
                {
                    ShowPlaceHolder();
                }
            }
        }

        [Browsable(false)]
        public override string Text
        {
            get { return isPlaceHolderShown ? string.Empty : base.Text; }
            set
            {
                if (isPlaceHolderShown)
                {
                    removePlaceHolder();
                }
                base.Text = value;
                if (!Focused)
                {
                    ShowPlaceHolder();
                }
            }
        }

        public override Color ForeColor
        {
            get { return base.ForeColor; }
            set
            {
                textColor = value;
                if (!isPlaceHolderShown)
                {
                    base.ForeColor = value;
                }
            }
        }

        /// <summary>
        /// Takes a shown placeholder away and leaves the box empty in the normal text colour.
        /// </summary>
        public void removePlaceHolder()
        {
            string methodName = className + ".removePlaceHolder";
            logger.Entry(methodName);
            if (!isPlaceHolderShown)
            {
                return;
            }
            isPlaceHolderShown = false;
            base.Text = string.Empty;
            base.ForeColor = textColor;
        }

        /// <summary>
        /// Shows the placeholder when there is one and the box holds no text.
        /// </summary>
        private void ShowPlaceHolder()
        {
            if (isPlaceHolderShown || placeHolderText.Length == 0 || base.Text.Length > 0)
            {
                return;
            }
            textColor = base.ForeColor;
            isPlaceHolderShown = true;
            base.ForeColor = placeHolderColor;
            base.Text = placeHolderText;
        }

        protected override void OnEnter(EventArgs e)
        {
            removePlaceHolder();
            base.OnEnter(e);
        }

        protected override void OnLeave(EventArgs e)
        {
            base.OnLeave(e);
            ShowPlaceHolder();
        }
    }
}
