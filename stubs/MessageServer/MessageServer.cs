// Stand-in for the message server that 006_EVREDORCOMPL's Msg2UserSrv talks to: not the real
// server. It answers the routes of Cnst.C on http://127.0.0.1:PORT/ from files in a data folder:
//   messages.json  the messages (Id, Uid, Title, Content, LinkUri, ModifiedDateAndTime, IsPublic, ViewsCount)
//   actions.json   the client actions posted to it, appended
//   clients.json   the last client data each client posted, by ClientUid
// Start: mono MessageServer.exe --data DIR --port N
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EVREDOR.MessageServer
{
    public class MessageServer
    {
        private readonly string dataDir;
        private readonly HttpListener listener = new HttpListener();
        private readonly object fileLock = new object();

        public MessageServer(string dataDir, int port)
        {
            this.dataDir = dataDir;
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        }

        public static void Main(string[] args)
        {
            string dir = args[Array.IndexOf(args, "--data") + 1];
            int port = int.Parse(args[Array.IndexOf(args, "--port") + 1]);
            new MessageServer(dir, port).Start();
            Console.WriteLine($"Message server on http://127.0.0.1:{port}/ with data in {dir}; Enter stops it.");
            Console.ReadLine();
        }

        public void Start()
        {
            listener.Start();
            listener.BeginGetContext(OnContext, null);
        }

        public void Stop() => listener.Stop();

        private void OnContext(IAsyncResult ar)
        {
            HttpListenerContext ctx;
            try { ctx = listener.EndGetContext(ar); listener.BeginGetContext(OnContext, null); }
            catch (Exception) { return; } // stopped
            int status = 200;
            string reply;
            try
            {
                string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                lock (fileLock) reply = Answer(ctx.Request.HttpMethod, ctx.Request.Url.AbsolutePath.Trim('/').ToLowerInvariant(), body);
                if (reply == null) { status = 404; reply = ""; }
            }
            catch (Exception ex) { status = 500; reply = ex.Message; }
            byte[] bytes = Encoding.UTF8.GetBytes(reply);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json";
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        /// <summary>
        /// The reply body for a route, or null when there is no such route or item.
        /// </summary>
        private string Answer(string method, string path, string body)
        {
            string[] parts = path.Split('/');
            if (path == "") return "";
            if (path == "api/messagetouser") return Read("messages.json");
            if (path == "api/messagetouser/public") return Public();
            if (path == "api/messagetouser/publicaction" && method == "POST")
            {
                JObject data = JObject.Parse(body);
                JObject clients = JObject.Parse(Read("clients.json", "{}"));
                clients[(string)data["Client"]?["ClientUid"] ?? ""] = data;
                Write("clients.json", clients);
                return Public();
            }
            if (parts.Length == 4 && path.StartsWith("api/messagetouser/viewsupdate/"))
            {
                JArray messages = Messages();
                JToken msg = messages.FirstOrDefault(x => (string)x["Id"] == parts[3]);
                if (msg == null) return "false";
                msg["ViewsCount"] = ((int?)msg["ViewsCount"] ?? 0) + 1;
                Write("messages.json", messages);
                return "true";
            }
            if (path == "api/clientaction" && method == "POST")
            {
                JArray actions = JArray.Parse(Read("actions.json"));
                actions.Add(JObject.Parse(body));
                Write("actions.json", actions);
                return "true";
            }
            if (parts.Length == 4 && path.StartsWith("api/appusermessage/"))
                return Messages().FirstOrDefault(x => (string)x["Id"] == parts[3])?.ToString(Formatting.None);
            return null;
        }

        private JArray Messages() => JArray.Parse(Read("messages.json"));

        private string Public() => new JArray(Messages().Where(x => (bool?)x["IsPublic"] ?? false)).ToString(Formatting.None);

        private string Read(string name, string empty = "[]")
        {
            string path = Path.Combine(dataDir, name);
            return File.Exists(path) ? File.ReadAllText(path) : empty;
        }

        private void Write(string name, JToken data) => File.WriteAllText(Path.Combine(dataDir, name), data.ToString(Formatting.Indented));
    }
}
