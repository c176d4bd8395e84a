using Newtonsoft.Json.Linq;
using RALROZA.Utility.Enums;
using Xunit;

namespace RALROZA.Tests;

[Collection("App")]
public class LoginTests(App app)
{
    private static LoginResult Result(JObject answer) => (LoginResult)(int)answer["Data"]["Result"];

    [Fact]
    public void UserOfTheServerLogsIn()
    {
        var answer = app.Send("login/login", new { username = "alice", password = "alice-pass", rememberMe = false, libraryKey = App.Brand });
        Assert.Equal(200, (int)answer["Status"]);
        Assert.Equal(LoginResult.Success, Result(answer));
        Assert.Equal("alice", (string)answer["Data"]["Username"]);
        Assert.NotEqual(Guid.Empty, (Guid)answer["Data"]["Session"]);
        Assert.NotNull(answer["Data"]["UserPermissions"] as JArray);
    }

    /// <summary>
    /// The server refuses a wrong or an empty password; without a user name the app asks no server and answers
    /// NoUserName, which the page gets as Unsuccessful. None of them opens a session.
    /// </summary>
    [Theory]
    [InlineData("alice", "wrong", LoginResult.InvalidCredentials)]
    [InlineData("alice", "", LoginResult.InvalidCredentials)]
    [InlineData("", "alice-pass", LoginResult.Unsuccessful)]
    [InlineData("", "", LoginResult.Unsuccessful)]
    public void BadCredentialsAreRefused(string user, string password, LoginResult expected)
    {
        var answer = app.Send("login/login", new { username = user, password, rememberMe = false, libraryKey = App.Brand });
        Assert.Equal(expected, Result(answer));
        Assert.Equal(Guid.Empty, (Guid)answer["Data"]["Session"]);
    }

    /// <summary>The library's configuration from the server allows anonymous readers: the app gets a pre-user and logs it in.</summary>
    [Fact]
    public void AnonymousReaderLogsIn()
    {
        Assert.Equal(200, (int)app.Send("application/addLibraryConfig", new { brandKey = App.Brand })["Status"]);
        var answer = app.Send("login/login", new { isAnonymous = true, rememberMe = false, libraryKey = App.Brand });
        Assert.Equal(LoginResult.AnonymousSuccess, Result(answer));
        Assert.Equal("Anonymous", (string)answer["Data"]["Username"]);
        Guid session = (Guid)answer["Data"]["Session"];
        Assert.Equal(200, (int)app.Send("library/getUserRef", session: session)["Status"]);
    }

    /// <summary>
    /// The app's Microsoft sign-in runs MSAL (the Android stand-in): the user signs in as alice's Microsoft account,
    /// the sign-in service stand-in issues the id token and the server logs alice in with it. A cancelled sign-in
    /// window gives an error answer.
    /// </summary>
    [Fact]
    public void MicrosoftSignInLogsInTheAccountsUser()
    {
        Assert.Equal(200, (int)app.Send("application/addLibraryConfig", new { brandKey = App.Brand })["Status"]);
        Android.StandIn.SignInWindow.Account = null;
        var cancelled = app.Send("login/ssoLogin", new { rememberMe = false, libraryKey = App.Brand });
        Assert.Equal(500, (int)cancelled["Status"]);
        Assert.Equal("Could not handle SSO login!", (string)cancelled["Error"]["Message"]);

        Android.StandIn.SignInWindow.Account = "alice@harbourlight.example";
        var answer = app.Send("login/ssoLogin", new { rememberMe = false, libraryKey = App.Brand });
        Assert.Equal(200, (int)answer["Status"]);
        Assert.Equal(LoginResult.Success, Result(answer));
        Guid session = (Guid)answer["Data"]["Session"];
        Assert.NotEqual(Guid.Empty, session);
        Assert.Equal(200, (int)app.Send("library/getUserRef", session: session)["Status"]);
    }

    [Fact]
    public void AfterLogoutTheSessionIsNotAuthorized()
    {
        Guid session = app.Login("bob", "bob-pass");
        Assert.Equal(200, (int)app.Send("library/getUserRef", session: session)["Status"]);
        Assert.Equal(200, (int)app.Send("login/logout", new { invalidateUser = false }, session)["Status"]);
        Assert.Equal(401, (int)app.Send("library/getUserRef", session: session)["Status"]);
    }

    /// <summary>A reader's logout leaves the book open for another user reading it.</summary>
    [Fact]
    public void LogoutLeavesTheBookOpenForAnotherReader()
    {
        Guid alice = app.Login("alice", "alice-pass");
        int book = app.OpenBook(alice);
        Guid bob = app.Login("bob", "bob-pass");
        Assert.Equal(book, app.OpenBook(bob));
        Assert.Equal(200, (int)app.Send("login/logout", new { invalidateUser = false }, bob)["Status"]);
        Assert.Equal(200, (int)app.Send("content/navigate", new { Type = "Header", HeadId = 3 }, alice, book)["Status"]);
    }

    /// <summary>
    /// Log in with "remember me" (password or Microsoft sign-in) on a device, end the app, start it again on the same
    /// device: application/initialize logs the user back in without asking and hands the page a working session.
    /// After a logout the next start remembers no one.
    /// </summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void RememberedUserIsLoggedInAgainAtStart(bool microsoft)
    {
        string device = Path.Combine(Path.GetTempPath(), "RALROZA.Tests-device-" + Guid.NewGuid().ToString("N"));
        try
        {
            string user;
            using (var first = new Device(app.ServerUrl, device, microsoft ? "alice@harbourlight.example" : null))
            {
                first.Send("application/initialize", new { width = 1080, height = 1920 });
                JObject login;
                if (microsoft)
                {
                    first.Send("application/addLibraryConfig", new { brandKey = App.Brand });
                    login = first.Send("login/ssoLogin", new { rememberMe = true, libraryKey = App.Brand });
                }
                else
                    login = first.Send("login/login", new { username = "alice", password = "alice-pass", rememberMe = true, libraryKey = App.Brand });
                Assert.Equal((int)LoginResult.Success, (int)login["Data"]["Result"]);
                user = (string)login["Data"]["Username"];
            }

            using (var second = new Device(app.ServerUrl, device))
            {
                var libraries = (JArray)second.Send("application/initialize", new { width = 1080, height = 1920 })["Data"]["Libraries"];
                var login = libraries.Select(l => l["Login"]).Single(l => (string)l["Username"] == user);
                Assert.Equal((int)LoginResult.Success, (int)login["Result"]);
                Guid session = (Guid)login["Session"];
                Assert.NotEqual(Guid.Empty, session);
                Assert.Equal(200, (int)second.Send("library/getUserRef", session: session)["Status"]);
                Assert.Equal(200, (int)second.Send("login/logout", new { invalidateUser = false }, session)["Status"]);
            }

            // Logged out: the third start remembers no one.
            using (var third = new Device(app.ServerUrl, device))
                Assert.Empty((JArray)third.Send("application/initialize", new { width = 1080, height = 1920 })["Data"]["Libraries"]);
        }
        finally
        {
            try
            {
                Directory.Delete(device, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
