/*
 * Connects a library view to the configuration store, the sync manager and the file manager,
 * working on book versions keyed by an integer version id. Most methods look the version up in
 * configuration.VersionInfo and reach its title through TitleId, then pass the work to the
 * configuration or the sync manager. Downloads, updates, user-content syncs and uploads then
 * record an Operation carrying the title and version refs through PutOperation. Download progress
 * is held in one state record whose DownloadType, RowCTR and RowTotal mark the stage.
 * FinishDownload must run after a transfer, because it indexes the content, fetches mappings and
 * only then marks the version downloaded. Access checks combine a local offline result with server
 * checks and requests, and paging helpers work out start indexes for batches of titles and store
 * cells.
 */
namespace RALROZA.Presenters.Default
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using Common;
    using global::Common.Communication;
    using global::Common.Utility;
    using Communication;
    using RALROZA.Interfaces;
    using static RALROZA.Interfaces.Service;
    using Model.Interfaces.ComPipeline;
    using Model.Interfaces.Configuration;
    using Model.Interfaces.Content;
    using Model.sqlitenet.Configuration;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Utility;
    using Enums = RALROZA.Utility.Enums;

    /// <summary>
    /// LibraryPresenter used for mediation of Library Model and View interactions. 
    /// </summary>
    public class LibraryPresenter
    {
        #region localfields
        /// <summary>
        /// The configuration object
        /// </summary>
        private readonly IConfiguration configuration;

        /// <summary>
        /// The file system manager
        /// </summary>
        private readonly IFileManager fileManager;

        /// <summary>
        /// The logger
        /// </summary>
        private readonly ILogManager logger;

        /// <summary>
        /// The sync manager
        /// </summary>
        private readonly ISyncManager syncManager;
        #endregion
        #region constructors/init

        /// <summary>
        /// Initializes a new instance of the <see cref="LibraryPresenter" /> class.
        /// </summary>
        /// <param name="config">The configuration object.</param>
        /// <param name="syncManager">The sync manager.</param>
        /// <param name="fileManagement">The file system manager.</param>
        /// <param name="logger">The logger.</param>
        public LibraryPresenter(IConfiguration config, ISyncManager syncManager, IFileManager fileManagement, ILogManager logger)
        {
            // The constructor only stores the four collaborators; every later method reads them,
            // and none are replaced afterwards.
            this.configuration = config;
            this.syncManager = syncManager;
            this.fileManager = fileManagement;
            this.logger = logger;
        }
        #endregion
        #region methods

        /// <summary>
        /// Passes straight to the configuration, which returns the user record as updated with this
        /// version added to its opened list.
        /// </summary>
        public IUser AddOpenedVersion(int versionId)
        {
            return configuration.AddOpenedVersion(versionId);
        }

        /// <summary>
        /// The counterpart of AddOpenedVersion: the configuration removes the version from the
        /// opened list and returns the updated user.
        /// </summary>
        public IUser RemovedOpenedVersion(int versionId)
        {
            return configuration.RemoveOpenedVersion(versionId);
        }

        /// <summary>
        /// Checks for version to be migrated.
        /// </summary>
        /// <param name="version">Desired target version</param>
        /// <returns>Returns whether this book can be migrated</returns>
        public IVersionInfoLocal CheckForMigrateableDownload(int version)
        {
            // Candidates are the other downloaded versions of the same title. The indexer throws
            // KeyNotFoundException if the given version is unknown, before any filtering is done.
            Dictionary<int, IVersionInfoLocal> options = GetVersionsForTitle(configuration.VersionInfo[version].TitleId)
                .Where(x => x.Value.IsDownloaded && x.Key != version).ToDictionary(x => x.Key, y => y.Value);

            // With no other downloaded version there is nothing to migrate from, so null tells
            // callers such as IsUpdate and GetTargetVersion to take the plain-download path.
            if (!options.Any())
            {
                return null;
            }

            // Keeps the id closest to the requested one. The strict less-than hands ties to the
            // later id in enumeration order. Example: for version 5 and candidates 3, 7, 8,
            // comparing 3 with 7 gives 2 < 2, which is false, so 7 wins; comparing 7 with 8 gives
            // 2 < 3, so 7 is returned.
            int closestKey = options.Select(x => x.Key).ToList().Aggregate((x, y) => Math.Abs(x - version) < Math.Abs(y - version) ? x : y);
            return options[closestKey];
        }

        /// <summary>
        /// Deletes the specified version.
        /// </summary>
        /// <param name="selectedVersion">The selected version.</param>
        /// <param name="status">The status.</param>
        public void Delete(int selectedVersion, out StatusCode status)
        {
            // Both the lookup and the deletion sit inside the try, so an unknown id is reported as
            // FailedToRemoveVersion instead of throwing. Callers such as StartUpdate and
            // DeleteOutdatedVersions depend on that.
            try
            {
                var version = configuration.VersionInfo[selectedVersion];
                configuration.DeleteVersion(version.Id);
                status = StatusCode.Success;
            }
            catch (Exception e)
            {
                Log.Error($"The version with ID {selectedVersion} could not be removed.", e);
                status = StatusCode.FailedToRemoveVersion;
            }
        }

        public void DeleteMigrationSet(int fromVersion, int toVersion)
        {
        }

        /// <summary>
        /// Downloads the specified version to the specified path.
        /// </summary>
        /// <param name="dwnload">The dwnload.</param>
        /// <param name="path">The path.</param>
        /// <param name="progress">The progress.</param>
        /// <param name="socket">The socket.</param>
        /// <returns>
        /// Returns the status.
        /// </returns>
        public StatusCode Download(ref IDownloadStateInfoLocal dwnload, string path, IProgress<IDownloadStateInfoLocal> progress, ISocket socket)
        {
            // The type is set before the transfer so that progress reports raised during
            // DownloadTitle already carry the Download stage.
            dwnload.DownloadType = Enums.DownloadType.Download;
            StatusCode status = this.syncManager.DownloadTitle(ref dwnload, path, this.configuration, this.fileManager, progress, socket);
            if (status != StatusCode.Success)
            {
                return status;
            }

            // VersionId is read back after the call because the ref parameter allows DownloadTitle
            // to replace the state object. The operation is recorded only when the transfer
            // succeeded.
            var version = this.configuration.VersionInfo[dwnload.VersionId];
            JObject jsonArg = new JObject();
            jsonArg.Add("titleRef", version.TitleRef.ToString());
            jsonArg.Add("versionRef", version.VersionRef.ToString());

            this.PutOperation(Operation.DownloadTitle, jsonArg);
            return status;
        }

        public async Task<StatusCode> DownloadDangerous(IDownloadStateInfoLocal dwnload, string path, IProgress<IDownloadStateInfoLocal> progress, ISocket socket, Guid versionRef)
        {
            dwnload.DownloadType = Enums.DownloadType.Download;
            // First throws InvalidOperationException when no known version has this ref, so the
            // ref must already exist in VersionInfo before this is called.
            var titleref = this.configuration.VersionInfo.First(x => x.Value.VersionRef == versionRef).Value.TitleRef;
            StatusCode status = await this.syncManager.DownloadTitleDangerous(dwnload, versionRef, path, this.fileManager, this.configuration, progress, socket, titleref);

            if (status != StatusCode.Success)
            {
                return status;
            }

            // As in Download, the version comes from the state object's VersionId and not from
            // versionRef, and the operation is posted only on success.
            IVersionInfoLocal version = this.configuration.VersionInfo[dwnload.VersionId];
            JObject jsonArg = new JObject();
            jsonArg.Add("titleRef", version.TitleRef.ToString());
            jsonArg.Add("versionRef", version.VersionRef.ToString());

            this.PutOperation(Operation.DownloadTitle, jsonArg);
            return status;
        }

        /// <summary>
        /// Fetches the library cell associated with the version id.
        /// </summary>
        /// <param name="versionId">The version identifier.</param>
        /// <returns>
        /// Returns a view model with the specified version information.
        /// </returns>
        public ILibraryCell FetchLibraryCell(int versionId)
        {
            // Resolves the version to its title, so every version of the same title yields the
            // same cell.
            return this.configuration.GetLibraryCell(this.configuration.VersionInfo[versionId].TitleId, Enums.LibraryCellType.LibraryCell);
        }

        /// <summary>
        /// Fetches the mapping.
        /// </summary>
        /// <param name="version">The version.</param>
        public void FetchMapping(int version)
        {
            // Loads the version's IA record. Its b value is the storage key passed to
            // NewContentStorage below.
            IA aMapping = this.configuration.GetA(version);
            IVersionInfoLocal versionInfo = this.configuration.VersionInfo[version];
            // The pipeline is opened on the title-ref and version-ref folder and disposed when the
            // using block ends, so the mapping fetch must finish inside it.
            using (IComPipeLine compPipeline = this.fileManager.NewContentStorage(aMapping.b, this.configuration.TitleInfo[versionInfo.TitleId].TitleRef.ToString(), versionInfo.VersionRef.ToString()))
            {
                this.syncManager.FetchTitleMappings(compPipeline, this.configuration.TitleInfo[versionInfo.TitleId].TitleRef, false);
            }
        }

        /// <summary>
        /// Finishes the download.
        /// </summary>
        /// <param name="download">The download.</param>
        /// <param name="progress">The progress.</param>
        /// <param name="socket">The socket.</param>
        public void FinishDownload(IDownloadStateInfoLocal download, IProgress<IDownloadStateInfoLocal> progress, ISocket socket)
        {
            // Setting both counters to 1 makes the state read as one of one rows while it is in
            // the Index stage, before it is saved.
            download.RowCTR = 1;
            download.RowTotal = 1;
            download.DownloadType = Enums.DownloadType.Index;
            // A null socket is allowed. Pending socket messages are cleared only when a socket is
            // given.
            if (socket != null)
            {
                socket.ClearPending();
            }

            // The order matters: the state is saved first, then indexing, then the mapping fetch,
            // and SetLocalDownloaded is last. IndexDownload logs its errors instead of throwing,
            // but an exception from FetchMapping leaves the version not marked as downloaded.
            this.configuration.SetLocalDownloadState(download, progress, socket, false);
            this.IndexDownload(download.VersionId);
            this.FetchMapping(download.VersionId);
            this.SetLocalDownloaded(download.VersionId);
        }

        /// <summary>
        /// Gets the paths.
        /// </summary>
        /// <param name="selectedVersion">The selected version.</param>
        /// <param name="userUid"></param>
        /// <returns>
        /// Returns the paths.
        /// </returns>
        public KeyValuePair<string, string> GetContentPaths(int selectedVersion, string userUid)
        {
            // Key is the shared content path built from title ref and version ref. Value is the
            // same path with the user's uid placed in front, which gives that user's own copy.
            return new KeyValuePair<string, string>(this.fileManager.CreatePath(this.configuration.TitleInfo[this.configuration.VersionInfo[selectedVersion].TitleId].TitleRef.ToString(), this.configuration.VersionInfo[selectedVersion].VersionRef.ToString()), this.fileManager.CreatePath(userUid, this.configuration.TitleInfo[this.configuration.VersionInfo[selectedVersion].TitleId].TitleRef.ToString(), this.configuration.VersionInfo[selectedVersion].VersionRef.ToString()));
        }

        /// <summary>
        /// Gets the current version for title.
        /// </summary>
        /// <param name="version">The version.</param>
        /// <returns>Returns the current version id.</returns>
        public int GetCurrentVersionForTitle(int version)
        {
            // The current version is stored per title in TitleLicenseInfo, so any version id of
            // the title gives the same answer.
            return this.configuration.TitleLicenseInfo[this.configuration.VersionInfo[version].TitleId].CurrentVersion;
        }

        /// <summary>
        /// Gets the download state.
        /// </summary>
        /// <param name="version">The version.</param>
        /// <returns>Returns the download state.</returns>
        public IDownloadStateInfoLocal GetDownloadState(int version)
        {
            // The same lookup as GetPartialDownload, which passes an equivalent empty second
            // argument.
            return this.configuration.GetPartialDownload(version, string.Empty);
        }

        /// <summary>
        /// Gets the information.
        /// </summary>
        /// <param name="versionId">The version identifier.</param>
        /// <param name="resourceId">The resource identifier.</param>
        /// <returns>
        /// Returns the about page for the specified book.
        /// </returns>
        public string GetInfos(int versionId, int resourceId)
        {
            // An unknown version gives an empty string and not an exception. A missing resource
            // below is handled the same way.
            if (!this.configuration.VersionInfo.ContainsKey(versionId))
            {
                return string.Empty;
            }

            IAboutListResources accessor = this.configuration.GetAboutListResource(versionId, resourceId);
            return accessor != null ? accessor.Content : string.Empty;
        }

        public ILibraryCell[] GetLibraryCells()
        {
            // Copies to an array, so the caller gets a fixed snapshot of the cells as they are at
            // this moment.
            return this.configuration.GetLibraryCells().ToArray();
        }

        public ILibraryCell GetLibraryCell(int titleId)
        {
            return this.configuration.GetLibraryCell(titleId, Enums.LibraryCellType.LibraryCell);
        }

        /// <summary>
        /// Gets the information page.
        /// </summary>
        /// <param name="versionId">The version identifier.</param>
        /// <param name="resourceId">The resource identifier</param>
        /// <returns>
        /// Returns an about list item for the specified resource id.
        /// </returns>
        public IAboutListResources GetInfoPage(int versionId, int resourceId)
        {
            return this.configuration.GetAboutListResource(versionId, resourceId);
        }

        /// <summary>
        /// Gets the partial download state.
        /// </summary>
        /// <param name="versionId">The version identifier.</param>
        /// <returns>Returns the partial state of the specified version.</returns>
        public bool GetPartialDownloadState(int versionId)
        {
            return this.configuration.GetPartialDownloadState(versionId);
        }

        public bool IsUpdate(int versionId)
        {
            // The migration candidate and the partial-download state are both read before any
            // branch runs. The later branches combine them with the record's FromVersion ref.
            IVersionInfoLocal targetVersion = this.CheckForMigrateableDownload(versionId);
            bool downloadState = this.configuration.GetPartialDownloadState(versionId);
            var donwload = this.GetPartialDownload(versionId);
            // Finds the version whose ref equals the partial download's FromVersion. If nothing
            // matches, FirstOrDefault returns a default pair whose Key is 0.
            var version = this.configuration.VersionInfo.FirstOrDefault(x => Guid.TryParse(donwload.FromVersion, out Guid fromRef) && x.Value.VersionRef == fromRef);
            // A partial download whose source is the version itself is not an update. Because of
            // the default Key of 0, version id 0 also returns false here whenever no source
            // matches.
            if (versionId == version.Key)
            {
                return false;
            }

            // Cases in order: a download in progress with no source version is a plain download,
            // so false; one with a source that is not paused is a running update, so true; with
            // nothing in progress and no source, the result is true only if another downloaded
            // version could be migrated from. Every other mix, such as a paused update, falls to
            // the final false.
            if (downloadState && string.IsNullOrEmpty(donwload.FromVersion))
            {
                return false;
            }else if (downloadState && !string.IsNullOrEmpty(donwload.FromVersion) && !donwload.IsPaused)
            {
                return true;
            }else if (!downloadState && string.IsNullOrEmpty(donwload.FromVersion) && targetVersion == null)
            {
                return false;
            }else if (!downloadState && string.IsNullOrEmpty(donwload.FromVersion) && targetVersion != null)
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Gets the sorted version order.
        /// </summary>
        /// <param name="sort">The sort.</param>
        /// <returns>Returns sorted order of version ids.</returns>
        public IEnumerable<int> GetSortedVersionOrder(SortConditions sort)
        {
            // LastViewed sorts list only versions that have a license entry. Publisher and title
            // sorts work from VersionInfo instead, and the default case keeps dictionary
            // enumeration order.
            switch (sort)
            {
                case SortConditions.LastViewed:
                    // The licenses are ordered newest first and materialised, then mapped to
                    // versions. A license whose LocalVersionId is missing from VersionInfo throws
                    // KeyNotFoundException.
                    var licenses = this.configuration.VersionLicenseInfo.Values.OrderByDescending(x => x.LastViewed).ToList();
                    List<IVersionInfoLocal> versions = new List<IVersionInfoLocal>();
                    foreach (var element in licenses)
                    {
                        versions.Add(this.configuration.VersionInfo[element.LocalVersionId]);
                    }

                    return versions.Select(x => x.Id);
                case SortConditions.LastViewReversed:
                    var revlicenses = this.configuration.VersionLicenseInfo.Values.OrderBy(x => x.LastViewed).ToList();
                    List<IVersionInfoLocal> revversions = new List<IVersionInfoLocal>();
                    foreach (var element in revlicenses)
                    {
                        revversions.Add(this.configuration.VersionInfo[element.LocalVersionId]);
                    }

                    return revversions.Select(x => x.Id);
                case SortConditions.PublisherName:
                    // The publisher sort uses the invariant culture, so the order does not depend
                    // on the device locale. A PublisherId missing from PublisherInfo throws during
                    // enumeration.
                    return this.configuration.VersionInfo.Values.OrderBy(x => this.configuration.PublisherInfo[x.PublisherId].Name, StringComparer.InvariantCulture).Select(x => x.Id);
                case SortConditions.PublisherNameReversed:
                    return this.configuration.VersionInfo.Values.OrderByDescending(x => this.configuration.PublisherInfo[x.PublisherId].Name, StringComparer.InvariantCulture).Select(x => x.Id);
                case SortConditions.TitleName:
                    // Versions without MetaInfo are left out of both title sorts. The query is
                    // deferred, so it reads VersionInfo only when the caller enumerates it.
                    return this.configuration.VersionInfo.Values.Where(z => z.MetaInfo != null).OrderBy(x => x.MetaInfo.Title).Select(x => x.Id);
                case SortConditions.TitleNameReversed:
                    return this.configuration.VersionInfo.Values.Where(z => z.MetaInfo != null).OrderByDescending(x => x.MetaInfo.Title).Select(x => x.Id);
                default:
                    return this.configuration.VersionInfo.Values.Select(x => x.Id);
            }
        }

        /// <summary>
        /// Gets the targeted version.
        /// </summary>
        /// <param name="versionId">The version identifier.</param>
        /// <returns>Returns the target Version.</returns>
        public IVersionInfoLocal GetTargetVersion(int versionId)
        {
            // A downloaded version that can be migrated from takes precedence. Only when there is
            // none is the source of a partial download used.
            IVersionInfoLocal migrateableDownload = this.CheckForMigrateableDownload(versionId);
            IVersionInfoLocal targetVersion = null;
            if (migrateableDownload != null)
            {
                targetVersion = migrateableDownload;
            }
            else if (this.GetPartialDownload(versionId).FromVersion != string.Empty)
            {
                // Matches the version whose ref string equals the FromVersion stored in the
                // partial-download record. First throws if no version matches.
                targetVersion = this.configuration.VersionInfo.First(x => x.Value.VersionRef.ToString() == this.GetPartialDownload(versionId).FromVersion).Value;
            }

            return targetVersion;
        }

        public RALROZA.Utility.Enums.Status DeleteUserContent(int versionId, string libraryPath)
        {
            try
            {
                var version = configuration.VersionInfo[versionId];
                // Builds the path library/userUID/titleRef/versionRef for the initialised user,
                // the same layout as the value half of GetContentPaths.
                var stringPath = Path.Combine(libraryPath, this.configuration.InitializedUser.UserUID, version.TitleRef.ToString(), version.VersionRef.ToString());
                this.configuration.DeleteUserContent(version.Id, stringPath);
                return RALROZA.Utility.Enums.Status.Success;
            }
            catch (Exception ex)
            {
                // Errors are written to the console, not to the log, and reported only as
                // Status.Error.
                Console.WriteLine(ex.ToString());
                return RALROZA.Utility.Enums.Status.Error;
            }
        }

        /// <summary>
        /// Determines whether the specified version can be accessed, checking with the server when required.
        /// </summary>
        /// <param name="versionId">The version identifier.</param>
        /// <param name="requestSsAccess">Whether access should be requested from the server.</param>
        /// <param name="softCheck">Whether this is a soft check that does not consume offline logins.</param>
        /// <param name="currentNetworkStatus">The current network status.</param>
        /// <param name="storageFolder">The storage folder.</param>
        /// <returns>Returns the access result.</returns>
        public Enums.AccessResult CanAccessVersion(int versionId, bool requestSsAccess, bool softCheck, Enums.NetworkStatus currentNetworkStatus, string storageFolder)
        {
            // The local check comes first and decides whether the server is consulted at all. Only
            // the three offline results below lead to an online check.
            Enums.AccessResult access = this.configuration.CanAccessVersion(versionId, storageFolder);
            // These three results mean access was decided from offline data.
            // OfflineLoginsExhausted and OfflineTimeExpired are also overridden to Success when
            // the network is usable.
            bool needsOnlineCheck = access == Enums.AccessResult.OfflineSuccess || access == Enums.AccessResult.OfflineLoginsExhausted || access == Enums.AccessResult.OfflineTimeExpired;
            // Unreachable and Unknown keep the offline result. On any other network status the
            // result is reset to Success before the server is asked.
            if (needsOnlineCheck && currentNetworkStatus != Enums.NetworkStatus.Unreachable && currentNetworkStatus != Enums.NetworkStatus.Unknown)
            {
                access = Enums.AccessResult.Success;
                if (!requestSsAccess)
                {
                    // The server's status is read only when no access request is planned. When
                    // requestSsAccess is true, RequestSsAccess below takes over this role.
                    StatusCode status = this.syncManager.CheckAccess(this.configuration.VersionInfo[versionId].TitleRef);
                    switch (status)
                    {
                        case StatusCode.SubscriptionActionNeeded:
                            access = Enums.AccessResult.SubscriptionActionNeeded;
                            break;
                        case StatusCode.SubscriptionExpired:
                            access = Enums.AccessResult.SubscriptionNeeded;
                            break;
                        case StatusCode.SubscriptionWarning:
                            access = Enums.AccessResult.SubscriptionWarning;
                            break;
                        case StatusCode.NoAccess:
                        case StatusCode.NoSubscription:
                            {
                                access = Enums.AccessResult.RequestAccess;
                                string requestNote = requestSsAccess ? "Will request access from SS." : string.Empty;
                                if (softCheck)
                                {
                                    Log.Warn($"The SS action returned {status} and the resulting access was {access}... {requestNote}");
                                }

                                break;
                            }

                        case StatusCode.InsufficientAccount:
                            access = Enums.AccessResult.FailZeroBalance;
                            break;
                        case StatusCode.Success:
                        case StatusCode.AccessRenewed:
                            // A confirmed server status resets the stored offline counters.
                            this.configuration.ResetOfflineAccessValues();
                            access = Enums.AccessResult.Success;
                            break;
                        // Unlisted statuses leave access at the Success set above, and the error
                        // is only logged.
                        default:
                            Log.Error($"Could not validate SS Access... The SS action returned {status} and the resulting access was {access}... Will decrement if OfflineSuccess or request access from SS.");
                            break;
                    }
                }
            }

            // Decrements only when offline access was granted locally on a hard check. With a
            // usable network the value was already reset to Success, so this runs only when the
            // network is Unreachable or Unknown.
            if (requestSsAccess && access == Enums.AccessResult.OfflineSuccess && !softCheck)
            {
                this.configuration.DecrementOfflineLogins(versionId);
            }
            else if (requestSsAccess)
            {
                // RequestAccess can reach this point only from the local check, because the server
                // switch above runs only when requestSsAccess is false.
                if (access == Enums.AccessResult.Success || access == Enums.AccessResult.RequestAccess)
                {
                    Enums.AccessResult requested = this.RequestSsAccess(versionId);
                    // OfflineLoginFailure is what RequestSsAccess returns for any unmapped server
                    // status. If the earlier result was Success, access falls back to offline use
                    // and costs one offline login unless this is a soft check. Example: a hard
                    // check, local OfflineSuccess, an online network and an unmapped request reply
                    // end as OfflineSuccess with one login decremented.
                    if (requested == Enums.AccessResult.OfflineLoginFailure && access != Enums.AccessResult.RequestAccess)
                    {
                        access = Enums.AccessResult.OfflineSuccess;
                        if (!softCheck)
                        {
                            this.configuration.DecrementOfflineLogins(versionId);
                        }
                    }
                    else
                    {
                        access = requested;
                    }
                }
            }

            return access;
        }

        /// <summary>
        /// Gets the migrations whose source version is downloaded, newest first.
        /// </summary>
        /// <param name="availableMigs">The available migrations.</param>
        /// <returns>Returns the executable migrations.</returns>
        public IEnumerable<IMigrationSet> GetExecutableMigrations(IEnumerable<IMigrationSet> availableMigs)
        {
            // ToList takes a snapshot of the input first. The filter and the newest-first ordering
            // by source version date run only when the result is enumerated.
            return availableMigs.ToList().Where(x => this.configuration.VersionInfo[x.VersionFrom].IsDownloaded).OrderByDescending(x => this.configuration.VersionInfo[x.VersionFrom].MetaInfo.Date);
        }

        /// <summary>
        /// Gets the migrations available for the specified version.
        /// </summary>
        /// <param name="versionId">The version identifier.</param>
        /// <returns>Returns the incomplete migrations.</returns>
        public IEnumerable<IMigrationSet> GetAvailableMigrations(int versionId)
        {
            // Stored sets that are not complete are returned directly. Every stored source,
            // complete or not, is excluded from the new candidates, so each source version is
            // checked against the server only once.
            List<IMigrationSet> available = new List<IMigrationSet>();
            List<IMigrationSet> existing = this.configuration.GetMigrationSet(versionId).ToList();
            available.AddRange(existing.Where(x => !x.IsComplete));
            HashSet<int> hashVersions = new HashSet<int>(existing.Select(y => y.VersionFrom));

            // Candidates are other versions of the same title dated no later than the target,
            // whose source has no stored migration set yet. Example: target 10 with stored sets
            // from 7, and versions 8, 9 and 12 where 12 is dated later, gives candidates 8 and 9.
            var candidates = this.configuration.VersionInfo.Values.Where(x => x.Id != versionId
                && x.TitleId == this.configuration.VersionInfo[versionId].TitleId
                && !hashVersions.Contains(x.Id)
                && this.configuration.VersionInfo[x.Id].MetaInfo.Date <= this.configuration.VersionInfo[versionId].MetaInfo.Date);

            foreach (IVersionInfoLocal candidate in candidates)
            {
                if (candidate.IsDownloaded)
                {
                    // Only downloaded candidates are checked, since a migration needs its source
                    // content on disk.
                    bool migrationAvailable = this.syncManager.IsMigrationAvailable(this.configuration.VersionInfo[candidate.Id].VersionRef, this.configuration.VersionInfo[versionId].VersionRef, out _);
                    MigrationSet migration = new MigrationSet(candidate.Id, versionId, this.configuration.InitializedUser.Id, false);
                    // The set is stored as complete when no migration is available, so the
                    // exclusion above keeps the candidate from being queried again.
                    migration.IsComplete = !migrationAvailable;
                    this.configuration.InsertMigrationSet(migration);
                    // Waits half a second after each stored set, so the total time grows with the
                    // number of downloaded candidates.
                    Thread.Sleep(500);
                    if (!migration.IsComplete)
                    {
                        available.Add(migration);
                    }
                }
            }

            return available;
        }

        /// <summary>
        /// Gets the versions belonging to the specified title.
        /// </summary>
        /// <param name="titleId">The title identifier.</param>
        /// <returns>Returns the versions keyed by id.</returns>
        public Dictionary<int, IVersionInfoLocal> GetVersionsForTitle(int titleId)
        {
            // Returns a new dictionary, so changes the caller makes to it do not affect
            // VersionInfo.
            return this.configuration.VersionInfo.Where(x => x.Value.TitleId == titleId).ToDictionary(x => x.Key, y => y.Value);
        }

        /// <summary>
        /// Loads the splash pages and the more info resources of the specified version.
        /// </summary>
        /// <param name="versionId">The version identifier.</param>
        public void HandleMoreInfos(int versionId)
        {
            try
            {
                IVersionInfoLocal version = this.configuration.VersionInfo[versionId];
                // ValidateA runs before IsA is read, and the Value from IsA is the storage key
                // used to open the pipeline below.
                this.configuration.ValidateA(version.Id);
                string fsKey = this.configuration.IsA(version.Id).Value;
                // The splash pages are refreshed from the server before the pipeline is opened, so
                // this happens even when the early return below is taken.
                this.configuration.UpdateSplashpage(this.configuration.VersionInfo[versionId].TitleId, this.syncManager.SplashRequest(this.configuration.VersionInfo[versionId].TitleRef));

                using (IComPipeLine compPipeline = this.fileManager.NewContentStorage(fsKey, this.configuration.TitleInfo[version.TitleId].TitleRef.ToString(), version.VersionRef.ToString()))
                {
                    try
                    {
                        // A non-empty MoreInfo means the version was already indexed. Returning
                        // inside the using block still disposes the pipeline.
                        if (!string.IsNullOrEmpty(version.MoreInfo))
                        {
                            return;
                        }

                        if (compPipeline.GetResourcesByType(ResourceType.MoreInfo).Any())
                        {
                            // The first MoreInfo resource is decoded as UTF-8 JSON and kept on the
                            // version before it is parsed.
                            version.MoreInfo = new UTF8Encoding().GetString(compPipeline.GetResourcesByType(ResourceType.MoreInfo).First().Value);
                            JObject moreInfo = JObject.Parse(version.MoreInfo);
                            List<int> resourceIds = new List<int>();
                            // Expects an "items" array. Each object entry adds its "id", converted
                            // from its text, so {"items":[{"id":"12"},{"id":3}]} yields 12 and 3.
                            // Entries that are not objects are skipped, and a non-numeric id
                            // throws FormatException.
                            for (int i = 0; i < ((JArray)moreInfo["items"]).Count; i++)
                            {
                                if (moreInfo["items"][i] is JObject item)
                                {
                                    resourceIds.Add(Convert.ToInt32(item.Property("id").Value.ToString()));
                                }
                            }

                            IEnumerable<IResource> resources = compPipeline.GetAboutResources(resourceIds);
                            this.configuration.AddAboutListResource(version.Id, resources);
                        }
                        else
                        {
                            // With no MoreInfo resource an empty string is stored. Because the
                            // early return tests IsNullOrEmpty, the version is checked again on a
                            // later call.
                            version.MoreInfo = string.Empty;
                        }

                        // Saves MoreInfo so that later calls take the early return.
                        this.configuration.UpdateVersion(version.Id, version.MoreInfo);
                    }
                    catch (Exception ex)
                    {
                        // The pipeline is disposed here and again by the using block, and the
                        // exception is rethrown to the outer catch.
                        compPipeline.Dispose();
                        Log.Error("More infos failure", ex);
                        throw;
                    }
                }
            }
            catch (Exception ex)
            {
                // All failures, including the rethrow above, end here and are only logged, so
                // callers such as IndexDownload and GetSplashPages never see an exception from
                // this method.
                this.logger.Error("Error getting more info: " + ex.Message + "||" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Imports the book.
        /// </summary>
        /// <param name="filepath">The RALROZA File path.</param>
        /// <param name="localVersion">The local version.</param>
        /// <param name="pool">The pool the book is being added to</param>
        /// <param name="sync">The configured ISyncmanager required to communicate with SS</param>
        /// <returns>Returns whether the book was imported.</returns>
        public bool ImportBook(string filepath, out int localVersion, BookPool pool, ISyncManager sync)
        {
            // The pool does the import and writes the new version id to localVersion. This
            // presenter adds only its configuration.
            return pool.AddBookToLibrary(filepath, out localVersion, sync, this.configuration);
        }

        /// <summary>
        /// Indexes the download.
        /// </summary>
        /// <param name="versionId">The version identifier.</param>
        public void IndexDownload(int versionId)
        {
            Stopwatch stopWatch = new Stopwatch();
            try
            {
                stopWatch.Start();
                this.HandleMoreInfos(versionId);
                // The forced collection runs inside the timed span, so its time is included in the
                // logged duration.
                GC.Collect();
                stopWatch.Stop();
                // Minutes, Seconds and Milliseconds are the components of the elapsed time, not
                // totals. For example, 75.25 s is logged as 1, 15 and 250, and any whole hours are
                // dropped.
                LogClass.Instance().LogValue(TableRef.VERSION, DlActions.VersionIndexV2, 0, 1, 1, stopWatch.Elapsed.Minutes, stopWatch.Elapsed.Seconds, stopWatch.Elapsed.Milliseconds);
            }
            catch (Exception ex)
            {
                this.logger.Error("Error Indexing: " + ex.Message + "||" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Determines whether [is book downloaded] [the specified version].
        /// </summary>
        /// <param name="version">The version.</param>
        /// <returns>
        ///   <c>true</c> if [is book downloaded] [the specified version]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsBookDownloaded(int version)
        {
            IDownloadStateInfoLocal downloadInfo = null;
            // The record is loaded only when the configuration reports a partial-download state.
            // Without one the method returns false.
            if (this.GetPartialDownloadState(version))
            {
                downloadInfo = this.configuration.GetPartialDownload(version, string.Empty);
            }

            if (downloadInfo == null)
            {
                return false;
            }
            else if (this.configuration.VersionInfo.ContainsKey(version))
            {
                // RowCTR of -1 with RowTotal of 1 is the finished marker that StartUcSync writes.
                // Both branches write the IsDownloaded flag back onto the version, so this check
                // also corrects the stored flag.
                if (downloadInfo.RowCTR == -1 && downloadInfo.RowTotal == 1)
                {
                    this.configuration.VersionInfo[version].IsDownloaded = true;
                    return true;
                }
                else
                {
                    this.configuration.VersionInfo[version].IsDownloaded = false;
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Sets the current version for title.
        /// </summary>
        /// <param name="version">The version.</param>
        public void SetCurrentVersionForTitle(int version)
        {
            // Stores the given version as its title's current version, which is the value
            // GetCurrentVersionForTitle reads back.
            this.configuration.SetTitleCurrentVersion(this.configuration.VersionInfo[version].TitleId, version);
        }

        /// <summary>
        /// Sets the sync manager hashsets.
        /// </summary>
        /// <param name="newVersion">The new version.</param>
        /// <param name="oldVersion">The old version.</param>
        public void SetSyncManagerHashsets(int newVersion, int oldVersion)
        {
            IVersionInfoLocal newVersionInfo = this.configuration.VersionInfo[newVersion];
            IVersionInfoLocal oldVersionInfo = this.configuration.VersionInfo[oldVersion];
            // The mapping is read for the old version, since the content being compared is on disk
            // under the old version's folder.
            IA aMapping = this.configuration.GetA(oldVersionInfo.Id);

            // Nothing happens unless the old version has a mapping and is downloaded.
            if (aMapping != null && oldVersionInfo.IsDownloaded)
            {
                string fsKey = aMapping.b;

                using (IComPipeLine compPipeline = this.fileManager.NewContentStorage(fsKey, this.configuration.TitleInfo[oldVersionInfo.TitleId].TitleRef.ToString(), oldVersionInfo.VersionRef.ToString()))
                {
                    HashSet<int> yes;
                    HashSet<int> maybe;
                    HashSet<int> no;
                    // The pipeline is opened but not passed to the call, and the yes, maybe and no
                    // sets it returns are not used here.
                    this.syncManager.GetUpdateDataAndSetHashes(oldVersionInfo.VersionRef, newVersionInfo.VersionRef, out yes, out maybe, out no);
                }
            }
        }

        /// <summary>
        /// Starts the update.
        /// </summary>
        /// <param name="download">The download.</param>
        /// <param name="newVersion">The new version.</param>
        /// <param name="oldVersion">The old version.</param>
        /// <param name="progress">The progress.</param>
        /// <param name="socket">The socket.</param>
        /// <param name="targetFile">The file where the update information will be stored.</param>
        /// <returns>
        /// Returns the status of the update.
        /// </returns>
        public StatusCode StartUpdate(IDownloadStateInfoLocal download, int newVersion, int oldVersion, IProgress<IDownloadStateInfoLocal> progress, ISocket socket, string targetFile)
        {
            try
            {
                var stopWatch = new Stopwatch();
                DateTime fileUpdateStartTime;
                // The start time is used only for the completion log line below.
                fileUpdateStartTime = DateTime.Now;
                stopWatch.Start();
                StatusCode status = StatusCode.Success;
                IVersionInfoLocal newVersionInfo = this.configuration.VersionInfo[newVersion];
                IVersionInfoLocal oldVersionInfo = this.configuration.VersionInfo[oldVersion];
                // A new version without its own IA record is given the old version's b key. If the
                // old version has none either, the exception that follows reaches the outer catch,
                // which deletes the old version.
                IA aMapping = this.configuration.GetA(newVersionInfo.Id);
                if (aMapping == null)
                {
                    aMapping = this.configuration.GetA(oldVersionInfo.Id);
                    // Inserted before the copy so that the pipeline below can open the new
                    // version's storage.
                    this.configuration.InsertA(newVersionInfo.Id, aMapping.b);
                }

                // A fresh update, meaning no partial state or an empty FromVersion, starts by
                // copying the old content folder to the new path. A resumed update skips the copy
                // and works on the files already there.
                if (!this.configuration.GetPartialDownloadState(newVersion) || this.configuration.GetPartialDownload(newVersion, string.Empty).FromVersion == string.Empty)
                {
                    // Without the old content on disk there is nothing to patch, so the old
                    // version record is deleted and the update fails.
                    if (this.fileManager.ConfirmPath(this.configuration.TitleInfo[newVersionInfo.TitleId].TitleRef.ToString(), oldVersionInfo.VersionRef.ToString()))
                    {
                        var oldPath = this.fileManager.CreatePath(this.configuration.TitleInfo[newVersionInfo.TitleId].TitleRef.ToString(), oldVersionInfo.VersionRef.ToString());
                        var newPath = this.fileManager.CreatePath(this.configuration.TitleInfo[newVersionInfo.TitleId].TitleRef.ToString(), newVersionInfo.VersionRef.ToString());

                        this.fileManager.CopyToPath(oldPath, new string[] { newPath });
                    }
                    else
                    {
                        this.Delete(oldVersion, out _);
                        status = StatusCode.FailedToGetFilesToUpdate;
                        return status;
                    }
                }

                // The update is applied in the new version's storage, opened with the mapping key
                // chosen above.
                using (IComPipeLine compPipeline = this.fileManager.NewContentStorage(aMapping.b, this.configuration.TitleInfo[newVersionInfo.TitleId].TitleRef.ToString(), newVersionInfo.VersionRef.ToString()))
                {
                    this.syncManager.StartUpdate(compPipeline, download, this.configuration, out status, progress, socket);

                    // On UploadFailed the new content path is deleted and its IA record removed,
                    // which undoes the copy and the insert done above.
                    if (status == StatusCode.UploadFailed)
                    {
                        System.IO.File.Delete(this.fileManager.CreatePath(this.configuration.TitleInfo[newVersionInfo.TitleId].TitleRef.ToString(), newVersionInfo.VersionRef.ToString()));
                        this.configuration.DeleteA(newVersionInfo.Id);
                        return status;
                    }
                }

                // Dates use MM/dd/yyyy with the 12-hour hh clock. The elapsed value is computed
                // from a fresh DateTime.Now, so it can differ slightly from the end time printed.
                this.logger.Info("FILE UPDATE COMPLETED Start time: " + fileUpdateStartTime.ToString("MM/dd/yyyy hh:mm:ss.fff") + " End time: " + DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss.fff") + " Elapsed Time: " + (DateTime.Now - fileUpdateStartTime).ToString());

                JObject jsonArg = new JObject();
                jsonArg.Add("titleRef", newVersionInfo.TitleRef.ToString());
                jsonArg.Add("versionRef", newVersionInfo.VersionRef.ToString());
                jsonArg.Add("fromTitleRef", oldVersionInfo.TitleRef.ToString());
                jsonArg.Add("fromVersionRef", oldVersionInfo.VersionRef.ToString());

                // A DownloadPatch operation records both the new and the old title and version
                // refs. It is also posted when the update returned a status other than
                // UploadFailed.
                this.PutOperation(Operation.DownloadPatch, jsonArg);
                return status;
            }
            catch (Exception e)
            {
                // Any exception removes the old version and is reported as
                // FailedToGetFilesToUpdate, the same result as a missing old folder.
                this.logger.Error("Could not execute update.", e);
                this.Delete(oldVersion, out _);
                return StatusCode.FailedToGetFilesToUpdate;
            }
        }

        public void UpdateLibrary(Guid publisherRef, string cultureCode, string token, out StatusCode status, IUser user, bool enforceTitleDeletion)
        {
            // The last sync time is stored as a string, with the text of DateTime.MinValue as the
            // default, so the first sync asks for everything.
            DateTime lastSync = DateTime.Parse(this.configuration.GetConfigPairValue(ConfigPairType.SyncLastUpdated, user.Id, DateTime.MinValue.ToString()));

            // The time is taken before the request, so changes made on the server while the
            // request runs still fall inside the next sync window.
            DateTime now = DateTime.UtcNow;
            IRequestSubscribedResponse response = this.syncManager.GetIAPSubscriptions(publisherRef, cultureCode, token, lastSync, out DateTime responseTicks, out status);

            // A missing response or publisher list overrides whatever status the call returned.
            if (response?.AvailablePublishers == null)
            {
                status = StatusCode.FailedToGetPublisherInformation;
                return;
            }

            // The data is stored and the sync time advanced only on Success, so a failed sync is
            // retried from the same last-sync time.
            if (status == StatusCode.Success)
            {
                this.configuration.StoreAndConfigure(response.AvailablePublishers, responseTicks, user, enforceTitleDeletion, response.UserSubscriptionPlan);
                this.configuration.AddOrUpdateConfigPairValue(ConfigPairType.SyncLastUpdated, user.Id, now.ToString());
            }
        }
        #endregion
        public void SetLocalDownloaded(int versionId)
        {
            // Marks the version downloaded in the configuration. FinishDownload calls this as its
            // last step.
            this.configuration.SetLocalDownloaded(versionId);
        }

        public IDownloadStateInfoLocal GetPartialDownload(int versionId)
        {
            // Equivalent to GetDownloadState. The record's FromVersion is what IsUpdate,
            // GetTargetVersion and StartUpdate read.
            return this.configuration.GetPartialDownload(versionId, "");
        }

        public string GetDownloadPath(string libraryPath, int versionId)
        {
            // Same folder layout as the key half of GetContentPaths, but placed under the given
            // library path with Path.Combine.
            return Path.Combine(libraryPath, this.configuration.TitleInfo[this.configuration.VersionInfo[versionId].TitleId].TitleRef.ToString(), this.configuration.VersionInfo[versionId].VersionRef.ToString());
        }

        public void SetDownloadAsPaused(int version)
        {
            this.configuration.SetDownloadAsPaused(version);
        }

        public Enums.Status StartUcSync(ref IDownloadStateInfoLocal downloadInfo, IProgress<IDownloadStateInfoLocal> progress, IBookClass book, IUser user, ISocket socket, Enums.NetworkStatus currentNetworkStatus, string storageFolder)
        {
            try
            {
                // The exception is caught by the WebException handler below, so an unreachable
                // network results in RequestSSAccess.
                if (currentNetworkStatus == Enums.NetworkStatus.Unreachable)
                {
                    throw new System.Net.WebException("Could not reach remote server");
                }

                // The state is reset to an unpaused Update at 0 of 1 and reported before the
                // access check, so the view shows the sync as started.
                downloadInfo.DownloadType = Enums.DownloadType.Update;
                downloadInfo.RowCTR = 0;
                downloadInfo.RowTotal = 1;
                downloadInfo.IsPaused = false;
                progress.Report(downloadInfo);
                // A soft check with requestSsAccess true: access may be requested from the server,
                // but no offline login is decremented.
                if (this.CanAccessVersion(downloadInfo.VersionId, true, true, currentNetworkStatus, storageFolder) != Enums.AccessResult.Success)
                {
                    return Enums.Status.NoAccess;
                }

                // The version used for the operation comes from book.VersionId, not from
                // downloadInfo.VersionId.
                StatusCode uploadResult = this.syncManager.UploadNewActions(downloadInfo, progress, this.configuration, book.MetaUserContent, book.UserContent, user);
                IVersionInfoLocal version = this.configuration.VersionInfo[book.VersionId];
                JObject jsonArg = new JObject();
                jsonArg.Add("titleRef", version.TitleRef.ToString());
                jsonArg.Add("versionRef", version.VersionRef.ToString());

                // The UploadUserContent operation is recorded before the upload result is
                // examined, so it is posted for failed uploads too.
                this.PutOperation(Operation.UploadUserContent, jsonArg);

                // Upload statuses map to view statuses here. Any status not listed is treated as
                // success.
                if (uploadResult == StatusCode.FailedToGetPublisherInformation)
                {
                    return Enums.Status.RequestSSAccess;
                }

                if (uploadResult == StatusCode.FailedToGetFilesToUpdate)
                {
                    return Enums.Status.Error;
                }

                if (uploadResult == StatusCode.NoSubscription)
                {
                    return Enums.Status.NoAccess;
                }

                // RowCTR of -1 with RowTotal of 1 is the finished marker that IsBookDownloaded
                // tests. The stage becomes IndexPartialContent and the state is saved.
                downloadInfo.RowCTR = -1;
                downloadInfo.RowTotal = 1;
                downloadInfo.DownloadType = Enums.DownloadType.IndexPartialContent;
                this.configuration.SetLocalDownloadState(downloadInfo, progress, socket, false);
                return Enums.Status.Success;
            }
            catch (System.Net.WebException e)
            {
                // Network failures, including the unreachable case above, ask the view to request
                // access instead of reporting an error.
                Log.Error("UC Sync failed with exception.", e);
                return Enums.Status.RequestSSAccess;
            }
            catch (Exception e)
            {
                Log.Error("UC Sync failed with exception.", e);
                return Enums.Status.Error;
            }
        }
        #region privatemethods
        private Enums.AccessResult RequestSsAccess(int versionId)
        {
            // Requests access for the title and version refs and maps the reply to an access
            // result.
            StatusCode status = this.syncManager.RequestAccess(this.configuration.TitleInfo[this.configuration.VersionInfo[versionId].TitleId].TitleRef, this.configuration.VersionInfo[versionId].VersionRef);

            switch (status)
            {
                case StatusCode.Success:
                    // A granted request refreshes the title's offline time.
                    this.configuration.UpdateOfflineTime(this.configuration.VersionInfo[versionId].TitleId);
                    return Enums.AccessResult.Success;
                case StatusCode.InsufficientAccount:
                    return Enums.AccessResult.FailZeroBalance;
                case StatusCode.SubscriptionActionNeeded:
                case StatusCode.SubscriptionExpired:
                case StatusCode.NoSubscription:
                    return Enums.AccessResult.SubscriptionNeeded;
                case StatusCode.SubscriptionWarning:
                    return Enums.AccessResult.SubscriptionWarning;
                // Every unlisted status becomes OfflineLoginFailure, which CanAccessVersion treats
                // as a cue to fall back to offline access.
                default:
                    return Enums.AccessResult.OfflineLoginFailure;
            }
        }
        #endregion

        public void DeleteLicensing(int versionId, bool enforceDeletion)
        {
            // Passes the version and the enforceDeletion flag to the configuration unchanged.
            this.configuration.DeleteLicensing(versionId, enforceDeletion);
        }

        public Tuple<byte[], byte[]> GetSplashPages(int dataVersionId, Enums.NetworkStatus currentNetwork)
        {
            // Missing splash pages are fetched only on WifiCapable or HighSpeedInternet networks.
            // On any other network the stored pages are returned as they are, possibly empty.
            if (currentNetwork == Enums.NetworkStatus.WifiCapable || currentNetwork == Enums.NetworkStatus.HighSpeedInternet)
            {
                ITitleInfoLocal titleInfo = this.configuration.TitleInfo[this.configuration.VersionInfo[dataVersionId].TitleId];
                // A null or zero-length image in either orientation triggers HandleMoreInfos,
                // which requests the splash pages again.
                if (titleInfo.SplashpageLandscape == null || titleInfo.SplashpageLandscape.Length == 0 || titleInfo.SplashpagePortrait == null || titleInfo.SplashpagePortrait.Length == 0)
                {
                    this.HandleMoreInfos(dataVersionId);
                }
            }

            // Reads the stored pages in all cases, so a refresh that failed inside HandleMoreInfos
            // still returns what was stored before.
            return this.configuration.GetSplashPages(dataVersionId);
        }

        public bool IsCurrentlyMigrating(HashSet<int> allVersion, int targetVersion)
        {
            if (!this.configuration.VersionInfo.ContainsKey(targetVersion))
            {
                return false;
            }

            // True when any version of the target's title, the target itself included, is in the
            // given set.
            return this.configuration.TitleInfo[this.configuration.VersionInfo[targetVersion].TitleId].Versions.Select(x => x.Id).Intersect(allVersion).Any();
        }

        public IEnumerable<ILibraryCell> GetFlowedAvailableTitles(ISubscribedPublisherInfo pubInfo, bool reversed, ObdevexBatch batch)
        {
            return this.SortCells(pubInfo, reversed, batch).ToList();
        }

        private IEnumerable<ILibraryCell> SortCells(ISubscribedPublisherInfo pubInfo, bool reversed, ObdevexBatch batch)
        {
            // Loads the store cells for the publisher. Their order is kept, and the loop below
            // only numbers them.
            IEnumerable<ILibraryCell> cells = this.configuration.GetLibraryCells(pubInfo, null, Enums.LibraryCellType.StoreLibraryCell);

            int counter = 0;
            // Next starts one after TargetMainId, except that 0 starts at 0, so 19 gives 20. Prev
            // steps back one batch and stops at zero, so 30 with a batch of 20 gives 10 and 5
            // gives 0. Any other action starts at 0.
            if (batch.Action == ObdevexAction.Next)
            {
                counter = batch.TargetMainId == 0 ? 0 : batch.TargetMainId + 1;
            }
            else if (batch.Action == ObdevexAction.Prev)
            {
                counter = Math.Max(0, batch.TargetMainId - batch.BatchSize);
            }

            List<ILibraryCell> criteria = cells.ToList();
            // Every cell gets the same range, 0 to TotalTitles minus 1, and only Index differs.
            int last = pubInfo.TotalTitles - 1;
            foreach (var list in criteria)
            {
                // The cast throws InvalidCastException if the configuration returns any
                // ILibraryCell other than LibraryCell.
                LibraryCell libCell = (LibraryCell)list;
                libCell.IndexFirst = 0;
                libCell.IndexLast = last;
                libCell.Index = counter;
                counter++;
            }

            return criteria;
        }

        public void PutOperation(Operation operation, JObject jsonArgs)
        {
            this.syncManager.PutOperation(operation, jsonArgs);
        }

        public ITitleInfoLocal GetTitleInfo(int id)
        {
            return this.configuration.TitleInfo[this.configuration.VersionInfo[id].TitleId];
        }

        public IEnumerable<ITitleInfoLocal> FlowTitles(ObdevexAction action, int targetMainId, int batchSize, string tableQuery, IEnumerable<string> excludeTitles)
        {
            // Excluded titles are matched on the text of their TitleRef.
            HashSet<string> hashTits = new HashSet<string>(excludeTitles);
            IEnumerable<ITitleInfoLocal> titleInfos = this.configuration.TitleInfo.Values.AsEnumerable();

            // ToLower on both sides makes the title match case-insensitive, and an empty query
            // keeps every title.
            titleInfos = titleInfos.Where(x => !hashTits.Contains(x.TitleRef.ToString()) && x.TitleName.ToLower().Contains(tableQuery.ToLower()));

            if (action == ObdevexAction.Next || action == ObdevexAction.Publisher)
            {
                // Next and Publisher read forward from TargetMainId, so 20 with a batch of 10
                // gives items 20 to 29 in dictionary enumeration order.
                titleInfos = titleInfos.Skip(targetMainId).Take(batchSize);
            }
            else
            {
                // Any other action reads the batch that ends before TargetMainId. With 30 and a
                // batch of 20 this skips 10 and takes 20. With 5 and a batch of 20 it skips 0 and
                // takes 5.
                titleInfos = titleInfos.Skip(targetMainId - batchSize < 0 ? 0 : (targetMainId - batchSize)).Take(targetMainId - batchSize < 0 ? targetMainId : batchSize);
            }

            return titleInfos.ToArray();
        }

        public ISubscribedPublisherInfo FlowNextNAvailableTitles(Guid defaultPublisher, ObdevexBatch batch)
        {
            ISubscribedPublisherInfo subPub = null;
            // An empty publisher guid skips the server call and returns null, and the status from
            // the call is discarded.
            if (defaultPublisher != Guid.Empty)
            {
                subPub = this.syncManager.FlowNextNAvailableTitles(defaultPublisher, batch, out StatusCode status);
            }

            return subPub;
        }

        public void DeleteOutdatedVersions()
        {
            foreach (var titleInfo in this.configuration.TitleInfo)
            {
                // Titles with at most one downloaded version are left alone.
                if (titleInfo.Value.Versions.Count(x => x.IsDownloaded) > 1)
                {
                    // Keeps the downloaded version with the highest id and deletes the rest. Ids
                    // 4, 7 and 9 keep 9 and delete 7 and 4. Delete logs failures, and the status
                    // it returns is ignored.
                    foreach (var version in titleInfo.Value.Versions.OrderByDescending(x => x.Id).Where(x => x.IsDownloaded).Skip(1))
                    {
                        this.Delete(version.Id, out StatusCode stat);
                    }
                }
            }
        }

        public bool CreateUserFavouriteTitle(int titleId)
        {
            return this.configuration.CreateUserFavouriteTitle(titleId);
        }

        public bool DeleteUserFavouriteTitle(int titleId)
        {
            return this.configuration.DeleteUserFavouriteTitle(titleId);
        }

        public void UploadUserBook(string dataBookName, byte[] dataBookBytes, string fileName, out StatusCode status)
        {
            this.syncManager.UploadUserBook(dataBookName, dataBookBytes, fileName, out status);
        }


        public IEnumerable<IUserUploadedTitle> GetUserUploadedTitles()
        {
            return this.configuration.GetUserUploadedTitles();
        }

        public IEnumerable<IUserUploadedTitle> HandleUserProcessingTitles()
        {
            // A failed request gives an empty array, so callers need no null check.
            var responce = this.syncManager.GetProcessingUserTitles(out StatusCode status);
            if (status != StatusCode.Success)
            {
                return new IUserUploadedTitle[] { };
            }

            return this.configuration.HandleProcessingUserUploadedTitles(responce.UploadedTitles);
        }

        public void DeleteUserUploadedTitle(int titleId)
        {
            // Takes the first version of the title. If none exists, FirstOrDefault yields the
            // default key 0, and that key is then looked up.
            var id = this.configuration.VersionInfo.FirstOrDefault(x => x.Value.TitleId == titleId).Key;
            var version = this.configuration.VersionInfo[id];
            Guid? tableGuid = this.configuration.GetUserUploadedTitles().FirstOrDefault(x => x.TitleId == version.TitleId)?.TableGuid;
            // Titles that are not in the user's uploaded list are skipped silently, and no server
            // call is made.
            if (!tableGuid.HasValue)
            {
               return;
            }

            this.syncManager.DeleteUserTitle(tableGuid ?? Guid.Empty, out StatusCode status);

            // A failed server delete throws, and the local record is kept.
            if (status != StatusCode.Success)
            {
                throw new Exception("Failed to remove book from account!");
            }

            // The local record is removed only after the server confirmed the delete.
            this.configuration.HandleDeleteUserUploadedTitle(tableGuid ?? Guid.Empty);
        }

        public IPaidSubscriptionDefinition GetUserSubscriptionPlan()
        {
            return this.configuration.GetUserSubscriptionPlan();
        }
    }
}
