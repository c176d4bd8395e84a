using System;
using System.Collections.Generic;
using Common.Announcement;
using Common.Communication;
using Common.Utility;
using RALROZA.Common;
using RALROZA.Interfaces;
using RALROZA.Utility;
using RALROZA.Utility.Enums;
using Interfaces.Model.Announcement;

namespace RALROZA.Model.Interfaces.Configuration
{
    /// <summary>
    /// The app's configuration database: users, publishers, titles, versions, downloads and settings.
    /// </summary>
    public interface IConfiguration
    {
        Dictionary<int, IVersionInfoLocal> VersionInfo { get; }

        Dictionary<int, ITitleInfoLocal> TitleInfo { get; }

        Dictionary<int, IPublisherInfoLocal> PublisherInfo { get; }

        Dictionary<int, ITitleLicense> TitleLicenseInfo { get; }

        Dictionary<int, IVersionLicense> VersionLicenseInfo { get; }

        IUser InitializedUser { get; }

        void AddAboutListResource(int versionId, int resourceId, string content);

        void AddAboutListResource(int versionId, IEnumerable<IResource> list);

        IAppSettings GetSettings(Guid deviceId, Platform currentPlatform);

        void SaveSettings(IAppSettings settings);

        AccessResult CanAccessVersion(int versionId, string storageFolder);

        void DeleteLicensing(int versionId, bool enforceDeletion);

        void DecrementOfflineLogins(int versionId);

        void ResetOfflineAccessValues();

        void DeleteA(int b);

        void DeleteDownloadState(int versionId);

        void DeleteMigrationSet(IMigrationSet set);

        void DeleteUserContent(int versionId, string filePath);

        void DeleteVersion(int versionId);

        IA GetA(int b);

        IAboutListResources GetAboutListResource(int versionId, int resourceId);

        IDevice GetDevice();

        IEnumerable<IMigrationSet> GetMigrationSet(int toVersion);

        IDownloadStateInfoLocal GetPartialDownload(int versionId, string fromVersion = "");

        bool GetPartialDownloadState(int versionId);

        void Initialize(IUser user);

        void InsertA(IA b);

        void InsertA(int a, string b);

        void InsertMigrationSet(IMigrationSet mig);

        void InsertMigrationSet(KeyValuePair<int, int> fromTo);

        void InsertMigrationSet(int versionFrom, int versionTo);

        KeyValuePair<bool, string> IsA(int c);

        void ResetUcSyncTimeForUser(int versionId);

        void SetDownloadAsPaused(int versionId);

        void SetLocalDownloaded(int versionId);

        void SetLocalDownloadState(IDownloadStateInfoLocal download, IProgress<IDownloadStateInfoLocal> progress, ISocket socket, bool memoryOnly = false);

        void SetTitleCurrentVersion(int titleId, int newVersionId);

        void SetUcSyncTimestamp(DateTime timestamp, int versionId);

        void StoreAndConfigure(IEnumerable<ISubscribedPublisherInfo> publisherInfo, DateTime serverTime, IUser user, bool enforceTitleDeletion, IPaidSubscriptionDefinition userPlan);

        void UpdateOfflineTime(int titleId);

        void UpdateSplashpage(int titleId, IRequestSplashResponse resp);

        Tuple<byte[], byte[]> GetSplashPages(int versionId);

        IEnumerable<ILibraryCell> GetLibraryCells();

        ILibraryCell GetLibraryCell(int titleId, LibraryCellType type = LibraryCellType.MainLibrary);

        ILibraryCell GetLibraryCell(ITitleInfoLocal title, ITitleLicense titleLicense, LibraryCellType type = LibraryCellType.MainLibrary);

        IEnumerable<ILibraryCell> GetLibraryCells(ISubscribedPublisherInfo publisherInfo, ITitleLicense titleLicense, LibraryCellType type = LibraryCellType.MainLibrary);

        void UpdateVersion(int versionId, string aboutList);

        void UpdateLastViewed(int versionId);

        void SetMigrationCompleted(int toVersion, int fromVersion);

        void ValidateA(int versionId);

        void UpdateCopyLicense(int remainingTerms, int titleId);

        bool CreateUserFavouriteTitle(int titleId);

        bool DeleteUserFavouriteTitle(int titleId);

        string GetConfigPairValue(ConfigPairType type, int userId, string defaultValue);

        string AddOrUpdateConfigPairValue(ConfigPairType type, int userId, string newValue);

        IUser GetUserOffline(string userName, string unSaltedPassword, string libraryKey, Guid deviceId, AuthMethodType authMethod);

        string DisableAutomaticUpdates(string val);

        IUser GetUser(string userName, Guid serverId, Guid sessionRef, string unSaltedPassword, bool rememberMe, bool isAnonymous, bool isAutomaticUpdatesEnabled, string libraryKey, Guid deviceId, bool isSso, bool isHashed);

        IUser AddOpenedVersion(int versionId);

        IEnumerable<int> GetValidOpenedVersions();

        IUser RemoveOpenedVersion(int versionId);

        IUser ClearOpenedVersions();

        void ForgetUser(int userId, Guid deviceId);

        void InvalidateUser(int userId);

        IUser GetLocalUser(int userId, Guid deviceId);

        IUser GetLocalUserByUsernameAndLibrary(string username, string libKey, Guid deviceId);

        IEnumerable<IUser> GetRememberedUsers(Guid deviceId);

        void PutLocalActivity(DateTime startTime, int duration, string ipAddr, int titleId);

        ICollection<IActivity> GetCurrentActivities();

        IActivity GetLastActivity();

        void DeleteCurrentActivities();

        void SetLastServerDateTime(DateTime serverTime);

        DateTime GetLastServerDateTime();

        void InitBrandingCollection(out List<ILibraryConfig> installedLibraryConfigurations, out List<ILibraryInternationalization> installedLibraryInternationalizations, out List<IAboutInfo> installedAboutInfos);

        void InsertOrUpdateLibraryConfig(ILibraryConfig libraryConfig);

        void UpdateLibraryPosition(string key1, string key2, int pos1, int pos2);

        ILibraryConfig GetLibraryConfig(string brandKey);

        void DeleteLibraryConfig(string brandKey);

        List<ILibraryConfig> GetAllLibraryConfigs();

        void InsertOrUpdateLibraryInternationalizations(long libraryID, IEnumerable<ILibraryInternationalization> libraryInternationalizations);

        IEnumerable<ILibraryInternationalization> GetLibraryInternationalizations(long libraryConfigID);

        void DeleteLibraryInternationalizations(long libraryConfigID);

        void InsertOrUpdateAboutInfos(long internationalizationID, IEnumerable<IAboutInfo> abtInfos);

        IEnumerable<IAboutInfo> GetAboutInfos(long internationalizationID);

        void DeleteAboutInfos(long internationalizationID);

        string AbsorbBranding(string brandPath);

        IEnumerable<IUserUploadedTitle> GetUserUploadedTitles();

        void InsertOrUpdateUserPermissions(long userId, IEnumerable<IPermission> userPermissions);

        IEnumerable<IPermission> GetUserPermissions(long userId, Guid publisherRef);

        IEnumerable<IUserUploadedTitle> HandleProcessingUserUploadedTitles(IEnumerable<IUserUploadedTitle> respUploadedTitles);

        void HandleDeleteUserUploadedTitle(Guid dataUserUploadedTitleRef);

        IPaidSubscriptionDefinition GetUserSubscriptionPlan();

        DateTime GetLastAnnouncementSync();

        void SaveAnnouncements(IEnumerable<IAnnouncement> announcements);

        void UpdateAnnouncementConfig(AnnouncementConfigKey key, string value);

        IEnumerable<IAnnouncementViewModel> GetAllAnnouncements(Guid publisherRef);

        IEnumerable<IAnnouncementComment> GetAnnouncementComments(long announcementId);

        void RemoveRejectedAnnouncements(IEnumerable<IAnnouncement> respRejections);

        IEnumerable<IAnnouncementAttachment> GetAttachments(Guid announcementRef);

        void SaveAttachments(IEnumerable<IAnnouncementAttachment> attachments, Guid announcementRef);

        void SaveComments(IEnumerable<IAnnouncementComment> comments);

        void SaveComment(IAnnouncementComment comment);

        void RemoveRejectedComments(IEnumerable<IAnnouncementComment> respComments);

        void SaveScores(Dictionary<Guid, int> scores, Guid publisherRef);

        void SaveTags(Dictionary<Guid, IEnumerable<ITag>> tagsDict);

        void MarkAnnouncementAsRead(Guid announcementRef);

        IAnnouncementAttachment GetAttachment(Guid attachmentRef);

        void UpdateAnnouncementScore(int rating, Guid announcementRef, Guid publisherRef);

        bool SubmitAnnouncementRating(string userUID, Guid announcementRef);

        IEnumerable<IAnnouncement> GetAnnouncementsToNotify(IEnumerable<IAnnouncement> announcements);
    }
}
