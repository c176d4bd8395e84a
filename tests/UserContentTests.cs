using Newtonsoft.Json.Linq;
using RALROZA.Common;
using Xunit;

namespace RALROZA.Tests;

/// <summary>
/// Highlight types, highlights with notes, and favourites (bookmarks) on an opened sample book, each change
/// queued for the user-content sync. The book is the current (second) edition of "The Lighthouse Keeper": document 1
/// "The Keeper" (words from 0: "the keeper every evening at dusk ..."), 2 "The Storm", 3 "The Logbook", 4 "Epilogue".
/// </summary>
[Collection("App")]
public class UserContentTests(App app)
{
    private JObject Ok(JObject answer)
    {
        Assert.True(200 == (int)answer["Status"], answer.ToString());
        return (JObject)answer["Data"];
    }

    private int NewType(Guid session, int book, string name) =>
        (int)Ok(app.Send("annotationTypes/create", new { Name = name, Colour = "#ffcc00" }, session, book))["AnnotationType"]["Id"];

    private JObject Highlight(Guid session, int book, int type, string note, int firstDoc = 1, int firstWord = 3, int secondDoc = 2, int secondWord = 4) =>
        (JObject)Ok(app.Send("annotations/create", new { FirstDocId = firstDoc, FirstWordCount = firstWord, FirstOffset = 0, SecondDocId = secondDoc, SecondWordCount = secondWord, SecondOffset = 0, AnnotationTypeId = type, Note = note }, session, book))["Annotation"];

    private IEnumerable<int> Ids(JObject data, string list) => data[list].Select(x => (int)x["Id"]);

    [Fact]
    public void AnnotationTypeIsCreatedListedRenamedAndDeletedWithItsHighlights()
    {
        Guid session = app.Login("alice", "alice-pass");
        int book = app.OpenBook(session);

        int type = NewType(session, book, "Questions");
        Assert.Contains(Ok(app.Send("annotationTypes/getAll", new { }, session, book))["AnnotationTypes"], t => (int)t["Id"] == type && (string)t["Value"] == "Questions");

        var renamed = Ok(app.Send("annotationTypes/update", new { Id = type, Name = "Open questions", Colour = "#00f" }, session, book))["AnnotationType"];
        Assert.Equal(("Open questions", "#00f"), ((string)renamed["Value"], (string)renamed["Color"]));
        Assert.Equal("Open questions", (string)Ok(app.Send("annotationTypes/getById", new { Id = type }, session, book))["AnnotationType"]["Value"]);

        int highlight = (int)Highlight(session, book, type, "why?")["Id"];
        Assert.True((bool)Ok(app.Send("annotationTypes/delete", new { Id = type }, session, book))["Success"]);

        Assert.DoesNotContain(type, Ids(Ok(app.Send("annotationTypes/getAll", new { }, session, book)), "AnnotationTypes"));
        Assert.DoesNotContain(highlight, Ids(Ok(app.Send("annotations/getAll", new { }, session, book)), "Annotations"));
        Assert.Equal(500, (int)app.Send("annotationTypes/getById", new { Id = type }, session, book)["Status"]);
    }

    [Fact]
    public void HighlightAcrossTwoDocumentsKeepsItsRangesAndIsUpdatedAndDeleted()
    {
        Guid session = app.Login("alice", "alice-pass");
        int book = app.OpenBook(session);
        int yellow = NewType(session, book, "Yellow");
        int green = NewType(session, book, "Green");

        JObject made = Highlight(session, book, yellow, "the storm begins");
        int id = (int)made["Id"];
        var ranges = made["Ranges"].ToList();
        Assert.Equal(new[] { 1, 2 }, ranges.Select(r => (int)r["DocId"]));
        Assert.Equal(3, (int)ranges[0]["Start"]["TermIndex"]);
        Assert.Equal(Position.AbsoluteEnd.TermIndex, (int)ranges[0]["End"]["TermIndex"]);
        Assert.Equal(Position.AbsoluteStart.TermIndex, (int)ranges[1]["Start"]["TermIndex"]);
        Assert.Equal(4, (int)ranges[1]["End"]["TermIndex"]);
        Assert.StartsWith("evening at dusk Ada", (string)made["Preview"]);

        var read = Ok(app.Send("annotations/getById", new { Id = id }, session, book))["Annotation"];
        Assert.Equal(("the storm begins", 2), ((string)read["Note"], read["Ranges"].Count()));

        var updated = Ok(app.Send("annotations/update", new { Id = id, Note = "the storm", AnnotationTypeId = green }, session, book))["Annotation"];
        Assert.Equal(("the storm", green), ((string)updated["Note"], (int)updated["AnnotationTypeId"]));
        Assert.Contains(Ok(app.Send("annotations/getAll", new { }, session, book))["Annotations"], a => (int)a["Id"] == id && (string)a["Note"] == "the storm" && a["Ranges"].Count() == 2);

        Ok(app.Send("annotations/delete", new { Id = id }, session, book));
        Assert.DoesNotContain(id, Ids(Ok(app.Send("annotations/getAll", new { }, session, book)), "Annotations"));
        Assert.Equal(500, (int)app.Send("annotations/getById", new { Id = id }, session, book)["Status"]);

        int a1 = (int)Highlight(session, book, yellow, "", 3, 2, 3, 5)["Id"];
        int a2 = (int)Highlight(session, book, green, "held", 3, 10, 3, 12)["Id"];
        Ok(app.Send("annotations/deleteManyAnnotations", new { AnnotationIDs = new[] { a1, a2 } }, session, book));
        var left = Ids(Ok(app.Send("annotations/getAll", new { }, session, book)), "Annotations");
        Assert.DoesNotContain(a1, left);
        Assert.DoesNotContain(a2, left);
    }

    [Fact]
    public void FavouriteIsMadeListedRenamedAndDeleted()
    {
        Guid session = app.Login("alice", "alice-pass");
        int book = app.OpenBook(session);

        var made = Ok(app.Send("favourites/create", new { Title = "The boat", DocId = 2, YDocHeight = 1200, YOffset = 300, Folder = "Storm" }, session, book))["Favourite"];
        int id = (int)made["Id"];
        Assert.Equal(("The boat", "Storm", "The Storm", 2), ((string)made["Value"], (string)made["Folder"], (string)made["Section"], (int)made["Spine"]));
        Assert.Contains(Ok(app.Send("favourites/getAll", new { }, session, book))["Favourites"], f => (int)f["Id"] == id && (string)f["Folder"] == "Storm");

        var untitled = Ok(app.Send("favourites/create", new { Title = "", DocId = 3, YDocHeight = 800, YOffset = 0 }, session, book))["Favourite"];
        Assert.Equal(("The Logbook", ""), ((string)untitled["Value"], (string)untitled["Folder"]));

        var renamed = Ok(app.Send("favourites/update", new { Id = id, Title = "Marigold", Folder = "Ships" }, session, book))["Favourite"];
        Assert.Equal(("Marigold", "Ships", 300), ((string)renamed["Value"], (string)renamed["Folder"], (int)renamed["YOffset"]));
        var read = Ok(app.Send("favourites/getById", new { Id = id }, session, book))["Favourite"];
        Assert.Equal(("Marigold", "Ships"), ((string)read["Value"], (string)read["Folder"]));

        Ok(app.Send("favourites/delete", new { Id = id }, session, book));
        Ok(app.Send("favourites/deleteManyFavourites", new { FavouriteIDs = new[] { (int)untitled["Id"] } }, session, book));
        var left = Ids(Ok(app.Send("favourites/getAll", new { }, session, book)), "Favourites");
        Assert.DoesNotContain(id, left);
        Assert.DoesNotContain((int)untitled["Id"], left);
        Assert.Equal(500, (int)app.Send("favourites/getById", new { Id = id }, session, book)["Status"]);
    }

    /// <summary>The checks of the routes: a colour must be #rgb or #rrggbb and a name given.</summary>
    [Theory]
    [InlineData("Red", "red")]
    [InlineData("Red", "#ff00")]
    [InlineData("Red", "ff0000")]
    [InlineData(" ", "#ff0000")]
    public void BadAnnotationTypeIsRefused(string name, string colour)
    {
        Guid session = app.Login("alice", "alice-pass");
        int book = app.OpenBook(session);
        int before = Ok(app.Send("annotationTypes/getAll", new { }, session, book))["AnnotationTypes"].Count();

        Assert.Equal(500, (int)app.Send("annotationTypes/create", new { Name = name, Colour = colour }, session, book)["Status"]);
        Assert.Equal(before, Ok(app.Send("annotationTypes/getAll", new { }, session, book))["AnnotationTypes"].Count());
    }

    /// <summary>
    /// A highlight's two points must lie in documents of the book, with offsets and word counts not below zero and
    /// not past the document's last word, and name a highlight type that exists; a favourite needs a document of the
    /// book and a height.
    /// </summary>
    [Theory]
    [InlineData(9, 3, 0, 2, 4)]
    [InlineData(1, 3, 0, 9, 4)]
    [InlineData(1, -1, 0, 2, 4)]
    [InlineData(1, 3, -1, 2, 4)]
    [InlineData(1, 100, 0, 2, 4)]
    [InlineData(1, 3, 0, 2, 400)]
    [InlineData(1, 3, 0, 2, 4, 9999)]
    public void HighlightOutsideTheBookIsRefused(int firstDoc, int firstWord, int firstOffset, int secondDoc, int secondWord, int type = 0)
    {
        Guid session = app.Login("alice", "alice-pass");
        int book = app.OpenBook(session);
        if (type == 0)
            type = NewType(session, book, "Range rules");
        int before = Ok(app.Send("annotations/getAll", new { }, session, book))["Annotations"].Count();

        var answer = app.Send("annotations/create", new { FirstDocId = firstDoc, FirstWordCount = firstWord, FirstOffset = firstOffset, SecondDocId = secondDoc, SecondWordCount = secondWord, SecondOffset = 0, AnnotationTypeId = type, Note = "x" }, session, book);
        Assert.Equal(500, (int)answer["Status"]);
        Assert.Equal(before, Ok(app.Send("annotations/getAll", new { }, session, book))["Annotations"].Count());
    }

    [Theory]
    [InlineData(9, 1000, 0)]
    [InlineData(2, 0, 0)]
    [InlineData(2, 1000, -5)]
    public void FavouriteOutsideTheBookIsRefused(int doc, int height, int offset)
    {
        Guid session = app.Login("alice", "alice-pass");
        int book = app.OpenBook(session);
        Assert.Equal(500, (int)app.Send("favourites/create", new { Title = "x", DocId = doc, YDocHeight = height, YOffset = offset }, session, book)["Status"]);
    }

    /// <summary>
    /// Each change is queued for the sync: after library/syncUserContent the server holds the highlight type, the
    /// highlight and the favourite of the user on that version, and a deletion synced later marks the row deleted.
    /// </summary>
    [Fact]
    public void ChangesAreQueuedForTheSync()
    {
        Guid session = app.Login("alice", "alice-pass");
        int book = app.OpenBook(session);
        var type = Ok(app.Send("annotationTypes/create", new { Name = "Synced", Colour = "#123456" }, session, book))["AnnotationType"];
        var highlight = Highlight(session, book, (int)type["Id"], "synced note");
        var favourite = Ok(app.Send("favourites/create", new { Title = "Synced place", DocId = 1, YDocHeight = 900, YOffset = 10, Folder = "F" }, session, book))["Favourite"];
        Sync(session, book);

        var serializer = new RALROZA.Model.RowSerializer();
        lock (app.Store.Sync)
        {
            var rows = app.Store.UserContent.Where(x => !x.Deleted).ToDictionary(x => x.RowRef);
            var storedType = (RALROZA.Model.AnnotationType)serializer.Deserialize(TableRef.AnnotationType, rows[(Guid)type["Guid"]].Data);
            Assert.Equal(("Synced", "#123456"), (storedType.Value, storedType.Color));
            var transport = (RALROZA.Model.AnnotationTransport)serializer.Deserialize(TableRef.AnnotationTransport, rows[(Guid)highlight["Guid"]].Data);
            Assert.Equal("synced note", ((RALROZA.Model.Annotation)serializer.Deserialize(TableRef.Annotation, transport.Annotation)).Note);
            Assert.Equal(2, transport.Ranges.Count);
            var storedFavourite = (RALROZA.Model.Favourite)serializer.Deserialize(TableRef.Favourite, rows[(Guid)favourite["Guid"]].Data);
            Assert.Equal(("Synced place", "F"), (storedFavourite.Value, storedFavourite.Folder));
        }

        Ok(app.Send("favourites/delete", new { Id = (int)favourite["Id"] }, session, book));
        Sync(session, book);
        lock (app.Store.Sync)
            Assert.True(app.Store.UserContent.Single(x => x.RowRef == (Guid)favourite["Guid"]).Deleted);
    }

    private void Sync(Guid session, int book)
    {
        var sync = Ok(app.Send("library/syncUserContent", new { VersionId = book }, session));
        app.SocketToEnd((string)sync["DownloadId"], TimeSpan.FromMinutes(1));
    }
}
