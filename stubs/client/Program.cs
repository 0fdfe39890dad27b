// Stand-in for the companion client app (the packaged ZALLATRAClient, where the user marks PDF and
// OCR fields); it is not the product's client. Written from the agent's side of their local socket
// (SocketServer.cs, SocketClientBase.cs, ZALLATRAClientController.cs, Ocr/Tasks/GetText.cs,
// PDFProcessing/ExtractText.cs). The agent starts it as ZALLATRAClient from PATH (the script beside
// this file) where MSIX activation is not available.
//
// Usage:  ZALLATRAClient port=<p>,uuid=<uuid encrypted with the master key>,keytype=<0 live|1 dev>
// Connects to 127.0.0.1:<p>, authenticates with the uuid, answers each PDF or OCR configuration
// from the marks file, drops a marking on Hide, and ends on CloseClient or a closed socket.
// Environment (all optional):
//   CLIENT_MARKS         JSON file of what the user marks; without it a configuration stays open:
//                        {"result":0 confirmed|1 cancelled,"timedOut":bool,"readMode":0 fixed|1 key-value,
//                         "path":file (default: the first one offered),"openFile":{"filter":".."},
//                         "fields":[{"name","valueRect":{"x","y","width","height"},"pageNo"}],
//                         "keyValues":[{"name","keyRect","valueRect","pageNo"}]}
//                        Rectangles in image pixels from the top left; for a PDF in 96 dpi pixels with
//                        y up from the page foot (pages rendered by poppler's pdftoppm); pageNo 0-based.
//   CLIENT_LOG           append every frame sent and received to this file instead of stdout
//   CLIENT_AGENT_CONFIG  the agent's config holding the master keys (default: the agent's
//                        bin/EvdezaRPAAgent.exe.config)
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;
using Formatting = Newtonsoft.Json.Formatting;
using Newtonsoft.Json.Linq;
using ZALLATRA;

namespace ZALLATRA.Stubs.Client
{
    class Program
    {
        // SocketDataType and SocketDataSubType numbers.
        const int Authenticate = 0, CloseClient = 2, PDFConfiguration = 4, OCRConfiguration = 5, Hide = 7;
        const int GetFieldName = 1, PDFConfigOutPut = 2, OCRConfigOutPut = 3, OpenFileDialog = 4;

        static Socket socket;
        static CryptUtil crypt;

        static int Main(string[] args)
        {
            Log("start " + string.Join(" ", args));
            var arg = args[0].Split(',').Select(p => p.Split(new[] { '=' }, 2)).ToDictionary(p => p[0], p => p[1]);
            string setting = arg["keytype"] == "1" ? "devMasterEncryptionKey" : "masterEncryptionKey";
            crypt = CryptUtil.GetInstance(Encoding.UTF8.GetString(Convert.FromBase64String(ReadSetting(setting))), 1);
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.Connect(IPAddress.Loopback, int.Parse(arg["port"]));
            Send(Authenticate, 0, new JObject { ["uuid"] = crypt.decrypt(arg["uuid"]) });
            try
            {
                while (true)
                {
                    int type, subType;
                    JObject body = Receive(out type, out subType);
                    if ((type == PDFConfiguration || type == OCRConfiguration) && subType == 0 && body != null)
                    {
                        try
                        {
                            Mark(type, body);
                        }
                        catch (Exception ex) when (!(ex is IOException || ex is SocketException))
                        {
                            Log("marking failed: " + ex);
                        }
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is SocketException)
            {
                Log("connection ended: " + ex.Message);
            }
            return 0;
        }

        static string ReadSetting(string name)
        {
            string path = Environment.GetEnvironmentVariable("CLIENT_AGENT_CONFIG")
                ?? Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "bin", "EvdezaRPAAgent.exe.config"));
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            return doc.SelectSingleNode("//setting[@name='" + name + "']/value").InnerText.Trim();
        }

        /// <summary>
        /// The user's marking of one configuration request: the file (or one chosen through the
        /// agent's open-file dialog), the key text of each key asked from the agent, an image of each
        /// marked area, then the ...ConfigOutPut answer.
        /// </summary>
        static void Mark(int type, JObject request)
        {
            string marksFile = Environment.GetEnvironmentVariable("CLIENT_MARKS");
            if (marksFile == null || !File.Exists(marksFile))
            {
                Log("no marks file: the marking stays open");
                return;
            }
            JObject marks = JObject.Parse(File.ReadAllText(marksFile));
            uint id = (uint)request["delegateId"];
            JToken file = request["files"]?.FirstOrDefault();
            string path = (string)marks["path"] ?? (string)file?["path"], password = (string)file?["password"];
            if (marks["openFile"] != null)
            {
                Send(type, OpenFileDialog, new JObject { ["delegateId"] = id, ["filter"] = marks["openFile"]["filter"] });
                JObject chosen = Await(id);
                if (chosen == null)
                {
                    return;
                }
                path = (string)chosen["path"];
            }
            string folder = (string)request["screenshotSaveFolderPath"];
            Directory.CreateDirectory(folder);
            JObject answer = new JObject { ["delegateId"] = id, ["path"] = path, ["password"] = password, ["timedOut"] = marks["timedOut"] ?? false,
                ["readMode"] = marks["readMode"] ?? 0, ["result"] = marks["result"] ?? 0 };
            if (marks["fields"] is JArray fields)
            {
                foreach (JObject field in fields)
                {
                    field["valueImgPath"] = Crop(type, path, password, field, "valueRect", Path.Combine(folder, id + "_" + field["name"] + "_v.png"));
                }
                answer["fields"] = fields;
            }
            if (marks["keyValues"] is JArray keyValues)
            {
                foreach (JObject keyValue in keyValues)
                {
                    Send(type, GetFieldName, new JObject { ["delegateId"] = id, ["filePath"] = path, ["keyRect"] = keyValue["keyRect"], ["password"] = password,
                        ["pageNo"] = keyValue["pageNo"] ?? 0 });
                    JObject named = Await(id);
                    if (named == null)
                    {
                        return;
                    }
                    Log("key text: " + named["keyText"]);
                    keyValue["keyImgPath"] = Crop(type, path, password, keyValue, "keyRect", Path.Combine(folder, id + "_" + keyValue["name"] + "_k.png"));
                }
                answer["keyValues"] = keyValues;
            }
            Send(type, type == PDFConfiguration ? PDFConfigOutPut : OCRConfigOutPut, answer);
        }

        /// <summary>
        /// The agent's reply to this marking's request (its body carries the same delegateId); null
        /// when Hide drops the marking first.
        /// </summary>
        static JObject Await(uint id)
        {
            while (true)
            {
                int type, subType;
                JObject body = Receive(out type, out subType);
                if (type == Hide)
                {
                    return null;
                }
                if (body != null && (uint?)body["delegateId"] == id)
                {
                    return body;
                }
            }
        }

        /// <summary>
        /// Saves the marked area as PNG: cut from the image, or from the PDF page rendered at 96 dpi
        /// (pdftoppm), where the rectangle's y is measured up from the page foot.
        /// </summary>
        static string Crop(int type, string path, string password, JObject mark, string rectName, string target)
        {
            JToken rect = mark[rectName];
            string source = path;
            bool pdf = type == PDFConfiguration;
            if (pdf)
            {
                int page = ((int?)mark["pageNo"] ?? 0) + 1;
                string prefix = Path.ChangeExtension(target, null) + "_page";
                var info = new ProcessStartInfo("pdftoppm", "-r 96 -png -singlefile -f " + page + " -l " + page
                    + (password != null ? " -upw \"" + password + "\"" : "") + " \"" + path + "\" \"" + prefix + "\"") { UseShellExecute = false };
                Process.Start(info).WaitForExit();
                source = prefix + ".png";
            }
            using (Bitmap image = new Bitmap(source))
            {
                int y = pdf ? image.Height - (int)rect["y"] : (int)rect["y"];
                Rectangle area = Rectangle.Intersect(new Rectangle((int)rect["x"], y, (int)rect["width"], (int)rect["height"]), new Rectangle(0, 0, image.Width, image.Height));
                using (Bitmap crop = image.Clone(area, image.PixelFormat))
                {
                    crop.Save(target, ImageFormat.Png);
                }
            }
            if (pdf)
            {
                File.Delete(source);
            }
            return target;
        }

        /// <summary>
        /// One frame: int32 little-endian header length, the JSON header (members at their default
        /// left out), then the body, the UTF-8 of the base64 CryptUtil encryption of its JSON.
        /// </summary>
        static void Send(int type, int subType, JObject body)
        {
            byte[] data = body == null ? new byte[0] : Encoding.UTF8.GetBytes(crypt.encrypt(body.ToString(Formatting.None)));
            JObject header = new JObject();
            if (data.Length > 0)
            {
                header["dataSize"] = data.Length;
            }
            if (type != 0)
            {
                header["dataType"] = type;
            }
            if (subType != 0)
            {
                header["subType"] = subType;
            }
            byte[] headerBytes = Encoding.UTF8.GetBytes(header.ToString(Formatting.None));
            socket.Send(BitConverter.GetBytes(headerBytes.Length).Concat(headerBytes).Concat(data).ToArray());
            Log("sent type=" + type + " sub=" + subType + " " + body?.ToString(Formatting.None));
        }

        /// <summary>
        /// The next frame's body (null without one); CloseClient ends the process.
        /// </summary>
        static JObject Receive(out int type, out int subType)
        {
            int headerSize = BitConverter.ToInt32(Read(4), 0);
            if (headerSize == 0)
            {
                throw new IOException("header length 0");
            }
            JObject header = JObject.Parse(Encoding.UTF8.GetString(Read(headerSize)));
            type = (int?)header["dataType"] ?? 0;
            subType = (int?)header["subType"] ?? 0;
            int size = (int?)header["dataSize"] ?? 0;
            JObject body = size > 0 ? JObject.Parse(crypt.decrypt(Encoding.UTF8.GetString(Read(size)))) : null;
            Log("recv type=" + type + " sub=" + subType + " header " + header.ToString(Formatting.None) + " " + body?.ToString(Formatting.None));
            if (type == CloseClient)
            {
                Log("CloseClient: exit");
                Environment.Exit(0);
            }
            return body;
        }

        static byte[] Read(int size)
        {
            byte[] buffer = new byte[size];
            for (int read = 0, n; read < size; read += n)
            {
                if ((n = socket.Receive(buffer, read, size - read, SocketFlags.None)) <= 0)
                {
                    throw new IOException("socket closed");
                }
            }
            return buffer;
        }

        static void Log(string line)
        {
            line = DateTime.Now.ToString("HH:mm:ss.fff") + " " + line;
            string file = Environment.GetEnvironmentVariable("CLIENT_LOG");
            if (file != null)
            {
                File.AppendAllText(file, line + Environment.NewLine);
            }
            else
            {
                Console.WriteLine(line);
            }
        }
    }
}
