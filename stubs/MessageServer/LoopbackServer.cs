// Part of the server stand-ins (stubs/MessageServer, stubs/TemplateServer): not a real server. An
// HTTP listener on http://127.0.0.1:PORT/ that hands each request to Answer and sends its reply.
using System;
using System.IO;
using System.Net;

namespace Stubs.Http
{
    public abstract class LoopbackServer
    {
        private readonly HttpListener listener = new HttpListener();

        protected LoopbackServer(int port)
        {
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        }

        public void Start()
        {
            listener.Start();
            listener.BeginGetContext(OnContext, null);
        }

        public void Stop() => listener.Stop();

        /// <summary>
        /// The reply body for a request (path: the URL's path, unescaped, without its outer slashes),
        /// or null when there is no such route or item (404).
        /// </summary>
        protected abstract byte[] Answer(string method, string path, string body);

        protected virtual string ContentType(string path) => "application/json";

        private void OnContext(IAsyncResult ar)
        {
            HttpListenerContext ctx;
            try { ctx = listener.EndGetContext(ar); listener.BeginGetContext(OnContext, null); }
            catch (Exception) { return; } // stopped
            int status = 200;
            string path = Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath).Trim('/');
            byte[] reply;
            try
            {
                string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                reply = Answer(ctx.Request.HttpMethod, path, body);
                if (reply == null) { status = 404; reply = new byte[0]; }
            }
            catch (Exception ex) { status = 500; reply = System.Text.Encoding.UTF8.GetBytes(ex.Message); }
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = ContentType(path);
            ctx.Response.OutputStream.Write(reply, 0, reply.Length);
            ctx.Response.Close();
        }
    }
}
