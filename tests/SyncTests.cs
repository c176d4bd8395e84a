using Newtonsoft.Json.Linq;
using RALROZA.Utility.Enums;
using Xunit;

namespace RALROZA.Tests;

/// <summary>
/// Syncing and deleting my notes, a book's info and splash pages, buying (never paid here), and the admin
/// title listing. The book tests use bob's A Short Garden Almanac (title 2).
/// </summary>
[Collection("App")]
public class SyncTests(App app)
{
    private const int Almanac = 2;

    /// <summary>
    /// Notes made on a device reach the server with the sync; with my notes file gone and its sync time reset (as on a
    /// fresh install), a sync of the closed book brings them back from the server.
    /// </summary>
    [Fact]
    public void SyncSendsMyNotesAndBringsThemBack()
    {
        Guid session = app.Login("bob", "bob-pass");
        int book = app.OpenBook(session, Almanac);
        string text = "synced " + Guid.NewGuid();
        Guid note = Annotate(session, book, text);
        Assert.Equal(DownloadType.IndexPartialContent, SyncResult(app.Send("library/syncUserContent", new { versionId = book }, session)));
        lock (app.Store.Sync)
            Assert.Contains(app.Store.UserContent, x => x.RowRef == note && x.Table == RALROZA.Common.TableRef.Annotation && !x.Deleted);
        Close(session, book);

        Assert.Equal(200, (int)app.Send("library/deleteUserContent", new { versionId = book }, session)["Status"]);
        Assert.Equal(DownloadType.IndexPartialContent, SyncResult(app.Send("library/syncUserContent", new { versionId = book }, session)));
        app.OpenBook(session, Almanac);
        try
        {
            Assert.Contains(text, Notes(session, book));
        }
        finally
        {
            Close(session, book);
        }
    }

    /// <summary>Deleting my notes of a book removes my notes file only: a note not yet synced is gone, and the book still opens and reads.</summary>
    [Fact]
    public void DeletingMyNotesKeepsTheBook()
    {
        Guid session = app.Login("bob", "bob-pass");
        int book = app.OpenBook(session, Almanac);
        string text = "local " + Guid.NewGuid();
        Annotate(session, book, text);
        Close(session, book);
        Assert.Equal(200, (int)app.Send("library/deleteUserContent", new { versionId = book }, session)["Status"]);

        app.OpenBook(session, Almanac);
        try
        {
            Assert.DoesNotContain(text, Notes(session, book));
            var page = app.Send("content/getLastPosition", new { }, session, book);
            Assert.Equal(200, (int)page["Status"]);
            Assert.NotEmpty(page["Data"]["Nodes"]);
        }
        finally
        {
            Close(session, book);
        }
    }

    /// <summary>A downloaded title shows its "more info" pages (named in the version's MoreInfo list) and its splash pictures.</summary>
    [Fact]
    public void InfoAndSplashPagesOfADownloadedTitle()
    {
        Guid session = app.Login("bob", "bob-pass");
        int book = app.OpenBook(session, Almanac);
        Close(session, book);

        var splash = app.Send("library/getSplashPage", new { versionId = book }, session);
        Assert.NotEmpty((byte[])splash["Data"]["SplashPageLandscape"]);
        Assert.NotEmpty((byte[])splash["Data"]["SplashPagePortrait"]);

        var version = app.Send("library/getTitleInfo", new { id = book }, session)["Data"]["TitleInfo"]["Versions"].Single(v => (int)v["Id"] == book);
        int resourceId = (int)JObject.Parse((string)version["MoreInfo"])["items"][0]["id"];
        var info = app.Send("library/getInfoPage", new { versionId = book, resourceId }, session);
        Assert.Contains("A Short Garden Almanac", (string)info["Data"]["PageData"]);
        Assert.Equal(404, (int)app.Send("library/getInfoPage", new { versionId = book, resourceId = 999 }, session)["Status"]);
    }

    /// <summary>
    /// With the library's configuration from the server (its web store's address), a purchase intent is recorded
    /// on the server; the store declines to take the payment (unpaid); after cancelling, the store no longer knows the
    /// intent.
    /// </summary>
    [Fact]
    public void PurchaseIntentIsDeclinedThenCancelled()
    {
        Assert.Equal(200, (int)app.Send("application/addLibraryConfig", new { brandKey = App.Brand })["Status"]);
        Guid session = app.Login("bob", "bob-pass");

        var intent = app.Send("library/createPurchaseIntent", new { productId = ".LIGHTHOUSE.FULL" }, session);
        Assert.Equal(200, (int)intent["Status"]);
        Guid transactionRef = (Guid)intent["Data"]["TransactionRef"];
        string storeUrl = (string)intent["Data"]["PurchaseUrl"];
        Assert.EndsWith("/store/", storeUrl);
        lock (app.Store.Sync)
            Assert.Contains(app.Store.PurchaseIntents, x => x.Ref == transactionRef && x.ProductCode == "FULL" && !x.Cancelled);

        var purchase = new { transactionRef, purchaseUrl = storeUrl, paymentMethod = "card", productIdentifier = ".LIGHTHOUSE.FULL" };
        Assert.Equal(PurchaseResult.Declined, (PurchaseResult)(int)app.Send("library/executePurchase", purchase, session)["Data"]["Result"]);

        Assert.Equal(200, (int)app.Send("library/cancelPurchaseIntent", new { transactionRef }, session)["Status"]);
        lock (app.Store.Sync)
            Assert.True(app.Store.PurchaseIntents.Single(x => x.Ref == transactionRef).Cancelled);
        Assert.Equal(PurchaseResult.Error, (PurchaseResult)(int)app.Send("library/executePurchase", purchase, session)["Data"]["Result"]);
    }

    /// <summary>Restoring purchases is not offered by the web store: the app answers and nothing is bought.</summary>
    [Fact]
    public void RestorePurchasesBuysNothing()
    {
        Guid session = app.Login("bob", "bob-pass");
        Assert.Equal(200, (int)app.Send("library/restorePurchases", new { }, session)["Status"]);
    }

    /// <summary>The admin's title info is looked up by a version id: the second edition's id names the Lighthouse title.</summary>
    [Fact]
    public void TitleInfoIsFoundByVersionId()
    {
        Guid session = app.Login("bob", "bob-pass");
        var update = app.Send("library/update", new { fullRefresh = true }, session);
        int secondEdition = update["Data"]["LibraryCells"].Where(c => (int)c["TitleId"] == 1).SelectMany(c => c.SelectTokens("$..VersionId")).Max(x => (int)x);

        var info = app.Send("library/getTitleInfo", new { id = secondEdition }, session);
        Assert.Equal(200, (int)info["Status"]);
        Assert.Equal("The Lighthouse Keeper", (string)info["Data"]["TitleInfo"]["TitleName"]);
        Assert.Equal(500, (int)app.Send("library/getTitleInfo", new { id = 9999 }, session)["Status"]);
    }

    /// <summary>The admin listing pages through the titles one at a time, back and forth, and filters by name.</summary>
    [Fact]
    public void AdminListingPagesThroughTitles()
    {
        Guid session = app.Login("bob", "bob-pass");
        app.Send("library/update", new { fullRefresh = true }, session);

        List<string> Page(string action, int target, int size, string query) =>
            app.Send("library/flowTitles", new { flowRequest = new { action, targetMainId = target, batchSize = size, query }, excludeTitles = new string[0] }, session)
                ["Data"]["FlowResponse"]["Nodes"].Select(x => (string)x["TitleName"]).ToList();

        var all = Page("Next", 0, 10, "");
        Assert.Equal(new[] { "A Short Garden Almanac", "The Lighthouse Keeper" }, all.OrderBy(x => x));
        Assert.Equal(new[] { all[0] }, Page("Next", 0, 1, ""));
        Assert.Equal(new[] { all[1] }, Page("Next", 1, 1, ""));
        Assert.Equal(new[] { all[0] }, Page("Previous", 1, 1, ""));
        Assert.Equal(new[] { "A Short Garden Almanac" }, Page("Next", 0, 10, "GARDEN"));
    }

    /// <summary>Waits for the end of the notes sync a library answer started; the stage of its last state pushed with status OK.</summary>
    private DownloadType? SyncResult(JObject answer)
    {
        Assert.True(200 == (int)answer["Status"], answer.ToString());
        return app.SocketToEnd((string)answer["Data"]["DownloadId"], TimeSpan.FromSeconds(30))
            .Where(m => (int)m["Status"] == 200 && m["Data"] is JObject).Select(m => (DownloadType?)(int)m["Data"]["DownloadType"]).LastOrDefault();
    }

    private void Close(Guid session, int book) => Assert.Equal(200, (int)app.Send("library/closeVersion", new { versionId = book }, session)["Status"]);

    /// <summary>A note of my own colour on the first words of the book; returns its Guid.</summary>
    private Guid Annotate(Guid session, int book, string text)
    {
        var type = app.Send("annotationTypes/create", new { name = "Mine", colour = "#00aa00" }, session, book);
        var note = app.Send("annotations/create", new { firstDocId = 1, firstOffset = 0, firstWordCount = 0, secondDocId = 1, secondOffset = 0, secondWordCount = 2, annotationTypeId = (int)type["Data"]["AnnotationType"]["Id"], note = text }, session, book);
        Assert.Equal(200, (int)note["Status"]);
        return (Guid)note["Data"]["Annotation"]["Guid"];
    }

    private List<string> Notes(Guid session, int book) =>
        app.Send("annotations/getAll", new { }, session, book)["Data"]["Annotations"].Select(x => (string)x["Note"]).ToList();
}
