using Xunit;

namespace RALROZA.Tests;

public class StartTests
{
    /// <summary>
    /// The app starts through the Android host's own path (application, SplashActivity, MainActivity, ReaderApplication)
    /// and answers one page message posted through its JavaScript interface.
    /// </summary>
    [Fact]
    public void AppStartsAndAnswersAPageMessage()
    {
        string data = Path.Combine(Path.GetTempPath(), "StartTests-" + Guid.NewGuid().ToString("N"));
        const string message = "{\"url\":\"favourites/hello\",\"sequence\":\"1\",\"session\":\"00000000-0000-0000-0000-000000000000\",\"brandKey\":\"prolibro\",\"data\":\"ping\"}";
        var output = new StringWriter();
        int exitCode = -1;

        // The host runs the app's UI loop on the thread that starts it: give it a thread of its own.
        var app = new Thread(() => exitCode = AndroidHost.Program.Run(new[] { "--data", data, "--wait", "10" }, new StringReader(message + "\n"), output));
        app.Start();
        try
        {
            Assert.True(app.Join(TimeSpan.FromSeconds(30)), "the app did not end");
            Assert.Equal(0, exitCode);
            Assert.Contains("receiveData('{\"Url\":\"favourites/hello\",\"Sequence\":\"1\",", output.ToString());
            Assert.Contains("\"Status\":200,\"Error\":null,\"Data\":\"ping\"}')", output.ToString());
        }
        finally
        {
            try
            {
                Directory.Delete(data, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
