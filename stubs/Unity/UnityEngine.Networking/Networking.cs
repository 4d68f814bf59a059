// Stand-in for the engine's UnityWebRequest: real HTTP through HttpClient (file:// read from disk),
// finished on a worker thread and polled by the scripts as the engine's requests are. Textures and
// audio clips are read from the downloaded bytes (image size from the PNG/JPEG header, clip length
// from the size at 128 kbit/s); nothing is decoded further.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? "" : Encoding.UTF8.GetString(data);
    }

    public class DownloadHandlerTexture : DownloadHandler
    {
        public static Texture2D GetContent(UnityWebRequest www)
        {
            var d = www.downloadHandler.data;
            if (d.Length > 24 && d[0] == 0x89 && d[1] == 'P')
                return new Texture2D(d[16] << 24 | d[17] << 16 | d[18] << 8 | d[19], d[20] << 24 | d[21] << 16 | d[22] << 8 | d[23]);
            for (int i = 2; i + 8 < d.Length; i += 2 + (d[i + 2] << 8 | d[i + 3]))
                if (d[i] == 0xFF && d[i + 1] >= 0xC0 && d[i + 1] <= 0xC3)
                    return new Texture2D(d[i + 7] << 8 | d[i + 8], d[i + 5] << 8 | d[i + 6]);
            return new Texture2D(1, 1);
        }
    }

    public class DownloadHandlerAudioClip : DownloadHandler
    {
        public static AudioClip GetContent(UnityWebRequest www) => new AudioClip { length = www.downloadHandler.data.Length / 16000f };
    }

    public struct DownloadedTextureParams
    {
        public bool mipmapChain;
        public static DownloadedTextureParams Default => new DownloadedTextureParams { mipmapChain = true };
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        static readonly HttpClient client = new HttpClient();
        readonly string url, method;
        readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>();
        readonly Dictionary<string, string> responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        HttpContent body;
        UnityWebRequestAsyncOperation operation;

        UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public DownloadHandler downloadHandler { get; private set; } = new DownloadHandler();
        public Result result { get; private set; }
        public string error { get; private set; }
        public bool isDone => operation != null && operation.isDone;

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET");
        /// <summary>
        /// The engine's Head request has no download handler, so downloadHandler is null there;
        /// here it gets an empty one.
        /// </summary>
        public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, "HEAD");
        public static UnityWebRequest Post(string uri, WWWForm formData) => new UnityWebRequest(uri, "POST") { body = new FormUrlEncodedContent(formData.fields) };
        internal static UnityWebRequest Get(string uri, DownloadHandler handler) => new UnityWebRequest(uri, "GET") { downloadHandler = handler };

        public void SetRequestHeader(string name, string value) => requestHeaders[name] = value;
        public string GetResponseHeader(string name) => responseHeaders.TryGetValue(name, out var v) ? v : null;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            operation = new UnityWebRequestAsyncOperation();
            Task.Run(Run);
            return operation;
        }

        async Task Run()
        {
            try
            {
                if (url.StartsWith("file://"))
                {
                    downloadHandler.data = await File.ReadAllBytesAsync(url.Substring(7));
                    result = Result.Success;
                    return;
                }
                // This is a connection error whenever Application.internetReachability reports no
                // network; the engine's request does not consult that value and just tries to
                // connect.
                if (Application.internetReachability == NetworkReachability.NotReachable) throw new HttpRequestException("Cannot connect to destination host");
                var request = new HttpRequestMessage(new HttpMethod(method), url) { Content = body };
                // A content header such as Content-Type is refused by request.Headers and silently
                // dropped here, while the engine sends any header set with SetRequestHeader.
                foreach (var header in requestHeaders) request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                using var response = await client.SendAsync(request, cancel.Token);
                foreach (var header in response.Headers.Concat(response.Content.Headers)) responseHeaders[header.Key] = string.Join(",", header.Value);
                downloadHandler.data = await response.Content.ReadAsByteArrayAsync();
                if (response.IsSuccessStatusCode) result = Result.Success;
                else
                {
                    result = Result.ProtocolError;
                    error = $"HTTP/1.1 {(int)response.StatusCode} {response.ReasonPhrase}";
                }
            }
            catch (Exception e)
            {
                result = Result.ConnectionError;
                error = e is HttpRequestException ? "Cannot connect to destination host" : e.Message;
            }
            finally
            {
                operation.isDone = true;
            }
        }

        public void Dispose() => cancel.Cancel();
    }

    public static class UnityWebRequestTexture
    {
        /// <summary>
        /// parameters is ignored here, so mipmapChain has no effect; in the engine it decides
        /// whether the texture gets mipmaps.
        /// </summary>
        public static UnityWebRequest GetTexture(string uri, DownloadedTextureParams parameters) => UnityWebRequest.Get(uri, new DownloadHandlerTexture());
    }

    public static class UnityWebRequestMultimedia
    {
        /// <summary>
        /// audioType is ignored here; in the engine it picks the decoder for the downloaded bytes.
        /// </summary>
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => UnityWebRequest.Get(uri, new DownloadHandlerAudioClip());
    }
}
