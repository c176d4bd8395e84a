/*
 * Serves the library routes of a reader session. Each method tagged with ViewRoute takes a typed
 * request and answers through request.Response, ErrorResponse or StatusResponse. Initialize must
 * run first, because it builds the configuration, sync manager and presenters that every route and
 * background task here then shares. Long work runs in tasks started with Task.Run: downloads,
 * opening a book, user-content sync, searches and the polling loops. Those tasks report over
 * sockets created on AuthorizedSession, and the socket ids go back to the client so it can listen.
 * Session dictionaries keyed by version id (ActiveDownloads, AccessSockets, ProfessorSockets,
 * ActiveMultiSearches) tie tasks to versions, and routes and tasks add, cancel and remove their
 * entries to coordinate.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection.Metadata;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Common;
using Common.Announcement;
using Common.Utility;
using Communication;
using Interfaces.Views;
using Microsoft.VisualBasic;
using Newtonsoft.Json.Linq;
using Presenter;
using RALROZA;
using RALROZA.Common;
using RALROZA.Communication;
using RALROZA.Controllers.DTO;
using RALROZA.Controllers.DTO.Announcement;
using RALROZA.Controllers.DTO.Library;
using RALROZA.Controllers.Interfaces;
using RALROZA.Controllers.Requests;
using RALROZA.Controllers.Routing;
using RALROZA.Interfaces;
using RALROZA.Model;
using RALROZA.Model.Interfaces.Configuration;
using RALROZA.Model.sqlitenet.Configuration;
using RALROZA.Presenters.Default;
using RALROZA.Utility.Enums;
using Utility;
using TitleInfoRequest = RALROZA.Controllers.DTO.Library.TitleInfoRequest;

namespace RALROZA.Controllers.ViewHandlers
{
    using Interfaces = RALROZA.Interfaces;

    /// <summary>
    /// A class <c>LibraryHandler</c> handles all requests made to "library" route.
    /// </summary>
    public class LibraryHandler : RouteHandler
    {
        /// <summary>
        /// Created once in Initialize and shared by all routes of this handler and by the tasks
        /// those routes start. Every route reads them without checking, so Initialize must have
        /// run. PurchaseManager is the only one the routes test for null, answering BadRequest when
        /// it is missing.
        /// </summary>
        LibraryPresenter Presenter;
        LicensePresenter LicensePresenter;
        CommunityPresenter CommunityPresenter;
        AnnouncementPresenter AnnouncementPresenter;
        IConfiguration Configuration;
        INativePurchaseHandler PurchaseManager;
        
        /// <summary>
        /// Sync manager built in Initialize and handed to the library, license, purchase and
        /// announcement presenters, so their server traffic goes through one instance. The
        /// access-check and upload polling loops build their own sync manager on each pass instead
        /// of using this one.
        /// </summary>
        ISyncManager sync;
        
        public override void Initialize(IRequest request)
        {
            base.Initialize(request);

            // The configuration is bound to the session user, so every presenter built below reads
            // and writes that user's library records.
            Configuration = ReaderApplication.Current.CommonFactory.CreateConfiguration(AuthorizedSession.User);
            // The first argument is true only on the web reader platform. SessionUID must be a
            // GUID string, otherwise Guid.Parse throws FormatException and the handler is left
            // without presenters.
            sync = App.CommonFactory.CreateSyncManager((ReaderApplication.Current.Platform == Platform.WebReader), (Guid.Parse(AuthorizedSession.User.SessionUID)));
            
            // The library presenter gets a file manager rooted at the session's library path;
            // download, delete and user-content paths later in this file are all built from the
            // same LibraryPath.
            this.Presenter = new LibraryPresenter(Configuration, sync, App.PlatformFactory.CreateFileManager(AuthorizedSession.LibraryPath), Interfaces.Service.Log);
            LicensePresenter = new LicensePresenter(sync, Configuration);
            
            // The live store URL is kept only when the build configuration is Live; every other
            // build target switches to the test store URL.
            string purchaseManagerUrl = ActiveBrand.StripeStoreUrl;
            if (ReaderApplication.Current.BuildConfiguration != SettingsTarget.Live)
            {
                purchaseManagerUrl = ActiveBrand.StripeStoreUrlTest;
            }
            
            
            // The purchase presenter and the purchase handler both get the fixed language "en",
            // the brand's product id prefix and the shared sync manager. The handler also receives
            // the default publisher, the market and the session's store message socket.
            PurchaseManager = App.PlatformFactory.CreateNativePurchaseHandler(
                new PurchasePresenter(Configuration, sync, ActiveBrand.ProductIdPrefix, "en", Interfaces.Service.Log), 
                AuthorizedSession.DefaultPublisher, 
                "en", 
                purchaseManagerUrl, 
                App.AppBranding.Market, 
                AuthorizedSession.StoreMessageSocket, 
                sync
                );
            CommunityPresenter = new CommunityPresenter();
            // The announcement presenter's SaveLock is taken both in UpdateLibrary and in the
            // announcement polling task, so their downloads of new announcements never run at the
            // same time.
            AnnouncementPresenter = new(Configuration, sync);
        }
        
        [ViewRoute("library/update", AuthorizationLevel.Public, AuthorizationLevel.Public)]
        public Response UpdateLibrary(Request<LibraryUpdate> request)
        {
            LibraryUpdateR r = new LibraryUpdateR();
            LibraryUpdate data = request.Data;
            
            // Stays EmptyCode when no refresh runs; Presenter.UpdateLibrary writes it through its
            // out parameter when it does.
            StatusCode statusCode = StatusCode.EmptyCode;
            // The server is contacted only when the client asks for a full refresh and the
            // reachability status ranks above NotReachable in the enum's order. In every other
            // case the response is built only from what is stored locally.
            if (data.FullRefresh && App.Reachability.InternetConnectionStatus() > NetworkStatus.NotReachable)
            {
                // Only the presence of a token is logged, never its value.
                if (!String.IsNullOrWhiteSpace(data.Token))
                {
                    Interfaces.Service.Log.Info("Submitting token.");
                }
                // The last argument is true on every platform but the web reader. Activities are
                // uploaded only after the library update has finished, and only on this refresh
                // path.
                Presenter.UpdateLibrary(AuthorizedSession.DefaultPublisher, "en", data.Token, out statusCode, AuthorizedSession.User, ReaderApplication.Current.Platform != Platform.WebReader);
                LicensePresenter.UploadActivities();
            }
            // Read after any refresh, so the cells and uploaded titles reflect what the update
            // just stored.
            r.LibraryCells = Presenter.GetLibraryCells();
            r.UserUploadedTitles = Presenter.GetUserUploadedTitles();
            // A polling socket is opened only while some upload is in a state other than Completed
            // or PendingUpdate. With none in progress, or an empty list, the client gets null and
            // has nothing to listen to.
            if (r.UserUploadedTitles.Any(x=> x.UploadState != EnumUserUploadedTitleState.Completed && x.UploadState != EnumUserUploadedTitleState.PendingUpdate))
            {
                r.UserUploadedTitlesSocket = this.CreateUserTitleUploadSocket();
            }
            else
            {
                r.UserUploadedTitlesSocket = null;
            }
            r.UserPaidSubscriptionPlan = Presenter.GetUserSubscriptionPlan();
            // A null result from DownloadNewAnnouncements counts as zero new announcements.
            lock (AnnouncementPresenter.SaveLock)
                r.NewAnnouncementCount = AnnouncementPresenter.DownloadNewAnnouncements(sync, AuthorizedSession.DefaultPublisher)?.Count() ?? 0;

            // Returns the session's existing announcement socket id when one is already open, so
            // repeated updates share a single poller.
            r.AnnouncementSocket = CreateAnnouncementSocket();

            return request.Response(r);
        }

        [ViewRoute("library/getUserRef", AuthorizationLevel.Public, AuthorizationLevel.Public)]
        public Response GetUserRef(Request<Empty> request)
        {
            GetUserRefR r = new GetUserRefR();
            Empty data = request.Data;

            // Guid.Parse throws FormatException if UserUID is not a GUID string; the request body
            // is never read.
            r.UserRef = Guid.Parse(AuthorizedSession.User.UserUID);
            
            return request.Response(r);
        }

        [ViewRoute("library/downloadVersion", AuthorizationLevel.User, AuthorizationLevel.LibraryLegacy)]
        public Response DownloadVersion(Request<LibraryDownloadVersion> request)
        {
            Interfaces.Service.Log.Info("Entered download route");

            LibraryDownloadVersion data = request.Data;
            // The second and third flags here are false and true; OpenVersion passes them the
            // other way round. For OK or NoMoreLicencesUsable no transfer starts at all: the
            // version is only marked as locally downloaded and the client gets OK.
            AccessResult result = Presenter.CanAccessVersion(data.VersionId, false, true,
                App.Reachability.InternetConnectionStatus(),
                App.AppBranding.StorageFolder);

            if (result == AccessResult.OK || result == AccessResult.NoMoreLicencesUsable)
            {
                Presenter.SetLocalDownloaded(data.VersionId);
                return request.StatusResponse<LibraryDownloadVersionR>(Status.OK);
            }

            // An offline client is refused before any socket, operation record or task is created.
            if (App.Reachability.InternetConnectionStatus() == NetworkStatus.NotReachable)
            {
                return request.StatusResponse<LibraryDownloadVersionR>(Status.NoConnection);
            }

            Interfaces.Service.Log.Info("Checked connection status");

            // Only one job per version can be listed. A second request while the first is listed
            // gets InvalidOperation instead of starting a parallel transfer.
            if (AuthorizedSession.ActiveDownloads.ContainsKey(data.VersionId))
            {
                Interfaces.Service.Log.Error("The requested version is already an active download.");
                return request.StatusResponse<LibraryDownloadVersionR>(Status.InvalidOperation);
            }

            Interfaces.Service.Log.Info("Checked active downloads");

            Interfaces.Service.Log.Info("Checked book downloaded");
            // Progress and errors for this download go out on this socket. Its id is returned as
            // DownloadId, so the client can follow the task started below.
            Socket socket = AuthorizedSession.CreateSocket("DownloadUpdate");
            // The title and version references are logged as a Download operation before the
            // transfer starts, whichever of the two branches runs.
            var versionInfo = Configuration.VersionInfo[data.VersionId];
            var jsonOp = new JObject();
            jsonOp.Add("titleRef", versionInfo.TitleRef.ToString());
            jsonOp.Add("versionRef", versionInfo.VersionRef.ToString());
            Presenter.PutOperation(Operation.Download, jsonOp);
            
            // An update moves the stored version toward a target version. A version that is not an
            // update is downloaded in full in the else branch.
            if (Presenter.IsUpdate(data.VersionId))
            {
                // The stored partial state is reused with IsPaused cleared. PauseDownload and
                // DeleteVersion later set flags on this same object, reaching it through
                // ActiveDownloads.
                IDownloadStateInfoLocal downloadInfo = Presenter.GetPartialDownload(data.VersionId);
                downloadInfo.IsPaused = false;
                // Task.Run starts the work before TryAdd stores it. The key is the version id held
                // in downloadInfo, which is what the one-job-per-version check above looks up.
                AuthorizedSession.ActiveDownloads.TryAdd(downloadInfo.VersionId, new(downloadInfo, Task.Run(async () =>
                {
                    IVersionInfoLocal vInfo = Presenter.GetTargetVersion(data.VersionId);
                    IProgress<object> progress = socket.GetProgress();
                    // FromVersion records the reference of the target version returned by
                    // GetTargetVersion before the update starts.
                    downloadInfo.FromVersion = vInfo.VersionRef.ToString();
                    StatusCode returnStatusCode = Presenter.StartUpdate(downloadInfo, data.VersionId, vInfo.Id, socket.GetProgress(), socket,
                            Presenter.GetDownloadPath(AuthorizedSession.LibraryPath, data.VersionId));

                    // When the update reports a missing record, it falls back to a full download
                    // of the same version into the same path. Any other status goes straight to
                    // PostDownloadSteps.
                    if (returnStatusCode == StatusCode.DownloadFailedMissingRecord)
                    {
                        returnStatusCode = await Presenter.DownloadDangerous(downloadInfo, Presenter.GetDownloadPath(AuthorizedSession.LibraryPath, data.VersionId), progress, socket, Configuration.VersionInfo[data.VersionId].VersionRef);
                    }
                    // PostDownloadSteps finishes or fails the job, reports the final state,
                    // disconnects the socket and removes the ActiveDownloads entry.
                    await PostDownloadSteps(returnStatusCode, downloadInfo, socket.GetProgress(), socket);
                })));
            }
            else
            {
                IDownloadStateInfoLocal downloadInfo = Presenter.GetPartialDownload(data.VersionId);
                Interfaces.Service.Log.Info("Got Partial download");
                downloadInfo.IsPaused = false;
                AuthorizedSession.ActiveDownloads.TryAdd(downloadInfo.VersionId, new(downloadInfo, Task.Run(async () =>
                {
                    Interfaces.Service.Log.Info("Download thread launched");
                    IProgress<object> progress = socket.GetProgress();
                    // The full download writes into the path derived from the library path and
                    // version id. Its status decides which branch of PostDownloadSteps runs.
                    StatusCode returnStatusCode = await Presenter.DownloadDangerous(downloadInfo, Presenter.GetDownloadPath(AuthorizedSession.LibraryPath, data.VersionId), progress, socket, Configuration.VersionInfo[data.VersionId].VersionRef);
                    await PostDownloadSteps(returnStatusCode, downloadInfo, progress, socket);
                })));
            }

            // Returned at once, while the task keeps running. The client listens on DownloadId for
            // progress and the final state.
            return request.Response(new LibraryDownloadVersionR() { VersionId = data.VersionId, DownloadId = socket.SocketId });
        }
        
        [ViewRoute("library/pauseDownload", AuthorizationLevel.User, AuthorizationLevel.LibraryLegacy)]
        public Response PauseDownload(Request<LibraryPauseDownload> request)
        {
            LibraryPauseDownloadR r = new LibraryPauseDownloadR();

            LibraryPauseDownload data = request.Data;
            
            // Pausing only sets IsPaused on the state object shared with the running task and
            // returns that state. For a version with no listed job, the response carries no State
            // and nothing changes.
            if (AuthorizedSession.ActiveDownloads.ContainsKey(data.VersionId))
            {
                AuthorizedSession.ActiveDownloads[data.VersionId].Item1.IsPaused = true;
                r.State = AuthorizedSession.ActiveDownloads[data.VersionId].Item1;
            }

            return request.Response(r);
        }
        
        [ViewRoute("library/deleteVersion", AuthorizationLevel.User, AuthorizationLevel.LibraryLegacy)]
        public Response DeleteVersion(Request<LibraryDeleteVersion> request)
        {
            LibraryDeleteVersionR r = new LibraryDeleteVersionR();
            LibraryDeleteVersion data = request.Data;
            Interfaces.Service.Log.InfoFormat(
                "Deleting book version {0} ({1}) from the system. Action executed by user {2}. Pausing any existing downloads.",
                data.VersionId, Configuration.VersionInfo[data.VersionId].VersionRef, AuthorizedSession.User.UserUID);
            StatusCode deletionStatus = StatusCode.EmptyCode;
            // Loops until the version has no ActiveDownloads entry, marking the job paused and
            // Cancelled on every pass. The entry disappears only when the job's own cleanup calls
            // RemoveActiveDownload, so this request holds its thread until then. The session is
            // reached here through AppSession.LoggedInSessions with request.Session.
            while (AppSession.LoggedInSessions[request.Session].ActiveDownloads.ContainsKey(data.VersionId))
            {
                Tuple<IDownloadStateInfoLocal, Task> tuple;
                AppSession.LoggedInSessions[request.Session].ActiveDownloads.TryGetValue(data.VersionId, out tuple);
                // TryGetValue can miss if the task removed its entry between the check and the
                // read; the loop then ends on its next test.
                if (tuple != null)
                {
                    tuple.Item1.IsPaused = true;
                    tuple.Item1.DownloadType = Utility.Enums.DownloadType.Cancelled;
                }
            }
            // Order: the job is stopped first, then the book leaves the pool, then
            // Presenter.Delete removes the version. Only Success gives OK; any other status is
            // logged and answered with InvalidOperation.
            ReaderApplication.Current.BookPool.RemoveBook(data.VersionId, Configuration, true);
            Presenter.Delete(data.VersionId, out deletionStatus);
            if (deletionStatus == StatusCode.Success)
            {
                r.Result = Status.OK;
                Interfaces.Service.Log.InfoFormat("Version {0} ({1}) has been deleted from the system. Action executed by user {2}.", data.VersionId, Configuration.VersionInfo[data.VersionId].VersionRef, AuthorizedSession.User.UserUID);
                return request.Response(r);   
            }

            Interfaces.Service.Log.ErrorFormat("Deletion for version {0} ({1}) has failed. Result was {3}. Action executed by user {2}.", data.VersionId, Configuration.VersionInfo[data.VersionId].VersionRef, AuthorizedSession.User.UserUID, deletionStatus);
            return request.StatusResponse<LibraryDeleteVersionR>(Status.InvalidOperation);
        }

        [ViewRoute("library/deleteUserContent", AuthorizationLevel.User, AuthorizationLevel.LibraryLegacy)]
        public Response DeleteUserContent(Request<LibraryDeleteUserContent> request)
        {
            LibraryDeleteUserContent data = request.Data;
            Interfaces.Service.Log.InfoFormat("Deleting user content for version {0} ({1}) from the system. Action executed by user {2}.", data.VersionId, Configuration.VersionInfo[data.VersionId].VersionRef, AuthorizedSession.User.UserUID);
            // The presenter's status is passed back as the response status unchanged, so a failure
            // is reported through StatusResponse rather than as an error response.
            Status status = Presenter.DeleteUserContent(data.VersionId, AuthorizedSession.LibraryPath);
            if (status == Status.OK)
            {
                Interfaces.Service.Log.InfoFormat("User content for version {0} ({1}) has been deleted from the system. Action executed by user {2}.", data.VersionId, Configuration.VersionInfo[data.VersionId].VersionRef, AuthorizedSession.User.UserUID);
            }
            else
            {
                Interfaces.Service.Log.ErrorFormat("User content for version {0} ({1}) failed to delete. Action executed by user {2}. Result was {3}.", data.VersionId, Configuration.VersionInfo[data.VersionId].VersionRef, AuthorizedSession.User.UserUID, status);
            }

            return request.StatusResponse<LibraryDeleteUserContentR>(status);
        }
        
        [ViewRoute("library/getInfoPage", AuthorizationLevel.Public, AuthorizationLevel.Public)]
        public Response GetMoreInfos(Request<LibraryGetInfoPage> request)
        {
            LibraryGetInfoPageR r = new LibraryGetInfoPageR();

            LibraryGetInfoPage data = request.Data;

            // Looks up one resource among the version's info pages. A null resource answers
            // NotFound; otherwise only its Content is returned.
            IAboutListResources resource = Presenter.GetInfoPage(data.VersionId, data.ResourceId);
            if (resource == null)
            {
                return request.ErrorResponse(Status.NotFound, "Page not found");
            }
            r.PageData = resource.Content;

            return request.Response(r);
        }

        [ViewRoute("library/getSplashPage", AuthorizationLevel.Public, AuthorizationLevel.Public)]
        public Response GetSplashPage(Request<LibraryGetSplashPage> request)
        {
            LibraryGetSplashPageR r = new LibraryGetSplashPageR();

            LibraryGetSplashPage data = request.Data;

            // The current reachability status is passed to the presenter along with the version.
            // The tuple's first item fills the landscape page and its second the portrait page.
            Tuple<byte[], byte[]> tuple = Presenter.GetSplashPages(data.VersionId, App.Reachability.InternetConnectionStatus());
            r.SplashPageLandscape = tuple.Item1;
            r.SplashPagePortrait = tuple.Item2;

            return request.Response(r);
        }

        [ViewRoute("library/openVersion", AuthorizationLevel.Public, AuthorizationLevel.Public)]
        public Response OpenVersion(Request<LibraryOpenVersion> request)
        {
            IDownloadStateInfoLocal downloadInfo;
            Interfaces.Service.Log.Info($"Open request for book {request.Data.VersionId}");
            LibraryOpenVersionR r = new LibraryOpenVersionR();

            LibraryOpenVersion data = request.Data;

            Socket socket = null;

            // Access is checked once, up front. The result decides whether the book opens at all,
            // and below whether an Open operation is logged.
            AccessResult result = Presenter.CanAccessVersion(data.VersionId, true, false, 
                App.Reachability.InternetConnectionStatus(), 
                App.AppBranding.StorageFolder);
            // The open counter is read and written back one higher as a SYSTEM config pair. This
            // happens before and regardless of the access result, so a denied open is counted as
            // well.
            var totalCount = App.GetBookOpens();
            Configuration.AddOrUpdateConfigPairValue(ConfigPairType.SYSTEM, -1, (totalCount + 1).ToString());
            
            // nonPoolWork stays true unless the book is already in the pool. In that case the book
            // is not added again, and its access loop is reused or created right here.
            bool nonPoolWork = true;
            // Permissions are fetched for the user and publisher on every open and pushed into the
            // session before the access result is looked at.
            r.UserPermissions = Configuration.GetUserPermissions(AuthorizedSession.User.Id, AuthorizedSession.DefaultPublisher);
            AuthorizedSession.UpdatePermissions(r.UserPermissions);
            // BookLoadedStatus is compared by order: any status from OpenButNotLoaded upward
            // counts as present in the pool.
            if (ReaderApplication.Current.BookPool.IsInBookPool(data.VersionId, Configuration) >= BookLoadedStatus.OpenButNotLoaded)
            {
                r.VersionId = data.VersionId;
                // An access loop is created only when none is listed. CreateAccessLoop stores its
                // entry before returning, so the read on the next line finds it.
                if (!AuthorizedSession.AccessSockets.ContainsKey(data.VersionId))
                {
                    CreateAccessLoop(data.VersionId);
                }
                r.CheckAccessId = AuthorizedSession.AccessSockets[data.VersionId].Item1.SocketId;
                
                // r.Result is set only on this path. For a book opened fresh it is left at its
                // default.
                r.Result = result;
                nonPoolWork = false;
            }

            // There is one professor socket per version in a session. It is created on the first
            // open, kept across reopens and removed by CloseVersion.
            if (!AuthorizedSession.ProfessorSockets.ContainsKey(data.VersionId))
            {
                AuthorizedSession.ProfessorSockets[data.VersionId] = AuthorizedSession.CreateSocket("ProfessorCommsSocket");
            }

            // NoMoreLicencesUsable still opens the book. It differs from OK only in that no Open
            // operation is logged below.
            if (result == AccessResult.OK || result == AccessResult.NoMoreLicencesUsable)
            {
                // The title's license ContentPermissions are cast to
                // SubscriptionContentPermissions flags. The Print and Copy flags become CanPrint
                // and CanCopy.
                SubscriptionContentPermissions lPermissions = (SubscriptionContentPermissions)Configuration.TitleLicenseInfo[Configuration.VersionInfo[data.VersionId].TitleId].ContentPermissions;
                r.Permissions = new ContentPermissions()
                {
                    CanPrint = lPermissions.HasFlag(SubscriptionContentPermissions.Print),
                    CanCopy = lPermissions.HasFlag(SubscriptionContentPermissions.Copy),
                };
                
                Interfaces.Service.Log.InfoFormat("Opening version {0} ({1}, {3}) for viewing into the book pool for user {2}.", Configuration.VersionInfo[data.VersionId].VersionRef, data.VersionId, AuthorizedSession.User.UserUID, Configuration.VersionInfo[data.VersionId].MetaInfo.Title);
                if (nonPoolWork)
                {
                    // If AddBook or CreateAccessLoop throws, the route answers with an error. The
                    // counter, permissions and professor socket set above stay as they are.
                    try
                    {
                        ReaderApplication.Current.BookPool.AddBook(data.VersionId, Configuration);
                        r.CheckAccessId = CreateAccessLoop(data.VersionId);
                        r.VersionId = data.VersionId;
                    }
                    catch (Exception exception)
                    {
                        Interfaces.Service.Log.Error(exception);
                        return request.ErrorResponse(exception);
                    }    
                }

                if (result == AccessResult.OK)
                {
                    var versionInfo = Configuration.VersionInfo[data.VersionId];
                    var jsonOp = new JObject();
                    jsonOp.Add("titleRef", versionInfo.TitleRef.ToString());
                    jsonOp.Add("versionRef", versionInfo.VersionRef.ToString());
                    Presenter.PutOperation(Operation.Open, jsonOp);
                }
                // The last-viewed record is updated for both OK and NoMoreLicencesUsable.
                Configuration.UpdateLastViewed(data.VersionId);

                try
                {
                    // If the stored download state cannot be read, it is deleted and replaced with
                    // a paused placeholder so the open can still go ahead. RowCTR -1 with RowTotal
                    // 1 is the same marker this file sets for Syncing after an offline or failed
                    // sync.
                    downloadInfo = Presenter.GetPartialDownload(data.VersionId);
                }
                catch (Exception e)
                {
                    Interfaces.Service.Log.ErrorFormat("Could not fetch the download state for book open. Attempting dummy replacement... Error was: {0} with stack \n {1}", e.Message, e.StackTrace);
                    
                    Configuration.DeleteDownloadState(data.VersionId);
                    DownloadState dummyLocal = new DownloadState();
                    dummyLocal.DownloadType = DownloadType.Syncing;
                    dummyLocal.RowCTR = -1;
                    dummyLocal.RowTotal = 1;
                    dummyLocal.FromVersion = "0";
                    dummyLocal.IsPaused = true;
                    dummyLocal.LastCoveredRange = 1;
                    dummyLocal.LastTableId = TableRef.NonCanonicalIllustrations;
                    dummyLocal.ServerByteInstructions = new byte[0];
                    dummyLocal.VersionId = data.VersionId;
                    dummyLocal.downloadType = (int)DownloadType.Syncing;
                    downloadInfo = dummyLocal;
                }

                // Whatever state was read, the open runs as a UCSync job and reports on its own
                // DownloadUpdate socket.
                downloadInfo.DownloadType = DownloadType.UCSync;
                socket = AuthorizedSession.CreateSocket("DownloadUpdate");

                // Like a download, this job is keyed by version id in ActiveDownloads. If a job
                // for this version is already listed, TryAdd returns false, but the task that
                // Task.Run started still runs.
                AuthorizedSession.ActiveDownloads.TryAdd(downloadInfo.VersionId, new(downloadInfo, Task.Run(async () =>
                {
                    // Offline, the task waits 2 seconds and then reports the state as Syncing. No
                    // community or user-content sync is attempted.
                    if (App.Reachability.InternetConnectionStatus() == NetworkStatus.NotReachable)
                    {
                        downloadInfo.DownloadType = DownloadType.Syncing;
                        await Task.Delay(2000);
                        socket.GetProgress().Report(downloadInfo);
                    }
                    else
                    {
                        try
                        {
                            // Progress goes from 0 of 100 to 100 of 100 around the community
                            // steps, both stored and reported as LoadingAnnotatedBook. A failure
                            // in any of them is only logged, and the user-content sync still runs.
                            downloadInfo.RowCTR = 0;
                            downloadInfo.RowTotal = 100;
                            downloadInfo.DownloadType = DownloadType.LoadingAnnotatedBook;
                            Configuration.SetLocalDownloadState(downloadInfo, socket.GetProgress(), socket, false);
                            CommunityPresenter.LoadBook(Configuration, sync, ReaderApplication.Current.BookPool.GetBook(downloadInfo.VersionId, Configuration));
                            await CommunityPresenter.DownloadNewSubmissions(downloadInfo, socket.GetProgress(), socket);
                            CommunityPresenter.HandleGlobalNotesForVersion();
                            downloadInfo.RowCTR = 100;
                            downloadInfo.RowTotal = 100;
                            downloadInfo.DownloadType = DownloadType.LoadingAnnotatedBook;
                            Configuration.SetLocalDownloadState(downloadInfo, socket.GetProgress(), socket, false);
                        }
                        catch (Exception e)
                        {
                            Interfaces.Service.Log.ErrorFormat("Could not handle the community sync.", e);
                        }
                        
                        // Run UC Sync
                        Interfaces.Service.Log.Info($"Loading book {downloadInfo.VersionId}");
                        // StartUcSync works on the book returned by AddBook. downloadInfo is
                        // passed by ref, so the presenter may replace the state object that the
                        // cleanup below then uses.
                        Status statusResult = Presenter.StartUcSync(ref downloadInfo, socket.GetProgress(),
                            ReaderApplication.Current.BookPool.AddBook(downloadInfo.VersionId, Configuration), AuthorizedSession.User,
                            socket,
                            App.Reachability.InternetConnectionStatus(),
                            App.AppBranding.StorageFolder
                        );
                        Interfaces.Service.Log.Info($"Completed loading book {downloadInfo.VersionId}");
                        // NetworkError is not sent as an error. It turns the state back to Syncing
                        // with the -1 of 1 marker and is reported as progress. Any other non-OK
                        // status sends an error on the socket.
                        if (statusResult != Status.OK && statusResult != Status.NetworkError)
                        {
                            socket.SendError("Could not sync UC", Status.InvalidOperation);
                        }

                        if (statusResult == Status.NetworkError)
                        {
                            downloadInfo.DownloadType = DownloadType.Syncing;
                            downloadInfo.RowCTR = -1;
                            downloadInfo.RowTotal = 1;
                            socket.GetProgress().Report(downloadInfo);
                        }
                    }

                    // Reached on both the offline and online paths: the version is recorded as
                    // opened, the socket closes and the ActiveDownloads entry is removed.
                    Presenter.AddOpenedVersion(data.VersionId);
                    socket.Disconnect();
                    AuthorizedSession.RemoveActiveDownload(downloadInfo.VersionId);
                })));

                if (socket != null)
                {
                    r.DownloadId = socket.SocketId;
                }

                // ProfessorSockets always holds this version at this point, since it was filled
                // above when missing.
                r.ProfessorSocketId = AuthorizedSession.ProfessorSockets[data.VersionId].SocketId;
                return request.Response(r);
            }
            else
            {
                // Any access result other than OK or NoMoreLicencesUsable ends here with an error
                // response. The professor socket and the counter update have already happened.
                Exception exception = new Exception("The library could not open the book. Likely due to access restraints. AccessResult was " + result.ToString());
                Interfaces.Service.Log.Error(exception);
                return request.ErrorResponse(exception);
            }
        }
    
        [ViewRoute("library/versionAccessCheck", AuthorizationLevel.Public, AuthorizationLevel.Public)]
        public Response VersionAccessCheck(Request<LibraryOpenVersion> request)
        {
            LibraryOpenVersionR r = new LibraryOpenVersionR();

            LibraryOpenVersion data = request.Data;

            
            // Checked first: while a migration for this version is listed in CurrentMigrations,
            // the answer is CurrentlyUpdating with permissions. No license check is made.
            if (Presenter.IsCurrentlyMigrating(new HashSet<int>(AuthorizedSession.CurrentMigrations.Keys.ToList()), data.VersionId))
            {
                SubscriptionContentPermissions lPermissions = (SubscriptionContentPermissions)Configuration.TitleLicenseInfo[Configuration.VersionInfo[data.VersionId].TitleId].ContentPermissions;
                r.Permissions = new ContentPermissions()
                {
                    CanPrint = lPermissions.HasFlag(SubscriptionContentPermissions.Print),
                    CanCopy = lPermissions.HasFlag(SubscriptionContentPermissions.Copy),
                };
                r.VersionId = data.VersionId;
                r.Result = AccessResult.CurrentlyUpdating;
                return request.Response(r);
            }
            // A book already in the pool is answered OK and recorded as opened, without calling
            // CanAccessVersion.
            if (ReaderApplication.Current.BookPool.IsInBookPool(data.VersionId, Configuration) >= BookLoadedStatus.OpenButNotLoaded)
            {
                SubscriptionContentPermissions lPermissions = (SubscriptionContentPermissions)Configuration.TitleLicenseInfo[Configuration.VersionInfo[data.VersionId].TitleId].ContentPermissions;
                r.Permissions = new ContentPermissions()
                {
                    CanPrint = lPermissions.HasFlag(SubscriptionContentPermissions.Print),
                    CanCopy = lPermissions.HasFlag(SubscriptionContentPermissions.Copy),
                };
                
                Presenter.AddOpenedVersion(data.VersionId);
                r.VersionId = data.VersionId;
                r.Result = AccessResult.OK;
                return request.Response(r);
            }

            // Only books that are neither migrating nor pooled reach the license check.
            AccessResult result = Presenter.CanAccessVersion(data.VersionId, true, true, 
                App.Reachability.InternetConnectionStatus(),
                App.AppBranding.StorageFolder);
            if (result == AccessResult.OK || result == AccessResult.NoMoreLicencesUsable)
            {
                SubscriptionContentPermissions lPermissions = (SubscriptionContentPermissions)Configuration.TitleLicenseInfo[Configuration.VersionInfo[data.VersionId].TitleId].ContentPermissions;
                r.Permissions = new ContentPermissions()
                {
                    CanPrint = lPermissions.HasFlag(SubscriptionContentPermissions.Print),
                    CanCopy = lPermissions.HasFlag(SubscriptionContentPermissions.Copy),
                };
                
                // Migrations are offered only for a full OK, and only when the client did not ask
                // to open as is (AssertOpen false). The first executable migration is returned
                // with MigrationAvailable. NoMoreLicencesUsable skips this check and returns that
                // result with permissions.
                if (result == AccessResult.OK && data.AssertOpen == false)
                {
                    var availableMigrations = Presenter.GetAvailableMigrations(data.VersionId);
                    var executableMigrations = Presenter.GetExecutableMigrations(availableMigrations).ToList();
                    if (executableMigrations.Any())
                    {
                        result = AccessResult.MigrationAvailable;
                        r.Migration = executableMigrations.First();
                        r.Result = result;
                        return request.Response(r);
                    }
                }
            }
            else
            {
                // A denied version is removed from the opened versions, which VersionAccessCheck
                // and OpenVersion add to.
                Presenter.RemovedOpenedVersion(data.VersionId);
            }

            r.Result = result;
            return request.Response(r);
        }

        [ViewRoute("library/closeVersion", AuthorizationLevel.Public, AuthorizationLevel.Public)]
        public Response CloseVersion(Request<LibraryCloseVersion> request)
        {
            
            LibraryCloseVersionR r = new LibraryCloseVersionR();

            LibraryCloseVersion data = request.Data;

            // Cancelling the loop's token wakes its Task.Delay. Its handler then finds no other
            // loop listed for the version and removes the book from the pool if it is still there.
            if (AuthorizedSession.AccessSockets.ContainsKey(data.VersionId))
            {
                AuthorizedSession.AccessSockets[data.VersionId].Item3.Cancel();
                AuthorizedSession.AccessSockets.Remove(data.VersionId);
            }

            // The book is removed here only when no professor socket was listed. When one was,
            // this method does not remove the book itself.
            if (AuthorizedSession.ProfessorSockets.ContainsKey(data.VersionId))
            {
                AuthorizedSession.ProfessorSockets.Remove(data.VersionId);
            }
            else if (ReaderApplication.Current.BookPool.IsInBookPool(data.VersionId, Configuration) >= BookLoadedStatus.OpenButNotLoaded)
            {
                ReaderApplication.Current.BookPool.RemoveBook(data.VersionId, Configuration, true);
            }

            // The opened-versions record is dropped only on request; a plain close leaves it.
            if (data.RemoveVersion)
            {
                Presenter.RemovedOpenedVersion(data.VersionId);
            }
            
            return request.Response(r);
        }

        [ViewRoute("library/multiSearch", AuthorizationLevel.Public, AuthorizationLevel.Public)]
        public Response MultiSearch(Request<LibraryMultiSearch> request)
        {
            LibraryMultiSearchR r = new LibraryMultiSearchR();

            LibraryMultiSearch data = request.Data;
            // An empty selection is refused before any earlier search is touched.
            if (!data.SelectedVersions.Any())
            {
                return request.ErrorResponse(Status.BadRequest, "No versions selected for search");
            }

            // A connected socket means an earlier multi-search may be running. Each of its tasks
            // is cancelled and its entry removed, the method waits in 10 ms steps until the
            // dictionary is empty, and then disconnects the old socket before making a new one.
            if (AuthorizedSession.ActiveMultiSearchSocket != null && !AuthorizedSession.ActiveMultiSearchSocket.IsDisconnected)
            {
                foreach (KeyValuePair<int, Tuple<Task, CancellationTokenSource>> entry in AuthorizedSession.ActiveMultiSearches.ToList())
                {
                    entry.Value.Item2.Cancel();
                    AuthorizedSession.ActiveMultiSearches.Remove(entry.Key);
                }

                while (AuthorizedSession.ActiveMultiSearches.Any())
                {
                    Thread.Sleep(10);
                }
                AuthorizedSession.ActiveMultiSearchSocket.Disconnect();
            }
            // One socket carries the results for every selected version. Each report is a
            // MultiSearchMessage holding a version id and a count.
            AuthorizedSession.ActiveMultiSearchSocket = AuthorizedSession.CreateSocket("LibraryMultiSearch");
            foreach (int ver in data.SelectedVersions)
            {
                CancellationTokenSource tokenSource = new CancellationTokenSource();
                CancellationToken token = tokenSource.Token;
                // The task is created cold and bound to its own token. It is listed with its
                // CancellationTokenSource and started only in the loop below, which lets
                // CancelMultiSearch reach every search through its entry.
                AuthorizedSession.ActiveMultiSearches.Add(ver, new(new Task(() =>
                {
                    Stopwatch stopWatch = new Stopwatch();
                    stopWatch.Start();
                    bool doRemove = false;
                    // A book already fully loaded is searched in place and left open, with
                    // doRemove set true. Any other book is added for the search and removed from
                    // the pool afterwards.
                    if (ReaderApplication.Current.BookPool.IsInBookPool(ver, Configuration) == BookLoadedStatus.OpenAndLoaded)
                    {
                        doRemove = true;
                    }
                    else
                    {
                        try
                        {
                            ReaderApplication.Current.BookPool.AddBook(ver, Configuration);
                        }
                        catch (Exception e)
                        {
                            // A ResultCount of -1 tells the client this version could not be
                            // loaded. The entry is removed here because the task returns before
                            // the common cleanup.
                            AuthorizedSession.ActiveMultiSearchSocket.GetProgress().Report(new MultiSearchMessage() { VersionId = ver, ResultCount = -1 });
                            AuthorizedSession.ActiveMultiSearches.Remove(ver);
                            Interfaces.Service.Log.Error(
                                "Could not create book for multi search. This may be due to corruption, or search cancellation during setup",
                                e);
                            return;
                        }
                    }


                    SearchPresenter searchPresenter =
                        new(ReaderApplication.Current.BookPool.GetBook(ver, Configuration));
                    int count = 0;
                    // Every task writes the shared request's query. InjectWildCards returns any
                    // query containing '*' unchanged, and its output always contains '*' or one of
                    // its stop characters. So the tasks after the first get back the same text.
                    data.SearchQuery = InjectWildCards(data.SearchQuery);
                    try
                    {
                        //first try a user provided query 
                        string searchQuery = data.SearchQuery + " | [CMT:0:" + data.SearchQuery + "]";
                        // Example: "cell" has become "cell*" and is searched as "cell* |
                        // [CMT:0:cell*]". A query that already contains "[" is passed through as
                        // typed.
                        if (data.SearchQuery.Contains("["))
                        {
                            searchQuery = data.SearchQuery;
                        }

                        try
                        {
                            count = searchPresenter.EngineGetHits(new List<int>(), searchQuery, token);
                        }
                        catch (ArgumentException e)
                        {
                            // Every ArgumentException from the first query is caught here. Only
                            // the invalid-format message retries with the bracketed form alone;
                            // for any other message count stays 0, and 0 is reported.
                            if (e.Message.Contains("The search was not of a valid type or format."))
                            {
                                searchQuery = "[CMT:0:" + data.SearchQuery +
                                              "]"; //if the query was syntactically invalid, assume it was a CMT search
                                count = searchPresenter.EngineGetHits(new List<int>(), searchQuery, token);
                            }
                        }

                        AuthorizedSession.ActiveMultiSearchSocket.GetProgress().Report(new MultiSearchMessage()
                            { VersionId = ver, ResultCount = count });
                    }
                    catch (ArgumentException e)
                    {
                        // This catch receives an ArgumentException thrown by the retry; the
                        // version is then reported with 0 hits.
                        Interfaces.Service.Log.Error("Search was invalid!", e);
                        AuthorizedSession.ActiveMultiSearchSocket.GetProgress()
                            .Report(new MultiSearchMessage() { VersionId = ver, ResultCount = 0 });
                    }
                    catch (Exception e)
                    {
                        // A cancelled search also reports 0. The client therefore cannot tell it
                        // apart from a search with no hits, except through the log.
                        if (e is TaskCanceledException || e is OperationCanceledException)
                        {
                            Interfaces.Service.Log.InfoFormat("The search was cancelled for query {0}.",
                                data.SearchQuery);
                            AuthorizedSession.ActiveMultiSearchSocket.GetProgress()
                                .Report(new MultiSearchMessage() { VersionId = ver, ResultCount = 0 });
                        }
                        else
                        {
                            AuthorizedSession.ActiveMultiSearchSocket.GetProgress()
                                .Report(new MultiSearchMessage() { VersionId = ver, ResultCount = 0 });
                            Interfaces.Service.Log.Error(
                                "Failed to complete search. May have been cancelled improperly.", e);
                        }
                    }

                    try
                    {
                        // After removing its own entry, a task closes the socket only if no search
                        // is left, so the last search to finish disconnects it.
                        AuthorizedSession.ActiveMultiSearches.Remove(ver);
                        if (!doRemove)
                        {
                            // Only books this task added are taken out of the pool again; a book
                            // that was loaded before the search stays open.
                            ReaderApplication.Current.BookPool.RemoveBook(ver, Configuration, true);
                        }

                        if (!AuthorizedSession.ActiveMultiSearchSocket.IsDisconnected &&
                            !AuthorizedSession.ActiveMultiSearches.Any())
                        {
                            AuthorizedSession.ActiveMultiSearchSocket.Disconnect();
                        }
                    }
                    catch (Exception e)
                    {
                        Interfaces.Service.Log.Error("Could not clean up after multi search.", e);
                    }

                    stopWatch.Stop();

                    Interfaces.Service.Log.Info("Searching book with version " + ver + " took a total of " +
                                                stopWatch.ElapsedMilliseconds + " milliseconds");
                }, token), tokenSource));
            }
            // Every search is listed before any starts: one that ends early must not find the list empty and close the socket.
            foreach (var search in AuthorizedSession.ActiveMultiSearches.Values.ToList())
                search.Item1.Start();

            r.MultiSearchSocketId = AuthorizedSession.ActiveMultiSearchSocket.SocketId;
            return request.Response(r);
        }
        
        /// <summary>
        /// Queries containing any of [ ] " * _ ( ) are returned untouched. Otherwise each letter or
        /// digit followed by a non-word character gets '*' after it, and the end-of-string match
        /// appends '*'. Example: "cell wall" is trimmed, the 'l' before the space becomes "l* ",
        /// and the end adds '*', giving "cell* wall*". The final Replace then folds "* * " into "*
        /// ".
        /// </summary>
        private string InjectWildCards(string dataQuery)
        {
            if (dataQuery.Contains("[") || dataQuery.Contains("\"") || dataQuery.Contains("]") || dataQuery.Contains("*") ||
                dataQuery.Contains("_") || dataQuery.Contains("(") || dataQuery.Contains(")"))
            {
                return dataQuery;
            }
            // The alternative ($) matches only at the end of the text, where both groups are
            // empty, so the replacement there inserts a lone '*'.
            Regex spaceTrailing = new Regex(@"([a-zA-Z0-9])(\W|\s+)|($)"); 
            dataQuery = spaceTrailing.Replace(dataQuery.Trim(), @"$1*$2");
            return dataQuery.Replace("* * ", "* ");
        }
        
        [ViewRoute("library/cancelMultiSearch", AuthorizationLevel.Public, AuthorizationLevel.Public)]
        public Response CancelMultiSearch(Request<LibraryCancelMultiSearch> request)
        {
            
            LibraryCancelMultiSearchR r = new LibraryCancelMultiSearchR();

            LibraryCancelMultiSearch data = request.Data;
            try
            {
                // With no connected socket nothing is cancelled, and an empty success response is
                // returned.
                if (AuthorizedSession.ActiveMultiSearchSocket != null &&
                    !AuthorizedSession.ActiveMultiSearchSocket.IsDisconnected)
                {
                    // Every listed token is cancelled first; the wait below then covers both
                    // running tasks and tasks that never started.
                    foreach (KeyValuePair<int, Tuple<Task, CancellationTokenSource>> entry in
                             AuthorizedSession.ActiveMultiSearches)
                    {
                        entry.Value.Item2.Cancel();
                    }

                    // A search cancelled before it started never runs, so it leaves its entry: it is done once its task is.
                    while (AuthorizedSession.ActiveMultiSearches.Values.ToList().Any(search => !search.Item1.IsCompleted))
                    {
                        Thread.Sleep(10);
                    }
                    // The list is cleared only after every task has completed. The socket is
                    // disconnected last, so results already reported go out before it closes.
                    AuthorizedSession.ActiveMultiSearches.Clear();

                    AuthorizedSession.ActiveMultiSearchSocket.Disconnect();
                }
            }
            catch (Exception e)
            {
                // Any exception during cancelling or waiting is logged and answered with an error
                // response; the searches may then be only partly stopped.
                Interfaces.Service.Log.Error("Could not cancel multi search.", e);
                return request.ErrorResponse(e);
            }

            return request.Response(r);
        }

        [ViewRoute("library/syncUserContent", AuthorizationLevel.Public, AuthorizationLevel.Public)]
        public Response SyncUserContent(Request<LibrarySyncUserContent> request)
        {
            LibrarySyncUserContentR r = new LibrarySyncUserContentR();

            LibrarySyncUserContent data = request.Data;

            Socket socket = null;

            AccessResult result = Presenter.CanAccessVersion(data.VersionId, true, true,
                App.Reachability.InternetConnectionStatus(), App.AppBranding.StorageFolder);

            // Only a plain OK starts a sync. For any other result, including NoMoreLicencesUsable,
            // the response carries just that result and no DownloadId.
            if (result == AccessResult.OK)
            {
                IDownloadStateInfoLocal downloadInfo = Presenter.GetPartialDownload(data.VersionId);
                socket = AuthorizedSession.CreateSocket("UserContentSync");

                AuthorizedSession.ActiveDownloads.TryAdd(downloadInfo.VersionId, new(downloadInfo, Task.Run(() =>
                {
                    // Offline, the current state is sent with NetworkError and the socket closes
                    // without a sync.
                    if (App.Reachability.InternetConnectionStatus() == NetworkStatus.NotReachable)
                    {
                        downloadInfo.DownloadType = DownloadType.Syncing;
                        socket.Send(downloadInfo, Status.NetworkError);
                    }
                    else
                    {
                        // doRemove is true when the book was in the pool before this sync. Only
                        // when it is false is the book removed again afterwards, so a book the
                        // user has open stays open.
                        bool doRemove = ReaderApplication.Current.BookPool.IsInBookPool(data.VersionId, Configuration) >= BookLoadedStatus.OpenButNotLoaded;
                        Status statusResult = 
                            Presenter.StartUcSync(
                                ref downloadInfo, 
                                socket.GetProgress(), 
                                ReaderApplication.Current.BookPool.AddBook(downloadInfo.VersionId, Configuration), 
                                AuthorizedSession.User, 
                                (ISocket)socket,
                                App.Reachability.InternetConnectionStatus(), 
                                App.AppBranding.StorageFolder);
                        // A failed sync is only logged, so the client sees nothing but the
                        // disconnect. On OK the final state is sent together with the status.
                        if (statusResult != Status.OK)
                        {
                            Interfaces.Service.Log.ErrorFormat("Could not log UC, status returned was {0}", statusResult);
                        }
                        else
                        {
                            socket.Send(downloadInfo, statusResult);
                        }

                        if (!doRemove)
                        {
                            ReaderApplication.Current.BookPool.RemoveBook(data.VersionId, Configuration, true);
                        }
                    }
                    // Both the offline and online paths end by closing the socket and dropping the
                    // ActiveDownloads entry.
                    socket.Disconnect();
                    AuthorizedSession.RemoveActiveDownload(downloadInfo.VersionId);
                })));
            }

            r.Result = result;

            if (socket != null)
            {
                r.DownloadId = socket.SocketId;
            }

            return request.Response(r);
        }

        [ViewRoute("library/flowAvailableTitles", AuthorizationLevel.Public, AuthorizationLevel.Public)]
        public Response FlowAvailableTitles(Request<AvailableTitlesObdevexMessage> request)
        {
#pragma warning disable CS0219 
            TimeSpan time = new TimeSpan(); 
#pragma warning restore CS0219
            // The stopwatch only feeds the timing log lines below; it does not affect the
            // response.
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();

            List<ObdevexBatch<ILibraryCell>> lResponseBatches = new List<ObdevexBatch<ILibraryCell>>();

            var data = request.Data;
            time = stopWatch.Elapsed;
            Interfaces.Service.Log.Info("=============>   " + time + " Data received");

            // With the available-titles section disabled, the request is sent back with an empty
            // batch list and no presenter is called.
            if (App.AppBranding.AvailableTitlesSectionDisabled)
            {
                data.Batches = new List<ObdevexBatch>();

                stopWatch.Stop();

                time = stopWatch.Elapsed;
                Interfaces.Service.Log.Info("=============>   " + time + " Available titles selection disabled");

                return request.Response(request.Data);
            }
            
            // Without batches, the first page is built from a First batch with fixed arguments.
            // FlowNextNAvailableTitles fills it, and it is fed with the flowed titles.
            if (data.Batches.Count() == 0)
            {
                ObdevexBatch lResponseBatch = new ObdevexBatch(ObdevexAction.First, 0, 0, 26, "");
                var availablePublisherInfo = Presenter.FlowNextNAvailableTitles(AuthorizedSession.DefaultPublisher,
                    lResponseBatch);
                lResponseBatches.Add(lResponseBatch.Feed(Presenter.GetFlowedAvailableTitles(availablePublisherInfo,
                    false,
                    lResponseBatch)));

                time = stopWatch.Elapsed;
                Interfaces.Service.Log.Info("=============>   " + time + " Response batches added");
            }
            else
            {
                foreach (ObdevexBatch batch in data.Batches)
                {
                    // Each batch must be Next or Previous, with non-negative TargetMainId and
                    // BatchSize. One bad batch fails the whole request, and the batches already
                    // filled are dropped.
                    if (!(new ObdevexAction[2] { ObdevexAction.Next, ObdevexAction.Previous }).Contains(
                            batch.Action)
                        || batch.TargetMainId < 0
                        || batch.BatchSize < 0)
                    {
                        Exception exception = new Exception("The batch was not in a proper format.");
                        Interfaces.Service.Log.Error(exception);
                        stopWatch.Stop();

                        time = stopWatch.Elapsed;
                        Interfaces.Service.Log.Info("=============>   " + time + " Improper batch format");
                        return request.ErrorResponse(exception);
                    }

                    var availableTitlePublisherInfo =
                        Presenter.FlowNextNAvailableTitles(AuthorizedSession.DefaultPublisher, batch);
                    lResponseBatches.Add(batch.Feed(Presenter.GetFlowedAvailableTitles(availableTitlePublisherInfo,
                        false,
                        batch)));
                }

                time = stopWatch.Elapsed;
                Interfaces.Service.Log.Info("=============>   " + time + " Response batches added");
            }

            // The incoming request object is sent back with its Batches replaced by the filled
            // ones.
            data.Batches = lResponseBatches;

            stopWatch.Stop();

            time = stopWatch.Elapsed;
            Interfaces.Service.Log.Info("=============>   " + time + " Function completed");

            return request.Response(request.Data);
        }
        
        [ViewRoute("library/createPurchaseIntent", AuthorizationLevel.Public, AuthorizationLevel.Public)]
        public Response CreatePurchaseIntent(Request<LibraryCreatePurchaseIntent> request)
        {
            LibraryCreatePurchaseIntentR r = new LibraryCreatePurchaseIntentR();

            LibraryCreatePurchaseIntent data = request.Data;

            if (PurchaseManager == null)
            {
                return request.ErrorResponse(Status.BadRequest, "Could not create purchase intent! PurchaseManager is null.");
            }

            Status intentStatus;
            Guid transactionRef;
            // The handler creates the intent and hands back a transaction reference through its
            // out parameter.
            intentStatus = PurchaseManager.CreatePurchaseIntent(data.ProductId, out transactionRef);
            
            // A non-OK status from the handler becomes the error status. On OK the client gets the
            // handler's purchase URL and the new transaction reference as a string.
            if (intentStatus != Status.OK)
            {
                return request.ErrorResponse(intentStatus, "Could not create purchase intent!");
            }

            r.PurchaseUrl = PurchaseManager.GetPurchaseUrl();
            r.TransactionRef = transactionRef.ToString();
            return request.Response(r);
        }
        
        [ViewRoute("library/restorePurchases", AuthorizationLevel.Public, AuthorizationLevel.Public)]
        public Response RestorePurchases(Request<LibraryRestorePurchases> request)
        {
            LibraryRestorePurchasesR r = new LibraryRestorePurchasesR();

            LibraryRestorePurchases data = request.Data;

            if (PurchaseManager == null)
            {
                return request.ErrorResponse(Status.BadRequest, "Could not restore purchases! PurchaseManager is null.");
            }

            // The response carries no result, so the client learns the outcome of the restore only
            // from the handler's own channels or from an exception.
            PurchaseManager.RestorePurchases((AuthorizedSession.User.Value));
            
            return request.Response(r);
        }
        
        [ViewRoute("library/cancelPurchaseIntent", AuthorizationLevel.Public, AuthorizationLevel.Public)]
        public Response CancelPurchaseIntent(Request<LibraryCancelPurchaseIntent> request)
        {
            LibraryCancelPurchaseIntentR r = new LibraryCancelPurchaseIntentR();

            LibraryCancelPurchaseIntent data = request.Data;

            if (PurchaseManager == null)
            {
                return request.ErrorResponse(Status.BadRequest, "Could not cancel purchase intent! PurchaseManager is null.");
            }
            Guid transactionRef;
            // An unparsable reference is only logged. The response is the same empty success
            // either way.
            if (Guid.TryParse(data.TransactionRef, out transactionRef))
            {
                PurchaseManager.CancelPurchaseIntent(transactionRef);    
            }
            else
            {
                Interfaces.Service.Log.ErrorFormat("The provided guid could not be used for intent cancellation: " + data.TransactionRef);
            }
            return request.Response(r);
        }
        
        [ViewRoute("library/executePurchase", AuthorizationLevel.Public, AuthorizationLevel.Public)]
        public Response ExecutePurchase(Request<LibraryExecutePurchase> request)
        {
            LibraryExecutePurchaseR r = new LibraryExecutePurchaseR();

            LibraryExecutePurchase data = request.Data;

            if (PurchaseManager == null)
            {
                return request.ErrorResponse(Status.BadRequest, "Could not execute purchase intent! PurchaseManager is null.");
            }
            PurchaseResult purchaseResult;
            string message;
            // The handler's result and its out message go back unchanged. A failed purchase is
            // reported through them, not as an error response.
            purchaseResult = PurchaseManager.ExecutePurchaseIntent(data.PurchaseUrl, data.TransactionRef, data.PaymentMethod, data.ProductIdentifier, App.UtilityClient, ActiveBrand.BrandKey, AuthorizedSession.User.Value, out message);
            r.Result = purchaseResult;
            r.Message = message;
            
            return request.Response(r);
        }

        [ViewRoute("library/getTitleInfo", AuthorizationLevel.EPM, AuthorizationLevel.EPM)]
        public Response GetTitleInfo(Request<TitleInfoRequest> request)
        {
            try
            {
                TitleInfoResponse r = new TitleInfoResponse();
                TitleInfoRequest data = request.Data;


                r.TitleInfo = Presenter.GetTitleInfo(data.Id);


                return request.Response(r);
            }
            catch (Exception ex)
            {
                Interfaces.Service.Log.Error(ex);
                // The full exception is logged, but the client gets a new exception carrying only
                // the message.
                return request.ErrorResponse(new Exception(ex.Message));
            }
        }

        [ViewRoute("library/deleteOutdatedVersions", AuthorizationLevel.User, AuthorizationLevel.EPM)]
        public Response DeleteOutdatedVersions(Request<Empty> request)
        {
            try
            {
                Empty r = new Empty();

                // Refused while any job is listed in ActiveDownloads. That includes the UCSync
                // jobs started by OpenVersion and SyncUserContent, not only downloads.
                if (AuthorizedSession.ActiveDownloads.Any())
                {
                    throw new Exception($"Cannot delete versions while a download is active.");
                }

                Presenter.DeleteOutdatedVersions();

                return request.Response(r);
            }
            catch (Exception ex)
            {
                Interfaces.Service.Log.Error(ex);
                return request.ErrorResponse(new Exception(ex.Message));
            }
        }
        
        [ViewRoute("library/flowTitles", AuthorizationLevel.EPM, AuthorizationLevel.EPM)]
        public Response FlowTitles(Request<FlowTitlesRequest> request)
        {
            try
            {
                FlowR r = new FlowR();
                FlowTitlesRequest data = request.Data;

                // The request's own flow batch is fed with the titles found for its action, target
                // id, batch size and query. Titles listed in ExcludeTitles are passed along to the
                // presenter.
                r.FlowResponse =
                    data.FlowRequest.Feed(
                        Presenter.FlowTitles(data.FlowRequest.Action, data.FlowRequest.TargetMainId, data.FlowRequest.BatchSize, data.FlowRequest.Query
                            ,data.ExcludeTitles));

                return request.Response(r);
            }
            catch (Exception ex)
            {
                Interfaces.Service.Log.Error(ex);
                return request.ErrorResponse(new Exception(ex.Message));
            }
        }

        [ViewRoute("library/userFavouriteTitles", AuthorizationLevel.Public, AuthorizationLevel.Public)]
        public Response ToggleFavouriteTitle(Request<FavouriteTitle> request)
        {
            try
            {
                FavouriteTitle removeOrAdd = request.Data;
                bool result = false;
                // IsFavourite describes the current state: true removes the favourite and false
                // adds it. Any exception gives false.
                if (removeOrAdd.IsFavourite)
                {
                    result = Presenter.DeleteUserFavouriteTitle(removeOrAdd.TitleId);
                }
                else
                {
                    result = Presenter.CreateUserFavouriteTitle(removeOrAdd.TitleId);
                }
                return request.Response(result);
            }
            catch
            {
                return request.Response(false);
            }
        }
        
        /// <summary>
        /// Runs at the end of every download or update task. Success loads the book, runs the
        /// community and user-content sync, reports the final state and marks the download paused.
        /// Paused and failed statuses are reported or sent as errors. Every outcome ends by
        /// disconnecting the socket and removing the ActiveDownloads entry.
        /// </summary>
        async Task PostDownloadSteps(Common.StatusCode returnStatus, IDownloadStateInfoLocal downloadInfo, IProgress<IDownloadStateInfoLocal> progress, Socket socket)
        {
            try
            {
                if (returnStatus == Common.StatusCode.Success)
                {
                    // A state already marked Updated skips FinishDownload; every other successful
                    // state is finished first.
                    if (downloadInfo.DownloadType != DownloadType.Updated)
                    {
                        Presenter.FinishDownload(downloadInfo, progress, socket);
                    }

                    // The book is loaded into the pool only for the community and user-content
                    // sync that follow. It is removed again at the end of the success path.
                    ReaderApplication.Current.BookPool.AddBook(downloadInfo.VersionId, Configuration);
                    try
                    {
                        // As in OpenVersion, progress runs from 0 of 100 to 100 of 100 around the
                        // community steps. A failure in them is only logged.
                        downloadInfo.RowCTR = 0;
                        downloadInfo.RowTotal = 100;
                        downloadInfo.DownloadType = DownloadType.LoadingAnnotatedBook;
                        Configuration.SetLocalDownloadState(downloadInfo, progress, socket, false);
                        CommunityPresenter.LoadBook(Configuration, sync,
                            ReaderApplication.Current.BookPool.GetBook(downloadInfo.VersionId, Configuration));
                        Presenter.CanAccessVersion(downloadInfo.VersionId, true, true,
                            App.Reachability.InternetConnectionStatus(), App.AppBranding.StorageFolder);
                        await CommunityPresenter.DownloadNewSubmissions(downloadInfo, progress, socket);
                        downloadInfo.RowCTR = 100;
                        downloadInfo.RowTotal = 100;
                        downloadInfo.DownloadType = DownloadType.LoadingAnnotatedBook;
                        Configuration.SetLocalDownloadState(downloadInfo, progress, socket, false);
                    }
                    catch (Exception e)
                    {
                        Interfaces.Service.Log.ErrorFormat("Could not handle the community sync.", e);
                    }

                    // StartUcSync can replace downloadInfo through ref; the reports and the pause
                    // below use whatever state it leaves.
                    Status statusResult = Presenter.StartUcSync(ref downloadInfo, progress,
                        ReaderApplication.Current.BookPool.GetBook(downloadInfo.VersionId, Configuration),
                        AuthorizedSession.User, socket, App.Reachability.InternetConnectionStatus(),
                        App.AppBranding.StorageFolder);
                    // A failed user-content sync does not fail the download. The state is set to
                    // Syncing with the -1 of 1 marker and reported like a success.
                    if (statusResult != Status.OK)
                    {
                        downloadInfo.DownloadType = DownloadType.Syncing;

                        downloadInfo.RowCTR = -1;
                        downloadInfo.RowTotal = 1;
                    }

                    ReaderApplication.Current.BookPool.RemoveBook(downloadInfo.VersionId, Configuration, true);
                    // The final state goes to both the progress passed in and a fresh progress
                    // from the socket. The stored download state is then marked paused.
                    socket.ClearPending();
                    progress.Report(downloadInfo);
                    socket.GetProgress().Report(downloadInfo);
                    Presenter.SetDownloadAsPaused(downloadInfo.VersionId);
                }
                else
                {
                    if (returnStatus == Common.StatusCode.Paused)
                    {
                        Interfaces.Service.Log.WarnFormat(
                            "Download process for version {0} ({1}) has been paused by user {2}",
                            Configuration.VersionInfo[downloadInfo.VersionId].VersionRef, downloadInfo.VersionId,
                            AuthorizedSession.User.UserUID);
                        socket.ClearPending();
                        progress.Report(downloadInfo);
                        socket.GetProgress().Report(downloadInfo);
                        Presenter.SetDownloadAsPaused(downloadInfo.VersionId);
                    }
                    else
                    {
                        socket.ClearPending();
                        // Only a from-scratch download that lost connectivity is marked paused and
                        // reported before the error. The error status is NetworkError for lost
                        // connectivity and InvalidOperation for anything else.
                        if (returnStatus == StatusCode.DownloadFailedNoConnectivity &&
                            downloadInfo.DownloadType == DownloadType.FromScratch)
                        {
                            downloadInfo.IsPaused = true;
                            progress.Report(downloadInfo);
                        }

                        socket.SendError("Download failed.",
                            returnStatus == StatusCode.DownloadFailedNoConnectivity
                                ? Status.NetworkError
                                : Status.InvalidOperation);
                        Interfaces.Service.Log.ErrorFormat(
                            "Download process has failed with status: {0} for version {1} ({2}) started by user {3}",
                            returnStatus, Configuration.VersionInfo[downloadInfo.VersionId].VersionRef,
                            downloadInfo.VersionId, AuthorizedSession.User.UserUID);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from the success steps, ends in the same
                // InvalidOperation error on the socket.
                socket.ClearPending();
                socket.SendError("Download failed.", Status.InvalidOperation);
                Interfaces.Service.Log.ErrorFormat(
                    "Download process has failed with status: {0} for version {1} ({2}) started by user {3}",
                    returnStatus, Configuration.VersionInfo[downloadInfo.VersionId].VersionRef,
                    downloadInfo.VersionId, AuthorizedSession.User.UserUID);
                Interfaces.Service.Log.Error("Download failure:", ex);
            }

            // Runs after every outcome above. Removing the entry is what DeleteVersion's wait loop
            // and the one-job-per-version check in DownloadVersion depend on.
            socket.Disconnect();
            AuthorizedSession.RemoveActiveDownload(downloadInfo.VersionId);
        }

        /// <summary>
        /// Starts a per-version loop that re-checks the license every 60 seconds and reports on a
        /// BookAccessCheck socket. The AccessSockets entry holds the socket, the task and its
        /// CancellationTokenSource as Item1 to Item3, and CloseVersion stops the loop through
        /// Item3. Returns the socket id.
        /// </summary>
        private string CreateAccessLoop(int versionId)
        {
            Socket socket = AuthorizedSession.CreateSocket("BookAccessCheck");

            CancellationTokenSource tokenSource = new CancellationTokenSource();
            CancellationToken token = tokenSource.Token;
            
            // A loop this one replaces is cancelled once this one is listed: it then finds itself replaced and leaves the book and the entry.
            AuthorizedSession.AccessSockets.Remove(versionId, out var replaced);

            AuthorizedSession.AccessSockets.Add(versionId, new(socket, Task.Run(async () => 
            {
                try
                {
                    //Init
                    Interfaces.Service.Log.InfoFormat("Access socket created. Will check access in {3} seconds. Version: {2} ({4}) Name: {0} ID: {1}", socket.Name, socket.SocketId, Configuration.VersionInfo[versionId].VersionRef, 60, versionId);
                    while (!token.IsCancellationRequested)
                    {
                        // The delay honours the token. Cancelling wakes the loop at once with a
                        // TaskCanceledException, which lands in the catch below.
                        await Task.Delay(60000, token);

                        // Each pass builds its own configuration, sync manager and presenters from
                        // the session instead of using the handler's fields.
                        IConfiguration configuration = ReaderApplication.Current.CommonFactory.CreateConfiguration(AuthorizedSession.User);
                        ISyncManager newSyncManager = App.CommonFactory.CreateSyncManager((ReaderApplication.Current.Platform == Platform.WebReader), (Guid.Parse(AuthorizedSession.User.SessionUID)));
                        LibraryPresenter localPresenter = new LibraryPresenter(configuration, newSyncManager, App.PlatformFactory.CreateFileManager(AuthorizedSession.LibraryPath), Interfaces.Service.Log);
                        LicensePresenter localLicencePresenter = new LicensePresenter(newSyncManager, configuration);
                        CommunityPresenter localCommunityPresenter = new CommunityPresenter();
                        localCommunityPresenter.LoadBook(configuration, newSyncManager, ReaderApplication.Current.BookPool.AssertGetBookInPool(versionId, configuration));
                        // WorkingStart goes out before the check and the check's result after it.
                        // A cancellation between them stops the pass before the license is
                        // checked.
                        socket.GetProgress().Report(AccessResult.WorkingStart);
                        if (token.IsCancellationRequested)
                        {
                            token.ThrowIfCancellationRequested();
                        }

                        //Execution                   
                        Interfaces.Service.Log.InfoFormat("Attempting to check access on socket. Version: {2} ({3}) Name: {0} ID: {1}", socket.Name, socket.SocketId, configuration.VersionInfo[versionId].VersionRef, versionId);
                        AccessResult result = localPresenter.CanAccessVersion(versionId, false, true, 
                            App.Reachability.InternetConnectionStatus(),
                            App.AppBranding.StorageFolder);
                        socket.GetProgress().Report(result);
                        
                        //Exit conditions
                        if (result != AccessResult.OK && result != AccessResult.NoMoreLicencesUsable)
                        {
                            // Losing access removes the book from the pool, and Revoked also
                            // deletes the licensing (the flag is true off the web reader).
                            // Throwing TaskCanceledException leaves the loop through the same
                            // catch as a cancellation.
                            Interfaces.Service.Log.WarnFormat("Access to version {0} ({4}) was lost. Name: {1} ID: {2} Result: {3}. Removing version from book pool.", configuration.VersionInfo[versionId].VersionRef, socket.Name, socket.SocketId, result, versionId);
                            ReaderApplication.Current.BookPool.RemoveBook(versionId, configuration, true);

                            if (result == AccessResult.Revoked)
                            {
                                Interfaces.Service.Log.FatalFormat("Access to version {0} ({4}) was completely revoked. Deleting license, book data and download states. Name: {1} ID: {2} Result: {3}. Removing version from book pool.", configuration.VersionInfo[versionId].VersionRef, socket.Name, socket.SocketId, result, versionId);
                                localPresenter.DeleteLicensing(versionId, ReaderApplication.Current.Platform != Platform.WebReader);
                            }
                            throw new TaskCanceledException("Access to this book was lost.");
                        }

                        // Activities and global notes are handled only for a full OK.
                        // NoMoreLicencesUsable keeps the loop running without them.
                        if (result == AccessResult.OK)
                        {
                            
                            localLicencePresenter.UploadActivities();
                            try
                            {
                                localCommunityPresenter.HandleGlobalNotesForVersion();
                            }
                            catch (Exception e)
                            {
                                Interfaces.Service.Log.Error("Could not get Global Notes: ", e);    
                            }
                            
                        }
                        Interfaces.Service.Log.InfoFormat("Check access on socket completed. Version: {3} ({4}) Name: {0} ID: {1} Result: {2}", socket.Name, socket.SocketId, result, configuration.VersionInfo[versionId].VersionRef, versionId);
                    }
                }
                catch (Exception exception)
                {
                    IConfiguration configuration = ReaderApplication.Current.CommonFactory.CreateConfiguration(AuthorizedSession.User);
                    // The book is removed unless another loop is now listed for this version, in
                    // which case the book belongs to that loop. With no entry, or this loop's own
                    // entry, the book is removed if it is still in the pool.
                    if (!(AuthorizedSession.AccessSockets.TryGetValue(versionId, out var current) && current.Item1 != socket)
                        && ReaderApplication.Current.BookPool.IsInBookPool(versionId, Configuration) >= BookLoadedStatus.OpenButNotLoaded)
                    {
                        Interfaces.Service.Log.WarnFormat("Check access loop was cancelled while the book was still in the pool. Version {0} ({3}) will be removed. Name: {1} ID: {2}. Removing version from book pool.", configuration.VersionInfo?.ContainsKey(versionId) == true ? configuration.VersionInfo[versionId].VersionRef : Guid.Empty, socket.Name, socket.SocketId, versionId);
                        ReaderApplication.Current.BookPool.RemoveBook(versionId, configuration, true);
                    }
                    
                    if (exception is TaskCanceledException || exception is OperationCanceledException)
                    {
                        Interfaces.Service.Log.InfoFormat("Access check socket for version {2} ({3}) was cancelled. Name: {0} ID: {1} Disconnecting...", socket.Name, socket.SocketId, configuration.VersionInfo?.ContainsKey(versionId) == true ? configuration.VersionInfo[versionId].VersionRef : Guid.Empty, versionId);
                    }
                    else
                    {
                        Interfaces.Service.Log.ErrorFormat("Access check socket for version {3} ({4}) failed with an error. Error was {2} Name: {0} ID: {1} Disconnecting...", socket.Name, socket.SocketId, exception.Message, configuration.VersionInfo?.ContainsKey(versionId) == true ? configuration.VersionInfo[versionId].VersionRef : Guid.Empty, versionId);
                    }
                }
                // Only this loop's own entry is removed, so a loop ending after being replaced
                // does not drop its successor.
                if (AuthorizedSession.AccessSockets.TryGetValue(versionId, out var listed) && listed.Item1 == socket)
                    AuthorizedSession.AccessSockets.Remove(versionId);
                socket.Disconnect();
                
            }, token), tokenSource));
            replaced?.Item3.Cancel();

            // The id is returned while the loop is already running; its first check comes 60
            // seconds later.
            return socket.SocketId;
        }
        
        /// <summary>
        /// Replaces any previous upload poller: the old one's token is cancelled before the new one
        /// is stored. Every 2 seconds the new task asks a fresh presenter for titles still
        /// processing and reports the UserUploadedTitle ones on the socket. When none remain it
        /// stops, disconnects and clears the session's slot.
        /// </summary>
        public string CreateUserTitleUploadSocket()
        {
            Socket socket = AuthorizedSession.CreateSocket("UserUploadedTitleSocket");

            CancellationTokenSource tokenSource = new CancellationTokenSource();
            CancellationToken token = tokenSource.Token;
            
            if (AuthorizedSession.UserUploadedTitleSocket != null)
            {
                AuthorizedSession.UserUploadedTitleSocket.Item3.Cancel();
                AuthorizedSession.UserUploadedTitleSocket = null;
            }

            AuthorizedSession.UserUploadedTitleSocket = new(socket, Task.Run(async () => 
            {
                try
                {
                    while(!token.IsCancellationRequested)
                    {
                        if (token.IsCancellationRequested)
                        {
                            try
                            {
                                socket.Disconnect();
                                AuthorizedSession.UserUploadedTitleSocket = null;
                            }
                            catch (Exception e)
                            {
                                Interfaces.Service.Log.Error("Could not disconnect user uploaded title socket.", e);
                            }
                            break;
                        }

                        // The token-aware delay makes cancellation surface here as an exception,
                        // which the catch below logs before disconnecting.
                        await Task.Delay(2000, token);

                        IConfiguration configuration = ReaderApplication.Current.CommonFactory.CreateConfiguration(AuthorizedSession.User);
                        ISyncManager newSyncManager = App.CommonFactory.CreateSyncManager((ReaderApplication.Current.Platform == Platform.WebReader), (Guid.Parse(AuthorizedSession.User.SessionUID)));
                        LibraryPresenter localPresenter = new LibraryPresenter(configuration, newSyncManager, App.PlatformFactory.CreateFileManager(AuthorizedSession.LibraryPath), Interfaces.Service.Log);
                        // Results are filtered to UserUploadedTitle. An empty result ends polling,
                        // and a later library/update opens a new poller if any upload is still in
                        // progress.
                        UserUploadedTitle[] lPublishingTitles = localPresenter.HandleUserProcessingTitles().ToArray().OfType<UserUploadedTitle>().ToArray();
                        
                        if (lPublishingTitles.Length == 0) break;
                        //notify of the publishing titles
                        socket.GetProgress().Report(lPublishingTitles);

                        if (token.IsCancellationRequested)
                        {
                            token.ThrowIfCancellationRequested();
                        }
                    }
                }
                catch (Exception exception)
                {
                    Interfaces.Service.Log.ErrorFormat("User Uploaded Titles check socket failed with an error. Error was {0} Disconnecting...", exception.Message);
                }
                
                // Every exit, whether an empty result, a cancellation or an error, disconnects the
                // socket and clears the session's slot.
                socket.Disconnect();
                AuthorizedSession.UserUploadedTitleSocket = null;
                
            }, token), tokenSource);

            return socket.SocketId;
        }

        /// <summary>
        /// Sockets are found by the name "AnnouncementSocket" among the session's sockets, so
        /// repeated library updates get back the existing id. The poller waits 30 seconds between
        /// passes, downloads new announcements under SaveLock and sends their count. The loop has
        /// no exit condition of its own.
        /// </summary>
        public string CreateAnnouncementSocket()
        {
            // One poll a session (each library/update used to start another).
            Socket announcementSocket = AuthorizedSession.Sockets.Values.FirstOrDefault(s => s.Name == "AnnouncementSocket");
            if (announcementSocket != null)
                return announcementSocket.SocketId;
            announcementSocket = AuthorizedSession.CreateSocket("AnnouncementSocket");

            _ = Task.Run(async () =>
            {
                while (true)
                {
                    // The first poll runs 30 seconds after the socket is made. The count sent
                    // right away comes from UpdateLibrary's own download.
                    await Task.Delay(TimeSpan.FromSeconds(30));

                    IEnumerable<IAnnouncement> newAnnouncments;
                    lock (AnnouncementPresenter.SaveLock)
                        newAnnouncments = AnnouncementPresenter.DownloadNewAnnouncements(sync, AuthorizedSession.DefaultPublisher);

                    // The payload carries only the number of new announcements, not the
                    // announcements themselves.
                    announcementSocket.Send(new AnnouncementPayload()
                    {
                        AnnouncementsToNotify = newAnnouncments.Count()
                    });
                }
            });

            return announcementSocket.SocketId;
        }
    }
}
