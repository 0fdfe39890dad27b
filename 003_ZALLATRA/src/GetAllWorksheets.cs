/*
 * Collects the name of each worksheet in the task's workbook, in the collection's enumeration
 * order. It stores them as the task's output and publishes them with AddOutputVariable.
 */
using Microsoft.Office.Interop.Excel;
using System.Collections.Generic;
using Excel = Microsoft.Office.Interop.Excel;

namespace ZALLATRA
{
    class GetAllWorksheets : ExcelAutomationTask
    {
        static string classname = "GetAllWorksheets";
        GetAllSheetsOutput outputData = null;

        public override IOutputUserData outputUserData
        {
            get
            {
                return this.outputData;
            }
        }
        public override void Run()
        {
            string fname = classname + ".Run";
            logger.Entry(fname);
            ExcelUserData excel_user_data = this.runTaskData.rpa_config.excel_user_data;

            List<string> sheets = new List<string>();

            // Only the Worksheets collection is walked, so chart sheets are not listed.
            foreach (Excel.Worksheet worksheet in workbook.Worksheets)
            {
                sheets.Add(worksheet.Name);
            }

            // sheet_names is never null, and it holds one entry per worksheet enumerated.
            outputData = new GetAllSheetsOutput
            {
                sheet_names = sheets
            };
            AddOutputVariable(this.runTaskData);
        }

    }
}
