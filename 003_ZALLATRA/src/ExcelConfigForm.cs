using System;
using System.Drawing;
using System.Windows.Forms;
using ZALLATRA.Properties;
using Timer = System.Windows.Forms.Timer;

namespace ZALLATRA
{
    /// <summary>
    /// Tip window shown beside Excel while the user picks a sheet, header row, range or table for an
    /// Excel configuration. It shows the current selection and reports confirm, cancel, timeout and
    /// validation through its handlers.
    /// </summary>
    class ExcelConfigForm : Form
    {
        private static RPALogger logger = RPALogger.GetLogger();
        static string className = "ExcelConfigForm";

        public event Action<object, EventArgs> completionHandler;
        public event Action<object, EventArgs> closeCallHandler;
        public event Action<object, EventArgs> timeoutHandler;
        public event Action<object, EventArgs> validationCallHandler;

        public Action childComplete;

        public ExcelConfigFormType FormType { get; set; }

        public ExcelConfigSelectionType CurrentSelectionType { get; set; }

        public ScreenAction action { get; set; }

        public string confirmedHeaderValue { get; set; }

        public string errorText { get; set; }

        public string HeaderRowValueText { get; set; }

        public string RangeKeyText { get; set; }

        public string RangeValueText { get; set; }

        public string SheetName { get; set; }

        public Point topLocation { get; set; }

        private readonly Label sheetLabel = new Label { AutoSize = true };
        private readonly Label headerLabel = new Label { AutoSize = true };
        private readonly Label rangeLabel = new Label { AutoSize = true };
        private readonly Label errorLabel = new Label { AutoSize = true, ForeColor = Color.Firebrick };
        private readonly Button headerIndicate = new Button { Name = ExcelAccessoryAction.HeaderIndicate.ToString(), Text = UITextConstants.INDICATE + " header", AutoSize = true };
        private readonly Button headerTick = new Button { Name = ExcelAccessoryAction.HeaderTick.ToString(), Text = "\u2713 header", AutoSize = true };
        private readonly Button rangeIndicate = new Button { Name = ExcelAccessoryAction.RangeIndicate.ToString(), Text = UITextConstants.INDICATE + " range", AutoSize = true };
        private readonly Button saveButton = new Button { Name = ExcelConfigAction.Save.ToString(), Text = "Save", AutoSize = true };
        private readonly Button cancelButton = new Button { Name = ExcelConfigAction.Cancel.ToString(), Text = "Cancel", AutoSize = true };
        private readonly Timer timeoutTimer = new Timer { Interval = AgentConstants.FIVE_MINUTES };
        private bool ended;

        /// <summary>
        /// The picker: labels for the sheet, header row and range, the buttons that switch what the
        /// user indicates, Save (Return) and Cancel; it times out after five minutes.
        /// </summary>
        public ExcelConfigForm()
        {
            logger.Entry(className + ".ExcelConfigForm");
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.Manual;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            topLocation = new Point(Math.Max(area.Left, area.Right - 360), area.Top + 20);
            FlowLayoutPanel buttons = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.LeftToRight };
            buttons.Controls.AddRange(new Control[] { headerIndicate, headerTick, rangeIndicate, saveButton, cancelButton });
            FlowLayoutPanel layout = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.TopDown, Padding = new Padding(8) };
            layout.Controls.AddRange(new Control[] { new PictureBox { Image = Resources.ic_excel, SizeMode = PictureBoxSizeMode.Zoom, Size = new Size(24, 24) },
                sheetLabel, headerLabel, rangeLabel, errorLabel, buttons });
            Controls.Add(layout);
            AcceptButton = saveButton;
            CancelButton = cancelButton;
            // Return then presses Save, not the first button.
            ActiveControl = saveButton;
            headerIndicate.Click += (sender, e) => { CurrentSelectionType = ExcelConfigSelectionType.Header; RedefineUI(); };
            rangeIndicate.Click += (sender, e) => { CurrentSelectionType = ExcelConfigSelectionType.Range; RedefineUI(); };
            headerTick.Click += (sender, e) => ConfirmHeader();
            saveButton.Click += (sender, e) => Save();
            cancelButton.Click += (sender, e) => Close();
            timeoutTimer.Tick += (sender, e) => End(timeoutHandler);
            Shown += (sender, e) => timeoutTimer.Start();
            FormClosed += (sender, e) =>
            {
                timeoutTimer.Stop();
                if (!ended)
                {
                    ended = true;
                    closeCallHandler?.Invoke(this, e);
                }
            };
        }

        /// <summary>
        /// The switch-sheet form: it shows the active sheet and stands at the returned location.
        /// </summary>
        public ExcelConfigForm(SwitchSheet switchSheet, ConfigBrowser configBrowser, out Point location) : this()
        {
            logger.Entry(className + ".ExcelConfigForm(::)");
            FormType = ExcelConfigFormType.Sheet;
            CurrentSelectionType = ExcelConfigSelectionType.Sheet;
            location = topLocation;
        }

        /// <summary>
        /// Lays the texts out again; the first call for a form not yet shown shows it at topLocation
        /// and then calls childComplete.
        /// </summary>
        public void RedefineUI()
        {
            logger.Entry(className + ".RedefineUI");
            bool hasHeader = FormType == ExcelConfigFormType.Header || FormType == ExcelConfigFormType.AnyRangeAndHeader;
            bool hasRange = FormType != ExcelConfigFormType.Header && FormType != ExcelConfigFormType.Sheet;
            sheetLabel.Text = UITextConstants.EXCEL_SELECTED_SHEET + ": " + SheetName;
            headerLabel.Visible = hasHeader;
            headerLabel.Text = UITextConstants.EXCEL_SELECTED_HEADER_ROW + ": " + (confirmedHeaderValue ?? HeaderRowValueText ?? UITextConstants.INVALID);
            rangeLabel.Visible = hasRange;
            rangeLabel.Text = (RangeKeyText ?? UITextConstants.EXCEL_SELECTED_RANGE) + ": " + (RangeValueText ?? UITextConstants.INVALID);
            errorLabel.Visible = ExtensionClass.IsNonNullNonEmpty(errorText);
            errorLabel.Text = errorText;
            headerIndicate.Visible = hasHeader && CurrentSelectionType != ExcelConfigSelectionType.Header;
            headerTick.Visible = CurrentSelectionType == ExcelConfigSelectionType.Header;
            rangeIndicate.Visible = hasRange && CurrentSelectionType != ExcelConfigSelectionType.Range;
            rangeIndicate.Name = (FormType == ExcelConfigFormType.Table ? ExcelAccessoryAction.TableIndicate : ExcelAccessoryAction.RangeIndicate).ToString();
            if (!Visible && !ended)
            {
                Location = topLocation;
                Show();
                childComplete?.Invoke();
            }
        }

        /// <summary>
        /// Takes the indicated header row; the validation handler may set errorText, which keeps the
        /// row unconfirmed.
        /// </summary>
        private void ConfirmHeader()
        {
            confirmedHeaderValue = HeaderRowValueText;
            errorText = null;
            validationCallHandler?.Invoke(this, EventArgs.Empty);
            if (ExtensionClass.IsNonNullNonEmpty(errorText))
            {
                confirmedHeaderValue = null;
            }
            RedefineUI();
        }

        private void Save()
        {
            if (CurrentSelectionType == ExcelConfigSelectionType.Header && confirmedHeaderValue == null)
            {
                ConfirmHeader();
                if (confirmedHeaderValue == null)
                {
                    return;
                }
            }
            if (CurrentSelectionType == ExcelConfigSelectionType.Range && RangeValueText == null)
            {
                errorText = UITextConstants.EXCEL_INVALID_RANGE;
                RedefineUI();
                return;
            }
            End(completionHandler);
        }

        private void End(Action<object, EventArgs> handler)
        {
            if (ended)
            {
                return;
            }
            ended = true;
            timeoutTimer.Stop();
            handler?.Invoke(this, EventArgs.Empty);
            Close();
        }
    }
}
