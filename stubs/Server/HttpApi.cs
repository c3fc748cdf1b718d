// Part of the stand-in backend: the HTTP services (balancer, accounts, socket lookup).
using System.Collections.Specialized;
using System.Text;
using System.Web;
using Newtonsoft.Json.Linq;
using WebSocketSharp.Server;
using HttpListenerRequest = WebSocketSharp.Net.HttpListenerRequest;
using HttpListenerResponse = WebSocketSharp.Net.HttpListenerResponse;

namespace StandInServer
{
    /// <summary>
    /// The POST services the client's Phantom.BalancerService and Phantom.UserService call, with
    /// form fields. Replies as UserService reads them: 200 is SUCCESS; 400/404 carry
    /// {"resultCode": n}, n a UserServiceResult number; 401 is AUTHENTICATION_FAILED; 500 is a
    /// connection failure. A sign-in that succeeds sets the cookie "session".
    /// </summary>
    public sealed class HttpApi
    {
        public const string SESSION_COOKIE = "session";

        private readonly Settings settings;
        private readonly ServerData data;
        private readonly AccountStore accounts;
        private readonly Dictionary<string, Func<Request, Reply>> routes;

        public HttpApi(Settings settings, ServerData data, AccountStore accounts)
        {
            this.settings = settings;
            this.data = data;
            this.accounts = accounts;
            routes = new Dictionary<string, Func<Request, Reply>>(StringComparer.Ordinal)
            {
                ["/api/balancer"] = Balancer,
                ["/api/users/registerGuest"] = RegisterGuest,
                ["/api/users/authenticateWithGooglePlay"] = r => Authenticate(r, "googlePlayId", accounts.ByGooglePlayId),
                ["/api/users/authenticateWithFacebook"] = r => Authenticate(r, "facebookToken", accounts.ByFacebookToken),
                ["/api/users/registerWithGooglePlay"] = r => Register(r, "googlePlayId", accounts.ByGooglePlayId),
                ["/api/users/registerWithFacebook"] = r => Register(r, "facebookToken", accounts.ByFacebookToken),
                ["/api/users/linkWithGooglePlay"] = r => Link(r, "googlePlayId", accounts.ByGooglePlayId),
                ["/api/users/linkWithFacebook"] = r => Link(r, "facebookToken", accounts.ByFacebookToken),
                ["/api/server/locatePlayer"] = LocatePlayer
            };
        }

        public void Attach(HttpServer server)
        {
            server.OnPost += (sender, e) => Serve(e.Request, e.Response);
            server.OnGet += (sender, e) => Serve(e.Request, e.Response);
        }

        private void Serve(HttpListenerRequest request, HttpListenerResponse response)
        {
            string path = request.Url.AbsolutePath;
            Reply reply;
            try
            {
                Func<Request, Reply> route;
                if (!routes.TryGetValue(path, out route))
                {
                    reply = Reply.Fail(404, UserServiceResult.UNKNOWN_ERROR, "no such service");
                }
                else if (request.HttpMethod != "POST")
                {
                    reply = Reply.Fail(404, UserServiceResult.UNKNOWN_ERROR, "services are POST");
                }
                else
                {
                    reply = route(new Request(request));
                }
            }
            catch (Exception exception)
            {
                ServerLog.Line("ERROR " + request.HttpMethod + " " + path + ": " + exception);
                reply = Reply.Fail(500, UserServiceResult.UNKNOWN_ERROR, "server error");
            }

            ServerLog.Line("HTTP " + request.HttpMethod + " " + path + " -> " + reply.Status + (reply.Note == null ? "" : " (" + reply.Note + ")"));

            byte[] body = Encoding.UTF8.GetBytes(reply.Body.ToString(Newtonsoft.Json.Formatting.None));
            response.StatusCode = reply.Status;
            response.ContentType = "application/json; charset=utf-8";
            if (reply.Session != null)
            {
                response.Headers.Add("Set-Cookie", SESSION_COOKIE + "=" + reply.Session + "; Path=/");
            }
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }

        private Reply Balancer(Request request)
        {
            string version = request.Field("version");
            bool supported = version != null && (data.Settings.SupportedVersions ?? new List<string>()).Contains(version.Trim());
            if (!supported)
            {
                return new Reply(200, new JObject { ["result"] = "NO_SERVER_FOUND" }, "version " + (version ?? "(none)") + " not served");
            }
            return new Reply(200, new JObject { ["result"] = "OK", ["servicesUrl"] = "http://" + settings.Host }, "version " + version);
        }

        private Reply RegisterGuest(Request request)
        {
            long now = Clock.Now();
            Account account = accounts.Create(null, null, null, now);
            return SignedIn(account, "new guest");
        }

        private Reply Authenticate(Request request, string field, Func<string, Account> find)
        {
            string id = request.Field(field);
            if (string.IsNullOrWhiteSpace(id))
            {
                return Reply.Fail(400, UserServiceResult.INVALID_DATA, field + " missing");
            }
            Account account = find(id);
            if (account == null)
            {
                // INVALID_DATA makes the client register this id.
                return Reply.Fail(404, UserServiceResult.INVALID_DATA, "no account with this " + field);
            }
            return SignedIn(account, "signed in");
        }

        private Reply Register(Request request, string field, Func<string, Account> find)
        {
            string id = request.Field(field);
            if (string.IsNullOrWhiteSpace(id))
            {
                return Reply.Fail(400, UserServiceResult.INVALID_DATA, field + " missing");
            }
            lock (accounts.Sync)
            {
                if (find(id) != null)
                {
                    return Reply.Fail(400, UserServiceResult.INVALID_DATA, field + " already has an account");
                }
                string alias = Aliases.Clean(request.Field("alias"), data.Settings);
                bool google = field == "googlePlayId";
                Account account = accounts.Create(alias, google ? id : null, google ? null : id, Clock.Now());
                return SignedIn(account, "registered");
            }
        }

        /// <summary>
        /// Links the id to the signed-in account. If another account has it, or this account has
        /// another id of the platform, only overrideAccount=True moves it here.
        /// </summary>
        private Reply Link(Request request, string field, Func<string, Account> find)
        {
            Account account = accounts.BySession(request.Session);
            if (account == null)
            {
                return Reply.Fail(401, UserServiceResult.AUTHENTICATION_FAILED, "no session");
            }
            string id = request.Field(field);
            if (string.IsNullOrWhiteSpace(id))
            {
                return Reply.Fail(400, UserServiceResult.INVALID_DATA, field + " missing");
            }
            bool overrideAccount = string.Equals(request.Field("overrideAccount"), "True", StringComparison.OrdinalIgnoreCase);
            bool google = field == "googlePlayId";

            lock (accounts.Sync)
            {
                AccountInfoDoc info = account.UserInfo.AccountInfo;
                string current = google ? info.GooglePlayId : info.FacebooId;
                if (current == id)
                {
                    return new Reply(200, Reply.Code(UserServiceResult.SUCCESS), "already linked");
                }
                Account other = find(id);
                if ((other != null || !string.IsNullOrEmpty(current)) && !overrideAccount)
                {
                    return Reply.Fail(400, UserServiceResult.INVALID_DATA, other != null ? "linked to user " + other.UserId : "account has another " + field);
                }
                if (other != null)
                {
                    if (google) other.UserInfo.AccountInfo.GooglePlayId = null; else other.UserInfo.AccountInfo.FacebooId = null;
                    accounts.Save(other);
                }
                if (google) info.GooglePlayId = id; else info.FacebooId = id;
                accounts.Save(account);
                return new Reply(200, Reply.Code(UserServiceResult.SUCCESS), "linked" + (other != null ? ", taken from user " + other.UserId : ""));
            }
        }

        private Reply LocatePlayer(Request request)
        {
            Account account = accounts.BySession(request.Session);
            if (account == null)
            {
                return Reply.Fail(401, UserServiceResult.AUTHENTICATION_FAILED, "no session");
            }
            return new Reply(200, new JObject { ["socketPath"] = settings.Host }, "user " + account.UserId);
        }

        private Reply SignedIn(Account account, string note)
        {
            string session = accounts.NewSession(account);
            var body = Reply.Code(UserServiceResult.SUCCESS);
            body["userId"] = account.UserId;
            return new Reply(200, body, note + ", user " + account.UserId) { Session = session };
        }

        /// <summary>A request's form fields (url-encoded or multipart) and session cookie.</summary>
        private sealed class Request
        {
            private readonly NameValueCollection fields;

            public Request(HttpListenerRequest request)
            {
                string body = "";
                if (request.HasEntityBody)
                {
                    using (var reader = new StreamReader(request.InputStream, request.ContentEncoding ?? Encoding.UTF8))
                    {
                        body = reader.ReadToEnd();
                    }
                }
                string contentType = request.ContentType ?? "";
                fields = contentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase)
                    ? ParseMultipart(body, contentType)
                    : HttpUtility.ParseQueryString(body);
                foreach (string key in request.QueryString.AllKeys)
                {
                    if (key != null && fields[key] == null)
                    {
                        fields[key] = request.QueryString[key];
                    }
                }
                var cookie = request.Cookies[SESSION_COOKIE];
                Session = cookie == null ? null : cookie.Value;
            }

            public string Session { get; private set; }

            public string Field(string name) => fields[name];

            private static NameValueCollection ParseMultipart(string body, string contentType)
            {
                var result = new NameValueCollection();
                int at = contentType.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
                if (at < 0)
                {
                    return result;
                }
                string boundary = "--" + contentType.Substring(at + 9).Trim().Trim('"');
                foreach (string part in body.Split(boundary))
                {
                    int split = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                    if (split < 0)
                    {
                        continue;
                    }
                    string headers = part.Substring(0, split);
                    int nameAt = headers.IndexOf("name=\"", StringComparison.OrdinalIgnoreCase);
                    if (nameAt < 0)
                    {
                        continue;
                    }
                    string name = headers.Substring(nameAt + 6, headers.IndexOf('"', nameAt + 6) - nameAt - 6);
                    string value = part.Substring(split + 4);
                    result[name] = value.EndsWith("\r\n", StringComparison.Ordinal) ? value.Substring(0, value.Length - 2) : value;
                }
                return result;
            }
        }

        private sealed class Reply
        {
            public Reply(int status, JObject body, string note)
            {
                Status = status;
                Body = body;
                Note = note;
            }

            public int Status { get; }
            public JObject Body { get; }
            public string Note { get; }
            public string Session { get; set; }

            public static JObject Code(UserServiceResult result) => new JObject { ["resultCode"] = (int)result };

            public static Reply Fail(int status, UserServiceResult result, string note) => new Reply(status, Code(result), note);
        }
    }
}
