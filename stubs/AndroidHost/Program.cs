// The Android host's part for the app in 001, and no more: it creates the application and the activities with
// their lifecycle calls (SplashActivity -> MainActivity, as the launcher starts the app), then plays the web page
// that the tree lacks: each line of standard input is one JSON message, posted through the page's JavaScript
// interface AndroidPostInterface.Post; every receiveData('…') the app evaluates in its web view (answers and
// socket pushes) is printed on standard output, one a line. Everything else goes to standard error. A line that
// starts with '!' is a device event instead: "!view URL" (a link opened in another app), "!leave", "!return",
// "!choose N" or "!choose TEXT" (the user answers the dialog shown last: its N-th item, or an item or button by its text).
//
// Usage: AndroidHost [--data DIR] [--wait SECONDS] [--port PORT] [--sso-account ACCOUNT] [--view URL] [SERVER_URL [LINK_URL]]
//   --data DIR      the device's storage (default ./android-data); the app's files live under it
//   --wait SECONDS  after the input ends, how long to wait at most for the answers (default 30)
//   --port PORT     the localhost port of the app's debug server (route JSON POSTed over HTTP): the configOverride's 4th field
//   --sso-account ACCOUNT  the account the user signs in with when the app opens the Microsoft sign-in window
//   --view URL      the app is closed and a link opens it: the VIEW intent goes to GatewayActivity, which starts MainActivity
//   SERVER_URL      the publisher's server: written as the app's configOverride file before the start; its
//                   sign-in service stand-in (signin/token) serves the Microsoft sign-in
// Program.Run does the same with any input and output (tests use it).
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Text.Json;
using Android.Runtime;
using Android.StandIn;
using RALROZA.AndroidReader;
using RALROZA.AndroidReader.Activities;

namespace AndroidHost;

public static class Program
{
    private static int Main(string[] args)
    {
        // What the app writes on its console goes to the device log (standard error), not to the page's output.
        TextWriter page = Console.Out;
        Console.SetOut(Console.Error);
        return Run(args, Console.In, page);
    }

    /// <summary>Starts the app, posts each line of input as a page message, writes each receiveData to output.</summary>
    public static int Run(string[] args, TextReader input, TextWriter output)
    {
        string dataDirectory = "android-data";
        string port = null;
        string view = null;
        double waitSeconds = 30;
        var urls = new List<string>();
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--data" when i + 1 < args.Length:
                    dataDirectory = args[++i];
                    break;
                case "--wait" when i + 1 < args.Length:
                    waitSeconds = double.Parse(args[++i], System.Globalization.CultureInfo.InvariantCulture);
                    break;
                case "--port" when i + 1 < args.Length:
                    port = args[++i];
                    break;
                case "--sso-account" when i + 1 < args.Length:
                    SignInWindow.Account = args[++i];
                    break;
                case "--view" when i + 1 < args.Length:
                    view = args[++i];
                    break;
                default:
                    if (args[i].StartsWith("--", StringComparison.Ordinal))
                    {
                        Console.Error.WriteLine("usage: AndroidHost [--data DIR] [--wait SECONDS] [--port PORT] [--sso-account ACCOUNT] [--view URL] [SERVER_URL [LINK_URL]]");
                        return 2;
                    }

                    urls.Add(args[i]);
                    break;
            }
        }

        if (urls.Count > 0)
        {
            SignInWindow.Service = new Uri(urls[0]);
        }

        var looper = new Looper();
        SynchronizationContext.SetSynchronizationContext(looper);
        Device.UiContext = looper;
        Device.Install(AppContext.BaseDirectory, dataDirectory, typeof(Resource));

        var answers = new Answers(output);
        Device.ScriptEvaluated += (view, script) => answers.Evaluated(script);
        Device.PageLoaded += (view, url, mimeType, content) => Console.Error.WriteLine(content == null
            ? $"page {url}: not in the app's assets"
            : $"page {url}: {mimeType}, {content.Length} bytes");
        Device.Notice += text => Console.Error.WriteLine(text);

        try
        {
            // Android creates the application object, calls OnCreate, then starts the launcher activity (or the link's).
            var application = new AndroidReaderApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
            if (urls.Count > 0 || port != null)
            {
                WriteConfigOverride(application, urls.FirstOrDefault(), urls.Count > 1 ? urls[1] : urls.FirstOrDefault(), port);
            }

            application.OnCreate();
            if (view == null)
            {
                Device.Launch(typeof(SplashActivity));
            }
            else
            {
                Device.View(view);
                Device.RunPending();
            }
        }
        catch (Exception ex)
        {
            Device.RaiseUnhandledException(ex);
            Console.Error.WriteLine($"start failed: {ex}");
            return 1;
        }

        if (MainActivity.Instance?.MainBrowser == null)
        {
            Console.Error.WriteLine("start failed: MainActivity did not build its web view");
            return 1;
        }

        Console.Error.WriteLine("started");
        var page = new Thread(() =>
        {
            // The page: post each message through the JavaScript interface, as the web view's bridge thread does.
            string line;
            while ((line = input.ReadLine()) != null)
            {
                if (string.IsNullOrWhiteSpace(line))
                {
                    continue;
                }

                if (line.StartsWith('!'))
                {
                    Outside(line);
                    continue;
                }

                answers.Posted(line);
                try
                {
                    Device.CallJavascriptInterface(MainActivity.Instance.MainBrowser, "AndroidPostInterface", "Post", line);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine($"post failed: {(ex.InnerException ?? ex).Message}");
                }
            }

            if (!answers.WaitAll(TimeSpan.FromSeconds(waitSeconds)))
            {
                Console.Error.WriteLine("some messages got no answer in time");
            }

            // The user leaves the app and the system ends it.
            looper.Post(_ =>
            {
                Device.CloseAll();
                looper.Quit();
            }, null);
        })
        { IsBackground = true, Name = "page" };
        page.Start();

        // The app's process lives while it has an activity (application/shutdown finishes MainActivity).
        looper.Run(() => Device.Activities.Count == 0);
        output.Flush();
        return 0;
    }

    /// <summary>
    /// What happens on the device outside the page, one line each: "!view URL" (a link opened in another app: Android's
    /// VIEW intent), "!leave" (the user goes to the home screen), "!return" (the user comes back to the app), "!choose N" or
    /// "!choose TEXT" (the user taps the N-th item, from 1, of the dialog shown last, or its item or button with that text).
    /// </summary>
    private static void Outside(string line)
    {
        string[] parts = line[1..].Split(' ', 2, StringSplitOptions.TrimEntries);
        switch (parts[0])
        {
            case "view" when parts.Length > 1:
                Device.View(parts[1]);
                break;
            case "leave":
                Device.Leave();
                break;
            case "return":
                Device.Return();
                break;
            case "choose" when parts.Length > 1:
                Device.Choose(parts[1]);
                break;
            default:
                Console.Error.WriteLine($"unknown device event: {line}");
                break;
        }
    }

    /// <summary>
    /// The configOverride file (target,serverUrl,linkUrl[,debugPort]) in the data folder that MainActivity.Initialize
    /// gives the core; ReaderApplication reads it when it starts, MainActivity its debug port. The target stays the built-in one.
    /// </summary>
    private static void WriteConfigOverride(AndroidReaderApplication application, string serverUrl, string linkUrl, string port)
    {
        string folder = Path.Combine(application.GetExternalFilesDir(null).AbsolutePath, "VelsaVik", "proLibro");
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "configOverride"), string.Join(",", LiveTarget, serverUrl, linkUrl) + (port == null ? "" : "," + port));
    }

    private const string LiveTarget = "0";
}

/// <summary>
/// Prints what the app sends to the page and tells when every posted message has had its answer: an answer
/// echoes its request's Url and Sequence (003 Requests/Response.cs); anything else is a socket push.
/// </summary>
public sealed class Answers
{
    private const string Prefix = "receiveData('";
    private const string Suffix = "')";
    private readonly object gate = new object();
    private readonly Dictionary<string, int> waiting = new Dictionary<string, int>();
    private readonly TextWriter output;

    public Answers(TextWriter output)
    {
        this.output = output;
    }

    public void Posted(string message)
    {
        string key = Key(message);
        if (key != null)
        {
            lock (gate)
            {
                waiting[key] = waiting.GetValueOrDefault(key) + 1;
            }
        }
    }

    public void Evaluated(string script)
    {
        lock (gate)
        {
            output.WriteLine(script);
            output.Flush();
            if (script.StartsWith(Prefix, StringComparison.Ordinal) && script.EndsWith(Suffix, StringComparison.Ordinal))
            {
                string key = Key(Unescape(script[Prefix.Length..^Suffix.Length]));
                if (key != null && waiting.TryGetValue(key, out int count))
                {
                    if (count > 1)
                    {
                        waiting[key] = count - 1;
                    }
                    else
                    {
                        waiting.Remove(key);
                    }

                    Monitor.PulseAll(gate);
                }
            }
        }
    }

    public bool WaitAll(TimeSpan timeout)
    {
        DateTime end = DateTime.UtcNow + timeout;
        lock (gate)
        {
            while (waiting.Count > 0)
            {
                TimeSpan left = end - DateTime.UtcNow;
                if (left <= TimeSpan.Zero)
                {
                    return false;
                }

                Monitor.Wait(gate, left);
            }
        }

        // Pushes that an answer sets off follow it closely.
        Thread.Sleep(500);
        return true;
    }

    private static string Key(string json)
    {
        try
        {
            using JsonDocument document = JsonDocument.Parse(json);
            if (document.RootElement.ValueKind != JsonValueKind.Object)
            {
                return null;
            }

            string url = null;
            string sequence = string.Empty;
            foreach (JsonProperty property in document.RootElement.EnumerateObject())
            {
                if (property.Name.Equals("Url", StringComparison.OrdinalIgnoreCase))
                {
                    url = property.Value.ValueKind == JsonValueKind.String ? property.Value.GetString() : property.Value.GetRawText();
                }
                else if (property.Name.Equals("Sequence", StringComparison.OrdinalIgnoreCase))
                {
                    sequence = property.Value.ValueKind == JsonValueKind.String ? property.Value.GetString() : property.Value.GetRawText();
                }
            }

            return url == null ? null : url + "\n" + sequence;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>Undoes WebAbstractionLayer.EscapeJavaScriptFunctionParameter.</summary>
    public static string Unescape(string text)
    {
        var sb = new StringBuilder(text.Length);
        for (int i = 0; i < text.Length; i++)
        {
            if (text[i] == '\\' && i + 1 < text.Length)
            {
                char c = text[++i];
                sb.Append(c switch { 'n' => '\n', 'r' => '\r', 'b' => '\b', 'f' => '\f', 't' => '\t', _ => c });
            }
            else
            {
                sb.Append(text[i]);
            }
        }

        return sb.ToString();
    }
}

/// <summary>The UI thread's message loop (Android's main looper): Post queues, Send queues and waits.</summary>
internal sealed class Looper : SynchronizationContext
{
    private readonly BlockingCollection<Work> queue = new BlockingCollection<Work>();
    private readonly int threadId = Environment.CurrentManagedThreadId;

    public override void Post(SendOrPostCallback d, object state)
    {
        if (!TryAdd(new Work(d, state, null)))
        {
            d(state);
        }
    }

    public override void Send(SendOrPostCallback d, object state)
    {
        var work = new Work(d, state, new ManualResetEventSlim());
        if (Environment.CurrentManagedThreadId == threadId || !TryAdd(work))
        {
            d(state);
            return;
        }

        work.Done.Wait();
        if (work.Error != null)
        {
            ExceptionDispatchInfo.Throw(work.Error);
        }
    }

    public override SynchronizationContext CreateCopy() => this;

    public void Quit() => queue.CompleteAdding();

    public void Run(Func<bool> done)
    {
        foreach (Work work in queue.GetConsumingEnumerable())
        {
            try
            {
                work.Callback(work.State);
            }
            catch (Exception ex) when (work.Done != null)
            {
                work.Error = ex;
            }
            catch (Exception ex)
            {
                Device.RaiseUnhandledException(ex);
                Console.Error.WriteLine($"unhandled on the UI thread: {ex}");
            }
            finally
            {
                work.Done?.Set();
            }

            if (done())
            {
                Quit();
            }
        }
    }

    private bool TryAdd(Work work)
    {
        try
        {
            return !queue.IsAddingCompleted && queue.TryAdd(work);
        }
        catch (InvalidOperationException)
        {
            return false;
        }
    }

    private sealed class Work(SendOrPostCallback callback, object state, ManualResetEventSlim done)
    {
        public SendOrPostCallback Callback { get; } = callback;

        public object State { get; } = state;

        public ManualResetEventSlim Done { get; } = done;

        public Exception Error { get; set; }
    }
}
