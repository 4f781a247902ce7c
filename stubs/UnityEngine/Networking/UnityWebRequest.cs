// Stand-in for UnityEngine.Networking.UnityWebRequest and UnityEngine.WWWForm: requests hand on to
// System.Net.Http.HttpClient; the answer is taken over in the player loop (after a frame), where
// the request's operation completes, so a coroutine that yields it resumes then.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using UnityEngine.StandIn;

namespace UnityEngine
{
    /// <summary>Form fields for a POST (sent url-encoded).</summary>
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> m_Fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) => m_Fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
        public byte[] data => Encoding.UTF8.GetBytes(string.Join("&", m_Fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value))));
        public Dictionary<string, string> headers => new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } };
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal byte[] m_Data = new byte[0];
        public byte[] data => m_Data;
        public string text => Encoding.UTF8.GetString(m_Data);
        public bool isDone { get; internal set; }
        public void Dispose() { }
    }
    public class DownloadHandlerBuffer : DownloadHandler { }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }
        public const string kHttpVerbGET = "GET", kHttpVerbPOST = "POST";

        static readonly HttpClient s_Client = new HttpClient();
        static readonly List<(UnityWebRequest req, Task<HttpResponseMessage> task)> s_Pending = new List<(UnityWebRequest, Task<HttpResponseMessage>)>();
        static bool s_Hooked;

        readonly Dictionary<string, string> m_Headers = new Dictionary<string, string>();
        HttpContent m_Content;
        UnityWebRequestAsyncOperation m_Op;
        byte[] m_Body;

        public string url { get; set; }
        public string method { get; set; } = kHttpVerbGET;
        public DownloadHandler downloadHandler { get; set; } = new DownloadHandlerBuffer();
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isDone { get; private set; }
        public Result result { get; private set; } = Result.InProgress;
        public bool isNetworkError => result == Result.ConnectionError;
        public bool isHttpError => result == Result.ProtocolError;
        public int timeout { get; set; }
        public float downloadProgress => isDone ? 1f : 0f;
        public float uploadProgress => isDone ? 1f : 0f;

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET);
        public static UnityWebRequest Post(string uri, string postData)
            => new UnityWebRequest(uri, kHttpVerbPOST) { m_Content = new StringContent(postData ?? "", Encoding.UTF8, "application/x-www-form-urlencoded") };
        public static UnityWebRequest Post(string uri, WWWForm formData)
            => new UnityWebRequest(uri, kHttpVerbPOST) { m_Content = new FormUrlEncodedContent(formData?.m_Fields ?? new List<KeyValuePair<string, string>>()) };
        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
            => new UnityWebRequest(uri, kHttpVerbPOST) { m_Content = new FormUrlEncodedContent(formFields ?? new Dictionary<string, string>()) };

        public void SetRequestHeader(string name, string value) => m_Headers[name] = value;
        /// <summary>
        /// Always returns null, even after a response has arrived; Unity returns the value of the
        /// named response header.
        /// </summary>
        public string GetResponseHeader(string name) => null;

        /// <summary>Starts the request; the operation completes in the frame after the answer arrives.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // A second call hands back the first operation and sends nothing; Unity throws an
            // InvalidOperationException when a request is sent twice.
            if (m_Op != null) return m_Op;
            m_Op = new UnityWebRequestAsyncOperation { webRequest = this, isDone = false };
            var msg = new HttpRequestMessage(new HttpMethod(method), url) { Content = m_Content };
            foreach (var h in m_Headers) msg.Headers.TryAddWithoutValidation(h.Key, h.Value);
            Task<HttpResponseMessage> task;
            try
            {
                using (var cts = timeout > 0 ? new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : null)
                    task = s_Client.SendAsync(msg, cts?.Token ?? default);
                task = task.ContinueWith(t => { if (t.Status == TaskStatus.RanToCompletion) m_Body = t.Result.Content.ReadAsByteArrayAsync().Result; return t.Result; });
            }
            catch (Exception e) { task = Task.FromException<HttpResponseMessage>(e); }
            if (!s_Hooked) { s_Hooked = true; Engine.FrameEnded += Poll; Engine.Resetting += () => s_Pending.Clear(); }
            s_Pending.Add((this, task));
            return m_Op;
        }
        public AsyncOperation Send() => SendWebRequest();

        static void Poll()
        {
            foreach (var (req, task) in s_Pending.ToArray())
            {
                if (!task.IsCompleted) continue;
                s_Pending.Remove((req, task));
                if (task.Status == TaskStatus.RanToCompletion)
                {
                    var resp = task.Result;
                    req.responseCode = (long)resp.StatusCode;
                    req.downloadHandler.m_Data = req.m_Body ?? new byte[0];
                    req.result = resp.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
                    req.error = resp.IsSuccessStatusCode ? null : "HTTP/1.1 " + req.responseCode + " " + resp.ReasonPhrase;
                }
                else
                {
                    req.result = Result.ConnectionError;
                    req.error = task.Exception?.GetBaseException().Message ?? "Request aborted";
                }
                req.downloadHandler.isDone = true;
                req.isDone = true;
                req.m_Op.Complete();
            }
        }

        /// <summary>
        /// Does nothing here, so the pending HttpClient call still runs and completes the
        /// operation; Unity's Abort stops the request and ends it with an error.
        /// </summary>
        public void Abort() { }
        public void Dispose() { }
    }
}
