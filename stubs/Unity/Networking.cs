// Stand-in for UnityEngine.Networking's UnityWebRequest: real HTTP through HttpClient on a worker task,
// so the frame loop is never blocked. HOST_MAP (e.g. "shop.example=127.0.0.1:5080,other=host:port")
// sends requests for a named host to an address on this machine, https becoming http there.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UploadHandler
    {
        public byte[] data;
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            this.data = data;
        }
    }

    public class DownloadHandler
    {
        public byte[] data;
        public string text => data == null ? "" : Encoding.UTF8.GetString(data);
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
    }

    // Yielded from a coroutine: the runner waits while keepWaiting.
    public class UnityWebRequestAsyncOperation : CustomYieldInstruction
    {
        internal Task task;

        public override bool keepWaiting => !task.IsCompleted;
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError
        }

        /// <summary>
        /// Every request here gives up after 30 seconds and then ends as a ConnectionError; Unity's
        /// UnityWebRequest.timeout defaults to 0, meaning no time limit.
        /// </summary>
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        public string url;
        public string method;
        public UploadHandler uploadHandler;
        public DownloadHandler downloadHandler;
        public Result result = Result.InProgress;
        public string error;

        private readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        // Nothing native is held here: the handlers are let go.
        public void Dispose()
        {
            uploadHandler = null;
            downloadHandler = null;
        }

        public static UnityWebRequest Get(string url)
        {
            return new UnityWebRequest(url, "GET") { downloadHandler = new DownloadHandlerBuffer() };
        }

        public static string EscapeURL(string s)
        {
            return System.Net.WebUtility.UrlEncode(s);
        }

        public void SetRequestHeader(string name, string value)
        {
            headers.Add(new KeyValuePair<string, string>(name, value));
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(method), MapUrl(url));
            if (uploadHandler != null)
            {
                message.Content = new ByteArrayContent(uploadHandler.data ?? new byte[0]);
            }
            foreach (KeyValuePair<string, string> h in headers)
            {
                // Content-Type and the like belong to the body's headers.
                if (!message.Headers.TryAddWithoutValidation(h.Key, h.Value) && message.Content != null)
                {
                    message.Content.Headers.Remove(h.Key);
                    message.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
            }
            return new UnityWebRequestAsyncOperation { task = Task.Run(() => Send(message)) };
        }

        private async Task Send(HttpRequestMessage message)
        {
            try
            {
                using (HttpResponseMessage response = await client.SendAsync(message))
                {
                    byte[] body = await response.Content.ReadAsByteArrayAsync();
                    if (downloadHandler != null) downloadHandler.data = body;
                    if (response.IsSuccessStatusCode)
                    {
                        result = Result.Success;
                    }
                    else
                    {
                        error = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
                        result = Result.ProtocolError;
                    }
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                result = Result.ConnectionError;
            }
        }

        // https://name/path -> http://address/path when HOST_MAP names the host.
        private static Uri MapUrl(string url)
        {
            Uri uri = new Uri(url);
            string map = Environment.GetEnvironmentVariable("HOST_MAP");
            if (string.IsNullOrEmpty(map)) return uri;
            // The first pair whose name matches the host wins; its address replaces scheme, host
            // and port, and only the path and query of the original URL are kept.
            foreach (string pair in map.Split(','))
            {
                string[] kv = pair.Split('=', 2);
                if (kv.Length == 2 && string.Equals(kv[0].Trim(), uri.Host, StringComparison.OrdinalIgnoreCase))
                {
                    return new Uri("http://" + kv[1].Trim() + uri.PathAndQuery);
                }
            }
            return uri;
        }
    }
}
