using System.Collections.Concurrent;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace RALROZA.Tests;

/// <summary>
/// The publisher's announcements: downloaded by library/update, then read, opened, marked read, commented and rated.
/// The server's sample data has two: "Second edition of The Lighthouse Keeper" and "Reading week timetable" (with a
/// text attachment).
/// </summary>
[Collection("App")]
public class AnnouncementTests(App app)
{
    private const string Edition = "Second edition of The Lighthouse Keeper";
    private const string Timetable = "Reading week timetable";

    [Fact]
    public void LibraryUpdateDownloadsTheAnnouncements()
    {
        Guid session = app.Login("bob", "bob-pass");
        JObject update = app.Send("library/update", new { FullRefresh = true }, session);
        Assert.Equal(200, (int)update["Status"]);
        Assert.False(string.IsNullOrEmpty((string)update["Data"]["AnnouncementSocket"]));
        // One poll a session: the next update answers the same socket (many polls saving at once hung the app).
        Assert.Equal((string)update["Data"]["AnnouncementSocket"], (string)app.Send("library/update", new { FullRefresh = true }, session)["Data"]["AnnouncementSocket"]);

        JArray all = Announcements(session);
        JToken timetable = all.Single(a => (string)a["Announcement"]["Title"] == Timetable);
        Assert.Contains(all, a => (string)a["Announcement"]["Title"] == Edition);
        Assert.Equal(1, (int)timetable["NumberOfAttachments"]);
        Assert.Equal("events", (string)timetable["Tags"].Single()["Value"]);
    }

    [Fact]
    public void NewAnnouncementIsCountedOnceByTheNextUpdate()
    {
        Guid session = app.Login("bob", "bob-pass");
        app.Send("library/update", new { FullRefresh = true }, session);
        string title = "Notice " + Guid.NewGuid().ToString("N");
        lock (app.Store.Sync)
        {
            app.Store.Announcements.Add(new PublisherServer.AnnouncementRec
            {
                Id = PublisherServer.Store.NextId(app.Store.Announcements, a => a.Id), Ref = Guid.NewGuid(), PublisherId = 1, Title = title,
                Content = "A new notice.", AllowComments = false, AllowScoreDisplay = false, Modified = DateTime.UtcNow
            });
        }

        JObject first = app.Send("library/update", new { FullRefresh = true }, session);
        // The session's 30-second poll may have counted it first.
        Assert.True((int)first["Data"]["NewAnnouncementCount"] >= 1
            || app.Wait(m => (string)m["Url"] == "AnnouncementSocket" && (int?)m["Data"]?["AnnouncementsToNotify"] >= 1, TimeSpan.FromSeconds(1)) != null);
        Assert.Contains(Announcements(session), a => (string)a["Announcement"]["Title"] == title);
        JObject second = app.Send("library/update", new { FullRefresh = true }, session);
        Assert.Equal(0, (int)second["Data"]["NewAnnouncementCount"]);
    }

    /// <summary>
    /// On a device of its own: the device's users share its announcement table, and the shared app's polls for bob would
    /// store bob's read state of the same announcement.
    /// </summary>
    [Fact]
    public void AnnouncementMarkedReadStaysReadAfterTheNextUpdate()
    {
        string folder = Path.Combine(Path.GetTempPath(), "RALROZA.Tests-read-" + Guid.NewGuid().ToString("N"));
        using (var device = new Device(app.ServerUrl, folder))
        {
            device.Send("application/initialize", new { width = 1080, height = 1920 });
            Guid session = (Guid)device.Send("login/login", new { username = "alice", password = "alice-pass", rememberMe = false, libraryKey = App.Brand })["Data"]["Session"];
            device.Send("library/update", new { FullRefresh = true }, session);
            JToken Timetable() => device.Send("announcements/getAll", new { }, session)["Data"]["Announcements"].Single(a => (string)a["Announcement"]["Title"] == AnnouncementTests.Timetable)["Announcement"];
            JToken timetable = Timetable();
            Guid reference = (Guid)timetable["TableGuid"];

            Assert.Equal(200, (int)device.Send("announcements/markAnnouncementAsRead", new { AnnouncementRef = reference }, session)["Status"]);
            lock (app.Store.Sync)
                Assert.Contains(1L, app.Store.Announcements.Single(a => a.Ref == reference).ReadBy);
            Assert.Equal(200, (int)device.Send("announcements/saveComment", new { Comment = "Read it " + Guid.NewGuid().ToString("N"), AnnouncementId = (long)timetable["TableId"] }, session)["Status"]);

            // The comment sends the announcement again with the next update (as the poll does): it stays read and keeps its attachment.
            device.Send("library/update", new { FullRefresh = true }, session);
            Assert.False((bool)Timetable()["IsNew"]);
            Assert.Single((JArray)device.Send("announcement/getAttachments", new { AnnouncementRef = reference.ToString() }, session)["Data"]["Attachments"]);
        }
        Directory.Delete(folder, true);
    }

    [Fact]
    public void AttachmentIsListedAndOpened()
    {
        Guid session = app.Login("bob", "bob-pass");
        app.Send("library/update", new { FullRefresh = true }, session);
        Guid timetable = (Guid)Announcements(session).Single(a => (string)a["Announcement"]["Title"] == Timetable)["Announcement"]["TableGuid"];

        JObject listed = app.Send("announcement/getAttachments", new { AnnouncementRef = timetable.ToString() }, session);
        Assert.Equal(200, (int)listed["Status"]);
        JToken attachment = ((JArray)listed["Data"]["Attachments"]).Single();
        Assert.Equal("timetable.txt", (string)attachment["Name"]);
        Assert.StartsWith("Monday: chapters 1-2", Encoding.UTF8.GetString((byte[])attachment["AttachmentData"]));

        var pages = new ConcurrentQueue<string>();
        Action<Android.Webkit.WebView, string, string, byte[]> loaded = (view, url, mime, content) => pages.Enqueue(content == null ? "" : Encoding.UTF8.GetString(content));
        Android.StandIn.Device.PageLoaded += loaded;
        try
        {
            JObject opened = app.Send("announcements/downloadAttachmentNative", new { AnnouncementAttachmentRef = (string)attachment["TableGuid"] }, session);
            Assert.Equal(200, (int)opened["Status"]);
            Assert.Contains(pages, p => p.StartsWith("Monday: chapters 1-2"));
        }
        finally
        {
            Android.StandIn.Device.PageLoaded -= loaded;
        }

        JObject wrong = app.Send("announcement/getAttachments", new { AnnouncementRef = "not a guid" }, session);
        Assert.Equal(500, (int)wrong["Status"]);
    }

    [Fact]
    public void CommentIsSavedAndListedAndAnEmptyOneTurnedDown()
    {
        Guid session = app.Login("bob", "bob-pass");
        app.Send("library/update", new { FullRefresh = true }, session);
        long timetable = (long)Announcements(session).Single(a => (string)a["Announcement"]["Title"] == Timetable)["Announcement"]["TableId"];
        string text = "Thanks " + Guid.NewGuid().ToString("N");

        Assert.Equal(200, (int)app.Send("announcements/saveComment", new { Comment = text, AnnouncementId = timetable }, session)["Status"]);
        JObject comments = app.Send("announcements/getComments", new { AnnouncementId = timetable }, session);
        Assert.Contains((JArray)comments["Data"]["Comments"], c => (string)c["Content"] == text);

        // The app sends an empty comment on as it is; the server turns it down and it is listed nowhere.
        app.Send("announcements/saveComment", new { Comment = "", AnnouncementId = timetable }, session);
        lock (app.Store.Sync)
            Assert.DoesNotContain(app.Store.Comments, c => c.AnnouncementId == timetable && string.IsNullOrEmpty(c.Content));
        comments = app.Send("announcements/getComments", new { AnnouncementId = timetable }, session);
        Assert.DoesNotContain((JArray)comments["Data"]["Comments"], c => string.IsNullOrEmpty((string)c["Content"]));
    }

    /// <summary>
    /// On a device of its own: in the shared app, the polls of alice's many other sessions save the scores too, each under
    /// its session's publisher, and a rating may then find no score of its own publisher to add to.
    /// </summary>
    [Fact]
    public void SecondRatingIsAnsweredAlreadyRatedWithoutTheServer()
    {
        string folder = Path.Combine(Path.GetTempPath(), "RALROZA.Tests-rating-" + Guid.NewGuid().ToString("N"));
        using (var device = new Device(app.ServerUrl, folder))
        {
            device.Send("application/initialize", new { width = 1080, height = 1920 });
            Guid session = (Guid)device.Send("login/login", new { username = "alice", password = "alice-pass", rememberMe = false, libraryKey = App.Brand })["Data"]["Session"];
            device.Send("library/update", new { FullRefresh = true }, session);
            JToken Timetable() => device.Send("announcements/getAll", new { }, session)["Data"]["Announcements"].Single(a => (string)a["Announcement"]["Title"] == AnnouncementTests.Timetable);
            Guid reference = (Guid)Timetable()["Announcement"]["TableGuid"];
            int score = (int)Timetable()["Score"];

            JObject first = device.Send("announcement/submitRating", new { Rating = 4, AnnouncementRef = reference.ToString() }, session);
            Assert.False((bool)first["Data"]["AlreadyRated"]);
            lock (app.Store.Sync)
                Assert.Equal(4, app.Store.Ratings.Single(r => r.UserId == 1 && r.AnnouncementId == 2).Value);
            Assert.Equal(score + 4, (int)Timetable()["Score"]);

            JObject second = device.Send("announcement/submitRating", new { Rating = 1, AnnouncementRef = reference.ToString() }, session);
            Assert.True((bool)second["Data"]["AlreadyRated"]);
            lock (app.Store.Sync)
                Assert.Equal(4, app.Store.Ratings.Single(r => r.UserId == 1 && r.AnnouncementId == 2).Value);
        }
        Directory.Delete(folder, true);
    }

    private JArray Announcements(Guid session)
    {
        JObject all = app.Send("announcements/getAll", new { }, session);
        Assert.Equal(200, (int)all["Status"]);
        return (JArray)all["Data"]["Announcements"];
    }
}
