/*
 * Hosts the reader's web app in an Android WebView and carries messages between its JavaScript and
 * the router. Script calls reach PostMessage through the AndroidPostInterface bridge. The router
 * runs on a worker task, and SendResponse hands the result back by calling receiveData on the UI
 * thread through UISynchronizer, which must therefore be initialized first. Requests for the
 * platform probe page are answered with "Android", and WebInterpreterProtocol serves the URLs it
 * claims. Responses that open a book are counted; once the count reaches ten, a store review is
 * requested and the count restarts.
 */
using System;
using System.Threading.Tasks;

using Plugin.StoreReview;

using RALROZA.AndroidReader.Src.Utils;
using RALROZA.Controllers;
using RALROZA.Controllers.Interfaces;
using RALROZA.Controllers.Utilities;
using RALROZA.Interfaces;

using Android.Webkit;

namespace RALROZA.AndroidReader
{
    public class WebAbstractionLayer : WebViewClient, IWebAbstractionLayer
    {
        private const int BOOK_OPENS_FOR_REVIEW = 10;

        public WebView browser;

        IRouteContext context;

        //Just so I can load the assets first for perceived speed.
        bool _firstLoad = true;
        /// <summary>
        /// Starts at int.MinValue, so until SetBookOpens supplies a real count the threshold of ten
        /// would take over two billion opens to reach.
        /// </summary>
        int bookOpens = int.MinValue;


        public WebAbstractionLayer(WebView browser)
		{
            this.browser = browser;
            //Enable Javascript

            this.browser.Settings.JavaScriptEnabled = true;

            // Registering this instance routes navigation and resource requests to the overrides
            // below.
            this.browser.SetWebViewClient(this);
            this.browser.SetWebChromeClient(new WebAbstractionLayerChromeClient(this.browser));
            this.browser.Settings.AllowFileAccess = true;

            // The page comes from https://build (ShouldInterceptRequest), so no file:/// page needs to script files or other origins.
            this.browser.Settings.AllowUniversalAccessFromFileURLs = false;
            this.browser.Settings.AllowFileAccessFromFileURLs = false;

            this.browser.Settings.AllowContentAccess = true;

            this.browser.Settings.DefaultTextEncodingName = "utf-8";
			this.browser.Settings.DomStorageEnabled = true;
			this.browser.Settings.MediaPlaybackRequiresUserGesture = false;

			this.browser.Settings.SetAppCacheEnabled(true);

            // so we can play audio in book results
			this.browser.Settings.SetPluginState(WebSettings.PluginState.On);

            // Inject JS to listen for the postMessage
            this.browser.AddJavascriptInterface(new PostingJavascriptInterface(this), "AndroidPostInterface");

        }

		public void SetBookOpens(int opens)
        {
            this.bookOpens = opens;
        }

        public override void OnPageFinished(WebView view, string url)
        {
            base.OnPageFinished(view, url);

            if (this._firstLoad)
            {
                this._firstLoad = false;
            }

        }

        public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest url)
        {
            // Returning false lets the WebView load the URL, which then passes through
            // ShouldInterceptRequest; true cancels it. Only URLs the protocol handles and finds a
            // file for are navigated to.
            if (WebInterpreterProtocol.ShouldHandleRequest(url.Url.ToString()) && WebInterpreterProtocol.FileExists(url.Url.ToString()))
            {				
                return false; //Handle it ourselves
            }

            return true;
        }

        public void PostMessage(string input)
        {
            // The router runs off the calling thread; the route context is made on the first
            // message and reused after that.
            Task.Run(async () =>
            {
                if (context == null)
                        {
                            context = new StaticRouteContext();
                        }


                object rawResponse = ReaderApplication.Current.Router.Execute(input, context);

                SendResponse(rawResponse);
            });
        }
		public void SendResponse(object rawResponse)
        {
            // The check runs on the response text, so any response mentioning that route counts as
            // one open.
            if (rawResponse.ToString().Contains("library/openVersion"))
            {
                System.Threading.Interlocked.Increment(ref bookOpens);
            }
            UISynchronizer.RunSync(() =>
            {
                // The response is placed inside a single-quoted JavaScript string literal, so it
                // is escaped first; RunSync blocks this worker until the UI thread has issued the
                // call.
                this.browser.EvaluateJavascript("receiveData('" + this.EscapeJavaScriptFunctionParameter(rawResponse.ToString()) + "')", null);
            });

            var mostRecantFlag = false;
            // Answers and socket pushes come on several threads: only the one that takes the count back to 0 asks.
            if (bookOpens >= BOOK_OPENS_FOR_REVIEW && System.Threading.Interlocked.Exchange(ref bookOpens, 0) >= BOOK_OPENS_FOR_REVIEW)
            {
                CrossStoreReview.Current.RequestReview(mostRecantFlag);
            }
        }

        /// <summary>
        /// Escapes a value for use inside a single-quoted JavaScript string: backslashes, quotes
        /// and control characters become escape sequences. For example, it's followed by a newline
        /// becomes it\'s\n and cannot end the literal early.
        /// </summary>
        string EscapeJavaScriptFunctionParameter(string param)
		{
			var temp = param.ToCharArray();
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			for (int i = 0; i < temp.Length; i++)
			{
				switch (temp[i])
				{
					case '\n':
						sb.Append(@"\n");
						break;
					case '\r':
						sb.Append(@"\r");
						break;
					case '\b':
						sb.Append(@"\b");
						break;
					case '\f':
						sb.Append(@"\f");
						break;
					case '\t':
						sb.Append(@"\t");
						break;
					case '\'':
						sb.Append(@"\'");
						break;
					case '\\':
						sb.Append(@"\\");
						break;
					default:
						sb.Append(temp[i]);
						break;
				}
			}

			return sb.ToString();
		}

        public override WebResourceResponse ShouldInterceptRequest(WebView view, Android.Webkit.IWebResourceRequest request)
        {
            if (request.Url.ToString().Contains("/build/WhatIsMyPlatform.html"))
            {
                var stream = new System.IO.MemoryStream();
                var w = new System.IO.StreamWriter(stream);
                w.Write("Android");
                // Flush pushes the writer's buffer into the stream, and the position reset lets
                // the WebView read the body from its start.
                w.Flush();
                stream.Position = 0;
                return new WebResourceResponse("text/html", "UTF-8", stream);
            }
            else if (WebInterpreterProtocol.ShouldHandleRequest(request.Url.ToString()))
            {
                return WebInterpreterProtocol.LoadRequest(view, request.Url.ToString());
            }
            return base.ShouldInterceptRequest(view, request);
        }

        public void SetViewingFromFile(string fullyQualifiedFileResourceLocator)
        {
            browser.LoadUrl(fullyQualifiedFileResourceLocator);
        }

        public void SetViewingFromResource(string fullyQualifiedFileResourceLocator)
        {
            // Reset so the load that follows counts as a first load again in OnPageFinished.
            this._firstLoad = true;
            SetViewingFromFile(fullyQualifiedFileResourceLocator);
        }

        public void SetViewingFromString(string htmlDocument)
        {            
            browser.LoadData(htmlDocument, "text/html", "UTF-8");
        }

        public object GetViewElement()
        {
            return browser;
        }

        /// <summary>
        /// Allows logging JS errors
        /// Embedded Web Apps create more console errors, so we just write to the console instead of showing a messagebox
        /// </summary>
        private class WebAbstractionLayerChromeClient : WebChromeClient
        {
           private WebView browser;

            public WebAbstractionLayerChromeClient(WebView browser)
            {
                this.browser = browser;
            }
            public override bool OnConsoleMessage(ConsoleMessage consoleMessage)
            {
                string source = "browser";
                Uri result;
                // Keeps the page URL up to its path, dropping query and fragment, and falls back
                // to "browser" when there is no usable URL.
                if (browser != null && !String.IsNullOrEmpty(browser.Url) && Uri.TryCreate(browser.Url, UriKind.RelativeOrAbsolute, out result))
                {
                    source = result.GetLeftPart(UriPartial.Path);
                }
                // Messages are logged only when a log service is set; the base result is returned
                // either way.
                if (Service.Log != null)
                {
                    Service.Log.ErrorFormat("WebView - {0} reported: \"{1}\", at line {2} of source: {3}", source, consoleMessage.Message(), consoleMessage.LineNumber(), consoleMessage.SourceId());
                }
                return base.OnConsoleMessage(consoleMessage);
            }
        }

    }
}
