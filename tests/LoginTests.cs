using Xunit;

namespace RALROZA.Tests;

[Collection("App")]
public class LoginTests(App app)
{
    [Fact]
    public void UserOfTheServerLogsIn()
    {
        var answer = app.Send("login/login", new { username = "alice", password = "alice-pass", rememberMe = false, libraryKey = App.Brand });
        Assert.Equal(200, (int)answer["Status"]);
        Assert.NotEqual(Guid.Empty, (Guid)answer["Data"]["Session"]);
    }

    [Fact]
    public void WrongPasswordIsRefused()
    {
        var answer = app.Send("login/login", new { username = "alice", password = "wrong", rememberMe = false, libraryKey = App.Brand });
        Assert.Equal("InvalidCredentials", Enum.GetName(typeof(RALROZA.Utility.Enums.LoginResult), (int)answer["Data"]["Result"]));
    }
}
