using System.Collections.Concurrent;
using System.Diagnostics;
using Newtonsoft.Json.Linq;
using Xunit;
using Xunit.Abstractions;

namespace RALROZA.Tests;

/// <summary>The Android app's own jobs beside forwarding page messages.</summary>
[Collection("App")]
public class AndroidTests(App app, ITestOutputHelper output)
{
    /// <summary>What the app shows beyond its web views (dialogs, outside intents, review requests), as the device tells it.</summary>
    private static readonly ConcurrentQueue<string> Notices = Watch();

    private static ConcurrentQueue<string> Watch()
    {
        var notices = new ConcurrentQueue<string>();
        Android.StandIn.Device.Notice += notices.Enqueue;
        return notices;
    }

    [Fact]
    public void DeepLinkReachesThePageExternalLinkingSocket()
    {
        var main = RALROZA.AndroidReader.Activities.MainActivity.Instance;
        var titleRef = Guid.NewGuid();
        var push = app.SendRaw($"!view prolibro-prolibro://prolibro/{titleRef}/", m => (string)m["Url"] == "ExternalLinking");
        output.WriteLine(push.ToString());
        Assert.Equal(titleRef.ToString(), (string)push["Data"]["PayloadDict"]["TITLE_REF"]);
        Assert.Equal(0, (int)push["Data"]["ParseError"]);
        // GatewayActivity brought the running MainActivity to the front: no second one (and no second app) was made.
        Thread.Sleep(500);
        Assert.Same(main, RALROZA.AndroidReader.Activities.MainActivity.Instance);
        Assert.Single(Android.StandIn.Device.Activities);
    }

    /// <summary>A link to a title opens the closed app (GatewayActivity, then MainActivity): application/initialize hands it to the page.</summary>
    [Fact]
    public void LinkThatOpensTheClosedAppIsHeldForInitialize()
    {
        Guid titleRef;
        lock (app.Store.Sync)
            titleRef = app.Store.Titles.Single(t => t.Name == "The Lighthouse Keeper").Ref;
        string link = $"prolibro-prolibro://prolibro/{titleRef}/";
        string folder = Path.Combine(Path.GetTempPath(), "RALROZA.Tests-link-" + Guid.NewGuid().ToString("N"));
        using (var device = new Device(app.ServerUrl, folder, view: link))
            Assert.Equal(link, (string)device.Send("application/initialize", new { width = 1080, height = 1920 })["Data"]["HeldArgUrl"]);
        Directory.Delete(folder, true);
    }

    /// <summary>
    /// A remembered user, and a link with a security token opens the closed app: application/initialize logs the user in
    /// with a token the server's sign-in issued to that user, not with one it issued to another account; the link is handed on without it.
    /// </summary>
    [Fact]
    public void LinkTokenLogsTheRememberedUserIn()
    {
        string folder = Path.Combine(Path.GetTempPath(), "RALROZA.Tests-token-" + Guid.NewGuid().ToString("N"));
        using (var first = new Device(app.ServerUrl, folder))
        {
            first.Send("application/initialize", new { width = 1080, height = 1920 });
            Assert.Equal((int)RALROZA.Utility.Enums.LoginResult.Success, (int)first.Send("login/login", new { username = "alice", password = "alice-pass", rememberMe = true, libraryKey = App.Brand })["Data"]["Result"]);
        }
        foreach (var (account, result) in new[] { ("alice@harbourlight.example", RALROZA.Utility.Enums.LoginResult.Success), ("bob@harbourlight.example", RALROZA.Utility.Enums.LoginResult.Failed) })
        {
            string token = PublisherServer.SignIn.Issue(app.Store, account);
            using var device = new Device(app.ServerUrl, folder, view: "prolibro-prolibro://prolibro/login?token=" + token);
            JToken data = device.Send("application/initialize", new { width = 1080, height = 1920 })["Data"];
            JToken login = data["Libraries"].Single()["Login"];
            Assert.Equal((token, (int)result), ((string)login["UsedToken"], (int)login["Result"]));
            Assert.Equal("prolibro-prolibro://prolibro/login?", (string)data["HeldArgUrl"]);
        }
        Directory.Delete(folder, true);
    }

    /// <summary>A book's HTML resource asked for natively opens in the media panel (the second web view), brought to the front.</summary>
    [Fact]
    public void BookResourceOpensInTheMediaPanel()
    {
        Guid session = app.Login("alice", "alice-pass");
        int book = app.OpenBook(session);
        var media = RALROZA.AndroidReader.Activities.MainActivity.Instance.MediaBrowser;
        var pages = new ConcurrentQueue<string>();
        Action<Android.Webkit.WebView, string, string, byte[]> loaded = (view, url, mime, content) =>
        {
            if (view == media && content != null)
                pages.Enqueue(mime + " " + System.Text.Encoding.UTF8.GetString(content));
        };
        Android.StandIn.Device.PageLoaded += loaded;
        try
        {
            // Resource 4 of the book is its "about" page (HTML).
            Assert.Equal(200, (int)app.Send("resource/nativeResourceRequest", new { StringData = "4", IsRawUrl = false }, session, book)["Status"]);
        }
        finally
        {
            Android.StandIn.Device.PageLoaded -= loaded;
        }
        Assert.Contains(pages, p => p.StartsWith("text/html") && p.Contains("<h1>The Lighthouse Keeper</h1>"));
        Assert.Equal(Android.Views.ViewStates.Visible, media.Visibility);
    }

    /// <summary>
    /// A book's PDF asked for natively is saved in the app's MediaFiles and offered in a dialog; View opens a chooser on
    /// the saved file's FileProvider URI (the manifest's provider authority).
    /// </summary>
    [Fact]
    public void BookDocumentIsSavedAndViewedThroughAChooser()
    {
        Guid session = app.Login("alice", "alice-pass");
        int book = app.OpenBook(session);
        Notices.Clear();
        // Resource 7 of The Lighthouse Keeper is its logbook, a PDF.
        Assert.Equal(200, (int)app.Send("resource/nativeResourceRequest", new { StringData = "7", IsRawUrl = false }, session, book)["Status"]);
        string media = Path.Combine(RALROZA.AndroidReader.Activities.MainActivity.Instance.GetExternalFilesDir(null).AbsolutePath, "MediaFiles");
        string saved = Path.GetFileName(Directory.GetFiles(media, "logbook.*").Single());
        Assert.StartsWith("%PDF-", File.ReadAllText(Path.Combine(media, saved)));
        Assert.Contains(Notices, n => n.StartsWith("dialog \"Open the document\" items [View | Share]"));
        app.Post("!choose 1");
        Assert.True(SpinWait.SpinUntil(() => Notices.Any(n => n.Contains("act=android.intent.action.CHOOSER")), TimeSpan.FromSeconds(10)));
        Assert.Contains($"act=android.intent.action.VIEW dat=content://com.prolibro.prolibro.fileProvider/files/{saved} ", Notices.Single(n => n.Contains("CHOOSER")));
    }

    /// <summary>A book's MP4 asked for natively is written to a file and played from it in the media VideoView.</summary>
    [Fact]
    public void BookVideoPlaysInTheMediaVideoView()
    {
        Guid session = app.Login("alice", "alice-pass");
        int book = app.OpenBook(session);
        Notices.Clear();
        // Resource 8 of The Lighthouse Keeper is an MP4 (placeholder bytes).
        Assert.Equal(200, (int)app.Send("resource/nativeResourceRequest", new { StringData = "8", IsRawUrl = false }, session, book)["Status"]);
        string played = Notices.Single(n => n.StartsWith("video starts: file://"))["video starts: file://".Length..];
        Assert.Equal("ftyp", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(played), 4, 4));
        Assert.Equal(Android.Views.ViewStates.Visible, RALROZA.AndroidReader.Activities.MainActivity.Instance.MediaVideoViewer.Visibility);
    }

    /// <summary>
    /// The page's requests for a picture and the font of the open book (https://build/x_y_VERSIONREF_ID) are answered
    /// through the router, each with its media type.
    /// </summary>
    [Fact]
    public void BookPictureAndFontAreServedWithTheirMediaTypes()
    {
        Guid session = app.Login("alice", "alice-pass");
        int book = app.OpenBook(session);
        string versionRef = (string)app.Send("library/update", new { fullRefresh = false }, session)["Data"]["LibraryCells"]
            .SelectMany(c => c["OtherVersions"]).First(v => (int)v["VersionId"] == book)["VersionRef"];
        var main = RALROZA.AndroidReader.Activities.MainActivity.Instance.MainBrowser;
        var served = new ConcurrentDictionary<string, (string Mime, byte[] Content)>();
        Action<Android.Webkit.WebView, string, string, byte[]> loaded = (view, url, mime, content) =>
        {
            if (view == main)
                served[url] = (mime, content);
        };
        Android.StandIn.Device.PageLoaded += loaded;
        try
        {
            // Resource 3 of the book is a PNG picture, 6 its WOFF2 type face, 9 an SVG chart.
            foreach (int id in new[] { 3, 6, 9 })
                main.LoadUrl($"https://build/book_resource_{versionRef}_{id}");
        }
        finally
        {
            Android.StandIn.Device.PageLoaded -= loaded;
        }
        var picture = served[$"https://build/book_resource_{versionRef}_3"];
        // Media types are case-insensitive; the router spells the picture's with the type's name.
        Assert.Equal("image/png", picture.Mime, ignoreCase: true);
        Assert.Equal("PNG", System.Text.Encoding.ASCII.GetString(picture.Content, 1, 3));
        var font = served[$"https://build/book_resource_{versionRef}_6"];
        Assert.Equal(("font/woff2", "wOF2"), (font.Mime, System.Text.Encoding.ASCII.GetString(font.Content, 0, 4)));
        Assert.Equal("image/svg+xml", served[$"https://build/book_resource_{versionRef}_9"].Mime);
    }

    /// <summary>Every tenth library/openVersion answer asks the store for a review, once (each open waits for its loading's end, as the page does).</summary>
    [Fact]
    public void StoreReviewIsAskedAfterTenBookOpens()
    {
        Guid session = app.Login("alice", "alice-pass");
        app.OpenBook(session);
        Notices.Clear();
        for (int i = 0; i < 10; i++)
            app.OpenBook(session);
        Thread.Sleep(200);
        Assert.Single(Notices, n => n == "store review requested");
    }

    /// <summary>
    /// Leaving the app tells the page to save its place (LibraryClosed on the book's access socket); the page saves it;
    /// back in the app the book is still open and opens at that place.
    /// </summary>
    [Fact]
    public void PauseThenResumeKeepsTheReadingPosition()
    {
        Guid session = app.Login("alice", "alice-pass");
        int book = app.OpenBook(session);
        string access = (string)app.Send("library/openVersion", new { versionId = book }, session)["Data"]["CheckAccessId"];
        JObject closed = app.SendRaw("!leave", m => (string)m["Sequence"] == access);
        Assert.Equal((int)RALROZA.Utility.Enums.AccessResult.LibraryClosed, (int)closed["Data"]);
        Assert.Equal(200, (int)app.Send("actions/appClosure/create", new { HeadId = 2, Percentage = 30 }, session, book)["Status"]);
        app.Post("!return");
        JObject position = app.Send("content/getLastPosition", new { }, session, book);
        Assert.Equal(2, (int)position["Data"]["TargetHeadId"]);
        Assert.Equal(30, (int)position["Data"]["RelativeOffset"]);
    }

    /// <summary>application/shutdown opens the redirect URL (or the store page when it cannot) and ends the app: run in its own host.</summary>
    [Theory]
    [InlineData("https://updates.example/reader", "dat=https://updates.example/reader")]
    [InlineData(null, "dat=http://play.google.com/store/apps/details?id=")]
    public void ShutdownOpensTheRedirectAndEndsTheApp(string redirect, string opened)
    {
        string data = Path.Combine(Path.GetTempPath(), "RALROZA.Tests-shutdown-" + Guid.NewGuid().ToString("N"));
        var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var arg in new[] { typeof(AndroidHost.Program).Assembly.Location, "--data", data, "--wait", "20", app.ServerUrl })
            start.ArgumentList.Add(arg);
        using var host = Process.Start(start);
        var stderr = host.StandardError.ReadToEndAsync();
        host.StandardInput.WriteLine("{\"url\":\"application/initialize\",\"sequence\":\"1\",\"data\":{}}");
        host.StandardInput.WriteLine(new JObject { ["url"] = "application/shutdown", ["sequence"] = "2", ["data"] = new JObject { ["RedirectUrl"] = redirect } }.ToString(Newtonsoft.Json.Formatting.None));
        string stdout = host.StandardOutput.ReadToEnd();
        Assert.True(host.WaitForExit(60000));
        output.WriteLine(stderr.Result);
        output.WriteLine(stdout);
        Assert.Contains(opened, stderr.Result);
        Assert.Equal(0, host.ExitCode);
        Directory.Delete(data, true);
    }
}
