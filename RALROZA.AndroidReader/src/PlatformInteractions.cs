/*
 * Provides the Android pieces that the shared controllers obtain through the platform factory.
 * AndroidFactory keeps the main web view, the media web view and the video view, and hands them to
 * each handler it creates. NativeMediaHandler shows HTML in the media WebView and installs a
 * WebViewClient that turns matching links into external-link payloads. It saves PDF, DOC, MP4 and
 * MP3 bytes to files and opens them in other apps or the VideoView. The media handler and the
 * shutdown handler both rely on the shared MainActivity.Instance to switch view modes and start
 * activities, so that activity must exist before they are used.
 */
using RALROZA.Interfaces;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Android.Provider;
using Java.Util.Zip;
using Android.Content;
using Java.Nio.Channels;
using Android.Webkit;
using Android.OS;
using Android.Widget;
using Android.App;
using System.Text.RegularExpressions;
using RALROZA.Utility;
using RALROZA.Utility.Enums;
using RALROZA.Common;
using RALROZA.Controllers;
using RALROZA.Controllers.Interfaces;
using Android.Print;
using RALROZA.AndroidReader.Src.Utils;
using RALROZA.AndroidReader.Activities;
using RALROZA.Model.Interfaces.MetaContent;
using RALROZA.Model.Interfaces.Content;
using AndroidX.Core.Content;
using RALROZA.Presenters.Default;
using RALROZA.Controllers.Routing;
using Newtonsoft.Json;
using RALROZA.Communication;
using RALROZA.AndroidReader.Services;
using Newtonsoft.Json.Serialization;
using Plugin.SecureStorage;
using static Localization.CommonInterface;

namespace RALROZA.AndroidReader
{
    /// <summary>
    /// Android Platform CK interface.
    /// </summary>
    /// <seealso cref="RALROZA.Interfaces.ICK" />
    public class CK : ICK
    {
        /// <summary>
        /// Gets or sets the entropy (optional, not supposed to be used when using any kind of hardware key storage).
        /// </summary>
        /// <value>The entropy.</value>
        public byte[] Entropy
        {
            get; set;
        }

        /// <summary>
        /// Blocks on GetStringAsync; that method contains no await, so it runs to completion before
        /// returning, and Result does not wait on any other thread.
        /// </summary>
        public string GetPlatformString(String path = "")
        {
            return GetStringAsync().Result;
        }
        
        /// <summary>
        /// Returns a key string that lives in secure storage. On the first call it stores 16 random
        /// bytes as hex under "key_policy". Later calls, including calls on new CK instances, read
        /// back that same stored value. Any storage exception yields null.
        /// </summary>
        private async Task<String> GetStringAsync()
        {
            string keyPolicy;
            try
            {
                // The value is generated only when none is stored yet, so an existing key is never
                // replaced.
                if (Plugin.SecureStorage.CrossSecureStorage.Current.GetValue("key_policy") == null)
                {
                    Plugin.SecureStorage.CrossSecureStorage.Current.SetValue("key_policy",
                        ToHex(RandomNumberGenerator.GetBytes(16)));
                }
                // Reads the value back rather than reusing the generated string, so the returned
                // value is whatever storage actually holds.
                keyPolicy = Plugin.SecureStorage.CrossSecureStorage.Current.GetValue("key_policy");
            }
            catch (Exception)
            {
                keyPolicy = null;
            }
            
            return keyPolicy;
        }

        /// <summary>
        /// Formats bytes as a lowercase hexadecimal string.
        /// </summary>
        /// <param name="data">The bytes.</param>
        /// <returns>Hexadecimal string</returns>
        private string ToHex(byte[] data)
        {
            // Each byte becomes exactly two lowercase digits ("x2"): 10 gives "0a" and 255 gives
            // "ff". The 16-byte key therefore becomes 32 characters, and an empty array gives an
            // empty string.
            StringBuilder builder = new StringBuilder();

            for (int i = 0; i < data.Length; i++)
            {
                builder.Append(data[i].ToString("x2"));
            }

            return builder.ToString();
        }
    }

    /// <summary>
    /// Android Platform file manager.
    /// </summary>
    /// <seealso cref="RALROZA.Interfaces.IFileManager" />
    
    public class FileManager : IFileManager
    {
        /// <summary>
        /// The root path
        /// </summary>
        private readonly string _rootPath;

        private readonly string _IebKey;

        /// <summary>
        /// Initializes a new instance of the <see cref="FileManager" /> class.
        /// </summary>
        /// <param name="rootPath">The root path.</param>
        public FileManager(string rootPath, string IebKey)
        {
            // Every path this manager builds or checks is combined under this root.
            _rootPath = rootPath;
            _IebKey = IebKey;
        }

        /// <summary>
        /// Confirms the path.
        /// </summary>
        /// <param name="parts">The parts.</param>
        /// <returns></returns>
        public bool ConfirmPath(params string[] parts)
        {
            // A null or empty part list cannot name a file, so it reports false without touching
            // the disk.
            if (parts == null || parts.Count() == 0)
            {
                return false;
            }

            // The parts are joined in order, so {"books","a.db"} checks root/books/a.db;
            // File.Exists is false for a directory, so only files confirm.
            return File.Exists(Path.Combine(_rootPath, Path.Combine(parts)));
        }

        /// <summary>
        /// Copies to path.
        /// </summary>
        /// <param name="originalPath">The original path.</param>
        /// <param name="parts">The parts.</param>
        public String CopyToPath(string originalPath, params string[] parts)
        {
            // CreatePath makes the destination folders first, so the copy cannot fail for a
            // missing parent directory; the true argument overwrites an existing file.
            string destPath = CreatePath(parts);
            File.Copy(originalPath, destPath, true);
            return destPath;
        }

        /// <summary>
        /// Creates the path.
        /// </summary>
        /// <param name="parts">The parts.</param>
        /// <returns></returns>
        public string CreatePath(params string[] parts)
        {
            // With no parts the root itself is returned, unlike NewContentStorage, which returns
            // null in that case.
            if (parts == null || parts.Count() == 0)
            {
                return _rootPath;
            }

            string root = _rootPath;

            // Every part except the last is a folder, created if absent; the last part is only
            // appended as a file name. For example, {"a","b","c.db"} creates root/a and root/a/b
            // and returns root/a/b/c.db, while the single part {"c.db"} creates nothing and
            // returns root/c.db.
            foreach (string folder in parts.Take(parts.Count() - 1))
            {
                root = Path.Combine(root, folder);
                if (!Directory.Exists(root))
                {
                    Directory.CreateDirectory(root);
                }
            }

            return Path.Combine(root, parts.Last());
        }

        public RALROZA.Model.Interfaces.ComPipeline.IComPipeLine NewContentStorage(string newKey, params string[] parts)
        {
            // Without parts there is no file to open, so no storage is created and null is
            // returned.
            if (parts == null || !parts.Any())
            {
                return null;
            }

            // CreatePath makes the parent folders, and the storage file at the last part is opened
            // with the given key and the shared logger.
            return RALROZA.Model.sqlitenet.ComPipeline.ComPipeline.MakeComPipeline(CreatePath(parts), newKey, RALROZA.Interfaces.Service.Log);
        }

        public RALROZA.Model.Interfaces.ComPipeline.IComPipeLine NewContentStorage(string newKey, string pathToFile)
        {
            // The path is used as given, so its directory must already exist; no folders are
            // created here.
            return RALROZA.Model.sqlitenet.ComPipeline.ComPipeline.MakeComPipeline(pathToFile, newKey, RALROZA.Interfaces.Service.Log);
        }
    }


    /// <summary>
    /// Android Factory
    /// </summary>
    /// <seealso cref="RALROZA.Controllers.Interfaces.IPlatformFactory" />
    public class AndroidFactory : IPlatformFactory
    {
        /// <summary>
        /// The three views are injected once and shared by every media handler and socket connector
        /// this factory creates.
        /// </summary>
        private WebAbstractionLayer WebView;
        private WebAbstractionLayer MediaWebView;
        private VideoView MediaVideo;
        /// <summary>
        /// Initializes a new instance of the <see cref="AndroidFactory"/> class.
        /// </summary>
        public AndroidFactory(WebAbstractionLayer webAbstractionLayer, WebAbstractionLayer mediaWebAbstractionLayer, VideoView vidMedia)
        {
            this.WebView = webAbstractionLayer;
            this.MediaWebView = mediaWebAbstractionLayer;
            this.MediaVideo = vidMedia;
        }

        /// <summary>
        /// Creates the file manager.
        /// </summary>
        /// <param name="rootPath">The root path.</param>
        /// <returns></returns>
        public IFileManager CreateFileManager(string rootPath)
        {
            // The file manager is created with an empty second argument.
            return new FileManager(rootPath, "");
        }

        /// <summary>
        /// Creates the native purchase manager.
        /// </summary>
        /// <returns></returns>
        public RALROZA.IAP.Interfaces.IPurchaseManagementHandler CreatePurchaseManagementHandler(bool isIAPEnabled, PurchasePresenter presenter, System.Guid defaultPublisher, string cultureCode)
        {
            return null;
        }

        /// <summary>
        /// Creates the socket connector.
        /// </summary>
        /// <returns></returns>
        public ISocketConnector CreateSocketConnector()
        {
            // Reads the serializer from ReaderApplication.Current.Router, so the router must be
            // set up before a socket connector is requested.
            return new global::Controllers.Utilities.WALSocketConnector(WebView, ReaderApplication.Current.Router.Serializer);
        }

        /// <summary>
        /// Creates the CK interface.
        /// </summary>
        /// <returns></returns>
        public ICK CreateCK()
        {
            // A new CK is built on each call, but its key lives in secure storage, so every
            // instance returns the same value.
            return new CK();
        }

        /// <summary>
        /// Creates the native media handler.
        /// </summary>
        /// <returns></returns>
        public RALROZA.Views.Interfaces.INativeMediaHandler CreateNativeMediaHandler()
        {
            // With no linking arguments the web client's external-link, NAV payload and vuforia
            // branches cannot fire. NAV and RES links are still consumed without action, and other
            // links load in place.
            return new NativeMediaHandler(MediaWebView, WebView, MediaVideo);
        }

        /// <summary>
        /// Creates the native print handler.
        /// </summary>
        /// <returns></returns>
        public RALROZA.Views.Interfaces.INativePrintHandler CreateNativePrintHandler()
        {
            return null;
        }
        /// <summary>
        /// Creates the shutdown handler.
        /// </summary>
        /// <returns></returns>
        public RALROZA.Views.Interfaces.IShutdownHandler CreateShutdownHandler(string dataRedirectUrl)
        {
            // The redirect URL is kept and opened only when ExecuteShutdown runs.
            return new NativeShutdownHandler(dataRedirectUrl);

        }

        /// <summary>
        /// Creates the native sso handler.
        /// </summary>
        /// <returns></returns>
        public RALROZA.Views.Interfaces.INativeSsoHandler CreateNativeSsoHandler(string microsoftClientId)
        {
            // The client id is set through the initializer right after construction, before the
            // handler is returned.
            return new NativeSsoHandler()
            {
                ClientId = microsoftClientId
            };
        }

        public RALROZA.Views.Interfaces.INativeOptionsHandler CreateNativeOptionsHandler()
        {
            // Not implemented for Android Platform
            throw new NotSupportedException();
        }

        public string TriggerNativeFileSelector(string title, string defaultExtension, string filter)
        {
            // Not implemented for Android Platform
            throw new NotSupportedException();
        }

        public RALROZA.Views.Interfaces.INativeSsoHandler CreateNativeSsoHandler()
        {
            // Not implemented for Android Platform
            throw new NotSupportedException();
        }

        public RALROZA.Views.Interfaces.INativeMediaHandler CreateNativeMediaHandler(IProgress<ExternalLinkingPayload> externalLinkProg, ExternalLinkingPayload flatPayload, string prefixUrl, Regex vuforia, Regex extLink)
        {
            // This overload passes the link-routing arguments on, so each web client this handler
            // installs can report parsed links through externalLinkProg.
            return new NativeMediaHandler(MediaWebView, WebView, MediaVideo, externalLinkProg, flatPayload, prefixUrl, vuforia, extLink);
        }

        /// <summary>
        /// Creates the native purchase handler.
        /// </summary>
        /// <returns></returns>
        public global::Interfaces.Views.INativePurchaseHandler CreateNativePurchaseHandler(PurchasePresenter presenter, System.Guid defaultPublisher, string cultureCode, string storeRoot, Marketplace market, RALROZA.Controllers.Routing.Socket storeMessageSocket, ISyncManager syncManager)
        {
            // Builds the purchase handler from the presenter, default publisher, culture, store
            // root and marketplace.
            return new StripePurchaseHandler(presenter, defaultPublisher, cultureCode, storeRoot, market);
        }
    }

    /// <summary>
    /// Native Media Handler
    /// </summary>
    /// <seealso cref="RALROZA.Views.Interfaces.INativeMediaHandler" />
    public class NativeMediaHandler : RALROZA.Views.Interfaces.INativeMediaHandler
    {
        /// <summary>
        /// Gets or sets the web view (android platform specific)
        /// </summary>
        /// <value>The web view.</value>
        private readonly RALROZA.Interfaces.IWebAbstractionLayer webMedia;
        private readonly RALROZA.Interfaces.IWebAbstractionLayer webMain;
        private VideoView mediaVideo;
        private NativeMediaHandler parentHandler;
        /// <summary>
        /// The progress sink that receives the parsed link payloads reported by the web client.
        /// </summary>
        private IProgress<ExternalLinkingPayload> externalLinkProg;
        /// <summary>
        /// A single payload object whose dictionary is updated in place for each NAV link, so
        /// successive links overwrite earlier values.
        /// </summary>
        private ExternalLinkingPayload flatPayload;
        private string prefixUrl;
        private Regex vuforia;
        private Regex extLink;

        /// <summary>
        /// Override for the shouldOverrideUrlLoading...
        /// that way we can see which links are requested and redirect them
        /// appropriately.
        /// </summary>
        private class OverriddenWebClient : WebViewClient
        {
            /// <summary>
            /// Copies of the owning handler's link-routing state, taken when the client is
            /// installed in OpenUrl or OpenDoc.
            /// </summary>
            private IProgress<ExternalLinkingPayload> externalLinkProg;
            private ExternalLinkingPayload flatPayload;
            private NativeMediaHandler parentHandler;
            private string prefixUrl;
            private Regex vuforia;
            private Regex extLink;

            /// <summary>
            /// Every argument but the parent is optional; a null regex or prefix disables the
            /// branch that uses it.
            /// </summary>
            public OverriddenWebClient(NativeMediaHandler parentHandler, IProgress<ExternalLinkingPayload> externalLinkProg = null, ExternalLinkingPayload flatPayload = null, string prefixUrl = null, Regex vuforia = null, Regex extLink = null)
            {
                this.externalLinkProg = externalLinkProg;
                this.flatPayload = flatPayload;
                this.parentHandler = parentHandler;
                this.prefixUrl = prefixUrl;
                this.vuforia = vuforia;
                this.extLink = extLink;
            }

            /// <summary>
            /// Overrides the URL loading.
            /// </summary>
            /// <param name="view">The view.</param>
            /// <param name="request">The request.</param>
            /// <returns></returns>
            public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
            {
                // Returning true cancels the WebView's own navigation. Every handled URL is
                // therefore either routed elsewhere or reloaded explicitly by LoadUrl at the end.
                if (request.Url != null)
                {
                    string uri = request.Url.ToString();
                    int lastIndex = uri.LastIndexOf('/');
                    string lastSegment = uri;
                    if (lastIndex != -1)
                    {
                        lastSegment = lastSegment.Substring(lastIndex + 1);
                    }
                    // The check is case-insensitive on the URL's ending. After the viewer intent
                    // starts, execution still continues to the checks below, and a missing viewer
                    // app is silently ignored.
                    if (request.Url.ToString().ToLower().EndsWith("pdf"))
                    {
                        Intent pdfIntent = new Intent(Intent.ActionView);
                        pdfIntent.SetDataAndType(request.Url, "application/pdf");
                        try
                        {
                            view.Context.StartActivity(pdfIntent);
                        }
                        catch (ActivityNotFoundException)
                        {
                        }
                    }
                    // External-link matches are checked before the NAV/RES and vuforia routes, so
                    // a URL matching several patterns takes this branch.
                    if ((extLink != null && extLink.Match(uri).Success) || (prefixUrl != null && uri.StartsWith(prefixUrl)))
                    {
                        uri = uri.Replace(prefixUrl, "prolibro-prolibro://");
                        // Switching to the MAIN view before reporting puts the main panel in front
                        // when the payload is handled.
                        MainActivity.Instance.HandleControls(MainActivity.ViewMode.MAIN);
                        externalLinkProg.Report(ExternalLinkingPayload.ExternalLinkingPayloadWithParse(uri, prefixUrl));
                        return true;
                    }
                    else if (lastSegment.StartsWith("NAV", StringComparison.OrdinalIgnoreCase)
                        || lastSegment.StartsWith("RES", StringComparison.OrdinalIgnoreCase))
                    {
                        // Splits only at the first '?', so "NAV?12,Title" gives "NAV" and
                        // "12,Title", and any later '?' stays inside the arguments.
                        string[] query = lastSegment.Split(new char[] { '?' }, 2);
                        // RES links, and NAV links without a query or payload, reach the return
                        // below and are swallowed with no navigation.
                        if (lastSegment.StartsWith("NAV", StringComparison.OrdinalIgnoreCase) && flatPayload != null && query.Length > 1)
                        {
                            string[] args = query[1].Split(',');
                            int intResult;
                            // A positive integer is read as a publisher id. A 13-digit ISBN such
                            // as 9780000000000 exceeds Int32.MaxValue (2147483647), so TryParse
                            // fails and it takes the ISBN branch, as do "0" and other non-numeric
                            // values.
                            if (Int32.TryParse(args[0], out intResult) && intResult > 0)
                            {
                                flatPayload.PayloadDict[ExternalLinkingSection.PUBLISHER] = args[0];
                            }
                            else
                            {
                                if (!args[0].StartsWith("#"))
                                {
                                    flatPayload.PayloadDict[ExternalLinkingSection.ISBN] = args[0];
                                }
                                else
                                {
                                    // A leading '#' marks an in-book anchor; publisher "-1" and
                                    // the anchor as title are stored, and a second argument then
                                    // overwrites that title.
                                    flatPayload.PayloadDict[ExternalLinkingSection.PUBLISHER] = "-1";
                                    flatPayload.PayloadDict[ExternalLinkingSection.TITLE] = args[0];
                                }
                            }
                            if (args.Length > 1)
                            {
                                flatPayload.PayloadDict[ExternalLinkingSection.TITLE] = args[1];
                            }
                            // The type is set to "nav" on every NAV report, whichever of the
                            // branches above filled the rest.
                            flatPayload.PayloadDict[ExternalLinkingSection.NAVTYPE] = "nav";
                            MainActivity.Instance.HandleControls(MainActivity.ViewMode.MAIN);
                            externalLinkProg.Report(flatPayload);
                        }
                        return true;
                    }
                    else if (vuforia!=null && vuforia.Match(uri).Success)
                    {
                        // Links matching the vuforia pattern go to the parent handler instead of
                        // loading in the web view.
                        parentHandler.OpenVuforiaLink(uri);
                        return true;
                    }
                }

                // All regular links
                view.LoadUrl(request.Url.ToString());
                // Regular links are loaded explicitly into the same view, since returning true
                // suppressed the default load.
                return true;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NativeMediaHandler" /> class.
        /// </summary>
        /// <param name="mediaPanel">The media panel.</param>
        public NativeMediaHandler(RALROZA.Interfaces.IWebAbstractionLayer mediaPanel, 
            RALROZA.Interfaces.IWebAbstractionLayer mainPanel, VideoView medVideo, 
            IProgress<ExternalLinkingPayload> externalLinkProg = null, ExternalLinkingPayload flatPayload = null, string prefixUrl = null,
            Regex vuforia = null, Regex extLink = null)
        {
            // The media panel receives content; the main panel is only checked to exist before any
            // load.
            this.webMedia = mediaPanel;
            this.webMain = mainPanel;
            this.mediaVideo = medVideo;
            this.externalLinkProg = externalLinkProg;
            this.flatPayload = flatPayload;
            this.prefixUrl = prefixUrl;
            this.vuforia = vuforia;
            this.extLink = extLink;
        }

        /// <summary>
        /// Opens the URL.
        /// </summary>
        /// <param name="url">The URL.</param>
        public void OpenUrl(string url)
        {
            // The WebView work is handed to UISynchronizer.RunSync, because WebView settings and
            // loads belong on the UI thread.
            UISynchronizer.RunSync(() =>
            {
                WebView webView1 = this.webMedia.GetViewElement() as WebView;
                WebView webView2 = this.webMain.GetViewElement() as WebView;
                // Both panels must resolve to Android WebViews; otherwise the call does nothing.
                if (webView1 == null || webView2 == null)
                {
                    return;
                }
                webView1.Settings.AllowContentAccess = true;
                webView1.Settings.AllowFileAccess = true;
                webView1.Settings.AllowUniversalAccessFromFileURLs = true;
                webView1.Settings.JavaScriptEnabled = true;
                webView1.Settings.DomStorageEnabled = true;
                // Lets pages from the embedded content load both http and https resources,
                // alongside file, content and JavaScript access.
                webView1.Settings.MixedContentMode = MixedContentHandling.AlwaysAllow;
                // A fresh client is installed on each open so that link routing uses this
                // handler's current arguments.
                OverriddenWebClient wClient = new OverriddenWebClient(this, externalLinkProg, flatPayload, prefixUrl, vuforia, extLink);
                webView1.SetWebViewClient(wClient);
                // Switches the activity to the WEB view before loading, so the media panel is
                // shown while the page loads.
                MainActivity.Instance.HandleControls(MainActivity.ViewMode.WEB);
                webView1.LoadUrl(url);
            });
        }

        /// <summary>
        /// Opens the content of the document.
        /// </summary>
        /// <param name="pageContent">Content of the page.</param>
        /// <param name="title">The title.</param>
        /// <param name="type">The type.</param>
        public bool OpenDoc(string pageContent, string title, ResourceType type, bool silent = false)
        {
            //For some reason the resources open with the native app
            if (type == ResourceType.APPLICATION_DOC
                    || type == ResourceType.TEXT_PDF
                    || type == ResourceType.VIDEO_MP4
                    || type == ResourceType.AUDIO_MP3)
            {
                // Returns false for these types so the caller can use OpenDocOffline, which writes
                // them to files for native apps or the video view.
                return false;
            }
            UISynchronizer.RunSync(() =>
            {
                WebView webView1 = this.webMedia.GetViewElement() as WebView;
                WebView webView2 = this.webMain.GetViewElement() as WebView;
                if (webView1 == null || webView2 == null)
                {
                    return;
                }
                webView1.Settings.AllowContentAccess = true;
                webView1.Settings.AllowFileAccess = true;
                webView1.Settings.AllowUniversalAccessFromFileURLs = true;
                webView1.Settings.JavaScriptEnabled = true;
                webView1.Settings.DomStorageEnabled = true;
                webView1.Settings.MixedContentMode = MixedContentHandling.AlwaysAllow;
                // Lets audio and video in the HTML start without a tap.
                webView1.Settings.MediaPlaybackRequiresUserGesture = false;
                OverriddenWebClient wClient = new OverriddenWebClient(this, externalLinkProg, flatPayload, prefixUrl, vuforia, extLink);
                webView1.SetWebViewClient(wClient);
                // Silent loads, such as the SetDefault placeholder, fill the panel without
                // switching the visible view mode.
                if (!silent)
                {
                    MainActivity.Instance.HandleControls(MainActivity.ViewMode.WEB);
                }
                // The HTML is loaded from a string under a fixed https base, which gives relative
                // links and scripts an origin; the title argument is not part of this load.
                webView1.LoadDataWithBaseURL("https://www.reader.example", pageContent, "text/html", "UTF-8", null);
            });
            // Returns true for every type not rejected above, including when the inner check finds
            // no WebView and nothing loads.
            return true;
        }

        /// <summary>
        ///     Sets the the default content page.
        ///     Page is delivered raw, with a [base64 raw png stream]
        /// </summary>
        /// <param name="lang">The lang.</param>
        /// <returns></returns>
        public void SetDefault(Languages lang)
        {
            WebInterpreter.FileDispatcher dispatcher = new WebInterpreter.FileDispatcher();
            // The English image is the default; only Language_FRA swaps in the French one, so any
            // other language shows English.
            string base64 = Convert.ToBase64String(dispatcher.GetBytes("build/Media_default_en.png"));
            if (lang == Languages.Language_FRA)
            {
                base64 = Convert.ToBase64String(dispatcher.GetBytes("build/Media_default_fr.png"));
            }
            // The PNG is embedded as a data URI and stretched to full width with a 600 by 500
            // minimum. RENDERED_ABOUT is not a rejected type, so OpenDoc renders it silently.
            this.OpenDoc("<style>img{width:100%;height:auto;min-width:600px;min-height:500px;}</style>" +
                "<img src=\"data:image/png;base64," + base64 + "\" alt=\"Default\"/>", "Default",
                ResourceType.RENDERED_ABOUT, true);
        }

        /// <summary>
        /// Allows the OslOpener To open the proper resource execution content in native app.
        /// </summary>
        /// <param name="resource">The resource.</param>
        public void OpenArgumentResource(IResource resource, IResourceMeta meta, String query)
        {
            // The resource bytes are read as UTF-8 HTML.
            string resourceHTML = System.Text.Encoding.UTF8.GetString(resource.Value);

            //First. render up the OslOpener.html file and update it appropriately.
            string indexHTML = $"<!DOCTYPE html>{resourceHTML.Replace("<head>", "<head><title>" + System.Net.WebUtility.HtmlEncode(meta.Title) + "</title>"
                + "<script> var readerArgumentString=" + JsonConvert.ToString(query, '\'', StringEscapeHandling.EscapeHtml) + ";</script>")}";
            OpenDoc(indexHTML, meta.Id.ToString() + ".html", ResourceType.RENDERED_OSL);
        }

        /// <summary>
        /// Opens the vuforia link.
        /// </summary>
        /// <param name="dataStringData">The data string data.</param>
        public void OpenVuforiaLink(string dataStringData)
        {
        }

        /// <summary>
        /// Opens the document offline.
        /// </summary>
        /// <param name="resource">The resource.</param>
        /// <param name="meta">The meta.</param>
        public void OpenDocOffline(IResource resource, IResourceMeta meta)
        {
            // Each of these characters is replaced by '_' in the generated file name.
            string ReservedChars = @"|\?*<"":>+[]/'";

            WebView webView1 = this.webMedia.GetViewElement() as WebView;
            WebView webView2 = this.webMain.GetViewElement() as WebView;
            // The panel check runs on the calling thread, before the UI work is queued.
            if (webView1 == null || webView2 == null)
            {
                return;
            }

            UISynchronizer.RunSync(() =>
            {
                // PDFs and DOCs are saved and offered to other apps; MP4 and MP3 play in the video
                // view after switching to VIDEO mode; any other type does nothing.
                if (meta.Type == ResourceType.TEXT_PDF || meta.Type == ResourceType.APPLICATION_DOC)
                {
                    HandleDocument(resource.Value, meta.Type, meta.Title, ReservedChars);

                }
                else if (meta.Type == ResourceType.VIDEO_MP4 || meta.Type == ResourceType.AUDIO_MP3)
                {
                    MainActivity.Instance.HandleControls(MainActivity.ViewMode.VIDEO);
                    HandleAudioVisual(resource.Value, meta.Type, meta.Title, ReservedChars);
                }
            });

        }

        /// <summary>
        /// Opens the document offline.
        /// </summary>
        /// <param name="resource">The resource.</param>
        /// <param name="type">The type.</param>
        /// <param name="title">The title.</param>
        public void OpenDocOffline(byte[] resource, ResourceType type, string title)
        {
            // This overload takes raw bytes, type and title instead of a resource and its
            // metadata, and otherwise follows the same steps.
            string ReservedChars = @"|\?*<"":>+[]/'";

            WebView webView1 = this.webMedia.GetViewElement() as WebView;
            WebView webView2 = this.webMain.GetViewElement() as WebView;
            if (webView1 == null || webView2 == null)
            {
                return;
            }

            UISynchronizer.RunSync(() =>
            {
                if (type == ResourceType.TEXT_PDF || type == ResourceType.APPLICATION_DOC)
                {
                    HandleDocument(resource, type, title, ReservedChars);

                }
                else if (type == ResourceType.VIDEO_MP4 || type == ResourceType.AUDIO_MP3)
                {
                    MainActivity.Instance.HandleControls(MainActivity.ViewMode.VIDEO);
                    HandleAudioVisual(resource, type, title, ReservedChars);
                }
            });
        }

        /// <summary>
        /// Handles the document.
        /// </summary>
        /// <param name="resource">The resource.</param>
        /// <param name="type">The type.</param>
        /// <param name="title">The title.</param>
        private void HandleDocument(byte[] resource, ResourceType type, string title, string ReservedChars)
        {
            // Files go into a MediaFiles folder under the app's external files directory, created
            // on first use.
            string filePath = Path.Combine(MainActivity.Instance.GetExternalFilesDir(null).AbsolutePath, "MediaFiles");
            if (!Directory.Exists(filePath))
            {
                Directory.CreateDirectory(filePath);
            }
            
            string fileName = title;
            // Only TEXT_PDF maps to pdf and application/pdf; every other type handled here is
            // written as doc with the Word MIME type.
            string ext = type == ResourceType.TEXT_PDF ? "pdf" : "doc";
            string mime = type == ResourceType.TEXT_PDF ? "application/pdf" : "application/msword";
            fileName += $".{ext}";
            // Sanitizing runs after the extension is added, and '.' is not reserved, so "A/B:
            // Notes" becomes "A_B_ Notes.pdf".
            foreach (char c in ReservedChars)
            {
                fileName = fileName.Replace(c, '_');
            }
               
            // An existing file of the same name is overwritten.
            File.WriteAllBytes(Path.Combine(filePath, fileName), resource);

            new AlertDialog.Builder(MainActivity.Instance)
                .SetTitle(Localization.MediaView.LABEL_VIEWSHARE_TITLE)
                .SetItems(new[] { Localization.MediaView.LABEL_VIEW_RESOURCE, Localization.MediaView.LABEL_SHARE_RESOURCE }, (sender, args) =>
                {        
                    // Item 1 is Share and item 0 is View, in the order passed to SetItems.
                    if (args.Which == 1)
                    {
                        Intent sendIntent = new Intent(Intent.ActionSend);
                        // The file is exposed through the activity's FileProvider authority, and
                        // the read grant below lets the receiving app open it.
                        Android.Net.Uri shareUri = FileProvider.GetUriForFile(MainActivity.Instance, MainActivity.fileProvider, new Java.IO.File(Path.Combine(filePath, fileName)));
                        sendIntent.SetType(mime);
                        sendIntent.PutExtra(Intent.ExtraSubject, title);
                        sendIntent.PutExtra(Intent.ExtraText, title);
                        sendIntent.PutExtra(Intent.ExtraStream, shareUri);
                        sendIntent.AddFlags(ActivityFlags.GrantReadUriPermission);
                        MainActivity.Instance.StartActivity(sendIntent);
                    }
                    else
                    {
                        try
                        {
                            Java.IO.File file = new Java.IO.File(Path.Combine(filePath, fileName));
                            file.SetReadable(true);
                            Android.Net.Uri uri = FileProvider.GetUriForFile(MainActivity.Instance, MainActivity.fileProvider, file);
                            Intent intent = new Intent(Intent.ActionView);
                            intent.SetDataAndType(uri, mime);

                            // SetFlags replaces any existing flags with NoHistory, so it must come
                            // before the AddFlags calls or it would erase them.
                            intent.SetFlags(ActivityFlags.NoHistory);
                            intent.AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearWhenTaskReset);
                            intent.AddFlags(ActivityFlags.GrantReadUriPermission);

                            // A chooser is shown so the user picks which app opens the document; a
                            // failure here is only written to the console.
                            MainActivity.Instance.StartActivity(Intent.CreateChooser(intent, Localization.MediaView.LABEL_CHOOSE_APP + ":"));

                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                        }

                    }
                })
                .SetNeutralButton(Localization.Application.ALERT_DISCARD, (sender, args) =>
                {
                    // Discard only closes the dialog; the saved file stays on disk.
                    return;
                })
                .Create()
                .Show();
        }

        private void HandleAudioVisual(byte[] resource, ResourceType type, string title, string ReservedChars)
        {
            // Media is written to the temp directory, not the MediaFiles folder.
            string filePath = Path.GetTempPath();
            string fileName = title;
            foreach (char c in ReservedChars)
            {
                fileName = fileName.Replace(c, '_');
            }
            // The extension is the enum member name, so VIDEO_MP4 turns a title "Lecture" into
            // "Lecture.VIDEO_MP4".
            string ext = Enum.GetName(typeof(ResourceType), type);

            // The suffix test uses the original title, before sanitizing, so a title that already
            // ends with the extension is not given it twice.
            if (!title.EndsWith($".{ext}"))
            {
                fileName += $".{ext}";
            }

            File.WriteAllBytes(Path.Combine(filePath, fileName), resource);
            mediaVideo.SetVideoPath(string.Format("file://{0}", Path.Combine(filePath, Android.Net.Uri.Encode(fileName))));
            // Keeps the screen on during playback.
            mediaVideo.KeepScreenOn = true;
            mediaVideo.Start();
        }
    }

    /// <summary>
    /// Native Shutdown Handler
    /// </summary>
    /// <seealso cref="RALROZA.Views.Interfaces.IShutdownHandler" />
    public class NativeShutdownHandler : RALROZA.Views.Interfaces.IShutdownHandler
    {
        /// <summary>
        /// The redirect URL is opened when shutdown runs.
        /// </summary>
        private readonly string currentDownloadPath;

        public NativeShutdownHandler(string dataRedirect)
        {
            this.currentDownloadPath = dataRedirect;
        }

        /// <summary>
        /// Executes the shutdown.
        /// </summary>
        public void ExecuteShutdown()
        {
            // Tries the redirect URL first; if starting that activity throws, it falls back to the
            // app's store listing built from the package name.
            try
            {
                MainActivity.Instance.StartActivity(new Intent(Intent.ActionView,
                    Android.Net.Uri.Parse(this.currentDownloadPath)));
            }
            catch (Exception)
            {
                try
                {
                    MainActivity.Instance.StartActivity(new Intent(Intent.ActionView,
                        Android.Net.Uri.Parse(
                            "http://play.google.com/store/apps/details?id=" + MainActivity.Instance.PackageName)));
                }
                catch (Exception e2)
                {
                    // If both activities fail, the error is only logged.
                    RALROZA.Interfaces.Service.Log.Error(e2);
                }
            }
            // The activity finishes whether or not either launch succeeded.
            MainActivity.Instance.Finish();

        }
    }
}
