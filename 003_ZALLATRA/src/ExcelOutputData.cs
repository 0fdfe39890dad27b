using System.Collections.Generic;

namespace ZALLATRA
{
    /**
    * @brief   class that represents Excel open sheet user data output
    */
    public class OpenSaveExcelOutput :IOutputUserData
    {
        /**
         * @brief   excel file name
         **/
        public string f_name { get; set; }

        /**
         * @brief   excel file size
         **/
        public string f_size { get; set; }

        /**
         * @brief   excel file location
         **/
        public string location { get; set; }

        /**
         * @brief   excel file author
         **/
        public string author { get; set; }

        /**
         * @brief   excel file created date
         **/
        public string created { get; set; }

        /**
         * @brief   excel file last modified date
         **/
        public string modified { get; set; }

        /**
         * @brief   readonly file flag
         **/
        public string ro { get; set; }

    }

    /**
    * @brief   class that represents Excel read output user data
    */
    public class ExcelReadDataOutput : IOutputUserData
    {
        /**
         * @brief   excel read data output by option -
         *                      instance dictionary/ json array/ column dictionary
         **/
        public string o_type { get; set; }

        /**
         * @brief   excel read data
         **/
        public object excel_read_data { get; set; }
    }

    /**
    * @brief   class that represents output of Excel find-replace option user data
    */
    public class ExcelFindReplaceOutput : IOutputUserData
    {
        /// <summary>
        /// Property name must stay equal to ExcelConstants.find_result, the output key.
        /// </summary>
        public List<ExcelFindResult> find_result { get; set; }
    }

    /**
    * @brief   class that represents output of Excel filter option user data
    */
    public class ExceFilterOutput : IOutputUserData
    {
        /// <summary>
        /// Property name must stay equal to ExcelConstants.filter_result; each dictionary is one
        /// row.
        /// </summary>
        public List<Dictionary<string, string>> filter_result { get; set; }
    }

    /**
    * @brief   class that represents output of Excel add new sheet user data
    */
    public class AddNewSheetOutput : IOutputUserData
    {
        /// <summary>
        /// These are public fields rather than properties; Newtonsoft.Json serializes both the same
        /// way.
        /// </summary>
        public string sheet_name;
    }

    /**
    * @brief   class that represents output of Excel first free row-column option user data
    */
    public class FirstFreeRowColumnOutput : IOutputUserData
    {
        public string sheet_name;
        /// <summary>
        /// Row is a number while the column is text, such as a column letter.
        /// </summary>
        public int free_row;
        public string free_column;
    }

    /**
    * @brief   class that represents output of Excel all sheets user data
    */
    public class GetAllSheetsOutput : IOutputUserData
    {
        public List<string> sheet_names;
    }

    /**
    * @brief   class that represents output of Excel run macro user data
    */
    public class RunMacroOutput : IOutputUserData
    {
        public object macro_output { get; set; }
    }
}
