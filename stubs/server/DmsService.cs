// Stand-in for the RPA server's WebSocket "DMS" (path /dms of the server stand-in): on each
// connection it logs the query (prd, zuid, key, config, or i, c, key on a same-session reconnect)
// and sends the connection message; it logs every frame and ping the agent sends; messages given
// as JSON files in SERVER_OUTBOX go to every session (Program.cs).
using System;
using System.IO;
using System.Linq;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace ZALLATRA.Stubs.Server
{
    class DmsService : WebSocketBehavior
    {
        public DmsService()
        {
            EmitOnPing = true;
        }

        protected override void OnOpen()
        {
            Program.Log("WS open " + ID + " " + Context.RequestUri.PathAndQuery);
            string connection = "{\"mtype\":\"0\",\"prd\":\"RPA\",\"msg\":{\"sid\":\"S1\",\"uid\":\"U1\"}}";
            Send(connection);
            Program.Log("WS sent " + ID + " " + connection);
        }

        protected override void OnMessage(MessageEventArgs e)
        {
            if (e.IsPing)
            {
                Program.Log("WS ping " + ID + " " + e.Data);
            }
            else if (e.IsText)
            {
                Program.Log("WS frame " + ID + " " + e.Data);
            }
            else
            {
                Program.Log("WS binary " + ID + " " + Program.Printable(e.RawData, 2000));
            }
        }

        protected override void OnClose(CloseEventArgs e)
        {
            Program.Log("WS close " + ID + " code " + e.Code + " " + e.Reason);
        }

        protected override void OnError(WebSocketSharp.ErrorEventArgs e)
        {
            Program.Log("WS error " + ID + " " + e.Message);
        }

        /// <summary>
        /// Sends each *.json file of the folder once, by name order, to every open session, and
        /// renames it *.sent; a *.close file closes every session (the server dropping the link).
        /// </summary>
        internal static void SendOutbox(WebSocketSessionManager sessions, string folder)
        {
            foreach (string file in Directory.GetFiles(folder).OrderBy(f => f, StringComparer.Ordinal))
            {
                if (file.EndsWith(".json"))
                {
                    string text = File.ReadAllText(file).Trim();
                    sessions.Broadcast(text);
                    Program.Log("WS sent to " + sessions.Count + " session(s) " + Path.GetFileName(file) + ": " + text);
                    File.Move(file, file + ".sent");
                }
                else if (file.EndsWith(".close"))
                {
                    foreach (string id in sessions.IDs.ToList())
                    {
                        sessions.CloseSession(id);
                    }
                    Program.Log("WS closed every session (" + Path.GetFileName(file) + ")");
                    File.Move(file, file + ".done");
                }
            }
        }
    }
}
