/*
 * Applies number format, alignment, font and fill settings from the task configuration to one
 * selected block of a worksheet. ValidateRunServerContract requires the user data, its selector
 * and the format config before Run uses them. Run resolves the sheet, checks that protection
 * permits formatting, builds the range from the selector mode and calls DataType, Alignment, Font
 * and Fill in that order on the same range. Nothing is undone on failure, so an error in a later
 * step leaves earlier formatting applied.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.Drawing;
using System.Linq;
using Excel = Microsoft.Office.Interop.Excel;

namespace ZALLATRA
{
    class FormatData : ExcelAutomationTask
    {
        private static string classname = "FormatData";        

        public override string configPopupTitle { get { return "Format Excel"; } }

        /// <summary>
        /// Checks every block Run reads, so a missing part fails before any sheet is touched.
        /// </summary>
        public override void ValidateRunServerContract()
        {
            base.ValidateRunServerContract();
            if ((runTaskData.rpa_config.excel_user_data == null) || (runTaskData.rpa_config.excel_user_data.selector == null))
            {
                throw new InvalidServerContractException("Userdata must not be null");
            }
            if ((runTaskData.rpa_config.excel_config == null) || (runTaskData.rpa_config.excel_config.format == null))
            {
                throw new InvalidServerContractException("Config data must not be null");
            }
        }

        public override bool Config(ref object confOut, object confIn = null)
        {
            return base.Config(ref confOut, confIn);
        }

        public override void Run()
        {
            string method = classname + ".Run";
            logger.Entry(method);

            ExcelUserData userData = runTaskData.rpa_config.excel_user_data;
            FormatConfig formatData = runTaskData.rpa_config.excel_config.format;

            try
            {
                Worksheet worksheet = workbook.Worksheets[rpaCommand.ReplaceText(userData.sheet_name, 1)];
                // A protected sheet is formatted only when its protection allows formatting cells,
                // rows and columns all together; an unprotected sheet skips this check.
                if (worksheet.ProtectContents)
                {
                    if (!(worksheet.Protection.AllowFormattingCells && worksheet.Protection.AllowFormattingRows && worksheet.Protection.AllowFormattingColumns))
                    {
                        throw new ExcelSheetProtectedException("Excel sheet protection does not allow this operation");
                    }
                }

                worksheet.Activate();
                ExcelDataSelector selector = userData.selector;
                Microsoft.Office.Interop.Excel.Range _range = null;
                // Cell takes an address, Row a row number, Column a column resolved through
                // ColumnForAlphanumericIndex, and SpecificRange a rectangle built from column and
                // row bounds; every text value passes through ReplaceText first.
                switch (selector.dataSelectFrom)
                {
                    case ExcelDataFrom.Cell:
                        _range = worksheet.Range[rpaCommand.ReplaceText(selector.cell_addr, 1)];
                        break;
                    case ExcelDataFrom.Row:
                        _range = worksheet.Rows[rpaCommand.ReplaceText(selector.row_no, 1)];
                        break;
                    case ExcelDataFrom.Column:
                        _range = ColumnForAlphanumericIndex(worksheet, rpaCommand.ReplaceText(selector.col_no, 1));
                        break;
                    case ExcelDataFrom.SpecificRange:
                        Microsoft.Office.Interop.Excel.Range From_Col = ColumnForAlphanumericIndex(worksheet, rpaCommand.ReplaceText(selector.col_from, 1));
                        Microsoft.Office.Interop.Excel.Range To_Col = ColumnForAlphanumericIndex(worksheet, rpaCommand.ReplaceText(selector.col_to, 1));

                        Microsoft.Office.Interop.Excel.Range _fromCell = worksheet.Range[ColumnNameOfRange(From_Col) + rpaCommand.ReplaceText(selector.row_from, 1)];
                        Microsoft.Office.Interop.Excel.Range _toCell = worksheet.Range[ColumnNameOfRange(To_Col) + rpaCommand.ReplaceText(selector.row_to, 1)];
                        _range = worksheet.Range[_fromCell, _toCell];
                        break;
                    // An unknown selector mode raises InvalidOperationException, which goes
                    // through the catch block below.
                    default:
                        throw new InvalidOperationException();
                }
                DataType(_range, formatData);
                Alignment(_range, formatData);
                Font(_range, formatData);
                Fill(_range, formatData);
            }
            catch (Exception e)
            {
                // Specific COM HResult codes map to invalid-range and missing-sheet exceptions and
                // any ArgumentException to a duplicate-column error; anything else is rethrown.
                if (e.HResult == -2147352571 || e.HResult == -2146827284)
                {
                    if (e.Message.Contains("HRESULT"))
                        throw new ExcelInvalidRangeException("Invalid cell address or range provided.");
                }

                if (e.HResult == -2147352565)
                    throw new ExcelSheetNotFoundException("Sheet does not exist.");

                if (e is ArgumentException)
                    throw new ExcelDuplicateHeadersFoundException("Duplicate Column name found");

                throw e;
            }
        }

        /// <summary>
        /// Builds an Excel number format: "0", or "#,###" with thousands separators, followed by a
        /// dot and one zero per decimal place. For example t_sep true with precision "2" gives
        /// "#,###.00", and t_sep false with "3" gives "0.000".
        /// </summary>
        private string NumberFormat(DataType dt)
        {
            String format = "0";
            if (dt.t_sep)
            {
                format = "#,###";
            }
            int decimalPrec = 0;
            // Text that does not parse, and zero or negative values, leave decimalPrec at or below
            // zero, so no decimal part is added.
            int.TryParse(rpaCommand.ReplaceText(dt.decimalPrecision, 1), out decimalPrec);
            if (decimalPrec > 0)
            {
                string zeroFormat = "";
                for (int i = 0; i < decimalPrec; i++)
                    zeroFormat += "0";

                format += "." + zeroFormat;
            }
            return format;
        }

        private void DataType(Excel.Range range, FormatConfig format)
        {
            // Date and time formats are used as given, while the currency symbol and custom
            // formats go through ReplaceText; an unlisted value leaves the existing format in
            // place.
            switch (format.dataFormat)
            {
                case DataFormat.general:
                    range.NumberFormat = "";
                    break;
                case DataFormat.number:
                    range.NumberFormat = NumberFormat(format.dt);
                    break;
                case DataFormat.date:
                    range.NumberFormat = format.dt.date_format;
                    break;
                case DataFormat.time:
                    range.NumberFormat = format.dt.time_format;
                    break;
                case DataFormat.percentage:
                    // Precision "1" without separators gives "0.0%".
                    range.NumberFormat = NumberFormat(format.dt) + "%";
                    break;
                case DataFormat.currency:
                    // The symbol is put in front, e.g. "$" with "#,###.00" gives "$#,###.00".
                    range.NumberFormat = rpaCommand.ReplaceText(format.dt.symbol, 1) + NumberFormat(format.dt);
                    break;
                case DataFormat.text:
                    range.NumberFormat = "@";
                    break;
                case DataFormat.custom:
                    range.NumberFormat = rpaCommand.ReplaceText(format.dt.custom, 1);
                    break;
            }
            // The format is reapplied in its locale form, as read back from NumberFormatLocal.
            range.NumberFormatLocal = range.NumberFormatLocal;
        }

        private void Alignment(Excel.Range range, FormatConfig format)
        {
            // Values outside the listed cases leave the current alignment unchanged, while wrap
            // text is always set from the config.
            switch (format.hAlignmentType)
            {
                case HAlignmentType.general:
                    range.HorizontalAlignment = XlHAlign.xlHAlignGeneral;
                    break;
                case HAlignmentType.left:
                    range.HorizontalAlignment = XlHAlign.xlHAlignLeft;
                    break;
                case HAlignmentType.center:
                    range.HorizontalAlignment = XlHAlign.xlHAlignCenter;
                    break;
                case HAlignmentType.right:
                    range.HorizontalAlignment = XlHAlign.xlHAlignRight;
                    break;
            }

            switch (format.vAlignmentType)
            {
                case VAlignmentType.top:
                    range.VerticalAlignment = XlVAlign.xlVAlignTop;
                    break;
                case VAlignmentType.center:
                    range.VerticalAlignment = XlVAlign.xlVAlignCenter;
                    break;
                case VAlignmentType.bottom:
                    range.VerticalAlignment = XlVAlign.xlVAlignBottom;
                    break;
            }

            range.WrapText = format.wrap_txt;
        }

        private void Font(Excel.Range range, FormatConfig format)
        {
            if (ExtensionClass.IsNonNullNonEmpty(format.font_select))
            {
                range.Font.Name = rpaCommand.ReplaceText(format.font_select, 1);
            }
            // Every style sets both Bold and Italic, so choosing one style clears the other flag.
            switch (format.fontStyle)
            {
                    case ExcelFontType.regular:
                        range.Font.Bold = false;
                        range.Font.Italic = false;
                        break;
                    case ExcelFontType.bold:
                        range.Font.Bold = true;
                        range.Font.Italic = false;
                        break;
                    case ExcelFontType.italic:
                        range.Font.Bold = false;
                        range.Font.Italic = true;
                        break;
                    case ExcelFontType.boldItalic:
                        range.Font.Bold = true;
                        range.Font.Italic = true;
                        break;
            }

            if (ExtensionClass.IsNonNullNonEmpty(format.font_size))
            {
                // The size is assigned as text after ReplaceText, and only when the config gives
                // one.
                range.Font.Size = rpaCommand.ReplaceText(format.font_size, 1);
            }

            if (ExtensionClass.IsNonNullNonEmpty(format.font_colr))
            {
                // FromHtml parses a color such as "#FF0000", and ToOle packs it in blue-green-red
                // order, so red becomes 255.
                range.Font.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.ColorTranslator.FromHtml(rpaCommand.ReplaceText(format.font_colr, 1)));
            }
        }

        private void Fill(Excel.Range range, FormatConfig format)
        {
            // An empty fill color leaves the cell background unchanged; otherwise the color goes
            // through the same conversion as the font color.
            if (ExtensionClass.IsNonNullNonEmpty(format.fill_colr))
            {
                range.Interior.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.ColorTranslator.FromHtml(rpaCommand.ReplaceText(format.fill_colr, 1)));
            }
        }
    }
}
