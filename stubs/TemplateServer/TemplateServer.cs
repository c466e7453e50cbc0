// Stand-in for the drawing-template server that 001_SyroVel's UpdateTemplatesWebService downloads
// from: not the real server. On http://127.0.0.1:PORT/ it answers GET BASE/NAME with the file NAME
// of a data folder: metadata.json (the template list: file_version, templates with name, version,
// description) and the template files it names. Anything else is 404.
// Start: mono TemplateServer.exe --data DIR --port N [--base PATH]
using System;
using System.IO;

namespace Stubs.TemplateServer
{
    public class TemplateServer : Stubs.Http.LoopbackServer
    {
        private readonly string dataDir;
        private readonly string basePath;

        /// <param name="basePath">The path the files are served under, without outer slashes ("" for the root).</param>
        public TemplateServer(string dataDir, int port, string basePath) : base(port)
        {
            this.dataDir = dataDir;
            this.basePath = basePath.Trim('/');
        }

        public static void Main(string[] args)
        {
            string dir = args[Array.IndexOf(args, "--data") + 1];
            int port = int.Parse(args[Array.IndexOf(args, "--port") + 1]);
            int b = Array.IndexOf(args, "--base");
            string basePath = b < 0 ? "" : args[b + 1];
            new TemplateServer(dir, port, basePath).Start();
            Console.WriteLine($"Template server on http://127.0.0.1:{port}/{basePath} with files in {dir}; Enter stops it.");
            Console.ReadLine();
        }

        protected override byte[] Answer(string method, string path, string body)
        {
            string prefix = basePath == "" ? "" : basePath + "/";
            if (method != "GET" || !path.StartsWith(prefix, StringComparison.Ordinal)) return null;
            string name = path.Substring(prefix.Length);
            if (name == "" || name.Contains("/") || name.Contains("\\") || name == "." || name == "..") return null;
            string file = Path.Combine(dataDir, name);
            return File.Exists(file) ? File.ReadAllBytes(file) : null;
        }

        protected override string ContentType(string path) =>
            path.EndsWith(".json", StringComparison.OrdinalIgnoreCase) ? "application/json" : "application/octet-stream";
    }
}
