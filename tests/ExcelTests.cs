using System.IO;
using ClosedXML.Excel;
using Xunit;
using static Tests.TaskTests;

namespace Tests
{
    /// <summary>
    /// The Excel steps, each sent by the server stand-in to a registered agent (AgentServer) and run on
    /// the Excel stand-in against .xlsx files written here with ClosedXML and read back.
    /// </summary>
    public class ExcelTests
    {
        /// <summary>An Excel step on instance "x" with this excel_user_data.</summary>
        static string Xl(int id, int last, string type, string userData, bool contOnError = false) =>
            Step(id, last, type, "'excel_config':{'instance':'x'},'excel_user_data':{" + userData + "}", contOnError);

        static string Open(string path, string show = "hidden", string extra = "") =>
            "'open':{'f_type':1,'f_path':'" + path + "','ro':'rw','show_instance':'" + show + "'" + extra + "}";

        /// <summary>Sheet Data: Name/Qty/Price and three rows; sheet Other: one cell.</summary>
        static string Book(AgentServer a, string name = "fruit.xlsx")
        {
            string path = a.S.P(name);
            using (var wb = new XLWorkbook())
            {
                var ws = wb.Worksheets.Add("Data");
                ws.Cell("A1").InsertData(new[] { new object[] { "Name", "Qty", "Price" }, new object[] { "Apple", 3, 1.5 },
                    new object[] { "Pear", 5, 2 }, new object[] { "Plum", 7, 0.5 } });
                wb.Worksheets.Add("Other").Cell("A1").Value = "x";
                wb.SaveAs(path);
            }
            return path;
        }

        /// <summary>Sends one RUN session and returns its reply (the stand-in logs 2000 bytes of a frame, so sessions stay short).</summary>
        static string Session(AgentServer a, long session, params string[] steps)
        {
            a.Send(RunMessage(session, steps));
            return Frame(a, 60, "\"session_id\":" + session, "\"is_completed\":true");
        }

        [Fact]
        public void OpenReadSwitchAddListFirstFreeClose()
        {
            using (var a = new AgentServer())
            {
                string path = Book(a);
                a.Register("bot");
                string reply = Session(a, 7001,
                    Xl(1, 5, "openExcel", Open(path, "show")),
                    Xl(2, 5, "readExcel", "'sheet_name':'Data','selector':{'data_select':'0','cell_addr':'B3'},'read':{'r_mode':'visible'}"),
                    Xl(3, 5, "readExcel", "'sheet_name':'Data','selector':{'data_select':'1','row_op':'specific','row_no':'3'},'header_option':'auto','read':{'r_mode':'visible'}"),
                    Xl(4, 5, "readExcel", "'sheet_name':'Data','selector':{'data_select':'2','col_op':'specific','col_no':'C'},'header_option':'auto','read':{'r_mode':'visible'}"),
                    Xl(5, 5, "readExcel", "'sheet_name':'Data','selector':{'data_select':'3','col_from':'A','row_from':'2','col_to':'B','row_to':'3'},'read':{'r_mode':'visible'}"));
                Assert.Contains("\"f_name\":\"fruit.xlsx\"", Result(reply, 1));
                Assert.Contains("\"excel_read_data\":\"5\"", Result(reply, 2));
                Assert.Contains("\"excel_read_data\":{\"Name\":\"Pear\",\"Qty\":\"5\",\"Price\":\"2\"}", Result(reply, 3));
                Assert.Contains("\"excel_read_data\":{\"Price\":[\"1.5\",\"2\",\"0.5\"]}", Result(reply, 4));
                Assert.Contains("\"excel_read_data\":[{\"A\":\"Apple\",\"B\":\"3\"},{\"A\":\"Pear\",\"B\":\"5\"}]", Result(reply, 5));
                reply = Session(a, 7002,
                    Xl(1, 4, "openExcel", Open(path)),
                    Xl(2, 4, "readExcel", "'sheet_name':'Data','selector':{'data_select':'4'},'header_option':'auto','read':{'r_mode':'visible'}"),
                    Xl(3, 4, "switchSheet", "'sheet_name':'Other','switch':{'active_sheet':'name'}"),
                    Xl(4, 4, "addWorksheet", "'sheet_name':'Added'"));
                Assert.Contains("{\"Name\":\"Plum\",\"Qty\":\"7\",\"Price\":\"0.5\"}]", Result(reply, 2));
                Assert.Contains("\"status\":true", Result(reply, 3));
                Assert.Contains("{\"sheet_name\":\"Added\"}", Result(reply, 4));
                reply = Session(a, 7003,
                    Xl(1, 5, "openExcel", Open(path)),
                    Xl(2, 5, "getAllWorksheets", ""),
                    Xl(3, 5, "firstFreeRowColumn", "'sheet_name':'Data','ffrc':{'sheet_op':'specific'}"),
                    Xl(4, 5, "closeExcel", "'close':{'save_b_close':false}"),
                    Xl(5, 5, "getAllWorksheets", "", true));
                Assert.Contains("[\"Data\",\"Other\"]", Result(reply, 2));
                Assert.Contains("\"free_row\":5,\"free_column\":\"D\"", Result(reply, 3));
                Assert.Contains("\"status\":true", Result(reply, 4));
                // Closed: its instance is gone.
                Assert.Contains("\"message\":\"Excel workbook is not found\"", Result(reply, 5));
            }
        }
    }
}
