// Stand-in for Unity's UnityEngine.Networking.UnityWebRequest (Get, Post with a text body,
// SendWebRequest, result, downloadHandler.text) and UnityEngine.AsyncOperation. Nothing goes to
// the network: requests to the online score host are answered at once by the in-memory
// ScoreServer stand-in; a request to any other host fails with a connection error.
using System;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class DownloadHandler
    {
        public string text { get; internal set; } = "";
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

        private readonly string _url;
        private readonly string _method;
        private readonly string _body;

        private UnityWebRequest(string url, string method, string body)
        {
            _url = url;
            _method = method;
            _body = body;
            downloadHandler = new DownloadHandler();
        }

        public Result result { get; private set; } = Result.InProgress;
        public DownloadHandler downloadHandler { get; }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, "GET", null); }

        public static UnityWebRequest Post(string uri, string postData, string contentType)
        {
            return new UnityWebRequest(uri, "POST", postData);
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (Uri.TryCreate(_url, UriKind.Absolute, out Uri uri) && uri.Host == ScoreServer.Host)
            {
                int status = ScoreServer.Handle(_method, uri, _body, out string response);
                downloadHandler.text = response;
                result = status >= 200 && status < 300 ? Result.Success : Result.ProtocolError;
            }
            else
            {
                result = Result.ConnectionError;
            }
            return new UnityWebRequestAsyncOperation { isDone = true };
        }

        public void Dispose() { }
    }
}
