using System.IO;
using System.Linq;
using System.Threading;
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
        static string Xl(int id, int last, string type, string userData, bool contOnError = false, string config = "") =>
            Step(id, last, type, "'excel_config':{'instance':'x'" + config + "},'excel_user_data':{" + userData + "}", contOnError);

        static string Cell(string address) => "'selector':{'data_select':'0','cell_addr':'" + address + "'}";

        static string Block(string from, string to) => "'selector':{'data_select':'3','col_from':'" + from.Substring(0, 1) + "','row_from':'" + from.Substring(1)
            + "','col_to':'" + to.Substring(0, 1) + "','row_to':'" + to.Substring(1) + "'}";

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
                // Closed: its instance is gone, and the contract check's own code reaches the server.
                Assert.Contains("\"message\":\"Excel workbook is not found\"", Result(reply, 5));
                Assert.Contains("\"error_code\":1100", Result(reply, 5));
                // Hidden cells included: Value2 of a one-cell block is the cell's value, not an array.
                reply = Session(a, 7004,
                    Xl(1, 3, "openExcel", Open(path)),
                    Xl(2, 3, "readExcel", "'sheet_name':'Other','selector':{'data_select':'4'},'read':{'r_mode':'hidden'}"),
                    Xl(3, 3, "readExcel", "'sheet_name':'Other','selector':{'data_select':'2','col_op':'specific','col_no':'A'},'read':{'r_mode':'hidden'}"));
                Assert.Contains("\"excel_read_data\":[{\"A\":\"x\"}]", Result(reply, 2));
                Assert.Contains("\"excel_read_data\":{\"A\":[\"x\"]}", Result(reply, 3));
                // Hidden columns excluded: column 2 is the second visible one, C, as at setup.
                using (var wb = new XLWorkbook(path = Book(a, "hidden.xlsx")))
                {
                    wb.Worksheet("Data").Column("B").Hide();
                    wb.Save();
                }
                reply = Session(a, 7005,
                    Xl(1, 2, "openExcel", Open(path)),
                    Xl(2, 2, "readExcel", "'sheet_name':'Data','selector':{'data_select':'2','col_op':'specific','col_no':'2'},'header_option':'auto','read':{'r_mode':'visible'}"));
                Assert.Contains("\"excel_read_data\":{\"Price\":[\"1.5\",\"2\",\"0.5\"]}", Result(reply, 2));
            }
        }

        [Fact]
        public void WriteDeleteAddFormatAutoFillFindReplaceSaveClose()
        {
            using (var a = new AgentServer())
            {
                string path = Book(a), dir = Path.GetDirectoryName(path);
                a.Register("bot");
                string reply = Session(a, 7101,
                    Xl(1, 8, "openExcel", Open(path)),
                    Xl(2, 8, "writeExcel", "'sheet_name':'Data'," + Cell("D1") + ",'write':{'data_exists':'replace','write_value':'Stock'}"),
                    Xl(3, 8, "writeExcel", "'sheet_name':'Data'," + Cell("A2") + ",'write':{'data_exists':'down','write_value':'Fig'}"),
                    Xl(4, 8, "deleteExcel", "'sheet_name':'Data'," + Cell("A2") + ",'delete':{'shift_cell':'up'}"),
                    Xl(5, 8, "addRowColumn", "'sheet_name':'Data','addRowColumn':{'type':0,'number':2,'index':'2'}"),
                    Xl(6, 8, "deleteExcel", "'sheet_name':'Data','selector':{'data_select':'1','row_op':'specific','row_no':'3'},'delete':{'d_mode':'all'}"),
                    Xl(7, 8, "addRowColumn", "'sheet_name':'Data','addRowColumn':{'type':1,'number':1,'index':'B'}"),
                    Xl(8, 8, "closeExcel", "'close':{'save_b_close':true}"));
                for (int i = 1; i <= 8; i++)
                {
                    Assert.Contains("\"status\":true", Result(reply, i));
                }
                // Row 1 Name, -, Qty, Price, Stock; row 2 empty; Apple, Pear, Plum below.
                using (var wb = new XLWorkbook(path))
                {
                    var ws = wb.Worksheet("Data");
                    Assert.Equal("Stock", ws.Cell("E1").GetString());
                    Assert.True(ws.Cell("A2").IsEmpty() && ws.Cell("B1").IsEmpty());
                    Assert.Equal("Apple", ws.Cell("A3").GetString());
                    Assert.Equal(3, ws.Cell("C3").GetDouble());
                    Assert.Equal("Plum", ws.Cell("A5").GetString());
                    Assert.True(ws.Cell("A6").IsEmpty());
                }
                reply = Session(a, 7102,
                    Xl(1, 7, "openExcel", Open(path)),
                    Xl(2, 7, "formatExcel", "'sheet_name':'Data'," + Block("A1", "E1"), false, ",'format':{'font_style':'bold','fill_colr':'#FF0000','h_allign':'center'}"),
                    Xl(3, 7, "autoFill", "'sheet_name':'Data'," + Block("C6", "C7") + ",'auto_fill':{'source':'range','src_range':" + Block("C3", "C4").Substring(11) + "}"),
                    Xl(4, 7, "findReplaceExcel", "'sheet_name':'Data','fr':{'search':1,'find':'P*','match_all':true,'search_by':'rows'}"),
                    Xl(5, 7, "findReplaceExcel", "'sheet_name':'Data','fr':{'search':3,'find':'Pear','replace':'Quince','match_all':true,'search_by':'rows'}"),
                    Xl(6, 7, "findReplaceExcel", "'sheet_name':'Data','fr':{'search':2,'find':'plum','replace':'Kiwi','match_all':true,'search_by':'rows'}"),
                    Xl(7, 7, "closeExcel", "'close':{'save_b_close':true}"));
                for (int i = 1; i <= 7; i++)
                {
                    Assert.Contains("\"status\":true", Result(reply, i));
                }
                // Find by rows starts after A1: D1 (Price), then A4 and A5.
                Assert.Contains("\"find_result\":[{\"cell_address\":\"D1\",\"row_number\":\"1\",\"column_letter\":\"D\"},{\"cell_address\":\"A4\"", Result(reply, 4));
                Assert.Contains("{\"cell_address\":\"A5\",\"row_number\":\"5\",\"column_letter\":\"A\"}]", Result(reply, 4));
                reply = Session(a, 7103,
                    Xl(1, 6, "openExcel", Open(path)),
                    Xl(2, 6, "saveExcel", "'save':{'mode':1}"),
                    Xl(3, 6, "saveExcel", "'save':{'mode':0,'fol_path':'" + dir + "','f_name':'copy','format':'csv','f_exists':'replace'}"),
                    Xl(4, 6, "saveExcel", "'save':{'mode':0,'fol_path':'" + dir + "','f_name':'copy','format':'xls','f_exists':'replace'}"),
                    Xl(5, 6, "saveExcel", "'save':{'mode':0,'fol_path':'" + dir + "','f_name':'named.xlsx','format':'xlsx','f_exists':'replace'}"),
                    Xl(6, 6, "closeExcel", "'close':{'save_b_close':false}"));
                for (int i = 1; i <= 6; i++)
                {
                    Assert.Contains("\"status\":true", Result(reply, i));
                }
                using (var wb = new XLWorkbook(path))
                {
                    var ws = wb.Worksheet("Data");
                    Assert.True(ws.Cell("A1").Style.Font.Bold && ws.Cell("E1").Style.Font.Bold && !ws.Cell("A3").Style.Font.Bold);
                    Assert.Equal(XLColor.FromArgb(255, 0, 0), ws.Cell("B1").Style.Fill.BackgroundColor);
                    Assert.Equal(XLAlignmentHorizontalValues.Center, ws.Cell("C1").Style.Alignment.Horizontal);
                    Assert.Equal(new[] { 7.0, 9, 11 }, new[] { ws.Cell("C5").GetDouble(), ws.Cell("C6").GetDouble(), ws.Cell("C7").GetDouble() });
                    Assert.Equal("Quince", ws.Cell("A4").GetString());
                    Assert.Equal("Kiwi", ws.Cell("A5").GetString());
                }
                Assert.Equal("Name,,Qty,Price,Stock", File.ReadAllLines(Path.Combine(dir, "copy.csv"))[0]);
                Assert.True(File.Exists(Path.Combine(dir, "named.xlsx")));
                // The .xls reads back through the stand-in.
                reply = Session(a, 7104,
                    Xl(1, 2, "openExcel", Open(Path.Combine(dir, "copy.xls"))),
                    Xl(2, 2, "readExcel", "'sheet_name':'Data'," + Cell("C7") + ",'read':{'r_mode':'visible'}"));
                Assert.Contains("\"excel_read_data\":\"11\"", Result(reply, 2));
                // A row and a range written by their headers (the range's end column from them, one header added), a range deleted.
                path = Book(a, "rows.xlsx");
                reply = Session(a, 7105,
                    Xl(1, 5, "openExcel", Open(path)),
                    Xl(2, 5, "writeExcel", "'sheet_name':'Data','header_option':'auto','selector':{'data_select':'1','row_op':'specific','row_no':'2'},'write':{'data_exists':'down','write_value':{'Name':'Fig','Price':'9'}}"),
                    Xl(3, 5, "writeExcel", "'sheet_name':'Data','header_option':'auto','selector':{'data_select':'3','col_from':'B','row_from':'7','col_to':'','row_to':''},'write':{'write_value':[{'Qty':'q1','Size':'s1'}]}"),
                    Xl(4, 5, "deleteExcel", "'sheet_name':'Data'," + Block("A2", "B2") + ",'delete':{'shift_cell':'left'}"),
                    Xl(5, 5, "closeExcel", "'close':{'save_b_close':true}"));
                for (int i = 1; i <= 5; i++)
                {
                    Assert.Contains("\"status\":true", Result(reply, i));
                }
                using (var wb = new XLWorkbook(path))
                {
                    var ws = wb.Worksheet("Data");
                    Assert.Equal(new[] { "9", "", "Apple", "Size", "q1", "", "s1" }, new[] { "A2", "B2", "A3", "D1", "B7", "C7", "D7" }.Select(c => ws.Cell(c).GetString()));
                }
                // A row written by headers that start in column B; a range with headers on an empty sheet from row 1.
                path = a.S.P("b.xlsx");
                using (var wb = new XLWorkbook())
                {
                    wb.Worksheets.Add("Data").Cell("B1").InsertData(new[] { new object[] { "Name", "Qty", "Price" } });
                    wb.Worksheets.Add("Empty");
                    wb.SaveAs(path);
                }
                reply = Session(a, 7106,
                    Xl(1, 4, "openExcel", Open(path)),
                    Xl(2, 4, "writeExcel", "'sheet_name':'Data','header_option':'auto','selector':{'data_select':'1','row_op':'specific','row_no':'2'},'write':{'data_exists':'replace','write_value':{'Name':'Fig','Price':'9'}}"),
                    Xl(3, 4, "writeExcel", "'sheet_name':'Empty','header_option':'auto','selector':{'data_select':'3','col_from':'A','row_from':'1','col_to':'','row_to':''},'write':{'write_value':[{'K':'k1','V':'v1'},{'K':'k2','V':'v2'}]}"),
                    Xl(4, 4, "closeExcel", "'close':{'save_b_close':true}"));
                for (int i = 1; i <= 4; i++)
                {
                    Assert.Contains("\"status\":true", Result(reply, i));
                }
                using (var wb = new XLWorkbook(path))
                {
                    Assert.Equal(new[] { "Fig", "", "9" }, new[] { "B2", "C2", "D2" }.Select(c => wb.Worksheet("Data").Cell(c).GetString()));
                    Assert.Equal(new[] { "K", "V", "k1", "v1", "k2", "v2" }, new[] { "A1", "B1", "A2", "B2", "A3", "B3" }.Select(c => wb.Worksheet("Empty").Cell(c).GetString()));
                }
            }
        }

        static string Condition(int opr, string name, string value) => "{'type':'c_opr','group':[{'opr':" + opr + ",'name':'" + name + "','value':'" + value + "'}]}";

        [Fact]
        public void FilterOnHeaderRangeAndOnTable()
        {
            using (var a = new AgentServer())
            {
                string path = Book(a);
                using (var wb = new XLWorkbook(path))
                {
                    wb.Worksheet("Data").Range("A1:C4").CopyTo(wb.Worksheet("Other").Cell("B2"));
                    wb.Worksheet("Other").Range("B2:D5").CreateTable("Fruit");
                    wb.Save();
                }
                a.Register("bot");
                // Qty > 4 and Price < 1 on the sheet; Name in (Apple, Pear) on the table.
                string reply = Session(a, 7201,
                    Xl(1, 4, "openExcel", Open(path)),
                    Xl(2, 4, "filterExcel", "'sheet_name':'Data','filter':{'clear_filter':true,'filter_data':[" + Condition(9, "Qty", "4")
                        + ",{'type':'g_opr','g_opr':'1'}," + Condition(11, "Price", "1") + "]}", false, ",'header_row':'1'"),
                    Xl(3, 4, "filterExcel", "'sheet_name':'Other','filter':{'clear_filter':true,'table_name':'Fruit','filter_data':[" + Condition(1, "Name", "Apple, Pear") + "]}"),
                    Xl(4, 4, "closeExcel", "'close':{'save_b_close':true}"));
                Assert.Contains("\"filter_result\":[{\"Name\":\"Plum\",\"Qty\":\"7\",\"Price\":\"0.5\"}]", Result(reply, 2));
                Assert.Contains("\"filter_result\":[{\"Name\":\"Apple\",\"Qty\":\"3\",\"Price\":\"1.5\"},{\"Name\":\"Pear\",", Result(reply, 3));
                using (var wb = new XLWorkbook(path))
                {
                    Assert.True(wb.Worksheet("Data").Row(2).IsHidden && !wb.Worksheet("Data").Row(4).IsHidden);
                    Assert.True(wb.Worksheet("Other").Row(5).IsHidden && !wb.Worksheet("Other").Row(4).IsHidden);
                }
            }
        }

        [Fact]
        public void ErrorsMissingFileSheetWrongPasswordInvalidRangeMacro()
        {
            using (var a = new AgentServer())
            {
                string path = Book(a), locked = a.S.P("locked.xlsx");
                a.Register("bot");
                string reply = Session(a, 7301,
                    Xl(1, 2, "openExcel", Open(a.S.P("none.xlsx")), true),
                    Xl(2, 2, "openExcel", Open(locked, "hidden", ",'create_n_exist':true,'o_pass':'pw'")));
                Assert.Contains("\"error_code\":1100", Result(reply, 1));
                Assert.Contains("\"status\":true", Result(reply, 2));
                reply = Session(a, 7302,
                    Xl(1, 4, "openExcel", Open(locked, "hidden", ",'o_pass':'bad'"), true),
                    Xl(2, 4, "openExcel", Open(locked, "hidden", ",'o_pass':'pw'")),
                    Xl(3, 4, "getAllWorksheets", ""),
                    Xl(4, 4, "closeExcel", "'close':{'save_b_close':true}"));
                Assert.Contains("\"error_code\":1102", Result(reply, 1));
                Assert.Contains("[\"Sheet1\"]", Result(reply, 3));
                // Saved again, it stays encrypted: a compound file, not a zip.
                Assert.Equal(0xD0, File.ReadAllBytes(locked)[0]);
                // A workbook whose structure is protected, opened without its modify password, takes no sheet.
                string guarded = Book(a, "guarded.xlsx");
                using (var wb = new XLWorkbook(guarded))
                {
                    wb.Protect("mp");
                    wb.Save();
                }
                reply = Session(a, 7303,
                    Xl(1, 6, "openExcel", Open(path)),
                    Xl(2, 6, "readExcel", "'sheet_name':'Nope'," + Cell("A1") + ",'read':{'r_mode':'visible'}", true),
                    Xl(3, 6, "readExcel", "'sheet_name':'Data'," + Cell("A0") + ",'read':{'r_mode':'visible'}", true),
                    Xl(4, 6, "openExcel", Open(guarded)),
                    Xl(5, 6, "addWorksheet", "'sheet_name':'Added'", true),
                    Xl(6, 6, "runMacro", "'macro':{'macro_name':'Main','macro_arg':'1'}"));
                Assert.Contains("\"error_code\":1105", Result(reply, 2));
                Assert.Contains("\"error_code\":1104", Result(reply, 3));
                Assert.Contains("\"error_code\":1103", Result(reply, 5));
                Assert.Contains("\"message\":\"Cannot run the macro 'Main'. The macro may not be available in this workbook or all macros may be disabled.\"", Result(reply, 6));
            }
        }

        /// <summary>A CONFIG of this type and sub type on the workbook at path (instance "x" of workflow W1).</summary>
        static string Config(string id, string type, string subType, string path, string taskConfig = "") => Q("{'msg':{'opr':'CONFIG','uid':'U1','data':{'dms_unique_id':'" + id
            + "','action_id':'" + id + "','type':'" + type + "'" + (subType == null ? "" : ",'sub_type':'" + subType + "'") + ",'user_workflow_id':'W1','zuid':'Z1','uid':'U1','excel_instance':'x',"
            + "'adtnl_info':{'excel_open':{'f_type':1,'f_path':'" + path + "','ro':'rw'}" + taskConfig + "},'ret_obj':{}}}}");

        /// <summary>Types text (if any) into the window with this name, then presses Return (the picker's Save button).</summary>
        static void Confirm(string window, string text = null)
        {
            AgentServer.Focus(window);
            if (text != null)
            {
                AgentServer.Xdo("type --delay 5 " + text);
                // A file dialog's name box takes the last letter a moment later.
                Thread.Sleep(1000);
            }
            AgentServer.Xdo("key Return");
        }

        [Fact]
        public void ConfigSheetsHeadersPickerSwitchSheetChooseFile()
        {
            using (var a = new AgentServer())
            {
                string path = Book(a);
                using (var wb = new XLWorkbook(path))
                {
                    wb.Worksheet("Data").Cell("B3").SetActive();
                    wb.Worksheet("Data").SetTabActive();
                    wb.Save();
                }
                // Started in the sandbox, the agent's file dialog opens there: only the name is typed.
                a.S.Info.WorkingDirectory = a.S.Dir;
                a.Restart();
                a.Register("bot");
                for (int i = 0; i < 100 && AgentServer.Xdo("search --onlyvisible --name \"^Evdeza RPA Agent$\"").Trim().Length > 0; i++)
                {
                    Thread.Sleep(100);
                }
                a.Send(Config("C1", "readExcel", "refresh_sheets", path));
                Assert.Contains("\"sheet_list\":[\"Data\",\"Other\"]", Frame(a, 30, "\"action_id\":\"C1\""));
                a.Send(Config("C2", "readExcel", "get_headers", path, ",'task_config':{'excel_user_data':{'sheet_name':'Data','selector':{'data_select':'4'},'header_option':'auto','read':{'r_mode':'visible'}}}"));
                Assert.Contains("\"col_list\":[{\"name\":\"Name\",\"data_type\":\"1\"},{\"name\":\"Qty\",\"data_type\":\"2\"},{\"name\":\"Price\",\"data_type\":\"2\"}]",
                    Frame(a, 30, "\"action_id\":\"C2\""));
                // The picker starts from the active cell saved in the workbook; Save confirms it.
                a.Send(Config("C3", "readExcel", null, path));
                Confirm("Read data from Excel");
                Assert.Contains("\"excel_user_data\":{\"sheet_name\":\"Data\",\"header_option\":\"default\",\"selector\":{\"data_select\":\"0\",\"cell_addr\":\"B3\"}}",
                    Frame(a, 30, "\"action_id\":\"C3\""));
                a.Send(Config("C4", "switchSheet", null, path));
                Confirm("Switch sheet configuration");
                Assert.Contains("\"excel_user_data\":{\"sheet_name\":\"Data\",\"switch\":{\"active_sheet\":\"name\"}}", Frame(a, 30, "\"action_id\":\"C4\""));
                a.Send(Config("C5", "openExcel", "open_choose", path));
                Confirm("Select Excel file", "fruit.xlsx");
                Assert.Contains("\"f_path\":\"" + path + "\"", Frame(a, 30, "\"action_id\":\"C5\""));
            }
        }
    }
}
