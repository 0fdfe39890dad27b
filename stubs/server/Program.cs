// Stand-in for the RPA server: its HTTP API (register, autoupgradecheck, uninstall, AGENT_UPGRADED,
// uploads, the update download) and its WebSocket "DMS" (DmsService.cs), on 127.0.0.1 only.
// Written from the agent's callers (Enrollment.cs, AgentUpdater.cs, ZALLATRAHttpClient.cs,
// WebSharpDMSConnector.cs); it is not the product's server.
//
// Usage:  mono Server.exe [port]          serve (port also from SERVER_PORT, default 8085)
//         mono Server.exe mintkey [port]  print an installation key for this server's URLs
// Environment (all optional):
//   SERVER_LOG              append every request, upload and frame to this file as well as stdout
//   SERVER_KEY_FILE         on start, write the minted installation key to this file
//   SERVER_KEY_AKEY         put akey=<value> in the minted key (re-register: PUT /api/agents/{aid}/register)
//   SERVER_KEY_EXTRA        fields appended to the key, default "dll=PRESENT" ("" for none)
//   SERVER_AGENT_CONFIG     the agent's config holding masterEncryptionKey (default: the agent's
//                           bin/EvdezaRPAAgent.exe.config, else 003_ZALLATRA/src/App.config)
//   SERVER_AGENT_ID / SERVER_AGENT_KEY / SERVER_DEVICE_ID   register answer (default A1 / K1 / D1)
//   SERVER_DISPLAY_NAME     agent name answered until a register names one (default Bot)
//   SERVER_REGISTER_STATUS  agent.status in the register answer (default ENABLED)
//   SERVER_REGISTER_CODE    answer register with HTTP 400 and this code (6500, 6519, 6520)
//   SERVER_UPDATE_FILE      file served at /update/<name>; autoupgradecheck then answers its url and SHA-256
//   SERVER_LATEST_VERSION / SERVER_MIN_VERSION / SERVER_AUTO_UPGRADE / SERVER_CHECKSUM   autoupgradecheck fields
//   SERVER_UNINSTALL_CODE   code in the uninstall answer (default 0)
//   SERVER_OUTBOX           folder polled for *.json messages, each sent once to every WebSocket
//                           session, then renamed *.sent; a file *.close closes every session
// Set as the agent's proxy, it logs the requests it gets in absolute form ("GET http://...") and
// answers them, and logs and refuses CONNECT (it tunnels nothing).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using WebSocketSharp.Server;
using ZALLATRA;

namespace ZALLATRA.Stubs.Server
{
    class Program
    {
        static readonly object logLock = new object();
        static int port;
        static string displayName = Env("SERVER_DISPLAY_NAME", "Bot");

        static int Main(string[] args)
        {
            bool mint = args.Length > 0 && args[0] == "mintkey";
            string portArg = mint ? (args.Length > 1 ? args[1] : null) : (args.Length > 0 ? args[0] : null);
            port = int.Parse(portArg ?? Env("SERVER_PORT", "8085"));

            string key = MintKey();
            if (mint)
            {
                Console.WriteLine(key);
                return 0;
            }
            string keyFile = Env("SERVER_KEY_FILE", null);
            if (keyFile != null)
            {
                File.WriteAllText(keyFile, key);
            }

            HttpServer server = new HttpServer(IPAddress.Loopback, port);
            server.AddWebSocketService<DmsService>("/dms");
            server.OnGet += (s, e) => Handle(e);
            server.OnPost += (s, e) => Handle(e);
            server.OnPut += (s, e) => Handle(e);
            server.OnConnect += (s, e) =>
            {
                Log("HTTP CONNECT " + e.Request.RawUrl + " -> 501 (no tunnel)");
                Reply(e, 501, "text/plain", new byte[0]);
            };
            server.Start();
            Log("listening on http://127.0.0.1:" + port + " (WebSocket ws://127.0.0.1:" + port + "/dms)");
            Log("installation key: " + key);

            string outbox = Env("SERVER_OUTBOX", null);
            while (true)
            {
                Thread.Sleep(500);
                if (outbox != null && Directory.Exists(outbox))
                {
                    DmsService.SendOutbox(server.WebSocketServices["/dms"].Sessions, outbox);
                }
            }
        }

        internal static string Env(string name, string fallback)
        {
            return Environment.GetEnvironmentVariable(name) ?? fallback;
        }

        internal static void Log(string line)
        {
            line = DateTime.Now.ToString("HH:mm:ss.fff") + " " + line;
            lock (logLock)
            {
                Console.WriteLine(line);
                string logFile = Env("SERVER_LOG", null);
                if (logFile != null)
                {
                    File.AppendAllText(logFile, line + Environment.NewLine);
                }
            }
        }

        /// <summary>
        /// The "##"-joined name=value fields RegisterAgentForm splits after decrypting the key with
        /// the build's master key (AgentConstants names), encrypted with the agent's CryptUtil.
        /// </summary>
        static string MintKey()
        {
            string root = "http://127.0.0.1:" + port;
            List<string> fields = new List<string>
            {
                "url=" + root, "d_domain=ws://127.0.0.1:" + port + "/dms", "prd=RPA",
                "aid=" + Env("SERVER_AGENT_ID", "A1"), "did=" + Env("SERVER_DEVICE_ID", "D1"),
                "zuid=Z1", "sid=O1", "a_url=" + root, "c_id=C1", "c_sec=CS1", "c_tok=CT1"
            };
            string akey = Env("SERVER_KEY_AKEY", null);
            if (akey != null)
            {
                fields.Add("akey=" + akey);
            }
            string extra = Env("SERVER_KEY_EXTRA", "dll=PRESENT");
            if (extra.Length > 0)
            {
                fields.Add(extra);
            }
            string masterKey = Encoding.UTF8.GetString(Convert.FromBase64String(ReadMasterKeySetting()));
            return CryptUtil.GetInstance(masterKey, 1).encrypt(string.Join("##", fields));
        }

        static string ReadMasterKeySetting()
        {
            string exeDir = AppDomain.CurrentDomain.BaseDirectory;
            string path = Env("SERVER_AGENT_CONFIG", null);
            if (path == null)
            {
                path = Path.GetFullPath(Path.Combine(exeDir, "..", "..", "..", "bin", "EvdezaRPAAgent.exe.config"));
                if (!File.Exists(path))
                {
                    path = Path.GetFullPath(Path.Combine(exeDir, "..", "..", "..", "003_ZALLATRA", "src", "App.config"));
                }
            }
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            return doc.SelectSingleNode("//setting[@name='masterEncryptionKey']/value").InnerText.Trim();
        }

        static void Handle(HttpRequestEventArgs e)
        {
            var req = e.Request;
            byte[] body;
            using (MemoryStream ms = new MemoryStream())
            {
                if (req.InputStream != null)
                {
                    req.InputStream.CopyTo(ms);
                }
                body = ms.ToArray();
            }
            string path = req.Url.AbsolutePath;
            string[] parts = path.Trim('/').Split('/');
            Log(string.Format("HTTP {0} {1} headers[nonUserOrgToken={2}, scope={3}] {4} ({5} bytes)", req.HttpMethod, req.RawUrl,
                req.Headers["nonUserOrgToken"], req.Headers["scope"], req.ContentType, body.Length));
            if (body.Length > 0)
            {
                Log("  body: " + Printable(body, 4000));
                LogParts(req.ContentType, body);
            }

            int status = 200;
            string answer;
            if (path.StartsWith("/update/") && req.HttpMethod == "GET")
            {
                string file = Env("SERVER_UPDATE_FILE", "");
                if (File.Exists(file) && Path.GetFileName(file) == parts[parts.Length - 1])
                {
                    Reply(e, 200, "application/octet-stream", File.ReadAllBytes(file));
                    return;
                }
                status = 404;
                answer = "{\"message\":\"not found\"}";
            }
            else if (parts.Length >= 3 && parts[0] == "api" && parts[1] == "agents" && parts[parts.Length - 1] == "register")
            {
                Dictionary<string, string> form = ParseForm(Encoding.UTF8.GetString(body));
                string name;
                if (form.TryGetValue("display_name", out name))
                {
                    displayName = name;
                }
                string id = parts.Length == 4 ? parts[2] : Env("SERVER_AGENT_ID", "A1");
                string code = Env("SERVER_REGISTER_CODE", null);
                if (code != null)
                {
                    status = 400;
                    answer = "{\"code\":\"" + code + "\",\"message\":\"register refused with code " + code + "\"}";
                }
                else
                {
                    answer = "{\"agent\":{\"status\":\"" + Env("SERVER_REGISTER_STATUS", "ENABLED") + "\",\"key\":\"" + Env("SERVER_AGENT_KEY", "K1")
                        + "\",\"id\":\"" + id + "\",\"device_id\":\"" + Env("SERVER_DEVICE_ID", "D1") + "\",\"display_name\":\"" + Escape(displayName) + "\"}}";
                }
            }
            else if (path.EndsWith("/autoupgradecheck"))
            {
                answer = UpgradeCheckAnswer();
            }
            else if (path.EndsWith("/uninstall"))
            {
                answer = "{\"code\":\"" + Env("SERVER_UNINSTALL_CODE", "0") + "\"}";
            }
            else if (path.EndsWith("/executedtasks/AGENT_UPGRADED") || path.StartsWith("/api/agents/rpa/"))
            {
                answer = "{\"code\":\"0\"}";
            }
            else
            {
                status = 404;
                answer = "{\"message\":\"no such endpoint\"}";
            }
            Log("  -> " + status + " " + answer);
            Reply(e, status, "application/json", Encoding.UTF8.GetBytes(answer));
        }

        /// <summary>
        /// Without SERVER_UPDATE_FILE there is no url: the agent is up to date.
        /// </summary>
        static string UpgradeCheckAnswer()
        {
            StringBuilder agent = new StringBuilder("{\"display_name\":\"" + Escape(displayName) + "\"");
            string latest = Env("SERVER_LATEST_VERSION", null);
            if (latest != null)
            {
                agent.Append(",\"latest_version\":\"" + latest + "\"");
            }
            agent.Append(",\"minimum_support_version\":\"" + Env("SERVER_MIN_VERSION", "2.0.0") + "\"");
            agent.Append(",\"auto_upgrade\":" + (Env("SERVER_AUTO_UPGRADE", "false") == "true" ? "true" : "false") + "}");
            string answer = "{\"agent\":" + agent;
            string file = Env("SERVER_UPDATE_FILE", null);
            if (file != null && File.Exists(file))
            {
                string checkSum = Env("SERVER_CHECKSUM", null);
                if (checkSum == null)
                {
                    using (SHA256 sha = SHA256.Create())
                    using (FileStream fs = File.OpenRead(file))
                    {
                        checkSum = BitConverter.ToString(sha.ComputeHash(fs)).Replace("-", "").ToLowerInvariant();
                    }
                }
                answer += ",\"url\":\"http://127.0.0.1:" + port + "/update/" + Path.GetFileName(file) + "\",\"checkSum\":\"" + checkSum + "\"";
            }
            return answer + "}";
        }

        static void Reply(HttpRequestEventArgs e, int status, string contentType, byte[] data)
        {
            var res = e.Response;
            res.StatusCode = status;
            res.ContentType = contentType;
            res.ContentLength64 = data.Length;
            res.OutputStream.Write(data, 0, data.Length);
            res.Close();
        }

        static Dictionary<string, string> ParseForm(string text)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            foreach (string pair in text.Split('&'))
            {
                int idx = pair.IndexOf('=');
                if (idx > 0)
                {
                    form[Uri.UnescapeDataString(pair.Substring(0, idx).Replace('+', ' '))] = Uri.UnescapeDataString(pair.Substring(idx + 1).Replace('+', ' '));
                }
            }
            return form;
        }

        /// <summary>
        /// Each part of a multipart upload on a line of its own: a field's text whole, a file by its
        /// size.
        /// </summary>
        static void LogParts(string contentType, byte[] body)
        {
            Match boundary = Regex.Match(contentType ?? "", "^multipart/.*boundary=\"?([^\";]+)");
            if (!boundary.Success)
            {
                return;
            }
            Encoding bytes = Encoding.GetEncoding("ISO-8859-1");
            foreach (string part in bytes.GetString(body).Split(new[] { "--" + boundary.Groups[1].Value }, StringSplitOptions.None))
            {
                int split = part.IndexOf("\r\n\r\n");
                if (split < 0)
                {
                    continue;
                }
                string headers = part.Substring(0, split), data = part.Substring(split + 4);
                data = data.EndsWith("\r\n") ? data.Substring(0, data.Length - 2) : data;
                string name = Regex.Match(headers, "(?<!file)name=\"?([^\";\r\n]+)").Groups[1].Value;
                Match file = Regex.Match(headers, "filename=\"?([^\";\r\n]+)");
                Log("  part " + name + (file.Success ? " (" + file.Groups[1].Value + "): " + data.Length + " bytes" : ": " + Encoding.UTF8.GetString(bytes.GetBytes(data))));
            }
        }

        internal static string Printable(byte[] data, int max)
        {
            StringBuilder sb = new StringBuilder();
            string text = Encoding.UTF8.GetString(data, 0, Math.Min(data.Length, max));
            foreach (char c in text)
            {
                sb.Append(c == '\n' || c == '\r' || c == '\t' || (c >= ' ' && c != '\uFFFD') ? c : '.');
            }
            return data.Length > max ? sb + "...(" + data.Length + " bytes)" : sb.ToString();
        }

        static string Escape(string s)
        {
            return s.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }
    }
}
