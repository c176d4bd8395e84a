/*
 * Stores and caches one user's offline library in a SQLite connection: publishers, titles,
 * versions and their per-user licenses, plus users, devices, settings, migration sets, branding
 * and announcements. The constructor creates the tables through Load, and Initialize(user) fills
 * the public id-keyed dictionaries, then trims VersionInfo and TitleInfo to entries the user holds
 * a license for. Most user-scoped methods throw until InitializedUser is set. StoreAndConfigure
 * takes a server payload, matches it by Guid ref against stored rows, and sorts every item into
 * new, updated or deleted lists. StoreAccessChanges writes those lists in one transaction, and a
 * final Initialize reloads the dictionaries. Download progress lives in per-version ".dat" text
 * files under downloadsPath rather than in the database, and offline access is decided from cached
 * licenses by CanAccessVersion and CheckTitleDates.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.IO;
using System.Text;
using System.Threading;
using RALROZA.Common;
using RALROZA.Interfaces;
using RALROZA.Model.Attributes;
using RALROZA.Model.Interfaces.Configuration;
using RALROZA.Model.sqlitenet.Content;
using RALROZA.Utility;
using RALROZA.Utility.Enums;
using Model.Configuration;
using Common.Utility;
using IFileManager = RALROZA.Interfaces.IFileManager;
using System.Reflection;
using Model.Announcement;
using Common.Communication;
using Common.Announcement;
using Interfaces.Model.Announcement;

namespace RALROZA.Model.sqlitenet.Configuration
{
    /// <summary>
    /// Implements IConfiguration over one SQLiteConnection. Initialize and StoreAndConfigure build
    /// new dictionary objects and assign them to the public properties instead of mutating the old
    /// ones, so a reference a caller took earlier keeps the old contents after either call.
    /// </summary>
    public class Configuration : IConfiguration
    {
        #region Properties
        /// <summary>
        /// Root folder name passed first to FileManager path helpers in DeleteVersion. Shared
        /// version content is looked for under Library/titleRef/versionRef and per-user content
        /// under Library/userUid/titleRef/versionRef.
        /// </summary>
        private const string LIBRARY_CONSTANT = "Library";
        /// <summary>
        /// Appears only in the log text of StoreAndConfigure's outer catch; the retry count of
        /// StoreAccessChanges is a separate counter with its own limit of 100.
        /// </summary>
        private const int MAX_ATTEMPTS = 5;
        /// <summary>
        /// Composite format filled by string.Format in GetVersionForTitle: the title id goes in
        /// bare and the version id inside quotes, so titleId 3 and versionId 7 give "... TITLEID  =
        /// 3 AND Id  = '7';".
        /// </summary>
        private const string FIND_VERSION_FOR_TITLE = "SELECT * FROM VERSIONS WHERE TITLEID  = {0} AND Id  = '{1}';";
        /// <summary>
        /// Uses positional ? parameters that ForgetUser binds in order: first the user id, then the
        /// device Guid string.
        /// </summary>
        private const string DELETE_USERVALUE = "DELETE FROM USERVALUE WHERE USERID = ? AND deviceGuid = ?;";
        /// <summary>
        /// Removes every UserValue row for the user whatever the device, so afterwards no device
        /// links back to that user.
        /// </summary>
        private const string FORGET_EVERYWHERE = "DELETE FROM USERVALUE WHERE USERID = {0};";
        /// <summary>
        /// Matches the server UID exactly and the library key exactly; the two ? parameters are
        /// bound in that order by GetLocalUserByUidAndLibrary.
        /// </summary>
        private const string FIND_USER_BY_UID = "SELECT * FROM User WHERE User.UserUID = ? AND User.LibraryKey = ?";
        /// <summary>
        /// COLLATE NOCASE makes both the user name and the library key match regardless of letter
        /// case, so "ABC" and "abc" find the same row.
        /// </summary>
        private const string FIND_USER_U_AND_L = "SELECT * FROM User WHERE User.Value = ? COLLATE NOCASE AND User.LibraryKey = ? COLLATE NOCASE";
        /// <summary>
        /// The join returns one User row per UserValue row linked to the given device.
        /// </summary>
        private const string FIND_REMEMBER_ME = "SELECT * FROM User JOIN UserValue ON USER.ID = UserValue.USERID WHERE UserValue.DEVICEGUID = ?;";
        /// <summary>
        /// Filled with InitializedUser.Id by string.Format; GetCurrentActivities and
        /// GetLastActivity share it.
        /// </summary>
        private const string CURRENT_ACTIVITIES = "SELECT * FROM Activity WHERE UserId = {0}";
        /// <summary>
        /// Filled with InitializedUser.Id and run through Execute by DeleteCurrentActivities.
        /// </summary>
        private const string DELETE_CURRENT_ACTIVITIES = "DELETE FROM Activity WHERE UserId = {0}";
        /// <summary>
        /// Key used only by AbsorbBranding to open the branding database file.
        /// </summary>
        private const string BRANDING_KEY = "<branding-database-key>";
        private const string CIPHER_LICENSE_PRAGMA = "PRAGMA cipher_license = '<cipher-license>';";

        /// <summary>
        /// The single connection behind every query and write here. The constructor gives it a
        /// two-minute busy timeout.
        /// </summary>
        private readonly SQLite.SQLiteConnection db;
        private readonly ILogManager logger;
        /// <summary>
        /// The single ServerInfo row. Load reads it or creates it, SetLastServerDateTime overwrites
        /// its timestamp, and GetLastServerDateTime reads it.
        /// </summary>
        private ServerInfo serverInfo;
        /// <summary>
        /// Runs from construction onward. SetLocalDownloadState restarts it after each progress
        /// report and uses its elapsed time to throttle reports for on-demand downloads.
        /// </summary>
        private Stopwatch spamProtector;
        /// <summary>
        /// Maps TitleRef to a stored or pending title. StoreAndConfigure rebuilds it from all
        /// Titles rows at its start and clears it at its end, and HandleTitle adds new titles so
        /// that repeats later in the same payload resolve to them.
        /// </summary>
        private Dictionary<Guid, ITitleInfoLocal> titleInfoIdLookup;
        /// <summary>
        /// Maps VersionRef to a stored or pending version, with the same lifetime as
        /// titleInfoIdLookup. HandleVersionAndLicense and SetCurrentVersionWhenOffline both read
        /// it.
        /// </summary>
        private Dictionary<Guid, IVersionInfoLocal> versionInfoLookup;
        /// <summary>
        /// Maps PublisherRef to a stored or pending publisher. StoreAndConfigure fills it and
        /// HandlePublisher adds new publishers to it.
        /// </summary>
        private Dictionary<Guid, IPublisherInfoLocal> localPubIdLookup;
        /// <summary>
        /// Maps TitleRef to the initialized user's title license; Initialize keeps the first row
        /// per ref. HandleTitle checks it to decide between refreshing a license and creating one.
        /// </summary>
        private Dictionary<Guid, ITitleLicense> titleLicenseLookupVersion;
        /// <summary>
        /// Maps VersionRef to the initialized user's version license; Initialize builds it.
        /// HandleVersionAndLicense creates a license only for refs missing here, and
        /// DeleteLicensing removes entries from it.
        /// </summary>
        private Dictionary<Guid, IVersionLicense> versionLicenseLookupVersion;
        /// <summary>
        /// Ids of the user's favourite titles. GetLibraryCells rebuilds it. The three-argument
        /// GetLibraryCell reads it, so GetLibraryCells has to run first or that overload
        /// dereferences a null set.
        /// </summary>
        private HashSet<int> favouriteTitleIds;
        /// <summary>
        /// Folder holding one "&lt;versionId&gt;.dat" download-state file per version, for example
        /// 42.dat for version 42.
        /// </summary>
        private string downloadsPath;

        /// <summary>
        /// Keyed by the local Versions row Id. After Initialize it holds only versions that have a
        /// version license for the user, and it is null before the first Initialize.
        /// </summary>
        public Dictionary<int, IVersionInfoLocal> VersionInfo { get; private set; }
        /// <summary>
        /// Keyed by the local Titles row Id. After Initialize it holds only titles that have a
        /// title license for the user.
        /// </summary>
        public Dictionary<int, ITitleInfoLocal> TitleInfo { get; private set; }
        /// <summary>
        /// Keyed by the local Publishers row Id and, unlike TitleInfo and VersionInfo, not trimmed
        /// to licensed entries.
        /// </summary>
        public Dictionary<int, IPublisherInfoLocal> PublisherInfo { get; private set; }
        /// <summary>
        /// Keyed by local title Id, not by license row Id. Initialize sets each license's
        /// LocalTitleId by matching TitleRef, so TitleLicenseInfo[version.TitleId] is the way to
        /// reach a version's title license.
        /// </summary>
        public Dictionary<int, ITitleLicense> TitleLicenseInfo { get; private set; }
        /// <summary>
        /// Keyed by local version Id, which Initialize sets by matching VersionRef.
        /// </summary>
        public Dictionary<int, IVersionLicense> VersionLicenseInfo { get; private set; }
        /// <summary>
        /// Set by Initialize. Every method that throws "Call to uninitialized config" checks this
        /// property.
        /// </summary>
        public IUser InitializedUser { get; private set; }
        public IFileManager FileManager { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Opens the connection through SqliteHelper.CreateConnection with the file path and key,
        /// then runs the main constructor, so both constructors build the tables in the same way.
        /// </summary>
        public Configuration(string filePath, string key, ILogManager logger, IFileManager filemanager, string downloadsPath, IUser user) 
            : this(SqliteHelper.CreateConnection(filePath, key), logger, filemanager, downloadsPath, user) { }

        /// <summary>
        /// The steps run in a fixed order. The busy timeout is set before any query runs. Load
        /// creates the tables before Initialize reads them. Initialize runs only when a user is
        /// given, so without one every user-scoped call throws until Initialize is called.
        /// </summary>
        public Configuration(SQLite.SQLiteConnection db, ILogManager logger, IFileManager fileManager, string downloadsPath, IUser user = null)
        {
            FileManager = fileManager;
            this.downloadsPath = downloadsPath;
            this.db = db;
            // While another connection holds a lock, SQLite retries for up to two minutes before
            // it reports the database as busy.
            this.db.BusyTimeout = new TimeSpan(0, 2, 0);
            if (this.db == null)
                throw new ArgumentException("IConnection does not contain correct base implementation requires SQLiteConnection");
            this.logger = logger;
            Load();
            if (user != null) Initialize(user);
            spamProtector = new Stopwatch();
            spamProtector.Start();
        }

        #endregion
        #region Caching Functions
        public void AddAboutListResource(int versionId, int resourceId, string content) 
            => db.Insert(new AboutListResources(versionId, resourceId, content));

        /// <summary>
        /// Skips resources whose Value is null and decodes every other byte array as UTF-8 text
        /// before storing it.
        /// </summary>
        public void AddAboutListResource(int versionId, IEnumerable<IResource> list)
        {
            var objects = new List<AboutListResources>();
            foreach (var resource in list)
            {
                if (resource.Value != null)
                    objects.Add(new AboutListResources(versionId, resource.Id, new System.Text.UTF8Encoding().GetString(resource.Value)));
                }
            // Commits every open transaction level first, so the batch insert is not folded into,
            // or later rolled back with, a transaction left open elsewhere on this connection.
            while (db.IsInTransaction) { db.Commit(); }
            db.InsertAll(objects);
        }
        #endregion

        #region Settings Stuff
        /// <summary>
        /// Loads all AppSettings rows into memory and compares DeviceId against the Guid's string
        /// form. When no row matches, it inserts default settings for that device and platform, so
        /// the next call returns the stored row.
        /// </summary>
        public IAppSettings GetSettings(Guid deviceId, Platform currentPlatform)
        {
            var settings = db.Table<AppSettings>().ToList().FirstOrDefault(x => x.DeviceId == deviceId.ToString());
            if (settings != null)
                return settings;
            settings = new AppSettings(deviceId, currentPlatform);
            db.Insert(settings);
            return settings;
        }
        /// <summary>
        /// Works only for the AppSettings type; any other IAppSettings implementation turns into
        /// null through the 'as' cast.
        /// </summary>
        public void SaveSettings(IAppSettings settings)
        {
            db.Update(settings as AppSettings);
        }

        /// <summary>
        /// Copies a cached title into an AvailableTitle stamped with the initialized user's Id. The
        /// publisher and title refs are stored both as Guids and as their string forms, and each of
        /// the title's versions is attached through AssociateVersion.
        /// </summary>
        private global::Model.Configuration.AvailableTitle ParseAvailableTitle(ITitleInfoLocal title)
        {
            if (this.InitializedUser == null)
                throw new Exception("Call to uninitialized config of user function!");

            var localUserId = this.InitializedUser.Id;

            var availableTitle = new global::Model.Configuration.AvailableTitle()
            {
                MasterCode = title.MasterCode,
                ProductCode = title.ProductCode,
                PublisherId = title.PublisherId,
                PublisherRef = title.PublisherRef,
                SplashpageLandscape = title.SplashpageLandscape,
                SplashpagePortrait = title.SplashpagePortrait,
                TitleRef = title.TitleRef,
                UserId = localUserId,
                publisherRef = title.PublisherRef.ToString(),
                titleRef = title.TitleRef.ToString()
            };
            foreach (var version in title.Versions)
                availableTitle.AssociateVersion(version);
            return availableTitle;
        }
        /// <summary>
        /// Builds the AvailableVersion for a cached version in the same way as ParseAvailableTitle,
        /// carrying download state, location, metadata and status, and storing the Guid refs in
        /// string form as well.
        /// </summary>
        private global::Model.Configuration.AvailableVersion ParseAvailableVersion(IVersionInfoLocal version)
        {
            if (this.InitializedUser == null)
                throw new Exception("Call to uninitialized config of user function!");

            var localUserId = this.InitializedUser.Id;

            return new global::Model.Configuration.AvailableVersion()
            {
                PublisherId = version.PublisherId,
                PublisherRef = version.PublisherRef,
                TitleRef = version.TitleRef,
                UserId = localUserId,
                publisherRef = version.PublisherRef.ToString(),
                titleRef = version.TitleRef.ToString(),
                IsDownloaded = version.IsDownloaded,
                Location = version.Location,
                MetaData = version.MetaData,
                VersionStatus = version.VersionStatus,
                MoreInfo = version.MoreInfo,
                TitleId = version.TitleId,
                VersionRef = version.VersionRef,
                versionRef = version.VersionRef.ToString()
            };
        }
        #endregion

        #region Local Sync Stuff
        /// <summary>
        /// Upserts each publisher's sync time separately through the two-argument overload, so a
        /// failure partway leaves the earlier entries written.
        /// </summary>
        public void InsertOrUpdatePublisherSync(Dictionary<Guid, DateTime> results)
        {
            foreach (var res in results)
                InsertOrUpdatePublisherSync(res.Key, res.Value);
        }
        /// <summary>
        /// Upsert keyed on the pair of user and PublisherRef. A new object is always built; when a
        /// stored row matches, its Id is copied onto the new object so Update overwrites that row
        /// instead of adding a second one. The whole table is read into memory to find the match.
        /// </summary>
        public void InsertOrUpdatePublisherSync(Guid publisherRef, DateTime lastSync)
        {
            if (this.InitializedUser == null)
                throw new Exception("Call to uninitialized config of user function!");

            var localUserId = this.InitializedUser.Id;

            var localPublisher = new global::Model.Configuration.AvailablePublisherSync()
            {
                LastSync = lastSync,
                UserId = localUserId,
                PublisherRef = publisherRef
            };

            var dbObj = db.Table<global::Model.Configuration.AvailablePublisherSync>().ToList().FirstOrDefault(x => x.UserId == localUserId && x.PublisherRef == publisherRef);
            if (dbObj != null)
            {
                localPublisher.Id = dbObj.Id;
                db.Update(localPublisher);
            }
            else 
                db.Insert(localPublisher);            
        }
        /// <summary>
        /// Returns one entry per requested ref: the stored LastSync, or DateTime.MinValue for a
        /// publisher never synced for this user. A ref that appears twice in publisherRefs makes
        /// Dictionary.Add throw ArgumentException.
        /// </summary>
        public Dictionary<Guid, DateTime> GetAvailablePublisherDates(IEnumerable<Guid> publisherRefs)
        {
            if (this.InitializedUser == null)
                throw new Exception("Call to uninitialized config of user function!");

            var localUserId = this.InitializedUser.Id;

            var dict = new Dictionary<Guid, DateTime>();

            var syncs = db.Table<global::Model.Configuration.AvailablePublisherSync>().ToList().Where(x => x.UserId == localUserId);

            foreach (var pubRef in publisherRefs)
            {
                var found = syncs.FirstOrDefault(x => x.PublisherRef == pubRef);
                if (found != null)
                    dict.Add(pubRef, found.LastSync);
                else
                    dict.Add(pubRef, DateTime.MinValue);
            }
            return dict;
        }

        #endregion

        #region Offline Login Logic
        /// <summary>
        /// The checks run in order. For a known version, its files are first confirmed under
        /// storageFolder/titleRef/versionRef; if they are missing, the version is deleted and
        /// NotDownloaded is returned. Then come NotOwned, NotDownloaded, Expired,
        /// OfflineLoginLimitReached and Granted. Example: files present, IsDownloaded true, dates
        /// valid and OfflineLogins 0 gives OfflineLoginLimitReached.
        /// </summary>
        public AccessResult CanAccessVersion(int versionId, string storageFolder)
        {
            if (VersionInfo.ContainsKey(versionId))
            {
                if(!this.FileManager.ConfirmPath(storageFolder, VersionInfo[versionId].TitleRef.ToString(), VersionInfo[versionId].VersionRef.ToString()))
                {
                    // DeleteVersion throws when no user is initialized and rethrows IOException
                    // when a file is locked, so this path needs an initialized user.
                    this.DeleteVersion(versionId);
                    return AccessResult.NotDownloaded;
                }
            }

            if (!VersionInfo.ContainsKey(versionId))
                return AccessResult.NotOwned;

            if (!VersionInfo[versionId].IsDownloaded)
                return AccessResult.NotDownloaded;

            if (!this.VerifyTitleExpiry(versionId))
                return AccessResult.Expired;

            if (TitleLicenseInfo[VersionInfo[versionId].TitleId].OfflineLogins <= 0)
                return AccessResult.OfflineLoginLimitReached;

            return AccessResult.Granted;
        }
        /// <summary>
        /// Removes the user's license for the version. When the version is cached, enforceDeletion
        /// is set, and no VersionLicense row for any user still carries its ref, DeleteVersion also
        /// removes the files. DeleteVersion has to run before the dictionary removals below,
        /// because it reads VersionInfo[versionId] and VersionLicenseInfo[versionId]. Without a
        /// license in VersionLicenseInfo, nothing happens.
        /// </summary>
        public void DeleteLicensing(int versionId, bool enforceDeletion)
        {
            if (VersionLicenseInfo.TryGetValue(versionId, out var versionLicense))
            {
                db.Delete(versionLicense);
                if (VersionInfo.TryGetValue(versionId, out var ver))
                {
                    //This checks to see if there are still versions for the titles the user has
                    if (db.Table<VersionLicense>().All(y => y.VersionRef != ver.VersionRef) && enforceDeletion)
                        DeleteVersion(versionId);
                    this.versionLicenseLookupVersion.Remove(ver.VersionRef);
                }
                VersionLicenseInfo.Remove(versionId);
                VersionInfo.Remove(versionId);
            }
        }
        /// <summary>
        /// Decrements without a lower limit, so the count can go negative. CanAccessVersion refuses
        /// at 0 or below, while HandleOfflineMode still reports true at 0. Example: 1 becomes 0,
        /// access is refused, and HandleOfflineMode's first item is still true.
        /// </summary>
        public void DecrementOfflineLogins(int versionId)
        {
            var titleLicense = TitleLicenseInfo[VersionInfo[versionId].TitleId];
            titleLicense.OfflineLogins--;

            db.Update(titleLicense);
        }
        /// <summary>
        /// For every cached title license, restarts the offline clock at the current UTC time,
        /// restores the login count to InitialOfflineLogins, and saves the license.
        /// </summary>
        public void ResetOfflineAccessValues()
        {
            foreach (var kvp in TitleLicenseInfo)
            {
                kvp.Value.OfflineTimeDurationElapsed = DateTime.UtcNow;
                kvp.Value.OfflineLogins = kvp.Value.InitialOfflineLogins;
                db.Update(kvp.Value);
            }
        }
        #endregion

        #region Incomplete Transaction Records
        /// <summary>
        /// Returns true only when Insert reports at least one row. Any exception is logged and
        /// turned into false.
        /// </summary>
        public bool AddIncompleteTransactionRecord(string transactionId, Guid sessionRef)
        {
            IncompleteTransactionRecord itr = new IncompleteTransactionRecord(transactionId, sessionRef);
            try
            {
                if (db.Insert(itr) > 0)
                    return true;
                else
                    return false;
            }
            catch (Exception e)
            {
                logger.Error($"Could not insert new incomplete transaction record : {transactionId} \nException : {e.Message}", e);
                return false;
            }
        }
        /// <summary>
        /// Deletes the row that GetA finds for b; does nothing when there is none.
        /// </summary>
        public void DeleteA(int b)
        {
            var val = GetA(b);
            if (val != null)
                db.Delete(val);
        }
        public void DeleteDownloadState(int versionId)
            => RemoveLocalDownloadState(versionId);
        /// <summary>
        /// Returns false in three cases: no record has the id, the delete affects no row, or an
        /// exception is thrown, which is logged.
        /// </summary>
        public bool DeleteIncompleteTransactionRecord(string transactionId)
        {
            try
            {
                IncompleteTransactionRecord itr = db.Table<IncompleteTransactionRecord>().FirstOrDefault(x => x.TransactionId == transactionId);
                if (itr == null)
                    return false;
                int result = this.db.Delete(itr);
                if (result > 0)
                    return true;
                else
                    return false;
            }
            catch (Exception e)
            {
                logger.Error($"Could not delete incomplete transaction record : {transactionId} Exception : {e.Message}", e);
                return false;
            }
        }
        /// <summary>
        /// Deletes the user's migration sets in which the version is either the source or the
        /// target. The DELETE goes through Query and its result is discarded.
        /// </summary>
        public void DeleteMigrationSets(int version)
        {
            if (this.InitializedUser == null)
                throw new Exception("Call to uninitialized config of user function!");

            var localUserId = this.InitializedUser.Id;
            db.Query<MigrationSet>($"DELETE FROM MigrationSet WHERE (VersionFrom = {version} OR VersionTo= {version}) AND UserId={localUserId};");
        }
        /// <summary>
        /// Deletes only the user's migration sets whose source and target both match the given set.
        /// </summary>
        public void DeleteMigrationSet(IMigrationSet set)
        {
            if (this.InitializedUser == null)
                throw new Exception("Call to uninitialized config of user function!");

            var localUserId = this.InitializedUser.Id;
            db.Query<MigrationSet>($"DELETE FROM MigrationSet WHERE VersionFrom = {set.VersionFrom} AND VersionTo = {set.VersionTo} AND UserId={localUserId};");
        }
        /// <summary>
        /// Deletes the file through DeleteFile, which throws IOException while the file is locked.
        /// In that case the sync time is not reset. Otherwise the version's user-content sync time
        /// goes back to DateTime.MinValue.
        /// </summary>
        public void DeleteUserContent(int versionId, string filePath)
        {
            if (this.InitializedUser == null)
                throw new Exception("Call to uninitialized config of user function!");

            var localUserId = this.InitializedUser.Id;
            this.DeleteFile(filePath);
            ResetUcSyncTimeForUser(versionId);
        }
        /// <summary>
        /// Removes a version's local data. First the shared files under Library/titleRef/versionRef
        /// go, then the user's files under Library/userUid/titleRef/versionRef, each branch
        /// followed by cleanup of its parent folder. Then migration sets and the .dat state are
        /// removed, the UC sync time is reset, the version is saved as not downloaded, and its A
        /// row is deleted. Throws without an initialized user, for an uncached version, or when
        /// VersionLicenseInfo has no entry for the version.
        /// </summary>
        public void DeleteVersion(int versionId)
        {
            if (this.InitializedUser == null)
                throw new Exception("Call to uninitialized config of user function!");

            var currentUid = Guid.Parse(this.InitializedUser.UserUID);
            var version = this.VersionInfo[versionId];
            var title = this.TitleInfo[version.TitleId];

            if(FileManager.ConfirmPath(LIBRARY_CONSTANT, title.TitleRef.ToString(), version.VersionRef.ToString()))
            {
                string path = FileManager.CreatePath(LIBRARY_CONSTANT, title.TitleRef.ToString(), version.VersionRef.ToString());
                this.DeleteFile(path);

                //Lets just wait a little while for the database to be clean
                Thread.Sleep(500);

                //Lets try and delete the version directory
                try
                {
                    List<string> titleFolderEntries = new List<string>(Directory.EnumerateFileSystemEntries(this.FileManager.CreatePath(LIBRARY_CONSTANT, title.TitleRef.ToString())));
                    // The title folder is removed recursively when it is empty or holds exactly
                    // one entry whose name ends in "_Community". Example: a single entry
                    // ".../X_Community" means that entry is deleted along with the folder.
                    if (!titleFolderEntries.Any() || (titleFolderEntries.Count == 1 && titleFolderEntries.First().EndsWith("_Community")))
                        Directory.Delete(this.FileManager.CreatePath(LIBRARY_CONSTANT, title.TitleRef.ToString()), true);
                }
                catch(System.Exception e)
                {
                    logger.Error("Could not delete the containing directory.", e);
                }
            }

            if (FileManager.ConfirmPath(LIBRARY_CONSTANT, currentUid.ToString(), title.TitleRef.ToString(), version.VersionRef.ToString()))
            {
                string path = this.FileManager.CreatePath(LIBRARY_CONSTANT, currentUid.ToString(), title.TitleRef.ToString(), version.VersionRef.ToString());
                this.DeleteFile(path);

                //Lets just wait a little while for the database to be clean
                Thread.Sleep(500);
                //Lets try and delete the version directory
                try
                {
                    // The per-user title folder is removed only when it has no entries at all.
                    if (!Directory.EnumerateFileSystemEntries(this.FileManager.CreatePath(LIBRARY_CONSTANT, currentUid.ToString(), title.TitleRef.ToString())).Any())
                        Directory.Delete(this.FileManager.CreatePath(LIBRARY_CONSTANT, currentUid.ToString(), title.TitleRef.ToString()), true);
                }
                catch (System.Exception e)
                {
                    logger.Error("Could not delete the containing directory.", e);
                }
            }

            DeleteMigrationSets(versionId);
            DeleteDownloadState(versionId);
            ResetUcSyncTimeForUser(versionId);

            // The cached object is updated first and then saved, so the dictionary and the row
            // agree.
            VersionInfo[versionId].IsDownloaded = false;
            db.Update(VersionInfo[versionId]);
            DeleteA(versionId);
        }
        /// <summary>
        /// Among cached versions with the same TitleId, returns the one with the latest
        /// MetaInfo.Date. When the version is cached the result is never -1, because the version
        /// matches itself. -1 comes back only when VersionInfo is empty. A non-empty VersionInfo
        /// without this id makes the indexer throw.
        /// </summary>
        public int FindMostRecentVersion(int versionId)
        {
            var results = this.VersionInfo.Values.Where(x => x.TitleId == this.VersionInfo[versionId].TitleId).OrderByDescending(x => x.MetaInfo.Date).ToList();
            if (results.Any())
                return results.First().Id;
            return -1;
        }
        /// <summary>
        /// CompareTo returns -1, 0 or 1, so each absolute value is 0 for an equal date and 1
        /// otherwise. The result is the last downloaded version of the title, in enumeration order,
        /// whose date equals the given version's date; if none matches, it is the last downloaded
        /// version. Returns false when nothing is downloaded. Because 0 marks the unset state, a
        /// version with Id 0 counts as none.
        /// </summary>
        public bool FindTitleDownloadedRelative(int versionId, out int titleRelativeId)
        {
            titleRelativeId = 0;
            int testingId = 0;
            this.VersionInfo.Values.Where(x => x.TitleId == this.VersionInfo[versionId].TitleId && x.IsDownloaded).ToList()
                .ForEach(x => {
                    if(testingId == 0)
                    {
                        testingId = x.Id;
                        return;
                    }
                    if(Math.Abs(this.VersionInfo[testingId].MetaInfo.Date.CompareTo(this.VersionInfo[versionId].MetaInfo.Date)) >=
                        Math.Abs(this.VersionInfo[x.Id].MetaInfo.Date.CompareTo(this.VersionInfo[versionId].MetaInfo.Date)))
                    {
                        testingId = x.Id;
                    }
                });
            titleRelativeId = testingId;
            return titleRelativeId != 0;
        }
        /// <summary>
        /// Returns the first row whose a equals b, or null.
        /// </summary>
        public IA GetA(int b)
        {
            var local = db.Table<A>().Where(x => x.a == b).ToList();
            if (local.Any())
                return local.First();
            return null;
        }
        /// <summary>
        /// Returns the first resource for the version id (quoted) and resource id (bare), or null.
        /// </summary>
        public IAboutListResources GetAboutListResource(int versionId, int resourceId)
            => db.Query<AboutListResources>($"Select * from AboutListResources where VersionId = '{versionId}' AND  resourceId = {resourceId}").FirstOrDefault();
        /// <summary>
        /// Returns the first Device row. When the table is empty it creates and stores one with a
        /// fresh Guid, so later calls return that same Guid.
        /// </summary>
        public IDevice GetDevice()
        {
            var device = db.Table<Device>().FirstOrDefault();
            if(device == null)
            {
                device = new Device();
                device.DeviceGuid = Guid.NewGuid();
                db.Insert(device);
            }
            return device;
        }
        /// <summary>
        /// Reads downloadsPath/"&lt;versionId&gt;.dat" and parses its text through the
        /// DownloadState string constructor; a missing file gives null. When reading or parsing
        /// throws, the whole version is removed through DeleteVersion before null is returned, so a
        /// corrupt state file also costs the downloaded content.
        /// </summary>
        public IDownloadStateInfoLocal GetDownloadState(int versionId)
        {
            try
            {
                string dlState = Path.Combine(downloadsPath, string.Concat(versionId.ToString(), ".dat"));
                if (File.Exists(dlState))
                    return new DownloadState(File.ReadAllText(dlState));
                return null;
            }
            catch (Exception e)
            {
                DeleteVersion(versionId);
                logger.Error("Could not get download state.", e);
                return null;
            }
        }
        /// <summary>
        /// Returns a deferred query, which is run against the database each time it is enumerated.
        /// </summary>
        public IEnumerable<IMigrationSet> GetMigrationSet(int toVersion)
        {
            if (this.InitializedUser == null)
                throw new Exception("Call to uninitialized config of user function!");

            var localUserId = this.InitializedUser.Id;

            return db.Table<MigrationSet>().Where(x => x.VersionTo == toVersion && x.UserId == localUserId);
        }
        /// <summary>
        /// Returns the saved state, filling an empty FromVersion from the argument. Without saved
        /// state, it writes and returns a new paused state that starts at TableRef.A. In both
        /// cases, when RowCTR equals minus RowTotal (which includes both being 0), ValidateA runs
        /// for the version. Throws for a version missing from VersionInfo.
        /// </summary>
        public IDownloadStateInfoLocal GetPartialDownload(int versionId, string fromVersion = "")
        {
            var version = this.VersionInfo[versionId];
            var result = GetDownloadState(versionId);
            if (result != null)
            {
                if (result.RowCTR == -result.RowTotal)
                    ValidateA(version.Id);
                if (result.FromVersion == "")
                    result.FromVersion = fromVersion;
                return result;
            }
            else
            {
                result = new DownloadState()
                {
                    VersionId = versionId,
                    IsPaused = true,
                    LastTableId = Common.TableRef.A,
                    FromVersion = fromVersion
                };
                if (result.RowCTR == -result.RowTotal)
                    ValidateA(version.Id);
                this.SetLocalDownloadState(result);
                return result;
            }
        }
        /// <summary>
        /// True when a state file exists and parses. Because it goes through GetDownloadState, a
        /// corrupt file still triggers DeleteVersion.
        /// </summary>
        public bool GetPartialDownloadState(int versionId)
        {
            var result = GetDownloadState(versionId);
            if (result != null)
                return true;
            return false;

        }
        /// <summary>
        /// Returns Guid.Empty when no record has the id or the lookup throws, so callers cannot
        /// tell those cases from a stored empty Guid.
        /// </summary>
        public Guid GetSessionForIncompleteTransaction(string transactionId)
        {
            Guid sessionRef = Guid.Empty;
            try
            {
                var itr = db.Table<IncompleteTransactionRecord>().Where(x => x.TransactionId == transactionId).FirstOrDefault();
                if (itr != null)
                    sessionRef = itr.SessionGuid;
                return sessionRef;
            }
            catch (Exception e)
            {
                logger.Error($"Could not fetch incomplete transaction record : {transactionId} \nException : {e.Message}", e);
                return Guid.Empty;
            }
        }
        /// <summary>
        /// Runs FIND_VERSION_FOR_TITLE and passes the first row, if any, through Process.
        /// </summary>
        public IVersionInfoLocal GetVersionForTitle(int titleId, int versionId)
        {
            if (db == null)
                return null;
            var query = string.Format(FIND_VERSION_FOR_TITLE, titleId, versionId);
            return (db.Query<Versions>(query).FirstOrDefault()).Process();
        }
        /// <summary>
        /// Item1 is true while OfflineLogins is 0 or more; Item2 is the CheckTitleDates result for
        /// the title's license. The license is written back unchanged.
        /// </summary>
        public Tuple<bool, bool> HandleOfflineMode(int currentTitleId)
        {
            var titleLicense = this.TitleLicenseInfo[currentTitleId];
            Tuple<bool, bool> checks = new Tuple<bool, bool>(titleLicense.OfflineLogins >= 0, CheckTitleDates(titleLicense));
            db.Update(titleLicense);
            return checks;
        }
        /// <summary>
        /// Rebuilds all caches for the user. It reads the user's licenses, then publishers, titles
        /// and versions. Titles are attached to publishers and versions to titles, and links are
        /// repaired through refs where ids do not match. Licenses are then mapped to local ids.
        /// Last, VersionInfo and TitleInfo are trimmed to licensed entries. Any exception is logged
        /// and swallowed, leaving the dictionaries partly filled.
        /// </summary>
        public void Initialize(IUser user)
        {
            try
            {

                InitializedUser = user;
                var localUserId = this.InitializedUser.Id;

                this.PublisherInfo = new Dictionary<int, IPublisherInfoLocal>();
                this.TitleInfo = new Dictionary<int, ITitleInfoLocal>();
                this.VersionInfo = new Dictionary<int, IVersionInfoLocal>();

                this.TitleLicenseInfo = new Dictionary<int, ITitleLicense>();
                this.VersionLicenseInfo = new Dictionary<int, IVersionLicense>();

                // Deferred query: it runs once for the ref lookup and again when licenses are
                // mapped further down, so both passes see the table as it is at that moment.
                var titleLicenses = this.db.Table<TitleLicense>().Where(x => x.UserId == localUserId);

                this.titleLicenseLookupVersion = new Dictionary<Guid, ITitleLicense>();
                foreach (var tlv in titleLicenses)
                    if (!this.titleLicenseLookupVersion.ContainsKey(tlv.TitleRef))
                        this.titleLicenseLookupVersion.Add(tlv.TitleRef, tlv);

                var versionLicenses = this.db.Table<VersionLicense>().Where(x => x.UserId == localUserId);

                this.versionLicenseLookupVersion = new Dictionary<Guid, IVersionLicense>();
                foreach (var vlv in versionLicenses)
                    if (!this.versionLicenseLookupVersion.ContainsKey(vlv.VersionRef))
                        this.versionLicenseLookupVersion.Add(vlv.VersionRef, vlv);


                // A duplicate Id keeps the first publisher seen.
                this.db.Table<Publishers>()
                    .ToList()
                    .Process()
                    .ToList()
                    .ForEach(x =>
                 {
                     if (!PublisherInfo.ContainsKey(x.Id))
                         PublisherInfo.Add(x.Id, x);
                 });

                this.db.Table<Titles>()
                    .ToList()
                    .Process()
                    .ToList()
                    .ForEach(x =>
                    {
                        if (!TitleInfo.ContainsKey(x.Id))
                            TitleInfo.Add(x.Id, x);
                        // Normal case: the title's PublisherId points at a cached publisher.
                        if (this.PublisherInfo.ContainsKey(x.PublisherId))
                            (this.PublisherInfo[x.PublisherId] as Publishers)?.AssociateTitle(x);
                        else //Try to pair by PublisherRef
                        {
                            try
                            {
                                // Repair path: a title whose PublisherId matches no publisher is
                                // re-pointed to the first publisher with its PublisherRef, and the
                                // new id is saved to the row. A title with no such publisher stays
                                // unattached.
                                if (this.PublisherInfo.Any(y => y.Value.PublisherRef == x.PublisherRef))
                                {
                                    var rep = this.PublisherInfo.First(y => y.Value.PublisherRef == x.PublisherRef);
                                    x.PublisherId = rep.Key;
                                    db.Update(x);

                                    (this.PublisherInfo[x.PublisherId] as Publishers)?.AssociateTitle(x);
                                }
                            }
                            catch (System.Exception e)
                            {
                                this.logger.Error("Could not delete offending row.", e);
                            }
                        }

                    });
                
                this.db.Table<Versions>()
                    .ToList()
                    .Process()
                    .ToList()
                    .ForEach(x =>
                    {
                        if (!VersionInfo.ContainsKey(x.Id))
                            VersionInfo.Add(x.Id, x);
                        // Same pairing as for titles: TitleId first, then a saved repair through
                        // TitleRef.
                        if (this.TitleInfo.ContainsKey(x.TitleId))
                            (TitleInfo[x.TitleId] as Titles)?.AssociateVersion(x);
                        else 
                        {                        //Try to pair by TitleRef
                            try
                            {
                                if (this.TitleInfo.Any(y => y.Value.TitleRef == x.TitleRef))
                                {
                                    var rep = this.TitleInfo.First(y => y.Value.TitleRef == x.TitleRef);
                                    x.TitleId = rep.Key;
                                    db.Update(x);


                                    (this.TitleInfo[x.TitleId] as Titles)?.AssociateVersion(x);
                                }
                            }
                            catch (System.Exception e)
                            {
                                this.logger.Error("Could not delete offending row.", e);
                            }
                        }
                    });

                // Maps each title license to the local title with the same TitleRef and sets
                // LocalTitleId. A license with no such title is deleted from the database and
                // logged.
                titleLicenses.ToList().Process().ToList().ForEach(x =>
                {
                    // FirstOrDefault on a dictionary yields a default KeyValuePair when nothing
                    // matches, and its Value is null.
                    var title = TitleInfo.FirstOrDefault(y => y.Value.TitleRef == x.TitleRef).Value;
                    if(title == null)
                    {
                        db.Delete(x);
                        logger.Error("Missing title with ref " + x.TitleRef.ToString());
                        return;
                    }
                    x.LocalTitleId = title.Id;
                    if (!this.TitleLicenseInfo.ContainsKey(title.Id))
                        this.TitleLicenseInfo.Add(title.Id, x);
                });
                // Maps each version license to the first cached version with its VersionRef and
                // sets LocalVersionId. A license that matches no version is skipped and stays in
                // the database.
                versionLicenses.ToList().Process().ToList().ForEach(x =>
                {
                    var version = this.VersionInfo.Where(y => y.Value.VersionRef == x.VersionRef);
                    if(version == null)
                    {
                        db.Delete(x);
                        logger.Error("Missing version with ref " + x.VersionRef.ToString());
                        return;
                    }
                    if (!version.Any())
                        return;
                    x.LocalVersionId = version.FirstOrDefault().Value.Id;
                    
                    if (!this.VersionLicenseInfo.ContainsKey(version.FirstOrDefault().Value.Id))
                        this.VersionLicenseInfo.Add(version.FirstOrDefault().Value.Id, x);
                });

                // Trims to licensed entries. Example: the Titles table holds titles 1, 2 and 3 but
                // the user is licensed only for 3, so TitleInfo keeps only key 3. PublisherInfo is
                // not trimmed.
                this.VersionInfo = this.VersionInfo.Where(x => this.VersionLicenseInfo.Keys.Contains(x.Key)).ToDictionary(x => x.Key, y => y.Value);
                this.TitleInfo = this.TitleInfo.Where(x => this.TitleLicenseInfo.Keys.Contains(x.Key)).ToDictionary(x => x.Key, y => y.Value);                    
            }
            catch (System.Exception ef)
            {
                logger.Error("Config init failed.", ef);
            }
        }
        /// <summary>
        /// Inserts b when no row has the same a; otherwise updates with b.
        /// </summary>
        public void InsertA(IA b)
        {
            var local = db.Table<A>().Where(x => x.a == b.a).ToList();
            if (!local.Any())
                db.Insert(b);
            else
                db.Update(b);
        }
        /// <summary>
        /// Builds a row from a and b, then upserts it by a in the same way as InsertA(IA).
        /// </summary>
        public void InsertA(int a, string b)
        {
            var c = new A() { a = a, b = b };
            var local = db.Table<A>().Where(x => x.a == c.a).ToList();
            if (!local.Any())
                db.Insert(c);
            else
                db.Update(c);
        }
        /// <summary>
        /// Inside an open transaction, inserts the rows one at a time so they join it; otherwise
        /// hands the whole batch to InsertAll.
        /// </summary>
        public void InsertALots(IEnumerable<IA> b)
        {
            if (db.IsInTransaction)
            {
                foreach (var c in b)
                    db.Insert(c);
            }
            else
                db.InsertAll(b);
        }
        public void InsertMigrationSet(IMigrationSet mig) 
            => db.Insert(mig);
        /// <summary>
        /// The pair's Key is the source version and its Value the target version.
        /// </summary>
        public void InsertMigrationSet(KeyValuePair<int, int> fromTo)
            => InsertMigrationSet(fromTo.Key, fromTo.Value);
        /// <summary>
        /// Stamps the set with the initialized user's Id; throws without one.
        /// </summary>
        public void InsertMigrationSet(int versionFrom, int versionTo)
        {
            if (this.InitializedUser == null)
                throw new Exception("Call to uninitialized config of user function!");

            var localUserId = this.InitializedUser.Id;

            this.InsertMigrationSet(new MigrationSet()
            {
                VersionFrom = versionFrom,
                VersionTo = versionTo,
                UserId = localUserId
            });
        }
        /// <summary>
        /// For a stored row, returns its a converted to bool (any non-zero value gives true)
        /// together with its b. Because the lookup matches a against c, this is true for any c
        /// other than 0. Without a row, it stores one with a = c and b = the device Guid string,
        /// then returns false with that Guid.
        /// </summary>
        public KeyValuePair<bool, string> IsA(int c)
        {
            var isA = GetA(c);
            if (isA != null)
                return new KeyValuePair<bool, string>(Convert.ToBoolean(isA.a), isA.b);
            var guid = GetDevice().DeviceGuid.ToString();
            this.InsertA(c, guid);
            return new KeyValuePair<bool, string>(false, guid);
        }
        /// <summary>
        /// Returns false when no state file exists.
        /// </summary>
        public bool IsDownloadPaused(int versionId)
        {
            var result = this.GetDownloadState(versionId);
            if (result != null)
                return Convert.ToBoolean(result.IsPaused);
            return false;
        }
        /// <summary>
        /// Counts users across all libraries and devices.
        /// </summary>
        public int LocalUsersCount()
            => db.Table<User>().Count();
        /// <summary>
        /// Deletes the state file when present and does nothing otherwise.
        /// </summary>
        public void RemoveLocalDownloadState(int versionId)
        {
            string dlState = Path.Combine(downloadsPath, string.Concat(versionId.ToString(), ".dat"));
            if (File.Exists(dlState))
                File.Delete(dlState);
        }
        /// <summary>
        /// Throws KeyNotFoundException when the version has no cached license.
        /// </summary>
        public void ResetUcSyncTimeForUser(int versionId)
        {
            var vLicense = this.VersionLicenseInfo[versionId];
            vLicense.LastUCSync = DateTime.MinValue;

            db.Update(vLicense);
        }
        /// <summary>
        /// Changes only the cached license and does not save it. When CurrentVersion is still 0, it
        /// becomes the title's last listed version, but only if that version's MetaData is longer
        /// than 5 bytes and its ref is in versionInfoLookup.
        /// </summary>
        public void SetCurrentVersionWhenOffline(int titleId)
        {
            foreach (var version in TitleInfo[titleId].Versions)
            {
                if (version.MetaData.Length > 5 && this.versionInfoLookup.ContainsKey(version.VersionRef))
                {
                    var ver = VersionInfo.Values.FirstOrDefault(x => x.VersionRef == version.VersionRef);
                    if (ver != null && TitleLicenseInfo[titleId].CurrentVersion == 0 && ver.VersionRef == TitleInfo[titleId].Versions.Last().VersionRef)
                        TitleLicenseInfo[titleId].CurrentVersion = ver.Id;
                }
            }
        }
        /// <summary>
        /// Rewrites the state file with IsPaused set; does nothing when there is no state.
        /// </summary>
        public void SetDownloadAsPaused(int versionId)
        {
            var result = this.GetDownloadState(versionId);
            if (result == null)
                return;
            result.IsPaused = true;
            SaveDownloadState(result);
        }
        /// <summary>
        /// Same as SetDownloadAsPaused, with IsPaused cleared.
        /// </summary>
        public void SetDownloadAsUnpaused(int versionId)
        {
            var result = this.GetDownloadState(versionId);
            if (result == null)
                return;
            result.IsPaused = false;
            SaveDownloadState(result);
        }
        public void SetLocalDownloaded(int versionId)
        {
            var version = this.VersionInfo[versionId];
            version.IsDownloaded = true;
            this.VersionInfo[versionId] = version;
            db.Update(version);
        }
        /// <summary>
        /// Locks this instance so concurrent callers do not interleave read-merge-write of the same
        /// state file. IsPaused is not copied from the argument, so the pause flag already on disk
        /// (or the default for a new state) is kept.
        /// </summary>
        private void SetLocalDownloadState(IDownloadStateInfoLocal download)
        {
            lock (this)
            {
                var save = GetDownloadState(download.VersionId);
                if (save == null)
                    save = new DownloadState();
                //Update values
                save.VersionId = download.VersionId;
                save.LastCoveredRange = download.LastCoveredRange;
                save.LastTableId = download.LastTableId;
                save.RowCTR = download.RowCTR;
                save.RowTotal = download.RowTotal;
                save.ServerByteInstructions = download.ServerByteInstructions;
                save.FromVersion = download.FromVersion;
                save.ContentLength = download.ContentLength;
                SaveDownloadState(save);
            }
        }
        /// <summary>
        /// Creates the downloads folder on first write. The text written comes from the state's
        /// ToString and is parsed back by the DownloadState string constructor.
        /// </summary>
        private void SaveDownloadState(IDownloadStateInfoLocal savedItem)
        {
            string dlState = Path.Combine(downloadsPath, string.Concat(savedItem.VersionId.ToString(), ".dat"));
            if (!File.Exists(dlState))
                new FileInfo(dlState).Directory?.Create();
            File.WriteAllText(dlState, savedItem.ToString());
        }
        /// <summary>
        /// memoryOnly skips the disk write but still reports. Progress for OnDemandContentMigration
        /// and OnDemandContentDownload is reported only when at least 500 ms have passed since the
        /// last report; every other type reports on each call. Example: on-demand updates every 100
        /// ms yield about one report per 500 ms.
        /// </summary>
        public void SetLocalDownloadState(IDownloadStateInfoLocal download, IProgress<IDownloadStateInfoLocal> progress, ISocket socket, bool memoryOnly = false)
        {
            if (!memoryOnly)
                SetLocalDownloadState(download);
            if (spamProtector.ElapsedMilliseconds >= 500 ||
                (download.DownloadType != DownloadType.OnDemandContentMigration &&
                download.DownloadType != DownloadType.OnDemandContentDownload))
            {
                if (progress != null)
                    progress.Report(download);
                spamProtector.Restart();
            }
        }
        /// <summary>
        /// Updates the cached license and saves it; throws for a title without a license.
        /// </summary>
        public void SetTitleCurrentVersion(int titleId, int newVersionId)
        {
            this.TitleLicenseInfo[titleId].CurrentVersion = newVersionId;
            this.db.Update(TitleLicenseInfo[titleId]);
        }
        /// <summary>
        /// Stores the user-content sync time on the version's license.
        /// </summary>
        public void SetUcSyncTimestamp(DateTime timestamp, int versionId)
        {
            var vLicense = this.VersionLicenseInfo[versionId];
            if (vLicense == null)
                return;
            vLicense.LastUCSync = timestamp;
            this.db.Update(vLicense);
        }
        /// <summary>
        /// Applies a server payload. It saves the subscription plan and server time, then indexes
        /// all stored rows by ref. Each payload publisher, title and version is sorted into new,
        /// updated and valid sets; cached items that are not valid are deleted. Everything is
        /// written in StoreAccessChanges, user-uploaded titles are refreshed, and Initialize
        /// reloads. Exceptions are logged after a rollback and are not rethrown.
        /// </summary>
        public void StoreAndConfigure(IEnumerable<ISubscribedPublisherInfo> publisherInfo, DateTime serverTime, IUser user, bool enforceTitleDeletion, IPaidSubscriptionDefinition userPlan)
        {
            try
            {
                //Save the current plan
                try
                {
                    // Every stored plan for this user is deleted before the new one is inserted.
                    // The insert happens only when both UserRef and TableGuid are non-empty. Any
                    // failure here, including a UserUID that Guid.Parse rejects, is logged and
                    // does not stop the rest.
                    var userGuid = Guid.Parse(user.UserUID);

                    //Cleanup previous user plan
                    foreach (var oldPlan in this.db.Table<PaidSubscriptionDefinition>().Where(x => x.UserRef == userGuid).ToList())
                        this.db.Delete<PaidSubscriptionDefinition>(oldPlan.TableId);

                    if (userPlan != null)
                    {
                        if ((userPlan.UserRef != Guid.Empty) && (userPlan.TableGuid != Guid.Empty))
                        {
                            userPlan.TableId = -1;
                            this.db.Insert(userPlan as PaidSubscriptionDefinition);
                        }
                    }
                }
                catch (Exception e)
                {
                    this.logger?.Error("Could not save user subscription plan!", e);
                }

                // Written before any catalogue change, so the time is kept even when a later step
                // fails.
                this.SetLastServerDateTime(serverTime);

                // These lists receive new rows: HandlePublisher and HandleTitle get them as their
                // "new" parameters, and StoreAccessChanges inserts them.
                var modifiedPublishers = new List<Publishers>();
                var modifiedTitles = new List<Titles>();
                var modifiedVersions = new List<Versions>();
                var modifiedTitleLicenses = new List<TitleLicense>();
                var modifiedVersionLicenses = new List<VersionLicense>();

                // These lists receive stored rows that need refreshing and reach
                // StoreAccessChanges as its "updated" parameters. No shown step adds anything to
                // modifiedVersionLicenseInfos.
                var modifiedPublisherInfos = new List<Publishers>();
                var modifiedTitleInfos = new List<Titles>();
                var modifiedVersionInfos = new List<Versions>();
                var modifiedLicenseInfos = new List<TitleLicense>();
                var modifiedVersionLicenseInfos = new List<VersionLicense>();

                // HandleTitle adds expired titles to these, but all three are reassigned from the
                // valid sets after the walk. An expired title gets into deletedTitles because
                // HandleTitle returns before marking it valid.
                var deletedPublishers = new List<int>();
                var deletedTitles = new List<int>();
                var deletedVersions = new List<int>();

                var validVersions = new HashSet<int>();
                var validPublishers = new HashSet<int>();
                var validTitles = new HashSet<int>();
  
                this.localPubIdLookup = new Dictionary<Guid, IPublisherInfoLocal>();
                this.titleInfoIdLookup = new Dictionary<Guid, ITitleInfoLocal>();
                this.versionInfoLookup = new Dictionary<Guid, IVersionInfoLocal>();

                // When two rows share a ref, the one seen first is deleted and the later one stays
                // in the lookup. Example: rows with Id 4 and 9 and the same PublisherRef leave row
                // 9.
                this.db.Table<Publishers>().ToList().Process().ToList()
                    .ForEach(x => { if (this.localPubIdLookup.ContainsKey(x.PublisherRef))
                        {
                            this.logger.Warn("Duplicate publisher found in payload. Duplicate ref is " + x.PublisherRef.ToString());
                            this.db.Delete<Publishers>(this.localPubIdLookup[x.PublisherRef].Id);
                            localPubIdLookup[x.PublisherRef] = x;
                        }
                        else
                            localPubIdLookup.Add(x.PublisherRef, x); });

                this.db.Table<Titles>().ToList().Process().ToList()
                    .ForEach(x => { if (this.titleInfoIdLookup.ContainsKey(x.TitleRef))
                        {
                            this.logger.Warn("Duplicate title found in payload. Duplicate ref is " + x.TitleRef.ToString());
                            this.db.Delete<Titles>(this.titleInfoIdLookup[x.TitleRef].Id);
                            this.titleInfoIdLookup[x.TitleRef] = x;
                        }
                        else
                            titleInfoIdLookup.Add(x.TitleRef, x); });

                this.db.Table<Versions>().ToList().Process().ToList()
                    .ForEach(x =>
                    {
                        if (this.versionInfoLookup.ContainsKey(x.VersionRef))
                        {
                            this.logger.Warn("Duplicate version found in payload. Duplicate ref is " + x.VersionRef.ToString());
                            this.db.Delete<Versions>(this.versionInfoLookup[x.VersionRef].Id);
                            this.versionInfoLookup[x.VersionRef] = x;
                        }
                        else
                            this.versionInfoLookup.Add(x.VersionRef, x);
                    });

                // Walks the payload. Each call fills the shared lookups and lists, so an item
                // repeated under several publishers is handled as already known the second time.
                foreach (var publisher in publisherInfo)
                {
                    this.HandlePublisher(serverTime, user, publisher,
                        modifiedPublisherInfos, modifiedPublishers, validPublishers, 
                        deletedTitles, deletedVersions, modifiedTitleInfos,
                        modifiedTitles, validTitles, modifiedVersionInfos,
                        modifiedLicenseInfos, modifiedVersions, modifiedTitleLicenses, 
                        modifiedVersionLicenses, validVersions);
                }

                // Anything cached by the last Initialize that the walk did not mark valid is
                // deleted. Because Initialize trimmed VersionInfo and TitleInfo to the user's
                // licenses, only licensed entries can end up here.
                deletedPublishers = this.PublisherInfo.Keys.Where(x => !validPublishers.Contains(x)).ToList();
                deletedVersions = this.VersionInfo.Keys.Where(x => !validVersions.Contains(x)).ToList();
                deletedTitles = this.TitleInfo.Keys.Where(x => !validTitles.Contains(x)).ToList();

                StoreAccessChanges(deletedPublishers, deletedVersions, deletedTitles,
                    modifiedPublishers, modifiedTitles, modifiedVersions, modifiedTitleLicenses, modifiedVersionLicenses,
                    modifiedPublisherInfos, modifiedTitleInfos, modifiedVersionInfos, modifiedLicenseInfos, modifiedVersionLicenseInfos, enforceTitleDeletion);

                //Clear Tracking
                this.localPubIdLookup.Clear();
                this.titleInfoIdLookup.Clear();
                this.versionInfoLookup.Clear();

                // Runs after StoreAccessChanges, so HandleUserUploadedTitles can find newly
                // inserted Titles rows by TitleRef.
                foreach(var publisher in publisherInfo)
                {
                    HandleUserUploadedTitles(publisher.UserUploadedTitleInfos);
                }
                // Reloads every cache from the database so the dictionaries match what was just
                // written.
                Initialize(user);
            }
            catch (SQLite.SQLiteException sqlite)
            {
                if (this.db.IsInTransaction)
                    this.db.Rollback();
                this.logger?.ErrorFormat("Failed to Generate AccessList at   {1}", sqlite.Message);
            }
            catch (System.Exception e)
            {
                if (this.db.IsInTransaction)
                    this.db.Rollback();
                this.logger?.ErrorFormat("{0} attempts at running StoreAndConfigure failed. Exception {1}", MAX_ATTEMPTS, e.ToString());
            }
        }

        /// <summary>
        /// A null list deletes every UserUploadedTitle row, for all users. Otherwise each item's
        /// row is deleted and inserted again only when a Titles row with the same TitleRef exists,
        /// stamped with that title's Id and the initialized user. The caller runs this once per
        /// publisher, so a later publisher with a null list removes rows written for earlier ones.
        /// </summary>
        private void HandleUserUploadedTitles(IEnumerable<IUserUploadedTitle> publisherUserUploadedTitleInfos)
        {
            if (publisherUserUploadedTitleInfos == null)
            {
                this.db.DeleteAll<UserUploadedTitle>();
                return;
            }

            foreach (var title in publisherUserUploadedTitleInfos)
            {
                UserUploadedTitle userTitleInfo = (UserUploadedTitle)title;
                //Upsert the user uploaded title
                db.Delete<UserUploadedTitle>(userTitleInfo.TableId);

                //Find the downloadable title
                var localTitle = this.db.Table<Titles>().ToList().FirstOrDefault(x => x.TitleRef == userTitleInfo.TitleRef);
                if (localTitle != null)
                {
                    userTitleInfo.TitleId = localTitle.Id;
                    userTitleInfo.UserId = this.InitializedUser.Id;
                    this.db.Insert(userTitleInfo);
                }
            }
        }

        /// <summary>
        /// A publisher found by ref goes to the updated list; an unknown one is created, added to
        /// the lookup and queued for insert. Its name is refreshed, and both its regular and its
        /// user-uploaded titles go through HandleTitle.
        /// </summary>
        private void HandlePublisher(DateTime serverTime, IUser user, ISubscribedPublisherInfo publisher,
                    List<Publishers> updatedPublishers, List<Publishers> newPublishers, HashSet<int> validPublishers, 
                    List<int> deletedTitles, List<int> deletedVersions, List<Titles> updatedTitles,
                    List<Titles> newTitles, HashSet<int> validTitles, List<Versions> updatedVersions,
                    List<TitleLicense> updatedTitleLicenses, List<Versions> newVersions, List<TitleLicense> newTitleLicenses, 
                    List<VersionLicense> newVersionLicenses, HashSet<int> validVersions)
        {
            Publishers currentPublisher;
            if (localPubIdLookup.ContainsKey(publisher.PublisherRef))
            {
                currentPublisher = localPubIdLookup[publisher.PublisherRef] as Publishers;
                updatedPublishers.Add(currentPublisher);
            }
            else
            {
                currentPublisher = new Publishers() { PublisherRef = publisher.PublisherRef};
                localPubIdLookup.Add(publisher.PublisherRef, currentPublisher);
                newPublishers.Add(currentPublisher);
            }

            // Null when the lookup holds a type other than Publishers; such a publisher is skipped
            // with all its titles.
            if (currentPublisher == null)
                return;

            validPublishers.Add(currentPublisher.Id);

            currentPublisher.Name = publisher.Name;

            var titles = publisher.Titles.ToList();
            titles.AddRange(publisher.UserUploadedTitles);

            foreach (var title in titles)
            {
                this.HandleTitle(serverTime, user, title, deletedTitles, deletedVersions,
                    updatedTitles, newTitles, validTitles, updatedVersions, publisher, updatedTitleLicenses, newVersions,
                    newTitleLicenses, newVersionLicenses, validVersions);
            }          
        }

        private void HandleTitle(DateTime serverTime, IUser user, ISubscribedInfo title, 
            List<int> deletedTitles, List<int> deletedVersions, List<Titles> updatedTitles, List<Titles> newTitles, 
            HashSet<int> validTitles, List<Versions> updatedVersions, ISubscribedPublisherInfo publisher, 
            List<TitleLicense> updatedTitleLicenses, List<Versions> newVersions, List<TitleLicense> newTitleLicenses, 
            List<VersionLicense> newVersionLicenses, HashSet<int> validVersions)
        {

            // An end date equal to the server time counts as passed. DateTime.MinValue means the
            // title never expires, so it can never be past.
            var endDateHasPassed = title.EndDate <= serverTime;
            var accessAftExp = title.AccessAfterExpiration;
            
            if (title.EndDate == DateTime.MinValue) //MinValue means never expiring
                endDateHasPassed = false;


            if (this.titleInfoIdLookup.ContainsKey(title.TitleRef))
            {
                var currentTitle = this.titleInfoIdLookup[title.TitleRef] as Titles;
                if (currentTitle != null)
                {
                    currentTitle.PublisherRef = publisher.PublisherRef;

                    // Expired with no access after expiry: the title and its known versions are
                    // queued for deletion, and the early return leaves its license untouched and
                    // its versions unmarked.
                    if (endDateHasPassed && !accessAftExp)
                    {
                        deletedTitles.Add(currentTitle.Id);
                        deletedVersions.AddRange(title.Versions.Where(version => this.versionInfoLookup.ContainsKey(version.VersionRef))
                            .Select(version => this.versionInfoLookup[version.VersionRef] as Versions)
                            .Select(ver => ver.Id));

                        deletedTitles.Add(currentTitle.Id);
                        return;
                    }

                    updatedTitles.Add(currentTitle);
                }

                // Refreshes the user's existing license from the payload. OfflineLogins and
                // InitialOfflineLogins are both reset to the server value, so logins spent offline
                // start over at each sync, while the offline clock, LastUCSync and LastViewed keep
                // their values.
                if (this.titleLicenseLookupVersion.ContainsKey(title.TitleRef))
                {
                    var titl = titleLicenseLookupVersion[title.TitleRef] as TitleLicense;
                    if (titl != null)
                    {
                        titl.UserId = user.Id;
                        titl.TitleRef = title.TitleRef;
                        titl.PublisherRef = publisher.PublisherRef;
                        titl.StartDate = title.StartDate;
                        titl.EndDate = title.EndDate;
                        titl.OfflineLogins = title.OfflineLogins;
                        titl.InitialOfflineLogins = title.OfflineLogins;
                        titl.OfflineAccessDuration = title.OfflineAccessDuration;
                        titl.DurationType = title.DurationType;
                        titl.ContentPermissions = title.ContentPermissions;
                        titl.AccessAfterExpiration = title.AccessAfterExpiration;
                        titl.IsConditionallyLicensed = title.IsConditionallyLicensed;
                        updatedTitleLicenses.Add(titl);
                    }
                }
                else
                {
                    newTitleLicenses.Add(new TitleLicense()
                    {
                        UserId = user.Id,
                        TitleRef = title.TitleRef,
                        PublisherRef = publisher.PublisherRef,
                        LastUCSync = DateTime.MinValue,
                        OfflineTimeDurationElapsed = DateTime.MinValue,
                        StartDate = title.StartDate,
                        EndDate = title.EndDate,
                        OfflineLogins = title.OfflineLogins,
                        LastViewed = DateTime.MinValue,
                        InitialOfflineLogins = title.OfflineLogins,
                        OfflineAccessDuration = title.OfflineAccessDuration,
                        DurationType = title.DurationType,
                        ContentPermissions = title.ContentPermissions,
                        IsConditionallyLicensed = title.IsConditionallyLicensed,
                        AccessAfterExpiration = title.AccessAfterExpiration,
                        IsDownloaded = false,
                    });
                }

            }
            else
            {
                // An expired title that is not stored yet is skipped entirely: no row, no license,
                // no versions.
                if (endDateHasPassed && !accessAftExp)
                    return;

                //Title Doesnt exist, we are creating it now
                var currentTitle = new Titles();
                newTitles.Add(currentTitle);

                currentTitle.TitleRef = title.TitleRef;
                currentTitle.PublisherRef = publisher.PublisherRef;
                // Added to the lookup at once so the code below and any repeat of this title in
                // the payload find the same object.
                titleInfoIdLookup.Add(currentTitle.TitleRef, currentTitle);

                newTitleLicenses.Add(new TitleLicense()
                {
                    UserId = user.Id,
                    TitleRef = title.TitleRef,
                    PublisherRef = publisher.PublisherRef,
                    LastUCSync = DateTime.MinValue,
                    OfflineTimeDurationElapsed = DateTime.MinValue,
                    StartDate = title.StartDate,
                    EndDate = title.EndDate,
                    OfflineLogins = title.OfflineLogins,
                    LastViewed = DateTime.MinValue,
                    InitialOfflineLogins = title.OfflineLogins,
                    OfflineAccessDuration = title.OfflineAccessDuration,
                    DurationType = title.DurationType,
                    ContentPermissions = title.ContentPermissions,
                    AccessAfterExpiration = title.AccessAfterExpiration,
                    IsConditionallyLicensed = title.IsConditionallyLicensed,
                    IsDownloaded = false,
                });
            }

            // Resolves to the stored title or the one just created. The 'as' cast gives null for
            // another implementation, and then the title's versions are skipped.
            var storedTitle = titleInfoIdLookup[title.TitleRef] as Titles;
            if ( storedTitle == null)
                return;

            validTitles.Add(storedTitle.Id);

            // Splash images are replaced only with non-empty data, so a payload without images
            // keeps the existing ones.
            if(title.SplashpageLandscape != null && title.SplashpageLandscape.Length != 0)
                storedTitle.SplashpageLandscape = title.SplashpageLandscape;
            if(title.SplashpagePortrait != null && title.SplashpagePortrait.Length != 0)
                storedTitle.SplashpagePortrait = title.SplashpagePortrait;
            storedTitle.TitleRef = title.TitleRef;
            storedTitle.ProductCode = title.ProductCode;
            storedTitle.MasterCode = title.MasterCode;
            storedTitle.TitleName = title.TitleName;

            foreach (var version in title.Versions)
            {
                HandleVersionAndLicense(user, version, updatedVersions, title, publisher, newVersions, newVersionLicenses, storedTitle, validVersions);
            }
        }

        /// <summary>
        /// A stored version is queued for update, and a license is queued only when the user has
        /// none for its ref. An unknown version is created, added to the lookup and queued with a
        /// new license. In both cases MetaData and VersionStatus come from the payload. TitleId of
        /// a new version is set later, when StoreAccessChanges inserts it.
        /// </summary>
        private void HandleVersionAndLicense(IUser user, IVersionInfo version, List<Versions> updatedVersions, 
            ISubscribedInfo title, ISubscribedPublisherInfo publisher, List<Versions> newVersions,
            List<VersionLicense> newVersionLicenses, Titles currentTitle,
            HashSet<int> validVersions)
        {
            Versions currentVersion;

            if (versionInfoLookup.ContainsKey(version.VersionRef))
            {
                currentVersion = versionInfoLookup[version.VersionRef] as Versions;
                    
                if (currentVersion != null)
                {
                    currentVersion.TitleRef = title.TitleRef;
                    currentVersion.PublisherRef = publisher.PublisherRef;

                    updatedVersions.Add(currentVersion);

                    if (!this.versionLicenseLookupVersion.ContainsKey(version.VersionRef))
                    {
                        newVersionLicenses.Add(new VersionLicense()
                        {
                            UserId = user.Id,
                            VersionRef = currentVersion.VersionRef,
                            TitleRef = currentTitle.TitleRef,
                            LastUCSync = DateTime.MinValue,
                            LastViewed = DateTime.MinValue
                        });
                    }
                }
            }
            else
            {
                currentVersion = new Versions();
                newVersions.Add(currentVersion);

                currentVersion.IsDownloaded = false;
                currentVersion.VersionRef = version.VersionRef;
                currentVersion.TitleRef = title.TitleRef;
                currentVersion.PublisherRef = publisher.PublisherRef;

                versionInfoLookup.Add(version.VersionRef, currentVersion);

                newVersionLicenses.Add(new VersionLicense()
                {
                    UserId = user.Id,
                    VersionRef = currentVersion.VersionRef,
                    TitleRef = currentTitle.TitleRef,
                    LastUCSync = DateTime.MinValue,
                    LastViewed = DateTime.MinValue
                });
            }

            if (currentVersion == null)
                return;

            currentVersion.MetaData = version.MetaData;
            currentVersion.VersionStatus = version.VersionStatus;

            validVersions.Add(currentVersion.Id);
        }

        /// <summary>
        /// Writes all changes in one transaction. Deletions run first, then inserts in the order
        /// publishers, titles, versions, title licenses, version licenses, because each step looks
        /// up the ids of rows the step before inserted. Updates run last. Rollback reverts only the
        /// database: dictionary removals and file deletions done before a failure stay in place
        /// when the method retries.
        /// </summary>
        private void StoreAccessChanges(List<int> deletedPublishers, List<int> deletedVersions, List<int> deletedTitles,
            List<Publishers> newPublishers, List<Titles> newTitles, List<Versions> newVersions,
            List<TitleLicense> newTitleLicenses, List<VersionLicense> newVersionLicenses, 
            List<Publishers> updatedPublishers, List<Titles> updatedTitles, List<Versions> updatedVersions, 
            List<TitleLicense> updatedTitleLicenses, List<VersionLicense> updatedVersionLicenses,
            bool enforceTitleDeletion, int retries = 0)
        {
            try
            {
                this.db.BeginTransaction();

                deletedPublishers.ForEach(x =>
                {
                    this.PublisherInfo.Remove(x);
                    this.db.Delete<Publishers>(x);
                });
                // For each deleted version, removes the user's license and the version's migration
                // sets. The files are removed only when enforceTitleDeletion is set and no
                // VersionLicense row for any user still carries the ref.
                deletedVersions.ForEach(x =>
                {
                    if (this.VersionInfo.ContainsKey(x) && this.TitleInfo.ContainsKey(this.VersionInfo[x].TitleId))
                    {
                        this.DeleteVersionLicenseForUser(this.VersionInfo[x].VersionRef);
                        this.DeleteMigrationSets(x);

                        if (db.Table<VersionLicense>().All(y => y.VersionRef != this.VersionInfo[x].VersionRef) && enforceTitleDeletion)
                            this.DeleteVersion(x);
                    }
                    else
                        this.logger.Error("Could not find key \"" + x.ToString() + "\" in versionning dictionary VersionInfo: " + this.VersionInfo.ContainsKey(x).ToString() + " or in TitleInfo: " + this.TitleInfo.ContainsKey(this.VersionInfo[x].TitleId).ToString());
                });
                // Deletes the user's title license by ref, drops the title from the cache, then
                // deletes its row.
                deletedTitles.ForEach(x =>
                {
                    this.DeleteTitleLicenseForUser(this.TitleInfo[x].TitleRef);
                    this.TitleInfo.Remove(x);
                    this.db.Delete<Titles>(x);
                });

                // Snapshot taken before the inserts; it is refreshed after new versions go in and
                // is later used to keep existing metadata.
                var databaseVersions = db.Table<Versions>().ToList();

                if (newPublishers.Any() || newTitles.Any() ||
                    newVersions.Any() || newTitleLicenses.Any() || newVersionLicenses.Any())
                {
                    // Publishers go in first so the new titles below can take their PublisherId by
                    // ref.
                    newPublishers.ForEach(x => db.Insert(x));
                    var databasePublishers = db.Table<Publishers>().ToList();

                    // A title whose publisher ref matches no stored publisher is skipped with a
                    // warning and never inserted.
                    foreach (var t in newTitles)
                    {
                        if (databasePublishers.Any(x => x.PublisherRef == t.PublisherRef))
                        {
                            t.PublisherId = databasePublishers.First(x => x.PublisherRef == t.PublisherRef).Id;
                            db.Insert(t);
                        }
                        else
                            logger.WarnFormat(
                                "Could not find the publisher ({0}) referenced by title ref {1}. The publisher may have been removed. Skipping...",
                                t.PublisherRef, t.TitleRef);
                    }

                    var databaseTitles = db.Table<Titles>().ToList();

                    // Each new version takes its TitleId from the stored title with the same ref;
                    // one without a matching title is skipped.
                    foreach (var vp in newVersions)
                    {
                        if (databaseTitles.Any(x => x.TitleRef == vp.TitleRef))
                        {
                            vp.TitleId = databaseTitles.First(x => x.TitleRef == vp.TitleRef).Id;
                            db.Insert(vp);
                        }
                        else
                            logger.WarnFormat(
                                "Could not find the title ({0}) referenced by version ref {1}. The title may have been removed. Skipping...",
                                vp.TitleRef, vp.VersionRef);
                    }

                    // A license is inserted only when its title row exists, so a skipped title
                    // also loses its license.
                    foreach (var tl in newTitleLicenses)
                    {
                        if (databaseTitles.Any(x => x.TitleRef == tl.TitleRef))
                            db.Insert(tl);
                        else
                            logger.WarnFormat(
                                "Could not find the concrete title ({0}) referenced by title license of same ref. The publisher ({1}) may have been removed. Skipping...",
                                tl.TitleRef, tl.PublisherRef);
                    }

                    // Re-read so the version licenses below can see the versions inserted just
                    // above.
                    databaseVersions = db.Table<Versions>().ToList();

                    foreach (var vl in newVersionLicenses)
                    {
                        if (databaseVersions.Any(x => x.VersionRef == vl.VersionRef))
                            db.Insert(vl);
                        else
                            logger.WarnFormat(
                                "Could not find the concrete version ({0}) referenced by version license of same ref. The title ({1}) may have been removed. Skipping...",
                                vl.VersionRef, vl.TitleRef);
                    }
                }

                updatedPublishers.ForEach(x => db.Update(x));

                updatedTitles.ForEach(x => db.Update(x));

                // Example: the stored row has 120 bytes of metadata and the payload sends 0, so
                // the 120 bytes are kept; a payload with 80 bytes replaces them.
                foreach (var versio in updatedVersions)
                {
                    var currentDbVersion = databaseVersions.FirstOrDefault(x => x.VersionRef == versio.VersionRef);
                    // If they send us empty metadata, we should not replace the old one.
                    if (currentDbVersion.MetaData.Length != 0 && versio.MetaData.Length == 0)
                        versio.MetaData = currentDbVersion.MetaData;

                    db.Update(versio);
                }

                updatedTitleLicenses.ForEach(x => db.Update(x));
                updatedVersionLicenses.ForEach(x => db.Update(x));

                // A single commit makes every deletion, insert and update visible together.
                db.Commit();
            }
            catch (SQLite.SQLiteException)
            {
                db.Rollback();
                Thread.Sleep(1000);
                retries++;
                if (retries >= 100)
                    throw;
                StoreAccessChanges(deletedPublishers, deletedVersions, deletedTitles,
                    newPublishers, newTitles, newVersions, newTitleLicenses, newVersionLicenses,
                    updatedPublishers, updatedTitles, updatedVersions, updatedTitleLicenses, updatedVersionLicenses,
                    enforceTitleDeletion, retries);
            }
            catch (Exception e)
            {
                logger.Error("Store and configure failed", e);
                db.Rollback();
            }

        }

        /// <summary>
        /// Deletes the first license for the ref that belongs to the initialized user.
        /// </summary>
        private void DeleteTitleLicenseForUser(Guid titleRef)
        {
            if (this.InitializedUser == null)
                throw new Exception("Call to uninitialized config of user function!");

            var localUser = this.InitializedUser.Id;
            var tl = db.Table<TitleLicense>().ToList().FirstOrDefault(x => x.TitleRef == titleRef && x.UserId == localUser);

            if (tl != null)
                db.Delete(tl);
        }
        /// <summary>
        /// Matches the string column versionRef against the Guid's ToString form together with the
        /// user's Id, and deletes the first match.
        /// </summary>
        private void DeleteVersionLicenseForUser(Guid versionRef)
        {
            if (this.InitializedUser == null)
                throw new Exception("Call to uninitialized config of user function!");

            var localUser = this.InitializedUser.Id;
            var tl = db.Table<VersionLicense>().ToList().FirstOrDefault(x => x.versionRef == versionRef.ToString() && x.UserId == localUser);
            if (tl != null)
                db.Delete(tl);
        }
        /// <summary>
        /// Deletes every Device row before inserting, so the given device becomes the row GetDevice
        /// returns.
        /// </summary>
        public void UpdateDevice(IDevice device)
        {
            db.Query<Device>("DELETE FROM DEVICE WHERE 1=1");
            db.Insert(device);
        }
        /// <summary>
        /// Restarts the title's offline clock at the current UTC time. A failure is logged with the
        /// title ref instead of being thrown.
        /// </summary>
        public void UpdateOfflineTime(int titleId)
        {
            try
            {
                TitleLicenseInfo[titleId].OfflineTimeDurationElapsed = DateTime.UtcNow;
                db.Update(TitleLicenseInfo[titleId]);
            }
            catch (Exception e)
            {
                logger.Error("Failed to update offline timer for title " + TitleInfo[titleId].TitleRef.ToString() +
                                " with exception " + e.Message, e);
            }
        }
        /// <summary>
        /// Updates the stored row and, when cached, the TitleInfo entry inside one transaction. Any
        /// exception rolls back and is rethrown.
        /// </summary>
        public void UpdateSplashpage(int titleId, IRequestSplashResponse resp)
        {
            try
            {
                //We should, absolutely never let someone remove a splashpage, 
                //Otherwise the user might have no way to delete the existing content, and forewver block the app with a splashpage that wont go away
                if (resp.SplashpageLandscape.Length == 0 || resp.SplashpagePortrait.Length == 0)
                {
                    logger.Error("Refused to update splash pages. The length of one of them was 0...");
                    return;
                }

                this.db.BeginTransaction();
                var title = db.Find<Titles>(titleId);
                if (title != null)
                {
                    title.SplashpagePortrait = resp.SplashpagePortrait;
                    title.SplashpageLandscape = resp.SplashpageLandscape;
                    db.Update(title);
                    if(TitleInfo.ContainsKey(titleId))
                    {
                        var lcl = TitleInfo[titleId];
                        lcl.SplashpagePortrait = title.SplashpagePortrait;
                        lcl.SplashpageLandscape = title.SplashpageLandscape;
                    }
                }
                this.db.Commit();
            }
            catch (Exception)
            {
                this.db.Rollback();
                throw;
            }
        }
        /// <summary>
        /// Returns the landscape image first and the portrait image second.
        /// </summary>
        public Tuple<byte[], byte[]> GetSplashPages(int versionId)
        {
            var title = TitleInfo[VersionInfo[versionId].TitleId]; 
            return new Tuple<byte[], byte[]>(title.SplashpageLandscape, title.SplashpagePortrait);
        }

        /// <summary>
        /// Rebuilds the favourite set for the user, limited to cached titles, and then builds one
        /// cell per cached title. GetLibraryCell can return null, so the list may contain null
        /// entries.
        /// </summary>
        public IEnumerable<ILibraryCell> GetLibraryCells()
        {
            if (this.InitializedUser == null)
                throw new Exception("Call to uninitialized config of user function!");

            var locId = this.InitializedUser.Id;

            this.favouriteTitleIds = new HashSet<int>();
            var favTitlesApplicable = this.db.Table<UserFavouriteTitle>().ToList().Where(x => this.TitleInfo.Values.ToList().Select(y => y.Id).ToList().Contains(x.TitleId) && x.UserId == locId).Select(x => x.TitleId);
            this.favouriteTitleIds.UnionWith(favTitlesApplicable);

            List<ILibraryCell> cells = new List<ILibraryCell>();
            foreach(var title in this.TitleInfo.Keys)
            {
                cells.Add(GetLibraryCell(title));
            }

            return cells;
        }
        
        /// <summary>
        /// Throws when the title or its license is not cached.
        /// </summary>
        public ILibraryCell GetLibraryCell(int titleId, LibraryCellType type = LibraryCellType.MainLibrary)
        {
            var title = this.TitleInfo[titleId];
            var titleLicense = this.TitleLicenseInfo[title.Id];
            return this.GetLibraryCell(title, titleLicense, type);
        }
        /// <summary>
        /// Builds a cell from the versions of the title that have a license for the user.
        /// HasUCDatabase checks userUID/titleRef/versionRef through FileManager. When more than 150
        /// titles are cached, the cover and background bytes in each version's meta info are
        /// emptied. Returns null when no version is licensed.
        /// </summary>
        public ILibraryCell GetLibraryCell(ITitleInfoLocal title, ITitleLicense titleLicense, LibraryCellType type = LibraryCellType.MainLibrary)
        {
            var cell = new LibraryCell { CellType = type };
            var otherVersions = new List<ILibraryVersion>();
            
            cell.TitleId = title.Id;
            cell.TitleRef = title.TitleRef.ToString();
            cell.IsConditionallyLicensed = titleLicense?.IsConditionallyLicensed ?? false;
            cell.IsFavourite = this.favouriteTitleIds.Contains(cell.TitleId);

            foreach (var version in title.Versions)
            {
                var lastTileDate = DateTime.MinValue;
                if (this.VersionLicenseInfo.ContainsKey(version.Id))
                {
                    lastTileDate = this.VersionLicenseInfo[version.Id].LastViewed;

                    var lVersion = new LibraryVersion
                    {
                        LastViewed = lastTileDate,
                        VersionId = version.Id,
                        VersionRef = version.VersionRef.ToString(),
                        IsDownloaded = version.IsDownloaded,
                        HasUCDatabase = this.FileManager.ConfirmPath(this.InitializedUser.UserUID, title.TitleRef.ToString(), version.VersionRef.ToString()),
                        VersionInfo = version.MetaInfo,
                        VersionStatus = version.VersionState,
                        MoreInfo = version.MoreInfo ?? ""
                    };

                    //Remove Images if over 150 cells
                    if (this.TitleInfo.Count() > 150)
                    {
                        lVersion.VersionInfo.BackgroundImage = new byte[] { };
                        lVersion.VersionInfo.CoverImage = new byte[] { };
                    }

                    otherVersions.Add(lVersion);
                    // The license's CurrentVersion picks the current version; if none matches, the
                    // last licensed version is used. Example: licensed versions 5, 6 and 7 with
                    // CurrentVersion 6 give 6; with CurrentVersion 0 they give 7.
                    if (titleLicense?.CurrentVersion == version.Id && otherVersions.Any())
                        cell.CurrentVersion = otherVersions.Last();
                }
            }

            cell.OtherVersions = otherVersions;
            if (cell.CurrentVersion == null && !otherVersions.Any())
                return null;
            if (cell.CurrentVersion == null)
                cell.CurrentVersion = otherVersions.Last();
            return cell;
        }

        /// <summary>
        /// Builds preview cells straight from a payload, one per title with at least one version.
        /// Each cell uses the first version's protobuf metadata and is never marked downloaded. The
        /// single titleLicense argument sets the conditional flag on every cell.
        /// </summary>
        public IEnumerable<ILibraryCell> GetLibraryCells(ISubscribedPublisherInfo publisherInfo, ITitleLicense titleLicense, 
            LibraryCellType type = LibraryCellType.MainLibrary)
        {
            List<ILibraryCell> cells = new List<ILibraryCell>();

            foreach (var title in publisherInfo.Titles)
            {
                if (title.Versions.Any())
                {
                    LibraryCell cell = new LibraryCell { CellType = type };

                    cell.TitleRef = title.TitleRef.ToString();

                    cell.IsConditionallyLicensed = titleLicense?.IsConditionallyLicensed ?? false;

                    IVersionMeta metaInfo;
                    using (var ms = new MemoryStream(title.Versions.First().MetaData))
                    {
                        metaInfo = ProtoBuf.Serializer.Deserialize<VersionMeta>(ms);
                    }

                    VersionStatus versionStatus = (VersionStatus)title.Versions.First().VersionStatus;

                    var version = new LibraryVersion
                    {
                        LastViewed = DateTime.MinValue,
                        VersionId = 1, // hardcoded id since there is always only one version
                        VersionStatus = versionStatus,
                        VersionRef = title.Versions.First().VersionRef.ToString(),
                        IsDownloaded = false,
                        HasUCDatabase = false, // always false
                        VersionInfo = metaInfo,
                        MoreInfo = ""
                    };

                    cell.CurrentVersion = version;
                    cells.Add(cell);
                }
            }

            return cells;
        }
        /// <summary>
        /// Locks the connection object around the transaction. The lock taken by
        /// SetLocalDownloadState is on this instance instead, so the two do not exclude each other.
        /// An uncached version makes the VersionInfo indexer throw, which rolls back and rethrows.
        /// </summary>
        public void UpdateVersion(int versionId, string aboutList)
        {
            try
            {
                lock (db)
                {
                    this.db.BeginTransaction();

                    Versions version = db.Find<Versions>(versionId).Process();

                    if (version != null)
                    {
                        version.MoreInfo = aboutList;
                        this.VersionInfo[versionId].MoreInfo = aboutList;
                        this.db.Update(version);
                    }
                    this.db.Commit();
                }
            }
            catch (Exception)
            {
                this.db.Rollback();
                throw;
            }
        }
        /// <summary>
        /// Stamps the current UTC time on the license; GetLibraryCell shows it as the version's
        /// LastViewed.
        /// </summary>
        public void UpdateLastViewed(int versionId)
        {
            this.VersionLicenseInfo[versionId].LastViewed = DateTime.UtcNow;
            this.db.Update(this.VersionLicenseInfo[versionId]);
        }

        /// <summary>
        /// First throws when the user has no set with that source and target.
        /// </summary>
        public void SetMigrationCompleted(int toVersion, int fromVersion)
        {
            if (this.InitializedUser == null)
                throw new Exception("Call to uninitialized config of user function!");

            var set = this.db.Table<MigrationSet>().First(x => x.VersionFrom == fromVersion && 
                                            x.VersionTo == toVersion && this.InitializedUser.Id == x.UserId);

            set.IsComplete = true;
            db.Update(set);
        }
        /// <summary>
        /// Saves the row found for versionId through InsertA, which takes the update path since a
        /// row with that a exists.
        /// </summary>
        public void ValidateA(int versionId)
        {
            var a = GetA(versionId);
            if (a != null)
            {
                //Fixes titles where the A didnt have the versionId in it
                a.a = versionId;
                InsertA(a);
            }
        }
        /// <summary>
        /// Records the request time and remaining copy terms on the cached license and saves it.
        /// </summary>
        public void UpdateCopyLicense(int remainingTerms, int titleId)
        {
                this.TitleLicenseInfo[titleId].LastCopyRequest = DateTime.UtcNow;
                this.TitleLicenseInfo[titleId].RemainingCopyTerms = remainingTerms;
                this.db.Update(this.TitleLicenseInfo[titleId] as TitleLicense);
        }

        /// <summary>
        /// Throws when the version or its title license is not cached.
        /// </summary>
        public bool VerifyTitleExpiry(int versionId)
            => CheckTitleDates(TitleLicenseInfo[VersionInfo[versionId].TitleId]);

        /// <summary>
        /// Returns false on any exception, for example when no user is initialized.
        /// </summary>
        public bool CreateUserFavouriteTitle(int titleId)
        {
            try
            {
                var userFavTitle = new UserFavouriteTitle(this.InitializedUser.Id, titleId);
                this.db.Insert(userFavTitle);
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Removes every favourite row for this title and user; returns false on any exception.
        /// </summary>
        public bool DeleteUserFavouriteTitle(int titleId)
        {
            try
            {
                var localUserId = this.InitializedUser.Id;
                this.db.Table<UserFavouriteTitle>().Delete(x => x.TitleId == titleId && x.UserId == localUserId);
                return true;
            }
            catch
            {
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Measures time since OfflineTimeDurationElapsed in the unit given by DurationType and
        /// compares it with OfflineAccessDuration. Usage30 and ServiceNumberOfDays always pass, and
        /// unknown types always fail.
        /// </summary>
        private bool CheckTitleDates(ITitleLicense title)
        {
            switch ((DurationType)title.DurationType)
            {
                case DurationType.AnnualMonthly: //days
                    // Example: the clock restarted 10 days ago and the duration is 30, so 10 < 30
                    // passes.
                    TimeSpan timeLeft = DateTime.UtcNow - title.OfflineTimeDurationElapsed;
                    if (timeLeft.TotalDays < title.OfflineAccessDuration)
                        return true;
                    break;
                case DurationType.AnnualWeekly: //weeks
                    TimeSpan latestDate = DateTime.UtcNow - title.OfflineTimeDurationElapsed;
                    // Example: 21 days elapsed is exactly 3 weeks, and a duration of 3 fails
                    // because the test is strictly less than.
                    if (latestDate.TotalDays / 7 < title.OfflineAccessDuration)
                        return true;
                    break;
                case DurationType.Annual: //months
                    // Counts calendar months, ignoring the day. Example: restarted in month 11 of
                    // one year, now in month 2 of the next, gives 12 + 2 - 11 = 3 months; a
                    // duration of 3 fails.
                    if (((DateTime.UtcNow.Year - title.OfflineTimeDurationElapsed.Year) * 12) + DateTime.UtcNow.Month - title.OfflineTimeDurationElapsed.Month < title.OfflineAccessDuration)
                        return true;
                    break;
                case DurationType.Cumulative: //hours
                    TimeSpan hourDay = DateTime.UtcNow - title.OfflineTimeDurationElapsed;
                    // Example: 5.5 hours elapsed against a duration of 6 passes.
                    if (hourDay.TotalHours < title.OfflineAccessDuration)
                        return true;
                    break;
                case DurationType.Usage: //years
                    TimeSpan yearsDate = title.OfflineTimeDurationElapsed - DateTime.UtcNow;
                    if ((yearsDate.TotalDays / 365.25) < title.OfflineAccessDuration)
                        return true;
                    break;
                case DurationType.Usage30:
                    return true;
                case DurationType.ServiceNumberOfDays:
                    return true;
                default:
                    return false;
            }
            return false;
        }

        /// <summary>
        /// Removes every about-list resource stored for the version id.
        /// </summary>
        public void DeleteAboutListEntriesForVersion(int versionId)
        {
            db.Query<AboutListResources>($"Delete from AboutListResources where VersionId ='{versionId}'");
        }

        #region Dangerous Stuff
        /// <summary>
        /// Throws IOException while the file is locked, so callers such as DeleteVersion stop
        /// before their database cleanup. A missing file is reported as not locked, and File.Delete
        /// does not throw for a missing file.
        /// </summary>
        private void DeleteFile(string filePath)
        {
            if(this.IsFileLocked(new FileInfo(filePath)))
                throw new IOException("The version file is in use and could not be deleted.");
            File.Delete(filePath);
        }
        #endregion
        /// <summary>
        /// Returns the first row of the concatenated query, or null when none matches.
        /// </summary>
        public MigrationSet GetSpecificMigrationSet(int fromVersion, int toVersion, Guid userIdGuid)
        {
            return db.Query<MigrationSet>("SELECT * FROM MigrationSet WHERE MetaUserContentIdentifier = " + fromVersion + " AND MigrationSet = " + toVersion + " AND UserId= " + userIdGuid + ";").FirstOrDefault();
        }

        /// <summary>
        /// The first read stores the default, so later calls return that stored value even when a
        /// different default is passed. Example: the first call with "5" stores "5", and a second
        /// call with "9" still returns "5".
        /// </summary>
        public string GetConfigPairValue(ConfigPairType type, int userId, string defaultValue)
        {
            var configPairs = this.db.Table<ConfigPair>();
            ConfigPair configPair = configPairs.FirstOrDefault(x => x.Type == type && x.UserId == userId);
            if (configPair == null)
            {
                this.db.Insert(new ConfigPair() { Type = type, UserId = userId, Value = defaultValue });
                return defaultValue;
            }
            else
            {
                return configPair.Value;
            }
        }

        /// <summary>
        /// Upserts by type and user, and returns the value just written.
        /// </summary>
        public string AddOrUpdateConfigPairValue(ConfigPairType type, int userId, string newValue)
        {
            var configPairs = this.db.Table<ConfigPair>();
            ConfigPair configPair = configPairs.FirstOrDefault(x => x.Type == type && x.UserId == userId);
            if (configPair == null)
            {
                this.db.Insert(new ConfigPair() { Type = type, UserId = userId, Value = newValue });
            }
            else
            {
                configPair.Value = newValue;
                this.db.Update(configPair);
            }
            return newValue;
        }

        #region IsFileLocked check
        /// <summary>
        /// Tries to open the file for exclusive reading. An IOException other than
        /// FileNotFoundException counts as locked, so a missing folder (DirectoryNotFoundException)
        /// also reports true. Exceptions that are not IOException, such as
        /// UnauthorizedAccessException, propagate. The method is virtual and can be overridden.
        /// </summary>
        protected virtual bool IsFileLocked(FileInfo file)
        {
            FileStream stream = null;

            try
            {
                stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.None);
            }
            catch (IOException e)
            {
                //the file is unavailable because it is:
                //still being written to
                //or being processed by another thread
                //or does not exist (has already been processed)
                if (e is FileNotFoundException)
                    return false;

                return true;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }

            //file is not locked
            return false;
        }
        #endregion

        #region Database Setup
        /// <summary>
        /// Creates every table that does not exist yet, then makes sure exactly one ServerInfo row
        /// is loaded, inserting a blank one on first run.
        /// </summary>
        private void Load()
        {
            db.CreateTable<Config>();
            db.CreateTable<User>();
            db.CreateTable<Activity>();
            db.CreateTable<IncompleteTransactionRecord>();
            db.CreateTable<FakeOut.Publishers>();
            db.CreateTable<FakeOut.Titles>();
            db.CreateTable<Versions>();
            db.CreateTable<TitleLicense>();
            db.CreateTable<VersionLicense>();
            db.CreateTable<AboutListResources>();
            db.CreateTable<Device>();
            db.CreateTable<ServerInfo>();
            db.CreateTable<A>();
            db.CreateTable<MigrationSet>();
            db.CreateTable<UserValue>();
            db.CreateTable<AppSettings>();
            db.CreateTable<global::Model.Configuration.AvailableTitle>();
            db.CreateTable<global::Model.Configuration.AvailableVersion>();
            db.CreateTable<global::Model.Configuration.AvailablePublisherSync>();
            db.CreateTable<UserFavouriteTitle>();
            db.CreateTable<LibraryConfigComm>();
            db.CreateTable<LibraryInternationalizationComm>();
            db.CreateTable<AboutInfoComm>();
            db.CreateTable<PermissionComm>();
            db.CreateTable<UserUploadedTitle>();
            db.CreateTable<PaidSubscriptionDefinition>();
            db.CreateTable<Announcement>();
            db.CreateTable<AnnouncementAttachment>();
            db.CreateTable<AnnouncementAttachmentPair>();
            db.CreateTable<Tag>();
            db.CreateTable<AnnouncementTagPair>();
            db.CreateTable<AnnouncementConfig>();
            db.CreateTable<AnnouncementScore>();
            db.CreateTable<AnnouncementComment>();
            db.CreateTable<AnnouncementCommentPair>();
            db.CreateTable<UserAnnouncementRating>();
            db.CreateTable<ConfigPair>();

            serverInfo = db.Table<ServerInfo>().FirstOrDefault();
            if (serverInfo == null)
            {
                serverInfo = new ServerInfo();
                db.Insert(serverInfo);
            }
        }
        #endregion

        #region Users
        /// <summary>
        /// Looks the user up by name and library. With a non-empty device id that lookup returns
        /// null unless the user is remembered on the device. For AutomaticLogin, the stored value
        /// run through DisableAutomaticUpdates must equal the entered password. Otherwise the user
        /// is returned when PasswordHash validates the password or RememberMe is set. Exceptions
        /// are logged and give null.
        /// </summary>
        public IUser GetUserOffline(string userName, string unSaltedPassword, string libraryKey, Guid deviceId, AuthMethodType authMethod)
        {
            try
            {
                var user = GetLocalUserByUsernameAndLibrary(userName, libraryKey, deviceId);
                if (user == null)
                    return null;
                if (authMethod == AuthMethodType.AutomaticLogin && DisableAutomaticUpdates(user.ASaltedPassword) == unSaltedPassword)
                    return user;
                if (PasswordHash.ValidatePassword(unSaltedPassword, user.ASaltedPassword) || user.RememberMe)
                    return user;
            }
            catch (Exception e)
            {
                logger.Error($"There was a problem getting the offline user for method type {authMethod}", e);
            }
            return null;
        }

        /// <summary>
        /// Applies CaesarCipher with a shift of 18. GetUser stores the result in ASaltedPassword
        /// when automatic updates are enabled.
        /// </summary>
        private string EnableAutomaticUpdates(string val)
            => new Caesar().CaesarCipher(val, 18);

        /// <summary>
        /// Applies the negated shift of EnableAutomaticUpdates; GetUserOffline compares its output
        /// with the entered password.
        /// </summary>
        public string DisableAutomaticUpdates(string val)
            => new Caesar().CaesarCipher(val, -18);

        /// <summary>
        /// Creates or refreshes the local user for a server login. The stored secret is a
        /// PasswordHash hash, the shifted value when automatic updates are on, or the value as
        /// given when isHashed. A new user also clears RememberMe on every other user of the same
        /// library. The device link is added or removed to follow rememberMe, and the returned
        /// RememberMe reflects that link.
        /// </summary>
        public IUser GetUser(string userName, Guid serverId, Guid sessionRef, string unSaltedPassword, bool rememberMe, bool isAnonymous, bool isAutomaticUpdatesEnabled, string libraryKey, Guid deviceId, bool isSso, bool isHashed)
        {
            string userUid = serverId.ToString();
            string devString = deviceId.ToString();
            IUser currentUser = GetLocalUserByUidAndLibrary(serverId, libraryKey, deviceId);
            if (currentUser == null)
            {
                currentUser = new User()
                {
                    Value = userName,
                    UserUID = serverId.ToString(),
                    SessionUID = sessionRef.ToString(),
                    IsAnonymous = isAnonymous,
                    IsAutomaticUpdatesEnabled = isAutomaticUpdatesEnabled,
                    RememberMe = rememberMe,
                    LibraryKey = libraryKey,
                    LogsInWithSso = isSso
                };
                if (!isHashed)
                    currentUser.ASaltedPassword = isAutomaticUpdatesEnabled ? EnableAutomaticUpdates(unSaltedPassword) : PasswordHash.CreateHash(unSaltedPassword);
                else
                    currentUser.ASaltedPassword = unSaltedPassword;

                db.Insert(currentUser);
                // Reads the Id back from the row matching uid and library, so the device link and
                // the later Update use the stored key.
                currentUser.Id = db.Table<User>().First(x => x.UserUID == userUid && x.LibraryKey == libraryKey).Id;

                var otherUsers = db.Table<User>().ToList().Where(x => x.LibraryKey == libraryKey && x.UserUID != currentUser.UserUID).ToList();
                foreach (var otherUser in otherUsers)
                    otherUser.RememberMe = false;
                db.UpdateAll(otherUsers);
            }
            else
            {
                currentUser.Value = userName;
                if (!isHashed)
                    currentUser.ASaltedPassword = isAutomaticUpdatesEnabled ? EnableAutomaticUpdates(unSaltedPassword) : PasswordHash.CreateHash(unSaltedPassword);
                else
                    currentUser.ASaltedPassword = unSaltedPassword;
                currentUser.SessionUID = sessionRef.ToString();
                currentUser.IsAutomaticUpdatesEnabled = isAutomaticUpdatesEnabled;
                currentUser.RememberMe = rememberMe;
                currentUser.LibraryKey = libraryKey;
                currentUser.LogsInWithSso = isSso;
            }

            // ForgetUser also deletes the user's cached available titles, versions and publisher
            // syncs. The Update that follows writes the in-memory user, so its field values win
            // over anything ForgetUser saved.
            if (!rememberMe)
                ForgetUser(currentUser.Id, deviceId);
            else if (!db.Table<UserValue>().Any(x => x.deviceGuid == devString && x.userId == currentUser.Id))
            {
                int localUserId = db.Table<User>().First(x => x.UserUID == userUid && x.LibraryKey == libraryKey).Id;
                var userValue = new UserValue() { deviceGuid = deviceId.ToString(), userId = localUserId };
                db.Insert(userValue);
            }

            db.Update(currentUser);
            // Recomputed from the UserValue table, so the result says whether this device is
            // linked, not what was requested.
            currentUser.RememberMe = db.Table<UserValue>().Any(x => x.deviceGuid == devString && x.userId == currentUser.Id);
            return currentUser;
        }

        /// <summary>
        /// Appends the id and saves the list as comma-separated text. Example: ids 3 and 8 plus 5
        /// are stored as "3,8,5".
        /// </summary>
        public IUser AddOpenedVersion(int versionId)
        {
            if (this.InitializedUser == null)
                throw new Exception("Call to uninitialized config of user function!");

            var user = this.InitializedUser;
            user.LastOpenedVersionIDs.Add(versionId);
            user.LastOpenedVersions = user.LastOpenedVersionIDs != null ? string.Join(",", user.LastOpenedVersionIDs) : "";
            db?.Update(user);
            return user;
        }

        /// <summary>
        /// Keeps opened ids that are cached and downloaded, in their opened order and without
        /// repeats. Example: opened 3, 8, 3, 5 with only 3 and 5 downloaded gives 3, 5.
        /// </summary>
        public IEnumerable<int> GetValidOpenedVersions()
        {
            if (this.InitializedUser == null)
                throw new Exception("Call to uninitialized config of user function!");

            return this.InitializedUser.LastOpenedVersionIDs
                .Intersect(this.VersionInfo.Where(x => x.Value.IsDownloaded).Select(x => x.Key))
                .ToList();
        }

        /// <summary>
        /// Removes one occurrence of the id and saves the remaining list as comma-separated text;
        /// an empty list is stored as an empty string.
        /// </summary>
        public IUser RemoveOpenedVersion(int versionId)
        {
            if (this.InitializedUser == null)
                throw new Exception("Call to uninitialized config of user function!");

            var user = this.InitializedUser;
            user.LastOpenedVersionIDs?.Remove(versionId);
            user.LastOpenedVersions = user.LastOpenedVersionIDs != null ? string.Join(",", user.LastOpenedVersionIDs) : "";
            db?.Update(user);
            return user;
        }

        /// <summary>
        /// Empties both the id list and its stored text, then saves the user.
        /// </summary>
        public IUser ClearOpenedVersions()
        {
            if (this.InitializedUser == null)
                throw new Exception("Call to uninitialized config of user function!");

            var user = this.InitializedUser;
            user.LastOpenedVersionIDs?.Clear();
            user.LastOpenedVersions = "";
            db?.Update(user);
            return user;
        }

        /// <summary>
        /// Clears RememberMe, removes this device's link, and deletes the user's cached
        /// AvailableTitle, AvailableVersion and AvailablePublisherSync rows. Those cache rows carry
        /// no device, so they are removed for every device.
        /// </summary>
        public void ForgetUser(int userId, Guid deviceId)
        {
            IUser user = db.Table<User>().FirstOrDefault(x => x.Id == userId);
            if (user != null)
            {
                user.RememberMe = false;
                db.Update(user);

                string devString = deviceId.ToString();
                var userValue = db.Table<UserValue>().FirstOrDefault(x => x.userId == userId && devString == x.deviceGuid);
                if (userValue != null)
                    db.Query<UserValue>(DELETE_USERVALUE, userValue.userId, userValue.deviceGuid);

                foreach (var title in db.Table<global::Model.Configuration.AvailableTitle>().Where(x => x.UserId == user.Id))
                    db.Delete(title);
                foreach (var version in db.Table<global::Model.Configuration.AvailableVersion>().Where(x => x.UserId == user.Id))
                    db.Delete(version);
                foreach (var sync in db.Table<global::Model.Configuration.AvailablePublisherSync>().Where(x => x.UserId == user.Id))
                    db.Delete(sync);
            }
        }

        /// <summary>
        /// Removes the device links only; the RememberMe column in the User row is left as it is.
        /// </summary>
        public void ForgetUserEverywhere(int userId)
        {
            db.Query<UserValue>(string.Format(FORGET_EVERYWHERE, userId));
        }

        /// <summary>
        /// Overwrites the stored password value and the session id, so neither matches what was
        /// saved at login. The user row itself is kept.
        /// </summary>
        public void InvalidateUser(int userId)
        {
            IUser user = db.Table<User>().FirstOrDefault(x => x.Id == userId);
            if (user == null)
                return;
            user.ASaltedPassword = "\r";
            user.SessionUID = Guid.Empty.ToString();
            db.Update(user);
        }

        /// <summary>
        /// Upsert keyed on TitleRef; the update path writes the row by the given title's own Id.
        /// </summary>
        public void InsertTitle(ITitleInfoLocal title)
        {
            if (!db.Table<Titles>().Where(t => t.TitleRef == title.TitleRef).ToList().Any())
                db.Insert(title);
            else
                db.Update(title);
        }

        /// <summary>
        /// Returns null without a connection. With a non-empty device id, RememberMe is recomputed
        /// from this device's link.
        /// </summary>
        public IUser GetLocalUserByUidAndLibrary(Guid userUid, string libraryKey, Guid deviceId)
        {
            if (db == null)
                return null;

            var user = db.Query<User>(FIND_USER_BY_UID, userUid.ToString(), libraryKey).FirstOrDefault();
            if (deviceId != default(Guid) && user != null)
            {
                string strDev = deviceId.ToString();
                user.RememberMe = db.Table<UserValue>().Any(x => x.deviceGuid == strDev && x.userId == user.Id);
            }
            return user;
        }

        /// <summary>
        /// Same as GetLocalUserByUidAndLibrary, but looked up by the local Id.
        /// </summary>
        public IUser GetLocalUser(int userId, Guid deviceId)
        {
            if (db == null)
                return null;

            var user = db.Table<User>().FirstOrDefault(x => x.Id == userId);
            if (deviceId != default(Guid) && user != null)
            {
                string strDev = deviceId.ToString();
                user.RememberMe = db.Table<UserValue>().Any(x => x.deviceGuid == strDev && x.userId == user.Id);
            }
            return user;
        }

        /// <summary>
        /// With a non-empty device id, returns null unless the user is remembered on that device.
        /// With Guid.Empty the user is returned either way.
        /// </summary>
        public IUser GetLocalUserByUsernameAndLibrary(string username, string libKey, Guid deviceId)
        {
            if (db == null)
                return null;

            var user = db.Query<User>(FIND_USER_U_AND_L, username, libKey).FirstOrDefault();
            if (user == null)
                return null;

            if (deviceId != default(Guid))
            {
                string strDev = deviceId.ToString();
                user.RememberMe = db.Table<UserValue>().Any(x => x.deviceGuid == strDev && x.userId == user.Id);
                if (!user.RememberMe)
                    return null;
            }
            return user;
        }

        /// <summary>
        /// Returns every user linked to the device and marks each one as remembered.
        /// </summary>
        public IEnumerable<IUser> GetRememberedUsers(Guid deviceId)
        {
            if (db == null)
                return null;

            var users = db.Query<User>(FIND_REMEMBER_ME, deviceId.ToString());
            users.ToList().ForEach(x => x.RememberMe = true);
            return users;
        }

        /// <summary>
        /// Single throws unless exactly one row has the table id.
        /// </summary>
        public Guid GetUserFormSubmissionRef(long tableId)
            => db.Table<UserFormSubmission>().Single(att => att.TableId == tableId).TableGuid;
        #endregion

        #region Activities
        /// <summary>
        /// Ignores and logs an activity with a MinValue start, zero duration or no initialized
        /// user. Throws for a title that is not cached.
        /// </summary>
        public void PutLocalActivity(DateTime startTime, int duration, string ipAddr, int titleId)
        {
            if (startTime == DateTime.MinValue || duration == 0 || this.InitializedUser == null)
            {
                logger.ErrorFormat("Incorrect PutActivity Detected and ignored data is {0}-:-{1}-:-{2}", startTime, duration, ipAddr);
                return;
            }
            var activity = new Activity(this.InitializedUser.Id, TitleInfo[titleId].TitleRef, startTime, duration, ipAddr);
            db.Insert(activity);
        }

        /// <summary>
        /// Returns null, not an empty list, when no user is initialized.
        /// </summary>
        public ICollection<IActivity> GetCurrentActivities()
        {
            if (db == null || this.InitializedUser == null)
                return null;

            return db.Query<Activity>(string.Format(CURRENT_ACTIVITIES, this.InitializedUser.Id)).Process().ToList<IActivity>();
        }

        /// <summary>
        /// Picks the activity with the highest Id; returns null when there is none or no user.
        /// </summary>
        public IActivity GetLastActivity()
        {
            if (db == null || this.InitializedUser == null)
                return null;

            return db.Query<Activity>(string.Format(CURRENT_ACTIVITIES, this.InitializedUser.Id))
                .OrderByDescending(x => x.Id)
                .FirstOrDefault()
                .Process();
        }

        /// <summary>
        /// Deletes every activity of the initialized user; does nothing without one.
        /// </summary>
        public void DeleteCurrentActivities()
        {
            if (db == null || this.InitializedUser == null)
                return;

            db.Execute(string.Format(DELETE_CURRENT_ACTIVITIES, this.InitializedUser.Id));
        }
        #endregion

        #region Server Info
        /// <summary>
        /// Recreates the row when missing, so the timestamp always has a row to go into.
        /// </summary>
        public void SetLastServerDateTime(DateTime serverTime)
        {
            if (serverInfo == null)
            {
                serverInfo = new ServerInfo();
                db.Insert(serverInfo);
            }
            serverInfo.LastServerTimestamp = serverTime;
            db.Update(serverInfo);
        }

        /// <summary>
        /// DateTime.MinValue means no server time has been recorded.
        /// </summary>
        public DateTime GetLastServerDateTime()
        {
            if (serverInfo == null)
                return DateTime.MinValue;
            return serverInfo.LastServerTimestamp;
        }

        /// <summary>
        /// Returns DateTime.MinValue when the title has no license; the same value means "never
        /// expires" in a payload's EndDate.
        /// </summary>
        public DateTime GetCurrentEndDate(int titleId)
        {
            if (TitleLicenseInfo.ContainsKey(titleId))
                return TitleLicenseInfo[titleId].EndDate;
            return DateTime.MinValue;
        }

        /// <summary>
        /// Builds a Titles object from the payload without saving it. Splash images are set only
        /// when non-empty, TitleName is not copied, and each version is attached through
        /// ParseVersion.
        /// </summary>
        public ITitleInfoLocal ParseTitle(ISubscribedPublisherInfo publisher, ISubscribedInfo title)
        {
            var parsedTitle = new Titles();
            parsedTitle.TitleRef = title.TitleRef;
            parsedTitle.PublisherRef = publisher.PublisherRef;
            if (title.SplashpageLandscape != null && title.SplashpageLandscape.Length != 0)
                parsedTitle.SplashpageLandscape = title.SplashpageLandscape;
            if (title.SplashpagePortrait != null && title.SplashpagePortrait.Length != 0)
                parsedTitle.SplashpagePortrait = title.SplashpagePortrait;
            parsedTitle.TitleRef = title.TitleRef;
            parsedTitle.ProductCode = title.ProductCode;
            parsedTitle.MasterCode = title.MasterCode;

            foreach (var version in title.Versions)
                parsedTitle.AssociateVersion(ParseVersion(publisher, title, version));
            return parsedTitle;
        }

        /// <summary>
        /// Builds an unsaved, not-downloaded version carrying the payload's refs, metadata and
        /// status.
        /// </summary>
        public IVersionInfoLocal ParseVersion(ISubscribedPublisherInfo publisher, ITitleInfo title, IVersionInfo version)
        {
            return new Versions()
            {
                IsDownloaded = false,
                VersionRef = version.VersionRef,
                TitleRef = title.TitleRef,
                PublisherRef = publisher.PublisherRef,
                MetaData = version.MetaData,
                VersionStatus = version.VersionStatus
            };
        }
        #endregion

        #region Branding
        /// <summary>
        /// Loads every stored branding config, internationalization and about-info row.
        /// </summary>
        public void InitBrandingCollection(out List<ILibraryConfig> installedLibraryConfigurations, out List<ILibraryInternationalization> installedLibraryInternationalizations, out List<IAboutInfo> installedAboutInfos)
        {
            installedLibraryConfigurations = db.Table<LibraryConfigComm>().ToList<ILibraryConfig>();
            installedLibraryInternationalizations = db.Table<LibraryInternationalizationComm>().ToList<ILibraryInternationalization>();
            installedAboutInfos = db.Table<AboutInfoComm>().ToList<IAboutInfo>();
        }

        /// <summary>
        /// An existing brand keeps its position. A new one goes after the highest position, and an
        /// empty table starts at 1: the nullable Max of no rows is null, which becomes 0, plus 1.
        /// </summary>
        public void InsertOrUpdateLibraryConfig(ILibraryConfig libraryConfig)
        {
            var existing = db.Table<LibraryConfigComm>().ToList().FirstOrDefault(x => x.BrandKey == libraryConfig.BrandKey);
            if (existing != null)
            {
                libraryConfig.Position = existing.Position;
                db.Update(libraryConfig as LibraryConfigComm);
                return;
            }

            int maxPosition = db.Table<LibraryConfigComm>().ToList().Select(x => (int?)x.Position).Max().GetValueOrDefault();
            libraryConfig.Position = maxPosition + 1;
            db.Insert(libraryConfig as LibraryConfigComm);
        }

        /// <summary>
        /// Swaps the two brands' positions: the first gets pos2 and the second pos1. Nothing
        /// changes when either key is unknown.
        /// </summary>
        public void UpdateLibraryPosition(string key1, string key2, int pos1, int pos2)
        {
            var first = db.Table<LibraryConfigComm>().FirstOrDefault(x => x.BrandKey == key1);
            var second = db.Table<LibraryConfigComm>().FirstOrDefault(x => x.BrandKey == key2);
            if (first != null && second != null)
            {
                first.Position = pos2;
                second.Position = pos1;
                db.Update(first);
                db.Update(second);
            }
        }

        /// <summary>
        /// Compares brand keys in memory after ToLower, so the match ignores case.
        /// </summary>
        public ILibraryConfig GetLibraryConfig(string brandKey)
            => db.Table<LibraryConfigComm>().ToList().FirstOrDefault(x => x.BrandKey.ToLower() == brandKey.ToLower());

        /// <summary>
        /// Closes the gap after a delete. Example: positions 1, 2, 3, 4 with 2 removed leave 3 as 2
        /// and 4 as 3.
        /// </summary>
        public void DeleteLibraryConfig(string brandKey)
        {
            var config = db.Table<LibraryConfigComm>().ToList().FirstOrDefault(x => x.BrandKey.ToLower() == brandKey.ToLower());
            if (config != null)
            {
                int deletedPosition = config.Position;
                db.Delete(config);
                foreach (var following in db.Table<LibraryConfigComm>().Where(x => x.Position > deletedPosition))
                {
                    following.Position--;
                    db.Update(following);
                }
            }
        }

        public List<ILibraryConfig> GetAllLibraryConfigs()
            => db.Table<LibraryConfigComm>().OrderBy(x => x.Position).ToList().Cast<ILibraryConfig>().ToList();

        /// <summary>
        /// Upserts each item by TableId.
        /// </summary>
        public void InsertOrUpdateLibraryInternationalizations(long libraryID, IEnumerable<ILibraryInternationalization> libraryInternationalizations)
        {
            foreach (var libraryInternationalization in libraryInternationalizations)
            {
                if (db.Table<LibraryInternationalizationComm>().FirstOrDefault(x => x.TableId == libraryInternationalization.TableId) != null)
                    db.Update(libraryInternationalization as LibraryInternationalizationComm);
                else
                    db.Insert(libraryInternationalization as LibraryInternationalizationComm);
            }
        }

        public IEnumerable<ILibraryInternationalization> GetLibraryInternationalizations(long libraryConfigID)
            => db.Table<LibraryInternationalizationComm>().Where(x => x.LibraryConfigId == libraryConfigID).ToList();

        public void DeleteLibraryInternationalizations(long libraryConfigID)
        {
            foreach (var internationalization in db.Table<LibraryInternationalizationComm>().Where(x => x.LibraryConfigId == libraryConfigID))
                db.Delete(internationalization);
        }

        /// <summary>
        /// A null list deletes all about infos of the internationalization. When any row for that
        /// id exists, every given item goes through Update and none is inserted; otherwise all are
        /// inserted.
        /// </summary>
        public void InsertOrUpdateAboutInfos(long internationalizationID, IEnumerable<IAboutInfo> abtInfos)
        {
            if (abtInfos == null)
            {
                DeleteAboutInfos(internationalizationID);
                return;
            }

            if (db.Table<AboutInfoComm>().Where(x => x.LibraryInternationalizationTableId == internationalizationID).ToList().Any())
            {
                foreach (var aboutInfo in abtInfos)
                    db.Update(aboutInfo as AboutInfoComm);
            }
            else
            {
                foreach (var aboutInfo in abtInfos)
                    db.Insert(aboutInfo as AboutInfoComm);
            }
        }

        public IEnumerable<IAboutInfo> GetAboutInfos(long internationalizationID)
            => db.Table<AboutInfoComm>().Where(x => x.LibraryInternationalizationTableId == internationalizationID).ToList();

        public void DeleteAboutInfos(long internationalizationID)
        {
            foreach (var aboutInfo in db.Table<AboutInfoComm>().Where(x => x.LibraryInternationalizationTableId == internationalizationID).ToList())
                db.Delete(aboutInfo);
        }

        /// <summary>
        /// Opens the branding file with BRANDING_KEY and runs SQLCipher's cipher_migrate on it. Its
        /// config, internationalizations and about infos replace local rows only when the brand is
        /// unknown locally or the file's LastModified is newer. The file must hold a
        /// LibraryConfigComm row, since its BrandKey is read without a null check. The file is
        /// deleted afterwards, and a failed delete is only logged.
        /// </summary>
        public string AbsorbBranding(string brandPath)
        {
            var brandDb = new SQLite.SQLiteConnection(new SQLite.SQLiteConnectionString(brandPath, true, BRANDING_KEY));
            db.CreateCommand(CIPHER_LICENSE_PRAGMA).ExecuteScalar<string>();
            brandDb.CreateCommand("PRAGMA cipher_migrate;").ExecuteScalar<string>();

            var brandConfig = brandDb.Table<LibraryConfigComm>().FirstOrDefault();
            var brandInternationalizations = brandDb.Table<LibraryInternationalizationComm>().ToList();
            var brandAboutInfos = brandDb.Table<AboutInfoComm>().ToList();

            var installedConfig = GetLibraryConfig(brandConfig.BrandKey);
            if (installedConfig == null || installedConfig.LastModified < brandConfig.LastModified)
            {
                db.InsertOrReplace(brandConfig);
                foreach (var internationalization in brandInternationalizations)
                    db.InsertOrReplace(internationalization);
                foreach (var aboutInfo in brandAboutInfos)
                    db.InsertOrReplace(aboutInfo);
            }
            brandDb.Close();
            brandDb.Dispose();

            try
            {
                File.Delete(brandPath);
            }
            catch (Exception e)
            {
                logger.Error("Could not delete old branding. Branding was successful, but the file should be deleted by hand. " + e.Message);
            }
            return brandConfig.BrandKey;
        }
        #endregion

        #region User Uploads and Permissions
        /// <summary>
        /// Deferred query filtered on the initialized user's Id.
        /// </summary>
        public IEnumerable<IUserUploadedTitle> GetUserUploadedTitles()
            => db.Table<UserUploadedTitle>().Where(x => x.UserId == this.InitializedUser.Id);

        /// <summary>
        /// Stamps each permission with userId and upserts it by TableId; a null list does nothing.
        /// </summary>
        public void InsertOrUpdateUserPermissions(long userId, IEnumerable<IPermission> userPermissions)
        {
            if (userPermissions == null)
                return;

            foreach (var userPermission in userPermissions)
            {
                userPermission.UserId = userId;
                if (db.Table<PermissionComm>().FirstOrDefault(x => x.TableId == userPermission.TableId) != null)
                    db.Update(userPermission as PermissionComm);
                else
                    db.Insert(userPermission as PermissionComm);
            }
        }

        /// <summary>
        /// Returns the user's permissions for the publisher together with those stored with an
        /// empty publisher ref.
        /// </summary>
        public IEnumerable<IPermission> GetUserPermissions(long userId, Guid publisherRef)
            => db.Table<PermissionComm>().Where(x => x.UserId == userId && (x.PublisherRef == publisherRef || x.PublisherRef == Guid.Empty)).ToList();

        public void DeleteUserPermissions(long userId)
        {
            foreach (var permission in db.Table<PermissionComm>().Where(x => x.UserId == userId))
                db.Delete(permission);
        }

        /// <summary>
        /// For every local upload not yet Completed: when the server list lacks its TableGuid it is
        /// marked Completed, otherwise it takes the server's state and LastModified. A null list
        /// therefore completes every pending upload. Returns the rows it changed.
        /// </summary>
        public IEnumerable<IUserUploadedTitle> HandleProcessingUserUploadedTitles(IEnumerable<IUserUploadedTitle> respUploadedTitles)
        {
            if (respUploadedTitles == null)
                respUploadedTitles = new List<IUserUploadedTitle>();

            var processedTitles = new List<UserUploadedTitle>();
            foreach (var processingItem in db.Table<UserUploadedTitle>().Where(x => x.UploadState != EnumUserUploadedTitleState.Completed))
            {
                var serverItem = respUploadedTitles.FirstOrDefault(x => x.TableGuid == processingItem.TableGuid);
                if (serverItem == null)
                    processingItem.UploadState = EnumUserUploadedTitleState.Completed;
                else
                {
                    processingItem.UploadState = serverItem.UploadState;
                    processingItem.LastModified = serverItem.LastModified;
                }
                db.Update(processingItem);
                processedTitles.Add(processingItem);
            }
            return processedTitles;
        }

        /// <summary>
        /// Deletes the title's versions, the upload row and the title by primary key. The
        /// VersionLicense and TitleLicense deletes use the same id values as the version and title
        /// rows.
        /// </summary>
        public void HandleDeleteUserUploadedTitle(Guid dataUserUploadedTitleRef)
        {
            var processingItem = db.Table<UserUploadedTitle>().FirstOrDefault(x => x.TableGuid == dataUserUploadedTitleRef);
            if (processingItem == null)
                return;

            foreach (var version in db.Table<Versions>().Where(x => x.TitleId == processingItem.TitleId).ToList())
            {
                db.Delete<Versions>(version.Id);
                db.Delete<VersionLicense>(version.Id);
            }
            db.Delete<UserUploadedTitle>(processingItem.TableId);
            db.Delete<Titles>(processingItem.TitleId);
            db.Delete<TitleLicense>(processingItem.TitleId);
        }

        /// <summary>
        /// Returns the stored plan for the user's Guid, or null; throws when UserUID is not a valid
        /// Guid.
        /// </summary>
        public IPaidSubscriptionDefinition GetUserSubscriptionPlan()
        {
            var userGuid = Guid.Parse(this.InitializedUser.UserUID);
            return db.Table<PaidSubscriptionDefinition>().FirstOrDefault(x => x.UserRef == userGuid);
        }
        #endregion

        #region Announcements
        /// <summary>
        /// Makes sure a LastSync row exists, seeded with DateTime.MinValue in round-trip format,
        /// and parses it as UTC. A lookup that throws InvalidOperationException inserts the seed
        /// and returns MinValue.
        /// </summary>
        public DateTime GetLastAnnouncementSync()
        {
            DateTime lastSync = DateTime.MinValue;
            try
            {
                if (db.Table<AnnouncementConfig>().All(x => x.Key != AnnouncementConfigKey.LastSync))
                    db.Insert(new AnnouncementConfig() { Value = DateTime.MinValue.ToString("o"), Key = AnnouncementConfigKey.LastSync });

                lastSync = DateTime.Parse(db.Get<AnnouncementConfig>(x => x.Key == AnnouncementConfigKey.LastSync).Value,
                    CultureInfo.CurrentCulture, DateTimeStyles.AssumeUniversal).ToUniversalTime();
            }
            catch (InvalidOperationException)
            {
                db.Insert(new AnnouncementConfig() { Value = DateTime.MinValue.ToString("o"), Key = AnnouncementConfigKey.LastSync });
            }
            return lastSync;
        }

        /// <summary>
        /// Replaces each stored announcement with the same TableGuid by the incoming one, so
        /// locally changed fields such as IsNew take the incoming values. Items that are not
        /// Announcement are skipped.
        /// </summary>
        public void SaveAnnouncements(IEnumerable<IAnnouncement> announcements)
        {
            var toInsert = new List<Announcement>();
            foreach (var announcement in announcements)
            {
                var concAnn = announcement as Announcement;
                if (concAnn != null)
                {
                    toInsert.Add(concAnn);
                    var existing = db.Find<Announcement>(x => x.TableGuid == concAnn.TableGuid);
                    if (existing != null)
                        db.Delete(existing);
                }
            }
            db.InsertAll(toInsert);
        }

        /// <summary>
        /// Copies only title, content and the two Allow flags onto stored announcements; incoming
        /// items with no stored match are ignored.
        /// </summary>
        public void UpdateAnnouncements(IEnumerable<IAnnouncement> announcements)
        {
            foreach (var announcement in announcements)
            {
                var concAnn = announcement as Announcement;
                var existing = db.Find<Announcement>(x => x.TableGuid == concAnn.TableGuid);
                if (existing != null)
                {
                    existing.Title = announcement.Title;
                    existing.Content = announcement.Content;
                    existing.AllowComments = announcement.AllowComments;
                    existing.AllowScoreDisplay = announcement.AllowScoreDisplay;
                    db.Update(existing);
                }
            }
        }

        /// <summary>
        /// Relies on Get throwing InvalidOperationException when no row has the key, and inserts in
        /// that case.
        /// </summary>
        public void UpdateAnnouncementConfig(AnnouncementConfigKey key, string value)
        {
            try
            {
                var config = db.Get<AnnouncementConfig>(x => x.Key == key);
                config.Value = value;
                db.Update(config);
            }
            catch (InvalidOperationException)
            {
                var config = new AnnouncementConfig() { Value = value, Key = key };
                db.Insert(config);
            }
        }

        /// <summary>
        /// For each announcement, re-reads the tag, comment and attachment tables and their pair
        /// tables in full and joins them in memory. Tags and comments are joined by TableId,
        /// attachments by TableGuid. A missing score counts as 0.
        /// </summary>
        public IEnumerable<IAnnouncementViewModel> GetAllAnnouncements(Guid publisherRef)
        {
            var announcements = db.Table<Announcement>().ToList();
            var scores = GetScores(publisherRef);
            var viewModels = new List<AnnouncementViewModel>();

            foreach (var ann in announcements)
            {
                int score = 0;
                scores.TryGetValue(ann.TableGuid, out score);

                var tags = db.Table<Tag>().ToList()
                    .Join(db.Table<AnnouncementTagPair>().ToList(), t => t.TableId, atp => atp.TagId, (t, atp) => new { Tag = t, AnnouncementId = atp.AnnouncementId })
                    .Where(x => x.AnnouncementId == ann.TableId)
                    .Select(x => x.Tag);

                var comments = db.Table<AnnouncementComment>().ToList()
                    .Join(db.Table<AnnouncementCommentPair>().ToList(), c => c.TableId, acp => acp.CommentId, (c, acp) => new { Comment = c, AnnouncementId = acp.AnnouncementId })
                    .Where(x => x.AnnouncementId == ann.TableId)
                    .Select(x => x.Comment)
                    .ToList<IAnnouncementComment>();

                var attachments = db.Table<AnnouncementAttachment>().ToList()
                    .Join(db.Table<AnnouncementAttachmentPair>().ToList(), a => a.TableGuid, aap => aap.AttachmentRef, (a, aap) => new { Attachment = a, AnnouncementId = aap.AnnouncementRef })
                    .Where(x => x.AnnouncementId == ann.TableGuid)
                    .Select(x => x.Attachment)
                    .ToList<IAnnouncementAttachment>();

                viewModels.Add(new AnnouncementViewModel()
                {
                    Announcement = ann,
                    Score = score,
                    Tags = tags.ToList(),
                    NumberOfComments = comments.Count,
                    NumberOfAttachments = attachments.Count
                });
            }
            return viewModels;
        }

        /// <summary>
        /// Joins all comments with their pairs in memory and keeps those linked to the announcement
        /// id.
        /// </summary>
        public IEnumerable<IAnnouncementComment> GetAnnouncementComments(long announcementId)
        {
            return db.Table<AnnouncementComment>().ToList()
                .Join(db.Table<AnnouncementCommentPair>().ToList(), c => c.TableId, acp => acp.CommentId, (c, acp) => new { Comment = c, AnnouncementId = acp.AnnouncementId })
                .Where(x => x.AnnouncementId == announcementId)
                .Select(x => x.Comment)
                .ToList<IAnnouncementComment>();
        }

        /// <summary>
        /// For each stored rejected announcement, deletes its attachments along with their pair
        /// rows, then the announcement. A pair whose attachment is missing is left in place.
        /// </summary>
        public void RemoveRejectedAnnouncements(IEnumerable<IAnnouncement> respRejections)
        {
            foreach (var reject in respRejections)
            {
                var exist = db.Find<Announcement>(x => x.TableGuid == reject.TableGuid);
                if (exist != null)
                {
                    foreach (var assoc in db.Table<AnnouncementAttachmentPair>().ToList().Where(x => x.AnnouncementRef == exist.TableGuid))
                    {
                        var attachment = db.Find<AnnouncementAttachment>(x => x.TableGuid == assoc.AttachmentRef);
                        if (attachment != null)
                        {
                            db.Delete(attachment);
                            db.Delete(assoc);
                        }
                    }
                    db.Delete(exist);
                }
            }
        }

        /// <summary>
        /// Collects the announcement's attachments and unwraps their data in memory only, without
        /// saving.
        /// </summary>
        public IEnumerable<IAnnouncementAttachment> GetAttachments(Guid announcementRef)
        {
            var pairs = db.Table<AnnouncementAttachmentPair>().ToList().Where(x => x.AnnouncementRef == announcementRef);
            var attachments = new List<AnnouncementAttachment>();
            foreach (var assoc in pairs)
            {
                var attachment = db.Find<AnnouncementAttachment>(x => x.TableGuid == assoc.AttachmentRef);
                if (attachment != null)
                {
                    byte[] data = attachment.AttachmentData;
                    //Unwrap every layer of base64 encoding
                    while (data != null && data.Length > 0)
                    {
                        try
                        {
                            data = Convert.FromBase64String(Encoding.UTF8.GetString(data));
                        }
                        catch
                        {
                            break;
                        }
                    }
                    attachment.AttachmentData = data;
                    attachments.Add(attachment);
                }
            }
            return attachments;
        }

        /// <summary>
        /// Incoming attachments replace stored rows with the same TableGuid. Every attachment
        /// previously paired with the announcement is then deleted with its pair. The old pairs are
        /// read before the new rows are inserted, so the new ones survive.
        /// </summary>
        public void SaveAttachments(IEnumerable<IAnnouncementAttachment> attachments, Guid announcementRef)
        {
            var attachmentsToInsert = new List<AnnouncementAttachment>();
            var pairsToInsert = new List<AnnouncementAttachmentPair>();

            foreach (var attachment in attachments)
            {
                var concAtt = attachment as AnnouncementAttachment;
                if (concAtt != null)
                {
                    pairsToInsert.Add(new AnnouncementAttachmentPair() { AttachmentRef = concAtt.TableGuid, AnnouncementRef = announcementRef });

                    attachmentsToInsert.Add(concAtt);
                    var existing = db.Find<AnnouncementAttachment>(x => x.TableGuid == concAtt.TableGuid);
                    if (existing != null)
                        db.Delete(existing);
                }
            }

            var existingPairs = db.Table<AnnouncementAttachmentPair>().Where(x => x.AnnouncementRef == announcementRef).ToList();
            foreach (var attachmentRef in existingPairs.Select(a => a.AttachmentRef).ToList())
            {
                var oldAttachment = db.Table<AnnouncementAttachment>().FirstOrDefault(x => x.TableGuid == attachmentRef);
                if (oldAttachment != null)
                    db.Delete(oldAttachment);

                var oldPair = existingPairs.FirstOrDefault(x => x.AttachmentRef == attachmentRef && x.AnnouncementRef == announcementRef);
                if (oldPair != null)
                    db.Delete(oldPair);
            }

            db.InsertAll(attachmentsToInsert);
            db.InsertAll(pairsToInsert);
        }

        /// <summary>
        /// Replaces each comment by TableId and adds a pair only when that comment-announcement
        /// link is not stored yet, so repeated saves do not duplicate links.
        /// </summary>
        public void SaveComments(IEnumerable<IAnnouncementComment> comments)
        {
            var commentsToInsert = new List<AnnouncementComment>();
            var pairsToInsert = new List<AnnouncementCommentPair>();

            foreach (var comment in comments)
            {
                var concCom = comment as AnnouncementComment;
                if (concCom != null)
                {
                    if (db.Find<AnnouncementCommentPair>(x => x.CommentId == concCom.TableId && x.AnnouncementId == concCom.AnnouncementId) == null)
                        pairsToInsert.Add(new AnnouncementCommentPair() { CommentId = concCom.TableId, AnnouncementId = concCom.AnnouncementId });

                    commentsToInsert.Add(concCom);
                    var existing = db.Find<AnnouncementComment>(x => x.TableId == concCom.TableId);
                    if (existing != null)
                        db.Delete(existing);
                }
            }

            db.InsertAll(commentsToInsert);
            db.InsertAll(pairsToInsert);
        }

        /// <summary>
        /// Inserts the comment and its link without checking for existing rows.
        /// </summary>
        public void SaveComment(IAnnouncementComment comment)
        {
            var pair = new AnnouncementCommentPair() { CommentId = comment.TableId, AnnouncementId = comment.AnnouncementId };
            db.Insert(comment);
            db.Insert(pair);
        }

        /// <summary>
        /// Deletes the rejected comments; their pair rows are kept.
        /// </summary>
        public void RemoveRejectedComments(IEnumerable<IAnnouncementComment> respComments)
        {
            foreach (var reject in respComments)
            {
                var existing = db.Find<AnnouncementComment>(x => x.TableId == reject.TableId);
                if (existing != null)
                    db.Delete(existing);
            }
        }

        /// <summary>
        /// When several rows share an announcement ref, the last one read wins.
        /// </summary>
        public Dictionary<Guid, int> GetScores(Guid publisherRef)
        {
            var scores = new Dictionary<Guid, int>();
            foreach (var score in db.Table<AnnouncementScore>().Where(x => x.PublisherRef == publisherRef).ToList())
                scores[score.AnnouncementRef] = score.Score;
            return scores;
        }

        /// <summary>
        /// Uses InsertOrReplace, which replaces a row only when one with the same primary key
        /// exists.
        /// </summary>
        public void SaveScores(Dictionary<Guid, int> scores, Guid publisherRef)
        {
            foreach (var score in scores)
                db.InsertOrReplace(new AnnouncementScore() { AnnouncementRef = score.Key, Score = score.Value, PublisherRef = publisherRef });
        }

        /// <summary>
        /// For each entry, replaces tags by TableId and adds a tag-announcement pair only when
        /// missing, then inserts that entry's batch.
        /// </summary>
        public void SaveTags(Dictionary<Guid, IEnumerable<ITag>> tagsDict)
        {
            foreach (var entry in tagsDict)
            {
                var tagsToInsert = new List<Tag>();
                var pairsToInsert = new List<AnnouncementTagPair>();

                foreach (var tag in entry.Value)
                {
                    if (db.Find<AnnouncementTagPair>(x => x.TagId == tag.TableId && x.AnnouncementId == tag.AnnouncementId) == null)
                        pairsToInsert.Add(new AnnouncementTagPair() { TagId = tag.TableId, AnnouncementId = tag.AnnouncementId });

                    tagsToInsert.Add(tag as Tag);
                    var existing = db.Find<Tag>(x => x.TableId == tag.TableId);
                    if (existing != null)
                        db.Delete(existing);
                }

                db.InsertAll(tagsToInsert);
                db.InsertAll(pairsToInsert);
            }
        }

        /// <summary>
        /// Saves IsNew as false; an unknown ref does nothing.
        /// </summary>
        public void MarkAnnouncementAsRead(Guid announcementRef)
        {
            var announcement = db.Find<Announcement>(x => x.TableGuid == announcementRef);
            if (announcement != null)
            {
                announcement.IsNew = false;
                db.Update(announcement);
            }
        }

        /// <summary>
        /// Throws NullReferenceException for an unknown ref, then unwraps nested base64 in memory
        /// as GetAttachments does.
        /// </summary>
        public IAnnouncementAttachment GetAttachment(Guid attachmentRef)
        {
            var attachment = db.Find<AnnouncementAttachment>(x => x.TableGuid == attachmentRef);
            if (attachment == null)
                throw new NullReferenceException(string.Format("Attachment with ref : {0} not found.", attachmentRef.ToString()));

            byte[] data = attachment.AttachmentData;
            //Unwrap every layer of base64 encoding
            while (data != null && data.Length > 0)
            {
                try
                {
                    data = Convert.FromBase64String(Encoding.UTF8.GetString(data));
                }
                catch
                {
                    break;
                }
            }
            attachment.AttachmentData = data;
            return attachment;
        }

        /// <summary>
        /// Adds the rating to an existing score (for example 4 plus -1 gives 3); otherwise stores
        /// the rating as the first score.
        /// </summary>
        public void UpdateAnnouncementScore(int rating, Guid announcementRef, Guid publisherRef)
        {
            var score = db.Find<AnnouncementScore>(x => x.AnnouncementRef == announcementRef && x.PublisherRef == publisherRef);
            if (score != null)
            {
                score.Score += rating;
                db.Update(score);
                return;
            }
            var newScore = new AnnouncementScore() { AnnouncementRef = announcementRef, PublisherRef = publisherRef, Score = rating };
            db.Insert(newScore);
        }

        /// <summary>
        /// Records one rating per user and announcement; returns false when that pair is already
        /// stored.
        /// </summary>
        public bool SubmitAnnouncementRating(string userUID, Guid announcementRef)
        {
            var rating = new UserAnnouncementRating() { UserUID = userUID, AnnouncementRef = announcementRef };
            if (db.Find<UserAnnouncementRating>(x => x.AnnouncementRef == announcementRef && x.UserUID == userUID) == null)
            {
                db.Insert(rating);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the incoming announcements not yet stored. It has to run before
        /// SaveAnnouncements stores them, because afterwards every one of them is found and the
        /// result is empty.
        /// </summary>
        public IEnumerable<IAnnouncement> GetAnnouncementsToNotify(IEnumerable<IAnnouncement> announcements)
        {
            var existingAnnouncements = db.Table<Announcement>().ToList().Select(a => a.TableGuid).ToList();
            return announcements.Where(a => !existingAnnouncements.Contains(a.TableGuid)).ToList();
        }
        #endregion
    }
}
