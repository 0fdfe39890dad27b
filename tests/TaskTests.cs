using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The jobs on files, PDFs, browse, AI upload and file triggers, each sent by the server
    /// stand-in to a registered agent (AgentServer) and run against files made here.
    /// </summary>
    public class TaskTests
    {
        /// <summary>JSON written with ' for ".</summary>
        internal static string Q(string s) => s.Replace('\'', '"');

        internal static string RunMessage(long session, params string[] tasks) => Q("{'mtype':'1','msg':{'opr':'RUN','uid':'U1','data':{'dms_unique_id':'D" + session
            + "','session_id':" + session + ",'user_zuid':'Z1','trans_id':'T" + session + "','trans_time':1700000000000,'locale':'en','fl_name':'Flow','op_threshold':500,'tasks':["
            + string.Join(",", tasks) + "]}}}");

        /// <summary>Task id goes on to id+1 (last: nowhere); its output variable is o&lt;id&gt;.</summary>
        internal static string Step(int id, int last, string type, string config, bool contOnError = false) => Q("{'task_id':" + id + ",'type':'" + type + "','is_starting_task':"
            + (id == 1 ? "true" : "false") + ",'next_task_id':[" + (id < last ? (id + 1).ToString() : "") + "],'outputVariableName':'o" + id + "','cont_on_error':"
            + (contOnError ? "true" : "false") + ",'rpa_config':{'c_user_data':{'wait_for_el':'5000','d_before':'0','d_after':'0'}," + config + "}}");

        internal static string Browse(string path, int type = 1, string password = null) => Q("{'value':'" + path + "','type':" + type + (password != null ? ",'password':'" + password + "'" : "") + "}");

        /// <summary>The first frame the agent sent with all these parts.</summary>
        internal static string Frame(AgentServer a, int seconds, params string[] parts)
        {
            for (int i = 0; i < seconds * 10; i++)
            {
                string line = a.ServerLog.Split('\n').FirstOrDefault(l => (l.Contains(" WS frame ") || l.Contains(" WS binary ")) && parts.All(l.Contains));
                if (line != null)
                {
                    return line.Substring(line.IndexOf('{'));
                }
                Thread.Sleep(100);
            }
            throw new TimeoutException(string.Join(" ", parts));
        }

        /// <summary>The result of one task in a RUN reply.</summary>
        internal static string Result(string reply, int id)
        {
            int start = reply.IndexOf("{\"task_id\":" + id + ",");
            Assert.True(start >= 0, "no result of task " + id + " in " + reply);
            int end = reply.IndexOf("{\"task_id\":", start + 1);
            return end < 0 ? reply.Substring(start) : reply.Substring(start, end - start);
        }

        [Fact]
        public void FileStepsListCreateCopyMoveCheckRenameZipUnzipDelete()
        {
            using (var a = new AgentServer())
            {
                string w = a.S.P("w");
                Directory.CreateDirectory(Path.Combine(w, "in", "sub"));
                Directory.CreateDirectory(Path.Combine(w, "out"));
                File.WriteAllText(Path.Combine(w, "in", "a.txt"), "hello");
                File.WriteAllText(Path.Combine(w, "in", "sub", "b.log"), "world");
                File.WriteAllText(Path.Combine(w, "in", "big.txt"), new string('x', 20000));
                File.WriteAllText(Path.Combine(w, "out", "a.txt"), "old");
                string files(string body) => "'files_user_data':{" + body + "}";
                a.Register("bot");
                // Folders come as Linux paths with a trailing "/", as the server sends what was browsed.
                // Two sessions, the second sent after the first's reply, so each reply stays within what
                // the stand-in logs of a frame.
                a.Send(RunMessage(1001,
                    Step(1, 6, "getFileFolder", files("'path':[" + Browse(w + "/in/", 2) + "],'get_files':{'type':'filefolder','get_type':'all','inc_sub_folder':true,'op_info':['size']}")),
                    Step(2, 6, "filesCreateFolder", files("'path':[" + Browse(w + "/out/", 2) + "],'fol_name':'made','data_exists':'auto'")),
                    Step(3, 6, "filesCopyMove", files("'path':[" + Browse(w + "/in/", 2) + "," + Browse(w + "/in/a.txt") + "],'dest_path':[" + Browse(w + "/out/", 2) + "],'data_exists':'auto','copymove':{'opr':'copy'}")),
                    Step(4, 6, "filesCopyMove", files("'path':[" + Browse(w + "/out/in/", 2) + "],'dest_path':[" + Browse(w + "/out/made", 2) + "],'data_exists':'replace','copymove':{'opr':'move'}")),
                    Step(5, 6, "filesCheckExists", files("'path':[" + Browse(w + "/out/a(1).txt") + "],'type':'file'")),
                    Step(6, 6, "filesRename", files("'path':[" + Browse(w + "/out/a(1).txt") + "],'f_name':'renamed','type':'file','data_exists':'replace'"))));
                string reply = Frame(a, 60, "\"session_id\":1001", "\"is_completed\":true");
                string o = w + "/out/";
                Assert.Contains("\"o1\":{\"file_folder_items\":[", Result(reply, 1));
                Assert.Contains("\"name\":\"sub\",\"size\":\"5 B\"", Result(reply, 1));
                Assert.Contains("{\"is_folder\":false,\"extension\":null,\"name\":\"b.log\"", Result(reply, 1));
                Assert.Contains("\"created_folder\":\"" + o + "made\"", Result(reply, 2));
                Assert.Contains("\"copy_move_data\":[\"" + o + "in\",\"" + o + "a(1).txt\"]", Result(reply, 3));
                Assert.Contains("\"copy_move_data\":[\"" + o + "made/in\"]", Result(reply, 4));
                Assert.Contains("\"file_folder_exists\":true", Result(reply, 5));
                Assert.Contains("\"status\":true", Result(reply, 6));
                a.Send(RunMessage(1002,
                    Step(1, 5, "filesZip", files("'path':[" + Browse(w + "/in/", 2) + "],'dest_path':[" + Browse(w + "/out", 2) + "],'f_name':'arch','data_exists':'auto','zip':{'comp':'none','o_pass':'pw'}")),
                    Step(2, 5, "filesZip", files("'path':[" + Browse(w + "/in/big.txt") + "],'dest_path':[" + Browse(w + "/out", 2) + "],'f_name':'small.zip','data_exists':'auto','zip':{'comp':'high'}")),
                    Step(3, 5, "filesUnzip", files("'path':[" + Browse(w + "/out/arch.zip") + "],'dest_path':[" + Browse(w + "/out", 2) + "],'data_exists':'auto','unzip':{'o_pass':'bad'}"), true),
                    Step(4, 5, "filesUnzip", files("'path':[" + Browse(w + "/out/arch.zip") + "],'dest_path':[" + Browse(w + "/out", 2) + "],'data_exists':'auto','unzip':{'o_pass':'pw'}")),
                    Step(5, 5, "filesDelete", files("'path':[" + Browse(w + "/out/made", 2) + "," + Browse(w + "/out/renamed.txt") + "]"))));

                reply = Frame(a, 60, "\"session_id\":1002", "\"is_completed\":true");
                Assert.Contains("\"zipped_file\":\"" + o + "arch.zip\"", Result(reply, 1));
                Assert.Contains("\"zipped_file\":\"" + o + "small.zip\"", Result(reply, 2));
                Assert.Contains("\"message\":\"Invalid unzip password given\"", Result(reply, 3));
                Assert.Contains("\"error_code\":1302", Result(reply, 3));
                Assert.Contains("\"unzipped_path\":\"" + o + "arch\"", Result(reply, 4));
                Assert.Contains("\"deleted_data\":[\"" + o + "made\",\"" + o + "renamed.txt\"]", Result(reply, 5));

                Assert.Equal("old", File.ReadAllText(o + "a.txt"));
                Assert.False(Directory.Exists(o + "in") || Directory.Exists(o + "made") || File.Exists(o + "renamed.txt"));
                Assert.Equal("hello", File.ReadAllText(o + "arch/in/a.txt"));
                Assert.Equal("world", File.ReadAllText(o + "arch/in/sub/b.log"));
                // Local headers: flag bit 0 = encrypted; compressed size at offset 18. "none" stores
                // big.txt at full size, "high" deflates it to a few bytes.
                byte[] arch = File.ReadAllBytes(o + "arch.zip"), small = File.ReadAllBytes(o + "small.zip");
                Assert.Equal(1, arch[6] & 1);
                Assert.True(arch.Length > 20000);
                Assert.Equal(0, small[6] & 1);
                Assert.True(BitConverter.ToInt32(small, 18) < 200);

                // Paths browsed as "file or folder" (type 0) are taken as what exists there. A Replace
                // copy whose destination is an ancestor of its source stops before anything is emptied.
                Directory.CreateDirectory(Path.Combine(w, "keep", "keep"));
                File.WriteAllText(Path.Combine(w, "keep", "keep", "c.txt"), "kept");
                a.Send(RunMessage(1003,
                    Step(1, 4, "filesCopyMove", files("'path':[" + Browse(w + "/in", 0) + "," + Browse(w + "/in/a.txt", 0) + "],'dest_path':[" + Browse(w + "/out", 2) + "],'data_exists':'auto','copymove':{'opr':'copy'}")),
                    Step(2, 4, "filesZip", files("'path':[" + Browse(o + "in", 0) + "],'dest_path':[" + Browse(w + "/out", 2) + "],'f_name':'any','data_exists':'auto','zip':{'comp':'none'}")),
                    Step(3, 4, "filesDelete", files("'path':[" + Browse(o + "in", 0) + "," + Browse(o + "a(1).txt", 0) + "]")),
                    Step(4, 4, "filesCopyMove", files("'path':[" + Browse(w + "/keep/keep", 2) + "],'dest_path':[" + Browse(w, 2) + "],'data_exists':'replace','copymove':{'opr':'copy'}"), true)));
                reply = Frame(a, 60, "\"session_id\":1003", "\"is_completed\":true");
                Assert.Contains("\"copy_move_data\":[\"" + o + "in\",\"" + o + "a(1).txt\"]", Result(reply, 1));
                Assert.Contains("\"zipped_file\":\"" + o + "any.zip\"", Result(reply, 2));
                Assert.Contains("\"deleted_data\":[\"" + o + "in\",\"" + o + "a(1).txt\"]", Result(reply, 3));
                Assert.Contains("\"error_code\":1304", Result(reply, 4));
                Assert.Equal("kept", File.ReadAllText(Path.Combine(w, "keep", "keep", "c.txt")));
            }
        }

        static readonly byte[] pad = { 0x28, 0xBF, 0x4E, 0x5E, 0x4E, 0x75, 0x8A, 0x41, 0x64, 0x00, 0x4E, 0x56, 0xFF, 0xFA, 0x01, 0x08, 0x2E, 0x2E, 0x00, 0xB6, 0xD0, 0x68, 0x3E, 0x80, 0x2F, 0x0C, 0xA9, 0xFE, 0x64, 0x53, 0x69, 0x7A };

        static byte[] Rc4(byte[] key, byte[] data)
        {
            byte[] s = Enumerable.Range(0, 256).Select(i => (byte)i).ToArray(), o = new byte[data.Length];
            for (int i = 0, j = 0; i < 256; i++)
            {
                j = (j + s[i] + key[i % key.Length]) & 255;
                (s[i], s[j]) = (s[j], s[i]);
            }
            for (int k = 0, i = 0, j = 0; k < data.Length; k++)
            {
                i = (i + 1) & 255;
                j = (j + s[i]) & 255;
                (s[i], s[j]) = (s[j], s[i]);
                o[k] = (byte)(data[k] ^ s[(s[i] + s[j]) & 255]);
            }
            return o;
        }

        static byte[] Md5(int length, params byte[][] parts)
        {
            using (var md5 = MD5.Create())
            {
                return md5.ComputeHash(parts.SelectMany(p => p).ToArray()).Take(length).ToArray();
            }
        }

        /// <summary>
        /// A one-page PDF in Helvetica 12 with each (x, y, text) of items; with a password it is
        /// encrypted with RC4 40-bit (standard security handler, revision 2).
        /// </summary>
        static byte[] Pdf(string password, params object[] items)
        {
            var content = new StringBuilder();
            for (int i = 0; i < items.Length; i += 3)
            {
                content.AppendFormat("BT /F1 12 Tf {0} {1} Td ({2}) Tj ET\n", items[i], items[i + 1], items[i + 2]);
            }
            byte[] stream = Encoding.ASCII.GetBytes(content.ToString()), id = Encoding.ASCII.GetBytes("0123456789abcdef"), o = null, u = null;
            if (password != null)
            {
                byte[] padded = Encoding.ASCII.GetBytes(password).Concat(pad).Take(32).ToArray();
                o = Rc4(Md5(5, padded), padded);
                byte[] key = Md5(5, padded, o, BitConverter.GetBytes(-4), id);
                u = Rc4(key, pad);
                stream = Rc4(Md5(10, key, new byte[] { 4, 0, 0, 0, 0 }), stream); // object 4, generation 0
            }
            var pdf = new MemoryStream();
            var offsets = new List<long>();
            void Write(string s) => pdf.Write(Encoding.ASCII.GetBytes(s), 0, s.Length);
            void Obj(string s)
            {
                offsets.Add(pdf.Length);
                Write(offsets.Count + " 0 obj " + s + " endobj\n");
            }
            string Hex(byte[] b) => BitConverter.ToString(b).Replace("-", "");
            Write("%PDF-1.4\n");
            Obj("<</Type/Catalog/Pages 2 0 R>>");
            Obj("<</Type/Pages/Kids[3 0 R]/Count 1>>");
            Obj("<</Type/Page/Parent 2 0 R/MediaBox[0 0 612 792]/Contents 4 0 R/Resources<</Font<</F1 5 0 R>>>>>>");
            offsets.Add(pdf.Length);
            Write("4 0 obj <</Length " + stream.Length + ">> stream\n");
            pdf.Write(stream, 0, stream.Length);
            Write("\nendstream endobj\n");
            Obj("<</Type/Font/Subtype/Type1/BaseFont/Helvetica>>");
            if (password != null)
            {
                Obj("<</Filter/Standard/V 1/R 2/P -4/O<" + Hex(o) + ">/U<" + Hex(u) + ">>>");
            }
            long xref = pdf.Length;
            Write("xref\n0 " + (offsets.Count + 1) + "\n0000000000 65535 f \n" + string.Concat(offsets.Select(off => off.ToString("D10") + " 00000 n \n")));
            Write("trailer <</Size " + (offsets.Count + 1) + "/Root 1 0 R/ID[<" + Hex(id) + "><" + Hex(id) + ">]" + (password != null ? "/Encrypt 6 0 R" : "")
                + ">>\nstartxref\n" + xref + "\n%%EOF\n");
            return pdf.ToArray();
        }

        internal static string PlainPdf(Sandbox s)
        {
            string path = s.P("plain.pdf");
            File.WriteAllBytes(path, Pdf(null, 100, 700, "Invoice total 42.50", 100, 600, "Invoice No: 12345", 300, 600, "Date: 2024"));
            return path;
        }

        static string LockedPdf(Sandbox s)
        {
            string path = s.P("locked.pdf");
            File.WriteAllBytes(path, Pdf("secret", 100, 700, "Hidden words here"));
            return path;
        }

        [Fact]
        public void PdfStepsFindAndExtractTextOfPlainAndProtectedFiles()
        {
            using (var a = new AgentServer())
            {
                string plain = PlainPdf(a.S), locked = LockedPdf(a.S);
                string pdf(string file, string password, string body) => "'pdf_user_data':{'path':[" + Browse(file) + "],'exec_path':[" + Browse(file, 1, password) + "]," + body + "}";
                a.Register("bot");
                // Rectangles are in 96 dpi pixels, y up from the page's foot (PDFRectangleFrom). The
                // key "Invoice No:" was marked 50 pt higher than it stands now: its value is found
                // where the key is.
                a.Send(RunMessage(1002,
                    Step(1, 7, "checkExistsPDF", Q("'pdf_user_data':{'path':[" + Browse(plain) + "],'exist':{'text':'Invoice total'}}")),
                    Step(2, 7, "checkExistsPDF", Q("'pdf_user_data':{'path':[" + Browse(locked, 1, "secret") + "],'exist':{'text':'words here'}}")),
                    Step(3, 7, "extractTextPDF", pdf(plain, null, "'get_text':{'r_mode':0}")),
                    Step(4, 7, "extractTextPDF", pdf(plain, null, "'get_text':{'r_mode':1,'fields':[{'name':'total','page_no':1,'v_rect':{'x':213,'y':954,'width':67,'height':27}}]}")),
                    Step(5, 7, "extractTextPDF", pdf(plain, null, "'get_text':{'r_mode':2,'k_value':[{'name':'inv','page_no':1,'text':'Invoice No:','key_ocur':1,'key_match':'exact',"
                        + "'k_rect':{'x':128,'y':883,'width':88,'height':22},'b_rect':{'x':128,'y':883,'width':88,'height':22,'delta_x':5},'v_rect':{'x':216,'y':883,'width':51,'height':22}}]}")),
                    Step(6, 7, "extractTextPDF", pdf(locked, "secret", "'get_text':{'r_mode':0}")),
                    Step(7, 7, "checkExistsPDF", Q("'pdf_user_data':{'path':[" + Browse(locked) + "],'exist':{'text':'Hidden'}}"))));

                string reply = Frame(a, 60, "\"opr\":\"RUN\"", "\"session_id\":1002", "\"is_completed\":true");
                Assert.Contains("\"o1\":{\"text_exists\":true}", Result(reply, 1));
                Assert.Contains("\"o2\":{\"text_exists\":true}", Result(reply, 2));
                Assert.Contains("Invoice total 42.50\\n", Result(reply, 3));
                Assert.Contains("Invoice No: 12345", Result(reply, 3));
                Assert.Contains("\"pdf_extract_text\":{\"total\":\"42.50\"}", Result(reply, 4));
                Assert.Contains("\"pdf_extract_text\":{\"inv\":\"12345\"}", Result(reply, 5));
                Assert.Contains("Hidden words here", Result(reply, 6));
                Assert.DoesNotContain("\"status\":true", Result(reply, 7));
                Assert.Contains("\"error_code\":1601", Result(reply, 7));
            }
        }

        [Fact]
        public void BrowseSendsChosenFileAndProtectedFlag()
        {
            using (var a = new AgentServer())
            {
                string locked = LockedPdf(a.S);
                // Started in the sandbox, the agent's file dialog opens there: only the name is typed.
                a.S.Info.WorkingDirectory = a.S.Dir;
                a.Restart();
                a.Register("bot");
                // The status window hides itself 5 s after showing; typing waits until it has.
                for (int i = 0; i < 100 && AgentServer.Xdo("search --onlyvisible --name \"^Evdeza RPA Agent$\"").Trim().Length > 0; i++)
                {
                    Thread.Sleep(100);
                }
                a.Send(Q("{'msg':{'opr':'CONFIG','uid':'U1','data':{'dms_unique_id':'D2','action_id':'A1','type':'browse','user_workflow_id':'W1','zuid':'Z1','uid':'U1',"
                    + "'agent_browse':{'multiple':false,'browse_type':1,'check_protected':true,'ret_obj':{'k':'v'}}}}}"));
                // Mono's file dialog, titled as Browse asks: its file name box has the focus.
                AgentServer.Focus("Browse for File");
                AgentServer.Xdo("type --delay 5 locked.pdf");
                // The box takes the last typed letter a moment later (its completion list): Return waits.
                Thread.Sleep(1000);
                AgentServer.Xdo("key Return");
                Assert.Equal(Q("{'opr':'CONFIG','data':{'type':'browse','user_workflow_id':'W1','zuid':'Z1','uid':'U1','ret_obj':{'k':'v'},'path':[{'value':'" + locked + "','type':1}],'is_protected':true}}"),
                    Frame(a, 30, "\"type\":\"browse\""));
            }
        }

        [Fact]
        public void ExtractTextAIConfigUploadsFileAndRunChecksIt()
        {
            using (var a = new AgentServer())
            {
                string locked = LockedPdf(a.S);
                a.Register("bot");
                a.Send(Q("{'msg':{'opr':'CONFIG','uid':'U1','data':{'dms_unique_id':'D5','action_id':'A5','type':'extractTextAI','user_workflow_id':'W5','zuid':'Z1','uid':'U1',"
                    + "'ret_obj':{},'adtnl_info':{'task_config':{'idp_user_data':{'path':[" + Browse(locked, 1, "secret") + "],'get_text':{'r_mode':0,'prompt':'total'}}}}}}}"));
                // The protected PDF goes up decrypted with its password: its text shows in the upload.
                string log = a.WaitServerLog("(Hidden words here)", 30).Replace("\r", "");
                Assert.Contains("HTTP POST /api/agents/rpa/uploadRPAStep", log);
                Assert.Contains("multipart/form-data", log);
                Assert.Contains("name=content\n\n{\"data\":{\"dms_unique_id\":\"D5\",\"action_id\":\"A5\",\"type\":\"extractTextAI\"", log);
                Assert.Contains("\"ret_obj\":{\"ret_value\":{\"idp_user_data\":{\"path\":[{\"value\":\"" + locked + "\"", log);
                Assert.Contains("name=action\n\nextract_ai\n", log);
                Assert.Contains("name=rpaFile; filename=rpaFile", log);

                string ai(string password) => "'idp_user_data':{'path':[" + Browse(locked) + "],'exec_path':[" + Browse(locked, 1, password) + "],'get_text':{'r_mode':0}}";
                a.Send(RunMessage(1005, Step(1, 2, "extractTextAI", ai("secret")), Step(2, 2, "extractTextAI", ai("bad"))));
                string reply = Frame(a, 60, "\"opr\":\"RUN\"", "\"session_id\":1005", "\"is_completed\":true");
                Assert.Contains("\"status\":true", Result(reply, 1));
                Assert.Contains("\"error_code\":1601", Result(reply, 2));
            }
        }

        static string Trigger(string action, string folder, bool debug, string filter = "'file':{'event':['created','modified','renamed','deleted'],'name':'*.txt'}") => Q("{'msg':{'opr':'TRIGGER','data':{'action':'"
            + action + "','type':'files','dms_unique_id':'D4','user_workflow_id':'W9','is_debug':" + (debug ? "true" : "false") + ",'locale':'en','zuid':'Z1','files':{'folder_path':'" + folder
            + "','inc_sub_fol':false," + filter + "}}}}");


        [Fact]
        public void FileTriggerStoredReportsEventsStartsAgainAfterRestartStopsOnDeleteAndDebugRunsOnce()
        {
            using (var a = new AgentServer())
            {
                string watch = a.S.P("watch");
                Directory.CreateDirectory(watch);
                foreach (string name in new[] { "a", "b", "c" })
                {
                    File.WriteAllText(Path.Combine(watch, name + ".txt"), name);
                }
                a.Register("bot");
                a.Send(Trigger("CREATE", watch, false));
                a.WaitAgentLog("[FileSystemObserver.StartObserving] :: Entry");
                string db = Path.Combine(a.ConfigDir, "A1.db");
                // Three files changed and the first once more: each event is reported once.
                foreach (string name in new[] { "a", "b", "c", "a" })
                {
                    File.AppendAllText(Path.Combine(watch, name + ".txt"), "+");
                    Thread.Sleep(200);
                }
                File.WriteAllText(Path.Combine(watch, "new.txt"), "n");
                string fired = Frame(a, 30, "\"opr\":\"TRIGGER\"", "new.txt");
                Assert.Contains("{\"is_file\":true,\"is_folder\":false,\"created\":true,\"modified\":false,\"renamed\":false,\"deleted\":false,\"name\":\"new.txt\",\"path\":\"" + watch + "/new.txt\"}", fired);
                // Under load the burst may go out in more than one report: count over all of them.
                string all = string.Join("\n", a.ServerLog.Split('\n').Where(l => l.Contains("\"opr\":\"TRIGGER\"")));
                Assert.Equal(1, AgentServer.Count(all, "\"modified\":true,\"renamed\":false,\"deleted\":false,\"name\":\"a.txt\""));
                Assert.Equal(4, AgentServer.Count(all, "\"is_file\":true"));
                Assert.StartsWith("{\"opr\":\"TRIGGER\",\"data\":{\"user_workflow_id\":\"W9\",\"agent_id\":\"A1\",\"trigger_info\":[", fired);
                Assert.EndsWith("],\"locale\":\"en\",\"zuid\":\"Z1\"}}", fired);
                Assert.Equal("W9", AgentServer.Sql(db, "select workflow_id from trigger"));

                // Four bursts of eight files created and written at once (the watcher raises their events on
                // several threads): every file is reported, once, as created.
                for (int round = 1; round <= 4; round++)
                {
                    var go = new ManualResetEventSlim();
                    var writers = Enumerable.Range(0, 8).Select(i => new Thread(() => { go.Wait(); for (int n = 0; n < 2; n++) File.AppendAllText(Path.Combine(watch, "b" + round + i + ".txt"), "b"); })).ToList();
                    writers.ForEach(t => t.Start());
                    go.Set();
                    writers.ForEach(t => t.Join());
                    AgentServer.Wait(() => string.Join("\n", a.ServerLog.Split('\n').Where(l => l.Contains("\"opr\":\"TRIGGER\""))), "\"deleted\":false,\"name\":\"b" + round, 8, 30);
                }
                all = string.Join("\n", a.ServerLog.Split('\n').Where(l => l.Contains("\"opr\":\"TRIGGER\"")));
                for (int i = 0; i < 32; i++)
                {
                    Assert.Equal(1, AgentServer.Count(all, "\"created\":true,\"modified\":false,\"renamed\":false,\"deleted\":false,\"name\":\"b" + (1 + i / 8) + (i % 8) + ".txt\""));
                }

                // The stored trigger watches again after a restart.
                a.Restart();
                AgentServer.Wait(() => a.AgentLog, "[FileSystemObserver.StartObserving] :: Entry", 2, 30);
                Thread.Sleep(1000);
                File.WriteAllText(Path.Combine(watch, "after.txt"), "n");
                Assert.Contains("\"created\":true,\"modified\":false,\"renamed\":false,\"deleted\":false,\"name\":\"after.txt\"", Frame(a, 30, "\"opr\":\"TRIGGER\"", "after.txt"));

                // A CREATE again (the trigger edited) replaces the watch; after DELETE none is left.
                a.Send(Trigger("CREATE", watch, false));
                AgentServer.Wait(() => a.AgentLog, "[FileSystemObserver.StartObserving] :: Entry", 3, 30);
                a.Send(Trigger("DELETE", watch, false));
                a.WaitAgentLog("[TriggerTable.Delete] :: Entry");
                Thread.Sleep(500);
                File.Delete(Path.Combine(watch, "b.txt"));
                Thread.Sleep(5000);
                Assert.DoesNotContain("b.txt\"", a.ServerLog.Substring(a.ServerLog.IndexOf("after.txt")));
                Assert.Equal("", AgentServer.Sql(db, "select workflow_id from trigger"));

                // A debug trigger runs as a command: it watches (0.5 s quiet time) until the first
                // report, which carries is_debug, then ends the command.
                a.Send(Trigger("CREATE", watch, true));
                a.WaitAgentLog("[DesktopTriggerController.DebugTriggerPreprocess] :: Entry");
                Thread.Sleep(1000);
                File.WriteAllText(Path.Combine(watch, "debug.txt"), "d");
                Assert.Contains("\"name\":\"debug.txt\"", Frame(a, 30, "\"opr\":\"TRIGGER\"", "\"is_debug\":true"));
                a.WaitAgentLog("TRIGGER completed with error code 0.");
                Assert.Equal("", AgentServer.Sql(db, "select workflow_id from trigger"));
                // A folder with a dot in its name is a folder.
                a.Send(Trigger("CREATE", watch, true, "'folder':{'event':['created'],'name':'*'}"));
                AgentServer.Wait(() => a.AgentLog, "[DesktopTriggerController.DebugTriggerPreprocess] :: Entry", 2, 30);
                Thread.Sleep(1000);
                Directory.CreateDirectory(Path.Combine(watch, "v1.2"));
                Assert.Contains("{\"is_file\":false,\"is_folder\":true,\"created\":true", Frame(a, 30, "\"opr\":\"TRIGGER\"", "\"name\":\"v1.2\""));
                AgentServer.Wait(() => a.AgentLog, "TRIGGER completed with error code 0.", 2, 30);

                // A debug trigger on a folder that is not there goes back as the trigger's error.
                a.Send(Trigger("CREATE", watch + "/missing", true));
                Assert.Contains("\"dms_unique_id\":\"D4\",\"result\":{\"status\":\"error\"", Frame(a, 30, "\"opr\":\"TRIGGER\"", "\"result\""));
            }
        }

    }
}
