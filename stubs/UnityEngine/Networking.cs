// Stand-in for UnityEngine.Networking (UnityWebRequest and its handlers) over HttpClient, WWWForm and
// JsonUtility.ToJson as the game's logging uses it. Requests really go out; textures are decoded with
// StbImageSharp for their size.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using StbImageSharp;

namespace UnityEngine
{
    public class WWWForm
    {
        private readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value));

        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());

        public byte[] data => Encoding.UTF8.GetBytes(string.Join("&",
            fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value ?? ""))));
    }

    public static class JsonUtility
    {
        /// <summary>
        /// Newtonsoft writes public properties and public fields and skips private [SerializeField]
        /// fields, unlike Unity's JsonUtility, which writes only serializable fields, public or
        /// marked [SerializeField], and no properties.
        /// </summary>
        public static string ToJson(object obj) =>
            obj == null ? "" : obj is IEnumerable || obj is WWWForm ? "{}" : JsonConvert.SerializeObject(obj);
    }
}

namespace UnityEngine.Networking
{
    public class UploadHandler
    {
        public byte[] data { get; protected set; }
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
        public byte[] data { get; private set; }

        public string text => data == null ? "" : Encoding.UTF8.GetString(data);

        internal virtual void Receive(byte[] body, UnityWebRequest request)
        {
            data = body;
        }
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public class DownloadHandlerTexture : DownloadHandler
    {
        private Texture2D texture;

        public static Texture2D GetContent(UnityWebRequest www) => ((DownloadHandlerTexture)www.downloadHandler).texture;

        internal override void Receive(byte[] body, UnityWebRequest request)
        {
            base.Receive(body, request);
            if (request.responseCode != 200 || body == null)
                return;
            ImageInfo? info = ImageInfo.FromStream(new System.IO.MemoryStream(body));
            if (info == null)
                throw new InvalidOperationException("Not an image: " + request.url);
            texture = new Texture2D(info.Value.Width, info.Value.Height) { name = new Uri(request.url).Segments.Last() };
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(Uri uri) =>
            new UnityWebRequest { url = uri.ToString(), downloadHandler = new DownloadHandlerTexture() };
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        private readonly UnityWebRequest request;
        private readonly Task<UnityWebRequest.Response> task;
        private bool applied;

        internal UnityWebRequestAsyncOperation(UnityWebRequest request, Task<UnityWebRequest.Response> task) : base(null)
        {
            this.request = request;
            this.task = task;
            Engine.pending.Add(this);
        }

        public override bool isDone
        {
            get
            {
                // The request's code, headers, error and download are filled in only when isDone
                // is read after the task has completed; in Unity the engine updates the request
                // itself, whether or not isDone is polled.
                if (!applied && task.IsCompleted)
                {
                    applied = true;
                    request.Apply(task.Result);
                }
                return applied;
            }
        }

        internal override void Advance()
        {
        }
    }

    public class UnityWebRequest : IDisposable
    {
        private static readonly HttpClient client = new HttpClient();
        private readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        private Dictionary<string, string> responseHeaders;

        public string url { get; set; }
        public string method { get; set; } = "GET";
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public long responseCode { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError => responseCode >= 400;
        public string error { get; private set; }

        public static UnityWebRequest Post(string uri, WWWForm form)
        {
            var request = new UnityWebRequest
            {
                url = uri,
                method = "POST",
                uploadHandler = new UploadHandlerRaw(form.data),
                downloadHandler = new DownloadHandlerBuffer()
            };
            request.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");
            return request;
        }

        public void SetRequestHeader(string name, string value) => headers[name] = value;

        public Dictionary<string, string> GetResponseHeaders() => responseHeaders;

        // The handlers go with the request, as in Unity; nothing native is held here.
        public void Dispose()
        {
            uploadHandler = null;
            downloadHandler = null;
        }

        public UnityWebRequestAsyncOperation SendWebRequest() => new UnityWebRequestAsyncOperation(this, Send());

        internal class Response
        {
            internal long code;
            internal byte[] body;
            internal Dictionary<string, string> headers;
            internal string error;
        }

        private async Task<Response> Send()
        {
            try
            {
                var message = new HttpRequestMessage(new HttpMethod(method), url);
                byte[] body = uploadHandler?.data;
                if (body != null && body.Length > 0)
                    message.Content = new ByteArrayContent(body);
                foreach (var header in headers)
                {
                    if (!header.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                        message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    else if (message.Content != null)
                        message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                using (HttpResponseMessage response = await client.SendAsync(message))
                {
                    return new Response
                    {
                        code = (long)response.StatusCode,
                        body = await response.Content.ReadAsByteArrayAsync(),
                        headers = response.Headers.Concat(response.Content.Headers).ToDictionary(h => h.Key, h => string.Join(", ", h.Value))
                    };
                }
            }
            catch (Exception e)
            {
                return new Response { error = e.Message };
            }
        }

        internal void Apply(Response response)
        {
            responseCode = response.code;
            responseHeaders = response.headers;
            isNetworkError = response.error != null;
            error = response.error ?? (isHttpError ? "HTTP/1.1 " + responseCode : null);
            downloadHandler?.Receive(response.body, this);
        }
    }
}
