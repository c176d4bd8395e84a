using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Communication.DTO;
using Common.Communication;
using Newtonsoft.Json;
using ProtoBuf;
using RALROZA.Common;

namespace RALROZA.Communication
{
    /// <summary>
    /// The typed senders of the channel. Each one posts its request through <see cref="Send{TResponse}"/>
    /// under the WireCommunicationType that CommunicationFactory.DecodeTerminalRequest decodes it by,
    /// and reads back the reply class that the matching CommunicationFactory.New...Response writes.
    /// </summary>
    public partial class ProtoCommunicationChannel
    {
        /// <summary>
        /// Sends one request as PublisherTitlesRequest does: the request is serialized with protobuf-net,
        /// wrapped in a WireRequest of <paramref name="requestType"/> and POSTed to ServerConnectionString;
        /// the WireResponse gives the transport status and the session status, and its package is read
        /// back as <typeparamref name="TResponse"/>. An error envelope carries no package: the reply is then
        /// null, which the callers test. A timeout above zero uses a TimeoutWebClient, else the WebClient
        /// default.
        /// </summary>
        private TResponse Send<TResponse>(WireCommunicationType requestType, int protocolId, object request, out StatCode wireStat, out UserSessionStatusValues sessionInfo, int timeoutMilliseconds = 0) where TResponse : class
        {
            using (MemoryStream subStream = new MemoryStream())
            {
                Serializer.NonGeneric.Serialize(subStream, request);

                using (WebClient webClient = timeoutMilliseconds > 0 ? new TimeoutWebClient(timeoutMilliseconds) : new WebClient())
                {
                    WireResponse wireResponse = ProtoWebClient.UploadProto<WireResponse>(webClient, ServerConnectionString, new WireRequest
                    {
                        RequestType = requestType,
                        ProtocolId = protocolId,
                        RequestPackage = subStream.ToArray()
                    });

                    ResolveComChunking(wireResponse);
                    wireStat = wireResponse.StatID;
                    sessionInfo = wireResponse.SessionStatus;
                    if (wireResponse.ReturnPackage == null)
                        return null;
                    using (MemoryStream memStr = new MemoryStream(wireResponse.ReturnPackage))
                        return Utils.Transform(Serializer.Deserialize<TResponse>(memStr));
                }
            }
        }

        #region Version requests
        private IRequestBuildShellResponse RequestBuildShell(RequBuildShell request, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
            => Send<RequBuildShellR>(WireCommunicationType.RequBuildShell, request.ProtocolId, request, out wireStat, out sessionInfo);

        private IRequestBuildShellResponse RequestBuildShellTimeout(RequBuildShell request, int timeoutMilliseconds, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
            => Send<RequBuildShellR>(WireCommunicationType.RequBuildShell, request.ProtocolId, request, out wireStat, out sessionInfo, timeoutMilliseconds);

        private IPutTitleResponse PutTitleRequest(PutTitle request, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
            => Send<PutTitleR>(WireCommunicationType.PutTitle, request.ProtocolId, request, out wireStat, out sessionInfo);

        private IRequestFileResponse FileRequest(RequFile request, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
            => Send<RequFileR>(WireCommunicationType.RequFile, request.ProtocolId, request, out wireStat, out sessionInfo);

        private IRequestDevIdResponse DeviceIdRequest(RequDevId request, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
            => Send<RequDevIdR>(WireCommunicationType.RequDevId, request.ProtocolId, request, out wireStat, out sessionInfo);

        private IRequestBookResponse BookRequest(RequBk request, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
            => Send<RequBkR>(WireCommunicationType.RequBk, request.ProtocolId, request, out wireStat, out sessionInfo);

        private IRequestChunkResponse ChunkRequest(RequCh request, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
            => Send<RequChR>(WireCommunicationType.RequCh, request.ProtocolId, request, out wireStat, out sessionInfo);

        private IRequestTestResponse TestRequest(RequTest request, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
            => Send<RequTestR>(WireCommunicationType.Test, request.ProtocolId, request, out wireStat, out sessionInfo);

        private IPutChunkResponse PutChunkRequest(PutCh request, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
            => Send<PutChR>(WireCommunicationType.PutCh, request.ProtocolId, request, out wireStat, out sessionInfo);

        private IRequestRowsResponse RequestRows(RequRows request, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
            => Send<RequRowsR>(WireCommunicationType.RequRows, request.ProtocolId, request, out wireStat, out sessionInfo);

        private IRequestAccessResponse RequestAccess(RequAccess request, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
            => Send<RequAccessR>(WireCommunicationType.RequAccess, request.ProtocolId, request, out wireStat, out sessionInfo);

        private IRequestAccessCheckResponse PutCheckAccessRequest(RequAccessCheck request, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
            => Send<RequAccessCheckR>(WireCommunicationType.RequAccessCheck, request.ProtocolId, request, out wireStat, out sessionInfo);

        /// <summary>Pan rows of one title for the given tables (SyncManager.FetchTitleMappings).</summary>
        public IRequestPanTitleResponse PanTitleRequest(int protocolId, Guid titleRef, Guid sessionRef, TableRef tableIds, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
            => Send<RequPanR>(WireCommunicationType.RequPan, protocolId, new RequPan(protocolId, titleRef, sessionRef, tableIds), out wireStat, out sessionInfo);

        /// <summary>Update instructions that turn one version of a title into another.</summary>
        public IRequestUpdateResponse UpdateRequest(int protocolId, Guid sessionRef, Guid startingVersionRef, Guid resultingVersionRef, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
            => Send<RequUpdateR>(WireCommunicationType.RequUpdate, protocolId, new RequUpdate(protocolId, sessionRef, startingVersionRef, resultingVersionRef), out wireStat, out sessionInfo);
        #endregion

        #region Login requests
        private ILoginResponse LoginRequest(LoginReq request, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
            => Send<LoginResponse>(WireCommunicationType.LoginReq, request.ProtocolId, request, out wireStat, out sessionInfo);

        private IProviderLoginResponse ProvLoginRequest(ProvLoginReq request, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
            => Send<ProvLoginResponse>(WireCommunicationType.ProvLoginReq, request.ProtocolId, request, out wireStat, out sessionInfo);

        private IProviderLoginResponse ImpersonateAccountRequest(ImpersonateAccountReq request, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
            => Send<ProvLoginResponse>(WireCommunicationType.ImpersonateAccountReq, request.ProtocolId, request, out wireStat, out sessionInfo);

        private ISsoLoginResponse SsoLoginRequest(SsoLoginRequest request, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
            => Send<SsoLoginResponse>(WireCommunicationType.SsoLoginReq, request.ProtocolId, request, out wireStat, out sessionInfo);

        private IRequestPreUserResponse RequestPreUser(RequPreUser request, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
            => Send<RequPreUserR>(WireCommunicationType.RequPreUser, request.ProtocolId, request, out wireStat, out sessionInfo);
        #endregion

        #region standalone execution thread and activity requests
        private IPutHashResponse PutHashRequest(PutHash request, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
            => Send<PutHashR>(WireCommunicationType.PutHash, request.ProtocolId, request, out wireStat, out sessionInfo);

        private IPutLogResponse PutLogRequest(PutLog request, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
            => Send<PutLogR>(WireCommunicationType.PutLog, request.ProtocolId, request, out wireStat, out sessionInfo);

        // CommunicationFactory decodes a PutActivity under PutActivityR.
        private IPutActivityResponse PutActivityRequest(PutActivity request, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
            => Send<PutActivityR>(WireCommunicationType.PutActivityR, request.ProtocolId, request, out wireStat, out sessionInfo);

        /// <summary>Reports a completed operation; object arguments go as JSON text.</summary>
        public IPutOperationResponse PutOperation(int protocolId, Guid sessionRef, Operation completedOp, object jsonArgs, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
            => Send<PutOpR>(WireCommunicationType.PutOp, protocolId, new PutOp(protocolId, sessionRef, completedOp, jsonArgs as string ?? JsonConvert.SerializeObject(jsonArgs)), out wireStat, out sessionInfo);
        #endregion

        #region User custom content
        /// <summary>User content of a version changed since <paramref name="lastSyncTime"/>; rows also deleted are dropped from the new and modified sets.</summary>
        public IRequestUCDownloadResponse RequestUCDownload(int protocolId, Guid versionRef, Guid sessionRef, DateTime lastSyncTime, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
        {
            RequUcR response = Send<RequUcR>(WireCommunicationType.RequUc, protocolId, new RequUc(protocolId, versionRef, sessionRef, lastSyncTime), out wireStat, out sessionInfo);
            return response == null ? null : SortOutDownload(response);
        }

        /// <summary>User content of a version that can migrate to another version.</summary>
        public IRequestMigratableUCDownloadResponse RequestMigratableUCDownload(int protocolId, Guid versionRef, Guid sessionRef, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
            => Send<RequestMigratableUCResponse>(WireCommunicationType.RequestMigrationUCDownload, protocolId, new RequestMigratableUC(protocolId, versionRef, sessionRef), out wireStat, out sessionInfo);

        /// <summary>Uploads user content changes of a version (GetActionTables sorts them into the three sets).</summary>
        public IPutUCUploadResponse PutUCUpload(int protocolId, Guid versionRef, Guid sessionRef, DateTime serverTimeStamp, IEnumerable<IUCTableRows> newRows, IEnumerable<IUCTableRows> deletedRows, IEnumerable<IUCTableRows> modifiedRows, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
            => Send<PutUcR>(WireCommunicationType.PutUc, protocolId, new PutUc(protocolId, versionRef, sessionRef, serverTimeStamp, newRows, modifiedRows, deletedRows), out wireStat, out sessionInfo);

        private IPutUserFormsUploadResponse PutUserFormSubmissionsRequest(PutUserFormsUpload request, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
            => Send<PutUserFormsUploadResponse>(WireCommunicationType.PutUserFormsUploadR, request.ProtocolId, request, out wireStat, out sessionInfo);

        private IPutUserFormsDownloadResponse PutUserFormSubmissionsDownloadRequest(PutUserFormsDownload request, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
            => Send<PutUserFormsDownloadResponse>(WireCommunicationType.PutUserFormsDownloadR, request.ProtocolId, request, out wireStat, out sessionInfo);

        private IPutUserFormAttachmentDownloadResponse PutUserFormAttachmentDownloadRequest(PutUserFormAttachmentDownload request, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
            => Send<PutUserFormAttachmentDownloadResponse>(WireCommunicationType.PutUserFormAttachmentDownloadR, request.ProtocolId, request, out wireStat, out sessionInfo);

        private IPutUserFormAttachmentUploadResponse PutUserFormAttachmentUploadRequest(PutUserFormAttachmentUpload request, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
            => Send<PutUserFormAttachmentUploadResponse>(WireCommunicationType.PutUserFormAttachmentUploadR, request.ProtocolId, request, out wireStat, out sessionInfo);

        private IPutUserReadReceiptUploadResponse PutUserReadReceiptUploadRequest(PutUserReadReceiptUpload request, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
            => Send<PutUserReadReceiptUploadResponse>(WireCommunicationType.PutUserReadReceiptUploadR, request.ProtocolId, request, out wireStat, out sessionInfo);

        private IDeleteHistoryResponse DeleteHistoryRequest(DeleteHistory request, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
            => Send<DeleteHistoryResponse>(WireCommunicationType.DeleteHistory, request.ProtocolId, request, out wireStat, out sessionInfo);

        private IGetGlobalNotesForVersionResponse GetGlobalNotesForVersionRequest(GetGlobalNotesForVersion request, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
            => Send<GetGlobalNotesForVersionResponse>(WireCommunicationType.GetGlobalNotesRequest, request.ProtocolId, request, out wireStat, out sessionInfo);

        private IPutGlobalNoteResponse PutGlobalNoteRequest(PutGlobalNote request, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
            => Send<PutGlobalNoteResponse>(WireCommunicationType.PutGlobalNoteRequest, request.ProtocolId, request, out wireStat, out sessionInfo);
        #endregion

        #region Publishers, titles and purchases
        private IRequestProductsResponse ProductsRequest(RequProducts request, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
            => Send<RequProductsR>(WireCommunicationType.RequProducts, request.ProtocolId, request, out wireStat, out sessionInfo);

        private IRequestSubscribedResponse SubscribedRequest(RequSubscribed request, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
            => Send<RequSubscribedR>(WireCommunicationType.RequSubscribed, request.ProtocolId, request, out wireStat, out sessionInfo);

        private IRequestSplashResponse SplashRequest(RequSplash request, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
            => Send<RequSplashR>(WireCommunicationType.RequSplash, request.ProtocolId, request, out wireStat, out sessionInfo);

        private IPutPurchaseResponse PutPurchaseRequest(PutPurchase request, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
            => Send<PutPurchaseR>(WireCommunicationType.PutPurchase, request.ProtocolId, request, out wireStat, out sessionInfo);

        private IPutPurchaseIntentResponse PutPurchaseIntentRequest(PutPurchaseIntent request, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
            => Send<PutPurchaseIntentR>(WireCommunicationType.PutPurchaseIntent, request.ProtocolId, request, out wireStat, out sessionInfo);

        private IPutPurchaseConfirmResponse PutPurchaseConfirmRequest(PutPurchaseConfirm request, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
            => Send<PutPurchaseConfirmR>(WireCommunicationType.PutPurchaseConfirm, request.ProtocolId, request, out wireStat, out sessionInfo);

        private IPutCancelIntentResponse PutCancelIntentRequest(PutCancelIntent request, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
            => Send<PutCancelIntentR>(WireCommunicationType.PutCancelIntent, request.ProtocolId, request, out wireStat, out sessionInfo);

        private IPutAppReceiptResponse PutAppReceiptRequest(PutAppReceipt request, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
            => Send<PutAppReceiptR>(WireCommunicationType.PutAppReceipt, request.ProtocolId, request, out wireStat, out sessionInfo);

        private IRequestTransactionDetailsResponse TransactionDetailsRequest(RequTransactionDetails request, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
            => Send<RequTransactionDetailsR>(WireCommunicationType.RequTransactionDetails, request.ProtocolId, request, out wireStat, out sessionInfo);

        private IRequestTransactionRefResponse TransactionReferenceRequest(RequTransactionRef request, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
            => Send<RequTransactionRefR>(WireCommunicationType.RequTransactionRef, request.ProtocolId, request, out wireStat, out sessionInfo);

        private IRegisterOfflinePackageResponse PutOfflinePackageRegistrationRequest(RegisterOfflinePackageReq request, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
            => Send<RegisterOfflinePackageResponse>(WireCommunicationType.RegisterOfflinePackageReq, request.ProtocolId, request, out wireStat, out sessionInfo);

        private IRedeemOfflinePackageRegistrationResponse PutOfflinePackageRedemptionRequest(RedeemOfflinePackage request, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
            => Send<RedeemOfflinePackageResponse>(WireCommunicationType.RedeemOfflinePackageReq, request.ProtocolId, request, out wireStat, out sessionInfo);

        private IGetLibraryConfigResponse GetLibraryConfigRequest(GetLibraryConfig request, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
            => Send<GetLibraryConfigResponse>(WireCommunicationType.GetLibraryConfig, request.ProtocolId, request, out wireStat, out sessionInfo);

        private IGetUserPermissionsResponse GetUserPermissionsRequest(GetUserPermissionRequest request, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
            => Send<GetUserPermissionResponse>(WireCommunicationType.GetUserPermissions, request.ProtocolId, request, out wireStat, out sessionInfo);
        #endregion

        #region User books and the chat assistant
        private IUploadUserBookResponse UploadUserBook(UploadUserBook request, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
            => Send<UploadUserBookResponse>(WireCommunicationType.UploadUserBookRequest, request.ProtocolId, request, out wireStat, out sessionInfo);

        private IGetProcessingUserTitlesResponse GetProcessingUserUploadedTitles(GetProcessingUserTitles request, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
            => Send<GetProcessingUserTitlesResponse>(WireCommunicationType.GetProcessingUserTitlesRequest, request.ProtocolId, request, out wireStat, out sessionInfo);

        private IDeleteUserTitleResponse DeleteUserTitle(DeleteUserTitle request, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
            => Send<DeleteUserTitleResponse>(WireCommunicationType.DeleteUserTitleRequest, request.ProtocolId, request, out wireStat, out sessionInfo);

        private IGetChatTitleStateResponse GetChatTitleProcessingState(GetChatTitleStateRequest request, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
            => Send<GetChatTitleStateResponse>(WireCommunicationType.GetChatTitleState, request.ProtocolId, request, out wireStat, out sessionInfo);

        private IGetChatTitlesResponse GetChatTitlesRequest(GetChatTitlesRequest request, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
            => Send<GetChatTitlesResponse>(WireCommunicationType.GetChatTitles, request.ProtocolId, request, out wireStat, out sessionInfo);

        private IGetChatModelsResponse GetChatModelsRequest(GetChatModelsRequest request, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
            => Send<GetChatModelsResponse>(WireCommunicationType.GetChatModels, request.ProtocolId, request, out wireStat, out sessionInfo);

        private IPostProcessBookR PostProcessBookRequest(PostProcessBook request, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
            => Send<PostProcessBookR>(WireCommunicationType.PostProcessBookRequest, request.ProtocolId, request, out wireStat, out sessionInfo);
        #endregion

        #region Announcements
        private IGetAnnouncementsResponse GetAnnouncementsRequest(GetAnnouncements request, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
            => Send<GetAnnouncementsResponse>(WireCommunicationType.GetAnnouncementsRequest, request.ProtocolId, request, out wireStat, out sessionInfo);

        private IGetAnnouncementScoresResponse GetAnnouncementScores(GetAnnouncementScores request, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
            => Send<GetAnnouncementScoresResponse>(WireCommunicationType.GetAnnouncementScoresRequest, request.ProtocolId, request, out wireStat, out sessionInfo);

        private IGetAnnouncementAttachmentsResponse GetAnnouncementAttachments(GetAnnouncementAttachments request, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
            => Send<GetAnnouncementAttachmentsResponse>(WireCommunicationType.GetAnnouncementAttachmentsRequest, request.ProtocolId, request, out wireStat, out sessionInfo);

        private IPutAnnouncementReadReceiptUploadResponse PutAnnouncementReadReceiptUploadRequest(PutAnnouncementReadReceiptUpload request, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
            => Send<PutAnnouncementReadReceiptUploadResponse>(WireCommunicationType.PutAnnouncementReadReceiptUploadRequest, request.ProtocolId, request, out wireStat, out sessionInfo);

        private IPutAnnouncementCommentUploadResponse PutAnnouncementCommentUploadRequest(PutAnnouncementCommentUpload request, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
            => Send<PutAnnouncementCommentUploadResponse>(WireCommunicationType.PutAnnouncementCommentUploadRequest, request.ProtocolId, request, out wireStat, out sessionInfo);

        private IPutAnnouncementRatingResponse PutAnnouncementRatingRequest(PutAnnouncementRating request, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
            => Send<PutAnnouncementRatingResponse>(WireCommunicationType.PutAnnouncementRatingRequest, request.ProtocolId, request, out wireStat, out sessionInfo);
        #endregion
    }
}
