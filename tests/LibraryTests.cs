using Newtonsoft.Json.Linq;
using Xunit;

namespace RALROZA.Tests;

/// <summary>
/// The library's jobs as the page drives them: the user's titles, the store, download with pause and resume, delete,
/// open and close. Sample data: alice and bob read The Lighthouse Keeper (TitleId 1: versions 1 and 2); bob also reads
/// A Short Garden Almanac (TitleId 2), whose subscription for alice is past its end date. The tests that download,
/// pause and delete use bob's Almanac, which no other user has, and leave The Lighthouse Keeper's current version on the device.
/// </summary>
[Collection("App")]
public class LibraryTests(App app)
{
    private const int Lighthouse = 1, Almanac = 2;

    private JArray Cells(Guid session)
    {
        JObject update = app.Send("library/update", new { fullRefresh = true }, session);
        Assert.Equal(200, (int)update["Status"]);
        return (JArray)update["Data"]["LibraryCells"];
    }

    private JToken Version(Guid session, int titleId, int? versionId = null)
    {
        JToken cell = Cells(session).Single(c => (int)c["TitleId"] == titleId);
        return versionId == null ? cell["CurrentVersion"] : cell["OtherVersions"].Single(v => (int)v["VersionId"] == versionId);
    }

    private List<JObject> Download(Guid session, int versionId)
    {
        JObject started = app.Send("library/downloadVersion", new { versionId }, session);
        Assert.Equal(200, (int)started["Status"]);
        return started["Data"] is JObject data ? app.SocketToEnd((string)data["DownloadId"], TimeSpan.FromMinutes(2)) : new List<JObject>();
    }

    [Fact]
    public void LibraryListsTheUsersTitlesAndTheAppDropsTheExpiredOne()
    {
        Guid alice = app.Login("alice", "alice-pass");
        JArray cells = Cells(alice);
        // The server sends alice's Almanac subscription with its past end date: the app's own check leaves it out.
        Assert.Equal(new[] { "The Lighthouse Keeper" }, cells.Select(c => (string)c["CurrentVersion"]["VersionInfo"]["Title"]));
        Assert.Contains(Cells(app.Login("bob", "bob-pass")), c => (string)c["CurrentVersion"]["VersionInfo"]["Title"] == "A Short Garden Almanac");

        Guid userRef;
        lock (app.Store.Sync)
            userRef = app.Store.Users.Single(u => u.UserName == "alice").Ref;
        Assert.Equal(userRef, (Guid)app.Send("library/getUserRef", null, alice)["Data"]["UserRef"]);
    }

    [Fact]
    public void StoreListsThePublishersTitlesTheUserCannotRead()
    {
        // The page installs its library first; that gives the session its publisher.
        Assert.Equal(200, (int)app.Send("application/addLibraryConfig", new { brandKey = App.Brand })["Status"]);
        Guid alice = app.Login("alice", "alice-pass");
        JObject flow = app.Send("library/flowAvailableTitles", new { batches = Array.Empty<object>() }, alice);
        Assert.Equal(200, (int)flow["Status"]);
        Assert.Equal(new[] { "A Short Garden Almanac" }, flow["Data"]["Batches"][0]["Nodes"].Select(c => (string)c["CurrentVersion"]["VersionInfo"]["Title"]));
    }

    [Fact]
    public void BookIsDownloadedWithProgressAndDeleted()
    {
        Guid bob = app.Login("bob", "bob-pass");
        int versionId = (int)Version(bob, Almanac)["VersionId"];
        if ((bool)Version(bob, Almanac)["IsDownloaded"])
            app.Send("library/deleteVersion", new { versionId }, bob);

        // The progress reaches its total.
        List<JObject> messages = Download(bob, versionId);
        Assert.All(messages, m => Assert.Equal(JTokenType.Null, m["Error"].Type));
        Assert.Contains(messages, m => m["Data"] is JObject d && (long)d["RowTotal"] > 1 && (long)d["RowCTR"] == (long)d["RowTotal"]);
        Assert.True((bool)Version(bob, Almanac)["IsDownloaded"]);

        JObject deleted = app.Send("library/deleteVersion", new { versionId }, bob);
        Assert.Equal(200, (int)deleted["Status"]);
        Assert.False((bool)Version(bob, Almanac)["IsDownloaded"]);
        Assert.Contains("NotDownloaded", (string)app.Send("library/openVersion", new { versionId }, bob)["Error"]["Message"]);
    }

    /// <summary>
    /// On a slow line a download paused while its rows come in stops short of its total and the book is not on the device;
    /// downloading again resumes it where it stopped, to the end.
    /// </summary>
    [Fact]
    public void DownloadIsPausedAndResumed()
    {
        Guid bob = app.Login("bob", "bob-pass");
        int versionId = (int)Version(bob, Almanac)["VersionId"];
        if ((bool)Version(bob, Almanac)["IsDownloaded"])
            app.Send("library/deleteVersion", new { versionId }, bob);

        app.Replies.ChunkPace = TimeSpan.FromMilliseconds(200);
        try
        {
            string socket = (string)app.Send("library/downloadVersion", new { versionId }, bob)["Data"]["DownloadId"];
            // Paused once the book file is in and its rows are coming.
            Assert.NotNull(app.Wait(m => (string)m["Sequence"] == socket && m["Data"] is JObject d && (long)d["LastTableId"] == (long)RALROZA.Common.TableRef.BookTable, TimeSpan.FromMinutes(1)));
            Assert.True((bool)app.Send("library/pauseDownload", new { versionId }, bob)["Data"]["State"]["IsPaused"]);
            List<JObject> messages = app.SocketToEnd(socket, TimeSpan.FromMinutes(1));
            Assert.All(messages, m => Assert.Equal(JTokenType.Null, m["Error"].Type));
            Assert.True((bool)messages.Last(m => m["Data"] is JObject)["Data"]["IsPaused"]);
        }
        finally
        {
            app.Replies.ChunkPace = TimeSpan.Zero;
        }
        Assert.False((bool)Version(bob, Almanac)["IsDownloaded"]);

        List<JObject> resumed = Download(bob, versionId);
        Assert.All(resumed, m => Assert.Equal(JTokenType.Null, m["Error"].Type));
        Assert.True((long)resumed.First(m => m["Data"] is JObject)["Data"]["RowCTR"] > 0);
        Assert.True((bool)Version(bob, Almanac)["IsDownloaded"]);
        Assert.Equal(200, (int)app.Send("library/deleteVersion", new { versionId }, bob)["Status"]);
    }

    /// <summary>
    /// With both versions of The Lighthouse Keeper on the device, only the newest stays. On a device of its own: in the
    /// shared app, other tests' sessions keep reading the first version.
    /// </summary>
    [Fact]
    public void OutdatedVersionsAreDeleted()
    {
        string folder = Path.Combine(Path.GetTempPath(), "RALROZA.Tests-outdated-" + Guid.NewGuid().ToString("N"));
        using (var device = new Device(app.ServerUrl, folder))
        {
            device.Send("application/initialize", new { width = 1080, height = 1920 });
            Guid alice = (Guid)device.Send("login/login", new { username = "alice", password = "alice-pass", rememberMe = false, libraryKey = App.Brand })["Data"]["Session"];
            // Polled without a full refresh: a refresh reloads the user's versions while a download reads them (the download can fail).
            bool Downloaded(int versionId, bool fullRefresh = false) => (bool)device.Send("library/update", new { fullRefresh }, alice)["Data"]["LibraryCells"]
                .Single(c => (int)c["TitleId"] == Lighthouse)["OtherVersions"].Single(v => (int)v["VersionId"] == versionId)["IsDownloaded"];
            Assert.False(Downloaded(1, true));
            foreach (int versionId in new[] { 1, 2 })
            {
                Assert.Equal(200, (int)device.Send("library/downloadVersion", new { versionId }, alice)["Status"]);
                for (int i = 0; i < 120 && !Downloaded(versionId); i++)
                    Thread.Sleep(500);
            }
            Assert.True(Downloaded(1));

            // Refused while a download is still active (its last steps run after the book is on the device).
            for (int i = 0; i < 60 && (int)device.Send("library/deleteOutdatedVersions", null, alice)["Status"] != 200; i++)
                Thread.Sleep(500);
            Assert.False(Downloaded(1));
            Assert.True(Downloaded(2));
        }
        Directory.Delete(folder, true);
    }

    [Fact]
    public void BookOpensWithItsSocketsAndCloses()
    {
        Guid alice = app.Login("alice", "alice-pass");
        int book = app.OpenBook(alice);
        JObject check = app.Send("library/versionAccessCheck", new { versionId = book, assertOpen = true }, alice);
        Assert.Equal((int)RALROZA.Utility.Enums.AccessResult.OK, (int)check["Data"]["Result"]);

        JObject open = app.Send("library/openVersion", new { versionId = book }, alice);
        Assert.Equal(200, (int)open["Status"]);
        Assert.NotNull((string)open["Data"]["ProfessorSocketId"]);
        app.SocketToEnd((string)open["Data"]["DownloadId"], TimeSpan.FromMinutes(1));

        Assert.Equal(200, (int)app.Send("library/closeVersion", new { versionId = book }, alice)["Status"]);
        // Closing stops the book's access check, whose socket then ends.
        app.SocketToEnd((string)open["Data"]["CheckAccessId"], TimeSpan.FromSeconds(10));

        // Open again: another session of alice's opening and closing it takes it out of the pool, so opening it here
        // once more replaces this session's access check; the replaced one must not unlist the new one, which closing ends.
        app.OpenBook(alice);
        Guid other = app.Login("alice", "alice-pass");
        app.OpenBook(other);
        Assert.Equal(200, (int)app.Send("library/closeVersion", new { versionId = book }, other)["Status"]);
        JObject reopened = app.Send("library/openVersion", new { versionId = book }, alice);
        app.SocketToEnd((string)reopened["Data"]["DownloadId"], TimeSpan.FromMinutes(1));
        Assert.Equal(200, (int)app.Send("library/closeVersion", new { versionId = book }, alice)["Status"]);
        app.SocketToEnd((string)reopened["Data"]["CheckAccessId"], TimeSpan.FromSeconds(10));
    }

    [Fact]
    public void BookOpenedByAnotherUserOpensForThisOneToo()
    {
        int aliceBook = app.OpenBook(app.Login("alice", "alice-pass"));
        Assert.Equal(aliceBook, app.OpenBook(app.Login("bob", "bob-pass")));
    }

    [Fact]
    public void UnknownVersionIsRefused()
    {
        Guid bob = app.Login("bob", "bob-pass");
        JObject open = app.Send("library/openVersion", new { versionId = 999 }, bob);
        Assert.Equal(500, (int)open["Status"]);
        Assert.Contains("NotOwned", (string)open["Error"]["Message"]);
        Assert.Equal((int)RALROZA.Utility.Enums.AccessResult.NotOwned, (int)app.Send("library/versionAccessCheck", new { versionId = 999 }, bob)["Data"]["Result"]);
    }

    [Fact]
    public void TitleIsMarkedAndUnmarkedAsFavourite()
    {
        Guid alice = app.Login("alice", "alice-pass");
        Assert.True((bool)app.Send("library/userFavouriteTitles", new { titleId = Lighthouse, isFavourite = false }, alice)["Data"]);
        Assert.True((bool)Cells(alice).Single(c => (int)c["TitleId"] == Lighthouse)["IsFavourite"]);
        Assert.True((bool)app.Send("library/userFavouriteTitles", new { titleId = Lighthouse, isFavourite = true }, alice)["Data"]);
        Assert.False((bool)Cells(alice).Single(c => (int)c["TitleId"] == Lighthouse)["IsFavourite"]);
    }
}
