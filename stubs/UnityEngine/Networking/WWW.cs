// Stand-in for Unity's WWW and WWWForm: real HTTP in the background, `yield return www` waits for it;
// cached downloads are kept by URL and version; textures are blank; bundles come from the views table.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly HttpCall call;
        readonly byte[] cached;
        readonly string cacheFile;
        Texture2D textureOf;
        AssetBundle bundleOf;
        bool disposed;

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
        public WWW(string url, byte[] postData) : this(url, postData, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            call = new HttpCall(url, postData == null ? "GET" : "POST", postData, headers, 0);
        }

        WWW(string url, string cacheFile)
        {
            this.url = url;
            this.cacheFile = cacheFile;
            if (File.Exists(cacheFile)) cached = File.ReadAllBytes(cacheFile);
            else call = new HttpCall(url, "GET", null, null, 0);
        }

        public string url { get; private set; }
        public override bool keepWaiting { get { return !isDone; } }
        public bool isDone
        {
            get
            {
                if (disposed || cached != null) return true;
                if (!call.Done) return false;
                if (cacheFile != null && Ok && !File.Exists(cacheFile))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(cacheFile));
                    File.WriteAllBytes(cacheFile, call.body);
                }
                return true;
            }
        }
        public float progress { get { return cached != null ? 1f : call.Progress; } }

        bool Ok { get { return cached != null || (call.Done && call.networkError == null && call.status < 400); } }

        public string error
        {
            get
            {
                if (cached != null || !isDone) return null;
                if (disposed && !call.Done) return "WWW was disposed";
                if (call.networkError != null) return call.networkError;
                return call.status >= 400 ? call.status + " " + call.reason : null;
            }
        }

        public byte[] bytes
        {
            get
            {
                if (cached != null) return cached;
                return isDone && call.Done ? call.body : new byte[0];
            }
        }

        public string text { get { return Encoding.UTF8.GetString(bytes); } }

        public Dictionary<string, string> responseHeaders
        {
            get { return call == null || !call.Done ? new Dictionary<string, string>() : new Dictionary<string, string>(call.headers, StringComparer.OrdinalIgnoreCase); }
        }

        public Texture2D texture
        {
            get
            {
                // Unlike Unity, which decodes the downloaded image into the texture, this stub
                // ignores the bytes and returns a placeholder from ViewsTable. The placeholder is
                // named after the URL's file name without its extension, made on first read and
                // reused after that.
                if (textureOf == null) textureOf = (Texture2D)ViewsTable.Placeholder(typeof(Texture2D), Path.GetFileNameWithoutExtension(FileName()), null);
                return textureOf;
            }
        }

        public AssetBundle assetBundle
        {
            get
            {
                if (bundleOf == null && isDone && Ok) bundleOf = AssetBundle.Open(FileName(), bytes);
                return bundleOf;
            }
        }

        string FileName() { return Path.GetFileName(url.Split('?', '#')[0].TrimEnd('/')); }

        public void Dispose()
        {
            if (call != null && !call.Done) call.Abort();
            disposed = true;
        }

        public static WWW LoadFromCacheOrDownload(string url, int version) { return LoadFromCacheOrDownload(url, version, 0u); }
        /// <summary>
        /// Here and in the Hash128 overload, crc is ignored, so no checksum is checked. Unity
        /// checks a nonzero crc against the downloaded data and fails the load if they differ.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, int version, uint crc) { return new WWW(url, CacheFile(url, version.ToString())); }
        public static WWW LoadFromCacheOrDownload(string url, Hash128 hash, uint crc) { return new WWW(url, CacheFile(url, hash.ToString())); }

        internal static string CacheFile(string url, string version)
        {
            string key;
            using (SHA1 sha = SHA1.Create()) key = string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(url)).Select(b => b.ToString("x2")));
            return Path.Combine(Caching.Folder, key + "_" + version);
        }

        public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }
        public static string UnEscapeURL(string s) { return WebUtility.UrlDecode(s); }
    }

    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        readonly List<Tuple<string, byte[], string, string>> files = new List<Tuple<string, byte[], string, string>>();
        readonly string boundary = "----" + Guid.NewGuid().ToString("N");

        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
        public void AddBinaryData(string fieldName, byte[] contents) { AddBinaryData(fieldName, contents, null, null); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName) { AddBinaryData(fieldName, contents, fileName, null); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            files.Add(Tuple.Create(fieldName, contents ?? new byte[0], fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));
        }

        public Dictionary<string, string> headers
        {
            get
            {
                return new Dictionary<string, string>
                {
                    { "Content-Type", files.Count == 0 ? "application/x-www-form-urlencoded" : "multipart/form-data; boundary=\"" + boundary + "\"" }
                };
            }
        }

        public byte[] data
        {
            get
            {
                if (files.Count == 0) return Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => WWW.EscapeURL(f.Key) + "=" + WWW.EscapeURL(f.Value))));
                var s = new MemoryStream();
                Action<string> write = t => { byte[] b = Encoding.UTF8.GetBytes(t); s.Write(b, 0, b.Length); };
                foreach (KeyValuePair<string, string> f in fields)
                    write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.Key + "\"\r\nContent-Type: text/plain; charset=\"utf-8\"\r\n\r\n" + f.Value + "\r\n");
                foreach (Tuple<string, byte[], string, string> f in files)
                {
                    write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.Item1 + "\"; filename=\"" + f.Item3 + "\"\r\nContent-Type: " + f.Item4 + "\r\n\r\n");
                    s.Write(f.Item2, 0, f.Item2.Length);
                    write("\r\n");
                }
                write("--" + boundary + "--\r\n");
                return s.ToArray();
            }
        }
    }
}
