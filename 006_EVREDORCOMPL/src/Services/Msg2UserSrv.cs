/*
 * Wraps a remote REST service behind one lazily created instance that shares a single configured
 * HttpClient. It fetches user messages, records message views and client actions, and probes
 * whether the server responds. It also checks a first-run marker file. Fetch methods build an
 * absolute Uri from BaseAddress plus a configured relative path and send only its PathAndQuery.
 * Message lists come back as MessageToUser and are mapped to MessageToUserM through
 * GetMessagesModels. Failures are caught inside each method, and callers then receive null, an
 * empty list or false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Threading.Tasks;
using AutoMapper;
using EVREDOR.COM.BL;
using EVREDOR.COM.Extensions;
using EVREDOR.COM.PL.Models;

namespace EVREDOR.COM.PL.Services
    {
    public class Msg2UserSrv : IMsg2UserSrv
        {
        /// <summary>
        /// The first caller creates the instance under _lock, so concurrent first reads still build
        /// only one object; later reads return the same instance and its HttpClient.
        /// </summary>
        public static Msg2UserSrv Instance
            {
            get
                {
                lock (_lock)
                    {
                    if (_instance == null)
                        {
                        _instance = new Msg2UserSrv();
                        }
                    }

                return _instance;
                }
            }

        private Msg2UserSrv()
            {
            Init();
            } // Constructor

        private void Init()
            {
            Client = new HttpClient();
            // ServicePointManager.SecurityProtocol is process-wide, so this also governs the
            // HttpWebRequest used by InternalIsRvtServerWork and any other code in the process.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls |
                                                   SecurityProtocolType.Tls11 |
                                                   SecurityProtocolType.Tls12;
            // Every relative path sent by the methods below resolves against this address.
            Client.BaseAddress = new Uri(Cnst.C.ResurlBaseAdress);
            Client.DefaultRequestHeaders.Accept.Clear();
            Client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            Client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/xml"));
            // A request that exceeds 5 seconds throws, and the surrounding catch turns that into
            // the method's default result.
            Client.Timeout = TimeSpan.FromSeconds(5);
            } // Init

        public async Task<TCADMessage?> GetMessage(string appUserId, string msgId)
            {
            TCADMessage? result = null;
            try
                {
                // The path is the message resource followed by appUserId, a slash and msgId; for
                // example "42" and "7" end the URL with "42/7".
                string resUrl = string.Format(Cnst.C.ResurlAppUserMessage + appUserId + "/" + msgId);
                var response = await Client.GetAsync(resUrl);
                // A non-2xx status throws here, so result stays null.
                response.EnsureSuccessStatusCode();
                result = await response.Content.ReadAsAsync<TCADMessage?>();
                }
            catch (Exception ex)
                {
                }
            return result;
            } // GetMessage

        public async Task<List<MessageToUserM>> GetAllMessagesAsync()
            {
            Uri resultUri = new Uri($"{Client.BaseAddress}{Cnst.C.ResurlMessageUserAll}");
            string resPathAndQuery = resultUri.PathAndQuery;
            List<MessageToUser>? messages = null;
            List<MessageToUserM> res = new List<MessageToUserM>();
            try
                {
                var response = await Client.GetAsync(resPathAndQuery);
                // A non-success status leaves res as the empty list created above, so callers
                // never get null from this method.
                if (response.IsSuccessStatusCode)
                    {
                    messages = await response.Content.ReadAsAsync<List<MessageToUser>>();
                    res = GetMessagesModels(messages);
                    }
                }
            catch (Exception ex)
                {
                }
            return res;
            } // GetAllMessagesAsync

        /// <summary>
        /// Same flow as GetAllMessagesAsync, but it POSTs the current client and status as JSON
        /// instead of issuing a GET.
        /// </summary>
        public async Task<List<MessageToUserM>> GetAllMessagesAsync_TEST()
            {
            Uri resultUri = new Uri($"{Client.BaseAddress}{Cnst.C.ResurlMessageUserAll}");
            string resPathAndQuery = resultUri.PathAndQuery;
            List<MessageToUser>? messages = null;
            List<MessageToUserM> res = new List<MessageToUserM>();
            try
                {
                // Reads the AppDataSrv singleton's current values, so the request body reflects
                // whatever state that service holds at call time.
                AppClientM client = AppDataSrv.Instance.AppClient;
                AppStatusM status = AppDataSrv.Instance.AppStatus;
                ClientDataM data = new ClientDataM(client, status);
                var response = await Client.PostAsJsonAsync(resPathAndQuery, data);
                if (response.IsSuccessStatusCode)
                    {
                    messages = await response.Content.ReadAsAsync<List<MessageToUser>>();
                    res = GetMessagesModels(messages);
                    }
                }
            catch (Exception ex)
                {
                }
            return res;
            } // GetAllMessagesAsync_TEST

        /// <summary>
        /// Public messages are requested by POSTing client data to the public-action endpoint; the
        /// parsing and fallback match GetAllMessagesAsync.
        /// </summary>
        public async Task<List<MessageToUserM>> GetPublicMessagesAsync()
            {
            Uri resultUri = new Uri($"{Client.BaseAddress}{Cnst.C.ResurlMessageUserPublicAction}");
            string resPathAndQuery = resultUri.PathAndQuery;
            List<MessageToUser>? messages = null;
            List<MessageToUserM> res = new List<MessageToUserM>();
            try
                {
                AppClientM client = AppDataSrv.Instance.AppClient;
                AppStatusM status = AppDataSrv.Instance.AppStatus;
                ClientDataM data = new ClientDataM(client, status);
                var response = await Client.PostAsJsonAsync(resPathAndQuery, data);
                if (response.IsSuccessStatusCode)
                    {
                    messages = await response.Content.ReadAsAsync<List<MessageToUser>>();
                    res = GetMessagesModels(messages);
                    }
                }
            catch (Exception ex)
                {
                }
            return res;
            } // GetPublicMessagesAsync

        /// <summary>
        /// Fetches public messages from a separate endpoint with a plain GET and no request body.
        /// </summary>
        public async Task<List<MessageToUserM>> GetPublicMessagesAsync_OLD()
            {
            Uri resultUri = new Uri($"{Client.BaseAddress}{Cnst.C.ResurlMessageUserPublic}");
            string resPathAndQuery = resultUri.PathAndQuery;
            List<MessageToUser>? messages = null;
            List<MessageToUserM> res = new List<MessageToUserM>();
            try
                {
                var response = await Client.GetAsync(resPathAndQuery);
                if (response.IsSuccessStatusCode)
                    {
                    messages = await response.Content.ReadAsAsync<List<MessageToUser>>();
                    res = GetMessagesModels(messages);
                    }
                }
            catch (Exception ex)
                {
                }
            return res;
            } // GetPublicMessagesAsync_OLD

        /// <summary>
        /// Uses HttpWebRequest rather than the shared HttpClient, so it has its own 3-second limit.
        /// Any response obtained counts as online, while exceptions such as timeouts or the
        /// WebException raised for 4xx/5xx return false.
        /// </summary>
        private bool InternalIsRvtServerWork(string url)
            {
            try
                {
                var request = (HttpWebRequest)WebRequest.Create(url);
                // This evaluates to 3000 milliseconds.
                request.Timeout = (int)TimeSpan.FromMilliseconds(3000).TotalMilliseconds;
                request.AllowAutoRedirect = false;
                request.Method = "HEAD"; // set to HEAD instead of GET to get header information only 
                // Disposing the response releases the connection; only getting it matters.
                using (var response = request.GetResponse())
                    {

                    return true;
                    }
                }

            catch
                {
                return false;
                }
            }

        public bool IsServerOnLine()
            {
            // Probes the same base address that the HttpClient uses.
            return InternalIsRvtServerWork(Cnst.C.ResurlBaseAdress);
            }

        public async Task<bool> UpdateMessageViews(int msgId)
            {
            // For msgId 15 the path ends in "/15" after the views-update resource.
            Uri resultUri = new Uri($"{Client.BaseAddress}{Cnst.C.ResurlMessageUserViewsUpdate}/{msgId}");
            string resPathAndQuery = resultUri.PathAndQuery;
            bool res = false;
            try
                {
                var response = await Client.GetAsync(resPathAndQuery);
                if (response.IsSuccessStatusCode)
                    {
                    // The body is parsed as a JSON boolean; any other status yields false.
                    res = await response.Content.ReadAsAsync<bool>();
                    }
                else
                    res = false;
                }
            catch (Exception ex)
                {
                }
            return res;
            } // UpdateMessageViews

        /// <summary>
        /// Builds a new mapper configuration on every call. Properties are matched by name, and
        /// IgnoreUnmapped from the project's extensions relaxes unmatched members.
        /// </summary>
        public MessageToUserM GetMessageModel(MessageToUser message)
            {
            var config = new MapperConfiguration(cfg =>
            {
                cfg.CreateMap<MessageToUser, MessageToUserM>();
                cfg.IgnoreUnmapped();
            });

            var mapper = config.CreateMapper();
            MessageToUserM messageM = mapper.Map<MessageToUser, MessageToUserM>(message);
            return messageM;
            } // GetMessageModel

        public List<MessageToUserM> GetMessagesModels(List<MessageToUser> messages)
            {
            List<MessageToUserM> result = new List<MessageToUserM>();
            // A null list throws here; in the fetch methods that happens inside their try blocks,
            // so they still return an empty list.
            messages.ForEach(x => result.Add(GetMessageModel(x)));
            return result;
            } // GetMessagesModels

        /// <summary>
        /// The response is not inspected, so the caller cannot tell whether the action was
        /// recorded. The timestamp is local time from DateTime.Now.
        /// </summary>
        public async Task CreateClientAction(string clientUid, string name)
            {
            Uri resultUri = new Uri($"{Client.BaseAddress}{Cnst.C.ResurlClientAction}");
            string resPathAndQuery = resultUri.PathAndQuery;
            try
                {
                ClientActionM action = new ClientActionM
                    {
                    ClientUid = clientUid,
                    ActionName = name,
                    ActDateAndTime = DateTime.Now
                    };
                var response = await Client.PostAsJsonAsync(resPathAndQuery, action);
                }
            catch (Exception ex)
                {
                }
            return;
            } // CreateClientAction

        /// <summary>
        /// Copies contact fields from the client model into the action. A null client throws inside
        /// the try and nothing is sent.
        /// </summary>
        public async Task CreateClientAction(AppClientM client, string name)
            {
            Uri resultUri = new Uri($"{Client.BaseAddress}{Cnst.C.ResurlClientAction}");
            string resPathAndQuery = resultUri.PathAndQuery;
            try
                {
                ClientActionM action = new ClientActionM
                    {
                    ClientUid = client.ClientUid,
                    ActionName = name,
                    ActDateAndTime = DateTime.Now,
                    Email = client.ClientEmail,
                    CompanyName = client.CompanyName,
                    Phone = client.Phone,
                    FirstName = client.FirstName,
                    LastName = client.LastName
                    };
                var response = await Client.PostAsJsonAsync(resPathAndQuery, action);
                }
            catch (Exception ex)
                {
                }
            return;
            } // CreateClientAction

        /// <summary>
        /// Returns true only while the marker file exists and deletes it, so later calls return
        /// false. If deletion fails, the file stays and the next call reports true again.
        /// </summary>
        public bool IsRvtFirstAppRun()
            {
            bool res = false;
            // An empty path from GetFirstRunIndFilePath skips the check and returns false.
            string path = GetFirstRunIndFilePath();
            if (!string.IsNullOrEmpty(path))
                {
                FileInfo fi = new FileInfo(path);
                if (fi.Exists)
                    {
                    res = true;
                    try
                        {
                        fi.Delete();
                        }
                    catch
                        {
                        }
                    }
                }
            return res;
            } // IsRvtFirstAppRun

        private string GetFirstRunIndFilePath()
            {
            string res = string.Empty;
            try
                {
                DirectoryInfo di = new DirectoryInfo(AssemblyDirectory);
                // The marker sits in the SendappFolder under the parent of the assembly's
                // directory. If di.Parent is null, the exception is caught and the empty string is
                // returned.
                res = Path.Combine(di.Parent.FullName, Cnst.C.SendappFolder, Cnst.C.ClFirstRunInd);
                }
            catch
                {
                }
            return res;
            }// GetFirstRunIndFilePath

        static string AssemblyDirectory
            {
            get
                {
                // CodeBase is a URI. UriBuilder.Path keeps escapes such as %20, UnescapeDataString
                // decodes them, and GetDirectoryName drops the file name.
                string codeBase = Assembly.GetExecutingAssembly().CodeBase;
                UriBuilder uri = new UriBuilder(codeBase);
                string path = Uri.UnescapeDataString(uri.Path);
                return Path.GetDirectoryName(path);
                }
            } // AssemblyDirectory

        private static object _lock = new object();
        private HttpClient Client;
        /// <summary>
        /// Marked volatile so that a thread reading the field sees the fully assigned instance.
        /// </summary>
        private static volatile Msg2UserSrv? _instance;
        }
    }
