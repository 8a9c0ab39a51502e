// Stand-in for Android.Webkit (Mono.Android): a WebView that records its URL and runs its WebViewClient's callbacks.
using System.Collections.Generic;
using Android.Content;
using Android.Widget;

namespace Android.Webkit
{
    public enum CacheModes
    {
        Default = -1,
        Normal = 0,
        CacheElseNetwork = 1,
        NoCache = 2,
        CacheOnly = 3
    }

    public interface IWebResourceRequest
    {
        Android.Net.Uri Url { get; }
        string Method { get; }
        bool IsForMainFrame { get; }
        IDictionary<string, string> RequestHeaders { get; }
    }

    class WebResourceRequest : Java.Lang.Object, IWebResourceRequest
    {
        public WebResourceRequest(string url, string method)
        {
            Url = Android.Net.Uri.Parse(url);
            Method = method;
        }

        public Android.Net.Uri Url { get; }
        public string Method { get; }
        public bool IsForMainFrame => true;
        public IDictionary<string, string> RequestHeaders { get; } = new Dictionary<string, string>();
    }

    public class WebResourceResponse : Java.Lang.Object
    {
        public WebResourceResponse(string mimeType, string encoding, System.IO.Stream data)
        {
            MimeType = mimeType;
            Encoding = encoding;
            Data = data;
        }

        public string MimeType { get; }
        public string Encoding { get; }
        public System.IO.Stream Data { get; }
    }

    public class WebSettings : Java.Lang.Object
    {
        internal WebSettings()
        {
        }

        public CacheModes CacheMode { get; set; } = CacheModes.Default;
        public bool DomStorageEnabled { get; set; }
        public bool JavaScriptEnabled { get; set; }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public WebViewClient()
        {
        }

        public virtual void OnPageStarted(WebView view, string url, Android.Graphics.Bitmap favicon) { }
        public virtual void OnPageFinished(WebView view, string url) { }

        public virtual WebResourceResponse ShouldInterceptRequest(WebView view, IWebResourceRequest request) { return null; }

        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
        {
#pragma warning disable CS0612
            return ShouldOverrideUrlLoading(view, request.Url.ToString());
#pragma warning restore CS0612
        }

        [System.Obsolete]
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) { return false; }
    }

    /// <summary>
    /// Nothing is fetched or shown: loading records Url (and PostData) and runs the client's
    /// ShouldInterceptRequest, OnPageStarted and OnPageFinished; OpenLink is a link the user follows.
    /// </summary>
    public class WebView : AbsoluteLayout
    {
        public WebView(Context context) : base(context)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();
        public WebViewClient WebViewClient { get; private set; } = new WebViewClient();
        public string Url { get; private set; }
        public string OriginalUrl { get; private set; }
        public byte[] PostData { get; private set; }
        public bool IsLoading { get; private set; }

        public void SetWebViewClient(WebViewClient client) { WebViewClient = client ?? new WebViewClient(); }

        public void LoadUrl(string url)
        {
            Load(url, "GET", null);
        }

        public void PostUrl(string url, byte[] postData)
        {
            Load(url, "POST", postData);
        }

        public void StopLoading() { IsLoading = false; }

        /// <summary>The user follows a link on the page: the client may take it over, else the page loads (true).</summary>
        public bool OpenLink(string url)
        {
            if (WebViewClient.ShouldOverrideUrlLoading(this, new WebResourceRequest(url, "GET")))
                return false;
            LoadUrl(url);
            return true;
        }

        void Load(string url, string method, byte[] postData)
        {
            OriginalUrl = url;
            Url = url;
            PostData = postData;
            IsLoading = true;
            // The response the client returns is dropped, and all the callbacks run at once on the
            // calling thread; Android would show an intercepted response in place of the page and
            // report the page's progress later.
            WebViewClient.ShouldInterceptRequest(this, new WebResourceRequest(url, method));
            WebViewClient.OnPageStarted(this, url, null);
            if (!IsLoading)
                return;
            IsLoading = false;
            WebViewClient.OnPageFinished(this, url);
        }
    }

    public class MimeTypeMap : Java.Lang.Object
    {
        /// <summary>
        /// Only these twelve extensions are known and any other gives null, where Android's table
        /// holds many more types.
        /// </summary>
        static readonly Dictionary<string, string> types = new Dictionary<string, string>
        {
            { "jpg", "image/jpeg" }, { "jpeg", "image/jpeg" }, { "png", "image/png" }, { "gif", "image/gif" },
            { "pdf", "application/pdf" }, { "txt", "text/plain" }, { "csv", "text/csv" }, { "zip", "application/zip" },
            { "xml", "text/xml" }, { "html", "text/html" }, { "json", "application/json" }, { "db", "application/octet-stream" }
        };

        MimeTypeMap()
        {
        }

        public static MimeTypeMap Singleton { get; } = new MimeTypeMap();

        public static string GetFileExtensionFromUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
                return "";
            int cut = url.IndexOfAny(new[] { '#', '?' });
            if (cut >= 0)
                url = url.Substring(0, cut);
            string name = url.Substring(url.LastIndexOf('/') + 1);
            int dot = name.LastIndexOf('.');
            return dot >= 0 ? name.Substring(dot + 1) : "";
        }

        public string GetMimeTypeFromExtension(string extension)
        {
            return extension != null && types.TryGetValue(extension, out var type) ? type : null;
        }
    }
}
