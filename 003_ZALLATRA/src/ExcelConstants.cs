/*
 * Holds the exact string codes that the Excel user-data classes compare their JSON fields against
 * to derive enum options, plus a second class of sub-type identifier strings. The comparisons use
 * case-sensitive ordinal string equality, so incoming data must match a value here exactly. Most
 * getters fall back to a default option when no code matches, so a changed value silently selects
 * the default.
 */
namespace ZALLATRA
{
    public class ExcelConstants
    {
        // constant for excel show/ hidden flag
        public const string show                    = "show";
        /// <summary>
        /// ReadUserData.includeHidden is true only when r_mode equals this code; any other value,
        /// null included, gives false.
        /// </summary>
        public const string hidden                  = "hidden";

        // constant for excel read / write mode
        public const string readOnly                = "ro";
        /// <summary>
        /// OpenUserData.readOnly tests ro only against readOnly, so this code, like any other
        /// value, yields false.
        /// </summary>
        public const string readWrite               = "rw";

        // constant for save mode
        public const string replace                 = "replace";
        /// <summary>
        /// SaveUserData.saveIfExists maps replace, noReplace and noSave to Replace, Rename and
        /// DoNotSave; an unmatched or null f_exists also yields Replace.
        /// </summary>
        public const string noReplace               = "no_replace";
        public const string noSave                  = "no_save";

        // constant for table header setups
        public const string autoIdentifyHeader      = "auto";
        /// <summary>
        /// header_option equal to autoIdentifyHeader gives autoIdentifyHeader and equal to input
        /// gives specificRow; defaultHeader is never compared, and any other value gives
        /// defaultHeader, which makes hasHeader false.
        /// </summary>
        public const string input                   = "input";
        public const string defaultHeader           = "default";

        // constant for shift/ read option
        public const string first                   = "first";
        /// <summary>
        /// The rowOption and columnOption getters test specific, then first, and read anything
        /// else, null included, as Last; their setters write these same codes back.
        /// </summary>
        public const string last                    = "last";
        public const string specific                = "specific";

        // constant data write option
        public const string down                    = "down";
        /// <summary>
        /// WriteUserData.writeOption gives ShiftDown for down, ShiftRight for right and Replace
        /// otherwise; right also drives FormatConfig.hAlignmentType, so changing it alters both.
        /// </summary>
        public const string right                   = "right";

        // constant for shift option
        public const string left                    = "left";
        /// <summary>
        /// DeleteUserData.shiftOption returns ShiftLeft only for left, which also serves horizontal
        /// alignment; any other shift_cell, this code included, gives ShiftUp.
        /// </summary>
        public const string up                      = "up";

        // constant for sheet read/ active mode
        public const string name                    = "name";
        /// <summary>
        /// SwitchSheetUserData compares active_sheet only with index; every other value selects
        /// Name.
        /// </summary>
        public const string index                   = "index";
        /// <summary>
        /// FirstFreeRowColumnUserData.sheetBy gives ActiveSheet for this code and SpecificSheet for
        /// anything else.
        /// </summary>
        public const string active                  = "active";

        // constant for delete mode
        public const string visible                 = "visible";

        // constant for format table/ range
        public const string specified               = "specified";

        // constant of OpenExcel
        public const string openExcel               = "OpenExcel";
        public const string browseFolder            = "Browse For Folder";

        // constant for filter type
        public const string sheet                   = "sheet";
        public const string table                   = "table";

        // constant for filter operator
        public const string gOpr                    = "g_opr";
        public const string cOpr                    = "c_opr";

        // constant for number of rows / columns
        public const string rows                    = "rows";
        public const string columns                 = "columns";

        // constant for data format type
        public const string general                 = "gen";
        /// <summary>
        /// general is shared by dataFormat and hAlignmentType; FormatConfig getters fall to
        /// sheetDefault when nothing matches, so a data_type of "numeric" yields sheetDefault, not
        /// number.
        /// </summary>
        public const string number                  = "num";
        public const string date                    = "date";
        public const string time                    = "time";
        public const string percentage              = "percent";
        public const string currency                = "curr";
        public const string text                    = "txt";
        public const string custom                  = "custom";

        // constant for horizontal/ vertical allignment
        public const string center                  = "center";
        /// <summary>
        /// center is matched by both hAlignmentType and vAlignmentType.
        /// </summary>
        public const string top                     = "top";
        public const string bottom                  = "bottom";

        // constant for font format
        public const string regular                 = "regular";
        public const string bold                    = "bold";
        public const string italic                  = "italic";
        /// <summary>
        /// font_style must hold exactly "b_italic" to produce ExcelFontType.boldItalic.
        /// </summary>
        public const string boldItalic              = "b_italic";

        // constant for data selector type
        public const string cell                    = "cell";
        /// <summary>
        /// AutofillRange.sourceType returns Cell only for cell; range and any other value give
        /// Range.
        /// </summary>
        public const string range                   = "range";


        // constant for fill data application
        public const string series                  = "series";
        /// <summary>
        /// AutofillRange.type maps series, days, weekdays, months and year to the matching
        /// XlAutoFillType members; any other autofill_type gives xlFillDefault.
        /// </summary>
        public const string days                    = "days";
        public const string weekdays                = "weekdays";
        public const string months                  = "months";
        public const string year                    = "year";

        // constant for excel write data type
        public const string o_type                  = "o_type";

        // constant for output user data
        public const string excel_read_data = "excel_read_data";
        public const string filter_result = "filter_result";
        public const string find_result = "find_result";
    }

    // Sub type constants
    public class ExcelSubtypeConstants
    {
        /// <summary>
        /// The read, write, delete and format entries follow one suffix pattern: _1 for row, _2 for
        /// column and _3 for range.
        /// </summary>
        public const string openChoose              = "open_choose";

        public const string selectHeader            = "select_header";
        public const string selectReadRow           = "readExcel_1";
        public const string selectReadColumn        = "readExcel_2";
        public const string selectReadRange         = "readExcel_3";
        public const string selectWriteRow          = "writeExcel_1";
        public const string selectWriteColumn       = "writeExcel_2";
        public const string selectWriteRange        = "writeExcel_3";

        public const string saveChoose              = "save_choose";

        public const string filterIndicateSheet     = "filter_indicate_sheet";
        public const string filterIndicateTable     = "filter_indicate_table";
        public const string filterRefreshSheet      = "filter_refresh_sheet";
        public const string filterRefreshTable      = "filter_refresh_table";

        public const string findExcelRange          = "find_range";

        public const string deleteExcelRow          = "deleteExcel_1";
        public const string deleteExcelColumn       = "deleteExcel_2";
        public const string deleteExcelRange        = "deleteExcel_3";

        public const string formatExcelRow          = "formatExcel_1";
        public const string formatExcelColumn       = "formatExcel_2";
        public const string formatExcelRange        = "formatExcel_3";

        public const string autofillTargetRange     = "afTgtRange";
        public const string autofillSourceRange     = "afSrcRange";

        public const string getHeaders              = "get_headers";
        public const string refreshSheets           = "refresh_sheets";
    }
}
