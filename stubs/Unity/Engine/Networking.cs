// Stand-in for part of the Unity engine: UnityEngine.Networking (UnityWebRequest), WWW and WWWForm.
// Requests are real HTTP (System.Net.Http) on a background task; the frame loop sees them finish through isDone.
// No cookies are kept between requests: callers send their own Cookie header.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWWForm
    {
        private readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public Dictionary<string, string> headers
        {
            get
            {
                Dictionary<string, string> h = new Dictionary<string, string>();
                h["Content-Type"] = "application/x-www-form-urlencoded";
                return h;
            }
        }

        public byte[] data
        {
            get { return Encoding.UTF8.GetBytes(Encoded()); }
        }

        internal string Encoded()
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> f in fields)
            {
                if (sb.Length > 0)
                {
                    sb.Append('&');
                }
                sb.Append(Uri.EscapeDataString(f.Key)).Append('=').Append(Uri.EscapeDataString(f.Value));
            }
            return sb.ToString();
        }
    }

    // One HTTP exchange on a background task.
    internal sealed class HttpExchange
    {
        private static readonly HttpClient client = new HttpClient(new SocketsHttpHandler
        {
            UseCookies = false,
            AllowAutoRedirect = true
        })
        {
            Timeout = Timeout.InfiniteTimeSpan
        };

        private volatile bool finished;

        public long ResponseCode;
        public byte[] Body;
        public string NetworkError;
        public readonly Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public bool Finished
        {
            get { return finished; }
        }

        public void Start(string method, string url, byte[] body, string contentType, Dictionary<string, string> requestHeaders, int timeoutSeconds)
        {
            Task.Run(async () =>
            {
                CancellationTokenSource cts = timeoutSeconds > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeoutSeconds)) : new CancellationTokenSource();
                try
                {
                    using (HttpRequestMessage msg = new HttpRequestMessage(new HttpMethod(method), url))
                    {
                        // A connection of its own for each exchange: a kept-alive one that the
                        // server has closed meanwhile would fail the request.
                        msg.Headers.ConnectionClose = true;
                        if (body != null)
                        {
                            msg.Content = new ByteArrayContent(body);
                            if (contentType != null)
                            {
                                msg.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
                            }
                        }
                        foreach (KeyValuePair<string, string> h in requestHeaders)
                        {
                            if (!msg.Headers.TryAddWithoutValidation(h.Key, h.Value) && msg.Content != null)
                            {
                                msg.Content.Headers.Remove(h.Key);
                                msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                            }
                        }
                        using (HttpResponseMessage response = await client.SendAsync(msg, cts.Token).ConfigureAwait(false))
                        {
                            Body = await response.Content.ReadAsByteArrayAsync(cts.Token).ConfigureAwait(false);
                            foreach (KeyValuePair<string, IEnumerable<string>> h in response.Headers)
                            {
                                Headers[h.Key] = string.Join(", ", h.Value);
                            }
                            foreach (KeyValuePair<string, IEnumerable<string>> h in response.Content.Headers)
                            {
                                Headers[h.Key] = string.Join(", ", h.Value);
                            }
                            ResponseCode = (long)response.StatusCode;
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    NetworkError = "Request timeout";
                }
                catch (Exception e)
                {
                    NetworkError = e.InnerException != null ? e.InnerException.Message : e.Message;
                }
                finally
                {
                    cts.Dispose();
                    finished = true;
                }
            });
        }
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        private readonly HttpExchange exchange = new HttpExchange();
        private readonly string requestUrl;
        private Texture2D textureValue;

        public WWW(string url) : this(url, (byte[])null, null)
        {
        }

        public WWW(string url, WWWForm form) : this(url, form.data, form.headers)
        {
        }

        public WWW(string url, byte[] postData) : this(url, postData, null)
        {
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            requestUrl = url;
            Dictionary<string, string> h = headers == null ? new Dictionary<string, string>() : new Dictionary<string, string>(headers);
            string contentType = null;
            if (h.TryGetValue("Content-Type", out contentType))
            {
                h.Remove("Content-Type");
            }
            else if (postData != null)
            {
                contentType = "application/x-www-form-urlencoded";
            }
            exchange.Start(postData == null ? "GET" : "POST", url, postData, contentType, h, 0);
        }

        public string url
        {
            get { return requestUrl; }
        }

        public bool isDone
        {
            get { return exchange.Finished; }
        }

        public override bool keepWaiting
        {
            get { return !exchange.Finished; }
        }

        /// <summary>
        /// Here progress is 0 until the exchange finishes and then 1, with no values in between. In
        /// Unity it climbs from 0 to 1 as the download arrives.
        /// </summary>
        public float progress
        {
            get { return isDone ? 1f : 0f; }
        }

        public string error
        {
            get
            {
                if (!isDone)
                {
                    return null;
                }
                if (exchange.NetworkError != null)
                {
                    return exchange.NetworkError;
                }
                if (exchange.ResponseCode >= 400)
                {
                    return exchange.ResponseCode + " " + ((System.Net.HttpStatusCode)exchange.ResponseCode);
                }
                return null;
            }
        }

        public byte[] bytes
        {
            get { return isDone && exchange.Body != null ? exchange.Body : new byte[0]; }
        }

        public string text
        {
            get { return Encoding.UTF8.GetString(bytes); }
        }

        public Dictionary<string, string> responseHeaders
        {
            get { return isDone ? new Dictionary<string, string>(exchange.Headers) : new Dictionary<string, string>(); }
        }

        // The downloaded image; data that is not a PNG gives a blank 8x8 texture.
        public Texture2D texture
        {
            get
            {
                if (textureValue == null)
                {
                    textureValue = new Texture2D(2, 2);
                    textureValue.LoadImage(bytes);
                }
                return textureValue;
            }
        }

        public void Dispose()
        {
        }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal byte[] received;

        public byte[] data
        {
            get { return received; }
        }

        public string text
        {
            get { return received == null ? null : Encoding.UTF8.GetString(received); }
        }

        public bool isDone
        {
            get { return received != null; }
        }

        public void Dispose()
        {
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public class UploadHandler : IDisposable
    {
        internal byte[] payload;
        public string contentType;

        public byte[] data
        {
            get { return payload; }
        }

        public void Dispose()
        {
        }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            payload = data;
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        private readonly UnityWebRequest request;

        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            this.request = request;
        }

        public UnityWebRequest webRequest
        {
            get { return request; }
        }

        protected override void Poll()
        {
            if (request.isDone)
            {
                MarkDone();
            }
        }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress = 0,
            Success = 1,
            ConnectionError = 2,
            ProtocolError = 3,
            DataProcessingError = 4
        }

        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";

        private readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private HttpExchange exchange;
        private bool resultsCopied;

        public string url;
        public string method;
        public int timeout;
        public DownloadHandler downloadHandler;
        public UploadHandler uploadHandler;
        public bool disposeDownloadHandlerOnDispose = true;
        public bool disposeUploadHandlerOnDispose = true;
        /// <summary>
        /// redirectLimit is never read here; redirects are followed up to the HttpClient handler's
        /// own limit. In Unity it caps the number of redirects, and 0 turns them off.
        /// </summary>
        public int redirectLimit = 32;

        public UnityWebRequest()
        {
            method = kHttpVerbGET;
        }

        public UnityWebRequest(string url) : this()
        {
            this.url = url;
        }

        public UnityWebRequest(string url, string method) : this(url)
        {
            this.method = method;
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            UploadHandlerRaw upload = new UploadHandlerRaw(formData.data);
            upload.contentType = "application/x-www-form-urlencoded";
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), upload);
        }

        public static UnityWebRequest Post(string uri, string postData)
        {
            // Here the string is sent as raw UTF-8. Unity's Post(string, string) escapes postData
            // first and only then encodes it as UTF-8.
            UploadHandlerRaw upload = new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData ?? ""));
            upload.contentType = "application/x-www-form-urlencoded";
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), upload);
        }

        public void SetRequestHeader(string name, string value)
        {
            requestHeaders[name] = value;
        }

        public string GetRequestHeader(string name)
        {
            string v;
            return requestHeaders.TryGetValue(name, out v) ? v : null;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // Here a second call sends nothing new and just wraps the first exchange in a fresh
            // operation. Unity throws InvalidOperationException when a request that was already
            // sent is sent again.
            if (exchange == null)
            {
                exchange = new HttpExchange();
                Dictionary<string, string> headers = new Dictionary<string, string>(requestHeaders);
                string contentType = uploadHandler == null ? null : uploadHandler.contentType;
                string explicitType;
                if (headers.TryGetValue("Content-Type", out explicitType))
                {
                    contentType = explicitType;
                    headers.Remove("Content-Type");
                }
                exchange.Start(method ?? kHttpVerbGET, url, uploadHandler == null ? null : uploadHandler.payload, contentType, headers, timeout);
            }
            return new UnityWebRequestAsyncOperation(this);
        }

        public UnityWebRequestAsyncOperation Send()
        {
            return SendWebRequest();
        }

        private bool Finished
        {
            get
            {
                if (exchange == null || !exchange.Finished)
                {
                    return false;
                }
                if (!resultsCopied)
                {
                    resultsCopied = true;
                    if (downloadHandler != null && exchange.NetworkError == null)
                    {
                        downloadHandler.received = exchange.Body ?? new byte[0];
                    }
                }
                return true;
            }
        }

        public bool isDone
        {
            get { return Finished; }
        }

        /// <summary>
        /// Both progress values jump straight from 0 to 1. downloadProgress becomes 1 once the
        /// exchange finishes, and uploadProgress becomes 1 as soon as the request is sent. In Unity
        /// both report fractions as the transfer goes on.
        /// </summary>
        public float downloadProgress
        {
            get { return Finished ? 1f : 0f; }
        }

        public float uploadProgress
        {
            get { return exchange == null ? 0f : 1f; }
        }

        public long responseCode
        {
            get { return Finished ? exchange.ResponseCode : 0; }
        }

        public bool isNetworkError
        {
            get { return Finished && exchange.NetworkError != null; }
        }

        public bool isHttpError
        {
            get { return Finished && exchange.NetworkError == null && exchange.ResponseCode >= 400; }
        }

        public Result result
        {
            get
            {
                if (!Finished)
                {
                    return Result.InProgress;
                }
                if (exchange.NetworkError != null)
                {
                    return Result.ConnectionError;
                }
                // This stub never returns DataProcessingError. Unity uses that result when the
                // download handler fails to process the received data.
                return exchange.ResponseCode >= 400 ? Result.ProtocolError : Result.Success;
            }
        }

        public string error
        {
            get
            {
                if (!Finished)
                {
                    return null;
                }
                if (exchange.NetworkError != null)
                {
                    return exchange.NetworkError;
                }
                if (exchange.ResponseCode >= 400)
                {
                    return "HTTP/1.1 " + exchange.ResponseCode + " " + ((System.Net.HttpStatusCode)exchange.ResponseCode);
                }
                return null;
            }
        }

        public string GetResponseHeader(string name)
        {
            string v;
            return Finished && exchange.Headers.TryGetValue(name, out v) ? v : null;
        }

        public Dictionary<string, string> GetResponseHeaders()
        {
            return Finished ? new Dictionary<string, string>(exchange.Headers) : null;
        }

        /// <summary>
        /// Here Abort does nothing: the exchange keeps running and later finishes normally. Unity
        /// halts the request as soon as it can and reports it done with an error.
        /// </summary>
        public void Abort()
        {
        }

        /// <summary>
        /// Here only the handlers are disposed, and an exchange still in flight keeps running.
        /// Unity's Dispose also aborts a request that is still in progress.
        /// </summary>
        public void Dispose()
        {
            if (disposeDownloadHandlerOnDispose && downloadHandler != null)
            {
                downloadHandler.Dispose();
            }
            if (disposeUploadHandlerOnDispose && uploadHandler != null)
            {
                uploadHandler.Dispose();
            }
        }
    }
}
