// Stand-in for the publisher's server, on 127.0.0.1 only.
//   Server <port> [data folder]        (data folder: ./server-data by default; created with sample data on first start)
// GET /                  200: the app's reachability probe.
// GET /signin/token?user=<account>    the Microsoft sign-in stand-in (SignIn.cs).
// GET /versions.xml                  the app versions file of the data folder (the app's update check).
// GET /api/TitlePage/<brand>/<titleRef>  the linking site's companion-page query: {url, name} of a title of the brand, or {}.
// POST /store/api/apiPurchase         the web store stand-in (Replies.StorePurchase): never paid.
// POST / (any path)      one protobuf WireRequest. A file download (RequestFileDownload) is answered with the raw
//                        bytes [offset, offset+count) of the book file (count -1: to its end) and an exact
//                        Content-Length; the AI chat (RequestChat) with a text/event-stream; every other request
//                        is decoded by CommunicationFactory.DecodeTerminalRequest and answered with its reply
//                        builders (Replies.cs) as a WireResponse.
using System.Net;
using System.Text;
using Communication.DTO;
using RALROZA.Common;
using RALROZA.Communication;

namespace PublisherServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out var port) || port <= 0 || port > 65535)
            {
                Console.Error.WriteLine("usage: Server <port> [data folder]");
                return 2;
            }
            SQLitePCL.Batteries_V2.Init();
            var store = new Store(args.Length > 1 ? args[1] : "server-data");
            var server = new HttpServer(store, port);
            server.Start();
            Console.WriteLine($"Publisher server stand-in on http://127.0.0.1:{port}/ with data in {store.Folder}");
            Console.Out.Flush();
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (_, _) => stop.Set();
            stop.Wait();
            server.Stop();
            return 0;
        }
    }

    public class HttpServer
    {
        readonly Store store;
        readonly Replies replies;
        readonly HttpListener listener = new();

        public Replies Replies => replies;

        public HttpServer(Store store, int port)
        {
            this.store = store;
            replies = new Replies(store) { StoreUrl = $"http://127.0.0.1:{port}/store/" };
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        }

        public void Start()
        {
            listener.Start();
            Task.Run(Loop);
        }

        public void Stop()
        {
            listener.Stop();
        }

        async Task Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                catch (HttpListenerException)
                {
                    continue;
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        async Task Handle(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                var request = context.Request;
                if (request.HttpMethod == "GET")
                {
                    if (request.Url.AbsolutePath.TrimEnd('/') == "/signin/token")
                    {
                        var account = request.QueryString["user"];
                        if (string.IsNullOrWhiteSpace(account))
                            await Text(response, 400, "user missing");
                        else
                            await Text(response, 200, SignIn.Issue(store, account.Trim()));
                        return;
                    }
                    if (request.Url.AbsolutePath == "/versions.xml")
                    {
                        // The app's update check: the versions file of its data folder, as it stands.
                        var versions = store.PathOf("versions.xml");
                        await Text(response, File.Exists(versions) ? 200 : 404, File.Exists(versions) ? File.ReadAllText(versions) : "no versions file");
                        return;
                    }
                    var page = request.Url.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries);
                    if (page.Length == 4 && page[0] == "api" && page[1] == "TitlePage")
                    {
                        // The linking site's title page query: the companion page of a title of the brand's publisher, or no url.
                        TitleRec title;
                        lock (store.Sync)
                            title = store.Titles.FirstOrDefault(t => t.Ref.ToString() == page[3].ToLowerInvariant() && store.Publishers.Any(p => p.Id == t.PublisherId && string.Equals(p.BrandKey, page[2], StringComparison.OrdinalIgnoreCase)));
                        await Text(response, 200, title == null ? "{}" : System.Text.Json.JsonSerializer.Serialize(new { url = $"http://127.0.0.1:{request.Url.Port}/titles/{page[2]}/{title.Ref}", name = title.Name }));
                        return;
                    }
                    await Text(response, 200, "publisher server stand-in");
                    return;
                }
                if (request.HttpMethod != "POST")
                {
                    await Text(response, 405, "GET or POST");
                    return;
                }

                byte[] body;
                using (var ms = new MemoryStream())
                {
                    await request.InputStream.CopyToAsync(ms);
                    body = ms.ToArray();
                }
                if (request.Url.AbsolutePath.TrimEnd('/') == "/store/api/apiPurchase")
                {
                    await Text(response, 200, replies.StorePurchase(Encoding.UTF8.GetString(body)));
                    return;
                }
                var wire = ProtoBuf.Serializer.Deserialize<WireRequest>(new ReadOnlyMemory<byte>(body));
                Log($"{wire.RequestType}");

                if (wire.RequestType == WireCommunicationType.RequestFileDownload)
                {
                    await Download(ProtoBuf.Serializer.Deserialize<RequDownload>(new ReadOnlyMemory<byte>(wire.RequestPackage ?? Array.Empty<byte>())), response);
                    return;
                }
                if (wire.RequestType == WireCommunicationType.RequestChat)
                {
                    await Professor.Stream(store, ProtoBuf.Serializer.Deserialize<PostChatRequest>(new ReadOnlyMemory<byte>(wire.RequestPackage ?? Array.Empty<byte>())), response);
                    return;
                }

                var decoded = await CommunicationFactory.DecodeTerminalRequest(new MemoryStream(body));
                var reply = Build(o =>
                {
                    if (decoded?.Item1 == null)
                        CommunicationFactory.NewCommunicationErrorResponse(StatusCode.InvalidInputParameter, wire.ProtocolId, o);
                    else
                        replies.Answer(decoded.Item1, decoded.Item2, o);
                });
                await Bytes(response, 200, reply);
            }
            catch (Exception e)
            {
                Log("error: " + e);
                try
                {
                    // The protocol's own error envelope: no package, communications error.
                    await Bytes(response, 200, Build(o => CommunicationFactory.NewCommunicationErrorResponse(StatusCode.ServerError, 5, o)));
                }
                catch (Exception)
                {
                    // The client has gone.
                }
            }
        }

        /// <summary>
        /// Runs a reply builder into memory. The builders are async void and write to the stream they are given:
        /// on a MemoryStream they finish before returning. A failure inside one is posted to the synchronization
        /// context; this one hands it back here instead of letting it end the process.
        /// </summary>
        static byte[] Build(Action<Stream> write)
        {
            var previous = SynchronizationContext.Current;
            var context = new CatchingContext();
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                using var ms = new MemoryStream();
                write(ms);
                if (context.Failure != null)
                    throw new InvalidOperationException("reply builder failed", context.Failure);
                return ms.ToArray();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        sealed class CatchingContext : SynchronizationContext
        {
            public Exception Failure;

            public override void Post(SendOrPostCallback d, object state)
            {
                try
                {
                    d(state);
                }
                catch (Exception e)
                {
                    Failure = e;
                }
            }

            public override void Send(SendOrPostCallback d, object state) => Post(d, state);
        }

        /// <summary>The raw bytes of a book file, by offset and count, with their exact length.</summary>
        async Task Download(RequDownload request, HttpListenerResponse response)
        {
            string path = null;
            lock (store.Sync)
            {
                var user = store.UserOfSession(request.SessionRef);
                var (title, version) = store.Version(request.VersionRef);
                if (user != null && version != null && store.Access(user, title) == StatusCode.OK)
                    path = BookFiles.FileOf(store, version);
            }
            if (path == null)
            {
                await Text(response, 403, "no access to this version");
                return;
            }
            using var file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            var length = file.Length;
            var start = Math.Clamp(request.StartingOffset, 0, length);
            var count = request.ByteCount < 0 ? length - start : Math.Min(request.ByteCount, length - start);
            response.StatusCode = 200;
            response.ContentType = "application/octet-stream";
            response.ContentLength64 = count;
            file.Position = start;
            var buffer = new byte[81920];
            try
            {
                var left = count;
                while (left > 0)
                {
                    var read = await file.ReadAsync(buffer.AsMemory(0, (int)Math.Min(buffer.Length, left)));
                    if (read <= 0)
                        break;
                    await response.OutputStream.WriteAsync(buffer.AsMemory(0, read));
                    left -= read;
                }
                response.Close();
            }
            catch (Exception e) when (e is HttpListenerException || e is IOException || e is ObjectDisposedException)
            {
                // The app closes its first, size-only request unread.
                response.Abort();
            }
        }

        static async Task Text(HttpListenerResponse response, int status, string text)
        {
            response.ContentType = "text/plain; charset=utf-8";
            await Bytes(response, status, Encoding.UTF8.GetBytes(text));
        }

        static async Task Bytes(HttpListenerResponse response, int status, byte[] bytes)
        {
            response.StatusCode = status;
            response.ContentLength64 = bytes.Length;
            await response.OutputStream.WriteAsync(bytes);
            response.Close();
        }

        static readonly object LogLock = new();

        static void Log(string line)
        {
            lock (LogLock)
                Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {line}");
        }
    }
}
