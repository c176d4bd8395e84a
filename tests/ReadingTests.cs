using Newtonsoft.Json.Linq;
using Xunit;

namespace RALROZA.Tests;

/// <summary>
/// Reading an opened book (alice, The Lighthouse Keeper first edition: 1 The Keeper, 2 The Storm, 3 The Logbook;
/// resources 1 search fields, 2 style sheet, 3 a PNG picture).
/// </summary>
[Collection("App")]
public class ReadingTests(App app)
{
    private const int Book = 1;

    private Guid Open()
    {
        Guid session = app.Login("alice", "alice-pass");
        app.OpenBook(session, version: Book);
        return session;
    }

    private static int[] Heads(JToken nodes) => nodes.Select(n => (int)n["HeadId"]).ToArray();

    [Fact]
    public void Book_OpensAtItsFirstPage_ThenWhereItWasClosed()
    {
        Guid session = Open();
        JObject first = app.Send("content/getLastPosition", new { }, session, Book);
        Assert.Equal(200, (int)first["Status"]);
        Assert.Equal(1, (int)first["Data"]["TargetHeadId"]);
        Assert.Equal(0, (int)first["Data"]["RelativeOffset"]);
        Assert.Equal(new[] { 1, 2, 3 }, Heads(first["Data"]["Nodes"]));
        Assert.Contains("Every evening at dusk", (string)first["Data"]["Nodes"][0]["Content"]);

        Assert.Equal(200, (int)app.Send("actions/appClosure/create", new { HeadId = 3, Percentage = 40 }, session, Book)["Status"]);
        JObject again = app.Send("content/getLastPosition", new { }, session, Book);
        Assert.Equal(3, (int)again["Data"]["TargetHeadId"]);
        Assert.Equal(40, (int)again["Data"]["RelativeOffset"]);
    }

    [Fact]
    public void PersistentDocumentId_GivesItsChaptersHead()
    {
        Guid session = Open();
        Assert.Equal(2, (int)app.Send("content/convertPersistentDoc", new { PersistentDoc = "storm" }, session, Book)["Data"]["HeadId"]);
        Assert.Equal(-1, (int)app.Send("content/convertPersistentDoc", new { PersistentDoc = "harbour" }, session, Book)["Data"]["HeadId"]);
    }

    [Fact]
    public void Flow_GivesTheNextAndPreviousDocuments()
    {
        Guid session = Open();
        JObject answer = app.Send("content/flow", new
        {
            Batches = new object[]
            {
                new { Action = "Append", AnchorMainId = 1, TargetMainId = 1, BatchSize = 2 },
                new { Action = "Prepend", AnchorMainId = 3, TargetMainId = 3, BatchSize = 2 }
            }
        }, session, Book);
        Assert.Equal(200, (int)answer["Status"]);
        Assert.Equal(new[] { 2, 3 }, Heads(answer["Data"]["Batches"][0]["Nodes"]));
        Assert.Equal(new[] { 1, 2 }, Heads(answer["Data"]["Batches"][1]["Nodes"]));

        JObject wrong = app.Send("content/flow", new { Batches = new[] { new { Action = "Append", AnchorMainId = 1, TargetMainId = 9, BatchSize = 2 } } }, session, Book);
        Assert.Equal("The batch was not in a proper format.", (string)wrong["Error"]["Message"]);
    }

    [Fact]
    public void Navigate_ToAHeader_ARange_AnAnnotation_AndALink()
    {
        Guid session = Open();
        JObject header = app.Send("content/navigate", new { Type = "Header", HeadId = 3 }, session, Book);
        Assert.Equal(3, (int)header["Data"]["TargetHeadId"]);
        Assert.Equal(3, (int)header["Data"]["TargetMainId"]);

        // A link to words 2..4 of The Storm: those words are marked in the page.
        JObject range = app.Send("content/navigate", new { Type = "Range", HeadId = 2, NavigationRange = new { StartHeadId = 2, StartTermIndex = 2, EndHeadId = 2, EndTermIndex = 4 } }, session, Book);
        Assert.Equal(".LINK", (string)range["Data"]["Selector"]);
        Assert.Contains("LINK", (string)range["Data"]["Nodes"].First(n => (int)n["HeadId"] == 2)["Content"]);
        // A link from The Storm into The Logbook: each chapter comes once, The Logbook with its words marked.
        JObject across = app.Send("content/navigate", new { Type = "Range", HeadId = 2, NavigationRange = new { StartHeadId = 2, StartTermIndex = 2, EndHeadId = 3, EndTermIndex = 3 } }, session, Book);
        Assert.Equal(new[] { 1, 2, 3 }, Heads(across["Data"]["Nodes"]));
        Assert.Contains("LINK", (string)across["Data"]["Nodes"][2]["Content"]);

        // A note on The Logbook: navigating to it opens its head.
        int type = (int)app.Send("annotationTypes/create", new { Name = "Marked", Colour = "#ffcc00" }, session, Book)["Data"]["AnnotationType"]["Id"];
        int note = (int)app.Send("annotations/create", new { FirstDocId = 3, FirstWordCount = 2, FirstOffset = 0, SecondDocId = 3, SecondWordCount = 4, SecondOffset = 0, AnnotationTypeId = type, Note = "" }, session, Book)["Data"]["Annotation"]["Id"];
        Assert.Equal(3, (int)app.Send("content/navigate", new { Type = "Annotation", AnnoId = note }, session, Book)["Data"]["TargetHeadId"]);

        // A pop-up link answers with a redirect to navigate, which the page follows.
        JObject link = app.Send("content/handleLink", new { Action = "POP", Target = 3 }, session, Book);
        Assert.Equal("content/navigate", (string)link["RedirectUrl"]);
        JObject followed = app.Send((string)link["RedirectUrl"], link["RedirectData"], session, Book);
        Assert.Equal(3, (int)followed["Data"]["TargetHeadId"]);
    }

    [Fact]
    public void Navigate_Refusals()
    {
        Guid session = Open();
        JObject unknown = app.Send("content/navigate", new { Type = "Header", HeadId = 99 }, session, Book);
        Assert.Equal("The head ID does not exist. Provided was 99", (string)unknown["Error"]["Message"]);
        Assert.False((bool)app.Send("content/headExists", new { HeadId = 99 }, session, Book)["Data"]["Exists"]);
        Assert.True((bool)app.Send("content/headExists", new { HeadId = 3 }, session, Book)["Data"]["Exists"]);
        // A relative offset outside 0..100 is reset to the start of the header.
        JObject relative = app.Send("content/navigate", new { Type = "RelativeOffset", HeadId = 2, RelativeOffset = 150 }, session, Book);
        Assert.Equal(0, (int)relative["Data"]["RelativeOffset"]);
    }

    [Fact]
    public void TableOfContents_ListsTheHeaders()
    {
        Guid session = Open();
        JObject toc = app.Send("tableOfContents/getInitial", new { }, session, Book);
        Assert.Equal(200, (int)toc["Status"]);
        var roots = toc["Data"]["rootNodes"];
        Assert.Equal(new[] { "The Keeper", "The Storm", "The Logbook" }, roots.Select(n => (string)n["Current"]["Value"]));
        Assert.All(roots, n => Assert.Equal(0, (int)n["Depth"]));
    }

    [Fact]
    public void Resources_AreServedWithTheirType()
    {
        Guid session = Open();
        JObject assets = app.Send("resource/getBookAssets", new { }, session, Book);
        Assert.Contains("h1 { font-size: 1.4em; }", (string)assets["Data"]["Stylesheet"]);

        JObject picture = app.Send("resource/getResource", new { Id = 3 }, session, Book);
        Assert.Equal((int)RALROZA.Common.ResourceType.PNG, (int)picture["Data"]["ResourceType"]);
        Assert.Equal("lamp.png", (string)picture["Data"]["Title"]);
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, Convert.FromBase64String((string)picture["Data"]["RawResource"]).Take(4));

        // Opening the picture in the native viewer builds its page from Utility.dll.
        Assert.Equal(200, (int)app.Send("resource/nativeResourceRequest", new { StringData = "3", IsRawUrl = false }, session, Book)["Status"]);

        // A page given arguments gets them in its head; one without the reader's scripts is otherwise left as it is.
        JObject page = app.Send("resource/getResource", new { Id = 10, Args = "bay" }, session, Book);
        Assert.Equal("<html><head><script> var readerArgumentString='bay';</script><title>The bay</title></head><body><p>The chart of the bay.</p></body></html>",
            System.Text.Encoding.UTF8.GetString(Convert.FromBase64String((string)page["Data"]["RawResource"])));

        JObject missing = app.Send("resource/getResource", new { Id = 99 }, session, Book);
        Assert.Equal("Could not fetch resource. The ID may be invalid or the resource corrupt.", (string)missing["Error"]["Message"]);
    }

    [Fact]
    public void History_ItemsAreCreated_Listed_AndDeleted()
    {
        Guid session = Open();
        JObject toc = app.Send("actions/tocNavigation/create", new { HeadId = 3 }, session, Book);
        Assert.Equal(200, (int)toc["Status"]);
        Assert.Equal(3, (int)toc["Data"]["ObjectId"]);
        Assert.Equal("The Logbook", (string)toc["Data"]["SupplementaryText"]);
        JObject resource = app.Send("actions/resource/create", new { ResourceId = 3, Outspots = "" }, session, Book);
        Assert.Equal("lamp.png", (string)resource["Data"]["SupplementaryText"]);
        JObject searched = app.Send("actions/searchPerformed/create", new { Query = "storm", Filter = "[]" }, session, Book);
        Assert.Equal(200, (int)searched["Status"]);

        var recent = app.Send("actions/getRecent", new { Scope = "None" }, session, Book)["Data"]["Actions"].ToList();
        Assert.True(recent.Count >= 3);
        Assert.Equal(new[] { "storm", "lamp.png", "The Logbook" }, recent.Take(3).Select(a => (string)a["SupplementaryText"]));

        JObject deleted = app.Send("actions/resource/delete", new { VersionId = Book }, session, Book);
        Assert.Equal(200, (int)deleted["Status"]);
        Assert.DoesNotContain(app.Send("actions/getRecent", new { Scope = "None" }, session, Book)["Data"]["Actions"], a => (string)a["SupplementaryText"] == "lamp.png");
    }
}
