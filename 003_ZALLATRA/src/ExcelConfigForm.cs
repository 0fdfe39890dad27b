using System;
using System.Drawing;
using System.Windows.Forms;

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

        public ExcelConfigForm()
        {
            logger.Entry(className + ".ExcelConfigForm");
            throw new NotImplementedException("[excel]");
        }

        public ExcelConfigForm(SwitchSheet switchSheet, ConfigBrowser configBrowser, out Point location)
        {
            logger.Entry(className + ".ExcelConfigForm(::)");
            throw new NotImplementedException("[excel]");
        }

        public void RedefineUI()
        {
            logger.Entry(className + ".RedefineUI");
            throw new NotImplementedException("[excel]");
        }
    }
}
