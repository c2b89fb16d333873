// Stand-in for the Unity engine (UnityEngine, UnityEngine.Networking): WWW and UnityWebRequest over real HTTP and files.
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine
{
    // One download in the background: http(s) through HttpClient, file:// and plain paths from disk. The main thread polls.
    sealed class Fetch
    {
        static readonly HttpClient http = new HttpClient(new HttpClientHandler { UseProxy = false }) { Timeout = Timeout.InfiniteTimeSpan };
        readonly CancellationTokenSource cts = new CancellationTokenSource();
        volatile bool finished;
        public string error;
        public byte[] data;
        public long received, total = -1, status;

        public Fetch(string url) { Task.Run(() => Load(url)); }

        public bool done { get { return finished; } }
        public float progress
        {
            get
            {
                if (finished) return 1f;
                long t = Interlocked.Read(ref total);
                return t > 0 ? (float)Interlocked.Read(ref received) / t : 0f;
            }
        }
        public void Cancel() { if (!finished) cts.Cancel(); }

        async Task Load(string url)
        {
            try
            {
                if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                    await LoadHttp(url);
                else
                {
                    string path = url;
                    if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                    {
                        int q = url.IndexOf('?');
                        path = Uri.UnescapeDataString(q >= 0 ? url.Substring(7, q - 7) : url.Substring(7));
                    }
                    if (!File.Exists(path)) error = "Couldn't open file " + path;
                    else
                    {
                        data = await File.ReadAllBytesAsync(path, cts.Token);
                        received = total = data.Length;
                    }
                }
            }
            catch (OperationCanceledException) { error = "Request aborted"; }
            catch (HttpRequestException e) { error = "Cannot connect to destination host (" + e.Message + ")"; }
            catch (Exception e) { error = e.Message; }
            finally { finished = true; }
        }

        async Task LoadHttp(string url)
        {
            using (var resp = await http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cts.Token))
            {
                status = (long)resp.StatusCode;
                Interlocked.Exchange(ref total, resp.Content.Headers.ContentLength ?? -1);
                var ms = new MemoryStream();
                using (var s = await resp.Content.ReadAsStreamAsync(cts.Token))
                {
                    var buf = new byte[65536];
                    int n;
                    while ((n = await s.ReadAsync(buf, 0, buf.Length, cts.Token)) > 0)
                    {
                        ms.Write(buf, 0, n);
                        Interlocked.Add(ref received, n);
                    }
                }
                data = ms.ToArray();
                if (status >= 400) error = "HTTP/1.1 " + status + " " + resp.ReasonPhrase;
            }
        }

        internal static string NameOf(string url)
        {
            int q = url.IndexOf('?');
            return Path.GetFileName(q >= 0 ? url.Substring(0, q) : url);
        }
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly Fetch fetch;
        AssetBundle bundle;
        public WWW(string url) { this.url = url; fetch = new Fetch(url); }
        public string url { get; }
        public bool isDone { get { return fetch.done; } }
        public float progress { get { return fetch.progress; } }
        public int bytesDownloaded { get { return (int)Interlocked.Read(ref fetch.received); } }
        public string error { get { return fetch.done ? fetch.error : null; } }
        public byte[] bytes { get { return fetch.done && fetch.data != null ? fetch.data : new byte[0]; } }
        public string text { get { return EngineHost.DecodeText(bytes); } }
        public Texture2D texture { get { var t = new Texture2D(8, 8); t.LoadImage(bytes); return t; } }
        public AssetBundle assetBundle { get { return bundle ?? (bundle = fetch.done ? AssetBundle.Parse(bytes, Fetch.NameOf(url)) : null); } }
        public override bool keepWaiting { get { return !fetch.done; } }
        public void Dispose() { fetch.Cancel(); }
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        internal Fetch fetch;
        public UnityWebRequest(string url) { this.url = url; }
        public string url { get; set; }
        /// <summary>
        /// This is only stored: Fetch always issues a GET whatever method is set, unlike Unity,
        /// which sends the named method.
        /// </summary>
        public string method { get; set; } = "GET";
        public DownloadHandler downloadHandler { get; set; }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerBuffer() }; }
        public static UnityWebRequest GetAssetBundle(string uri, uint crc = 0) { return new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerAssetBundle(uri, crc) }; }
        /// <summary>
        /// The version is dropped, so no version-based caching takes place as it does in Unity.
        /// </summary>
        public static UnityWebRequest GetAssetBundle(string uri, uint version, uint crc) { return GetAssetBundle(uri, crc); }

        public AsyncOperation Send() { return SendWebRequest(); }
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // A second send reuses the running fetch and wraps it in a new operation, whereas
            // Unity throws an InvalidOperationException when a request is sent twice.
            if (fetch == null) fetch = new Fetch(url);
            if (downloadHandler != null) downloadHandler.request = this;
            return new UnityWebRequestAsyncOperation(this);
        }

        public bool isDone { get { return fetch != null && fetch.done; } }
        public string error { get { return isDone ? fetch.error : null; } }
        public bool isNetworkError { get { return isDone && fetch.error != null && fetch.status == 0; } }
        public bool isHttpError { get { return isDone && fetch.status >= 400; } }
        public long responseCode { get { return fetch != null ? fetch.status : 0; } }
        public ulong downloadedBytes { get { return fetch != null ? (ulong)Interlocked.Read(ref fetch.received) : 0; } }
        public float downloadProgress { get { return fetch != null ? fetch.progress : 0f; } }
        public void Abort() { fetch?.Cancel(); }
        public void Dispose() { fetch?.Cancel(); }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            webRequest = request;
            doneWhen = () => request.isDone;
            progressOf = () => request.downloadProgress;
        }
        public UnityWebRequest webRequest { get; }
    }

    public class DownloadHandler : IDisposable
    {
        internal UnityWebRequest request;
        public byte[] data { get { return request != null && request.isDone ? request.fetch.data : null; } }
        public string text { get { return EngineHost.DecodeText(data); } }
        public bool isDone { get { return request != null && request.isDone; } }
        public void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        readonly string name;
        AssetBundle bundle;
        /// <summary>
        /// The crc is ignored, so nothing is verified. Unity checks the bundle against a nonzero
        /// crc and reports an error on mismatch.
        /// </summary>
        public DownloadHandlerAssetBundle(string url, uint crc) { name = Fetch.NameOf(url); }
        public AssetBundle assetBundle
        {
            get { return bundle ?? (bundle = isDone && string.IsNullOrEmpty(request.error) ? AssetBundle.Parse(data, name) : null); }
        }
        public static AssetBundle GetContent(UnityWebRequest www)
        {
            return (www.downloadHandler as DownloadHandlerAssetBundle)?.assetBundle;
        }
    }
}
