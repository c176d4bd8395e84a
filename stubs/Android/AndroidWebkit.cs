// Stand-in for the Android host (not the real API): Android.Webkit members 001 calls.
using Android.Content;
using Android.StandIn;
using Android.Views;

namespace Android.Webkit
{
    public enum MixedContentHandling
    {
        AlwaysAllow = 0,
        NeverAllow = 1,
        CompatibilityMode = 2,
    }

    public interface IValueCallback
    {
    }

    public interface IWebResourceRequest
    {
        Android.Net.Uri Url { get; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class JavascriptInterfaceAttribute : Attribute
    {
    }

    public class ConsoleMessage : Java.Lang.Object
    {
        private readonly string message;
        private readonly string sourceId;
        private readonly int lineNumber;

        internal ConsoleMessage(string message, string sourceId, int lineNumber)
        {
            this.message = message;
            this.sourceId = sourceId;
            this.lineNumber = lineNumber;
        }

        public string Message() => message;

        public string SourceId() => sourceId;

        public int LineNumber() => lineNumber;
    }

    public class WebResourceResponse : Java.Lang.Object
    {
        public WebResourceResponse(string mimeType, string encoding, Stream data)
        {
            MimeType = mimeType;
            Encoding = encoding;
            Data = data;
        }

        internal string MimeType { get; }

        internal string Encoding { get; }

        internal Stream Data { get; }
    }

    public class WebSettings : Java.Lang.Object
    {
        internal WebSettings()
        {
        }

        public bool AllowContentAccess { get; set; }

        public bool AllowFileAccess { get; set; }

        public bool AllowFileAccessFromFileURLs { get; set; }

        public bool AllowUniversalAccessFromFileURLs { get; set; }

        public string DefaultTextEncodingName { get; set; }

        public bool DomStorageEnabled { get; set; }

        public bool JavaScriptEnabled { get; set; }

        public bool MediaPlaybackRequiresUserGesture { get; set; } = true;

        public MixedContentHandling MixedContentMode { get; set; } = MixedContentHandling.NeverAllow;

        internal bool AppCacheEnabled { get; private set; }

        internal PluginState Plugins { get; private set; }

        public void SetAppCacheEnabled(bool flag) => AppCacheEnabled = flag;

        public void SetPluginState(PluginState state) => Plugins = state;

        public sealed class PluginState : Java.Lang.Object
        {
            private PluginState()
            {
            }

            public static PluginState On { get; } = new PluginState();
        }
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual bool OnConsoleMessage(ConsoleMessage consoleMessage) => false;
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageFinished(WebView view, string url)
        {
        }

        public virtual WebResourceResponse ShouldInterceptRequest(WebView view, IWebResourceRequest request) => null;

        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => false;
    }

    /// <summary>
    /// No browser engine here. The view keeps its JavaScript interfaces (the host calls them as the page would),
    /// hands each evaluated script to the host, and loads a URL by asking its client to intercept the request
    /// (as the engine does for each resource) and telling the host what came back.
    /// </summary>
    public class WebView : ViewGroup
    {
        private readonly Dictionary<string, Java.Lang.Object> javascriptInterfaces = new Dictionary<string, Java.Lang.Object>();
        private WebViewClient client = new WebViewClient();

        public WebView(Context context)
            : base(context)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();

        public string Url { get; private set; }

        internal WebChromeClient ChromeClient { get; private set; }

        public void SetWebViewClient(WebViewClient client) => this.client = client;

        public void SetWebChromeClient(WebChromeClient client) => ChromeClient = client;

        public void AddJavascriptInterface(Java.Lang.Object obj, string interfaceName)
        {
            lock (javascriptInterfaces)
            {
                javascriptInterfaces[interfaceName] = obj;
            }
        }

        public void EvaluateJavascript(string script, IValueCallback resultCallback) => Device.Evaluated(this, script);

        public void LoadUrl(string url)
        {
            Url = url;
            WebResourceResponse response = client.ShouldInterceptRequest(this, new Request(url));
            Device.Loaded(this, url, response?.MimeType, response?.Data);
            client.OnPageFinished(this, url);
        }

        public void LoadData(string data, string mimeType, string encoding)
            => LoadDataWithBaseURL(null, data, mimeType, encoding, null);

        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
        {
            Url = historyUrl ?? "about:blank";
            Device.Loaded(this, baseUrl ?? "data:", mimeType, new MemoryStream(System.Text.Encoding.UTF8.GetBytes(data ?? string.Empty)));
            client.OnPageFinished(this, Url);
        }

        internal Java.Lang.Object FindJavascriptInterface(string interfaceName)
        {
            lock (javascriptInterfaces)
            {
                return javascriptInterfaces.TryGetValue(interfaceName, out var obj) ? obj : null;
            }
        }

        private sealed class Request : IWebResourceRequest
        {
            public Request(string url)
            {
                Url = Android.Net.Uri.Parse(url);
            }

            public Android.Net.Uri Url { get; }
        }
    }
}
