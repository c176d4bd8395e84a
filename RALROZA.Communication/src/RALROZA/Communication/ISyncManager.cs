using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using RALROZA.Common.Professor;
using Common.Communication;
using RALROZA.Common;
using RALROZA.Common.Professor;
using RALROZA.Interfaces;
using RALROZA.Model.Interfaces;
using RALROZA.Model.Interfaces.ComPipeline;
using RALROZA.Model.Interfaces.Configuration;
using RALROZA.Model.Interfaces.MetaUserContent;
using RALROZA.Model.Interfaces.UserContent;
using RALROZA.Utility;
using RALROZA.Utility.Enums;

namespace RALROZA.Communication
{
	/// <summary>
	/// Talks to the publisher's server for the app: login, library, downloads, updates and user content.
	/// </summary>
	public interface ISyncManager
	{
		Guid Session { get; set; }

		string ServerConnectionString { get; set; }

		IUpdateInstructionCollection GetUpdateDataAndSetHashes(Guid oldBookRef, Guid newBookRef, out HashSet<int> insert, out HashSet<int> delete, out HashSet<int> modify);

		IPutActivityResponse PutActivities(IEnumerable<IActivity> actList, out StatCode wireStat, out UserSessionStatusValues sessionInfo);

		IPutCancelIntentResponse PutCancelIntent(Guid sessionRef, Guid transactionRef, out StatusCode status);

		void PutOperation(RALROZA.Common.Operation op, Object jsonArgs);

		IPutPurchaseIntentResponse PutPurchaseIntent(Guid sessionRef, Guid publisherRef, int storeId, string productCode, out StatusCode status);

		IPutHashResponse PutSession(Guid sessionRef, string saltedPassword, out StatusCode status);

		StatusCode RequestAccess(Guid titleRef, Guid versionRef);

		StatusCode RequestKey(Guid versionRef, out string iebKey, out string checksum);

		IRequestPreUserResponse RequestPreUser(Guid publisherRef, out StatusCode status);

		IProviderLoginResponse RunLogin(Guid sessionRef, string username, string password, string deviceId, int width, int height, string deviceDescription, out StatusCode status, AuthProviderType provider, string token, string platform, string appVersion);

		ISsoLoginResponse RunSsoLogin(Guid sessionRef, string username, string deviceId, int width, int height, string deviceDescription, out StatusCode status, string authToken, Guid publisherRef, string tenantOverride);

		IProviderLoginResponse RunLogin(string username, string password, string deviceId, int width, int height, string deviceDescription, string token, out StatusCode status, AuthProviderType provider, string platform, string appVersion);

		StatusCode DownloadTitle(ref IDownloadStateInfoLocal download, string pathToDownload, IConfiguration config, IFileManager mngr, IProgress<IDownloadStateInfoLocal> progress, ISocket socket);

		void FetchTitleMappings(IComPipeLine com, Guid titleRef, bool overrideHasRows);

		IRequestProductsResponse GetIAPProducts(Guid publisherRef, string language, out StatusCode status);

		IRequestSubscribedResponse GetIAPSubscriptions(Guid publisherRef, string language, string token, DateTime lastUpdate, out DateTime serverTimestamp, out StatusCode status);

		void StartUpdate(IComPipeLine com, IDownloadStateInfoLocal download, IConfiguration config, out StatusCode status, IProgress<IDownloadStateInfoLocal> progress, ISocket socket);

		IRequestTransactionRefResponse TransactionReferenceRequest(Guid publsherRef, int storeId, string productCode, out StatusCode status);

		StatusCode UploadNewActions(IDownloadStateInfoLocal downloadInfo, IProgress<IDownloadStateInfoLocal> progress, IConfiguration config, IMetaUserContent metaUserContent, IUserContent userContent, IUser user, out IEnumerable<TableRef> updatedTables, List<IMetaActions>? endList = null, List<IMetaActions>? initialList = null);

		ISubscribedPublisherInfo FlowNextNAvailableTitles(Guid pubRef, ObdevexBatch batch, out StatusCode status);

		StatusCode DeleteHistory(Guid versionRef);

		IRequestSplashResponse? SplashRequest(Guid titleRef);

		StatusCode CheckAccess(Guid titleRef);

		StatusCode UploadUserFormSubmissions(IEnumerable<IUserFormSubmission> submissions, Dictionary<Guid, IEnumerable<Guid>> submissionToTitles, Dictionary<Guid, Guid> submissionToVersionRef, Dictionary<Guid, Guid> userFormDefinitionRef);

		IPutUserFormsDownloadResponse DownloadUserFormSubmissions(Guid titleRef, DateTime lastCommunitySync);

		IGetChatTitleStateResponse GetChatTitleState(Guid versionRef);

		IPutUserFormAttachmentDownloadResponse DownloadUserFormAttachments(Guid titleRef, Guid userFormSubmissionRef);

		IPutUserFormAttachmentUploadResponse UploadUserFormAttachments(Guid titleRef, Guid userFormSubmissionRef, IEnumerable<IUserFormSubmissionAttachment> attachments);

		StatusCode UploadUserReadReceipt(Guid userFormSubmissionRef, Guid titleRef);

		Task<StatusCode> DownloadTitleDangerous(IDownloadStateInfoLocal download, Guid versionRef, string targetFolder, IFileManager fmngr, IConfiguration config, IProgress<IDownloadStateInfoLocal> progress, ISocket socket, Guid titleRef);

		IGetLibraryConfigResponse GetLibraryConfig(string brandKey, DateTime lastUpdated);

		IGetUserPermissionsResponse GetUserPermissions(int userId, out StatusCode status);

		IGetGlobalNotesForVersionResponse GetGlobalNotesForVersion(Guid versionRef, DateTime lastSync, out StatusCode status);

		IPutGlobalNoteResponse PutGlobalNote(Guid versionRef, IGlobalNote note, IEnumerable<IGlobalNoteRange> ranges, out StatusCode status);

		IUploadUserBookResponse UploadUserBook(string dataBookName, byte[] dataBookBytes, string fileName, out StatusCode status);

		IGetProcessingUserTitlesResponse GetProcessingUserTitles(out StatusCode status);

		IDeleteUserTitleResponse DeleteUserTitle(Guid userUploadedTitleRef, out StatusCode status);

		IGetChatTitlesResponse GetChatTitles();

		IGetChatModelsResponse GetChatModels();

		Task<(Stream Message, StatusCode status)> PostChat(IChatRequest chatRequest, HttpClient professorClient);

		IPostProcessBookR ProcessBook(Guid versionRef);

		IGetAnnouncementsResponse DownloadAnnouncements(DateTime lastSync, Guid publisherRef);

		IGetAnnouncementAttachmentsResponse DownloadAnnouncementAttachments(Guid announcementRef);

		IGetAnnouncementScoresResponse FetchAnnouncementScores(Guid publisherRef);

		StatusCode UploadAnnouncementReadReceipt(Guid announcementRef);

		IPutAnnouncementCommentUploadResponse SaveComment(string comment, long announcementId);

		IPutAnnouncementRatingResponse SubmitAnnouncementRating(short rating, Guid announcementRef);

		StatusCode UploadNewActions(IDownloadStateInfoLocal downloadInfo, IProgress<IDownloadStateInfoLocal> progress, IConfiguration config, IMetaUserContent metaUserContent, IUserContent userContent, IUser user, List<IMetaActions> endList = null, List<IMetaActions> initialList = null);

		HashSet<Guid> GetUcIdentifiers(Guid versionRed);

		bool IsMigrationAvailable(Guid oldVersion, Guid newVersion, out IRequestMigratableUCDownloadResponse newVerResponse);

		bool IsMigrationAvailable(Guid oldVersion, IRequestMigratableUCDownloadResponse newVersionResponse);

		StatusCode PutLogs(string pathToLogs, SettingsTarget currentConfig, string comments, Guid publisherRef, bool isFatal);
	}
}
