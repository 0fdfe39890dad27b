/*
 * Shows a small, fixed-size, topmost window that starts and stops a recording through a
 * RecordingController, which holds this form as its view. On load the form lays out its own
 * controls, places itself near the top-right of the primary screen and shows the start prompt. The
 * first button press sets StartRecording and swaps in the stop prompt. The second press runs
 * StopRecording on a worker thread and closes the form in code. Any other close reports Cancelled,
 * and the manualClose flag tells the two kinds of close apart.
 */
namespace ZALLATRA
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class RecordingViewForm : Form
    {
        /// <summary>
        /// PreviewKeyDown sets this for Return or Space, and the next Click clears it without
        /// toggling, so the keyboard cannot start or stop recording.
        /// </summary>
        private bool enterOrSpaceKeyPressed;
        public RecordingController controller;
        private IContainer components;
        private Panel panel;
        private RichTextBox richTextBox;
        private PictureBox pictureBox;
        private PictureBox panelPictureBox;
        private Label panelLabel;
        private Button panelCloseButton;
        private Button panelHelpButton;
        private RoundedButton startStopButton;
        private string className = "RecordingViewForm";

        private RPALogger logger = RPALogger.GetLogger();

        /// <summary>
        /// This text is RTF and is loaded through richTextBox.Rtf, while the stop model's text is
        /// plain and is assigned through Text.
        /// </summary>
        private RecordingViewModel startModel = new RecordingViewModel("{\\rtf1\\ansi{\\fonttbl\\f0\\fnil\\fcharset0 Lato - Regular;\\f1\\fnil\\fcharset0 Lato-Semibold;}{\\colortbl;\\red255\\green255\\blue255;}\\ql\\f0\\fs20Click \\f1\\b Start \\f0\\b0 to begin recording}", Properties.Resources.img_record, "Start");

        private RecordingViewModel stopModel = new RecordingViewModel("Recording in progress", Properties.Resources.img_recording, "Stop");
        /// <summary>
        /// Only CloseForm clears this, so OnClosing reports Cancelled just for closes the user
        /// starts.
        /// </summary>
        private bool manualClose = true;

        public RecordingViewForm()
        {
            this.controller = new RecordingController { view = this };
            this.InitializeComponent();
            NativeUtils.SendMessage(this.Handle, 128, 1, Properties.Resources.SystemTrayApp.Handle);
        }

        public void CloseForm()
        {
            // The flag is cleared before Close so that OnClosing does not report Cancelled, and
            // Invoke lets a non-UI thread call this method.
            this.manualClose = false;
            Invoke(new Action(() =>
            {
                this.Close();
            }));
        }

        private void RecordingView_Load(object sender, EventArgs e)
        {
            string methodName = className + ".RecordingView_Load";
            logger.Entry(methodName);
            this.controller.SetState(RecodingViewState.Initial);
            var titleLabelFont = LatoFont.Font(10, LatoFontStyle.SemiBold);
            this.panelLabel.Font = titleLabelFont;
            this.startStopButton.Font = AgentConstants.Button_Font;
            this.richTextBox.Font = LatoFont.Font(10, LatoFontStyle.Regular);
            var PADDING = 15;
            var WINDOW_WIDTH = 400;

            // The width is fixed first because the panel width below is derived from it, which
            // makes it 398 for a 400-wide window.
            Size = new Size(WINDOW_WIDTH, 0);

            // The header panel gets zero height and is hidden, so the picture box top is 0 + 15 +
            // 7 = 22.
            panel.Bounds = new Rectangle(1, 1, Width - 2, 0);
            panel.Visible = false;

            this.panelPictureBox.Location = new Point(10, PADDING / 2);

            this.panelLabel.Location = new Point(this.panelPictureBox.Right + PADDING / 2, 10);

            this.panelCloseButton.Bounds = new Rectangle(this.panel.Width - PADDING - 15, 10, 15, 20);
            this.panelHelpButton.Bounds = new Rectangle(this.panelCloseButton.Left - PADDING - 20, 10, 20, 20);
            this.pictureBox.Bounds = new Rectangle(PADDING, panel.Height + PADDING + PADDING / 2, 75, 50);
            // For a 398-wide panel, the button's left edge is 398 - 15 - 80 = 303, and it is
            // aligned with the picture box top.
            this.startStopButton.Bounds = new Rectangle(this.panel.Width - PADDING - 80, this.pictureBox.Top, 80, 37);
            // The width fills the gap between the picture and the button, less margins: 303 - (90
            // + 45) = 168.
            this.richTextBox.Bounds = new Rectangle(this.pictureBox.Right + PADDING, this.startStopButton.Top, this.startStopButton.Left - (this.pictureBox.Right + 3 * PADDING), 50);

            this.pictureBox.Image = this.startModel.image;
            this.startStopButton.Text = this.startModel.buttonTitle;
            this.richTextBox.Rtf = this.startModel.text;

            // Despite its name, this holds the screen width minus the window width, so on a 1920
            // screen a 400 window sits at x = 1480.
            var SCREEN_WIDTH = Screen.PrimaryScreen.Bounds.Width - this.Size.Width;
            Location = new Point(SCREEN_WIDTH - 40, 40);

            // The height is 72 + 15 + 45 = 132, and pinning the minimum and maximum sizes to it
            // stops any resizing.
            Size = new Size(WINDOW_WIDTH + 18, this.pictureBox.Bottom + PADDING + 45);
            MinimumSize = Size;
            MaximumSize = Size;

            // The form re-asserts TopMost whenever it loses activation.
            Deactivate += delegate (Object form, EventArgs eventArgs)
            {
                ((Form)form).TopMost = true;
            };

            // This one-shot timer sets TopMost 100 ms after load and then stops itself.
            Timer timer = new Timer();
            timer.Interval = 100;
            timer.Tick += delegate (Object myObject, EventArgs myEventArgs)
            {
                ((Timer)myObject).Stop();
                this.TopMost = true;
            };
            timer.Start();
        }

        public void StartStopToggle()
        {
            logger.Entry(className + ".StartStopToggle");

            // Once the toggle is pressed, both close controls are removed.
            this.ControlBox = false;
            this.panelCloseButton.Visible = false;

            // The button caption serves as the state, so "Start" means recording has not begun.
            if (this.startStopButton.Text.Equals(this.startModel.buttonTitle))
            {
                this.controller.SetState(RecodingViewState.StartRecording);

                this.startStopButton.Text = this.stopModel.buttonTitle;
                this.pictureBox.Image = this.stopModel.image;
                this.richTextBox.Text = this.stopModel.text;
            }
            else
            {
                // StopRecording runs on a separate thread so the form can close without waiting
                // for it.
                System.Threading.Thread thread = new System.Threading.Thread(delegate ()
                {
                    this.controller.SetState(RecodingViewState.StopRecording);
                });
                thread.Start();
                this.CloseForm();
            }
        }

        private void button_start_stop_Click(object sender, EventArgs e)
        {
            string methodName = className + ".button_start_stop_Click";
            logger.Entry(methodName);

            if (this.enterOrSpaceKeyPressed)
            {
                this.enterOrSpaceKeyPressed = false;
            }
            else
            {
                this.StartStopToggle();
            }
        }

        private void StartStopButton_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Space)
            {
                this.enterOrSpaceKeyPressed = true;
            }
        }

        private void Help_Click(object sender, EventArgs e)
        {
            logger.Entry(className + ".Help_Click");
        }

        /// <summary>
        /// Closes started by the user report Cancelled to the controller, while closes through
        /// CloseForm do not.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (this.manualClose)
            {
                this.controller.SetState(RecodingViewState.Cancelled);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// This is designer setup, and most of the positions, sizes and rich text set here are
        /// replaced in RecordingView_Load. The window icon is built from the title-bar bitmap with
        /// white made transparent.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(RecordingViewForm));
            this.richTextBox = new System.Windows.Forms.RichTextBox();
            this.startStopButton = new RoundedButton();
            this.panel = new System.Windows.Forms.Panel();
            this.panelPictureBox = new System.Windows.Forms.PictureBox();
            this.panelLabel = new System.Windows.Forms.Label();
            this.panelCloseButton = new System.Windows.Forms.Button();
            this.panelHelpButton = new System.Windows.Forms.Button();
            this.pictureBox = new System.Windows.Forms.PictureBox();
            this.panel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // richTextBox
            // 
            this.richTextBox.BackColor = this.BackColor;
            this.richTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.richTextBox.Location = new System.Drawing.Point(113, 74);
            this.richTextBox.Margin = new System.Windows.Forms.Padding(2);
            this.richTextBox.Name = "richTextBox";
            this.richTextBox.ReadOnly = true;
            this.richTextBox.Size = new System.Drawing.Size(258, 5);
            this.richTextBox.TabIndex = 1;
            this.richTextBox.TabStop = false;
            this.richTextBox.BackColor = Color.White;
            this.richTextBox.Text= "{\\rtf1\\ansi{\\fonttbl\\f0\\fnil\\fcharset0 Lato - Regular;\\f1\\fnil\\fcharset0 Lato-Semibold;}{\\colortbl;\\red255\\green255\\blue255;}\\ql\\f0\\fs20Click \\f1\\b Start \\f0\\b0 to begin recording}";
            // 
            // startStopButton
            // 
            this.startStopButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(26)))), ((int)(((byte)(179)))), ((int)(((byte)(148)))));
            this.startStopButton.BackgroundColor = System.Drawing.Color.FromArgb(((int)(((byte)(20)))), ((int)(((byte)(124)))), ((int)(((byte)(237)))));
            this.startStopButton.BorderColor = System.Drawing.Color.Transparent;
            this.startStopButton.BorderRadius = 4;
            this.startStopButton.BorderSize = 0;
            this.startStopButton.FlatAppearance.BorderSize = 0;
            this.startStopButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.startStopButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
            this.startStopButton.ForeColor = System.Drawing.Color.White;
            this.startStopButton.Location = new System.Drawing.Point(407, 74);
            this.startStopButton.Name = "startStopButton";
            this.startStopButton.Size = new System.Drawing.Size(70, 32);
            this.startStopButton.TabIndex = 0;
            this.startStopButton.Text = "Start";
            this.startStopButton.TextColor = System.Drawing.Color.White;
            this.startStopButton.UseVisualStyleBackColor = false;
            this.startStopButton.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.StartStopButton_PreviewKeyDown);
            this.startStopButton.Click += new System.EventHandler(this.button_start_stop_Click);
            // 
            // panel
            // 
            this.panel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.panel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(245)))), ((int)(((byte)(246)))), ((int)(((byte)(248)))));
            this.panel.Controls.Add(this.panelPictureBox);
            this.panel.Controls.Add(this.panelLabel);
            this.panel.Controls.Add(this.panelCloseButton);
            this.panel.Controls.Add(this.panelHelpButton);
            this.panel.Location = new System.Drawing.Point(1, 1);
            this.panel.Name = "panel";
            this.panel.Size = new System.Drawing.Size(499, 40);
            this.panel.TabIndex = 0;
            // 
            // panelPictureBox
            // 
            this.panelPictureBox.Enabled = false;
            this.panelPictureBox.Image = global::ZALLATRA.Properties.Resources.ic_title_bar;
            this.panelPictureBox.Location = new System.Drawing.Point(8, 5);
            this.panelPictureBox.Name = "panelPictureBox";
            this.panelPictureBox.Size = new System.Drawing.Size(21, 26);
            this.panelPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.panelPictureBox.TabIndex = 0;
            this.panelPictureBox.TabStop = false;
            // 
            // panelLabel
            // 
            this.panelLabel.AutoSize = true;
            this.panelLabel.Enabled = false;
            this.panelLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            this.panelLabel.Location = new System.Drawing.Point(30, 10);
            this.panelLabel.Name = "panelLabel";
            this.panelLabel.Size = new System.Drawing.Size(218, 17);
            this.panelLabel.TabIndex = 1;
            this.panelLabel.Text = " Evdeza RPA - Windows App Recorder";
            this.panelLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // panelCloseButton
            // 
            this.panelCloseButton.BackgroundImage = global::ZALLATRA.Properties.Resources.bar_close;
            this.panelCloseButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.panelCloseButton.FlatAppearance.BorderSize = 0;
            this.panelCloseButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.panelCloseButton.Location = new System.Drawing.Point(472, 10);
            this.panelCloseButton.Name = "panelCloseButton";
            this.panelCloseButton.Size = new System.Drawing.Size(15, 20);
            this.panelCloseButton.TabStop = false;
            // 
            // panelHelpButton
            // 
            this.panelHelpButton.BackgroundImage = global::ZALLATRA.Properties.Resources.bar_help;
            this.panelHelpButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.panelHelpButton.FlatAppearance.BorderSize = 0;
            this.panelHelpButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.panelHelpButton.Location = new System.Drawing.Point(436, 10);
            this.panelHelpButton.Name = "panelHelpButton";
            this.panelHelpButton.Size = new System.Drawing.Size(20, 20);
            this.panelHelpButton.TabStop = false;
            this.panelHelpButton.Click += new System.EventHandler(this.Help_Click);
            this.panelHelpButton.Visible = false;
            // 
            // pictureBox
            // 
            this.pictureBox.InitialImage = global::ZALLATRA.Properties.Resources.img_record;
            this.pictureBox.Location = new System.Drawing.Point(9, 56);
            this.pictureBox.Name = "pictureBox";
            this.pictureBox.Size = new System.Drawing.Size(90, 77);
            this.pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox.TabIndex = 2;
            this.pictureBox.TabStop = false;
            // 
            // RecordingView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.Controls.Add(this.panel);
            this.Controls.Add(this.richTextBox);
            this.Controls.Add(this.pictureBox);
            this.Controls.Add(this.startStopButton);
            this.ForeColor = System.Drawing.Color.Black;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MinimizeBox = false;
            this.MaximizeBox = false;
            using (var bitmap = global::ZALLATRA.Properties.Resources.ic_title_bar)
            {
                bitmap.MakeTransparent(Color.White);
                var ptr = bitmap.GetHicon();
                this.Icon = Icon.FromHandle(ptr);
            }
            this.Name = "RecordingView";
            this.Text = " Evdeza RPA - Windows App Recorder";
            this.Load += new System.EventHandler(this.RecordingView_Load);
            this.panel.ResumeLayout(false);
            this.panel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
