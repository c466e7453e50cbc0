using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using SyroVel.C3DData.Commands;

using Newtonsoft.Json;
namespace SyroVel.Services
{
    public class UpdateTemplatesWebService : IUpdateTemplatesWebService
    {

        /// <summary>
        /// Resolved once per instance and used by the catch blocks of GetMetaData and SaveFile to
        /// record failures.
        /// </summary>
        protected readonly ILogService _logSrv = App.GetService<ILogService>();
        private static object _padlock = new object();

        private static volatile UpdateTemplatesWebService _instance;

        /// <summary>
        /// Lazily creates one shared instance on first access; every read takes the lock on
        /// _padlock, so concurrent first calls cannot create two instances through this property.
        /// </summary>
        public static IUpdateTemplatesWebService Instance
        {
            get
            {
                lock (_padlock)
                {
                    if (_instance == null)
                    {
                        _instance = new UpdateTemplatesWebService();
                    }
                    return _instance;
                }
            }
        }
        public UpdateTemplatesWebService() { }

        /// <summary>
        /// Each call uses a new HttpClient with its default timeout and returns the response body
        /// as text, with no status check, so an error page's body is returned like any other.
        /// </summary>
        public async Task<string> LoadStringFromUrl(string url)
        {
            using (HttpClient httpClient = new HttpClient())
            {
                using (var response = await httpClient.GetAsync(url))
                {
                    return await response.Content.ReadAsStringAsync();
                }
            }
        }

        /// <summary>
        /// Downloads metadata.json from the templates base URI with a 30-second timeout, decodes
        /// the bytes with the system default encoding and deserializes the text into T. On any
        /// failure it logs and rethrows a new Exception carrying only the original message, so
        /// callers see neither the original type nor its stack.
        /// </summary>
        public async Task<T> GetMetaData<T>()
        {
            HttpClient client = new HttpClient();
            var timeout = TimeSpan.FromSeconds(30);
            client.Timeout = timeout;

            HttpResponseMessage response;
            try
            {
                string url = TemplatesCMD.TEMPLATES_BASE_URI + "metadata.json";
                response = await client.GetAsync(url);

                var byteArray = await response.Content.ReadAsByteArrayAsync();
                string jsonString = Encoding.Default.GetString(byteArray);
                var result = JsonConvert.DeserializeObject<T>(jsonString);
                return result;
            }
            catch (Exception ex)
            {
                _logSrv.Err("Error Obteniendo Info Plantillas: " + ex.Message);
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Reports the outcome only through its result: true after the file is written, false after
        /// logging any failure, including a bad path, a timeout or a non-success status.
        /// </summary>
        public async Task<Boolean> SaveFile(string fileDir, string fileName)
        {
            try
            {
                HttpClient client = new HttpClient();
                var timeout = TimeSpan.FromSeconds(30);
                client.Timeout = timeout;
                Dictionary<string, string> queryString = new Dictionary<string, string>();
                queryString.Add("f", fileName ?? "");

                string fPath = Path.Combine(fileDir, fileName);
                // Checked before any download, so a name such as "..\x.dwt", which resolves
                // outside fileDir, throws here and the method returns false without touching the
                // network.
                if (!IsInsideDirectory(fileDir, fPath))
                {
                    throw new IOException("La ruta del archivo queda fuera de la carpeta de destino: " + fileName);
                }

                HttpResponseMessage response = await client.GetAsync(TemplatesCMD.TEMPLATES_BASE_URI + fileName);
                response.EnsureSuccessStatusCode();

                // The old copy is removed only after a successful response, because
                // FileMode.CreateNew fails when the file already exists.
                if (File.Exists(fPath))
                {
                    File.Delete(fPath);
                }

                using (var fs = new FileStream(fPath, FileMode.CreateNew))
                {
                    await response.Content.CopyToAsync(fs);
                }
                return true;
            }
            catch (Exception e)
            {
                _logSrv.Err("Error Obteniendo Info Plantillas: " + e.Message);
            }
            return false;
        }

        /// <summary>
        /// Appending a trailing separator keeps a base of "C:\Tpl" from matching "C:\TplOther\a";
        /// the comparison ignores case, and an empty baseDir means the current directory.
        /// </summary>
        private static bool IsInsideDirectory(string baseDir, string path)
        {
            string fullBase = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            if (!fullBase.EndsWith(Path.DirectorySeparatorChar.ToString()) && !fullBase.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            {
                fullBase += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Keeps any query already in baseUrl and overwrites keys that repeat; the collection's
        /// ToString URL-encodes the values.
        /// </summary>
        private string BuildUrlWithQuery(string baseUrl, Dictionary<string, string> parameters)
        {
            UriBuilder builder = new UriBuilder(baseUrl);
            NameValueCollection query = HttpUtility.ParseQueryString(builder.Query);
            foreach (KeyValuePair<string, string> item in parameters)
            {
                query[item.Key] = item.Value;
            }
            builder.Query = query.ToString();
            return builder.ToString();
        }

    }
}
