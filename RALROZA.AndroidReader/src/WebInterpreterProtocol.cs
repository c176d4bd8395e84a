using System;
using System.IO;

using Android.Webkit;

using RALROZA.AndroidReader.Services;
using RALROZA.Controllers;

namespace RALROZA.AndroidReader
{
    /// <summary>
    /// Serves the app's web bundle to its web views: https://build/PATH is the asset build/PATH
    /// (https://build/ alone is build/index.html), and https://build/x_y_VERSIONREF_ID is resource ID of that open book,
    /// with its media type, through the router. Any other URL is left to the web view.
    /// </summary>
    public static class WebInterpreterProtocol
    {
        private const string BundleHost = "build";

        public static bool ShouldHandleRequest(string url) => AssetPath(url) != null;

        public static bool FileExists(string url)
        {
            string assetPath = AssetPath(url);
            return assetPath != null && new WebInterpreter.FileDispatcher().Exists(assetPath);
        }

        public static WebResourceResponse LoadRequest(WebView view, string url)
        {
            string assetPath = AssetPath(url);
            string[] resource = Path.GetFileName(assetPath).Split('_');
            if (resource.Length > 3 && Guid.TryParse(resource[2], out _) && int.TryParse(resource[3], out _))
            {
                ReaderApplication.Current.Router.ExecuteResourceRequest(Path.GetFileName(assetPath), out string mimeType, out byte[] bytes);
                return new WebResourceResponse(mimeType, null, new MemoryStream(bytes));
            }
            return new WebResourceResponse(MimeType(assetPath), "UTF-8", new WebInterpreter.FileDispatcher().Open(assetPath));
        }

        private static string AssetPath(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri)
                || uri.Scheme != Uri.UriSchemeHttps
                || !string.Equals(uri.Host, BundleHost, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            string path = Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/');
            return BundleHost + "/" + (path.Length == 0 ? "index.html" : path);
        }

        private static string MimeType(string assetPath)
        {
            switch (Path.GetExtension(assetPath).ToLowerInvariant())
            {
                case ".html":
                case ".htm":
                    return "text/html";
                case ".js":
                case ".mjs":
                    return "application/javascript";
                case ".css":
                    return "text/css";
                case ".json":
                case ".map":
                    return "application/json";
                case ".svg":
                    return "image/svg+xml";
                case ".png":
                    return "image/png";
                case ".jpg":
                case ".jpeg":
                    return "image/jpeg";
                case ".gif":
                    return "image/gif";
                case ".ico":
                    return "image/x-icon";
                case ".woff":
                    return "font/woff";
                case ".woff2":
                    return "font/woff2";
                case ".ttf":
                    return "font/ttf";
                case ".mp3":
                    return "audio/mpeg";
                case ".mp4":
                    return "video/mp4";
                default:
                    return "application/octet-stream";
            }
        }
    }
}
