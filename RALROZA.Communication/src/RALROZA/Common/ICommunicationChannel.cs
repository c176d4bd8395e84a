using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Common.Communication;
using RALROZA.Model;

namespace RALROZA.Common
{
	/// <summary>
	/// The client's line to the publisher server: one method per request (each wraps its DTO in a
	/// WireRequest and returns the reply's DTO, with the transport verdict and session state as out
	/// parameters), the raw ranged file download, and the streamed chat.
	/// </summary>
	public interface ICommunicationChannel
	{
		string ServerConnectionString { get; set; }

		int ProtocolId { get; }

		IRowSerializer SerializerTool { get; }

		IRequestBookResponse BookRequest(int protocolId, Guid versionRef, Guid sessionRef, out StatCode wireStat, out UserSessionStatusValues sessionInfo);

		IRequestChunkResponse ChunkRequest(int protocolId, Guid versionRef, Guid sessionRef, int endRange, int startRange, TableRef tableId, out StatCode wireStat, out UserSessionStatusValues sessionInfo);

		IDeleteHistoryResponse DeleteHistoryRequest(int protocolId, Guid sessionRef, Guid versionRef, out StatCode wireStat, out UserSessionStatusValues sessionInfo);

		IDeleteUserTitleResponse DeleteUserTitle(int protocolId, Guid sessionRef, StatusCode status, Guid userUploadedTitleRef, out StatCode wireStat, out UserSessionStatusValues sessionInfo);

		IRequestDevIdResponse DeviceIdRequest(int protocolId, out StatCode wireStat, out UserSessionStatusValues sessionInfo);

		IRequestFileResponse FileRequest(int protocolId, Guid versionRef, Guid sessionRef, int selector, out StatCode wireStat, out UserSessionStatusValues sessionInfo);

		HttpWebResponse FileRequestDL(int protocolId, Guid versionRef, Guid sessionRef, int selector, long startingOffset, long byteCount);

		IPutUCUploadResponse GetActionTables(int protocolId, Guid sessionRef, Guid versionRef, IEnumerable<IMetaActionsData> changeList, DateTime timestamp, out StatCode wireStat, out UserSessionStatusValues sessionInfo);

		IGetAnnouncementAttachmentsResponse GetAnnouncementAttachments(int protocolId, Guid sessionRef, Guid announcementRef, out StatCode wireStat, out UserSessionStatusValues sessionInfo);

		IGetAnnouncementScoresResponse GetAnnouncementScores(int protocolId, Guid sessionRef, Guid publisherRef, out StatCode wireStat, out UserSessionStatusValues sessionInfo);

		IGetAnnouncementsResponse GetAnnouncementsRequest(int protocolId, DateTime lastSyncDate, Guid sessionRef, Guid publisherRef, out StatCode wireStat, out UserSessionStatusValues sessionInfo);

		IGetChatModelsResponse GetChatModelsRequest(int protocolId, out StatCode wireStat, out UserSessionStatusValues sessionInfo);

		IGetChatTitleStateResponse GetChatTitleProcessingState(int protocolId, Guid sessionRef, Guid versionRef, out StatCode wireStat, out UserSessionStatusValues sessionInfo);

		IGetChatTitlesResponse GetChatTitlesRequest(int protocolId, out StatCode wireStat, out UserSessionStatusValues sessionInfo);

		IGetGlobalNotesForVersionResponse GetGlobalNotesForVersionRequest(int protocolId, Guid sessionRef, Guid versionRef, DateTime lastSync, out StatCode wireStat, out UserSessionStatusValues sessionInfo);

		IGetLibraryConfigResponse GetLibraryConfigRequest(int protocolId, Guid sessionRef, string brandKey, DateTime lastUpdated, out StatCode wireStat, out UserSessionStatusValues sessionInfo);

		IRequestNextNPublisherTitlesResponse GetNextNTitlesRequest(int protocolId, Guid sessionRef, Guid publisherRef, byte[] batch, out StatCode wireStat);

		IGetProcessingUserTitlesResponse GetProcessingUserUploadedTitles(int protocolId, Guid sessionRef, StatusCode status, out StatCode wireStat, out UserSessionStatusValues sessionInfo);

		IGetUserPermissionsResponse GetUserPermissionsRequest(int protocolId, Guid sessionRef, out StatCode wireStat, out UserSessionStatusValues sessionInfo);

		IProviderLoginResponse ImpersonateAccountRequest(int protocolId, Guid sessionRef, Guid deviceId, long targetUserId, out StatCode wireStat, out UserSessionStatusValues sessionInfo);

		IRequestPanTitleResponse PanTitleRequest(int protocolId, Guid titleRef, Guid sessionRef, TableRef table, out StatCode wireStat, out UserSessionStatusValues sessionInfo);

		Task<(Stream stream, StatusCode stat)> PostChatRequest(IPostChatRequest postChatRequest, HttpClient professorClient);

		Task<(Stream stream, StatusCode stat)> PostChatRequest(int protocolId, Guid sessionRef, RALROZA.Common.Professor.IChatRequest chatRequest, HttpClient professorClient);

		IPostProcessBookR PostProcessBookRequest(int protocolId, Guid sessionRef, Guid versionRef, out StatCode wireStat, out UserSessionStatusValues sessionInfo);

		IRequestProductsResponse ProductsRequest(int protocolId, Guid sessionRef, Guid publisherRef, string language, out StatCode wireStat, out UserSessionStatusValues sessionInfo);

		IProviderLoginResponse ProvLoginRequest(int protocolId, Guid sessionRef, string deviceId, string description, string userName, string password, int aspect1, int aspect2, string appConfigId, string token, out StatCode wireStat, out UserSessionStatusValues sessionInfo, AuthProviderType provider, Guid licenceReference = default);

		IRequestPublisherTitlesResponse PublisherTitlesRequest(int protocolId, Guid sessionRef, Guid publisherRef, DateTime lastRequestDate, string language, out StatCode wireStat);

		IPutActivityResponse PutActivity(int protocolId, Guid sessionRef, IEnumerable<IActivity> activity, out StatCode wireStat, out UserSessionStatusValues sessionInfo);

		IPutAnnouncementCommentUploadResponse PutAnnouncementCommentUploadRequest(int protocolId, Guid sessionRef, string comment, long announcementId, out StatCode wireStat, out UserSessionStatusValues sessionInfo);

		IPutAnnouncementRatingResponse PutAnnouncementRatingRequest(int protocolId, Guid sessionRef, short rating, Guid announcementRef, out StatCode wireStat, out UserSessionStatusValues sessionInfo);

		IPutAnnouncementReadReceiptUploadResponse PutAnnouncementReadReceiptUploadRequest(int protocolId, Guid sessionRef, Guid announcementRef, out StatCode wireStat, out UserSessionStatusValues sessionInfo);

		IPutLogResponse PutAppLog(int protocolId, Guid sessionRef, string logFileBody, Guid publisherRef, bool isFatal, out StatCode wireStat, out UserSessionStatusValues sessionInfo);

		IPutAppReceiptResponse PutAppReceiptRequest(int protocolId, Guid sessionRef, Guid publisherRef, int storeId, byte[] appReceipt, out StatCode wireStat, out UserSessionStatusValues sessionInfo);

		IPutCancelIntentResponse PutCancelIntentRequest(int protocolId, Guid sessionRef, Guid transactionRef, out StatCode wireStat, out UserSessionStatusValues sessionInfo);

		IRequestAccessCheckResponse PutCheckAccessRequest(int protocolId, Guid titleRef, Guid sessionRef, out StatCode wireStat, out UserSessionStatusValues sessionInfo);

		IPutGlobalNoteResponse PutGlobalNoteRequest(int protocolId, Guid sessionRef, Guid versionRef, IGlobalNote note, IEnumerable<IGlobalNoteRange> ranges, out StatCode wireStat, out UserSessionStatusValues sessionInfo);

		IPutHashResponse PutHash(int protocolId, Guid sessionRef, string hash, out StatCode wireStat, out UserSessionStatusValues sessionInfo);

		IRedeemOfflinePackageRegistrationResponse PutOfflinePackageRedemptionRequest(int protocolId, Guid license, out StatCode wireStat, out UserSessionStatusValues sessionInfo);

		IRegisterOfflinePackageResponse PutOfflinePackageRegistrationRequest(int protocolId, Guid sessionRef, long targetUserId, out StatCode wireStat, out UserSessionStatusValues sessionInfo);

		IPutOperationResponse PutOperation(int protocolId, Guid sessionRef, Operation completedOp, object jsonArgs, out StatCode wireStat, out UserSessionStatusValues sessionInfo);

		IPutPurchaseConfirmResponse PutPurchaseConfirmRequest(int protocolId, Guid sessionRef, Guid transactionRef, int storeId, string transactionId, byte[] receipt, out StatCode wireStat, out UserSessionStatusValues sessionInfo);

		IPutPurchaseIntentResponse PutPurchaseIntentRequest(int protocolId, Guid sessionRef, Guid publisherRef, int storeId, string productCode, out StatCode wireStat, out UserSessionStatusValues sessionInfo);

		IPutPurchaseResponse PutPurchaseRequest(int protocolId, Guid sessionRef, Guid publisherRef, int storeId, string transactionId, string masterCode, string productCode, float price, string locale, int quantity, DateTime startDate, DateTime endDate, byte[] receipt, out StatCode wireStat, out UserSessionStatusValues sessionInfo);

		IPutUserFormAttachmentDownloadResponse PutUserFormAttachmentDownloadRequest(int protocolId, Guid sessionRef, Guid userFormSubmissionRef, Guid titleRef, out StatCode wireStat, out UserSessionStatusValues sessionInfo);

		IPutUserFormAttachmentUploadResponse PutUserFormAttachmentUploadRequest(int protocolId, Guid sessionRef, Guid userFormSubmissionRef, Guid titleRef, IEnumerable<IUserFormSubmissionAttachment> submissionAttachments, out StatCode wireStat, out UserSessionStatusValues sessionInfo);

		IPutUserFormsDownloadResponse PutUserFormSubmissionsDownloadRequest(int protocolId, Guid titleRef, DateTime lastSyncDate, Guid sessionRef, out StatCode wireStat, out UserSessionStatusValues sessionInfo);

		IPutUserFormsUploadResponse PutUserFormSubmissionsRequest(int protocolId, IEnumerable<IUserFormSubmission> userSubmissions, Dictionary<Guid, IEnumerable<Guid>> SubmissionToTitles, Dictionary<Guid, Guid> SubmissionToVersionRef, Guid sessionRef, Dictionary<Guid, Guid> userFormDefinitionRef, out StatCode wireStat, out UserSessionStatusValues sessionInfo);

		IPutUserReadReceiptUploadResponse PutUserReadReceiptUploadRequest(int protocolId, Guid sessionRef, Guid userFormSubmissionRef, Guid titleRef, out StatCode wireStat, out UserSessionStatusValues sessionInfo);

		IRequestAccessResponse RequestAccess(int protocolId, Guid titleRef, Guid versionRef, Guid sessionRef, out StatCode wireStat, out UserSessionStatusValues sessionInfo);

		IRequestMigratableUCDownloadResponse RequestMigratableUCDownload(int protocolId, Guid versionRef, Guid sessionRef, out StatCode wireStat, out UserSessionStatusValues sessionInfo);

		IRequestPreUserResponse RequestPreUser(int protocolId, Guid publisherRef, out StatCode wireStat, out UserSessionStatusValues sessionInfo);

		IRequestRowsResponse RequestRows(int protocolId, Guid versionRef, Guid sessionRef, IEnumerable<int> rowIds, TableRef tableId, out StatCode wireStat, out UserSessionStatusValues sessionInfo);

		IRequestUCDownloadResponse RequestUCDownload(int protocolId, Guid versionRef, Guid sessionRef, DateTime lastSync, out StatCode wireStat, out UserSessionStatusValues sessionInfo);

		global::Common.Communication.ISsoLoginResponse SsoLoginRequest(int protocolId, Guid sessionRef, string deviceId, string description, string userName, int aspect1, int aspect2, string appConfigId, string authToken, out StatCode wireStat, out UserSessionStatusValues sessionInfo, AuthProviderType provider, Guid publisherRef, string tenantOverride);

		IRequestSubscribedResponse SubscribedRequest(int protocolId, Guid sessionRef, Guid publisherRef, string language, string token, DateTime lastUpdate, out StatCode wireStat, out UserSessionStatusValues sessionInfo);

		IRequestTransactionRefResponse TransactionReferenceRequest(int protocolId, Guid sessionRef, int storeId, Guid publisherRef, string productCode, out StatCode wireStat, out UserSessionStatusValues sessionInfo);

		IRequestUpdateResponse UpdateRequest(int protocolId, Guid sessionRef, Guid startingVersionRef, Guid resultingVersionRef, out StatCode wireStat, out UserSessionStatusValues sessionInfo);

		IUploadUserBookResponse UploadUserBook(int protocolId, Guid sessionRef, string dataBookName, byte[] dataBookBytes, string fileName, out StatCode wireStat, out UserSessionStatusValues sessionInfo);
	}
}
