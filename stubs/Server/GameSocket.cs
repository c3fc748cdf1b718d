// Part of the stand-in backend: the game's WebSocket (/api/server/ws), one instance per connection.
using System.Collections.Concurrent;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace StandInServer
{
    /// <summary>
    /// One client connection. The handshake must carry the cookie "session" of a stored account,
    /// else it is refused (400) and the client keeps retrying. After the open the server sends
    /// INITIAL_DATA, numbered as every frame, with the account's numbering session, which lasts as
    /// long as the server runs: a reconnect goes on with the same session and the next messageIds,
    /// while a new server gives a new session whose ids start at 1 again, so the client restarts
    /// its de-duplication. Ids stay above the lastReceivedMessageId that the client's frames carry.
    /// PING gets PONG; every other frame goes to MessageHandlers, and a request's reply goes out
    /// as SERVER_RESPONSE with requestMessageId = the request's messageId.
    /// </summary>
    public sealed class GameSocket : WebSocketBehavior
    {
        public const string PATH = "/api/server/ws";

        private static readonly ConcurrentDictionary<long, GameSocket> byUser = new ConcurrentDictionary<long, GameSocket>();
        private static readonly bool logPings = Environment.GetEnvironmentVariable("LOG_PINGS") == "1";

        private readonly object sendLock = new object();
        private AccountStore accounts;
        private ServerData data;
        private MessageHandlers handlers;
        private MatchService matches;
        private Account account;
        /// <summary>Each account's numbering session and next messageId, kept across connections.</summary>
        private static readonly ConcurrentDictionary<long, Numbering> numberings = new ConcurrentDictionary<long, Numbering>();
        private Numbering numbering;
        private long lastClientMessageId;
        /// <summary>False once a newer connection of the same user took over: its close is not a disconnect.</summary>
        private bool matchesForgetOnClose = true;
        /// <summary>Replies wait for INITIAL_DATA, so that they are numbered in its session.</summary>
        private readonly ManualResetEventSlim initialDataSent = new ManualResetEventSlim();

        public long UserId => account == null ? 0 : account.UserId;

        public void Setup(AccountStore accounts, ServerData data, MessageHandlers handlers, MatchService matches)
        {
            this.accounts = accounts;
            this.data = data;
            this.handlers = handlers;
            this.matches = matches;
            CookiesValidator = (requestCookies, responseCookies) =>
            {
                var cookie = requestCookies[HttpApi.SESSION_COOKIE];
                bool known = cookie != null && accounts.BySession(cookie.Value) != null;
                if (!known)
                {
                    ServerLog.Line("WS handshake refused: " + (cookie == null ? "no session cookie" : "unknown session"));
                }
                return known;
            };
        }

        /// <summary>Sends a frame to the user's open connection, if there is one.</summary>
        public static bool SendTo(long userId, JObject frame)
        {
            GameSocket socket;
            return byUser.TryGetValue(userId, out socket) && socket.SendFrame(frame);
        }

        public static bool IsConnected(long userId) => byUser.ContainsKey(userId);

        protected override void OnOpen()
        {
            var cookie = Context.CookieCollection[HttpApi.SESSION_COOKIE];
            account = cookie == null ? null : accounts.BySession(cookie.Value);
            if (account == null)
            {
                ServerLog.Line("WS open without a known session: closed");
                Context.WebSocket.Close(CloseStatusCode.PolicyViolation, "unknown session");
                return;
            }

            numbering = numberings.GetOrAdd(account.UserId, id => new Numbering());
            ServerLog.Line("WS user " + account.UserId + " connected (" + ID + ")");

            // INITIAL_DATA goes out a moment after the open, not from inside it: websocket-sharp
            // (WebSocketSharp-netstandard 1.0.1) hands a frame that arrives while its OnOpen
            // handlers still run to Delegate.BeginInvoke, which .NET does not support, so the
            // client's Connect() would throw and the frame be lost.
            Task.Run(async () =>
            {
                await Task.Delay(Math.Max(0, data.Settings.InitialDataDelayMs));
                try
                {
                    SendInitialData();
                }
                catch (Exception exception)
                {
                    ServerLog.Line("ERROR WS user " + UserId + " INITIAL_DATA: " + exception);
                }
                finally
                {
                    initialDataSent.Set();
                }
            });
        }

        private void SendInitialData()
        {
            string userInfoJson;
            string gameDataJson;
            lock (accounts.Sync)
            {
                userInfoJson = accounts.UserInfoJson(account);
                gameDataJson = data.GameDataForClient(Clock.Now());
            }
            var initialData = Frames.Of("INITIAL_DATA", new JObject
            {
                ["session"] = numbering.Session,
                ["userInfoJson"] = userInfoJson,
                ["gameDataJson"] = gameDataJson
            });
            if (!SendFrame(initialData))
            {
                return;
            }

            // Registered only now, so nothing numbered goes out before INITIAL_DATA.
            GameSocket previous = null;
            byUser.AddOrUpdate(account.UserId, this, (id, old) =>
            {
                previous = old;
                return this;
            });
            if (previous != null && previous != this)
            {
                ServerLog.Line("WS user " + account.UserId + ": the new connection replaces the previous one");
                previous.matchesForgetOnClose = false;
                // Close, not CloseAsync: the library's CloseAsync uses BeginInvoke too.
                Task.Run(() => previous.Context.WebSocket.Close(CloseStatusCode.Normal, "replaced by a new connection"));
            }

            ServerLog.Line("WS user " + account.UserId + ": INITIAL_DATA sent");
            matches.OnConnected(account);
        }

        protected override void OnClose(CloseEventArgs e)
        {
            if (account == null)
            {
                return;
            }
            ((ICollection<KeyValuePair<long, GameSocket>>)byUser).Remove(new KeyValuePair<long, GameSocket>(account.UserId, this));
            ServerLog.Line("WS user " + account.UserId + " disconnected (" + e.Code + (string.IsNullOrEmpty(e.Reason) ? "" : " " + e.Reason) + ")");
            if (matchesForgetOnClose)
            {
                matches.OnDisconnected(account);
            }
        }

        protected override void OnError(WebSocketSharp.ErrorEventArgs e)
        {
            ServerLog.Line("WS user " + UserId + " error: " + e.Message);
        }

        protected override void OnMessage(MessageEventArgs e)
        {
            if (account == null)
            {
                return;
            }
            if (!e.IsText)
            {
                ServerLog.Line("WS user " + account.UserId + ": non-text frame ignored");
                return;
            }

            JObject message;
            try
            {
                message = JObject.Parse(e.Data);
            }
            catch (JsonException exception)
            {
                ServerLog.Line("WS user " + account.UserId + ": unreadable frame ignored (" + exception.Message + ")");
                return;
            }

            initialDataSent.Wait(TimeSpan.FromSeconds(5));

            string type = message.Value<string>("type") ?? "";
            long messageId = message["messageId"] != null && message["messageId"].Type == JTokenType.Integer ? message.Value<long>("messageId") : 0;
            Interlocked.Exchange(ref lastClientMessageId, Math.Max(Interlocked.Read(ref lastClientMessageId), messageId));
            long clientLastReceived = message["lastReceivedMessageId"] != null && message["lastReceivedMessageId"].Type == JTokenType.Integer ? message.Value<long>("lastReceivedMessageId") : 0;
            lock (numbering)
            {
                numbering.NextId = Math.Max(numbering.NextId, clientLastReceived + 1);
            }

            if (type == "PING")
            {
                SendFrame(Frames.Of("PONG"));
                if (logPings) ServerLog.Line("WS user " + account.UserId + " #" + messageId + " PING -> PONG");
                return;
            }
            if (type == "PONG")
            {
                return;
            }

            Reply reply;
            try
            {
                reply = handlers.Handle(account, type, message);
            }
            catch (Exception exception)
            {
                ServerLog.Line("ERROR WS user " + account.UserId + " " + type + ": " + exception);
                reply = Reply.Error("server error");
            }

            if (reply == null)
            {
                ServerLog.Line("WS user " + account.UserId + " #" + messageId + " " + type);
                return;
            }

            ServerLog.Line("WS user " + account.UserId + " #" + messageId + " " + type + " -> " + reply.Code +
                     (reply.Successful ? "" : " " + reply.Message) + (reply.Note == null ? "" : " (" + reply.Note + ")"));
            SendFrame(Frames.Of("SERVER_RESPONSE", new JObject
            {
                ["requestMessageId"] = messageId,
                ["successful"] = reply.Successful,
                ["code"] = reply.Code,
                ["message"] = reply.Message,
                ["data"] = reply.Data == null ? null : Frames.Text(reply.Data)
            }));
        }

        /// <summary>Numbers and sends a frame; false if the connection is not open.</summary>
        public bool SendFrame(JObject frame)
        {
            lock (sendLock)
            {
                if (State != WebSocketState.Open)
                {
                    return false;
                }
                lock (numbering)
                {
                    frame["messageId"] = numbering.NextId++;
                }
                frame["lastReceivedMessageId"] = Interlocked.Read(ref lastClientMessageId);
                Send(frame.ToString(Formatting.None));
                return true;
            }
        }
    }

    /// <summary>An account's numbering of server frames.</summary>
    internal sealed class Numbering
    {
        public readonly string Session = Guid.NewGuid().ToString("N");
        public long NextId = 1;
    }
}
