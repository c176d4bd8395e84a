using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace RALROZA.Tests;

/// <summary>
/// The program as a user runs it: the publisher server stand-in on a free localhost port with a fresh data folder,
/// and the app started once through the Android host (its statics allow one app a process), pointed at that server.
/// Tests post page messages and read the answers and socket pushes the app sends back to the page.
/// </summary>
public sealed class App : IDisposable
{
    public const string Brand = "prolibro";

    private readonly string folder = Path.Combine(Path.GetTempPath(), "RALROZA.Tests-" + Guid.NewGuid().ToString("N"));
    private readonly PageInput input = new PageInput();
    private readonly BlockingCollection<string> received = new BlockingCollection<string>();
    private readonly List<JObject> seen = new List<JObject>();
    private readonly PublisherServer.HttpServer server;
    private readonly Thread app;
    private int sequence;

    public App()
    {
        // One app and one server serve every test: their many blocking background loops (access checks, polls, download
        // parts) would otherwise starve the thread pool that the answers need.
        ThreadPool.SetMinThreads(256, 256);
        ServerUrl = $"http://127.0.0.1:{FreePort()}/";
        SQLitePCL.Batteries_V2.Init();
        Store = new PublisherServer.Store(Path.Combine(folder, "server"));
        server = new PublisherServer.HttpServer(Store, new Uri(ServerUrl).Port);
        server.Start();
        app = new Thread(() => ExitCode = AndroidHost.Program.Run(new[] { "--data", Path.Combine(folder, "device"), "--wait", "5", ServerUrl }, input, new PageOutput(received)));
        app.Start();
        // The page's first message: it sets up the session and the installed library configurations.
        Initialized = Send("application/initialize", new { width = 1080, height = 1920 });
    }

    /// <summary>The answer to the page's application/initialize at the start.</summary>
    public JObject Initialized { get; }

    public string ServerUrl { get; }

    /// <summary>The server stand-in's data, to see what the app sent it (read under lock (Store.Sync)).</summary>
    public PublisherServer.Store Store { get; }

    /// <summary>The server stand-in's replies, to set its pace.</summary>
    public PublisherServer.Replies Replies => server.Replies;

    public int ExitCode { get; private set; } = -1;

    /// <summary>Posts one page message and returns the app's answer to it (the message with its Url and Sequence).</summary>
    public JObject Send(string url, object data = null, Guid session = default, int? bookId = null, string brandKey = Brand)
    {
        string seq = Interlocked.Increment(ref sequence).ToString();
        var message = new JObject { ["url"] = url, ["sequence"] = seq, ["session"] = session.ToString(), ["brandKey"] = brandKey };
        if (bookId != null)
            message["bookId"] = bookId;
        if (data != null)
            message["data"] = JToken.FromObject(data);
        return SendRaw(message.ToString(Formatting.None), m => (string)m["Url"] == url && (string)m["Sequence"] == seq);
    }

    /// <summary>Posts a line as the page would (or a "!" device event, see AndroidHost) without waiting for anything.</summary>
    public void Post(string line) => input.Post(line);

    /// <summary>Posts a line as the page would and waits for the first message the app sends that fits.</summary>
    public JObject SendRaw(string line, Func<JObject, bool> answer)
    {
        input.Post(line);
        return Wait(answer, TimeSpan.FromSeconds(60)) ?? throw new TimeoutException("no answer to " + line);
    }

    /// <summary>A message the app sent to the page (an answer or a socket push), already seen or arriving in time.</summary>
    public JObject Wait(Func<JObject, bool> fits, TimeSpan timeout)
    {
        DateTime end = DateTime.UtcNow + timeout;
        lock (seen)
        {
            JObject old = seen.FirstOrDefault(fits);
            if (old != null)
            {
                seen.Remove(old);
                return old;
            }
        }
        while (received.TryTake(out string script, Math.Max(0, (int)(end - DateTime.UtcNow).TotalMilliseconds)))
        {
            const string prefix = "receiveData('";
            if (!script.StartsWith(prefix) || !script.EndsWith("')"))
                continue;
            JObject message = JObject.Parse(AndroidHost.Answers.Unescape(script[prefix.Length..^2]));
            if (fits(message))
                return message;
            lock (seen)
                seen.Add(message);
        }
        return null;
    }

    /// <summary>Logs a user of the server's data in and returns the session.</summary>
    public Guid Login(string user, string password)
    {
        JObject answer = Send("login/login", new { username = user, password, rememberMe = false, libraryKey = Brand });
        Assert.Equal(200, (int)answer["Status"]);
        return (Guid)answer["Data"]["Session"];
    }

    /// <summary>
    /// Makes a title of the user's library ready to read, as the page does: library/update, library/downloadVersion of the
    /// title's current version (waiting for the download's end on its socket; a downloaded version answers at once), then
    /// library/openVersion (waiting for the end of its loading socket). Returns the bookId (VersionId) of the opened book.
    /// titleId is the library cell's TitleId: 1 The Lighthouse Keeper (two versions), 2 A Short Garden Almanac (bob only);
    /// version, when given, is the VersionId to open instead of the current one (1 is the first edition of The Lighthouse Keeper).
    /// </summary>
    public int OpenBook(Guid session, int titleId = 1, int? version = null)
    {
        JObject update = Send("library/update", new { fullRefresh = true }, session);
        Assert.Equal(200, (int)update["Status"]);
        int versionId = version ?? (int)update["Data"]["LibraryCells"].First(c => (int)c["TitleId"] == titleId)["CurrentVersion"]["VersionId"];
        JObject download = Send("library/downloadVersion", new { versionId }, session);
        Assert.Equal(200, (int)download["Status"]);
        if (download["Data"] is JObject started)
            Assert.All(SocketToEnd((string)started["DownloadId"], TimeSpan.FromMinutes(2)), m => Assert.Equal(JTokenType.Null, m["Error"].Type));
        JObject open = Send("library/openVersion", new { versionId }, session);
        Assert.Equal(200, (int)open["Status"]);
        SocketToEnd((string)open["Data"]["DownloadId"], TimeSpan.FromMinutes(1));
        return versionId;
    }

    /// <summary>The pushes of a socket, in order, up to its last one (KeepAlive false).</summary>
    public List<JObject> SocketToEnd(string socketId, TimeSpan timeout)
    {
        var messages = new List<JObject>();
        DateTime end = DateTime.UtcNow + timeout;
        do
            messages.Add(Wait(m => (string)m["Sequence"] == socketId && m["KeepAlive"] != null, end - DateTime.UtcNow) ?? throw new TimeoutException("socket " + socketId + " did not end"));
        while ((bool)messages[^1]["KeepAlive"]);
        return messages;
    }

    public void Dispose()
    {
        input.End();
        app.Join(TimeSpan.FromSeconds(30));
        server.Stop();
        try
        {
            Directory.Delete(folder, true);
        }
        catch (IOException)
        {
        }
        catch (UnauthorizedAccessException)
        {
        }
    }

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>The page's side of the JavaScript bridge: lines posted by tests, read by the host's page thread.</summary>
    private sealed class PageInput : TextReader
    {
        private readonly BlockingCollection<string> lines = new BlockingCollection<string>();

        public void Post(string line) => lines.Add(line);

        public void End() => lines.CompleteAdding();

        public override string ReadLine() => lines.TryTake(out string line, Timeout.Infinite) ? line : null;
    }

    private sealed class PageOutput(BlockingCollection<string> received) : TextWriter
    {
        public override System.Text.Encoding Encoding => System.Text.Encoding.UTF8;

        public override void WriteLine(string value) => received.Add(value);
    }
}

[CollectionDefinition("App")]
public sealed class AppCollection : ICollectionFixture<App>
{
}

/// <summary>
/// The app run as its own process through the Android host (a start of the app on a device folder, or by a link it is
/// to view), driven one message at a time; disposing ends the page's input, and the app with it.
/// </summary>
public sealed class Device : IDisposable
{
    private readonly Process process;
    private int sequence;

    public Device(string serverUrl, string folder, string microsoftAccount = null, string view = null)
    {
        var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
        foreach (string arg in new[] { typeof(AndroidHost.Program).Assembly.Location, "--data", folder, "--wait", "5", serverUrl })
            start.ArgumentList.Add(arg);
        if (microsoftAccount != null)
        {
            start.ArgumentList.Add("--sso-account");
            start.ArgumentList.Add(microsoftAccount);
        }
        if (view != null)
        {
            start.ArgumentList.Add("--view");
            start.ArgumentList.Add(view);
        }
        process = Process.Start(start);
        process.ErrorDataReceived += (_, _) => { };
        process.BeginErrorReadLine();
    }

    public JObject Send(string url, object data = null, Guid session = default)
    {
        string seq = "d" + ++sequence;
        var message = new JObject { ["url"] = url, ["sequence"] = seq, ["session"] = session.ToString(), ["brandKey"] = App.Brand };
        if (data != null)
            message["data"] = JToken.FromObject(data);
        process.StandardInput.WriteLine(message.ToString(Formatting.None));
        process.StandardInput.Flush();
        var read = Task.Run(() =>
        {
            string line;
            while ((line = process.StandardOutput.ReadLine()) != null)
            {
                const string prefix = "receiveData('";
                if (!line.StartsWith(prefix) || !line.EndsWith("')"))
                    continue;
                JObject answer = JObject.Parse(AndroidHost.Answers.Unescape(line[prefix.Length..^2]));
                if ((string)answer["Url"] == url && (string)answer["Sequence"] == seq)
                    return answer;
            }
            return null;
        });
        Assert.True(read.Wait(TimeSpan.FromSeconds(90)), "no answer to " + url);
        return read.Result ?? throw new InvalidOperationException("the app ended before answering " + url);
    }

    public void Dispose()
    {
        process.StandardInput.Close();
        _ = process.StandardOutput.ReadToEndAsync();
        if (!process.WaitForExit(60000))
            process.Kill(true);
        process.Dispose();
    }
}
