using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static Tests.TaskTests;

namespace Tests
{
    /// <summary>
    /// The OCR steps, and the OCR and PDF field marking through the client stand-in (stubs/client,
    /// which the agent starts from PATH), each sent by the server stand-in to a registered agent.
    /// </summary>
    public class OcrTests
    {
        /// <summary>A 700x300 PNG, Lato 36 black on white: "Invoice Total 42.50" at 20,20, "Number 12345" at 20,110.</summary>
        static string Png(Sandbox s)
        {
            string path = s.P("ocr.png");
            using (var image = new Bitmap(700, 300))
            using (var g = Graphics.FromImage(image))
            using (var font = new Font("Lato", 36))
            {
                g.Clear(Color.White);
                g.DrawString("Invoice Total 42.50", font, Brushes.Black, 20, 20);
                g.DrawString("Number 12345", font, Brushes.Black, 20, 110);
                image.Save(path, ImageFormat.Png);
            }
            return path;
        }

        /// <summary>The agent with the client stand-in first on PATH, reading its marks from marks.json, registered.</summary>
        static AgentServer StartWithClient()
        {
            var a = new AgentServer(null);
            a.S.Info.EnvironmentVariables["PATH"] = Path.Combine(Sandbox.Root, "stubs", "client") + ":" + a.S.Info.EnvironmentVariables["PATH"];
            a.S.Info.EnvironmentVariables["CLIENT_MARKS"] = a.S.P("marks.json");
            a.S.Info.EnvironmentVariables["CLIENT_LOG"] = a.S.P("client.log");
            a.StartAgent();
            a.Register("bot");
            return a;
        }

        static string Config(string id, string type, string path) => Q("{'msg':{'opr':'CONFIG','uid':'U1','data':{'dms_unique_id':'" + id + "','action_id':'A" + id
            + "','type':'" + type + "','user_workflow_id':'W1','zuid':'Z1','uid':'U1','sub_type':'new','ret_obj':{},'rec_paths':[{'value':'" + path + "'}]}}}");

        /// <summary>The content field of the upload of this CONFIG, as the server stand-in logs it.</summary>
        static string Upload(AgentServer a, string id)
        {
            string start = "  part content: {\"data\":{\"dms_unique_id\":\"" + id + "\"";
            string log = a.WaitServerLog(start, 60);
            string line = log.Split('\n').First(l => l.Contains(start));
            return line.Substring(line.IndexOf('{')).TrimEnd('\r');
        }

        /// <summary>The JSON object that follows "name": (the strings in it hold no braces).</summary>
        static string Member(string json, string name)
        {
            int start = json.IndexOf("\"" + name + "\":") + name.Length + 3, i = start, depth = 0;
            Assert.True(start > name.Length + 2, name + " in " + json);
            do
            {
                depth += json[i] == '{' ? 1 : json[i] == '}' ? -1 : 0;
                i++;
            }
            while (depth > 0);
            return json.Substring(start, i - start);
        }

        [Fact]
        public void OcrStepsReadWholeTextFieldsAndKeyValues()
        {
            using (var a = new AgentServer())
            {
                string png = Png(a.S);
                string ocr(string getText) => "'ocr_user_data':{'path':[" + Browse(png) + "],'exec_path':[" + Browse(png) + "],'get_text':{" + getText + "}}";
                a.Register("bot");
                // The value box is stored with y from the image foot: 300 - 100 = 200.
                a.Send(RunMessage(2001,
                    Step(1, 4, "extractTextOCR", ocr("'r_mode':0,'scale':'1','adv_options':{'invert':false,'pre_process':false}")),
                    Step(2, 4, "extractTextOCR", ocr("'r_mode':1,'scale':'1','adv_options':{},'fields':[{'name':'total','v_rect':{'x':285,'y':15,'width':140,'height':55}}]")),
                    Step(3, 4, "extractTextOCR", ocr("'r_mode':2,'scale':'1','adv_options':{},'k_value':[{'name':'num','text':'Number','key_ocur':1,"
                        + "'k_rect':{'x':15,'y':105,'width':185,'height':55},'b_rect':{'x':25,'y':114,'width':167,'height':36},'v_rect':{'x':198,'y':200,'width':160,'height':65}}]")),
                    Step(4, 4, "checkExistsOCR", ocr("'r_mode':0,'scale':'2','adv_options':{'invert':true,'pre_process':true}"))));
                string reply = Frame(a, 60, "\"opr\":\"RUN\"", "\"session_id\":2001", "\"is_completed\":true");
                Assert.Contains("\"ocr_extract_text\":\"Invoice Total 42.50\\nNumber 12345\"", Result(reply, 1));
                Assert.Contains("\"ocr_extract_text\":{\"total\":\"42.50\"}", Result(reply, 2));
                Assert.Contains("\"ocr_extract_text\":{\"num\":\"12345\"}", Result(reply, 3));
                Assert.Contains("\"ocr_extract_text\":\"Invoice Total 42.50\\nNumber 12345\"", Result(reply, 4));
            }
        }

        [Fact]
        public void OcrMarkingUploadsFieldsAndKeyValuesThatARunReadsAndCancelGives1006()
        {
            using (var a = StartWithClient())
            {
                string png = Png(a.S), marks = a.S.P("marks.json");
                File.WriteAllText(marks, Q("{'readMode':0,'fields':[{'name':'total','valueRect':{'x':285,'y':15,'width':140,'height':55}}]}"));
                a.Send(Config("D81", "extractTextOCR", png));
                string fixedUpload = Upload(a, "D81");
                Assert.Contains("\"get_text\":{\"r_mode\":1,\"fields\":[{\"image\":", fixedUpload);
                Assert.Contains("\"name\":\"total\",\"v_rect\":{\"x\":285,\"y\":15,\"width\":140,\"height\":55}", fixedUpload);
                Assert.Contains("\"img_cnt_obj\":{\"", fixedUpload);
                Assert.Matches(@"  part file1 \(\d+_1\.png\): \d+ bytes", a.ServerLog);

                // The key's text comes from the agent (GetFieldName, by OCR); the value box goes up
                // with y from the image foot.
                File.WriteAllText(marks, Q("{'readMode':1,'keyValues':[{'name':'num','keyRect':{'x':15,'y':105,'width':185,'height':55},'valueRect':{'x':198,'y':100,'width':160,'height':65}}]}"));
                a.Send(Config("D82", "extractTextOCR", png));
                string keyUpload = Upload(a, "D82");
                Assert.Contains("key text: Number", File.ReadAllText(a.S.P("client.log")));
                Assert.Contains("\"text\":\"Number\",\"key_ocur\":1", keyUpload);
                Assert.Contains("\"name\":\"num\",\"v_rect\":{\"x\":198,\"y\":200,\"width\":160,\"height\":65}", keyUpload);

                string withScale(string upload) => Member(upload, "ocr_user_data").Replace("\"get_text\":{", "\"get_text\":{\"scale\":\"1\",\"adv_options\":{},");
                a.Send(RunMessage(3001, Step(1, 2, "extractTextOCR", "'ocr_user_data':" + withScale(fixedUpload)), Step(2, 2, "extractTextOCR", "'ocr_user_data':" + withScale(keyUpload))));
                string reply = Frame(a, 60, "\"opr\":\"RUN\"", "\"session_id\":3001", "\"is_completed\":true");
                Assert.Contains("\"ocr_extract_text\":{\"total\":\"42.50\"}", Result(reply, 1));
                Assert.Contains("\"ocr_extract_text\":{\"num\":\"12345\"}", Result(reply, 2));

                // field_indicate marks again the stored entry at index 1 (sent with y from the top) and
                // answers in ret_obj.ret_value.
                string stored(string name, int y) => "{'name':'" + name + "','text':'Number','key_ocur':1,'k_rect':{'x':15,'y':105,'width':185,'height':55},"
                    + "'b_rect':{'x':25,'y':114,'width':167,'height':36},'v_rect':{'x':198,'y':" + y + ",'width':160,'height':65}}";
                a.Send(Q("{'msg':{'opr':'CONFIG','uid':'U1','data':{'dms_unique_id':'D84','action_id':'AD84','type':'extractTextOCR','user_workflow_id':'W1','zuid':'Z1','uid':'U1',"
                    + "'sub_type':'field_indicate','is_multiple':false,'ret_obj':{'arr_info':[{'index':1}]},'adtnl_info':{'task_config':{'ocr_user_data':{'path':[" + Browse(png) + "],'exec_path':["
                    + Browse(png) + "],'get_text':{'r_mode':2,'scale':'1','k_value':[" + stored("first", 250) + "," + stored("second", 210) + "]}}}}}}}"));
                string indicated = Upload(a, "D84");
                Assert.Contains("\"name\":\"second\",\"valueRect\":{\"x\":198,\"y\":90,", File.ReadAllText(a.S.P("client.log")));
                Assert.StartsWith("{\"ocr_user_data\":{", Member(indicated, "ret_value"));
                Assert.Contains("\"name\":\"num\",\"v_rect\":{\"x\":198,\"y\":200,", Member(indicated, "ret_value"));

                // A client that exits is started again, and the new one takes the next marking.
                int pid = int.Parse(Regex.Match(a.AgentLog, @"ZALLATRAClient PID:(\d+)").Groups[1].Value);
                Process.GetProcessById(pid).Kill();
                AgentServer.Wait(() => File.ReadAllText(a.S.P("client.log")), "recv type=0 sub=0 header {}", 2, 60);
                // The client's open-file request is answered by the agent's dialog (Escape: no file).
                File.WriteAllText(marks, Q("{'result':1,'openFile':{'filter':'PNG|*.png'}}"));
                a.Send(Config("D83", "checkExistsOCR", png));
                AgentServer.Focus("Open");
                AgentServer.Xdo("key Escape");
                Assert.Contains("\"error_code\":1006", Frame(a, 60, "\"opr\":\"CONFIG\"", "\"dms_unique_id\":\"D83\""));

                // CONFIG_ABORT of a marking in progress hides the client.
                File.Delete(marks);
                a.Send(Config("D85", "checkExistsOCR", png));
                AgentServer.Wait(() => File.ReadAllText(a.S.P("client.log")), "no marks file", 1, 30);
                a.Send(Q("{'msg':{'opr':'CONFIG_ABORT','data':{'dms_unique_id':'D85','action_id':'AD85','user_workflow_id':'W1'}}}"));
                AgentServer.Wait(() => File.ReadAllText(a.S.P("client.log")), "recv type=7", 1, 30);
            }
        }

        [Fact]
        public void PdfMarkingUploadsKeyValueThatARunReads()
        {
            using (var a = StartWithClient())
            {
                string pdf = PlainPdf(a.S);
                // "Invoice No:" stands at 100,600 pt: 96 dpi pixels, y of the top up from the page foot.
                File.WriteAllText(a.S.P("marks.json"), Q("{'readMode':1,'keyValues':[{'name':'inv','pageNo':0,'keyRect':{'x':128,'y':816,'width':88,'height':22},"
                    + "'valueRect':{'x':216,'y':816,'width':51,'height':22}}]}"));
                a.Send(Config("D91", "extractTextPDF", pdf));
                string upload = Upload(a, "D91");
                Assert.Contains("key text: Invoice No:", File.ReadAllText(a.S.P("client.log")));
                Assert.Contains("\"text\":\"Invoice No:\"", upload);
                Assert.Matches(@"  part file1 \(\d+_1\.png\): \d+ bytes", a.ServerLog);

                a.Send(RunMessage(3002, Step(1, 1, "extractTextPDF", "'pdf_user_data':" + Member(upload, "pdf_user_data"))));
                string reply = Frame(a, 60, "\"opr\":\"RUN\"", "\"session_id\":3002", "\"is_completed\":true");
                Assert.Contains("\"pdf_extract_text\":{\"inv\":\"12345\"}", Result(reply, 1));

                // A key box that holds no words ends the marking with an error.
                File.WriteAllText(a.S.P("marks.json"), Q("{'readMode':1,'keyValues':[{'name':'none','pageNo':0,'keyRect':{'x':128,'y':200,'width':88,'height':22},"
                    + "'valueRect':{'x':216,'y':200,'width':51,'height':22}}]}"));
                a.Send(Config("D92", "extractTextPDF", pdf));
                Assert.Contains("\"error_code\":1009", Frame(a, 60, "\"opr\":\"CONFIG\"", "\"dms_unique_id\":\"D92\""));
            }
        }
    }
}
