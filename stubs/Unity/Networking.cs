// Stand-in for the Unity engine (see Engine.cs): UnityWebRequest over real HTTP.
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UploadHandler { internal byte[] data; }
    public class UploadHandlerRaw : UploadHandler { public UploadHandlerRaw(byte[] data) { this.data = data; } }
    public class DownloadHandler { public string text { get; internal set; } = ""; }
    public class DownloadHandlerBuffer : DownloadHandler { }
    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        /// <summary>
        /// Requests time out after 10 seconds here, while Unity's UnityWebRequest has no timeout by
        /// default.
        /// </summary>
        static readonly HttpClient _client = new() { Timeout = TimeSpan.FromSeconds(10) };
        readonly string _url, _method;
        string _contentType = "application/octet-stream";
        UnityWebRequestAsyncOperation _operation;
        readonly CancellationTokenSource _abort = new();

        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public bool isDone => _operation?.isDone ?? false;

        public UnityWebRequest(string url, string method) { _url = url; _method = method; }

        public void SetRequestHeader(string name, string value)
        {
            // Only Content-Type is kept, and only for the upload body; any other header is
            // dropped, whereas Unity sends every header set.
            if (name.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) _contentType = value;
        }

        /// <summary>Any verb, the upload as its body; the text is empty when the request fails.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            _operation = new UnityWebRequestAsyncOperation();
            Task.Run(async () =>
            {
                try
                {
                    using var request = new HttpRequestMessage(new HttpMethod(_method), _url);
                    if (uploadHandler?.data != null)
                    {
                        request.Content = new ByteArrayContent(uploadHandler.data);
                        request.Content.Headers.TryAddWithoutValidation("Content-Type", _contentType);
                    }
                    using var response = await _client.SendAsync(request, _abort.Token);
                    string text = await response.Content.ReadAsStringAsync(_abort.Token);
                    if (downloadHandler != null) downloadHandler.text = text;
                }
                catch (Exception)
                {
                    if (downloadHandler != null) downloadHandler.text = "";
                }
                _operation.progress = 1;
                _operation.isDone = true;
            });
            return _operation;
        }

        /// <summary>Aborts a request still in flight, as Unity's Dispose does.</summary>
        public void Dispose() => _abort.Cancel();
    }
}
