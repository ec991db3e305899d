// Stand-in for the Unity engine's UnityWebRequest: real HTTP. The setting UNITY_HOSTS
// ("launcher.example=127.0.0.1:8080,cdn.example=127.0.0.1:8080") maps host names to an address
// on this machine, like a hosts file; a mapped host is reached there over plain http.
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest
    {
        static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseProxy = false }) { Timeout = Timeout.InfiniteTimeSpan };

        public UnityWebRequest(string url) => this.url = url;

        public string url { get; set; }

        public int timeout { get; set; }

        public DownloadHandler downloadHandler { get; set; }

        public long responseCode { get; private set; }

        public bool isNetworkError { get; private set; }

        public bool isHttpError => responseCode >= 400;

        public float downloadProgress { get; private set; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerBuffer() };

        public static string EscapeURL(string s) => WebUtility.UrlEncode(s);

        public AsyncOperation SendWebRequest() => new AsyncOperation(send());

        async Task send()
        {
            try
            {
                using var cancel = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
                var uri = new Uri(url);
                // Unity connects to the host named in the URL, but this stub may connect to the
                // address that UNITY_HOSTS maps that host to. The Host header keeps the URL's own
                // name, so the launcher server still builds its links with that name.
                var request = new HttpRequestMessage(HttpMethod.Get, mapped(uri));
                request.Headers.Host = uri.Authority;
                using HttpResponseMessage response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancel.Token);
                responseCode = (long)response.StatusCode;
                long length = response.Content.Headers.ContentLength ?? 0;
                using Stream stream = await response.Content.ReadAsStreamAsync(cancel.Token);
                var body = new MemoryStream();
                var buffer = new byte[8192];
                int read;
                while ((read = await stream.ReadAsync(buffer, cancel.Token)) > 0)
                {
                    body.Write(buffer, 0, read);
                    downloadProgress = length > 0 ? (float)body.Length / length : 0;
                }
                if (downloadHandler != null)
                {
                    downloadHandler.data = body.ToArray();
                }
                downloadProgress = 1;
            }
            catch (Exception)
            {
                isNetworkError = true;
            }
        }

        static Uri mapped(Uri uri)
        {
            foreach (string entry in (Environment.GetEnvironmentVariable("UNITY_HOSTS") ?? "").Split(','))
            {
                string[] pair = entry.Split('=');
                if (pair.Length == 2 && pair[0].Trim().Equals(uri.Host, StringComparison.OrdinalIgnoreCase))
                {
                    return new Uri("http://" + pair[1].Trim() + uri.PathAndQuery);
                }
            }
            return uri;
        }
    }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; } = Array.Empty<byte>();

        public string text => Encoding.UTF8.GetString(data);
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
    }
}
