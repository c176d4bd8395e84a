using Newtonsoft.Json.Linq;
using Xunit;

namespace RALROZA.Tests;

/// <summary>
/// Printing and copying from an opened book within the limits of the brand and the title licence. The page
/// first takes the library's configuration from the server (application/addLibraryConfig): the brand prints at most
/// 50 words at once and copies 30 a day. alice may print and copy The Lighthouse Keeper, bob only print it, and the
/// Almanac may not be printed. The book (second edition) has document 1 "The Keeper" (40 words), 2 "The Storm" (41),
/// 3 "The Logbook" (21), 4 "Epilogue" (17). There is no native printer on Android: the printable content goes back
/// to the page.
/// </summary>
[Collection("App")]
public class PrintTests(App app)
{
    private (Guid session, int book) Open(string user, string password, int title = 1)
    {
        Assert.Equal(200, (int)app.Send("application/addLibraryConfig", new { brandKey = App.Brand })["Status"]);
        Guid session = app.Login(user, password);
        return (session, app.OpenBook(session, title));
    }

    private static JObject Ok(JObject answer)
    {
        Assert.True(200 == (int)answer["Status"], answer.ToString());
        return (JObject)answer["Data"];
    }

    [Fact]
    public void SectionsAndSelectionsPrintWithinTheLimit()
    {
        var (session, book) = Open("alice", "alice-pass");

        var counted = Ok(app.Send("print/selectionChanged", new { Filter = new[] { 3 } }, session, book));
        Assert.Equal(50, (int)counted["MaxWords"]);
        Assert.Equal(21, (int)counted["Words"]);
        Assert.Equal(21 + 18, (int)Ok(app.Send("print/selectionChanged", new { Filter = new[] { 3, 4 } }, session, book))["Words"]);

        var segments = Ok(app.Send("print/segmentsPrint", new { Filter = new[] { 3 }, ShowHighlights = false, HeadContent = "<style/>" }, session, book))["SelectedSegments"];
        Assert.Contains("the light held", (string)Assert.Single(segments)["Content"]);
        var refused = app.Send("print/segmentsPrint", new { Filter = new[] { 1, 2 }, ShowHighlights = false, HeadContent = "" }, session, book);
        Assert.Equal(500, (int)refused["Status"]);
        Assert.Contains("more terms than allowed", (string)refused["Error"]["Message"]);

        var asked = Ok(app.Send("print/printSelectionRequested", new { FirstDocId = 3, SecondDocId = 3, FirstOffset = 1, LastOffset = 10 }, session, book));
        Assert.True((bool)asked["RequestApproved"]);
        Assert.Equal(10, (int)asked["SelectedWords"]);
        var tooMuch = Ok(app.Send("print/printSelectionRequested", new { FirstDocId = 1, SecondDocId = 2, FirstOffset = 1, LastOffset = 30 }, session, book));
        Assert.False((bool)tooMuch["RequestApproved"]);
        Assert.Equal(40 + 41 - (41 - 30), (int)tooMuch["SelectedWords"]);

        Assert.Equal("<p>At dawn</p>", (string)Ok(app.Send("print/selectionPrint", new { FirstDocId = 3, SecondDocId = 3, FirstOffset = 1, LastOffset = 2, RawContent = "<p>At dawn</p>" }, session, book))["RawPrint"]);
        Assert.Equal(500, (int)app.Send("print/selectionPrint", new { FirstDocId = 1, SecondDocId = 2, FirstOffset = 1, LastOffset = 30, RawContent = "<p>x</p>" }, session, book)["Status"]);
    }

    [Fact]
    public void CopiesAreCountedUntilTheDailyQuotaRefuses()
    {
        var (session, book) = Open("alice", "alice-pass");
        JObject Copy() => Ok(app.Send("print/copyRequested", new { FirstDocId = 3, SecondDocId = 3, FirstOffset = 1, LastOffset = 10 }, session, book));

        // Words 1 to 10 of The Logbook: 10 words of the 30 a day.
        foreach (int left in new[] { 30, 20, 10 })
        {
            var copied = Copy();
            Assert.True((bool)copied["RequestApproved"]);
            Assert.Equal((left, left - 10), ((int)copied["InitialRemainingWords"], (int)copied["RemainingWords"]));
        }
        var refused = Copy();
        Assert.False((bool)refused["RequestApproved"]);
        Assert.Equal(0, (int)refused["InitialRemainingWords"]);
    }

    /// <summary>The title licence's flags stay in force: bob may not copy the Lighthouse Keeper nor print the Almanac.</summary>
    [Fact]
    public void PrintAndCopyNeedTheLicenceFlags()
    {
        var (session, lighthouse) = Open("bob", "bob-pass");
        Assert.True(Ok(app.Send("print/printSelectionRequested", new { FirstDocId = 3, SecondDocId = 3, FirstOffset = 1, LastOffset = 10 }, session, lighthouse))["RequestApproved"].Value<bool>());
        Assert.Equal(401, (int)app.Send("print/copyRequested", new { FirstDocId = 3, SecondDocId = 3, FirstOffset = 1, LastOffset = 10 }, session, lighthouse)["Status"]);

        int almanac = app.OpenBook(session, 2);
        Assert.Equal(401, (int)app.Send("print/selectionChanged", new { Filter = new[] { 1 } }, session, almanac)["Status"]);
        Assert.Equal(401, (int)app.Send("print/segmentsPrint", new { Filter = new[] { 1 }, ShowHighlights = false, HeadContent = "" }, session, almanac)["Status"]);
        Assert.Equal(401, (int)app.Send("print/printFavourites", new { FormattedPrintPayload = "<html/>" }, session, almanac)["Status"]);
    }

    [Fact]
    public void AnnotationsPrintWithTheirTexts()
    {
        var (session, book) = Open("alice", "alice-pass");
        int type = (int)Ok(app.Send("annotationTypes/create", new { Name = "To print", Colour = "#abcdef" }, session, book))["AnnotationType"]["Id"];
        // "storm came from the" in The Storm (words: the storm in november a storm came from the west ...).
        int id = (int)Ok(app.Send("annotations/create", new { FirstDocId = 2, FirstWordCount = 5, FirstOffset = 0, SecondDocId = 2, SecondWordCount = 8, SecondOffset = 0, AnnotationTypeId = type, Note = "wind" }, session, book))["Annotation"]["Id"];

        var model = Assert.Single(Ok(app.Send("print/requestAnnotationPrintPreviews", new { AnnotationIDs = new[] { id } }, session, book))["FormattedAnnotations"]);
        Assert.Equal(("wind", "To print"), ((string)model["Annotation"]["Note"], (string)model["AnnotationType"]["Value"]));
        var excerpts = model["Excerpts"].ToList();
        Assert.Equal(3, excerpts.Count);
        Assert.Contains("storm came from", (string)excerpts[1]["Content"]);
        Assert.True((bool)excerpts[1]["IsHighlight"]);
        Assert.Contains("November", (string)excerpts[0]["Content"]);
        // The epilogue starts with the word just after the highlight (its End is exclusive).
        Assert.Contains("the west", (string)excerpts[2]["Content"]);

        Assert.Equal("<html>A</html>", (string)Ok(app.Send("print/printAnnotations", new { FormattedPrintPayload = "<html>A</html>", AnnotationIDs = new[] { id } }, session, book))["RawContent"]);

        // The whole of The Keeper (40 words) and 40 words of The Storm: about 80 words, over the 50 allowed.
        int tooLong = (int)Ok(app.Send("annotations/create", new { FirstDocId = 1, FirstWordCount = 0, FirstOffset = 0, SecondDocId = 2, SecondWordCount = 40, SecondOffset = 0, AnnotationTypeId = type, Note = "" }, session, book))["Annotation"]["Id"];
        Assert.Equal(500, (int)app.Send("print/requestAnnotationPrintPreviews", new { AnnotationIDs = new[] { tooLong } }, session, book)["Status"]);
        Assert.Equal(500, (int)app.Send("print/printAnnotations", new { FormattedPrintPayload = "<html>B</html>", AnnotationIDs = new[] { tooLong } }, session, book)["Status"]);
    }

    /// <summary>At a chapter's edge the excerpt goes on into the chapter after or before it.</summary>
    [Fact]
    public void AnnotationExcerptsAtAChaptersEdgeReadTheNeighbouringChapters()
    {
        var (session, book) = Open("alice", "alice-pass");
        int type = (int)Ok(app.Send("annotationTypes/create", new { Name = "Edges", Colour = "#123456" }, session, book))["AnnotationType"]["Id"];
        JToken Excerpts(int firstDoc, int first, int secondDoc, int second)
        {
            int id = (int)Ok(app.Send("annotations/create", new { FirstDocId = firstDoc, FirstWordCount = first, FirstOffset = 0, SecondDocId = secondDoc, SecondWordCount = second, SecondOffset = 0, AnnotationTypeId = type, Note = "" }, session, book))["Annotation"]["Id"];
            return Assert.Single(Ok(app.Send("print/requestAnnotationPrintPreviews", new { AnnotationIDs = new[] { id } }, session, book))["FormattedAnnotations"])["Excerpts"];
        }

        // "the great lens", four words before the end of The Storm: then "by hand all night" and The Logbook.
        var storm = Excerpts(2, 34, 2, 37);
        Assert.Contains("the great lens", (string)storm[1]["Content"]);
        Assert.Contains("At dawn", (string)storm[2]["Content"]);
        Assert.DoesNotContain("evening", (string)storm[2]["Content"]);
        // "At dawn", the first words of The Logbook: before them the end of The Storm.
        var logbook = Excerpts(3, 2, 3, 4);
        Assert.Contains("At dawn", (string)logbook[1]["Content"]);
        Assert.Contains("all night", (string)logbook[0]["Content"]);
    }

    [Fact]
    public void FavouritesPrintWithTheirTexts()
    {
        var (session, book) = Open("alice", "alice-pass");
        int id = (int)Ok(app.Send("favourites/create", new { Title = "Dawn", DocId = 3, YDocHeight = 700, YOffset = 0 }, session, book))["Favourite"]["Id"];

        var model = Assert.Single(Ok(app.Send("print/requestFavouritePrintPreviews", new { FavouriteIDs = new[] { id } }, session, book))["FormattedFavourites"]);
        Assert.Equal(("Dawn", "The Logbook"), ((string)model["Favourite"]["Value"], (string)model["Favourite"]["Section"]));
        Assert.Contains("At dawn the Marigold was safe", (string)Assert.Single(model["Excerpts"])["Content"]);

        Assert.Equal("<html>F</html>", (string)Ok(app.Send("print/printFavourites", new { FormattedPrintPayload = "<html>F</html>", FavouritesIDs = new[] { id } }, session, book))["RawContent"]);
    }

    [Fact]
    public void SearchResultsPrintWithTheirTexts()
    {
        var (session, book) = Open("alice", "alice-pass");
        string searchId = (string)Ok(app.Send("search/executeSearch", new { Query = "logbook", Filter = new int[0], IncludeCommunity = false }, session, book))["SearchId"];
        Assert.NotNull(app.Wait(m => (string)m["Sequence"] == searchId && m["KeepAlive"]?.Value<bool>() == false, TimeSpan.FromSeconds(30)));

        var previews = Ok(app.Send("print/requestSearchPrintPreviews", new { SearchSorting = "Location", SearchViewMode = "Collapsed" }, session, book));
        Assert.True((bool)previews["IsCollapsed"]);
        var first = Ok(app.Send("search/getFirstResults", new { SearchSorting = "Location" }, session, book))["Results"];
        Assert.Equal(first.Select(r => (string)r["Title"]), previews["FormattedSearch"].Select(r => (string)r["Title"]));
        Assert.Contains("The Logbook", previews["FormattedSearch"].Select(r => (string)r["Title"]));
        Assert.Contains(previews["FormattedSearch"].SelectMany(r => r["Excerpts"]), e => (bool)e["IsHighlight"] && (string)e["Content"] == "logbook");

        Assert.Equal("<html>S</html>", (string)Ok(app.Send("print/printSearches", new { FormattedPrintPayload = "<html>S</html>", SearchSorting = "Location" }, session, book))["RawContent"]);
    }
}
