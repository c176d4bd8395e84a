/*
 * Serves book resources to the reader view and opens them through platform media handlers.
 * Initialize builds a ResourcePresenter over the optional Book and, only when a user is signed in,
 * a configuration. Routes that need a book check Book themselves. GetResource returns raw resource
 * bytes with metadata; for XHTML with arguments, it first rewrites the markup to inject the
 * argument string and a redirect-catching script. NativeResourceRequest either opens a raw URL or
 * opens a stored resource by id. GetResourceBytes resolves a resource from an underscore-separated
 * URL by rebuilding the configuration, book and presenter itself.
 */
using System;
using System.Text;
using RALROZA.Common;
using RALROZA.Controllers.DTO.Resource;
using RALROZA.Controllers.Interfaces;
using RALROZA.Controllers.Requests;
using RALROZA.Controllers.Routing;
using static RALROZA.Interfaces.Service;
using RALROZA.Presenters.Default;
using RALROZA.Utility;
using RALROZA.Utility.Enums;
using System.Text.RegularExpressions;
using System.Linq;
using System.Web;
using RALROZA.Model.Interfaces.Content;
using RALROZA.Model.Interfaces.MetaContent;
using RALROZA.Model.Interfaces.Configuration;


namespace RALROZA.Controllers.ViewHandlers
{
    public class ResourceHandler : OptionalBookRouteHandler
    {
        private ResourcePresenter Presenter;
        /// <summary>
        /// Null when no user is signed in; NativeResourceRequest then keeps the default media
        /// handler, which has no external-link reporting.
        /// </summary>
        private IConfiguration? Configuration;

        public override void Initialize(IRequest request)
        {
            base.Initialize(request);
            Presenter = new ResourcePresenter(Book);
            if(AuthorizedSession?.User != null)
            {
                Configuration = ReaderApplication.Current.CommonFactory.CreateConfiguration(AuthorizedSession.User);
            }
        }

        [ViewRoute("resource/getBookAssets", AuthorizationLevel.None, AuthorizationLevel.None)]
        public Response GetBookAssets(Request<GetBookAssets> request)
        {
            // Book may be null because the base is OptionalBookRouteHandler. That case returns an
            // error response instead of throwing.
            if (Book == null)
            {
                var exception = new Exception("The book was null. Cannot get resources!");
                Log.Error(exception);
                return request.ErrorResponse(exception);
            }

            return request.Response(new GetBookAssetsR()
            {
                Stylesheet = Presenter.GetStylesheet(),
                Javascript = Presenter.GetJavascript(),
            });
        }

        [ViewRoute("resource/getResource", AuthorizationLevel.None, AuthorizationLevel.None)]
        public Response GetResource(Request<GetResource> request)
        {
            var payload = request.Data;
            var response = new GetResourceR();
            try
            {
                if (Book == null)
                {
                    // Thrown inside the try so it is logged and turned into the generic error
                    // response below.
                    throw new Exception("Resource request made to an ID without a book!");
                }
                var resource = Presenter.GetResource(payload.Id);
                var meta = Presenter.GetMetaResource(payload.Id);

                response.ExternallyHandled = false;
                // RawResource starts as the stored bytes and is replaced only when the XHTML
                // rewrite runs.
                response.RawResource = resource.Value;
                response.ResourceType = meta.Type;
                // Args are echoed and applied only when non-blank; blank args leave the resource
                // untouched.
                if (!String.IsNullOrWhiteSpace(payload.Args))
                {
                    response.Args = payload.Args;
                    if (meta.Type == ResourceType.Xhtml)
                    {
                        // Replace acts on every exact "<head>" occurrence, adding a script that
                        // sets readerArgumentString. A head tag with attributes does not match and
                        // gets no script. JavaScriptStringEncode escapes the args so they stay
                        // inside the single-quoted literal.
                        var xhtmlString = (Encoding.UTF8.GetString(resource.Value)).Replace("<head>", "<head><script> var readerArgumentString='" + HttpUtility.JavaScriptStringEncode(payload.Args) + "';</script>");

                        // Find the last occurrence of the target string
                        var targetString = "setHotspot();\r\n        reset();";
                        // The search needs the exact text, including its CRLF and eight-space
                        // indent. If it is absent, lastIndex is -1 and no catchRedirect() call is
                        // inserted.
                        int lastIndex = xhtmlString.LastIndexOf(targetString);

                        // Calculate the insertion position (immediately after the target string)
                        string javascript = "        catchRedirect();";
                        if (lastIndex >= 0)
                            xhtmlString = xhtmlString.Insert(lastIndex + targetString.Length, "\n" + javascript);

                        // Inserts messaging to parent function in taphandler to catch redirect messages
                        javascript = "function catchRedirect() {\r\n                                            console.log(\"called catchRedirect()\");\r\n                                            var link = \"\";\r\n                                            var elements = document.querySelectorAll('#link');\r\n                                            if (elements.length > 1) {\r\n                                                for (let i = 1; i < elements.length; i++) {\r\n                                                          link = elements[i];\r\n                                                          link.addEventListener(\"click\", function(event) {\r\n                                                          event.preventDefault();\r\n                                                          var href = this.getAttributeNS(\"http://www.w3.org/1999/xlink\", \"href\");\r\n                                                          console.log(\"calling window.postMessage from click\");\r\n                                                          window.postMessage({ type: \"redirect\", url: href }, \"*\");\r\n                                                      });\r\n                                                 }\r\n                                            }\r\n                                            \r\n                                            window.addEventListener(\"message\", function(event) {\r\n                                            if (event.data.type === \"redirect\") {\r\n                                                var redirectUrl = event.data.url;\r\n                                                console.log(\"Received redirect event:\", event.data.url);\r\n                                                console.log(\"Calling window.parent.postMessage\"); \r\n                                                window.parent.postMessage({ type: \"redirect\", url: redirectUrl }, \"*\");\r\n                                            }\r\n                                         }); \r\n                                         }";
                        targetString = "<script>";
                        // The first search finds the first script tag, normally the one just
                        // injected after head. The second search starts one past it, and the
                        // function body goes after the tag it finds. With no script tag at all,
                        // the first search gives -1, the second starts at 0 and also gives -1, so
                        // nothing is inserted.
                        lastIndex = xhtmlString.IndexOf(targetString);
                        
                        // The function is declared inside the first <script> within <Head>
                        lastIndex = xhtmlString.IndexOf(targetString, lastIndex +1);
                        if (lastIndex >= 0)
                            xhtmlString = xhtmlString.Insert(lastIndex + targetString.Length, "\n" + javascript);

                        // The rewritten markup is re-encoded as UTF-8, matching how it was
                        // decoded.
                        response.RawResource = (Encoding.UTF8.GetBytes(xhtmlString));
                    }
                }
                response.Description = meta.Description;
                response.Title = meta.Title;
            }
            catch (Exception e)
            {
                Log.Error(e);
                // The original exception is only logged; the caller receives a generic message.
                var exception = new Exception("Could not fetch resource. The ID may be invalid or the resource corrupt.");
                return request.ErrorResponse(exception);
            }

            return request.Response(response);
        }

        
        [ViewRoute("resource/nativeResourceRequest", AuthorizationLevel.None, AuthorizationLevel.None)]
        public Response NativeResourceRequest(Request<NativeResourceRequest> request)
        {
            var response = new NativeResourceRequestR();

            try
            {
                var data = request.Data;

                var mediaHandler = App.PlatformFactory.CreateNativeMediaHandler();

                // The default handler is replaced when both configuration and book exist. The
                // replacement reports external-link network errors on the app's
                // ExternalLinkingSocket, tagged with the brand key and the book's title and
                // version refs.
                if (Configuration != null && Book != null)
                {
                    // Use the externally linking socket for notification of network errors related to external links
                    mediaHandler = App.PlatformFactory.CreateNativeMediaHandler(ReaderApplication.Current.ExternalLinkingSocket.GetProgress(), new ExternalLinkingPayload(ActiveBrand.BrandKey, Configuration.VersionInfo[Book.VersionId].TitleRef.ToString(), Configuration.VersionInfo[Book.VersionId].VersionRef.ToString()), App.AppBranding.LinkingSiteUrl, App.AppBranding.VuforiaRegex, App.AppBranding.ExternalLinkRegex);
                }

                // If the factory returns null, nothing is opened and an empty success response is
                // returned.
                if (mediaHandler != null)
                {
                    IResource resource = null;
                    IResourceMeta meta = null;

                    if (!data.IsRawUrl)
                    {
                        if (Book == null)
                        {
                            throw new Exception("Resource request made to an ID without a book!");
                        }

                        // StringData is comma-separated with the integer resource id first, so
                        // "42,x" gives 42. Convert.ToInt32 throws on a non-number, which leads to
                        // the error response.
                        var resourceId = Convert.ToInt32(data.StringData.Split(',')[0]);
                        resource = Presenter.GetResource(resourceId);
                        meta = Presenter.GetMetaResource(resourceId);

                    }

                    if (data.IsRawUrl)
                    {
                        // The match is case-insensitive and accepts http or https. Matching raw
                        // URLs go to OpenVuforiaLink and all others to OpenUrl.
                        Regex vuforiaRegex = new Regex("http[s]*:\\/\\/view(?:.dev)?\\.vuforia\\.com\\/(([^\\/]*).*)", RegexOptions.IgnoreCase);
                        Match vuMatch = vuforiaRegex.Match(data.StringData);
                        if (vuMatch.Success)
                        {
                            mediaHandler.OpenVuforiaLink(data.StringData);
                        }
                        else
                        {
                            mediaHandler.OpenUrl(data.StringData);
                        }
                    }
                    else if (!data.IsRawUrl && meta.Type == ResourceType.Xhtml && !string.IsNullOrWhiteSpace(data.Args))
                    {
                        // meta and resource are non-null here because the non-raw branch above set
                        // them.
                        mediaHandler.OpenArgumentResource(resource, meta, data.Args);
                    }
                    else if (!mediaHandler.OpenDoc(Presenter.FormatResource(meta.Type, resource.Value, meta.Title), meta.Title, meta.Type, false))
                    {
                        mediaHandler.OpenDocOffline(resource, meta);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
                var exception = new Exception("Could not fetch resource. The ID may be invalid or the resource corrupt.");
                return request.ErrorResponse(exception);
            }

            return request.Response(response);
        }

        /// <summary>
        /// Used for getting a descriptor(ResourceType) and bytes from a URL 
        /// stripped from javascript in ModalWebview, will not ba a full URL
        /// or work on the web side of things
        /// </summary>
        public byte[] GetResourceBytes(LibrarySession authorizedSession, string resourceUrl, out ResourceType type)
        {
            // Not a route: it overwrites the handler's Configuration, Book and Presenter from the
            // given session, so it does not depend on Initialize having run.
            Configuration = ReaderApplication.Current.CommonFactory.CreateConfiguration(authorizedSession.User);

            // The URL is split on underscores: field 2 is the version GUID and field 3 the
            // resource id, so a_b_<guid>_17 gives that GUID and id 17. Fewer than four fields or
            // unparsable values throw.
            var sourceURL = resourceUrl.Split('_');

            var versionRef = Guid.Parse(sourceURL[2]);

            var resourceId = int.Parse(sourceURL[3]);

            // The version key is the VersionInfo entry whose VersionRef matches, and First throws
            // if none does. The book for that key is then taken from the pool through
            // AssertGetBookInPool.
            Book = ReaderApplication.Current.BookPool.AssertGetBookInPool(Configuration.VersionInfo.First(x => x.Value.VersionRef == versionRef).Key, Configuration);

            Presenter = new ResourcePresenter(Book);

            var resource = Presenter.GetResource(resourceId);

            var meta = Presenter.GetMetaResource(resourceId);

            // The out parameter is set from the metadata before the bytes are returned.
            type = meta.Type;
            
            return resource.Value;
        }

    }
}
