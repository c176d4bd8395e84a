using Newtonsoft.Json.Linq;
using Xunit;

namespace RALROZA.Tests;

/// <summary>
/// Notes made on the first edition of "The Lighthouse Keeper" carried over to the second. Between the two,
/// chapter 1 "The Keeper" changed ("one hundred", "of tides"), chapters 2 and 3 stayed, and chapter 4 "Epilogue" is new.
/// </summary>
[Collection("App")]
public class MigrationTests(App app)
{
    private JObject Ok(JObject answer)
    {
        Assert.True(200 == (int)answer["Status"], answer.ToString());
        return answer["Data"] as JObject;
    }

    private void Open(Guid session, int version)
    {
        if (Ok(app.Send("library/downloadVersion", new { versionId = version }, session)) is JObject started)
            app.SocketToEnd((string)started["DownloadId"], TimeSpan.FromMinutes(2));
        app.SocketToEnd((string)Ok(app.Send("library/openVersion", new { versionId = version }, session))["DownloadId"], TimeSpan.FromMinutes(1));
    }

    /// <summary>
    /// bob highlights unchanged text and changed text ("climbed the hundred") and bookmarks the changed chapter on the
    /// first edition; once the second edition is there, the app offers the migration: the highlight on unchanged text
    /// and the words still found in the changed chapter carry over by themselves, the other two are conflicts; the bookmark is navigated to and placed again by hand (a Cancel
    /// between gives its first place back), the app decides for the highlight, and after the exit all four are on the second
    /// edition, the bookmark in its folder and their highlight type once.
    /// </summary>
    [Fact]
    public void NotesMoveToTheNewEditionWithConflictsInChangedText()
    {
        Guid session = app.Login("bob", "bob-pass");
        Ok(app.Send("library/update", new { fullRefresh = true }, session));
        const int first = 1, second = 2;
        Open(session, first);
        int type = (int)Ok(app.Send("annotationTypes/create", new { Name = "Carried", Colour = "#2a2a2a" }, session, first))["AnnotationType"]["Id"];
        Guid highlight = (Guid)Ok(app.Send("annotations/create", new { FirstDocId = 2, FirstWordCount = 5, FirstOffset = 0, SecondDocId = 2, SecondWordCount = 8, SecondOffset = 0, AnnotationTypeId = type, Note = "the storm" }, session, first))["Annotation"]["Guid"];
        Guid changed = (Guid)Ok(app.Send("annotations/create", new { FirstDocId = 1, FirstWordCount = 7, FirstOffset = 0, SecondDocId = 1, SecondWordCount = 9, SecondOffset = 0, AnnotationTypeId = type, Note = "steps" }, session, first))["Annotation"]["Guid"];
        Guid moved = (Guid)Ok(app.Send("annotations/create", new { FirstDocId = 1, FirstWordCount = 11, FirstOffset = 0, SecondDocId = 1, SecondWordCount = 12, SecondOffset = 0, AnnotationTypeId = type, Note = "moved" }, session, first))["Annotation"]["Guid"];
        Guid bookmark = (Guid)Ok(app.Send("favourites/create", new { Title = "The steps", DocId = 1, YDocHeight = 900, YOffset = 40, Folder = "Stairs" }, session, first))["Favourite"]["Guid"];
        app.SocketToEnd((string)Ok(app.Send("library/syncUserContent", new { VersionId = first }, session))["DownloadId"], TimeSpan.FromMinutes(1));
        Ok(app.Send("library/closeVersion", new { versionId = first }, session));

        if (Ok(app.Send("library/downloadVersion", new { versionId = second }, session)) is JObject started)
            app.SocketToEnd((string)started["DownloadId"], TimeSpan.FromMinutes(2));
        // The app offers the migration when the new edition is not open: other tests may have left it open for alice
        // or bob, so both close it first (a book stays in the app's pool while one user has it open).
        foreach (var (user, password) in new[] { ("alice", "alice-pass"), ("bob", "bob-pass") })
            Ok(app.Send("library/closeVersion", new { versionId = second }, app.Login(user, password)));
        var check = Ok(app.Send("library/versionAccessCheck", new { versionId = second }, session));
        Assert.Equal("MigrationAvailable", Enum.GetName(typeof(RALROZA.Utility.Enums.AccessResult), (int)check["Result"]));
        var set = check["Migration"];
        Assert.Equal((first, second), ((int)set["VersionFrom"], (int)set["VersionTo"]));

        var run = Ok(app.Send("migration/executeMigration", new { MigrationSet = set }, session));
        Assert.False((bool)run["AutomaticallyResolved"]);
        var conflict = run["FirstConflict"];
        Assert.Equal(changed, (Guid)conflict["AnnotationModel"]["Guid"]);
        Assert.Equal(2, (int)conflict["TotalConflicts"]);
        Assert.Equal(bookmark, (Guid)Ok(app.Send("migration/navigateConflict", new { MigrationSet = set, Navigation = "Next" }, session))["NewConflict"]["FavouriteModel"]["Guid"]);

        Assert.Equal(500, (int)app.Send("migration/reapplyFavourite", new { MigrationSet = set, DocId = 9, YDocHeight = 900, YOffset = 10 }, session)["Status"]);
        Ok(app.Send("migration/reapplyFavourite", new { MigrationSet = set, DocId = 1, YDocHeight = 950, YOffset = 60 }, session));
        // Cancel gives back the place the bookmark had before the hand move.
        Assert.Equal(40, (int)Ok(app.Send("migration/manipulateModel", new { MigrationSet = set, Manipulation = "Cancel" }, session))["NewConflict"]["FavouriteModel"]["YOffset"]);
        Ok(app.Send("migration/reapplyFavourite", new { MigrationSet = set, DocId = 1, YDocHeight = 950, YOffset = 60 }, session));
        // The new place is kept only once saved (manipulateModel Save); exit commits saved conflicts alone.
        Assert.Equal(1, (int)Ok(app.Send("migration/manipulateModel", new { MigrationSet = set, Manipulation = "Save" }, session))["NewConflict"]["UnresolvedConflicts"]);
        Ok(app.Send("migration/decideForMe", new { MigrationSet = set }, session));
        Ok(app.Send("migration/exitMigration", new { MigrationSet = set }, session));

        Open(session, second);
        var highlights = Ok(app.Send("annotations/getAll", new { }, session, second))["Annotations"];
        var carried = Assert.Single(highlights, a => (Guid)a["Guid"] == highlight);
        Assert.Equal("the storm", (string)carried["Note"]);
        var range = Assert.Single(carried["Ranges"]);
        Assert.Equal((2, 5, 8), ((int)range["DocId"], (int)range["Start"]["TermIndex"], (int)range["End"]["TermIndex"]));
        Assert.StartsWith("storm came from", (string)carried["Preview"]);
        Assert.Equal(1, (int)Assert.Single(Assert.Single(highlights, a => (Guid)a["Guid"] == changed)["Ranges"])["DocId"]);
        // Words still found once in a changed chapter carry over by themselves, moved by the inserted word.
        range = Assert.Single(Assert.Single(highlights, a => (Guid)a["Guid"] == moved)["Ranges"]);
        Assert.Equal((1, 12, 13), ((int)range["DocId"], (int)range["Start"]["TermIndex"], (int)range["End"]["TermIndex"]));
        var bookmarks = Ok(app.Send("favourites/getAll", new { }, session, second))["Favourites"];
        var placed = Assert.Single(bookmarks, f => (string)f["Value"] == "The steps");
        Assert.Equal((1, 60, "Stairs"), ((int)placed["DocumentId"], (int)placed["YOffset"], (string)placed["Folder"]));
        Assert.Single(Ok(app.Send("annotationTypes/getAll", new { }, session, second))["AnnotationTypes"], t => (string)t["Value"] == "Carried");
    }
}
