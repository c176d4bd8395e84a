/*
 * Runs a local HTTP endpoint that feeds each request body, as JSON, to the Router and writes back
 * the result. A dedicated thread creates the listener on localhost at the given port and handles
 * requests one at a time: read the body, add CORS headers, execute the route synchronously, then
 * reply with the route's HTTP response or a UTF-8 body plus a session cookie. Stop ends the loop
 * by stopping the listener. Start must come after Router is set, which the static Start method
 * ensures.
 */
using System.Threading;
using System.Net;
using System.IO;
using System.Text;
using System;
using RALROZA.Controllers.Routing;
using RALROZA.Controllers.Utilities;
using RALROZA.Interfaces;

namespace RALROZA.Controllers
{
    public class RouterServer
    {
        /// <summary>
        /// Created on the listener thread inside Listen, not in the constructor.
        /// </summary>
        HttpListener listener;

        int Port;

        Thread listenerThread;

        /// <summary>
        /// Sets Router before starting the thread, so the first request already has a router.
        /// </summary>
        public static RouterServer Start(Router router, int port)
        {
            RouterServer server = new RouterServer(port);
            server.Router = router;
            server.Start();
            return server;
        }

        Router Router;

        public RouterServer(int port)
        {
            this.Port = port;
            // The thread is only created here; nothing listens until Start runs.
            listenerThread = new Thread(Listen);
        }

        public void Start()
        {
            // A thread can be started only once, so calling Start a second time throws.
            listenerThread.Start();
        }

        public void Stop()
        {
            // Stopping makes IsListening false and unblocks GetContext with an exception, which
            // the loop catches before it exits.
            listener.Stop();
        }

        private void Listen()
        {
            try
            {
                listener = new HttpListener();
                // Only requests addressed to localhost on this port are accepted.
                listener.Prefixes.Add($"http://localhost:{Port}/");
                listener.Start();

                //Border case: The thread got the null check before the listener 
                //was stopped, but didn't start running until after.
                while (listener.IsListening)
                {
                    try
                    {
                        // GetContext blocks until a request arrives, and Process runs on this same
                        // thread, so a slow route holds up every later request.
                        HttpListenerContext context = listener.GetContext();
                        Process(context);
                    }

                    //HttpListener.GetContext() throws an Exception when the server is shut down
                    //This is by design.
                    catch (Exception e)
                    {
                        Console.WriteLine(e);
                    }
                }
            }
            catch (Exception e)
            {

                // Failures in setting up the listener, such as a port that is already in use, end
                // the thread after being logged here.
                Service.Log.Error($"Router server failed to listen on port {Port}: {e}");
            }
        }

        private void Process(HttpListenerContext context)
        {
            try
            {
                var reader = new StreamReader(context.Request.InputStream);
                var json = reader.ReadToEnd();

                // The CORS headers are added before the empty-body check, so bodiless requests
                // such as an OPTIONS preflight still receive them with the default 200 status.
                context.Response.Headers.Add("Access-Control-Allow-Origin", "https://build");
                context.Response.Headers.Add("Access-Control-Allow-Methods", "POST, GET, OPTIONS");
                context.Response.Headers.Add("Access-Control-Allow-Headers", "Content-Type, Access-Control-Allow-Headers, Authorization, X-Requested-With");

                if (string.IsNullOrEmpty(json))
                {
                    context.Response.Close();
                    return;
                }

                object returnContent;

                Guid sessionId;
                // .Result blocks until the route finishes. A route failure comes out as an
                // exception and ends in the 500 reply below.
                returnContent = this.Router.Execute(json, new StaticRouteContext(), out sessionId, true, false).Result;

                // A route that answers with an HTTP reply (professor/chat: a streamed event stream) is passed on as it is.
                if (returnContent is System.Net.Http.HttpResponseMessage reply)
                {
                    // The reply's status, content type and body are copied as they are; no session
                    // cookie is set on this path.
                    context.Response.StatusCode = (int)reply.StatusCode;
                    context.Response.ContentType = reply.Content?.Headers.ContentType?.ToString();
                    reply.Content?.CopyTo(context.Response.OutputStream, null, default);
                    context.Response.OutputStream.Close();
                    return;
                }

                // ContentLength64 counts bytes, not characters. For example, "é" is one character
                // but two UTF-8 bytes.
                byte[] s = Encoding.UTF8.GetBytes(returnContent.ToString());
                // The session id the router returned goes back to the client as the
                // SessionRedirect cookie.
                context.Response.Cookies.Add(new Cookie("SessionRedirect", sessionId.ToString()));
                context.Response.StatusCode = 200;
                context.Response.ContentLength64 = s.Length;
                context.Response.OutputStream.Write(s, 0, s.Length);
                context.Response.OutputStream.Close();
            }

            catch (Exception)
            {
                // Any failure, including while reading the body, becomes a bare 500 with no body.
                context.Response.StatusCode = 500;
                context.Response.Close();
            }
        }
    }
}
