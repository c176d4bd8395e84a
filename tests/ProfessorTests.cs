using System.Diagnostics;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;
using Xunit.Abstractions;

namespace RALROZA.Tests;

/// <summary>The AI professor and the user's own uploaded books.</summary>
[Collection("App")]
public class ProfessorTests(App app, ITestOutputHelper output)
{
    private Guid VersionRef(int versionId)
    {
        lock (app.Store.Sync)
            return app.Store.Titles.SelectMany(t => t.Versions).First(v => v.Id == versionId).Ref;
    }

    private static object Question(string socketId, Guid versionRef, string question) => new
    {
        SocketId = socketId, Id = Guid.NewGuid(), Model = new { Id = "book-text", Name = "Book text" },
        Messages = new[] { new { Role = "user", Content = question } }, MaxTokens = 200, Temperature = 0.2, Prompt = "You are a professor",
        Title = new { VersionId = versionRef.ToString(), Title = "The Lighthouse Keeper" }
    };

    /// <summary>The chat socket's messages up to EndOfStream.</summary>
    private List<JObject> Streamed(string socketId)
    {
        var parts = new List<JObject>();
        JObject m;
        while ((m = app.Wait(x => (string)x["Sequence"] == socketId, TimeSpan.FromSeconds(20))) != null)
        {
            parts.Add((JObject)m["Data"]);
            if ((bool)m["Data"]["EndOfStream"])
                break;
        }
        return parts;
    }

    /// <summary>Opens title 1 for the user and returns its VersionId and the professor socket library/openVersion gives.</summary>
    private (int versionId, string professorSocket) OpenForProfessor(Guid session)
    {
        int versionId = app.OpenBook(session);
        var open = app.Send("library/openVersion", new { versionId }, session);
        Assert.Equal(200, (int)open["Status"]);
        if (open["Data"]["DownloadId"]?.Type == JTokenType.String)
            app.SocketToEnd((string)open["Data"]["DownloadId"], TimeSpan.FromMinutes(1));
        return (versionId, (string)open["Data"]["ProfessorSocketId"]);
    }

    private static bool Is(JToken value, Enum expected) => value.Type == JTokenType.Integer ? (int)value == Convert.ToInt32(expected) : (string)value == expected.ToString();

    /// <summary>The next push of a professor socket of the given kind.</summary>
    private JObject Pushed(string socketId, RALROZA.Controllers.DTO.Professor.ProfessorCommType type)
    {
        var m = app.Wait(x => (string)x["Sequence"] == socketId && Is(x["Data"]?["CommType"], type), TimeSpan.FromSeconds(20));
        Assert.NotNull(m);
        output.WriteLine(m.ToString());
        return (JObject)m["Data"]["ProfessorPayload"];
    }

    [Fact]
    public void ModelsAreListedOnTheProfessorSocket()
    {
        var session = app.Login("alice", "alice-pass");
        var (versionId, socket) = OpenForProfessor(session);
        Assert.Equal(200, (int)app.Send("professor/models", new { }, session, versionId)["Status"]);
        Assert.Contains(Pushed(socket, RALROZA.Controllers.DTO.Professor.ProfessorCommType.GetModels)["ChatModels"], m => (string)m["Id"] == "book-text");
    }

    /// <summary>A book prepared (its state seen ready on the professor socket), then listed among the titles and asked about.</summary>
    [Fact]
    public void PreparedBookIsListedAndAnsweredFromItsText()
    {
        var session = app.Login("alice", "alice-pass");
        var (versionId, socket) = OpenForProfessor(session);
        Guid versionRef = VersionRef(versionId);
        Assert.Equal(200, (int)app.Send("professor/processBook", new { VersionRef = versionRef }, session, versionId)["Status"]);
        Assert.True(Is(Pushed(socket, RALROZA.Controllers.DTO.Professor.ProfessorCommType.ProcessResponse)["Status"], RALROZA.Common.StatusCode.OK));
        JObject state = null;
        for (int i = 0; i < 20 && !(state != null && Is(state["ProfessorProcessingState"], global::Common.Utility.ProfessorProcessingState.Processed)); i++)
        {
            Thread.Sleep(300);
            app.Send("professor/getTitleProcessingState", new { VersionRef = versionRef }, session, versionId);
            state = Pushed(socket, RALROZA.Controllers.DTO.Professor.ProfessorCommType.GetTitleProcessingState);
        }
        Assert.True(Is(state["ProfessorProcessingState"], global::Common.Utility.ProfessorProcessingState.Processed));
        Assert.Equal(versionRef, (Guid)state["VersionRef"]);

        app.Send("professor/titles", new { }, session, versionId);
        Assert.Contains(Pushed(socket, RALROZA.Controllers.DTO.Professor.ProfessorCommType.GetTitles)["ChatTitles"], t => (Guid)t["VersionId"] == versionRef);

        string chat = Guid.NewGuid().ToString();
        app.Send("professor/socketChat", Question(chat, versionRef, "Who keeps the light?"), session);
        var parts = Streamed(chat);
        output.WriteLine(string.Join("|", parts.Select(p => (string)p["Message"])));
        Assert.True(parts.Count > 2);
        Assert.True((bool)parts[^1]["EndOfStream"]);
        string said = string.Concat(parts.Select(p => (string)p["Message"]).Where(m => m.StartsWith("data: {")).Select(m => (string)JObject.Parse(m[6..])["content"]));
        Assert.Contains("Ada wrote one line in the logbook: the light held.", said);
    }

    /// <summary>A chat the server cannot answer (a version it does not know) still ends with EndOfStream on the socket.</summary>
    [Fact]
    public void FailedChatStillEndsTheStream()
    {
        var session = app.Login("bob", "bob-pass");
        string socketId = Guid.NewGuid().ToString();
        var answer = app.Send("professor/socketChat", Question(socketId, Guid.NewGuid(), "Who keeps the light?"), session);
        Assert.Equal(socketId, (string)answer["Data"]["SocketId"]);
        var parts = Streamed(socketId);
        Assert.Equal(new[] { true }, parts.Select(p => (bool)p["EndOfStream"]));
    }

    [Fact]
    public void UploadedBookIsProcessedListedAndDeleted()
    {
        var session = app.Login("bob", "bob-pass");
        string name = "Field notes " + Guid.NewGuid().ToString("N")[..6];
        byte[] book = Encoding.UTF8.GetBytes("# Owls\n\nThe barn owl hunts over the meadow at dusk.\n\n# Foxes\n\nThe fox sleeps in the hedge by day.");
        var upload = app.Send("userBookUpload/uploadBookRequest", new { BookName = name, FileName = "notes.md", BookBytes = book }, session);
        Assert.Equal(200, (int)upload["Status"]);
        lock (app.Store.Sync)
            Assert.Contains(app.Store.UserBooks, b => b.BookName == name);

        // The same title again: refused as a duplicate.
        var again = app.Send("userBookUpload/uploadBookRequest", new { BookName = name, FileName = "notes.md", BookBytes = book }, session);
        Assert.Equal("BookAlreadyInLibrary", Enum.GetName(typeof(RALROZA.Utility.Enums.Status), (int)again["Status"]));

        // Listed once the server has processed it.
        JToken cell = null;
        for (int i = 0; i < 20 && cell == null; i++)
        {
            Thread.Sleep(500);
            var update = app.Send("library/update", new { FullRefresh = true }, session);
            cell = update["Data"]["LibraryCells"].FirstOrDefault(c => (string)c["CurrentVersion"]["VersionInfo"]["Title"] == name);
            if (cell != null)
                Assert.Contains(update["Data"]["UserUploadedTitles"], t => (string)t["BookName"] == name);
        }
        Assert.NotNull(cell);

        var delete = app.Send("userBookUpload/deleteUserUploadedBook", new { VersionId = (int)cell["CurrentVersion"]["VersionId"] }, session);
        Assert.Equal(200, (int)delete["Status"]);
        lock (app.Store.Sync)
            Assert.DoesNotContain(app.Store.UserBooks, b => b.BookName == name);
        var after = app.Send("library/update", new { FullRefresh = true }, session);
        Assert.DoesNotContain(after["Data"]["LibraryCells"], c => (string)c["CurrentVersion"]["VersionInfo"]["Title"] == name);
        Assert.DoesNotContain(after["Data"]["UserUploadedTitles"], t => (string)t["BookName"] == name);
    }

    /// <summary>professor/chat answers with the server's event stream: an HTTP host (the app's debug server) passes it on.</summary>
    [Fact]
    public void ChatOverTheDebugServerStreamsTheReply()
    {
        int port = App.FreePort();
        string data = Path.Combine(Path.GetTempPath(), "RALROZA.Tests-chat-" + Guid.NewGuid().ToString("N"));
        var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var arg in new[] { typeof(AndroidHost.Program).Assembly.Location, "--data", data, "--wait", "5", "--port", port.ToString(), app.ServerUrl })
            start.ArgumentList.Add(arg);
        using var host = Process.Start(start);
        var started = new ManualResetEventSlim();
        host.ErrorDataReceived += (_, e) => { if (e.Data == "started") started.Set(); };
        host.BeginErrorReadLine();
        try
        {
            Assert.True(started.Wait(60000));
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
            string Post(object message) => http.PostAsync($"http://localhost:{port}/", new StringContent(JObject.FromObject(message).ToString())).Result.Content.ReadAsStringAsync().Result;
            // The debug server starts listening on its own thread: the first message is sent again until it is up.
            for (int i = 0; ; i++)
                try { Post(new { url = "application/initialize", sequence = "1", data = new { } }); break; }
                catch (AggregateException) when (i < 300) { Thread.Sleep(200); }
            var login = JObject.Parse(Post(new { url = "login/login", sequence = "2", brandKey = App.Brand, data = new { username = "bob", password = "bob-pass", rememberMe = false, libraryKey = App.Brand } }));
            var reply = http.PostAsync($"http://localhost:{port}/", new StringContent(JObject.FromObject(new { url = "professor/chat", sequence = "3", brandKey = App.Brand, session = (string)login["Data"]["Session"], data = Question(null, VersionRef(1), "Who keeps the light?") }).ToString())).Result;
            string text = reply.Content.ReadAsStringAsync().Result;
            output.WriteLine(text);
            Assert.Equal(HttpStatusCode.OK, reply.StatusCode);
            Assert.Equal("text/event-stream", reply.Content.Headers.ContentType?.MediaType);
            // Only the app's own page may read the debug server's answers.
            Assert.Equal("https://build", reply.Headers.GetValues("Access-Control-Allow-Origin").Single());
            Assert.StartsWith("data: ", text);
        }
        finally
        {
            host.StandardInput.Close();
            if (!host.WaitForExit(30000))
                host.Kill();
            try { Directory.Delete(data, true); } catch (IOException) { }
        }
    }
}
