// Stand-in for Unity's engine (not Unity itself): WWWForm and UnityWebRequest as real HTTP through
// HttpClient. The setting UNITY_HOST_MAP (host=address:port,...) sends requests for the named hosts
// over plain http to an address on this machine, keeping the Host header; a request for any other
// host fails as a network error without leaving the machine. Left out: upload handlers, headers,
// redirects control, timeouts settings, certificates and chunked-transfer control.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value));
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get; internal set; }

        public string text { get { return data == null ? null : Encoding.UTF8.GetString(data); } }

        internal virtual void Receive(byte[] bytes)
        {
            data = bytes;
        }
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        public Texture2D texture { get; private set; }

        internal override void Receive(byte[] bytes)
        {
            base.Receive(bytes);
            texture = new Texture2D(2, 2);
            texture.LoadImage(bytes);
        }
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal Task task;

        public override bool isDone { get { return task.IsCompleted; } }
    }

    public class UnityWebRequest : IDisposable
    {
        private static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseProxy = false, AllowAutoRedirect = false })
        {
            Timeout = TimeSpan.FromSeconds(10)
        };

        public string url;
        public string method;
        private WWWForm form;

        /// <summary>
        /// Only stored; Send never reads it, so nothing is sent chunked.
        /// </summary>
        public bool chunkedTransfer { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }

        public static UnityWebRequest Get(string url)
        {
            return new UnityWebRequest { url = url, method = "GET", downloadHandler = new DownloadHandler() };
        }

        public static UnityWebRequest Post(string url, WWWForm form)
        {
            return new UnityWebRequest { url = url, method = "POST", form = form, downloadHandler = new DownloadHandler() };
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            return new UnityWebRequestAsyncOperation { task = Task.Run(Send) };
        }

        private async Task Send()
        {
            try
            {
                Uri uri = new Uri(url);
                string address = Settings.Get("UNITY_HOST_MAP", "").Split(',')
                    .Select(entry => entry.Split('='))
                    .Where(pair => pair.Length == 2 && pair[0].Trim() == uri.Host)
                    .Select(pair => pair[1].Trim()).FirstOrDefault();
                if (address == null || !IPAddress.IsLoopback(IPAddress.Parse(address.Split(':')[0])))
                {
                    throw new HttpRequestException("Cannot resolve destination host " + uri.Host);
                }
                HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(method), "http://" + address + uri.PathAndQuery);
                request.Headers.Host = uri.Host;
                if (form != null)
                {
                    request.Content = new FormUrlEncodedContent(form.fields);
                }
                using (HttpResponseMessage response = await client.SendAsync(request))
                {
                    responseCode = (long)response.StatusCode;
                    downloadHandler.Receive(await response.Content.ReadAsByteArrayAsync());
                    if (responseCode >= 400)
                    {
                        isHttpError = true;
                        error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (Exception e)
            {
                isNetworkError = true;
                error = e.Message;
            }
        }

        /// <summary>
        /// The empty body releases nothing. Unity's Dispose frees the request and, when
        /// disposeDownloadHandlerOnDispose is set, also disposes the download handler.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri)
        {
            UnityWebRequest request = UnityWebRequest.Get(uri);
            request.downloadHandler = new DownloadHandlerTexture();
            return request;
        }
    }
}
