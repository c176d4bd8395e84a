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
}
