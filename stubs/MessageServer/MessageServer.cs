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
    public class MessageServer : Stubs.Http.LoopbackServer
    {
        private readonly string dataDir;
        private readonly object fileLock = new object();

        public MessageServer(string dataDir, int port) : base(port)
        {
            this.dataDir = dataDir;
        }

        public static void Main(string[] args)
        {
            string dir = args[Array.IndexOf(args, "--data") + 1];
            int port = int.Parse(args[Array.IndexOf(args, "--port") + 1]);
            new MessageServer(dir, port).Start();
            Console.WriteLine($"Message server on http://127.0.0.1:{port}/ with data in {dir}; Enter stops it.");
            Console.ReadLine();
        }

        protected override byte[] Answer(string method, string path, string body)
        {
            string reply;
            lock (fileLock) reply = Route(method, path.ToLowerInvariant(), body);
            return reply == null ? null : Encoding.UTF8.GetBytes(reply);
        }

        /// <summary>
        /// The reply body for a route, or null when there is no such route or item.
        /// </summary>
        private string Route(string method, string path, string body)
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
