// Part of the stand-in backend: start-up, settings and the request log.
using System.Net;
using System.Runtime.InteropServices;
using WebSocketSharp.Server;

namespace StandInServer
{
    /// <summary>
    /// Where the server listens and keeps its accounts. The port comes from `--port N`, else the
    /// environment variable SERVER_PORT, else 8787; the accounts folder from `--data DIR`, else
    /// DATA_DIR, else "data" under the working directory (a ServerSettings.json there overrides the
    /// shipped one). It only listens on 127.0.0.1.
    /// </summary>
    public sealed class Settings
    {
        public const int DEFAULT_PORT = 8787;

        public int Port { get; private set; }
        public string DataDir { get; private set; }

        /// <summary>The server's own data files (configuration, templates, tables).</summary>
        public string ContentDir { get; private set; }

        /// <summary>What the balancer and locatePlayer hand out: this server, as the client reaches it.</summary>
        public string Host => "127.0.0.1:" + Port;

        public static Settings Read(string[] args)
        {
            var settings = new Settings
            {
                Port = ParsePort(Environment.GetEnvironmentVariable("SERVER_PORT"), DEFAULT_PORT),
                DataDir = Environment.GetEnvironmentVariable("DATA_DIR"),
                ContentDir = Path.Combine(AppContext.BaseDirectory, "Data")
            };

            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port" && i + 1 < args.Length)
                {
                    settings.Port = ParsePort(args[++i], -1);
                    if (settings.Port < 0)
                    {
                        throw new ArgumentException("--port needs a number from 1 to 65535, not " + args[i]);
                    }
                }
                else if (args[i] == "--data" && i + 1 < args.Length)
                {
                    settings.DataDir = args[++i];
                }
                else
                {
                    throw new ArgumentException("Unknown argument " + args[i] + " (use --port N, --data DIR)");
                }
            }

            if (string.IsNullOrWhiteSpace(settings.DataDir))
            {
                settings.DataDir = "data";
            }
            settings.DataDir = Path.GetFullPath(settings.DataDir);
            return settings;
        }

        private static int ParsePort(string text, int fallback)
        {
            int port;
            if (string.IsNullOrWhiteSpace(text))
            {
                return fallback;
            }
            return int.TryParse(text.Trim(), out port) && port > 0 && port < 65536 ? port : fallback;
        }
    }

    public static class ServerLog
    {
        private static readonly object sync = new object();

        public static void Line(string text)
        {
            lock (sync)
            {
                Console.WriteLine(DateTime.UtcNow.ToString("HH:mm:ss.fff") + " " + text);
            }
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            Settings settings;
            try
            {
                settings = Settings.Read(args);
            }
            catch (ArgumentException exception)
            {
                Console.Error.WriteLine(exception.Message);
                return 2;
            }

            ServerData data = ServerData.Load(settings.ContentDir, settings.DataDir);
            AccountStore accounts = new AccountStore(settings.DataDir, data);
            MatchService matches = new MatchService(data, accounts, settings.DataDir);
            MessageHandlers handlers = new MessageHandlers(data, accounts, matches);

            var server = new HttpServer(IPAddress.Loopback, settings.Port);
            server.Log.Output = (logData, file) =>
            {
                // The library's own log: only its warnings and errors.
                if (logData.Level >= WebSocketSharp.LogLevel.Warn)
                {
                    ServerLog.Line("[websocket-sharp] " + logData.Level + " " + logData.Message);
                }
            };
            new HttpApi(settings, data, accounts).Attach(server);
            server.AddWebSocketService<GameSocket>(GameSocket.PATH, socket => socket.Setup(accounts, data, handlers, matches));

            try
            {
                server.Start();
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine("Could not listen on " + settings.Host + ": " + exception.Message);
                return 1;
            }
            if (!server.IsListening)
            {
                Console.Error.WriteLine("Could not listen on " + settings.Host);
                return 1;
            }

            ServerLog.Line("Stand-in backend on http://" + settings.Host + " (WebSocket ws://" + settings.Host + GameSocket.PATH + ")");
            ServerLog.Line("Accounts in " + settings.DataDir + " (" + accounts.Count + " stored); data files in " + settings.ContentDir);

            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, eventArgs) =>
            {
                eventArgs.Cancel = true;
                stop.Set();
            };
            using var onTerm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, context =>
            {
                context.Cancel = true;
                stop.Set();
            });
            stop.Wait();

            ServerLog.Line("Stopping");
            server.Stop();
            return 0;
        }
    }
}
