// Stand-in for Unity's web requests: there is no network, so requests fail at once; WWW and UnityWebRequest.Get read local files.
using System;
using System.IO;

namespace UnityEngine
{
    public class WWWForm { }

    // Only local paths (plain or file://) can be read; the request is done when made.
    public class WWW
    {
        public WWW(string url)
        {
            string path = url.StartsWith("file://", StringComparison.Ordinal) ? new Uri(url).LocalPath : url;
            if (!url.Contains("://") || url.StartsWith("file://", StringComparison.Ordinal))
            {
                if (File.Exists(path)) bytes = File.ReadAllBytes(path);
                else error = "Couldn't open file " + path;
            }
            else error = "Cannot connect to destination host";
            if (bytes == null) bytes = new byte[0];
        }

        public bool isDone { get { return true; } }
        public string error { get; private set; }
        public byte[] bytes { get; private set; }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get; internal set; } = new byte[0];
        public string text { get { return System.Text.Encoding.UTF8.GetString(data); } }
    }

    public class UnityWebRequest : IDisposable
    {
        // The URL a Get reads when it is a file:// URL.
        string m_url;

        UnityWebRequest() { }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest { m_url = uri };
        }
        public static UnityWebRequest Post(string uri, WWWForm formData) { return new UnityWebRequest(); }

        public int timeout { get; set; }
        public bool isDone { get; private set; }
        public bool isNetworkError { get; private set; }
        public string error { get; private set; }
        public long responseCode { get { return 0; } }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        // Done at once: a local file is read, any other destination is unreachable.
        public AsyncOperation Send()
        {
            isDone = true;
            WWW local = m_url != null && m_url.StartsWith("file://", StringComparison.Ordinal) ? new WWW(m_url) : null;
            if (local != null && local.error == null)
            {
                downloadHandler.data = local.bytes;
                return new AsyncOperation();
            }
            isNetworkError = true;
            error = "Cannot connect to destination host";
            return new AsyncOperation();
        }

        public string GetResponseHeader(string name) { return null; }
        public void Abort() { }
        public void Dispose() { }
    }
}
