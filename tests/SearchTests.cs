using Newtonsoft.Json.Linq;
using Xunit;

namespace RALROZA.Tests;

/// <summary>
/// Searching an opened book (alice, The Lighthouse Keeper first edition: 1 The Keeper, 2 The Storm, 3 The Logbook)
/// and several books at once (bob, the lighthouse and the almanac).
/// </summary>
[Collection("App")]
public class SearchTests(App app)
{
    private const int Lighthouse = 1, Almanac = 3;

    private (Guid session, int book) Open()
    {
        Guid session = app.Login("alice", "alice-pass");
        return (session, app.OpenBook(session, version: Lighthouse));
    }

    /// <summary>Runs a search; returns the results pushed on the SearchCompleted socket after the closing message came.</summary>
    private JObject Search(Guid session, int book, string query, int[] filter = null)
    {
        JObject answer = app.Send("search/executeSearch", new { Query = query, Filter = filter ?? new int[0], IncludeCommunity = false }, session, book);
        Assert.Equal(200, (int)answer["Status"]);
        string id = (string)answer["Data"]["SearchId"];
        JObject pushed = app.Wait(m => (string)m["Url"] == "SearchCompleted" && (string)m["Sequence"] == id && (bool)m["KeepAlive"], TimeSpan.FromSeconds(30));
        JObject closing = app.Wait(m => (string)m["Url"] == "SearchCompleted" && (string)m["Sequence"] == id && !(bool)m["KeepAlive"], TimeSpan.FromSeconds(30));
        Assert.NotNull(closing);
        return pushed;
    }

    private static int[] Heads(JObject pushed) => pushed["Data"]["Results"].Select(h => (int)h["Id"]).OrderBy(x => x).ToArray();

    [Fact]
    public void OneWord_FindsItsHits_WithExcerpts_AndNavigatesToThem()
    {
        var (session, book) = Open();
        JObject pushed = Search(session, book, "logbook");
        Assert.Equal(new[] { 1, 3 }, Heads(pushed));

        JObject first = app.Send("search/getFirstResults", new { SearchSorting = "Location" }, session, book);
        var results = first["Data"]["Results"].ToList();
        Assert.Equal(new[] { "The Keeper", "The Logbook" }, results.Select(r => (string)r["Title"]));
        // The excerpt shows the hit word highlighted among the words around it.
        Assert.Contains(results[0]["Excerpts"], e => (bool)e["IsHighlight"] && (string)e["Content"] == "logbook");
        Assert.Contains(results[0]["Excerpts"], e => !(bool)e["IsHighlight"] && ((string)e["Content"]).Contains("She kept a"));

        JObject flow = app.Send("search/flow", new { SearchSorting = "Location", Batches = new[] { new { Action = "AppendHeads", AnchorMainId = 0, TargetMainId = 0, BatchSize = 5 } } }, session, book);
        Assert.Equal(new[] { 3 }, flow["Data"]["Batches"][0]["Nodes"].Select(n => (int)n["ItemId"]));

        int Navigate(string direction, int head) => (int)app.Send("content/navigate", new { HitDirection = direction, HeadId = head }, session, book)["Data"]["TargetHeadId"];
        Assert.Equal(1, Navigate("First", 0));
        Assert.Equal(3, Navigate("Next", 1));
        Assert.Equal(1, Navigate("Next", 3));
        Assert.Equal(3, Navigate("Last", 0));
    }

    [Theory]
    [InlineData("\"the light held\"", new[] { 3 })]
    [InlineData("storm | gulls", new[] { 1, 2 })]
    [InlineData("logbook & ships", new[] { 1 })]
    [InlineData("logbook ships", new[] { 1 })]
    [InlineData("logbook !ships", new[] { 3 })]
    [InlineData("storm ^ ada", new[] { 1, 3 })]
    [InlineData("lightho*", new[] { 1 })]
    [InlineData("stor_", new[] { 2 })]
    [InlineData("lighth", new[] { 1 })]
    [InlineData("[HD:logbook]", new[] { 3 })]
    [InlineData("[FD:heading:keeper]", new[] { 1 })]
    [InlineData("[@:2:storm came]", new[] { 2 })]
    [InlineData("[@:2:came storm]", new int[0])]
    [InlineData("[/:3:came storm]", new[] { 2 })]
    public void Queries_HitWhatTheirWordsImply(string query, int[] heads)
    {
        var (session, book) = Open();
        Assert.Equal(heads, Heads(Search(session, book, query)));
    }

    [Fact]
    public void Search_LimitedToAFilter_AndWithASyntaxError()
    {
        var (session, book) = Open();
        Assert.Equal(new[] { 3 }, Heads(Search(session, book, "ada", new[] { 3 })));

        JObject answer = app.Send("search/executeSearch", new { Query = "(storm", IncludeCommunity = false }, session, book);
        string id = (string)answer["Data"]["SearchId"];
        JObject failed = app.Wait(m => (string)m["Url"] == "SearchCompleted" && (string)m["Sequence"] == id && m["Error"]?.Type == JTokenType.Object, TimeSpan.FromSeconds(30));
        Assert.Equal("Search failed!", (string)failed["Error"]["Message"]);
    }

    [Theory]
    [InlineData("storm", true)]
    [InlineData("storm | gulls", true)]
    [InlineData("[zz", false)]
    [InlineData("(storm", false)]
    [InlineData("storm |", false)]
    [InlineData("\"storm", false)]
    [InlineData("zebra", false)]
    [InlineData("[FD:heading:ada]", false)]
    [InlineData("[/:x:storm came]", false)]
    public void QueryCheck_AcceptsValidQueries_AndRefusesErrors(string query, bool valid)
    {
        var (session, book) = Open();
        JObject answer = app.Send("search/queryCheck", new { Query = query, IncludeCommunity = false }, session, book);
        Assert.Equal(200, (int)answer["Status"]);
        Assert.Equal(valid, (bool)answer["Data"]["IsValid"]);
    }

    [Fact]
    public void Suggestions_CompleteThePrefixBeingTyped()
    {
        var (session, book) = Open();
        JObject answer = app.Send("search/getSuggestions", new { CommunicationIndex = 7, Query = "storm lig", IncludeCommunity = true }, session, book);
        Assert.Equal(7, (int)answer["Data"]["CommunicationIndex"]);
        Assert.Equal(new[] { "light", "lighthouse" }, answer["Data"]["Suggestions"].Select(s => (string)s));
        // Without a query the suggestions fail, and the page gets the error.
        Assert.Equal(500, (int)app.Send("search/getSuggestions", new { CommunicationIndex = 8, IncludeCommunity = true }, session, book)["Status"]);
    }

    [Fact]
    public void Fields_ListTheBooksSearchFields()
    {
        var (session, book) = Open();
        JObject answer = app.Send("search/getFields", new { }, session, book);
        Assert.Contains(answer["Data"]["Fields"], f => (string)f["Name"] == "Heading" && (string)f["FormattedPrefix"] == "[FD:Heading:");
        Assert.Contains(answer["Data"]["Forms"], f => (string)f["Name"] == "Proximity search");
    }

    [Fact]
    public void Cancel_ClearsTheResults()
    {
        var (session, book) = Open();
        Search(session, book, "ada");
        Assert.Equal(3, app.Send("search/getFirstResults", new { SearchSorting = "Hits" }, session, book)["Data"]["Results"].Count());
        Assert.Equal(200, (int)app.Send("search/cancel", new { }, session, book)["Status"]);
        Assert.Empty(app.Send("search/getFirstResults", new { SearchSorting = "Hits" }, session, book)["Data"]["Results"]);
    }

    [Fact]
    public void MultiSearch_CountsTheHitsOfEachBook()
    {
        Guid session = app.Login("bob", "bob-pass");
        app.OpenBook(session, version: Lighthouse);
        app.OpenBook(session, version: Almanac);
        JObject answer = app.Send("library/multiSearch", new { SelectedVersions = new[] { Lighthouse, Almanac }, SearchQuery = "the" }, session);
        string id = (string)answer["Data"]["MultiSearchSocketId"];
        var counts = new Dictionary<int, int>();
        while (counts.Count < 2)
        {
            JObject m = app.Wait(x => (string)x["Url"] == "LibraryMultiSearch" && (string)x["Sequence"] == id && x["Data"]?.Type == JTokenType.Object, TimeSpan.FromSeconds(30));
            Assert.NotNull(m);
            counts[(int)m["Data"]["VersionId"]] = (int)m["Data"]["ResultCount"];
        }
        Assert.Equal(3, counts[Lighthouse]);
        Assert.Equal(3, counts[Almanac]);

        // A book that is not downloaded can't be searched: its count is -1 (the search hung before).
        const int SecondEdition = 2;
        app.Send("library/deleteVersion", new { versionId = SecondEdition }, session);
        id = (string)app.Send("library/multiSearch", new { SelectedVersions = new[] { SecondEdition }, SearchQuery = "the" }, session)["Data"]["MultiSearchSocketId"];
        JObject failed = app.Wait(x => (string)x["Url"] == "LibraryMultiSearch" && (string)x["Sequence"] == id && x["Data"]?.Type == JTokenType.Object, TimeSpan.FromSeconds(30));
        Assert.Equal(-1, (int)failed["Data"]["ResultCount"]);

    }
}
