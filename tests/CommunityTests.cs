using System.Collections.Concurrent;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace RALROZA.Tests;

/// <summary>
/// Tips, feedback and bulletins (user form submissions) and global notes on an opened book. The server's sample data
/// has a tip form and a bulletin form for its publisher, and two critical bulletins on The Lighthouse Keeper.
/// </summary>
[Collection("App")]
public class CommunityTests(App app)
{
    private const int Lighthouse = 1;

    [Fact]
    public void TipWithAnAttachmentIsSubmittedListedAndReadBack()
    {
        Guid session = app.Login("bob", "bob-pass");
        int book = app.OpenBook(session, Lighthouse);
        string question = "Why does the keeper count the steps? " + Guid.NewGuid().ToString("N");
        JObject definition = (JObject)app.Send("userFormSubmissions/getActiveUserFormDefinition", new { FormType = 2 }, session, book)["Data"]["UserFormDefinition"];

        JObject created = app.Send("userFormSubmissions/create", Tip(definition, question, new[] { Attachment("steps.txt", "Ninety-nine steps up.") }), session, book);
        Assert.Equal(200, (int)created["Status"]);
        Guid submissionRef;
        lock (app.Store.Sync)
        {
            var stored = app.Store.Submissions.Single(s => s.Submission.Contains(question));
            submissionRef = stored.Ref;
            Assert.Equal((Guid)definition["TableGuid"], app.Store.FormDefinitions.Single(d => d.Id == stored.DefinitionId).Ref);
            Assert.Equal("steps.txt", app.Store.Attachments.Single(a => a.SubmissionId == stored.Id).Name);
        }

        // The book's community data comes down when the book is opened again.
        book = app.OpenBook(session, Lighthouse);
        JArray all = (JArray)app.Send("userFormSubmissions/getAll", new { }, session, book)["Data"]["Submissions"];
        JToken listed = all.Single(s => (Guid)s["Submission"]["TableGuid"] == submissionRef);
        Assert.Equal((string)definition["TableGuid"], (string)listed["Definition"]["TableGuid"]);
        JObject one = app.Send("userFormSubmissions/getUserFormSubmission", new { UserFormSubmissionId = (long)listed["Submission"]["TableId"] }, session, book);
        Assert.Contains(question, (string)one["Data"]["UserForm"]["Submission"]["Submission"]);

        JObject attachments = app.Send("userFormSubmissions/getAttachments", new { UserFormSubmissionRef = submissionRef.ToString() }, session, book);
        JToken attachment = ((JArray)attachments["Data"]["Attachments"]).Single();
        Assert.Equal("Ninety-nine steps up.", Encoding.UTF8.GetString((byte[])attachment["AttachmentData"]));

        var pages = new ConcurrentQueue<string>();
        Action<Android.Webkit.WebView, string, string, byte[]> loaded = (view, url, mime, content) => pages.Enqueue(content == null ? "" : Encoding.UTF8.GetString(content));
        Android.StandIn.Device.PageLoaded += loaded;
        try
        {
            JObject opened = app.Send("userFormSubmissions/downloadAttachmentNative", new { UserFormAttachmentRef = (string)attachment["TableGuid"] }, session, book);
            Assert.Equal(200, (int)opened["Status"]);
            Assert.Contains("Ninety-nine steps up.", pages);
        }
        finally
        {
            Android.StandIn.Device.PageLoaded -= loaded;
        }
    }

    [Fact]
    public void TipTheServerTurnsDownIsQueuedAndSentWithTheNextOne()
    {
        Guid session = app.Login("alice", "alice-pass");
        int book = app.OpenBook(session, Lighthouse);
        JObject definition = (JObject)app.Send("userFormSubmissions/getActiveUserFormDefinition", new { FormType = 2 }, session, book)["Data"]["UserFormDefinition"];
        Guid almanac;
        lock (app.Store.Sync)
            almanac = app.Store.Titles.Single(t => t.Name == "A Short Garden Almanac").Ref;
        string queued = "Also about the almanac? " + Guid.NewGuid().ToString("N"), next = "About the lamp. " + Guid.NewGuid().ToString("N");

        // Alice's almanac subscription has ended: the server refuses a tip on it; the app keeps it to send again.
        JObject refused = app.Send("userFormSubmissions/create", Tip(definition, queued, new[] { Attachment("almanac.txt", "Sow in May.") }, almanac), session, book);
        Assert.Equal(200, (int)refused["Status"]);
        lock (app.Store.Sync)
            Assert.DoesNotContain(app.Store.Submissions, s => s.Submission.Contains(queued));

        Assert.Equal(200, (int)app.Send("userFormSubmissions/create", Tip(definition, next, new object[0]), session, book)["Status"]);
        lock (app.Store.Sync)
        {
            Assert.Contains(app.Store.Submissions, s => s.Submission.Contains(next));
            var sent = app.Store.Submissions.Single(s => s.Submission.Contains(queued));
            Assert.Equal("almanac.txt", app.Store.Attachments.Single(a => a.SubmissionId == sent.Id).Name);
        }
    }

    [Fact]
    public void ActiveFormDefinitionsAreShown()
    {
        Guid session = app.Login("bob", "bob-pass");
        int book = app.OpenBook(session, Lighthouse);

        JObject values = app.Send("userFormSubmissions/setCommunityValues", new { }, session, book);
        Assert.True((bool)values["Data"]["IsTipsAvailable"]);
        Assert.True((bool)values["Data"]["IsBulletinsAvailable"]);
        Assert.False((bool)values["Data"]["IsFeedbackAvailable"]);

        JObject tip = app.Send("userFormSubmissions/getActiveUserFormDefinition", new { FormType = 2 }, session, book);
        Assert.Contains("\"required\":[\"question\"]", (string)tip["Data"]["UserFormDefinition"]["DataSchema"]);
        JObject feedback = app.Send("userFormSubmissions/getActiveUserFormDefinition", new { FormType = 3 }, session, book);
        Assert.Equal(500, (int)feedback["Status"]);
    }

    [Fact]
    public void CriticalBulletinsAreShownOnceEachThenNone()
    {
        Guid session = app.Login("alice", "alice-pass");
        int book = app.OpenBook(session, Lighthouse);

        JToken first = app.Send("userFormSubmissions/getNextCriticalSubmission", new { UserFormSubmissionRef = Guid.Empty }, session, book)["Data"]["Submission"];
        Assert.Contains("misprinted date", (string)first["Submission"]["Submission"]);
        Guid firstRef = (Guid)first["Submission"]["TableGuid"];

        JToken second = app.Send("userFormSubmissions/getNextCriticalSubmission", new { UserFormSubmissionRef = firstRef }, session, book)["Data"]["Submission"];
        Assert.Contains("logbook pages", (string)second["Submission"]["Submission"]);
        lock (app.Store.Sync)
            Assert.Contains(1L, app.Store.Submissions.Single(s => s.Ref == firstRef).ReadBy);

        JToken none = app.Send("userFormSubmissions/getNextCriticalSubmission", new { UserFormSubmissionRef = (Guid)second["Submission"]["TableGuid"] }, session, book)["Data"]["Submission"];
        Assert.Equal(JTokenType.Null, none.Type);
    }

    [Fact]
    public void GlobalNotePutByOneUserIsReadByAnother()
    {
        Guid alice = app.Login("alice", "alice-pass");
        int aliceBook = app.OpenBook(alice, Lighthouse);
        string text = "Errata: the storm was in March. " + Guid.NewGuid().ToString("N");

        JObject put = app.Send("globalNotes/putGlobalNote", new
        {
            FirstDocId = 1, FirstWordCount = 2, FirstOffset = 0, SecondDocId = 1, SecondWordCount = 6, SecondOffset = 0,
            Note = new { Note = text }
        }, alice, aliceBook);
        Assert.Equal(200, (int)put["Status"]);
        // A second note, over two chapters: each of the three ranges is stored and read back on its own.
        JObject second = app.Send("globalNotes/putGlobalNote", new
        {
            FirstDocId = 1, FirstWordCount = 10, FirstOffset = 0, SecondDocId = 2, SecondWordCount = 3, SecondOffset = 0,
            Note = new { Note = "Two chapters. " + text }
        }, alice, aliceBook);
        Assert.Equal(200, (int)second["Status"]);
        lock (app.Store.Sync)
        {
            var stored = app.Store.GlobalNotes.Single(n => n.Note == text);
            Assert.Equal("Global Note", stored.Name);
            Assert.Equal(1, stored.Ranges.Single().DocumentId);
            Assert.Equal(new[] { 1, 2 }, app.Store.GlobalNotes.Single(n => n.Note == "Two chapters. " + text).Ranges.Select(x => x.DocumentId));
        }

        Guid bob = app.Login("bob", "bob-pass");
        int bobBook = app.OpenBook(bob, Lighthouse);
        JArray notes = (JArray)app.Send("globalNotes/getGlobalNotes", new { }, bob, bobBook)["Data"]["Notes"];
        JToken note = notes.Single(n => (string)n["Note"]["Note"] == text);
        Assert.Equal(1, (int)note["Ranges"].Single()["DocumentId"]);
        JToken both = notes.Single(n => (string)n["Note"]["Note"] == "Two chapters. " + text);
        Assert.Equal(new[] { 1, 2 }, both["Ranges"].Select(x => (int)x["DocumentId"]).OrderBy(x => x));

        JObject outside = app.Send("globalNotes/putGlobalNote", new
        {
            FirstDocId = 1, FirstWordCount = 2, FirstOffset = 0, SecondDocId = 1, SecondWordCount = 100000, SecondOffset = 0,
            Note = new { Note = "beyond the end" }
        }, alice, aliceBook);
        Assert.Equal(500, (int)outside["Status"]);

        // A note the server refuses (alice's subscription has just ended) is not answered as saved.
        PublisherServer.SubscriptionRec subscription;
        DateTime end;
        lock (app.Store.Sync)
        {
            subscription = app.Store.Subscription(app.Store.Users.Single(u => u.UserName == "alice"), app.Store.Titles.Single(t => t.Name == "The Lighthouse Keeper"));
            end = subscription.End;
            subscription.End = DateTime.UtcNow.AddDays(-1);
        }
        try
        {
            JObject refused = app.Send("globalNotes/putGlobalNote", new
            {
                FirstDocId = 1, FirstWordCount = 2, FirstOffset = 0, SecondDocId = 1, SecondWordCount = 6, SecondOffset = 0,
                Note = new { Note = "refused" }
            }, alice, aliceBook);
            Assert.Equal(500, (int)refused["Status"]);
        }
        finally
        {
            lock (app.Store.Sync)
                subscription.End = end;
        }
    }

    [Fact]
    public void GlobalNotesPutAtOnceAreAllSaved()
    {
        // Each put syncs the book's notes (delete, then insert what came since the last sync); two at once collided.
        var readers = new[] { app.Login("alice", "alice-pass"), app.Login("bob", "bob-pass") }.Select(s => (session: s, book: app.OpenBook(s, Lighthouse))).ToList();
        var sequences = Enumerable.Range(0, 6).Select(i =>
        {
            var (session, book) = readers[i % 2];
            string sequence = "note" + Guid.NewGuid().ToString("N");
            app.Post(new JObject
            {
                ["url"] = "globalNotes/putGlobalNote", ["sequence"] = sequence, ["session"] = session.ToString(), ["brandKey"] = App.Brand, ["bookId"] = book,
                ["data"] = JObject.FromObject(new { FirstDocId = 1, FirstWordCount = 1, FirstOffset = 0, SecondDocId = 2, SecondWordCount = 3, SecondOffset = 0, Note = new { Note = "At once " + i } })
            }.ToString(Newtonsoft.Json.Formatting.None));
            return sequence;
        }).ToList();
        Assert.All(sequences, sequence => Assert.Equal(200, (int)app.Wait(m => (string)m["Sequence"] == sequence, TimeSpan.FromSeconds(60))["Status"]));
    }

    [Fact]
    public void SubmissionOverItsCodesLimitsIsRefused()
    {
        Guid session = app.Login("bob", "bob-pass");
        int book = app.OpenBook(session, Lighthouse);
        JObject definition = (JObject)app.Send("userFormSubmissions/getActiveUserFormDefinition", new { FormType = 2 }, session, book)["Data"]["UserFormDefinition"];
        string question = "Six attachments " + Guid.NewGuid().ToString("N");

        var six = Enumerable.Range(1, 6).Select(i => Attachment($"a{i}.txt", "attachment " + i)).ToArray();
        JObject refused = app.Send("userFormSubmissions/create", Tip(definition, question, six), session, book);
        Assert.Equal(500, (int)refused["Status"]);
        JObject tooBig = app.Send("userFormSubmissions/create", Tip(definition, question, new[] { Attachment("big.txt", new string('x', 2 * 1024 * 1024 + 1)) }), session, book);
        Assert.Equal(500, (int)tooBig["Status"]);
        lock (app.Store.Sync)
            Assert.DoesNotContain(app.Store.Submissions, s => s.Submission.Contains(question));
    }

    private static object Tip(JObject definition, string question, object[] attachments, params Guid[] associatedTitles) => new
    {
        DocumentId = 1,
        UserForm = new
        {
            Submission = new { Submission = new JObject { ["question"] = question }.ToString(Newtonsoft.Json.Formatting.None), UserFormDefinitionId = (long)definition["TableId"] },
            Definition = new { TableGuid = (Guid)definition["TableGuid"] },
            Attachments = attachments,
            AssociatedTitles = associatedTitles
        }
    };

    private static object Attachment(string name, string text) => new
    {
        Name = name, AttachmentExtension = Path.GetExtension(name), AttachmentData = Encoding.UTF8.GetBytes(text), TableGuid = Guid.NewGuid()
    };
}
