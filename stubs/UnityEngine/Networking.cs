// Plain stand-in for UnityEngine.Networking: UnityWebRequest hands the request on to HttpClient.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        internal byte[] data = new byte[0];
        public string text { get { return System.Text.Encoding.UTF8.GetString(data); } }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public class UploadHandler : IDisposable
    {
        internal byte[] data;
        internal bool disposed;
        public void Dispose() { disposed = true; }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal Task task;
        public override bool isDone { get { return task.IsCompleted; } }
    }

    public class UnityWebRequest : IDisposable
    {
        /// <summary>
        /// Every request times out after ten seconds in this stub, unlike Unity, where the default
        /// timeout of 0 means no limit.
        /// </summary>
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        readonly string url, method;
        readonly UploadHandler uploadHandler;
        public DownloadHandler downloadHandler { get; }
        /// <summary>Null when the request succeeded.</summary>
        public string error { get; private set; }
        /// <summary>On by default: disposing the request disposes its upload handler too.</summary>
        public bool disposeUploadHandlerOnDispose { get; set; } = true;

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            if (uploadHandler != null && uploadHandler.disposed) throw new ObjectDisposedException(nameof(UploadHandler));
            this.uploadHandler = uploadHandler;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            return new UnityWebRequestAsyncOperation { task = Task.Run(send) };
        }

        async Task send()
        {
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(method), url);
                if (uploadHandler != null) request.Content = new ByteArrayContent(uploadHandler.data);
                using (HttpResponseMessage response = await client.SendAsync(request))
                {
                    if (downloadHandler != null) downloadHandler.data = await response.Content.ReadAsByteArrayAsync();
                    if (!response.IsSuccessStatusCode) error = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                error = e.InnerException != null ? e.Message + " (" + e.InnerException.Message + ")" : e.Message;
            }
        }

        /// <summary>
        /// Only the upload handler is disposed here; Unity also disposes the download handler by
        /// default and aborts a running request.
        /// </summary>
        public void Dispose()
        {
            if (disposeUploadHandlerOnDispose) uploadHandler?.Dispose();
        }
    }
}
