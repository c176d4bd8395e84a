using System.Diagnostics;
using System.IO.Compression;
using Newtonsoft.Json.Linq;
using RALROZA.Common;
using RALROZA.Communication;
using RALROZA.Model;
using Xunit;

namespace RALROZA.Tests;

/// <summary>The application/* and options/* routes: start, update check, library list, offline package, diagnostics, deep links, settings.</summary>
[Collection("App")]
public class ApplicationTests(App app)
{
    private static JObject Ok(JObject answer)
    {
        Assert.True((int)answer["Status"] == 200, answer.ToString());
        return answer;
    }

    /// <summary>
    /// The start's update check reads the versions file the server stand-in serves from its data (at the versioning URL the
    /// configOverride gives): a newer version, not required. A version below the file's minimum makes the update required,
    /// and then application/initialize stops before the libraries.
    /// </summary>
    [Fact]
    public void UpdateCheckReadsTheServersVersionsFile()
    {
        var start = (JObject)app.Initialized["Data"];
        Assert.False(string.IsNullOrEmpty((string)start["ExternalLinkSocketId"]));
        Assert.True((bool)start["UpdateCheck"]["IsAvailable"]);
        Assert.False((bool)start["UpdateCheck"]["IsRequired"]);
        Assert.Equal("https://downloads.harbourlight.example/reader-3.3.0.apk", (string)start["UpdateCheck"]["UpdatePath"]);
        Assert.NotNull(start["Libraries"] as JArray);

        string versions = app.Store.PathOf("versions.xml");
        string published = File.ReadAllText(versions);
        try
        {
            File.WriteAllText(versions, published.Replace("<minimumVersion>3.0.0</minimumVersion>", "<minimumVersion>3.3.0</minimumVersion>"));
            var check = (JObject)Ok(app.Send("application/updateCheck", new { }))["Data"];
            Assert.True((bool)check["IsAvailable"]);
            Assert.True((bool)check["IsRequired"]);
            var required = (JObject)Ok(app.Send("application/initialize", new { width = 1080, height = 1920 }))["Data"];
            Assert.True((bool)required["UpdateCheck"]["IsRequired"]);
            Assert.Equal(JTokenType.Null, required["Libraries"].Type);
        }
        finally
        {
            File.WriteAllText(versions, published);
        }
    }

    /// <summary>
    /// A library of another publisher of the server is added, listed, moved before the first one and deleted by its key in
    /// other letter case; the next list no longer has it, and deleting it again is "Library not found!".
    /// </summary>
    [Fact]
    public void LibraryConfigIsAddedListedReorderedAndDeleted()
    {
        string key = "TideWater" + Guid.NewGuid().ToString("N")[..6];
        lock (app.Store.Sync)
            app.Store.Publishers.Add(new PublisherServer.PublisherRec { Id = 100 + app.Store.Publishers.Count, Ref = Guid.NewGuid(), Name = "Tidewater Books", BrandKey = key });

        var added = (JObject)Ok(app.Send("application/addLibraryConfig", new { brandKey = key }))["Data"];
        Assert.Equal(key, (string)added["Config"]["BrandKey"]);
        JArray Listed() => (JArray)Ok(app.Send("application/getLibraryConfigs", new { }))["Data"]["InstalledConfigs"];
        int Position(JArray list, string brand) => (int)list.Single(c => (string)c["BrandKey"] == brand)["Position"];

        var list = Listed();
        int mine = Position(list, App.Brand), theirs = Position(list, key);
        Ok(app.Send("application/swapLibraryOrdering", new { key1 = App.Brand, key2 = key, pos1 = mine, pos2 = theirs }));
        list = Listed();
        Assert.Equal(theirs, Position(list, App.Brand));
        Assert.Equal(mine, Position(list, key));

        Ok(app.Send("application/deleteLibraryConfig", new { brandKey = key.ToLowerInvariant() }));
        Assert.DoesNotContain(Listed(), c => (string)c["BrandKey"] == key);
        var again = app.Send("application/deleteLibraryConfig", new { brandKey = key });
        Assert.NotEqual(200, (int)again["Status"]);
        Assert.Equal("Library not found!", (string)again["Error"]["Message"]);
    }

    /// <summary>
    /// The licence key of an offline package is refused by the server, and the route answers that refusal. The install is
    /// tried behind it with a package made for the try (its own password): the answer is OK, the client's socket shows the
    /// five steps up to "installed", and the package's user then has a library session at the next initialize, whose library
    /// lists the package's title.
    /// </summary>
    [Fact]
    public void LicenceKeyIsRefusedAndAnOfflinePackageInstalls()
    {
        var refused = (JObject)Ok(app.Send("application/getPasswordFromLicenseKey", new { licenseKey = Guid.NewGuid() }))["Data"];
        Assert.Equal(JTokenType.Null, refused["Password"].Type);
        Assert.NotEqual(200, (int)refused["Status"]);

        Guid titleRef = Guid.NewGuid(), versionRef = Guid.NewGuid();
        string user = "offline-" + Guid.NewGuid().ToString("N")[..6], password = "package-pass-16c";
        string package = MakePackage(user, titleRef, versionRef, password);
        string socketId = Guid.NewGuid().ToString();

        var installed = (JObject)Ok(app.Send("application/installOfflinePackage", new { packagePath = package, password, brandKey = App.Brand, socketId }))["Data"];
        Assert.Equal(200, (int)installed["Status"]);
        var steps = app.SocketToEnd(socketId, TimeSpan.FromSeconds(30)).Where(m => m["Data"] is JObject).ToList();
        Assert.Equal(5, steps.Count);
        Assert.Equal("The offline package has been installed.", (string)steps[^1]["Data"]["Message"]);
        // With a wrong password the install fails, and the client's socket still ends.
        string failedSocketId = Guid.NewGuid().ToString();
        Assert.Equal(500, (int)app.Send("application/installOfflinePackage", new { packagePath = package, password = "wrong-pass-16ch", brandKey = App.Brand, socketId = failedSocketId })["Status"]);
        app.SocketToEnd(failedSocketId, TimeSpan.FromSeconds(10));

        var libraries = (JArray)Ok(app.Send("application/initialize", new { width = 1080, height = 1920 }))["Data"]["Libraries"];
        var library = libraries.Single(l => (string)l["Login"]?["Username"] == user);
        Assert.NotEqual(Guid.Empty, (Guid)library["Login"]["Session"]);
        // The server doesn't know the package's user: its library is the package's, and the refused announcements count none.
        var cells = Ok(app.Send("library/update", new { fullRefresh = true }, (Guid)library["Login"]["Session"]))["Data"];
        Assert.Equal("A Package Title", (string)Assert.Single(cells["LibraryCells"])["CurrentVersion"]["VersionInfo"]["Title"]);
        Assert.Equal(0, (int)cells["NewAnnouncementCount"]);
    }

    /// <summary>An offline package as the publisher makes one: the protobuf package in a zip, encrypted with the password.</summary>
    private static string MakePackage(string user, Guid titleRef, Guid versionRef, string password)
    {
        string folder = Path.Combine(Path.GetTempPath(), "RALROZA.Package-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(folder, "content"));
        var meta = new RowSerializer().Serialize(TableRef.VersionMeta, new VersionMeta
        {
            Title = "A Package Title", Creator = "P. Offline", Publisher = "Harbour Light Press", Date = DateTime.UtcNow.AddDays(-1), Description = "Made for the try.",
            Language = "en", Identifier = versionRef.ToString(), Type = "Text", Format = "text/html", Rights = "", Source = "", Subject = "", Coverage = "",
            Contributor = "", Extent = "", URL = "", CoverImage = Array.Empty<byte>(), BackgroundImage = Array.Empty<byte>()
        });
        var title = new SubscribedInfo(titleRef, DateTime.UtcNow.AddDays(-1), DateTime.MinValue, 365, 0, 1000, 0, false,
            new List<IVersionInfo> { new VersInfo(versionRef, meta, 0) }, "A Package Title", "", "", "A Package Title")
        { SplashpageLandscape = Array.Empty<byte>(), SplashpagePortrait = Array.Empty<byte>() };
        var offline = new OfflinePackage
        {
            Manifest = new RequSubscribedR(RALROZA.Common.StatusCode.OK, 1, Guid.NewGuid(), 0, DateTime.UtcNow,
                new List<ISubscribedPublisherInfo> { new SubscribedPublisherInfo(Guid.NewGuid(), "Harbour Light Press", new List<ISubscribedInfo> { title }, new List<ISubscribedInfo>(), new List<IUserUploadedTitle>()) }, null),
            UserPackage = new ProvLoginResponse(RALROZA.Common.StatusCode.OK, 1, Guid.NewGuid(), Guid.NewGuid(), 0, user, "")
        };
        offline.KeyEntries.Add(new RequFileR(RALROZA.Common.StatusCode.OK, 1, Guid.Empty, versionRef, "package-phrase", ""));
        offline.BookManifest.Add(new BookManifest { TitleRef = titleRef, VersionRef = versionRef });
        using (var file = File.Create(Path.Combine(folder, "content", "package.rtpm")))
            ProtoBuf.Serializer.Serialize(file, offline);
        ZipFile.CreateFromDirectory(Path.Combine(folder, "content"), Path.Combine(folder, "package.zip"));
        string encrypted = Path.Combine(folder, "package.rtp");
        RALROZA.Utility.Crypto.Encrypt(Path.Combine(folder, "package.zip"), encrypted, password);
        return encrypted;
    }

    /// <summary>
    /// A line the page logs reaches the app's log, and sendAppLogs puts that log, with the user's comment, on the server.
    /// An empty line is refused; the server is reachable; the native file picker, which Android lacks, answers its error.
    /// </summary>
    [Fact]
    public void LogLineIsWrittenAndTheLogsReachTheServer()
    {
        string line = "page log line " + Guid.NewGuid();
        string comment = "the page froze " + Guid.NewGuid();
        Ok(app.Send("application/logInfo", new { info = line, type = 1 }));
        Assert.NotEqual(200, (int)app.Send("application/logInfo", new { info = " ", type = 1 })["Status"]);
        app.Login("bob", "bob-pass");
        Ok(app.Send("application/sendAppLogs", new { comments = comment }));
        var sent = Directory.GetFiles(app.Store.PathOf("logs")).Select(File.ReadAllText).Where(t => t.Contains(comment)).ToList();
        Assert.Single(sent);
        Assert.Contains(line, sent[0]);

        Assert.True((bool)Ok(app.Send("application/getInternetConnectionStatus", new { }))["Data"]["Online"]);
        var picker = app.Send("application/triggerNativeFileSelect", new { title = "Package", defaultExtension = ".rtp", filter = "*.rtp" });
        Assert.NotEqual(200, (int)picker["Status"]);
        Assert.NotNull(picker["Error"] as JObject);
    }

    /// <summary>
    /// A deep link into an installed library is pushed on the ExternalLinking socket with its brand and title; one into a
    /// library that is not installed is pushed as LibraryNotInstalled. The companion page of a title comes from the linking
    /// site (the server stand-in), and is empty for a title the site doesn't know.
    /// </summary>
    [Fact]
    public void DeepLinkIsPushedAndCompanionUrlIsQueried()
    {
        string socket = (string)app.Initialized["Data"]["ExternalLinkSocketId"];
        string titleRef;
        lock (app.Store.Sync)
            titleRef = app.Store.Titles.First(t => t.Name == "The Lighthouse Keeper").Ref.ToString();

        Ok(app.Send("application/reportExternalLink", new { url = $"prolibro-prolibro://prolibro/{titleRef}" }));
        var pushed = app.Wait(m => (string)m["Sequence"] == socket && m.ToString().Contains(titleRef), TimeSpan.FromSeconds(10));
        Assert.NotNull(pushed);
        Assert.Equal(0, (int)pushed["Data"]["ParseError"]);
        Assert.Contains("prolibro", pushed["Data"]["PayloadDict"].Values().Select(v => (string)v));

        Ok(app.Send("application/reportExternalLink", new { url = $"prolibro-elsewhere://elsewhere/{titleRef}" }));
        var refused = app.Wait(m => (string)m["Sequence"] == socket && (int?)m["Data"]?["ParseError"] == (int)RALROZA.Utility.ExternalLinkingError.LibraryNotInstalled, TimeSpan.FromSeconds(10));
        Assert.NotNull(refused);

        string url = (string)Ok(app.Send("application/queryCompanionUrl", new { titleRef, brandKey = App.Brand }))["Data"]["Url"];
        Assert.EndsWith("/titles/prolibro/" + titleRef, url);
        Assert.Equal("", (string)Ok(app.Send("application/queryCompanionUrl", new { titleRef = Guid.NewGuid().ToString(), brandKey = App.Brand }))["Data"]["Url"]);
    }

    /// <summary>Settings saved are what the next initialize returns; an out-of-range value is refused with BadRequest.</summary>
    [Fact]
    public void SettingsAreSavedAndReadBack()
    {
        var settings = (JObject)Ok(app.Send("application/initialize", new { width = 1080, height = 1920 }))["Data"]["Settings"];
        int size = (int)settings["ReaderFontSize"];
        try
        {
            settings["ReaderFontSize"] = (size + 1) % 3;
            Ok(app.Send("options/saveSettings", new { newSettings = settings }));
            Assert.Equal((size + 1) % 3, (int)Ok(app.Send("application/initialize", new { width = 1080, height = 1920 }))["Data"]["Settings"]["ReaderFontSize"]);
            settings["ReaderFontSize"] = 99;
            Assert.Equal(400, (int)app.Send("options/saveSettings", new { newSettings = settings })["Status"]);
        }
        finally
        {
            settings["ReaderFontSize"] = size;
            Ok(app.Send("options/saveSettings", new { newSettings = settings }));
        }
    }

    /// <summary>
    /// setConfigurationOverride, on an app started with a debug server port in its configOverride (4th field), writes the
    /// file that the next start reads: that start asks the new linking site for a companion page. A target that doesn't exist is refused.
    /// Both starts are their own app processes of the Android host on their own data folder.
    /// </summary>
    [Fact]
    public void ConfigurationOverrideTakesEffectAtTheNextStart()
    {
        Assert.Equal(400, (int)app.Send("options/setConfigurationOverride", new { newValue = 99, serverUrlOverride = "", linkingSiteUrlOverride = "" })["Status"]);

        string data = Path.Combine(Path.GetTempPath(), "RALROZA.Override-" + Guid.NewGuid().ToString("N"));
        string titleRef;
        lock (app.Store.Sync)
            titleRef = app.Store.Titles.First(t => t.Name == "The Lighthouse Keeper").Ref.ToString();
        var companion = Message("application/queryCompanionUrl", new { titleRef, brandKey = App.Brand });
        try
        {
            // The first start's linking site is unreachable; its override names the server stand-in's.
            var first = RunHost(data, new[] { "--port", App.FreePort().ToString(), app.ServerUrl, "http://127.0.0.1:1/" },
                Message("application/initialize", new { width = 1, height = 1 }), companion,
                Message("options/setConfigurationOverride", new { newValue = 0, serverUrlOverride = app.ServerUrl, linkingSiteUrlOverride = app.ServerUrl }));
            Assert.Equal(200, (int)first.Single(m => (string)m["Url"] == "options/setConfigurationOverride")["Status"]);
            Assert.Equal("", (string)first.Single(m => (string)m["Url"] == "application/queryCompanionUrl")["Data"]["Url"]);

            var next = RunHost(data, Array.Empty<string>(), Message("application/initialize", new { width = 1, height = 1 }), companion);
            var settings = next.Single(m => (string)m["Url"] == "application/initialize")["Data"]["Settings"];
            Assert.Equal(app.ServerUrl, (string)settings["CurrentLinkingUrlOverride"]);
            Assert.EndsWith("/titles/prolibro/" + titleRef, (string)next.Single(m => (string)m["Url"] == "application/queryCompanionUrl")["Data"]["Url"]);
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

    private static string Message(string url, object data) =>
        new JObject { ["url"] = url, ["sequence"] = url, ["session"] = Guid.Empty.ToString(), ["brandKey"] = App.Brand, ["data"] = JToken.FromObject(data) }.ToString(Newtonsoft.Json.Formatting.None);

    /// <summary>Runs the Android host as its own process on the lines and returns what it sent the page.</summary>
    private static List<JObject> RunHost(string data, string[] arguments, params string[] lines)
    {
        var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (string argument in new[] { Path.Combine(AppContext.BaseDirectory, "AndroidHost.dll"), "--data", data, "--wait", "5" }.Concat(arguments))
            start.ArgumentList.Add(argument);
        using var host = Process.Start(start);
        host.ErrorDataReceived += (_, _) => { };
        host.BeginErrorReadLine();
        foreach (string line in lines)
            host.StandardInput.WriteLine(line);
        host.StandardInput.Close();
        string output = host.StandardOutput.ReadToEnd();
        Assert.True(host.WaitForExit(60000));
        const string prefix = "receiveData('";
        return output.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith(prefix) && l.EndsWith("')"))
            .Select(l => JObject.Parse(AndroidHost.Answers.Unescape(l[prefix.Length..^2]))).ToList();
    }
}
