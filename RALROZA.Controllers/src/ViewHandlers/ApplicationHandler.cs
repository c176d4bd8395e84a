/*
 * Serves the application-level view routes: startup initialization, offline package installation,
 * external link reporting, front-end logging, log upload, update checks, library configuration
 * management and shutdown. Initialize(IRequest) runs before any route and builds the SyncManager
 * and ApplicationPresenter that later routes share. Each route reads request.Data, works through
 * presenters and the shared App and AppSession state, and wraps a DTO with request.Response. The
 * startup route does the most work: it checks for updates, then restores or creates a library
 * session for each remembered or logged-in user and reports their downloads, open versions and
 * pending migrations. AppSession holds the state shared between calls, such as logged-in sessions,
 * the held launch link and app settings.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using RALROZA.Communication;
using RALROZA.Controllers.Requests;
using RALROZA.Controllers.Routing;
using RALROZA.Presenters.Default;
using RALROZA.Presenters.Interfaces;
using RALROZA.Interfaces;
using RALROZA.Utility.Enums;
using RALROZA.Controllers.DTO;
using RALROZA.Controllers.DTO.Application;
using RALROZA.Controllers.DTO.OfflinePackage;
using RALROZA.Model.Interfaces.Configuration;
using static RALROZA.Interfaces.Service;
using RALROZA.Common;
using Common.Communication;
using RALROZA.Utility.Exceptions;
using RALROZA.Controllers.Interfaces;
using RALROZA.Model;
using RALROZA.Model.sqlitenet.Configuration;
using System.IO;
using static Localization.Application;
using System.IO.Compression;
using RALROZA.Utility;

namespace RALROZA.Controllers.ViewHandlers
{
    /// <summary>
    /// Every route here is registered with AuthorizationLevel.None, so each can run with no
    /// logged-in session, and AuthorizedSession is read with ?. throughout.
    /// </summary>
    public class ApplicationHandler : RouteHandler
    {
        /// <summary>
        /// Not set by Initialize(IRequest); InstallOfflinePackage and the startup route assign it,
        /// each with its own configuration, before calling it.
        /// </summary>
        private LoginPresenter Presenter { get; set; }
        /// <summary>
        /// Created once per handler initialization; GetPasswordFromLicenseKey casts it to the
        /// concrete Presenters.Default.SyncManager, so the factory has to return that type for that
        /// route to work.
        /// </summary>
        private ISyncManager SyncManager { get; set; }
        /// <summary>
        /// Used by the library configuration routes; built with a configuration for the current
        /// authorized user, or for a null user when nobody is logged in.
        /// </summary>
        private ApplicationPresenter AppPresenter { get; set; }

        /// <summary>
        /// Must run before any route method, because the routes rely on SyncManager and
        /// AppPresenter being set here.
        /// </summary>
        public override void Initialize(IRequest request)
        {
            base.Initialize(request);
            // The factory's flag is true only when the app runs on iOS.
            SyncManager = App.CommonFactory.CreateSyncManager(ReaderApplication.Current.Platform == Platform.IOS);
            // AuthorizedSession can be null because no route needs authorization; the
            // configuration is then created for a null user.
            var config = ReaderApplication.Current.CommonFactory.CreateConfiguration(AuthorizedSession?.User);
            AppPresenter = new ApplicationPresenter(config, SyncManager);
        }

        /// <summary>
        /// Decrypts an encrypted offline package into a zip in the library folder and extracts it,
        /// then reads the single .rtpm manifest with protobuf. From the manifest it builds a user
        /// and library session and installs the package through LoginPresenter, reporting each
        /// stage over a client-chosen socket.
        /// </summary>
        [ViewRoute("application/installOfflinePackage", AuthorizationLevel.None)]
        public Response InstallOfflinePackage(Request<InstallOfflinePackage> request)
        {
            // Assigned by the out parameter of Presenter.InstallOfflinePackage; there is no catch
            // block, so an exception thrown in the try block leaves the method after the finally
            // block runs and this default is never returned.
            StatusCode result = default;

            // Guid.Parse throws on a malformed SocketId before any file is written or any socket
            // is created, so nothing needs cleaning up in that case.
            Guid eosSocketGuid = Guid.Parse(request.Data.SocketId);
            Socket eosSocket = LibrarySession.CreateSocketInstance(eosSocketGuid, "OfflinePackageInstallationSocket");
            // All stage messages go to the client through this socket; it is disconnected in the
            // finally block on both success and failure.
            var progress = eosSocket.GetProgress();
            // Starts as the configuration for the current user, if any, and is switched to the
            // package's user after the manifest is read.
            IConfiguration eosConfig = ReaderApplication.Current.CommonFactory.CreateConfiguration(AuthorizedSession?.User);

            var response = new InstallOfflinePackageR();
            var data = request.Data;

            #region EOS DESKTOP OFFLINE PACKAGE INSTALLATION

            // The library folder is created if missing so the decrypted zip can be written into
            // it.
            string librarySessionLibraryPath = new LibrarySession().LibraryPath;
            if(!Directory.Exists(librarySessionLibraryPath))
            {
                Directory.CreateDirectory(librarySessionLibraryPath);
            }

            // The paths come from the package file name. Example: PackagePath "pkg.enc" gives
            // encZipPath "<library>\pkg.zip" and extractedPath "<library>\pkg", which is the zip's
            // folder plus its name without extension.
            var encZipPath = Path.Combine(librarySessionLibraryPath, $"{Path.GetFileNameWithoutExtension(data.PackagePath)}.zip");
            var extractedPath = Path.Combine(Path.GetDirectoryName(encZipPath), Path.GetFileNameWithoutExtension(encZipPath));

            progress.Report(new OfflinePackageInstallationPayload()
            {
                Message = OFFLINE_PACKAGE_INSTALLATION_DECRYPTION
            });

            try
            {
                // Writes the decrypted zip to encZipPath using the client's password; if this
                // throws, the finally block removes any partial output.
                Crypto.Decrypt(data.PackagePath, encZipPath, data.Password);

                RALROZA.Communication.OfflinePackage offlinePackage;
                using (ZipArchive archive = ZipFile.OpenRead(encZipPath))
                {
                    progress.Report(new OfflinePackageInstallationPayload()
                    {
                        Message = String.Format(OFFLINE_PACKAGE_INSTALLATION_EXTRACTION, extractedPath)
                    });
                    // ExtractToDirectory throws if a file it would write already exists; the
                    // finally block deletes extractedPath so a later attempt starts from an empty
                    // folder.
                    archive.ExtractToDirectory(extractedPath);

                    // Single() throws unless exactly one .rtpm file sits directly in the extracted
                    // folder; EnumerateFiles without a search option does not look in subfolders.
                    using (var pkgFs = File.OpenRead(Directory.EnumerateFiles(extractedPath, "*.rtpm").Single()))
                    {
                        offlinePackage = ProtoBuf.Serializer.Deserialize<RALROZA.Communication.OfflinePackage>(pkgFs);
                    }
                }

                // A null SaltedValue in the manifest is passed on as an empty string.
                IUser user = eosConfig.GetUser(offlinePackage.UserPackage.UserName, offlinePackage.UserPackage.UserRef, offlinePackage.UserPackage.SessionRef, offlinePackage.UserPackage.SaltedValue == null ? "" : offlinePackage.UserPackage.SaltedValue, true, false, false, data.BrandKey, AppSession.DeviceId, false, true);
                eosConfig.Initialize(user);
                // The session created for the package user replaces AuthorizedSession for the rest
                // of this route; the BookPool and the install call below use its LibraryPath and
                // User.
                AuthorizedSession = AppSession.GetLibrarySession(AppSession.CreateLibrarySession(user));

                // ActiveBrand is null when no installed configuration has the requested BrandKey,
                // and it is passed to SetConfig as it is.
                ActiveBrand = App.InstalledLibraryConfigurations.FirstOrDefault(x => x.BrandKey == data.BrandKey);
                AuthorizedSession.SetConfig(ActiveBrand);

                // The book pool gets a file manager rooted at the new session's library folder.
                BookPool bookPool = new BookPool(ReaderApplication.Current.PlatformFactory.CreateFileManager(AuthorizedSession.LibraryPath));
                Presenter = new LoginPresenter(eosConfig, SyncManager);
                progress.Report(new OfflinePackageInstallationPayload()
                {
                    Message = OFFLINE_PACKAGE_INSTALLATION_INSTALL
                });

                // The boolean argument is false only on iOS; result receives the presenter's
                // status, which becomes the response status.
                Presenter.InstallOfflinePackage(offlinePackage, encZipPath, AuthorizedSession.User, bookPool, !(ReaderApplication.Current.Platform == Platform.IOS), out result);
                progress.Report(new OfflinePackageInstallationPayload()
                {
                    Message = OFFLINE_PACKAGE_INSTALLATION_CLEANUP
                });
                // Removes the temporary zip and folder once installation succeeds; the finally
                // block repeats this behind Exists checks so cleanup also happens when an earlier
                // step throws.
                File.Delete(encZipPath);
                Directory.Delete(extractedPath, true);
                progress.Report(new OfflinePackageInstallationPayload()
                {
                    Message = OFFLINE_PACKAGE_INSTALLATION_COMPLETE
                });
            }
            finally
            {
                if (File.Exists(encZipPath)) File.Delete(encZipPath);
                if (Directory.Exists(extractedPath)) Directory.Delete(extractedPath, true);
                // Closing the socket in finally lets the client stop listening whether or not
                // installation finished.
                eosSocket.Disconnect();
            }

            response.Status = result;
            #endregion
            return request.Response(response);
        }

        /// <summary>
        /// Parses an incoming link into a payload. For a normal link the payload is pushed to the
        /// client; for a launch argument the raw url is held until the startup route runs. A
        /// malformed url does not throw out of this method: it is logged and replaced by an empty
        /// payload whose ParseError is set.
        /// </summary>
        public void ReportExternalLink(string url, bool isLaunchArg = false)
        {
            ExternalLinkingPayload payload = null;
            try
            {
                // The payload is parsed against the branding's LinkingSiteUrl.
                payload = ExternalLinkingPayload.ExternalLinkingPayloadWithParse(url, App.AppBranding.LinkingSiteUrl);
                //this is for the case where an app will launch with a security token when it was established by the library that it will not be allowed in
                //a link that starts the app is held for application/initialize, which loads the installed libraries
                if (!isLaunchArg && App.InstalledLibraryConfigurations.All(x => x.BrandKey != payload.PayloadDict[ExternalLinkingSection.BrandKey]))
                {
                    // A fresh payload carrying only the error replaces the parsed one, so the
                    // client receives no parsed sections for a library that is not installed.
                    payload = new ExternalLinkingPayload();
                    payload.ParseError = ExternalLinkingError.LibraryNotInstalled;
                }
            }
            catch (MalformedExternalURLException ex)
            {
                Service.Log.Error("Error reading the external link.", ex);
                payload = new ExternalLinkingPayload();
                payload.ParseError = ExternalLinkingError.ParseError;
            }
            // The startup route reads HeldExternalLinkFromArg, returns it as HeldArgUrl and clears
            // it; a launch url is stored even when parsing it failed, because only the url is
            // kept.
            if (!isLaunchArg)
            {
                ReaderApplication.Current.ExternalLinkingSocket.GetProgress().Report(payload);
            }
            else 
            {
                AppSession.HeldExternalLinkFromArg = url;
            }
        }

        /// <summary>
        /// Front-end entry point; it always passes isLaunchArg false, so the payload goes straight
        /// to the external linking socket and the response itself carries no data.
        /// </summary>
        [ViewRoute("application/reportExternalLink", AuthorizationLevel.None)]
        public Response ReportExternalLink(Request<ReportExternalLink> request)
        {
            var response = new ReportExternalLinkR();

            var data = request.Data;
            ReportExternalLink(data.Url, false);
            return request.Response(response);
        }

        /// <summary>
        /// Returns the companion url for a title, or an empty string on any failure. Being offline,
        /// a TitleRef that Guid.Parse rejects, and an exception from the query are all logged, and
        /// each yields Url "".
        /// </summary>
        [ViewRoute("application/queryCompanionUrl", AuthorizationLevel.None)]
        public Response QueryCompanionUrl(Request<QueryCompanionUrl> request)
        {
            var response = new QueryCompanionUrlR();
            try
            {
                if (App.Reachability.InternetConnectionStatus() == NetworkStatus.NotReachable) throw new Exception("Could not get companion URL as the internet was");
                var data = request.Data;
                response.Url = ExternalLinkingPayload.QueryTitleMarketing(data.BrandKey, Guid.Parse(data.TitleRef), App.AppBranding.LinkingSiteUrl);

                // An empty url from the query is not treated as an exception; it is logged and
                // returned unchanged.
                if (string.IsNullOrEmpty(response.Url))
                {
                    Service.Log.Error("Could not find companion URL for title. RawUrl was: " + response.Url);
                }
            } catch (Exception ex)
            {
                Service.Log.Error("Companion url could not be queried.", ex);
                response.Url = "";
            }
            return request.Response(response);
        }

        /// <summary>
        /// Should be called by the client on startup to initialize the session.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns>Returns a session key identifying the user along with some device settings.</returns>
        [ViewRoute("application/initialize", AuthorizationLevel.None)]
        public Response Initialize(Request<Initialize> request)
        {
            // The update check runs first and can end the request early; otherwise each remembered
            // or logged-in user yields one LibraryR entry, and settings, branding and build data
            // are added at the end.
            var data = request.Data;
            var response = new InitializeR();

            //check for update
            
            App.PlatformFactory.CreateNativeMediaHandler()?.SetDefault(AppSession.AppSettings.LanguageOverride);
            
            // Same check as the updateCheck route, but this one also returns the update's download
            // path.
            var updateCheckResponse = new UpdateCheckR();
            var updateManager = new UpdateManager(App.AppBranding.ShortAppVersion, App.AppBranding.BrandKey, App.Platform, App.BuildConfiguration, App.AppBranding.VersionningSiteUrl);
            // The returned tuple holds whether an update is available in Item1 and whether it is
            // required in Item2.
            var check = updateManager.CheckVersion(App.Reachability.InternetConnectionStatus());
            updateCheckResponse.IsAvailable = check.Item1;
            updateCheckResponse.IsRequired = check.Item2;
            updateCheckResponse.UpdatePath = updateManager.CurrentDownloadPath;

            response.UpdateCheck = updateCheckResponse;

            //if required, bail out early
            if (updateCheckResponse.IsRequired)
            {
                // When an update is required, the client gets only the update data and settings:
                // no sessions are created and no libraries are listed.
                response.AppBrandKey = "";
                response.ExternalLinkSocketId = "";
                response.Libraries = null;
                response.Settings = AppSession.AppSettings;
                return request.Response(response);
            }

            //continue initializing if no required updates are required

            var responseLibraries = new List<LibraryR>();

            // Branding is initialized before the LoginPresenter is built; this config is then
            // reinitialized for each user in the loop.
            var config = App.CommonFactory.CreateConfiguration(AuthorizedSession?.User);
            App.InitializeBranding(config);

            Presenter = new LoginPresenter(config, SyncManager);

            //Login automatically for users there is a saved token for - also include any accounts currently logged in.

            var users = Presenter.GetRememberedUsers(AppSession.DeviceId).ToList();
            // Adds users from logged-in sessions that are not already remembered, comparing
            // UserUID and LibraryKey. Example: remembered {A/lib1} and logged in {A/lib1, B/lib2}
            // give the list A/lib1, B/lib2, where A comes from the remembered list.
            users.AddRange(AppSession.LoggedInSessions.Where(y => !users.Any(z => z.UserUID == y.Value.User.UserUID && z.LibraryKey == y.Value.User.LibraryKey)).Select(x => x.Value.User));

            // The client listens on this socket for payloads pushed by ReportExternalLink.
            response.ExternalLinkSocketId = ReaderApplication.Current.ExternalLinkingSocket.SocketId;
            // A held launch link is moved into the response and cleared, so it is delivered only
            // once.
            if(!string.IsNullOrWhiteSpace(AppSession.HeldExternalLinkFromArg))
            {
                response.HeldArgUrl = AppSession.HeldExternalLinkFromArg;
                AppSession.HeldExternalLinkFromArg = "";
            }

            // Each user adds one LibraryR, except a user whose library configuration is missing;
            // the continue inside the try skips the add. If the try block throws, the entry is
            // still added with a null Login.
            foreach (var user in users)
            {
                // This config object is the one given to Presenter, and it is read below through
                // VersionInfo, so it is switched to the current user first.
                config.Initialize(user);
                // Stays Guid.Empty when no session exists or login fails, so the download,
                // open-version and migration steps below find no session under that key and are
                // skipped.
                var sessionRedirect = Guid.Empty;

                var result = new LibraryR();
                var downloads = new List<LibraryDownloadVersionR>();

                // Set only from a held launch url for this library; the open version with this
                // TitleRef is left out of the reopen list. While it is Guid.Empty, versions whose
                // TitleRef is Guid.Empty are left out as well.
                var titleRefInProperFormat = Guid.Empty;
                //existing session case
                if (AppSession.LoggedInSessions.Any(x => x.Value.User.UserUID == user.UserUID && x.Value.User.LibraryKey == user.LibraryKey))
                {
                    // An existing session is reused under its current key, and no new login is
                    // attempted.
                    var existingSession = AppSession.LoggedInSessions.FirstOrDefault(x => x.Value.User.UserUID == user.UserUID && x.Value.User.LibraryKey == user.LibraryKey);
                    sessionRedirect = existingSession.Key;
   
                    //update permissions that may have changed since sessions were kept
                    Presenter.GetLocalUserPermissions(existingSession.Value.User.Id, existingSession.Value.DefaultPublisher, out var userPermissions);
                    existingSession.Value.UpdatePermissions(userPermissions);

                    // Result is OK when online and ContentLockTooSoon when offline, mapped through
                    // ToLoginResult together with whether the user is anonymous; UsedToken is
                    // empty because no launch token is consumed on this path.
                    result.Login = new LoginLoginR()
                    {
                        Result = ReaderApplication.Current.Reachability.InternetConnectionStatus() != NetworkStatus.NotReachable ? App.ToLoginResult(StatusCode.OK, existingSession.Value.User.IsAnonymous) : App.ToLoginResult(StatusCode.ContentLockTooSoon, existingSession.Value.User.IsAnonymous),
                        Session = existingSession.Key,
                        Username = existingSession.Value.User.IsAnonymous ? "Anonymous" : existingSession.Value.User.Value,
                        LibraryKey = existingSession.Value.User.LibraryKey,
                        IsContentManipulationAllowed = App.GetIsContentManipulationAllowed(existingSession.Value.User),
                        StoreSocketId = existingSession.Value.StoreMessageSocket?.SocketId,
                        UsedToken = "",
                        UserPermissions = userPermissions
                    };
                }
                else
                {
                    //new session case - means it's an anonymous user or the user has done a successful remember me check internally

                    var isOffline = App.Reachability.InternetConnectionStatus() == NetworkStatus.NotReachable;
                    try
                    {
                        // A user's LibraryKey is matched against each installed configuration's
                        // BrandKey.
                        var libraryConfig = App.InstalledLibraryConfigurations.FirstOrDefault(x => x.BrandKey == user.LibraryKey);

                        //if the user does not have a configuration skip, this shouldn't happen but in case the user deletes the config while the app is closed
                        if (libraryConfig == null) continue;

                        // Starts as LoginFailed, so a library without remember-me goes to the
                        // Failed branch below.
                        var loginResult = StatusCode.LoginFailed;
                        // An empty array joins to "" for UsedToken when no launch token was used.
                        var formattedToken = new string[0];

                        //attempt to login using remember me
                        if (libraryConfig.IsRememberMeAllowed)
                        {
                            // On iOS the size comes from the client's request instead of the
                            // application's own dimensions.
                            int width = ReaderApplication.Current.AppWidth;
                            int height = ReaderApplication.Current.AppHeight;
                            if(ReaderApplication.Current.Platform == Platform.IOS)
                            {
                                width = data.Width;
                                height = data.Height;
                            }

                            // Any exception here, including a parse failure of the held url, is
                            // caught below and counts as LoginFailed.
                            try //get a login result, obfuscating parse errors as login errors
                            {
                                var heldToken = "";
                                // Only a held launch url can supply a token for this login.
                                if(!string.IsNullOrWhiteSpace(response.HeldArgUrl))
                                {
                                    //we hava a held url, check it and extract launch arg token
                                    AppSession.HeldExternalLinkFromArg = "";
                                    var heldArgPayload = ExternalLinkingPayload.ExternalLinkingPayloadWithParse(response.HeldArgUrl, App.AppBranding.LinkingSiteUrl);
                                    if (heldArgPayload.PayloadDict.ContainsKey(ExternalLinkingSection.SecurityToken) && libraryConfig.BrandKey == heldArgPayload.PayloadDict[ExternalLinkingSection.BrandKey])
                                    {
                                        heldToken = heldArgPayload.PayloadDict[ExternalLinkingSection.SecurityToken];
                                        // The token is split on ':'; with two or more parts the
                                        // second part is used, otherwise the whole token is.
                                        // Example: "x:abc" gives "abc", "abc" gives "abc", "a:b:c"
                                        // gives "b". formattedToken keeps every part, and they are
                                        // joined back into UsedToken.
                                        formattedToken = heldToken.Split(':');
                                        if (formattedToken.Length > 1)
                                        {
                                            heldToken = formattedToken[1];
                                        }
                                        else
                                        {
                                            heldToken = formattedToken[0];
                                        }

                                        // With the token removed, the url is rebuilt and its
                                        // LinkingSiteUrl prefix is replaced by a custom scheme
                                        // built from the BrandKey, and this stripped url is what
                                        // the client receives.
                                        heldArgPayload.PayloadDict.Remove(ExternalLinkingSection.SecurityToken);
                                        response.HeldArgUrl = heldArgPayload.BuildURL(App.AppBranding.LinkingSiteUrl, true).Replace(App.AppBranding.LinkingSiteUrl, "prolibro-" + heldArgPayload.PayloadDict[ExternalLinkingSection.BrandKey] + "://");
                                        Service.Log.Info("A token was detected at launch. Returning the stripped version of the URL which is: " + response.HeldArgUrl);
                                    }

                                    // A TitleRef for this brand that is not a valid Guid leaves
                                    // titleRefInProperFormat as Guid.Empty.
                                    if (heldArgPayload.PayloadDict.ContainsKey(ExternalLinkingSection.TitleRef) && libraryConfig.BrandKey == heldArgPayload.PayloadDict[ExternalLinkingSection.BrandKey] && !Guid.TryParse(heldArgPayload.PayloadDict[ExternalLinkingSection.TitleRef], out titleRefInProperFormat))
                                    {
                                        titleRefInProperFormat = Guid.Empty;
                                    } //else the title ref will be correct so we can proceed without issue.
                                }

                                // The token passed is empty unless the held launch url supplied
                                // one for this library.
                                loginResult = Presenter.LoginRememberedUser(user, width, height, App.AppBranding.DeviceDescription, isOffline, (AuthMethodType)libraryConfig.AuthorizationMethod, (AuthProviderType)libraryConfig.AuthorizationId, AppSession.DeviceId, heldToken, libraryConfig.GetPublisherRef(), libraryConfig.MicrosoftTenantOverride, ReaderApplication.Current.Platform.ToString(), ReaderApplication.Current.AppBranding.ShortAppVersion);
                            }
                            catch (Exception) //in case a login exception is thrown, set login result to login failed to inform front end to login
                            {
                                // Any login exception is reported to the front end as a failed
                                // login, which prompts a manual login.
                                loginResult = StatusCode.LoginFailed;
                            }
                        }
                        
                        //if the login attempt succeeded, add user info to response and create library session
                        if (loginResult == StatusCode.OK || loginResult == StatusCode.ContentLockTooSoon)
                        {
                            // Both OK and ContentLockTooSoon create a library session; the session
                            // is then found again by UserUID and LibraryKey so its store
                            // notification socket can be attached.
                            sessionRedirect = AppSession.CreateLibrarySession(user);
                            var session = AppSession.LoggedInSessions.FirstOrDefault(x => x.Value.User.UserUID == user.UserUID && x.Value.User.LibraryKey == user.LibraryKey);
                            session.Value.StoreMessageSocket = AppSession.LoggedInSessions[sessionRedirect].CreateSocket("StoreNotificationSocket");

                            //update permissions that may have changed since sessions were kept
                            Presenter.GetLocalUserPermissions(user.Id, session.Value.DefaultPublisher, out var userPermissions);
                            session.Value.UpdatePermissions(userPermissions);

                            result.Login = new LoginLoginR()
                            {
                                Result = App.ToLoginResult(loginResult, user.IsAnonymous),
                                Session = sessionRedirect,
                                Username = user.IsAnonymous ? "Anonymous" : user.Value,
                                LibraryKey = user.LibraryKey,
                                IsContentManipulationAllowed = App.GetIsContentManipulationAllowed(user),
                                UsedToken = string.Join(":", formattedToken),
                                StoreSocketId = session.Value.StoreMessageSocket.SocketId,
                                UserPermissions = userPermissions
                            };
                        }
                        //handle case where the web service is dead
                        else if (loginResult == StatusCode.RemoteComputerError)
                        {
                            // RemoteComputerError becomes ServerProblem with no session created,
                            // so sessionRedirect stays Guid.Empty.
                            result.Login = new LoginLoginR()
                            {
                                Result = LoginResult.ServerProblem,
                                Session = sessionRedirect,
                                Username = user.Value,
                                LibraryKey = user.LibraryKey,
                                IsContentManipulationAllowed = false,
                                UsedToken = string.Join(":", formattedToken),
                            };
                        }
                        //handle case where the saved login failed (may be out of token or simply doesn't exist)
                        else
                        {
                            // Every other status, including the default LoginFailed, is reported
                            // as Failed.
                            result.Login = new LoginLoginR()
                            {
                                Result = LoginResult.Failed,
                                Session = sessionRedirect,
                                Username = user.Value,
                                LibraryKey = user.LibraryKey,
                                IsContentManipulationAllowed = false,
                                UsedToken = string.Join(":", formattedToken)
                            };
                        }
                    }
                    catch (Exception ex)
                    {
                        Service.Log.Error(ex.ToString());
                    }
                }

                //build downloads responses, add to pool
                if (sessionRedirect != Guid.Empty)
                {
                    //look for downloads and collect them if any
                    foreach (var download in AppSession.LoggedInSessions[sessionRedirect].ActiveDownloads)
                    {
                        // One socket is created per active download, and its id is returned to the
                        // client as DownloadId. The background task reports the first item of the
                        // download's tuple every 750 ms while the key remains, then disconnects.
                        var socket = AppSession.LoggedInSessions[sessionRedirect].CreateSocket("DownloadUpdate");

                        // StartNew with an async lambda returns a Task<Task>; the outer task
                        // completes at the first await, while polling continues after Initialize
                        // has returned.
                        _ = Task.Factory.StartNew(async () =>
                        {
                            var progress = socket.GetProgress();
                            // TryGetValue guards against the download being removed between the
                            // loop check and the read.
                            while (AppSession.LoggedInSessions[sessionRedirect].ActiveDownloads.ContainsKey(download.Key))
                            {
                                await Task.Delay(750);
                                if (AppSession.LoggedInSessions[sessionRedirect].ActiveDownloads.TryGetValue(download.Key, out var activeDownload))
                                {
                                    progress.Report(activeDownload.Item1);
                                }
                            }

                            socket.Disconnect();
                        }); //since no where else awaits this task but needs to start, put it here

                        downloads.Add(new LibraryDownloadVersionR() { VersionId = download.Key, DownloadId = socket.SocketId });
                    }
                }

                var opens = new List<LibraryOpenVersionR>();

                //open versions if the session was created or existed before
                if (AppSession.LoggedInSessions.ContainsKey(sessionRedirect))
                {
                    // Each valid opened version is returned with AccessDenied, an empty DownloadId
                    // and no CheckAccessId, except one matching the launch link's title; an id
                    // whose lookup throws is logged and skipped.
                    foreach (var id in Presenter.GetValidOpenedVersions().ToList())
                    {
                        try
                        {
                            if (config.VersionInfo[id].TitleRef == titleRefInProperFormat) continue;
                            opens.Add(new LibraryOpenVersionR() {VersionId = id, Result = AccessResult.AccessDenied, DownloadId = "", CheckAccessId = null});
                        }
                        catch (Exception ex)
                        {
                            Service.Log.Error("Could not reopen version. ", ex);
                        }
                    }
                }

                //system migration checking
                var migrations = new List<ExecuteMigrationR>();

                // Migrations are checked only for a user whose session exists.
                if (AppSession.LoggedInSessions.ContainsKey(sessionRedirect))
                {
                    var migrationPresenter = new MigrationPresenter(SyncManager, config);

                    var session = AppSession.LoggedInSessions[sessionRedirect];

                    // For each pending migration set, the from and to books are looked up in the
                    // shared BookPool with a configuration for the session's user.
                    foreach (var migrationSet in session.CurrentMigrations.Values)
                    {
                        var oldVersion = ReaderApplication.Current.BookPool.GetBook(migrationSet.VersionIds[MigratingBook.FromBook],
                            ReaderApplication.Current.CommonFactory.CreateConfiguration(session.User));
                        var newVersion = ReaderApplication.Current.BookPool.GetBook(migrationSet.VersionIds[MigratingBook.ToBook],
                            ReaderApplication.Current.CommonFactory.CreateConfiguration(session.User));

                        // If either book is gone, the migration is dropped and both versions are
                        // removed from the pool.
                        if (oldVersion == null || newVersion == null)
                        {
                            session.CurrentMigrations.Remove(migrationSet.VersionIds[MigratingBook.ToBook]);
                            ReaderApplication.Current.BookPool.RemoveBook(migrationSet.VersionIds[MigratingBook.ToBook], config, true);
                            ReaderApplication.Current.BookPool.RemoveBook(migrationSet.VersionIds[MigratingBook.FromBook], config, true);
                            continue; //migration was resolved for this book (versions no longer exist!)
                        }

                        migrationPresenter.SetMigration(migrationSet, oldVersion, newVersion);

                        //we can attempt an uninterrupted migration, we only add the migration data and halt if we need to
                        if (migrationPresenter.GetFirstConflict() == null)
                        {
                            // A migration with no conflict is finished and saved here and is not
                            // reported to the client.
                            migrationPresenter.FinishAndSaveProgress();
                        }
                        else
                        {
                            // A conflicting migration is returned with its first conflict plus
                            // both books' stylesheets and JavaScript; the as cast yields null if
                            // ToMigrationSet returns another type.
                            migrations.Add(new ExecuteMigrationR
                            {
                                AutomaticallyResolved = false,
                                FirstConflict = migrationPresenter.GetFirstConflict(),
                                FromStyle = migrationPresenter.GetStylesheet(MigratingBook.FromBook),
                                ToStyle = migrationPresenter.GetStylesheet(MigratingBook.ToBook),
                                FromJavascript = migrationPresenter.GetJavascript(MigratingBook.FromBook),
                                ToJavascript = migrationPresenter.GetJavascript(MigratingBook.ToBook),
                                MigrationSet = migrationSet.ToMigrationSet(session.User.Id) as RALROZA.Model.sqlitenet.Configuration.MigrationSet
                            });
                        }
                    }
                }
                
                // Login is null when the login block threw.
                responseLibraries.Add(new LibraryR()
                {
                    CurrentMigrations = migrations, 
                    Login = result.Login,
                    OpenVersions = opens, 
                    RunningDownloads = downloads 
                });
            }

            //construct response body
            response.AppBrandKey = App.AppBranding.BrandKey;
            // Settings refers to the same object as AppSession.AppSettings, so the assignments
            // below also change the shared settings.
            response.Libraries = responseLibraries;
            response.Settings = AppSession.AppSettings;
            response.Settings.Build = App.AppBranding.BuildNumber;
            response.Settings.Version = App.AppBranding.FormattedAppVersion;
            response.Settings.CanAddLibraries = App.AppBranding.CanAddLibraries;
            // CanDragAndDropLibraries is only ever set to true here; otherwise it keeps the value
            // already in the settings.
            if (App.GetIsLibraryDragAndDropAllowed(AuthorizedSession?.User))
            {
                response.Settings.CanDragAndDropLibraries = true;
            }
            response.Settings.AppCanOverrideUrls = App.AppBranding.AppCanOverrideUrls;
            response.Settings.CurrentLinkingUrlOverride = ReaderApplication.Current.GetLinkingOverrideUrl();
            response.Settings.CurrentServerUrlOverride = ReaderApplication.Current.GetServerOverrideUrl();
            response.CurrentConfig = ReaderApplication.Current.BuildConfiguration;
            response.OriginalConfig = ReaderApplication.Current.OriginalBuildConfiguration;

            //set fullscreen state
            switch (App.Platform)
            {
                // Fullscreen is applied from settings only on Windows.
                case Platform.Windows:
                    App.PlatformFactory.CreateNativeOptionsHandler().ToggleFullScreen(AppSession.AppSettings.FullScreenOpen);
                    break;
            }

            return request.Response(response);
        }

        /// <summary>
        /// Closes the application through the platform shutdown handler, passing the client's
        /// redirect url.
        /// </summary>
        [ViewRoute("application/shutdown", AuthorizationLevel.None)]
        public Response Shutdown(Request<ApplicationShutdown> request)
        {
            var data = request.Data;

            //force dispose downloading books
            if (App.Platform != Platform.IOS)
            {
                // Except on iOS, books are force-disposed for every logged-in session to release
                // their write locks before shutdown.
                foreach (var session in AppSession.LoggedInSessions)
                {
                    var sessionConfig = App.CommonFactory.CreateConfiguration(session.Value.User);
                    //now force dispose the books to release their writelock
                    ReaderApplication.Current.BookPool.ForceDispose(sessionConfig);
                }
            }

            // When the platform returns no handler nothing is executed, and an Empty response is
            // still returned.
            var shD = ReaderApplication.Current.PlatformFactory.CreateShutdownHandler(data.RedirectUrl);
            if (shD != null) shD.ExecuteShutdown();

            return request.Response(new Empty());
        }

        /// <summary>
        /// Returns availability and whether an update is required, using the same check as the
        /// startup route but without the download path.
        /// </summary>
        [ViewRoute("application/updateCheck", AuthorizationLevel.None)]
        public Response UpdateCheck(Request<UpdateCheck> request)
        {
            var updateCheckResponse = new UpdateCheckR();
            var data = request.Data;
            var updateManager = new UpdateManager(App.AppBranding.ShortAppVersion, App.AppBranding.BrandKey, App.Platform, App.BuildConfiguration, App.AppBranding.VersionningSiteUrl);
            var check = updateManager.CheckVersion(App.Reachability.InternetConnectionStatus());
            updateCheckResponse.IsAvailable = check.Item1;
            updateCheckResponse.IsRequired = check.Item2;

            return request.Response(updateCheckResponse);
        }

        [ViewRoute("application/logInfo", AuthorizationLevel.None)]
        public Response LogInfo(Request<LogInfo> request)
        {
            var response = new LogInfoR();

            var data = request.Data;

            // Empty or whitespace text, or an undefined LogType value, is logged and returned as
            // an error response instead of being forwarded.
            if (string.IsNullOrWhiteSpace(data.Info) || !Enum.IsDefined(typeof(LogType), data.Type))
            {
                var ex = new Exception("Message could not be logged. It is either empty, null, or the type is undefined.");
                Service.Log.Error(ex);
                return request.ErrorResponse(ex);
            }

            // Each level goes to the matching logger method; ERROR messages get a prefix marking
            // them as reported by the front end.
            switch (data.Type)
            {
                case LogType.DEBUG:
                    Service.Log.Debug(data.Info);
                    break;
                case LogType.ERROR:
                    Service.Log.Error("An error has been reported by the frontend: " + data.Info);
                    break;
                case LogType.FATAL:
                    Service.Log.Fatal(data.Info);
                    break;
                case LogType.INFO:
                    Service.Log.Info(data.Info);
                    break;
                case LogType.WARN:
                    Service.Log.Warn(data.Info);
                    break;
                // After the IsDefined check, only a defined LogType with no case of its own
                // reaches here, and it is dropped.
                default:
                    break;
            }

            return request.Response(response);
        }

        /// <summary>
        /// Uploads Log.log using the first logged-in session's id and default publisher, then
        /// reinitializes the logger whether or not the upload worked.
        /// </summary>
        [ViewRoute("application/sendAppLogs", AuthorizationLevel.None)]
        public Response SendAppLogs(Request<AppSendLogs> request)
        {
            var response = new AppSendLogsR();
            var data = request.Data;
            Exception sendlogsError = null;
            try
            {
                // Uploading needs at least one logged-in session to supply a session id.
                if (!AppSession.LoggedInSessions.Any())
                {
                    throw new ArgumentException("No logged in sessions with which to send logs were found!");
                }

                // Both NotReachable and Invalid network states count as offline here.
                if (App.Reachability.InternetConnectionStatus() == NetworkStatus.NotReachable || App.Reachability.InternetConnectionStatus() == NetworkStatus.Invalid)
                {
                    throw new Exception("Could not send logs. Server returned non-successful response. It was: " + Enum.GetName(typeof(Status), Status.Error));
                }

                // The SyncManager shared by this handler is switched to the first session's id
                // before the upload.
                SyncManager.Session = Guid.Parse(AppSession.LoggedInSessions.First().Value.User.SessionUID);
                var publisherRef = AppSession.LoggedInSessions.First().Value.DefaultPublisher;
                var status =  SyncManager.PutLogs(Path.Combine(App.AppBranding.LogPath, "Log.log"), App.BuildConfiguration, data.Comments, publisherRef, false);
                
                // Any status other than OK becomes an exception, which is returned to the client
                // as an error response below.
                if (status != StatusCode.OK)
                {
                    throw new Exception("Could not send logs. Server returned non-successful response. It was: " + status.ToString());
                }
            }
            catch (Exception ex) //this is for safety, not the proper course of action the first time.
            {
                sendlogsError = ex;
            }
            finally //set as default now as a just in case
            {
                // Placeholders: {0} a 160-dash rule, {1} a newline, {2} the short app version, {3}
                // a fixed app name, {4} the device description, {5} the process start time in UTC,
                // "u" format.
                string generateLogMsg = "{0}{1}proLibro logging started at {5} UTC, {2} ({3}), running on {4}{1}{0}{1}";
                generateLogMsg = String.Format(generateLogMsg, new String('-', 160), Environment.NewLine, App.AppBranding.ShortAppVersion, "proLibro", App.AppBranding.DeviceDescription,
                    Process.GetCurrentProcess().StartTime.ToUniversalTime().ToString("u"));
                ((Log4NetManager)Log4NetManager.Instance).Init("ReaderLogger", Path.Combine(App.AppBranding.LogPath, "Log.log"), 10, App.BuildConfiguration, generateLogMsg, Platform.Windows);
                // Service.Log is pointed at the reinitialized instance so the following error and
                // later messages go to the fresh log.
                Service.Log = Log4NetManager.Instance;
            }
            // The error is logged only after the logger reset, so it lands in the new log file.
            if (sendlogsError != null)
            {
                Service.Log.Error("There was an error sending the logs.", sendlogsError);
                return request.ErrorResponse(sendlogsError);
            }

            return request.Response(response);
        }

        /// <summary>
        /// Refreshes each installed library configuration by BrandKey and returns the results. The
        /// internationalization and about-info lists are always returned empty, and UserConfigs is
        /// the same list as InstalledConfigs.
        /// </summary>
        [ViewRoute("application/getLibraryConfigs", AuthorizationLevel.None)]
        public Response GetLibraryConfigs(Request<GetLibraryConfigs> request)
        {
            var response = new GetLibraryConfigsR();
            var data = request.Data;
            // ToList takes a copy, so the loop walks a fixed list even if AddOrUpdate changes the
            // installed set.
            var libraryConfigs = App.InstalledLibraryConfigurations.ToList();

            var installedConfigs = new List<ILibraryConfig>();
            var installedInternationalizaitons = new List<ILibraryInternationalization>();
            var installedAboutInfo = new List<IAboutInfo>();

            //For each brandkey, dispatch things appropriately.
            foreach (var config in libraryConfigs)
            {
                ILibraryConfig c;
                
                // The refreshed configuration comes back through the out parameter and is added to
                // the response.
                AppPresenter.AddOrUpdateLibraryConfiguration(config.BrandKey, out c);

                installedConfigs.Add(c);
            }

            response.InstalledConfigs = installedConfigs;
            response.InstalledInternationalizations = installedInternationalizaitons;
            response.InstalledAboutInfos = installedAboutInfo;
            response.UserConfigs = response.InstalledConfigs;

            return request.Response(response);
        }

        [ViewRoute("application/addLibraryConfig", AuthorizationLevel.None)]
        public Response AddLibraryConfig(Request<AddLibraryConfig> request)
        {
            // Adds or updates one library by BrandKey; being offline throws instead of returning
            // an error response.
            var response = new AddLibraryConfigR();
            var data = request.Data;

            if (App.Reachability.InternetConnectionStatus() == NetworkStatus.NotReachable)
            {
                throw new Exception("Unable to reach server to add library configration.");
            }

            ILibraryConfig cfg;
            AppPresenter.AddOrUpdateLibraryConfiguration(data.BrandKey, out cfg);
            // Ordering is updated after the add, and branding is rebuilt afterwards so it includes
            // the new library.
            AppPresenter.UpdateLibraryOrderingOnLibraryAdd();

            var config = App.CommonFactory.CreateConfiguration(AuthorizedSession?.User);
            App.InitializeBranding(config);
            response.Config = cfg;

            return request.Response(response);
        }

        [ViewRoute("application/deleteLibraryConfig", AuthorizationLevel.None)]
        public Response DeleteLibraryConfig(Request<DeleteLibraryConfig> request)
        {
            var response = new DeleteLibraryConfigR();
            var data = request.Data;

            // The BrandKey match ignores case; an unknown key returns an error response before
            // anything is deleted.
            var found = App.InstalledLibraryConfigurations.FirstOrDefault(x => x.BrandKey.ToLower() == data.BrandKey.ToLower());

            if (found == null)
            {
                Service.Log.Error("There was an error getting the library... It doesn't exist.");
                return request.ErrorResponse(new Exception("Library not found!"));
            }

            // The delete uses the key as sent by the client, while found (matched without regard
            // to case) supplies the TableId removed from settings.
            AppPresenter.DeleteLibraryConfiguration(data.BrandKey);
            App.InitializeBranding(App.CommonFactory.CreateConfiguration(AuthorizedSession?.User));

            // The user library entry is removed from settings and then saved, so the change
            // persists.
            AppSession.AppSettings.RemoveUserLibrary(found.TableId);
            AppSession.SaveSettings(AppSession.AppSettings);
            return request.Response(response);
        }

        [ViewRoute("application/swapLibraryOrdering", AuthorizationLevel.None)]
        public Response SaveLibraryOrdering(Request<SwapLibraryRequest> request)
        {
            var key1 = request.Data.Key1;
            var key2 = request.Data.Key2;
            var pos1 = request.Data.Pos1;
            var pos2 = request.Data.Pos2;

            // The two keys and their new positions are passed through without checks here.
            AppPresenter.UpdateLibraryPosition(key1, key2, pos1, pos2);

            return request.Response(new SwapLibraryRequestR());
        }

        [ViewRoute("application/getInternetConnectionStatus", AuthorizationLevel.None)]
        public Response GetInternetConnectionStatus(Request<GetInternetConnectionStatus> request)
        {
            var response = new GetInternetConnectionStatusR();

            // Only NotReachable counts as offline; every other status, including Invalid, reports
            // Online true.
            if (App.Reachability.InternetConnectionStatus() == NetworkStatus.NotReachable)
            {
                response.Online = false;
            }
            else
            {
                response.Online = true;
            }

            return request.Response(response);
        }

        [ViewRoute("application/getPasswordFromLicenseKey", AuthorizationLevel.None)]
        public Response GetPasswordFromLicenseKey(Request<GetPasswordFromLicenseKey> request)
        {
            var response = new GetPasswordFromLicenseKeyR();

            // Redeems the license key through the concrete SyncManager and returns its pass phrase
            // and status, which the client can use as the offline package password.
            var result = ((RALROZA.Presenters.Default.SyncManager)SyncManager).RedeemOfflinePackage(request.Data.LicenseKey);
            response.Password = result.PassPhrase;
            response.Status = result.Status;

            return request.Response(response);
        }

        [ViewRoute("application/triggerNativeFileSelect", AuthorizationLevel.None)]
        public Response TriggerNativeFileSelect(Request<TriggerNativeFileSelect> request)
        {
            var resp = new TriggerNativeFileSelectR();
            var req = request.Data;
            try
            {
                // A selector failure is logged and returned as an error response; whatever path
                // the selector returns is passed back unchanged.
                resp.SelectedFilePath = App.PlatformFactory.TriggerNativeFileSelector(req.Title, req.DefaultExtension, req.Filter);
            }
            catch (Exception ex)
            {
                Service.Log.Error("Could not trigger file selector. Please input manually.", ex);
                return request.ErrorResponse(ex);
            }
            return request.Response(resp);
        }
    }
}
