// The engine stand-ins' HTTP transfer (not a Unity type): one request over System.Net.Http (or a
// file:// read) on a background task, whose status, headers, body and progress the frame loop polls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    internal sealed class HttpCall
    {
        /// <summary>
        /// The shared client never times out by itself. The constructor's CancelAfter cancels each
        /// call instead, so a cancellation is reported as "Request timeout" unless Abort set
        /// Aborted first.
        /// </summary>
        static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        readonly Task task;
        long received;
        long total = -1;

        internal long status;
        internal string reason = "";
        internal string networkError;
        internal byte[] body = new byte[0];
        internal readonly Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        internal HttpCall(string url, string method, byte[] content, IDictionary<string, string> requestHeaders, int timeoutSeconds)
        {
            if (timeoutSeconds > 0) cancel.CancelAfter(TimeSpan.FromSeconds(timeoutSeconds));
            task = Task.Run(() => Run(url, method, content, requestHeaders == null ? new Dictionary<string, string>() : new Dictionary<string, string>(requestHeaders)));
        }

        internal bool Done { get { return task.IsCompleted; } }
        internal bool Aborted { get; private set; }

        internal float Progress
        {
            get
            {
                if (Done) return 1f;
                long t = Interlocked.Read(ref total);
                // Progress stays below 0.99 until the task completes and is 0 while the length is
                // unknown; for example, 8192 of 16384 bytes gives 0.5.
                return t > 0 ? Math.Min(0.99f, (float)Interlocked.Read(ref received) / t) : 0f;
            }
        }

        internal void Abort()
        {
            Aborted = true;
            cancel.Cancel();
        }

        async Task Run(string url, string method, byte[] content, Dictionary<string, string> requestHeaders)
        {
            try
            {
                var uri = new Uri(url);
                if (uri.IsFile)
                {
                    body = File.ReadAllBytes(uri.LocalPath);
                    status = 200;
                    return;
                }
                using (var request = new HttpRequestMessage(new HttpMethod(method), uri))
                {
                    if (content != null)
                    {
                        request.Content = new ByteArrayContent(content);
                        // The content type is cleared so that only a Content-Type given in
                        // requestHeaders is sent. A header that the request itself rejects is
                        // moved onto the content instead.
                        request.Content.Headers.ContentType = null;
                    }
                    foreach (KeyValuePair<string, string> h in requestHeaders)
                        if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
                        {
                            request.Content.Headers.Remove(h.Key);
                            request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                    using (HttpResponseMessage response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancel.Token).ConfigureAwait(false))
                    {
                        lock (headers)
                        {
                            foreach (var h in response.Headers.Concat(response.Content.Headers)) headers[h.Key] = string.Join(", ", h.Value);
                            headers["STATUS"] = "HTTP/" + response.Version.ToString(2) + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
                        }
                        Interlocked.Exchange(ref total, response.Content.Headers.ContentLength ?? -1);
                        var buffer = new MemoryStream();
                        using (Stream stream = await response.Content.ReadAsStreamAsync(cancel.Token).ConfigureAwait(false))
                        {
                            var chunk = new byte[16384];
                            int n;
                            while ((n = await stream.ReadAsync(chunk, 0, chunk.Length, cancel.Token).ConfigureAwait(false)) > 0)
                            {
                                buffer.Write(chunk, 0, n);
                                Interlocked.Add(ref received, n);
                            }
                        }
                        body = buffer.ToArray();
                        reason = response.ReasonPhrase ?? "";
                        status = (long)response.StatusCode;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                networkError = Aborted ? "Request aborted" : "Request timeout";
            }
            catch (Exception e)
            {
                networkError = e is HttpRequestException && e.InnerException != null ? e.InnerException.Message : e.Message;
            }
        }
    }
}
