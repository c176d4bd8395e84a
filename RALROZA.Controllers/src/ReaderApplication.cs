/*
 * Builds and holds the process-wide reader state. It picks a settings target and storage root,
 * optionally redirected by a comma-separated override file in the root folder, then creates the
 * factories, branding, router, book pool and logging, and publishes itself as Current. Other
 * classes reach these shared pieces through Current; ApplicationSession, for example, takes its
 * session map from it. The constructor also starts a background task that prunes idle sockets from
 * every logged-in session. The remaining members map login statuses, read override URLs, cache
 * installed branding and answer admin-based permission checks.
 */
using Common;
using Common.Communication;
using Interfaces.Model.Configuration;
using RALROZA.Communication;
using RALROZA.Controllers;
using RALROZA.Controllers.Interfaces;
using RALROZA.Controllers.Routing;
using RALROZA.Controllers.Utilities;
using RALROZA.Common;
using RALROZA.Interfaces;
using RALROZA.Model;
using RALROZA.Model.Interfaces.Configuration;
using RALROZA.Model.sqlitenet.Configuration;
using RALROZA.Presenters.Default;
using RALROZA.Utility;
using RALROZA.Utility.Enums;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace RALROZA.Controllers
{
    public class ReaderApplication
    {
        public readonly string MicrosoftSSODalveRoClientId = "<microsoft-sso-client-id>";
        /// <summary>
        /// Keyed by session id. It is shared with every ApplicationSession and scanned each second
        /// by the pruning task started in the constructor, which is why it is a concurrent
        /// dictionary.
        /// </summary>
        public ConcurrentDictionary<Guid, LibrarySession> LoggedInSessions { get; set; } = new ConcurrentDictionary<Guid, LibrarySession>();
        /// <summary>
        /// The override file name. It is joined to the root path the caller passed, before any
        /// per-target subfolder is added, so a single file serves every target.
        /// </summary>
        private const string CONFIG_OVERRIDE = "configOverride";

        /// <summary>
        /// The current platform
        /// </summary>
        public Platform Platform { get; private set; }

        /// <summary>
        /// Platform-specific factory.
        /// </summary>
        public IPlatformFactory PlatformFactory { get; private set; }

        /// <summary>
        /// Common factory.
        /// </summary>
        public ICommonFactory CommonFactory { get; private set; }

        /// <summary>
        /// The book pool.
        /// </summary>
        public BookPool BookPool { get; private set; }

        /// <summary>
        /// The request router.
        /// </summary>
        public Router Router { get; private set; }

        /// <summary>
        /// The current instance. Believed to be a workaround to a typing system limitation with defining a different subclass per platform.
        /// </summary>
        public static ReaderApplication Current { get; private set; }

        /// <summary>
        /// The backing branding object.
        /// </summary>
        public IAppBrandingConfiguration AppBranding { get; private set; }

        /// <summary>
        /// Contains logic to check connection to the server
        /// </summary>
        public Reachability Reachability { get; }

        /// <summary>
        /// Contains staging/public configurations
        /// </summary>
        public SettingsTarget BuildConfiguration { get; private set; }

        /// <summary>
        /// Contains the original build config upon init. Used for admin checks.
        /// </summary>
        public SettingsTarget OriginalBuildConfiguration { get; private set; }

        /// <summary>
        /// Denotes the path of the configuration override file used in application
        /// </summary>
        public string ConfigOverridePath { get; private set; }

        public HttpClient UtilityClient { get; set; }
        /// <summary>
        /// Requests on this client never time out on the client side, while UtilityClient keeps
        /// HttpClient's default timeout.
        /// </summary>
        public HttpClient ProfessorClient { get; set; }

        /// <summary>
        /// Height of the application.  Used for pagination engine.
        /// </summary>
        public int AppHeight { get; private set; }

        /// <summary>
        /// Width of the application.  Used for pagination engine.
        /// </summary>
        public int AppWidth { get; private set; }

        /// <summary>
        /// Returns the opens to ask for review.
        /// </summary>
        public const int BOOK_OPENS_FOR_REVIEW = 10;

        /// <summary>
        /// Returns a list of libraryConfigurations from other installed augments
        /// </summary>
        public IEnumerable<LibraryConfigComm> InstalledLibraryConfigurations { get; set; }

        /// <summary>
        /// Returns a list of libraryInternationalization instances from other installed augments
        /// </summary>
        public IEnumerable<ILibraryInternationalization> InstalledLibraryInternationalizations
        {
            get; set;
        }

        /// <summary>
        /// Returns a list of libraryAboutInfo instances from other installed augments
        /// </summary>
        public IEnumerable<IAboutInfo> InstalledAboutInfos { get; set; }

        /// <summary>
        /// Returns the static Socket instance that will always be available to pass back externallink
        /// </summary>
        public Socket ExternalLinkingSocket { get; set; }

        /// <summary>
        /// Trys to connect to our log server and log the fatal error
        /// </summary>
        /// <param name="ex"></param>
        public static void AttemptConnectFatalError(Exception ex, Platform platform)
        {
            // Any failure while building the sync manager or sending the logs is caught and only
            // written to the console, so this method does not rethrow.
            try
            {
                SyncManager syncMan = new SyncManager(
                    new ProtoCommunicationChannel("https://connect.logserver.example/", null),
                    Enum.GetName(typeof(Platform), platform), Service.Log, Guid.Empty, true);
                // Message, stack trace and help link are joined with newlines; string.Join writes
                // a null HelpLink as an empty string.
                syncMan.PutLogs(null, SettingsTarget.Live,
                    string.Join("\n", ex.Message, ex.StackTrace, ex.HelpLink), Guid.Empty, true);
            }
            catch(Exception e)
            {
                Console.WriteLine("Could not send fatal error to server. " + e.Message);
            }
        }

        /// <summary>
        /// Initializes the application.
        /// </summary>
        /// <param name="brandPath">Path where the library's branding is located. Default Database and Configs</param>
        /// <param name="rootPath">Path where database files should be stored.</param>
        /// <param name="applicationBrand">The current brand.</param>
        /// <param name="applicationVersion">The current version (for example, "1.0.0").</param>
        /// <param name="applicationBuild">The current build (for example "2"). Parenthesis should not be used, as the UI inserts them.</param>
        /// <param name="appHeight">Applications's most pageable content height</param>
        /// <param name="appWidth">Applications's most pageable content width</param>
        public ReaderApplication(Platform platform, IPlatformFactory platformFactory, string brandPath, string rootPath, string applicationBrand, string applicationVersion,
            string applicationBuild, int appHeight = 4, int appWidth = 3, bool canAddLibraries = true)
        {
            SettingsTarget buildConfiguration;
            // The override branch below runs only when this original target is Debug, Staging,
            // Testing or Local.
            SettingsTarget originalBuildConfiguration = SettingsTarget.Live;

            ConfigOverridePath = Path.Combine(rootPath, ReaderApplication.CONFIG_OVERRIDE);

            // Errors from the override handling are collected here because logging is not
            // initialized yet; they are logged after Log4Net starts.
            List<Exception> StartupExceptions = new List<Exception>();

            OriginalBuildConfiguration = originalBuildConfiguration;

            // Raises the process-wide limit on concurrent connections per host for
            // ServicePointManager-based requests.
            System.Net.ServicePointManager.DefaultConnectionLimit = 1000;

            if (originalBuildConfiguration == SettingsTarget.Debug ||
                originalBuildConfiguration == SettingsTarget.Staging ||
                originalBuildConfiguration == SettingsTarget.Testing || originalBuildConfiguration == SettingsTarget.Local)
            {
                if (File.Exists(ConfigOverridePath))
                {
                    string savedPath = rootPath;
                    try
                    {
                        // The file's first comma-separated field is parsed as an integer settings
                        // target. For example, content "n,S,L" uses n as the target, S as the
                        // server URL and L as the linking URL. A non-numeric field makes int.Parse
                        // throw, which lands in the catch.
                        buildConfiguration = (SettingsTarget)int.Parse(File.ReadAllText(ConfigOverridePath).Split(',')[0]);

                        // A cast from int to an enum accepts any number, so undefined values are
                        // rejected explicitly here.
                        if (!Enum.IsDefined(typeof(SettingsTarget), buildConfiguration))
                        {
                            throw new Exception("Enum value is not a valid SettingsTarget");
                        }

                        if (buildConfiguration == SettingsTarget.Staging)
                            rootPath = Path.Combine(rootPath, "STAGING");
                        else if (buildConfiguration == SettingsTarget.Debug)
                            rootPath = Path.Combine(rootPath, "DEBUG");
                        else if (buildConfiguration == SettingsTarget.Live)
                            rootPath = rootPath;
                        else if (buildConfiguration == SettingsTarget.Testing)
                            rootPath = Path.Combine(rootPath, "TESTING");
                        else if (buildConfiguration == SettingsTarget.Local)
                            rootPath = Path.Combine(rootPath, "LOCALSTACK");
                        // Each target except Live gets its own subfolder under the root, which
                        // keeps its databases and files apart.
                        Directory.CreateDirectory(rootPath);
                    }
                    catch (Exception ex)
                    {
                        StartupExceptions.Add(ex);
                        // On any failure, both the target and the root path return to their
                        // original values.
                        buildConfiguration = originalBuildConfiguration;
                        rootPath = savedPath;

                        try
                        {
                            // The broken override file is deleted so later starts do not hit the
                            // same error. With the file gone, the URL parsing below finds nothing
                            // to force.
                            File.Delete(ConfigOverridePath);
                        }
                        catch(Exception e)
                        {
                            StartupExceptions.Add(e);
                        }
                    }
                }
                else
                {
                    buildConfiguration = originalBuildConfiguration;
                }
            }
            else
            {
                buildConfiguration = originalBuildConfiguration;
            }



            string forcedServerUrl = "";
            string forcedLinkingUrl = "";

            if (File.Exists(ConfigOverridePath))
            {
                // Fields 1 and 2 of the same file are the forced server and linking URLs. Blank or
                // missing fields leave them as "". For example, "n,,L" forces only the linking
                // URL.
                string[] splitConfigFile = File.ReadAllText(ConfigOverridePath).Split(',');
                if (splitConfigFile.Length > 1 && !String.IsNullOrWhiteSpace(splitConfigFile[1]))
                {
                    forcedServerUrl = splitConfigFile[1];
                }
                if (splitConfigFile.Length > 2 && !String.IsNullOrWhiteSpace(splitConfigFile[2]))
                {
                    forcedLinkingUrl = splitConfigFile[2];
                }
            }
            // The update check's versions file lies beside the server the configOverride names (the versioning-URL setting).
            string forcedVersionsUrl = forcedServerUrl == "" ? "" : forcedServerUrl.TrimEnd('/') + "/versions.xml";

            // For example, a forced server "S/" gives the versions URL "S/versions.xml"; TrimEnd
            // stops a doubled slash.
            this.UtilityClient = new HttpClient();
            this.ProfessorClient = new HttpClient()
            {
                Timeout = TimeSpan.FromMilliseconds(System.Threading.Timeout.Infinite)
            };
            AppHeight = appHeight;
            AppWidth = appWidth;
            BuildConfiguration = buildConfiguration;

            PlatformFactory = platformFactory;
            CommonFactory = new CommonFactory(PlatformFactory);

            // This first branding uses only the forced URLs. The book pool's storage folder and
            // the log path below are taken from it, before it may be replaced once the brand's
            // library config is read.
            AppBranding = new AppBrandingConfiguration(platform, buildConfiguration, rootPath, rootPath, applicationBrand, applicationVersion,
                applicationBuild, canAddLibraries, false, forcedServerUrl, forcedLinkingUrl, forcedVersionsUrl, forcedServerUrl, forcedLinkingUrl, false, true);
            // The OR adds TLS 1.2 to the allowed protocols and keeps those already enabled.
            System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls12;
            // The router gets the original target, not the override, which matches the admin
            // checks further down.
            Router = new Router(new JsonRequestSerializer(), platform, originalBuildConfiguration);

            Platform = platform;
            BookPool = new BookPool(PlatformFactory.CreateFileManager(Path.Combine(AppBranding.RootPath, AppBranding.StorageFolder)));

            // Must follow the router's creation, since each handler is registered on it.
            RegisterHandlers();

            // Now that logging is initialized we can report the exceptions from previous steps.
            string configManagerMessage = $"{new string('-', 160)}{Environment.NewLine}" +
                    $"dalveRo logging started at {DateTime.UtcNow.ToString("u", System.Globalization.CultureInfo.InvariantCulture)} UTC, {AppBranding.FormattedAppVersion} {Environment.OSVersion} {(IntPtr.Size == 4 ? "(x86)" : "(x64)")} ({applicationBrand}), " +
                    $"running on {AppBranding.DeviceDescription}{Environment.NewLine}{new string('-', 160)}{Environment.NewLine}";

            try
            {
                // Only these two exception types are handled; any other exception from Init ends
                // the constructor.
                Log4NetManager.Instance.Init("ReaderLogger", Path.Combine(AppBranding.LogPath, "Log.log"),
                    BOOK_OPENS_FOR_REVIEW, buildConfiguration, configManagerMessage, platform);
            }
            catch (PlatformNotSupportedException)
            {
                Console.WriteLine("Log4Net is not supported on this platform.");
            }
            catch (ConfigurationErrorsException cfg)
            {
                Console.WriteLine("Configuration error exception when initializing Log4Net.  " + cfg.Message);
            }
            // Assigned even when Init failed with a handled exception, so Service.Log is never
            // left unset by these steps.
            Service.Log = Log4NetManager.Instance;

            Service.Log.InfoFormat("CommunicationChannel connection string: {0}", AppBranding.SiteUrl);

            foreach (Exception e in StartupExceptions)
            {
                Service.Log.Error("CONFIG OVERRIDE INITIALIZATION ERROR. Resetting to the original configs...", e);
            }

            // Starts empty, so until SetAdministrators is called no user counts as an
            // administrator.
            administrators = new Dictionary<string, List<string>>();

            // Set before the configuration work below; from here on, other code and new
            // ApplicationSession instances can reach this instance through Current.
            Current = this;

            IConfiguration config = this.CommonFactory.CreateConfiguration(null);

            if (File.Exists(brandPath))
            {
                // Branding is absorbed only when the file at brandPath exists. The library-config
                // lookup below then runs against whatever the configuration holds.
                config.AbsorbBranding(brandPath);
            }

            ILibraryConfig appBrandingConfiguration = config.GetLibraryConfig(applicationBrand);
            if (appBrandingConfiguration != null)
            {
                // Rebuilds the branding with the brand's own override flags and built-in URLs,
                // while still passing the override file's forced URLs.
                AppBranding = (new AppBrandingConfiguration(platform, buildConfiguration, rootPath, rootPath, applicationBrand, applicationVersion,
                    applicationBuild, canAddLibraries, appBrandingConfiguration.IsServerUrlOverrideable, forcedServerUrl, forcedLinkingUrl, forcedVersionsUrl, appBrandingConfiguration.BuiltInServerOverride, appBrandingConfiguration.BuiltInLinkingOverride, appBrandingConfiguration.AvailableTitlesSectionDisabled, appBrandingConfiguration.AvailableTitlesSectionDefaultsCollapsed));
            }

            // Built after the final branding is chosen, so reachability checks the final site URL.
            this.Reachability = new Reachability { Url = AppBranding.SiteUrl };

            this.ExternalLinkingSocket = LibrarySession.CreateSocketInstance(Guid.NewGuid(), "ExternalLinking", 100);

            // This loop runs for the process's lifetime. Every second it removes from each session
            // any socket idle longer than Socket.MS_UNTIL_DISCONNECT.
            Task.Factory.StartNew(() =>
            {
                while (true)
                {
                    Thread.Sleep(1000);
                    foreach (var v in LoggedInSessions)
                    {
                        // ToList takes a fixed list of expired sockets first, so removing them
                        // does not affect the scan itself.
                        foreach (var s in v.Value.Sockets.Where(s => (DateTime.UtcNow - s.Value.LastActivity).TotalMilliseconds > Socket.MS_UNTIL_DISCONNECT).ToList())
                            v.Value.Sockets.Remove(s.Key, out Socket _);
                    }
                }
            });
        }

        public int GetBookOpens()
        {
            // Reads the stored open count, defaulting to "0", and takes it modulo
            // BOOK_OPENS_FOR_REVIEW. For example, 23 opens gives 3, and 30 gives 0. A non-numeric
            // stored value makes int.Parse throw.
            return int.Parse(this.CommonFactory.CreateConfiguration(null).GetConfigPairValue(global::Common.Utility.ConfigPairType.BookOpens, -1, "0"))  % BOOK_OPENS_FOR_REVIEW;
        }

        public void InitializeBranding(IConfiguration config)
        {
            List<ILibraryConfig> libraryConfigurations;
            List<ILibraryInternationalization> libraryInternationalizations;
            List<IAboutInfo> libraryAboutInfos;

            // Fills three lists from the configuration's branding collection.
            config.InitBrandingCollection(out libraryConfigurations, out libraryInternationalizations, out libraryAboutInfos);

            // OfType keeps only LibraryConfigComm entries and drops other ILibraryConfig types.
            // ToList keeps the result as a fixed list.
            this.InstalledLibraryConfigurations = libraryConfigurations.OfType<LibraryConfigComm>().ToList();
            this.InstalledLibraryInternationalizations = libraryInternationalizations;
            this.InstalledAboutInfos = libraryAboutInfos;
        }

        //Admin stuff.
        private Dictionary<string, List<string>> administrators;
        /// <summary>
        /// Replaces the whole map. Keys are library keys and values are usernames, and the checks
        /// below look both up in lowercase.
        /// </summary>
        public void SetAdministrators(Dictionary<string, List<string>> usernames)
        {
            this.administrators = usernames;
        }

        public string GetServerOverrideUrl()
        {
            // The file is read again on every call, so edits made after startup are picked up here
            // but not by the constructor's branding.
            if (File.Exists(ConfigOverridePath))
            {
                string[] splitConfigFile = File.ReadAllText(ConfigOverridePath).Split(',');
                if (splitConfigFile.Length > 1 && !String.IsNullOrWhiteSpace(splitConfigFile[1]))
                {
                    // Returns field 1 exactly as written, without trimming; "" means no override.
                    return splitConfigFile[1];
                }
                   
            }
            return "";
        }

        public string GetLinkingOverrideUrl()
        {
            if (File.Exists(ConfigOverridePath))
            {
                string[] splitConfigFile = File.ReadAllText(ConfigOverridePath).Split(',');
                if (splitConfigFile.Length > 2 && !String.IsNullOrWhiteSpace(splitConfigFile[2]))
                {
                    // Field 2 is the linking URL. A file with fewer than three fields, or a blank
                    // third field, gives "".
                    return splitConfigFile[2];
                }

            }
            return "";
        }

        /// <summary>
        /// Registers each handler type with the router; the constructor calls this once, after the
        /// router exists.
        /// </summary>
        public void RegisterHandlers()
        {
            Router.Register(typeof(Controllers.ViewHandlers.LoginHandler));
            Router.Register(typeof(Controllers.ViewHandlers.LibraryHandler));
            Router.Register(typeof(Controllers.ViewHandlers.FavouriteHandler));
            Router.Register(typeof(Controllers.ViewHandlers.AnnotationHandler));
            Router.Register(typeof(Controllers.ViewHandlers.ActionHandler));
            Router.Register(typeof(Controllers.ViewHandlers.AnnotationTypeHandler));
            Router.Register(typeof(Controllers.ViewHandlers.ApplicationHandler));
            Router.Register(typeof(Controllers.ViewHandlers.ContentHandler));
            Router.Register(typeof(Controllers.ViewHandlers.TocHandler));
            Router.Register(typeof(Controllers.ViewHandlers.SearchHandler));
            Router.Register(typeof(Controllers.ViewHandlers.ResourceHandler));
            Router.Register(typeof(Controllers.ViewHandlers.MigrationHandler));
            Router.Register(typeof(Controllers.ViewHandlers.OptionsHandler));
            Router.Register(typeof(Controllers.ViewHandlers.PrintCopyHandler));

            Router.Register(typeof(Controllers.ViewHandlers.CommunityHandler));
            Router.Register(typeof(Controllers.ViewHandlers.BookUploadHandler));
            Router.Register(typeof(Controllers.ViewHandlers.ProfessorHandler));
            Router.Register(typeof(Controllers.ViewHandlers.AnnouncementHandler));
        }

        public LoginResult ToLoginResult(StatusCode serverStatus, bool isAnon)
        {
            // Server-side and transport failures all collapse to NoConnection. Success and
            // InvalidCredentials split on whether the login was anonymous, and any status not
            // listed becomes Unsuccessful.
            switch (serverStatus)
            {
                case StatusCode.ServerError:
                case StatusCode.ServiceUnavailable:
                case StatusCode.GatewayTimeout:
                case StatusCode.HttpVersionNotSupported:
                case StatusCode.CommunicationChannelError:
                    return LoginResult.NoConnection;
                case StatusCode.TooManySessions:
                    return LoginResult.TooManySessions;
                case StatusCode.Success:
                    if (isAnon)
                        return LoginResult.AnonymousSuccess;
                    else
                        return LoginResult.Success;
                case StatusCode.InvalidCredentials:
                    if (isAnon)
                        return LoginResult.AnonymousInvalidCredentials;
                    else
                        return LoginResult.InvalidCredentials;
                case StatusCode.IPRestriction:
                    return LoginResult.IPRestricted;
                default:
                    return LoginResult.Unsuccessful;
            }
        }

        public void Launch()
        {

        }

        public bool GetIsContentManipulationAllowed(IUser user)
        {

            // The original target decides here, not the override. Debug, Testing and Staging
            // builds allow manipulation for every user, including anonymous ones.
            if (OriginalBuildConfiguration == SettingsTarget.Debug || OriginalBuildConfiguration == SettingsTarget.Testing || OriginalBuildConfiguration == SettingsTarget.Staging)
            {
                return true;
            }

            if (user.IsAnonymous)
                return false;

            // The lookup uses the lowercased library key and username. A non-admin is refused only
            // on Desktop, so on other platforms any non-anonymous user gets true.
            if (!this.administrators.ContainsKey(user.LibraryKey.ToLower()) || !this.administrators[user.LibraryKey.ToLower()].Contains(user.Value.ToLower()) || user.IsAnonymous)
            {
                if (this.Platform == Platform.Desktop && OriginalBuildConfiguration != SettingsTarget.Debug && OriginalBuildConfiguration != SettingsTarget.Testing && OriginalBuildConfiguration != SettingsTarget.Staging)
                    return false;
            }

            return true;
        }

        public bool GetIsLibraryDragAndDropAllowed(IUser user)
        {

            // Other platforms always allow it. Desktop needs a non-null user listed under their
            // lowercased library key, with no build-target exception.
            return this.Platform != Platform.Desktop || (
                user != null &&
                this.Platform == Platform.Desktop &&
                this.administrators.ContainsKey(user.LibraryKey.ToLower()) &&
                this.administrators[user.LibraryKey.ToLower()].Contains(user.Value.ToLower())
                );
        }
    }
}
