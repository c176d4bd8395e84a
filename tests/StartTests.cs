using Newtonsoft.Json.Linq;
using Xunit;

namespace RALROZA.Tests;

[Collection("App")]
public class StartTests(App app)
{
    /// <summary>
    /// The app started through the Android host's own path (application, SplashActivity, MainActivity, ReaderApplication)
    /// answers a page message posted through its JavaScript interface.
    /// </summary>
    [Fact]
    public void AppStartsAndAnswersAPageMessage()
    {
        var answer = app.Send("favourites/hello", "ping");
        Assert.Equal(200, (int)answer["Status"]);
        Assert.Equal("ping", (string)answer["Data"]);
    }

    [Fact]
    public void UnknownUrlIsNotFound()
    {
        var answer = app.Send("favourites/noSuchRoute", new { });
        Assert.Equal(404, (int)answer["Status"]);
        Assert.NotNull(answer["Error"] as JObject);
    }

    /// <summary>A route for logged-in users, sent with no session or with one the app never gave, is refused before its handler runs.</summary>
    [Fact]
    public void RouteNeedingALoginWithoutSessionIsNotAuthorized()
    {
        Assert.Equal(401, (int)app.Send("library/getUserRef")["Status"]);
        Assert.Equal(401, (int)app.Send("library/getUserRef", session: Guid.NewGuid())["Status"]);
    }

    /// <summary>
    /// A line that is no JSON, and a message whose session is no Guid, get error answers (the latter echoing its
    /// Sequence); the app goes on answering the next line.
    /// </summary>
    [Fact]
    public void MalformedLineGetsAnErrorAnswerAndTheNextLineWorks()
    {
        var broken = app.SendRaw("{\"url\":\"favourites/hello\",\"sequence\":", m => m["Url"]?.Type == JTokenType.Null && (int)m["Status"] == 400);
        Assert.NotNull(broken["Error"] as JObject);
        var badSession = app.SendRaw("{\"url\":\"favourites/hello\",\"sequence\":\"bad-session\",\"session\":\"no-guid\",\"data\":\"x\"}", m => (string)m["Sequence"] == "bad-session");
        Assert.Equal(400, (int)badSession["Status"]);
        Assert.Equal("favourites/hello", (string)badSession["Url"]);

        var answer = app.Send("favourites/hello", "still here");
        Assert.Equal(200, (int)answer["Status"]);
        Assert.Equal("still here", (string)answer["Data"]);
    }
}
