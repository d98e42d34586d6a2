// Stand-in for Unity's UnityEngine.Networking web requests: a real HTTP request run in the background
// when sent; its operation completes in the first frame after the answer has arrived.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class DownloadHandler : IDisposable
    {
        internal byte[] received;
        public byte[] data { get { return received; } }
        public string text { get { return received == null ? null : Encoding.UTF8.GetString(received); } }
        public bool isDone { get { return received != null; } }
        public void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public class UploadHandler : IDisposable
    {
        internal byte[] payload;
        public byte[] data { get { return payload; } }
        public string contentType { get; set; }
        public void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { payload = data; }
    }

    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";
        public const string kHttpVerbPUT = "PUT";
        public const string kHttpVerbDELETE = "DELETE";

        readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        HttpCall call;
        UnityWebRequestAsyncOperation operation;

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }
        public string method { get; set; } = kHttpVerbGET;
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public int timeout { get; set; }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null); }
        public static UnityWebRequest Delete(string uri) { return new UnityWebRequest(uri, kHttpVerbDELETE); }
        public static UnityWebRequest Put(string uri, byte[] bodyData) { return new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData)); }
        public static UnityWebRequest Put(string uri, string bodyData) { return Put(uri, Encoding.UTF8.GetBytes(bodyData)); }
        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            return Post(uri, formData.data, formData.headers["Content-Type"]);
        }
        static UnityWebRequest Post(string uri, byte[] data, string contentType)
        {
            var upload = new UploadHandlerRaw(data.Length == 0 ? null : data) { contentType = contentType };
            var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), upload);
            r.SetRequestHeader("Content-Type", contentType);
            return r;
        }

        public void SetRequestHeader(string name, string value) { requestHeaders[name] = value; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its request cannot be sent again.");
            operation = new UnityWebRequestAsyncOperation { webRequest = this };
            byte[] body = uploadHandler == null ? null : uploadHandler.data;
            var headers = new Dictionary<string, string>(requestHeaders);
            if (uploadHandler != null && uploadHandler.contentType != null && !headers.ContainsKey("Content-Type")) headers["Content-Type"] = uploadHandler.contentType;
            call = new HttpCall(url, method, body ?? (method == kHttpVerbPOST || method == kHttpVerbPUT ? new byte[0] : null), headers, timeout);
            StandInDriver.Poll(() =>
            {
                if (!isDone) return true;
                operation.Complete();
                return false;
            });
            return operation;
        }

        public AsyncOperation Send() { return SendWebRequest(); }

        public bool isDone
        {
            get
            {
                if (call == null || !call.Done) return false;
                // The downloaded bytes reach the download handler only here, the first time isDone
                // is read after the transfer ends. Until then the handler's data and text are
                // null.
                if (downloadHandler != null && downloadHandler.received == null) downloadHandler.received = call.body;
                return true;
            }
        }

        public bool isNetworkError { get { return isDone && call.networkError != null; } }
        public bool isError { get { return isNetworkError; } }
        public bool isHttpError { get { return isDone && call.networkError == null && call.status >= 400; } }
        public long responseCode { get { return isDone && call.networkError == null ? call.status : 0; } }
        public float downloadProgress { get { return call == null ? 0f : call.Progress; } }

        public string error
        {
            get
            {
                if (!isDone) return null;
                if (call.networkError != null) return call.networkError;
                return call.status >= 400 ? "HTTP/1.1 " + call.status + " " + call.reason : null;
            }
        }

        public string GetResponseHeader(string name)
        {
            string v;
            return isDone && call.headers.TryGetValue(name, out v) ? v : null;
        }

        public Dictionary<string, string> GetResponseHeaders()
        {
            return isDone && call.networkError == null ? new Dictionary<string, string>(call.headers, StringComparer.OrdinalIgnoreCase) : null;
        }

        public void Abort() { if (call != null && !call.Done) call.Abort(); }

        public void Dispose()
        {
            Abort();
            if (downloadHandler != null) downloadHandler.Dispose();
            if (uploadHandler != null) uploadHandler.Dispose();
        }
    }
}
