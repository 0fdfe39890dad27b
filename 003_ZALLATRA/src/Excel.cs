using Microsoft.Office.Interop.Excel;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ZALLATRA
{
    /** 
    * @brief   class that represents Excel configuration model
    */
    public class ExcelConfig
    {
        /**
          * @brief    instance id
          **/
        public string instance { get; set; }

        /**
         * @brief    header row
         **/
        public string header_row { get; set; }

        /**
         * @brief    format
         **/
        public FormatConfig format { get; set; }

        /**
         * @brief    column names
         **/
        [MaskKey]
        public List<ExcelColumn> col_list { get; set; }

        /**
         * @brief    sheet list
         **/
        [MaskKey]
        public List<string> sheet_list { get; set; }
    }

    // classes that represents user data of excel configurations
    public class ExcelUserData
    {
        /**
        * @brief    sheet name
        **/
        [MaskKey]
        public string sheet_name { get; set; }

        /**
         * @brief    header option
         **/
        public string header_option { get; set; }

        /**
         * @brief    header index
         **/
        public string header_index { get; set; }

        /**
         * @brief    open user data
         **/
        public OpenUserData open { get; set; }

        /**
         * @brief    save user data
         **/
        public SaveUserData save { get; set; }

        /**
         * @brief    close user data
         **/
        public CloseUserData close { get; set; }

        /**
         * @brief    read user data
         **/
        public ReadUserData read { get; set; }

        /**
         * @brief    write user data
         **/
        public WriteUserData write { get; set; }

        /**
         * @brief    delete user data
         **/
        public DeleteUserData delete { get; set; }

        /**
         * @brief    switchSheet user data
         **/
        [JsonProperty("switch")]
        public SwitchSheetUserData switchSheet { get; set; }

        /**
         * @brief    first free row-column user data
         **/
        [JsonProperty("ffrc")]
        public FirstFreeRowColumnUserData firstFreeRowColumn { get; set; }

        /**
         * @brief    macro user data
         **/
        public MacroUserData macro { get; set; }

        /**
         * @brief    filter user data
         **/
        public FilterUserData filter { get; set; }

        /**
         * @brief    add row-column user data
         **/
        public AddRowColumnUserData addRowColumn { get; set; }

        /**
         * @brief    find-replace user data
         **/
        [JsonProperty("fr")]
        public FindReplaceData findReplace { get; set; }

        /**
         * @brief    autofill user data
         **/
        public AutofillRange auto_fill { get; set; }

        /**
         * @brief    selector for read/ write/ format
         **/
        public ExcelDataSelector selector { get; set; }

        /**
         * @brief    user selected header option getter/setter
         **/
        [JsonIgnore]
        public ExcelHeaderOption headerOption
        {
            // Only "auto" and "input" are recognised; null, empty or any other text means default
            // header.
            get
            {
                if (header_option == ExcelConstants.autoIdentifyHeader)
                {
                    return ExcelHeaderOption.autoIdentifyHeader;
                }
                else if (header_option == ExcelConstants.input)
                {
                    return ExcelHeaderOption.specificRow;
                }

                return ExcelHeaderOption.defaultHeader;
            }
        }

        /**
         * @brief   returns whether user has chosen header row as specific row or not
         **/
        [JsonIgnore]
        public bool hasHeader
        {
            // True for both auto-identify and a specific row, so callers cannot tell those apart
            // from this flag alone.
            get
            {
                return headerOption != ExcelHeaderOption.defaultHeader;
            }
        }
    }

    /**
     * @brief   class that represents column data
     **/
    public class ExcelColumn
    {
        /**
         * @brief   header column name
         **/
        public string name { get; set; }

        /**
         * @brief   data type of the column
         **/
        public string data_type { get; set; }

        /**
         * @brief   data type getter/ setter
         **/
        [JsonIgnore]
        public ExcelColumnDataType dataType
        {
            // Throws on null or non-numeric data_type; a number outside the enum still casts
            // without error.
            get
            {
                return (ExcelColumnDataType)(int.Parse(data_type));
            }
            set
            {
                // Stores the enum as its integer text, e.g. value 2 becomes "2", so a round trip
                // through the getter keeps it.
                data_type = ((int)value).ToString();
            }
        }
    }

    /**
     * @brief   class that represents Excel open operation data
     **/
    public class OpenUserData
    {
        /**
         * @brief   excel file open type -
         *                  open - open already existing file
         *                  new - open a new excel file
         *                  handle - open a file using handle
        **/
        public ExcelFileOpenType f_type { get; set; }

        /**
         * @brief   excel file path when existing file is chosen
         **/
        [MaskKey]
        public string f_path { get; set; }

        /**
         * @brief   password to open excel file when it is password protected
         **/
        [MaskKey]
        public string o_pass { get; set; }

        /**
         * @brief   password to modify the file when it is password protected
         **/
        [MaskKey]
        public string m_pass { get; set; }

        /**
         * @brief   open in readonly mode flag
         **/
        public string ro { get; set; }

        /**
         * @brief   create new file if given file path does not exists flag
         **/
        public bool create_n_exist { get; set; }

        /**
         * @brief   show instance flag
         **/
        public string show_instance { get; set; }

        /**
         * @brief   read/ write mode flag getter
         **/
        [JsonIgnore]
        public bool readOnly { get { return ro == ExcelConstants.readOnly; } }

        /**
         * @brief   show/ hidden mode flag getter
         **/
        [JsonIgnore] 
        public bool showInstance { get { return show_instance == ExcelConstants.show; } }

        /**
         * @brief   check if given excel file is protected with open password
         **/
        [JsonIgnore]
        public bool hasOpenPassword { get { return o_pass.IsNonNullNonEmpty(); } }

        /**
         * @brief   check if given excel file is protected with modify password
         **/
        [JsonIgnore]
        public bool hasModifyPassword { get { return m_pass.IsNonNullNonEmpty(); } }
    }

    /**
     * @brief   class that represents Excel close operation data
     **/
    public class CloseUserData
    {
        /**
         * @brief   save flag
         *                  if save flag is true file will be saved before closing,
         *                  no_save, if flag is false
         **/
        public bool save_b_close { get; set; }
    }

    /**
     * @brief   class that represents Excel read operation data
     **/
    public class ReadUserData
    {
        /**
         * @brief   read hidden column/ rows flag
         **/
        public string r_mode { get; set; }

        /**
         * @brief   include data format flag
         **/
        [JsonProperty("inc_d_format")]
        public bool includeDataFormat { get; set; }

        /**
         * @brief   include hidden column/ rows flag
         **/
        [JsonIgnore] 
        public bool includeHidden { get { return r_mode == ExcelConstants.hidden; } }

    }

    /**
     * @brief   class that represents Excel write operation data
     **/
    public class WriteUserData
    {
        /**
         * @brief   when writing has to be done over existing data
         *                  shift right/ shift down/ replace
         **/
        public string data_exists { get; set; }

        /**
         * @brief   data to be written as a input
         **/
        [MaskKey]
        public object write_value { get; set; }

        /**
         * @brief   selected write option getter
         **/
        [JsonIgnore]
        public ExcelWriteOption writeOption
        {
            get
            {
                // Any value other than "down" or "right", including null, overwrites the existing
                // data.
                if (data_exists == ExcelConstants.down)
                {
                    return ExcelWriteOption.ShiftDown;
                }
                else if (data_exists == ExcelConstants.right)
                {
                    return ExcelWriteOption.ShiftRight;
                }
                return ExcelWriteOption.Replace;
            }
        }
    }

    /**
     * @brief   class that represents Excel switch sheet operation data
     **/
    public class SwitchSheetUserData
    {
        /**
         * @brief   switch by index/ name
         **/
        public string active_sheet { get; set; }

        /**
         * @brief   sheet index when switching by index
         **/
        public string sheet_index { get; set; }

        /**
         * @brief   selected switch option getter
         **/
        [JsonIgnore]
        public ExcelActiveSheetBy sheetSelectionBy
        {
            get
            {
                // Anything but "index", including null, selects by name.
                if (active_sheet == ExcelConstants.index)
                {
                    return ExcelActiveSheetBy.Index;
                }
                else
                {
                    return ExcelActiveSheetBy.Name;
                }
            }
        }
    }

    /**
     * @brief   class that represents Excel first free row column operation data
     **/
    public class FirstFreeRowColumnUserData
    {
        /**
         * @brief   sheet switch option:
         *                  active sheet/ list of sheets
         **/
        public string sheet_op { get; set; }

        /**
         * @brief   user selected sheet switch option getter
         **/
        [JsonIgnore]
        public ExcelSelectSheetBy sheetBy
        {
            get
            {
                if (sheet_op == ExcelConstants.active)
                {
                    return ExcelSelectSheetBy.ActiveSheet;
                }
                return ExcelSelectSheetBy.SpecificSheet;
            }
        }

    }

    /**
     * @brief   class that represents Excel macro execution operation data
     **/
    public class MacroUserData
    {
        /**
         * @brief   macro name to run
         **/
        [MaskKey]
        public string macro_name { get; set; }

        /**
         * @brief   macro arguments
         **/
        [MaskKey]
        public string macro_arg { get; set; }
    }

    /**
     * @brief   class that represents Excel save operation data
     **/
    public class SaveUserData
    {
        /**
         * @brief   save mode -
         *                  save - save to existing file
         *                  save as - save as new file/ change the file name
         **/
        public ExcelSaveMode mode { get; set; }

        /**
         * @brief   folder path to save the file
         **/
        [MaskKey]
        public string fol_path { get; set; }

        /**
         * @brief   file name to save
         **/
        [MaskKey]
        public string f_name { get; set; }

        /**
         * @brief   file format to save as
         **/
        public string format { get; set; }

        /**
         * @brief   save option if file already exists
         **/
        public string f_exists { get; set; }

        /**
         * @brief   selected file save option getter
         **/
        [JsonIgnore]
        public ExcelSaveReplaceMode saveIfExists
        {
            get
            {
                // Unknown or missing values replace the existing file, the same as an explicit
                // "replace".
                switch (f_exists)
                {
                    case ExcelConstants.replace: return ExcelSaveReplaceMode.Replace;
                    case ExcelConstants.noReplace: return ExcelSaveReplaceMode.Rename;
                    case ExcelConstants.noSave: return ExcelSaveReplaceMode.DoNotSave;
                    default: return ExcelSaveReplaceMode.Replace; // default as replace
                }
            }
        }
    }

    /**
     * @brief   class that represents Excel delete row/ column/ range operation data
     **/
    public class DeleteUserData
    {
        /**
         * @brief   direction to shift cells after deletion
         **/
        public string shift_cell { get; set; }

        /**
         * @brief   delete option -
         *                  visible cells only/ including hidden cells
         **/
        public string d_mode { get; set; }

        /**
         * @brief   selected shift option getter
         **/
        [JsonIgnore]
        public ExcelShiftOption shiftOption
        {
            get
            {
                // Only "left" shifts left; every other value, including null, shifts up.
                if (shift_cell == ExcelConstants.left)
                {
                    return ExcelShiftOption.ShiftLeft;
                }
                return ExcelShiftOption.ShiftUp;
            }
        }

        /**
         * @brief   include hidden cells or not flag getter
         **/
        [JsonIgnore]
        public bool includeHidden { get { return d_mode != ExcelConstants.visible; } }
    }

    /**
     * @brief   class that represents selector option data for read, write and format operation
     **/
    public class ExcelDataSelector
    {
        /**
         * @brief   selector type -
         *                  cell address/ range address
         **/
        public string data_select { get; set; }

        /**
         * @brief   cell selector type
         **/
        public string cell_addr { get; set; }

        /**
         * @brief   range from selector type
         **/
        public string row_from { get; set; }

        /**
         * @brief   range to selector type
         **/
        public string row_to { get; set; }

        /**
         * @brief   row selection option
         *                  all rows/ first/ last/ specific row
         **/
        public string row_op { get; set; }

        /**
         * @brief   specific row number
         **/
        public string row_no { get; set; }

        /**
         * @brief   column from selector type
         **/
        public string col_from { get; set; }

        /**
         * @brief   column to selector type
         **/
        public string col_to { get; set; }
        
        /**
         * @brief   column selection option
         *                  all columns/ first/ last/ specific column
         **/
        public string col_op { get; set; }
        
        /**
         * @brief   specific column number
         **/
        public string col_no { get; set; }

        /**
         * @brief   user selected option getter/ setter for cell/ range selection
         **/
        [JsonIgnore]
        public ExcelDataFrom dataSelectFrom
        {
            get
            {
                // Throws on null or non-numeric data_select, as the column data type getter does.
                return (ExcelDataFrom)(int.Parse(data_select));
            }
            set
            {
                data_select = ((int)value).ToString();
            }
        }
        
        /**
         * @brief   user selected options for row selection
         **/
        [JsonIgnore]
        public ExcelReadOption rowOption
        {
            get
            {
                // Anything other than "specific" or "first", including null, reads as Last.
                if (row_op == ExcelConstants.specific)
                    return ExcelReadOption.Specific;
                else if (row_op == ExcelConstants.first)
                    return ExcelReadOption.First;

                return ExcelReadOption.Last;
            }
            set
            {
                // Values outside these three leave row_op unchanged.
                switch (value)
                {
                    case ExcelReadOption.First:
                        row_op = ExcelConstants.first;
                        break;
                    case ExcelReadOption.Last:
                        row_op = ExcelConstants.last;
                        break;
                    case ExcelReadOption.Specific:
                        row_op = ExcelConstants.specific;
                        break;
                }
            }
        }

        /**
         * @brief   user selected options for column selection
         **/
        [JsonIgnore]
        public ExcelReadOption columnOption
        {
            get
            {
                // Same fallback as rowOption: unmatched or missing col_op means Last.
                if (col_op == ExcelConstants.specific)
                    return ExcelReadOption.Specific;
                else if (col_op == ExcelConstants.first)
                    return ExcelReadOption.First;

                return ExcelReadOption.Last;
            }
            set
            {
                switch (value)
                {
                    case ExcelReadOption.First:
                        col_op = ExcelConstants.first;
                        break;
                    case ExcelReadOption.Last:
                        col_op = ExcelConstants.last;
                        break;
                    case ExcelReadOption.Specific:
                        col_op = ExcelConstants.specific;
                        break;
                }
            }
        }
    }

    /**
     * @brief   class that represents Excel filter operation data
     **/
    public class FilterUserData
    {
        /**
         * @brief   filter mode -
         *                  sheet/ table
         **/
        public string f_mode { get; set; }

        /**
         * @brief   filtering criteria sets
         **/
        public List<ExcelFilterData> filter_data { get; set; }

        /**
         * @brief   clear filter flag
         **/
        public bool clear_filter { get; set; }

        /**
         * @brief   table name when filter mode is table
         **/
        [MaskKey]
        public string table_name { get; set; }
    }

    /**
     * @brief   classes that represents Excel filtering criteria sets
     **/
    public class ExcelFilterData
    {
        /**
         * @brief   type -
         *              all - group all criterias;
         *              any - group any criteria
         **/
        public string type { get; set; }

        /**
         * @brief   list of criterias to group
         **/
        public List<ExcelGroup> group { get; set; }
        
        /**
         * @brief   group operator
         **/
        public string g_opr { get; set; }

        /**
         * @brief   group operator getter
         **/
        [JsonIgnore]
        public ExcelCriteriaOperator groupOperator { get { return g_opr == "1" ? ExcelCriteriaOperator.and : ExcelCriteriaOperator.or; } }
    }

    /**
     * @brief   class that represents Excel filter group
     **/
    public class ExcelGroup
    {
        /**
         * @brief   filtering criteria e.g., contains, equals, is empty, is not empty etc.
        **/
        public ExcelFilterOperator opr { get; set; }

        /**
         * @brief   column name
         **/
        [MaskKey]
        public string name { get; set; }

        /**
         * @brief   value type - 
         *                  text/ number
         **/
        public string type { get; set; }

        /**
         * @brief   value to filter e.g., rank > "3" (value is 3 here)
         **/
        [MaskKey]
        public string value { get; set; }

        /**
         * @brief   criteria operator for grouping e.g., group1, group2 and group3 (operator is and here)
         **/
        public string c_opr { get; set; }

        /**
         * @brief   grouping operator getter
         **/
        [JsonIgnore]
        public ExcelCriteriaOperator criteriaOperator { get { return c_opr == "1" ? ExcelCriteriaOperator.and : ExcelCriteriaOperator.or; } }
    }

    /**
     * @brief   class that represents Excel add row/ column operation data
     **/
    public class AddRowColumnUserData
    {
        /**
         * @brief   add type
         **/
        public ExcelAddType type { get; set; }

        /**
         * @brief   number of rows/ columns
         **/
        public int number { get; set; }

        /**
         * @brief   index
         **/
        public string index { get; set; }
    }

    /**
     * @brief   class that represents Excel find-replace operation data
     **/
    public class FindReplaceData
    {
        /**
         * @brief   search mode -
         *                  find-replace/ find
         **/
        public ExcelSearchMode search { get; set; }
        /**
         * @brief   find value
         **/
        public string find { get; set; }

        /**
         * @brief   find if all matches to be found
         **/
        public bool match_all { get; set; }

        /**
         * @brief   perform case sensitive match
         **/
        public bool match_case { get; set; }

        /**
         * @brief   replace text for find-replace option
         **/
        public string replace { get; set; }

        /**
         * @brief   search by mode -
         *                  cell wise/ column wise/ row wise
         **/
        public string search_by { get; set; }

        /**
         * @brief   replace in range flag
         *                  replace in specific range only or replace in sheet flag
         **/
        public bool search_range { get; set; }
    }

    /**
     * @brief   class that represents Excel autofill operation data
     **/
    public class AutofillRange
    {
        /**
         * @brief   source of autofill -
         *                  source cell/ source range
         **/
        public string source { get; set; }

        /**
         * @brief   autofill application type -
         *                  autofill/ series/ days/ weekdays/ months/ year
         **/
        public string autofill_type { get; set; }

        /**
         * @brief   source range when source is range
         **/
        public ExcelDataSelector src_range { get; set; }

        /**
         * @brief   autofill application type getter
         **/
        public XlAutoFillType type
        {
            get
            {
                // Unlisted or missing values use Excel's default fill.
                switch (autofill_type)
                {
                    case ExcelConstants.series: return XlAutoFillType.xlFillSeries;
                    case ExcelConstants.days: return XlAutoFillType.xlFillDays;
                    case ExcelConstants.weekdays: return XlAutoFillType.xlFillWeekdays;
                    case ExcelConstants.months: return XlAutoFillType.xlFillMonths;
                    case ExcelConstants.year: return XlAutoFillType.xlFillYears;
                    default: return XlAutoFillType.xlFillDefault;
                }
            }
        }

        /**
         * @brief    autofill source type getter
         **/
        public ExcelAutoFillSourceType sourceType
        {
            get
            {
                // Only "cell" selects a single source cell; any other value, including null, uses
                // src_range.
                if (source == ExcelConstants.cell)
                {
                    return ExcelAutoFillSourceType.Cell;
                }
                return ExcelAutoFillSourceType.Range;
            }
        }
    }

    /** 
    * @brief   class that represents selected column data type
    */
    public class DataType
    {
        /**
         * @brief    decimal precision
         **/
        [JsonProperty("decimal")]
        public string decimalPrecision { get; set; }

        /**
         * @brief    thousand separator flag
         **/
        public bool t_sep { get; set; }

        /**
         * @brief    currency symbol
         **/
        public string symbol { get; set; }

        /**
         * @brief    date format
         **/
        public string date_format { get; set; }

        /**
         * @brief    time format
         **/
        public string time_format { get; set; }

        /**
         * @brief    custom format
         **/
        public string custom { get; set; }
    }

    /** 
    * @brief   class that represents Excel cells style format for full column/ row/ range
    */
    public class FormatConfig
    {
        /**
         * @brief    data type
         **/
        public string data_type { get; set; }

        /**
         * @brief    horizontal allignment
         **/
        public string h_allign { get; set; }

        /**
         * @brief    vertical allignment
         **/
        public string v_allign { get; set; }

        /**
         * @brief    wrap text flag
         **/
        public bool wrap_txt { get; set; }

        /**
         * @brief    font type/ family
         **/
        public string font_select { get; set; }

        /**
         * @brief    font format style
         **/
        public string font_style { get; set; }

        /**
         * @brief    font size
         **/
        public string font_size { get; set; }

        /**
         * @brief    font color
         **/
        public string font_colr { get; set; }
        /**
         * @brief    fill color of cell(s)
         **/
        public string fill_colr { get; set; }

        /**
         * @brief    data type format
         **/
        public DataType dt { get; set; }

        /**
         * @brief    data format getter
         **/
        public DataFormat dataFormat
        {
            get
            {
                // Unlisted or missing codes keep the sheet's current format instead of forcing
                // general.
                switch (data_type)
                {
                    case ExcelConstants.general: return DataFormat.general;
                    case ExcelConstants.number: return DataFormat.number;
                    case ExcelConstants.date: return DataFormat.date;
                    case ExcelConstants.time: return DataFormat.time;
                    case ExcelConstants.percentage: return DataFormat.percentage;
                    case ExcelConstants.currency: return DataFormat.currency;
                    case ExcelConstants.text: return DataFormat.text;
                    case ExcelConstants.custom: return DataFormat.custom;
                    default: return DataFormat.sheetDefault;
                }
            }
        }

        /**
         * @brief    horizontal allignment getter
         **/
        public HAlignmentType hAlignmentType
        {
            get
            {
                // "gen" is shared with the general data format code; unmatched values leave
                // alignment as the sheet has it.
                switch (h_allign)
                {
                    case ExcelConstants.general: return HAlignmentType.general;
                    case ExcelConstants.left: return HAlignmentType.left;
                    case ExcelConstants.right: return HAlignmentType.right;
                    case ExcelConstants.center: return HAlignmentType.center;
                    default: return HAlignmentType.sheetDefault;
                }
            }
        }

        /**
         * @brief    vertical allignment getter
         **/
        public VAlignmentType vAlignmentType
        {
            get
            {
                // No general option here, unlike horizontal alignment; unmatched values keep the
                // sheet setting.
                switch (v_allign)
                {
                    case ExcelConstants.top: return VAlignmentType.top;
                    case ExcelConstants.bottom: return VAlignmentType.bottom;
                    case ExcelConstants.center: return VAlignmentType.center;
                    default: return VAlignmentType.sheetDefault;
                }
            }
        }

        /**
         * @brief    font style getter
         **/
        public ExcelFontType fontStyle
        {
            get
            {
                // Unmatched or missing styles keep the sheet's current font style.
                switch (font_style)
                {
                    case ExcelConstants.bold: return ExcelFontType.bold;
                    case ExcelConstants.regular: return ExcelFontType.regular;
                    case ExcelConstants.italic: return ExcelFontType.italic;
                    case ExcelConstants.boldItalic: return ExcelFontType.boldItalic;
                    default: return ExcelFontType.sheetDefault;
                }
            }
        }
    }

    /**
    * @brief   class that represents Excel find result
    */
    public class ExcelFindResult
    {
        /**
         * @brief   cell address
         **/
        public string cell_address { get; set; }

        /**
         * @brief   row number
         **/
        public string row_number { get; set; }

        /**
         * @brief   column letter
         **/
        public string column_letter { get; set; }

    }
}
