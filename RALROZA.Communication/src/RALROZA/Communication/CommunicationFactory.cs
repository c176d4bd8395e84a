/*
 * Converts between the raw bytes exchanged with terminals and typed request and response objects,
 * using protobuf-net with two layers of framing. On input, DecodeTerminalRequest reads a
 * WireRequest envelope. Its RequestType picks the class used to decode the nested RequestPackage
 * bytes, and the method returns the decoded request together with that type. On output, each
 * New...Response method serializes one response object and stores those bytes as ReturnPackage in
 * a WireResponse envelope tagged with a response type and a session status. It then serializes the
 * envelope and writes it to the caller's stream. The class keeps no fields, so calls do not depend
 * on one another; the only required order is inside each method, where the inner package must be
 * serialized before the envelope that embeds it.
 */
using Communication.DTO;
using Common.Announcement;
using Common.Communication;
using Common.Utility;
using RALROZA.Common;
using RALROZA.Model;
using RALROZA.Model.Professor;
using RALROZA.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace RALROZA.Communication
{
	/// <summary>
	/// Static codec for the terminal protocol. Every response method writes exactly one serialized
	/// WireResponse to the stream it is given and neither flushes nor closes that stream, so the
	/// caller keeps ownership of it. Every envelope built for a real reply carries StatID NoError,
	/// and the outcome the caller chose travels in the StatusCode stored inside the inner object. A
	/// client therefore has to decode ReturnPackage to learn whether the operation succeeded. The
	/// one exception is NewCommunicationErrorResponse, whose envelope itself carries
	/// CommunicationsError.
	/// </summary>
	public static class CommunicationFactory
	{
        /// <summary>
        /// Reads the whole input stream, decodes the outer WireRequest, then decodes its
        /// RequestPackage as the class paired with RequestType in the switch below. Returns a tuple
        /// of the decoded request (typed as ITerminalRequest) and the envelope's type. For Error
        /// and for any enum value that has no case, it returns null instead. Failures from
        /// protobuf-net while decoding either layer are not caught here and propagate to the
        /// awaiting caller. For example, an envelope with RequestType LoginReq yields (LoginReq
        /// instance, LoginReq).
        /// </summary>
        public static async Task<Tuple<ITerminalRequest, WireCommunicationType>> DecodeTerminalRequest(Stream stream)
        {
            // Both locals are set inside the first using block. The Error default for type is
            // always replaced by the decoded RequestType before it is read.
            WireRequest? outer = null;
            WireCommunicationType type = WireCommunicationType.Error;

            // The whole request is buffered in memory first, so the envelope can be decoded from a
            // byte array even when the source stream cannot seek. Memory use grows with the size
            // of the request, including any upload it carries.
            using (MemoryStream ms = new MemoryStream())
            {
                await stream.CopyToAsync(ms);
                // ToArray copies the buffered bytes into a new array. That array is wrapped as
                // ReadOnlyMemory so protobuf-net decodes the envelope in one pass. RequestType is
                // taken straight from the decoded envelope, and nothing here checks it.
                outer = ProtoBuf.Serializer.Deserialize<WireRequest>(new ReadOnlyMemory<byte>(ms.ToArray()));
                type = outer.RequestType;
            }

            // A second MemoryStream wraps the nested package bytes. If RequestPackage came back
            // null, this constructor throws ArgumentNullException, so an envelope without a
            // package fails here and does not reach the null return at the end.
            using (MemoryStream ms = new MemoryStream(outer.RequestPackage))
            {
                // Each case decodes the package as one fixed class and echoes the envelope's type.
                // That pairing of enum value and class is the contract the terminal must follow
                // when it encodes. Because protobuf decodes by field number, a package encoded as
                // a different class is not rejected; it comes back with whatever fields happen to
                // line up.
                switch (type)
                {
                    // Device id requests are decoded before any session exists. The matching
                    // reply, NewRequestDeviceIdResponse, always reports an Unverified session.
                    case WireCommunicationType.RequDevId:
                        return (new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<RequDevId>(ms), type));
                    case WireCommunicationType.LoginReq:
                        return (new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<LoginReq>(ms), type));
                    case WireCommunicationType.RequCh:
                        return (new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<RequCh>(ms), type));
                    case WireCommunicationType.Test:
                        return (new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<RequTest>(ms), type));
                    case WireCommunicationType.RequBk:
                        return (new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<RequBk>(ms), type));
                    case WireCommunicationType.PutCh:
                        return (new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<PutCh>(ms), type));
                    case WireCommunicationType.RequPan:
                        return (new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<RequPan>(ms), type));
                    case WireCommunicationType.PutPan:
                        return (new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<PutPan>(ms), type));
                    case WireCommunicationType.PutTableShells:
                        return (new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<PutTableShells>(ms), type));
                    case WireCommunicationType.RequUpdate:
                        return (new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<RequUpdate>(ms), type));
                    case WireCommunicationType.PutUpdate:
                        return (new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<PutUpdate>(ms), type));
                    case WireCommunicationType.RequRows:
                        return (new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<RequRows>(ms), type));
                    case WireCommunicationType.RequAccess:
                        return (new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<RequAccess>(ms), type));
                    case WireCommunicationType.PutUc:
                        return (new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<PutUc>(ms), type));
                    case WireCommunicationType.RequUc:
                        return (new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<RequUc>(ms), type));
                    // The enum value RequestMigrationUCDownload is paired with the class
                    // RequestMigratableUC; the names differ, and this line is the only place that
                    // joins them.
                    case WireCommunicationType.RequestMigrationUCDownload:
                        return (new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<RequestMigratableUC>(ms), type));
                    case WireCommunicationType.RequTitles:
                        return (new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<RequTitles>(ms), type));
                    case WireCommunicationType.PutHash:
                        return (new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<PutHash>(ms), type));
                    // Several request values here end in R (PutActivityR, RequDownloadR,
                    // RequWritableInfoR and the user form ones). They are still decoded as
                    // requests, so the suffix alone does not mark a response type.
                    case WireCommunicationType.PutActivityR:
                        return (new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<PutActivity>(ms), type));
                    case WireCommunicationType.PutVersion:
                        return (new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<PutVersion>(ms), type));
                    case WireCommunicationType.PutLog:
                        return (new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize <PutLog>(ms), type));
                    case WireCommunicationType.PutOp:
                        return (new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<PutOp>(ms), type));
                    case WireCommunicationType.RequFile:
                        return (new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<RequFile>(ms), type));
                    case WireCommunicationType.RequDownloadR:
                        return (new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<RequDownload>(ms), type));
                    case WireCommunicationType.ProvLoginReq:
                        return (new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<ProvLoginReq>(ms), type));
                    case WireCommunicationType.SsoLoginReq:
                        return (new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<SsoLoginRequest>(ms), type));
                    case WireCommunicationType.PutTitle:
                        return (new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<PutTitle>(ms), type));
                    case WireCommunicationType.RequBuildShell:
                        return (new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<RequBuildShell>(ms), type));
                    case WireCommunicationType.RequProducts:
                        return (new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<RequProducts>(ms), type));
                    case WireCommunicationType.RequSubscribed:
                        return (new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<RequSubscribed>(ms), type));
                    case WireCommunicationType.RequPublisherTitles:
                        return (new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<RequestPublisherTitles>(ms), type));
                    case WireCommunicationType.RequSplash:
                        return (new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<RequSplash>(ms), type));
                    case WireCommunicationType.PutPurchase:
                        return (new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<PutPurchase>(ms), type));
                    case WireCommunicationType.PutPurchaseIntent:
                        return (new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<PutPurchaseIntent>(ms), type));
                    case WireCommunicationType.PutPurchaseConfirm:
                        return (new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<PutPurchaseConfirm>(ms), type));
                    case WireCommunicationType.PutCancelIntent:
                        return (new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<PutCancelIntent>(ms), type));
                    case WireCommunicationType.PutAppReceipt:
                        return (new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<PutAppReceipt>(ms), type));
                    case WireCommunicationType.RequPreUser:
                        return (new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<RequPreUser>(ms), type));
                    case WireCommunicationType.RequTransactionDetails:
                        return (new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<RequTransactionDetails>(ms), type));
                    case WireCommunicationType.RequTransactionRef:
                        return (new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<RequTransactionRef>(ms), type));
                    case WireCommunicationType.RequAccessCheck:
                        return new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<RequAccessCheck>(ms), type);
                    case WireCommunicationType.RequWritableInfoR:
                        // Written with a full global:: path, so this case binds to that exact
                        // RequWritableInfo class whatever the using directives above import.
                        return new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<global::Communication.DTO.RALROZA.Communication.RequWritableInfo>(ms), type);
                    case WireCommunicationType.PutUserFormsUploadR:
                        return new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<PutUserFormsUpload>(ms), type);
                    case WireCommunicationType.PutUserFormsDownloadR:
                        return new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<PutUserFormsDownload>(ms), type);
                    case WireCommunicationType.PutUserFormAttachmentDownloadR:
                        return new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<PutUserFormAttachmentDownload>(ms), type);
                    case WireCommunicationType.PutUserFormAttachmentUploadR:
                        return new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<PutUserFormAttachmentUpload>(ms), type);
                    case WireCommunicationType.PutUserReadReceiptUploadR:
                        return new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<PutUserReadReceiptUpload>(ms), type);
                    // Impersonation requests are decoded like any other request. Its reply is
                    // built by NewIImpersonateAccountResponse.
                    case WireCommunicationType.ImpersonateAccountReq:
                        return (new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<ImpersonateAccountReq>(ms), type));
                    case WireCommunicationType.RegisterOfflinePackageReq:
                        return new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<RegisterOfflinePackageReq>(ms), type);
                    case WireCommunicationType.RedeemOfflinePackageReq:
                        return new  Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<RedeemOfflinePackage>(ms), type);
                    case WireCommunicationType.RequestNextNPublisherTitles:
                        return (new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<RequestNextNPublisherTitles>(ms), type));
                    case WireCommunicationType.DeleteHistory:
                        return (new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<DeleteHistory>(ms), type));
                    case WireCommunicationType.GetLibraryConfig:
                        return (new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<GetLibraryConfig>(ms), type));
                    case WireCommunicationType.GetUserPermissions:
                        return (new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<GetUserPermissionRequest>(ms), type));
                    case WireCommunicationType.GetChatTitles:
                        return (new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<GetChatTitlesRequest>(ms), type));
                    case WireCommunicationType.GetChatTitleState:
                        return (new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<GetChatTitleStateRequest>(ms), type));
                    case WireCommunicationType.GetChatModels:
                        return (new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<GetChatModelsRequest>(ms), type));
                    case WireCommunicationType.PostChatRequest:
                        return (new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<PostChatRequest>(ms), type));
                    // GetGlobalNotesRequest decodes into GetGlobalNotesForVersion. The matching
                    // reply is written with the type GetGlobalNotesResponse.
                    case WireCommunicationType.GetGlobalNotesRequest:
                        return (new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<GetGlobalNotesForVersion>(ms), type));
                    case WireCommunicationType.PutGlobalNoteRequest:
                        return (new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<PutGlobalNote>(ms), type));
                    case WireCommunicationType.UploadUserBookRequest:
                        return (new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<UploadUserBook>(ms), type));
                    case WireCommunicationType.GetProcessingUserTitlesRequest:
                        return (new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<GetProcessingUserTitles>(ms), type));
                    case WireCommunicationType.DeleteUserTitleRequest:
                        return (new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<DeleteUserTitle>(ms), type));
                    case WireCommunicationType.PostProcessBookRequest:
                        return (new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<PostProcessBook>(ms), type));
                    case WireCommunicationType.GetAnnouncementsRequest:
                        return (new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<GetAnnouncements>(ms), type));
                    case WireCommunicationType.GetAnnouncementScoresRequest:
                        return (new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<GetAnnouncementScores>(ms), type));
                    case WireCommunicationType.GetAnnouncementAttachmentsRequest:
                        return (new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<GetAnnouncementAttachments>(ms), type));
                    case WireCommunicationType.PutAnnouncementReadReceiptUploadRequest:
                        return (new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<PutAnnouncementReadReceiptUpload>(ms), type));
                    case WireCommunicationType.PutAnnouncementCommentUploadRequest:
                        return (new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<PutAnnouncementCommentUpload>(ms), type));
                    case WireCommunicationType.PutAnnouncementRatingRequest:
                        return (new Tuple<ITerminalRequest, WireCommunicationType>(ProtoBuf.Serializer.Deserialize<PutAnnouncementRating>(ms), type));
                }

            }
            // Reached for WireCommunicationType.Error and for every enum value without a case
            // above. Callers must check for null before reading Item1 or Item2, and the type that
            // was read is not reported in this case.
            return null;
        }

        /// <summary>
        /// Builds an envelope with StatID CommunicationsError, type Error, no ReturnPackage and an
        /// Unverified session. Unlike the other writers, it skips the inner serialization step and
        /// sends only the envelope, so the client gets no inner object to decode. Callers can use
        /// it when a request could not be decoded at all, for example after DecodeTerminalRequest
        /// throws or returns null.
        /// </summary>
        public static void NewCommunicationErrorResponse(StatusCode status, int protocolId, Stream response)
        {
            WireResponse outer = new WireResponse()
            {
                StatID = StatCode.CommunicationsError
                                    ,
                ResponseType = WireCommunicationType.Error
                                    ,
                ReturnPackage = null
                                    ,
                SessionStatus = UserSessionStatusValues.Unverified
            };

            // The envelope is serialized into its own buffer, and then the whole byte array is
            // written to response in one Write call.
            using (MemoryStream ms2 = new MemoryStream())
            {
                ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                response.Write(ms2.ToArray());
            }
        }

        /// <summary>
        /// Replies to a device id request with a RequDevIdR that carries the status, protocol id
        /// and the device Guid the caller chose. SessionStatus is fixed to Unverified here and does
        /// not come from a parameter, unlike most other replies.
        /// </summary>
        public static void NewRequestDeviceIdResponse(StatusCode status, int protocolId, System.Guid deviceId, Stream response)
        {

            // First layer: ms receives the serialized inner object, and ms.ToArray() becomes the
            // envelope's ReturnPackage. The envelope must be built after this Serialize call,
            // because ToArray only holds what has already been written.
            using (MemoryStream ms = new MemoryStream())
            {
                // NonGeneric.Serialize picks the serializer from the runtime type of the object
                // passed, so the inner class must be known to protobuf-net.
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new RequDevIdR(status, protocolId, deviceId));
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError
                                ,
                    ResponseType = WireCommunicationType.RequDevIdR
                                ,
                    ReturnPackage = ms.ToArray()
                                ,
                    SessionStatus = UserSessionStatusValues.Unverified
                };

                // Second layer: the envelope goes into a fresh buffer, and its bytes are written
                // to response in a single call. The stream is left open and unflushed for the
                // caller.
                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }


        }

        /// <summary>
        /// Wraps a LoginResponse (status, protocol id, session and user Guids, notification value)
        /// in a LoginReqR envelope. SessionStatus is whatever sessionInfo the caller passes, so the
        /// session state the client sees is decided before this call.
        /// </summary>
        public static void NewLoginResponse(StatusCode status, int protocolId, Guid sessionRef, Guid userRef, long notification, UserSessionStatusValues sessionInfo, Stream response)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // The inner object is built from all the identity values in one constructor call.
                // The envelope never repeats them; it only copies the resulting bytes.
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new LoginResponse(status, protocolId, sessionRef, userRef, notification));
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.LoginReqR,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessionInfo
                };

                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }

        /// <summary>
        /// Provider login reply. The envelope uses the same LoginReqR tag as NewLoginResponse, but
        /// the package is a ProvLoginResponse that also carries the user's permissions. The
        /// receiver therefore has to know which login it sent to pick the class for ReturnPackage.
        /// </summary>
        public static void NewProviderLoginResponse(StatusCode status, int protocolId, Guid sessionRef, Guid userRef, long notification, UserSessionStatusValues sessionInfo, Stream response, IEnumerable<IPermission> userPermissions)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // The permissions enumerable goes into the ProvLoginResponse constructor
                // unchanged. How and when it is read depends on that class.
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new ProvLoginResponse(status, protocolId, sessionRef, userRef, notification, userPermissions));
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.LoginReqR,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessionInfo
                };

                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }

        /// <summary>
        /// Impersonation reply. It reuses ProvLoginResponse through the overload that takes
        /// username and salted strings in place of a permission list, and tags the envelope
        /// ImpersonateAccountReqR.
        /// </summary>
        public static void NewIImpersonateAccountResponse(StatusCode status, int protocolId, Guid sessionRef, Guid userRef, long notification, UserSessionStatusValues sessionInfo, Stream response, string username, string salted)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // username and salted are handed over exactly as received. This method does not
                // hash, trim or check them.
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new ProvLoginResponse(status, protocolId, sessionRef, userRef, notification, username, salted));
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.ImpersonateAccountReqR,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessionInfo
                };

                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }

        /// <summary>
        /// Single sign-on reply: an SsoLoginResponse carrying permissions, tagged SsoLoginReqR.
        /// Apart from the class and the tag, the framing matches the other login replies.
        /// </summary>
        public static void NewSsoLoginResponse(StatusCode status, int protocolId, Guid sessionRef, Guid userRef, long notification, UserSessionStatusValues sessionInfo, Stream response, IEnumerable<IPermission> userPermissions)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new SsoLoginResponse(status, protocolId, sessionRef, userRef, notification, userPermissions));
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.SsoLoginReqR,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessionInfo
                };

                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }

        /// <summary>
        /// Acknowledges a PutHash request with a PutHashR holding only status, protocol id and
        /// session Guid, tagged PutHashR.
        /// </summary>
        public static void NewPutHashResponse(StatusCode status, int protocolId, Guid sessionRef, UserSessionStatusValues sessionInfo, Stream response)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new PutHashR(status, protocolId, sessionRef));
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.PutHashR,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessionInfo
                };

                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }

        /// <summary>
        /// Acknowledges a PutTitle request. The reply echoes the title Guid so the terminal can
        /// match it with what it sent.
        /// </summary>
        public static void NewRequestPutTitleResponse(StatusCode status, int protocolId,
            Guid sessionRef, Guid titleRef, UserSessionStatusValues sessionInfo, Stream response)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new PutTitleR(status, protocolId, sessionRef, titleRef));
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.PutTitleR,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessionInfo
                };

                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }

        /// <summary>
        /// Sends the catalogue of publishers and titles in a RequTitlesR, tagged RequTitlesR. The
        /// timestamp travels in the reply along with the data.
        /// </summary>
        public static void NewRequestTitlesResponse(StatusCode status, int protocolId, Guid sessionRef, IEnumerable<Common.IPublisherInfo> publishers, long notification, DateTime timestamp, UserSessionStatusValues sessionInfo, Stream response)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // The RequTitlesR constructor takes notification and timestamp before publishers,
                // which is a different order from this method's parameters; keep that order if
                // either signature changes.
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new RequTitlesR(status, protocolId, sessionRef, notification, timestamp, publishers));
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.RequTitlesR,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessionInfo
                };

                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }

        }

        /// <summary>
        /// Sends a book shell for one version in a RequBkR. The shell bytes are copied more than
        /// once on the way out: into ms during serialization, again by ms.ToArray for
        /// ReturnPackage, then into ms2 and by its ToArray. Peak memory is therefore several times
        /// the size of the shell.
        /// </summary>
        public static void NewRequestBookResponse(StatusCode status, int protocolId, Guid sessionRef, Guid versionRef, byte[] bookShell, UserSessionStatusValues sessionInfo, Stream response)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new RequBkR(status, protocolId, sessionRef, versionRef, bookShell));
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.RequBkR,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessionInfo
                };

                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }

        /// <summary>
        /// Acknowledges uploaded table shells for a version with a PutTableShellsResponse, tagged
        /// PutTableShellsR.
        /// </summary>
        public static void NewPutTableShellsResponse(StatusCode status, int protocolId, Guid sessionRef, Guid versionRef, UserSessionStatusValues sessionInfo, Stream response)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new PutTableShellsResponse(status, protocolId, sessionRef, versionRef));
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.PutTableShellsR,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessionInfo
                };
                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }

        /// <summary>
        /// Reply to a transaction details query. The inner RequTransactionDetailsR carries a user
        /// Guid, master code, product code and user name, and has no session Guid, unlike most
        /// replies here.
        /// </summary>
        public static void NewTransactionDetailsResponse(StatusCode status, int protocolId, Guid userRef, string masterCode, string productCode, string userName, UserSessionStatusValues sessionInfo, Stream response)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new RequTransactionDetailsR(status, protocolId, userRef, masterCode, productCode, userName));
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.RequTransactionDetailsR,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessionInfo
                };

                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }

        /// <summary>
        /// Returns one transaction Guid in a RequTransactionRefR, tagged RequTransactionRefR.
        /// </summary>
        public static void NewTransactionRefResponse(StatusCode status, int protocolId, Guid transactionRef, UserSessionStatusValues sessionInfo, Stream response)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new RequTransactionRefR(status, protocolId, transactionRef));
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.RequTransactionRefR,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessionInfo
                };

                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }

        /// <summary>
        /// Reply for a pre-user request, carrying the session Guid, the pre-user Guid and the
        /// userName and password strings. This method passes both strings into RequPreUserR without
        /// changing them.
        /// </summary>
        public static void NewRequestPreUserResponse(StatusCode status, int protocolId, Guid sessionRef, Guid preUserRef, string userName, string password, UserSessionStatusValues sessionInfo, Stream response)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new RequPreUserR(status, protocolId, sessionRef, preUserRef, userName, password));
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.RequPreUserR,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessionInfo
                };

                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }

        /// <summary>
        /// Reports per-receipt problems back to the terminal. receiptErrors is passed as a sequence
        /// into PutAppReceiptR, and an empty sequence is passed the same way.
        /// </summary>
        public static void NewPutAppReceiptResponse(StatusCode status, int protocolId, Guid sessionRef, IEnumerable<IReceiptError> receiptErrors, UserSessionStatusValues sessionInfo, Stream response)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new PutAppReceiptR(status, protocolId, sessionRef, receiptErrors));
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.PutAppReceiptR,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessionInfo
                };

                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }

        /// <summary>
        /// Reply to a purchase intent. Besides the usual status, protocol id and session Guid, it
        /// echoes the publisher Guid, store id and product code, and returns the transaction Guid
        /// the later confirm or cancel can refer to.
        /// </summary>
        public static void NewPutPurchaseIntentResponse(StatusCode status, int protocolId, Guid sessionRef, Guid publisherRef, int storeId, string productCode, Guid transactionRef, UserSessionStatusValues sessionInfo, Stream response)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // Argument order follows the PutPurchaseIntentR constructor: publisherRef,
                // storeId, productCode, then transactionRef.
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new PutPurchaseIntentR(status, protocolId, sessionRef, publisherRef, storeId, productCode, transactionRef));
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.PutPurchaseIntentR,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessionInfo
                };

                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }

        /// <summary>
        /// Acknowledges a purchase confirmation with a PutPurchaseConfirmR holding only status,
        /// protocol id and session Guid.
        /// </summary>
        public static void NewPutPurchaseConfirmResponse(StatusCode status, int protocolId, Guid sessionRef, UserSessionStatusValues sessionInfo, Stream response)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new PutPurchaseConfirmR(status, protocolId, sessionRef));
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.PutPurchaseConfirmR,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessionInfo
                };

                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }

        /// <summary>
        /// Acknowledges cancellation of a purchase intent. Same minimal shape as the confirm reply,
        /// tagged PutCancelIntentR.
        /// </summary>
        public static void NewPutCancelIntentResponse(StatusCode status, int protocolId, Guid sessionRef, UserSessionStatusValues sessionInfo, Stream response)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new PutCancelIntentR(status, protocolId, sessionRef));
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.PutCancelIntentR,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessionInfo
                };

                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }

        /// <summary>
        /// Sends the available products as a sequence of IProductInfo in a RequProductsR, tagged
        /// RequProductsR.
        /// </summary>
        public static void NewRequestProductsResponse(StatusCode status, int protocolId, Guid sessionRef, IEnumerable<IProductInfo> products, UserSessionStatusValues sessionInfo, Stream response)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new RequProductsR(status, protocolId, sessionRef, products));
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.RequProductsR,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessionInfo
                };

                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }

        /// <summary>
        /// Sends the publishers and titles the user is subscribed to, plus notification, timestamp
        /// and the user's paid plan. The stream parameter sits before userPlan in this signature,
        /// so callers must pass arguments in that order.
        /// </summary>
        public static void NewRequestSubscribedResponse(StatusCode status, int protocolId, Guid sessionRef, IEnumerable<ISubscribedPublisherInfo> availableTitles, long notification, DateTime timestamp, UserSessionStatusValues sessionInfo, Stream response, IPaidSubscriptionDefinition userPlan)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // RequSubscribedR takes notification and timestamp before the titles, and userPlan
                // last.
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new RequSubscribedR(status, protocolId, sessionRef, notification, timestamp, availableTitles, userPlan));
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.RequSubscribedR,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessionInfo
                };

                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }

        /// <summary>
        /// Publisher-scoped title list. Unlike the subscribed reply, it carries no notification
        /// value and no plan; RequestPublisherTitlesResponse takes timestamp before
        /// availableTitles.
        /// </summary>
        public static void NewRequestPublisherTitlesResponse(StatusCode status, int protocolId, Guid sessionRef, IEnumerable<ISubscribedPublisherInfo> availableTitles, DateTime timestamp, UserSessionStatusValues sessionInfo, Stream response)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new RequestPublisherTitlesResponse(status, protocolId, sessionRef, timestamp, availableTitles));
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.RequPublisherTitlesR,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessionInfo
                };

                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }

        /// <summary>
        /// Sends the portrait and landscape splash images as two separate byte arrays in a
        /// RequSplashR. As with book shells, each image is copied during both serialization layers.
        /// </summary>
        public static void NewRequestSplashResponse(StatusCode status, int protocolId, Guid sessionRef, byte[] splashpagePortrait, byte[] splashpageLandscape, UserSessionStatusValues sessionInfo, Stream response)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new RequSplashR(status, protocolId, sessionRef, splashpagePortrait, splashpageLandscape));
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.RequSplashR,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessionInfo
                };

                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }

        /// <summary>
        /// Acknowledges a purchase with a PutPurchaseR holding status, protocol id and session
        /// Guid, tagged PutPurchaseR.
        /// </summary>
        public static void NewPutPurchaseResponse(StatusCode status, int protocolId, Guid sessionRef, UserSessionStatusValues sessionInfo, Stream response)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new PutPurchaseR(status, protocolId, sessionRef));
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.PutPurchaseR,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessionInfo
                };

                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }

        /// <summary>
        /// Reply to a file request with a RequFileR holding the session and version Guids, phrase
        /// and a hash. The hash is computed only on success. For example, status NoError gives
        /// PasswordHash.GetHashMD5(filepath); any other status sends the literal string "NULL" and
        /// never reads filepath.
        /// </summary>
        public static void NewRequestFileResponse(StatusCode status, int protocolId, Guid sessionRef, Guid versionRef, int selector, string phrase, UserSessionStatusValues sessionInfo, Stream response, string filepath)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // "NULL" is a real string sent on the wire, not a null reference, so the client
                // sees this exact text when there is no hash.
                string hash = "NULL";
                if (status == StatusCode.NoError)
                {
                    hash = PasswordHash.GetHashMD5(filepath);
                }

                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new RequFileR(status, protocolId, sessionRef, versionRef, phrase, hash));
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.RequFileR,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessionInfo
                };
                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }

        /// <summary>
        /// Sends one chunk of table rows between startRange and endRange, together with a hash over
        /// their contents so the terminal can check what it received. The range values are
        /// forwarded without any check here, so equal or reversed bounds pass through unchanged.
        /// </summary>
        public static void NewRequestChunkResponse(StatusCode status, int protocolId, Guid sessionRef, Guid versionRef,
            int startRange, int endRange, TableRef tableId, IEnumerable<ICorrelatedIds> rows, UserSessionStatusValues sessionInfo, Stream response)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // The rows are materialized once, so the hash and the RequChR are built from the
                // same list, even if rows is a deferred query. A null rows throws
                // ArgumentNullException from ToList.
                var collected = rows.ToList();
                // The hash covers, in row order, each row's values for tableId, flattened into one
                // array. For example, rows giving [a,b] and [c] for that table hash the array
                // [a,b,c]. Reordering rows or their values changes the hash, and no rows hash an
                // empty array.
                string hash = PasswordHash.GetHashMD5(collected.SelectMany(x => x[tableId]).ToArray());

                // The same list and the computed hash go into RequChR, so the hash always matches
                // the rows actually serialized.
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new RequChR(status, protocolId, sessionRef, versionRef, startRange, endRange, tableId, collected, hash));
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.RequChR,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessionInfo
                };

                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }

        /// <summary>
        /// Acknowledges an uploaded chunk by echoing the version Guid, range and table in a PutChR,
        /// tagged PutChR. No hash is computed in this direction.
        /// </summary>
        public static void NewPutChunkResponse(StatusCode status, int protocolId, Guid sessionRef, Guid versionRef,
            int startRange, int endRange, TableRef tableId, UserSessionStatusValues sessionInfo, Stream response)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new PutChR(status, protocolId, sessionRef, versionRef, startRange,
                    endRange, tableId));
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.PutChR,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessionInfo
                };

                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }

        /// <summary>
        /// Sends specific rows of one table with a hash built the same way as in
        /// NewRequestRowsResponse's chunk counterpart, but without a range.
        /// </summary>
        public static void NewRequestRowsResponse(StatusCode status, int protocolId, Guid sessionRef, Guid versionRef,
            TableRef tableId, IEnumerable<ICorrelatedIds> rows, UserSessionStatusValues sessionInfo, Stream response)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // rows is enumerated here for the hash and then passed on un-materialized to
                // RequRowsR. It must therefore yield the same rows in the same order each time it
                // is read, or the hash will not describe the rows sent.
                string hash = PasswordHash.GetHashMD5(rows.ToList().SelectMany(x => x[tableId]).ToArray());

                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new RequRowsR(status, protocolId, sessionRef, versionRef, tableId, rows, hash));
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.RequRowsR,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessionInfo
                };

                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }

        /// <summary>
        /// Reply to a test request. It sends back the given buffer inside a RequTestR tagged TestR,
        /// so payload size directly sets reply size.
        /// </summary>
        public static void NewRequestTestResponse(StatusCode status, int protocolId, Guid sessionRef, byte[] buffer, UserSessionStatusValues sessionInfo, Stream response)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new RequTestR(status, protocolId, sessionRef, buffer));
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.TestR,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessionInfo
                };

                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }

        /// <summary>
        /// Acknowledges a PutPan upload, echoing the title Guid and table reference in a PutPanR.
        /// </summary>
        public static void NewPutPanResponse(StatusCode status, int protocolId,
            Guid sessionRef, Guid titleRef, TableRef tableIds, UserSessionStatusValues sessionInfo, Stream response)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new PutPanR(status, protocolId, sessionRef, titleRef, tableIds));
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.PutPanR,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessionInfo
                };

                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }

        /// <summary>
        /// Sends pan data for a title and table as one byte array in a RequPanR, tagged RequPanR.
        /// </summary>
        public static void NewRequestPanResponse(StatusCode status, int protocolId, Guid sessionRef, Guid titleRef, TableRef tableIds, byte[] data, UserSessionStatusValues sessionInfo, Stream response)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new RequPanR(status, protocolId, sessionRef, titleRef, tableIds, data));
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.RequPanR,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessionInfo
                };

                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }

        /// <summary>
        /// Acknowledges a build-shell request for a version with a RequBuildShellR, tagged
        /// RequBuildShellR.
        /// </summary>
        public static void NewBuildShellResponse(StatusCode status, int protocolId, Guid sessionRef, Guid versionRef, UserSessionStatusValues sessionInfo, Stream response)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new RequBuildShellR(status, protocolId, sessionRef, versionRef));
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.RequBuildShellR,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessionInfo
                };
                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }

        /// <summary>
        /// Acknowledges an uploaded version with a PutVersionR that echoes the version Guid.
        /// </summary>
        public static void NewPutVersionResponse(StatusCode status, int protocolId, Guid sessionRef, Guid versionRef, UserSessionStatusValues sessionInfo, Stream response)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new PutVersionR(status, protocolId, sessionRef, versionRef));
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.PutVersionR,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessionInfo
                };

                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }

        /// <summary>
        /// Acknowledges an uploaded update, echoing both the starting and the resulting version
        /// Guids in a PutUpdateR.
        /// </summary>
        public static void NewPutUpdateResponse(StatusCode status, int protocolId, Guid sessionRef, Guid startingVersionRef, Guid resultingVersionRef, UserSessionStatusValues sessionInfo, Stream response)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new PutUpdateR(status, protocolId, sessionRef, startingVersionRef, resultingVersionRef));
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.PutUpdateR,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessionInfo
                };

                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }

        /// <summary>
        /// Sends the instructions that lead from one version to another. instructionSet is a
        /// sequence of byte arrays placed in RequUpdateR, together with the starting and resulting
        /// version Guids.
        /// </summary>
        public static void NewRequestUpdateResponse(StatusCode status, int protocolId, Guid sessionRef, Guid startingVersionRef, Guid resultingVersionRef, IEnumerable<byte[]> instructionSet, UserSessionStatusValues sessionInfo, Stream response)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new RequUpdateR(status, protocolId, sessionRef, startingVersionRef, resultingVersionRef, instructionSet));
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.RequUpdateR,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessionInfo
                };

                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }

        /// <summary>
        /// Reply to an access request, echoing the title and version Guids and adding a
        /// notification value. Here sessionInfo comes before notification and the stream is last,
        /// an order that differs from several other methods.
        /// </summary>
        public static void NewRequestAccessResponse(StatusCode status, int protocolId, Guid sessionRef, Guid titleRef, Guid versionRef, UserSessionStatusValues sessionInfo, long notification, Stream response)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new RequAccessR(status, protocolId, sessionRef, titleRef, versionRef, notification));
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.RequAccessR,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessionInfo
                };

                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }

        /// <summary>
        /// Access check reply. The inner RequAccessCheckR carries only the status, with no protocol
        /// id or session Guid, while the envelope still carries sessionInfo.
        /// </summary>
        public static void NewRequestCheckAccessResponse(StatusCode status, UserSessionStatusValues sessionInfo, Stream response)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new RequAccessCheckR(status));
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.RequAccessR,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessionInfo
                };

                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }

        /// <summary>
        /// Acknowledges uploaded activity with a PutActivityR holding status, protocol id and
        /// session Guid.
        /// </summary>
        public static void NewPutActivityResponse(StatusCode status, int protocolId, Guid sessionRef, UserSessionStatusValues sessionInfo, Stream response)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new PutActivityR(status, protocolId, sessionRef));
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.RequAccessR,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessionInfo
                };

                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }

        /// <summary>
        /// Acknowledges an uploaded log with a PutLogR, tagged PutLogR.
        /// </summary>
        public static void NewPutLogResponse(StatusCode status, int protocolId, Guid sessionRef, UserSessionStatusValues sessionInfo, Stream response)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new PutLogR(status, protocolId, sessionRef));
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.PutLogR,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessionInfo
                };

                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }

        /// <summary>
        /// Acknowledges an uploaded operation with a PutOpR, tagged PutOpR.
        /// </summary>
        public static void NewPutOperationResponse(StatusCode status, int protocolId, Guid sessionRef, UserSessionStatusValues sessionInfo, Stream response)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new PutOpR(status, protocolId, sessionRef));
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.PutOpR,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessionInfo
                };

                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }

        /// <summary>
        /// Acknowledges a user content upload for a version. It returns the server timestamp and a
        /// notification value in a PutUcR.
        /// </summary>
        public static void NewPutUCUploadResponse(StatusCode status, int protocolId, Guid sessionRef, Guid versionRef, DateTime serverTimestamp, UserSessionStatusValues sessionInfo, long notification, Stream response)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new PutUcR(status, protocolId, sessionRef, versionRef, serverTimestamp, notification));
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.PutUcR,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessionInfo
                };

                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }

        /// <summary>
        /// Sends user content changes for a version as three separate sets of new, modified and
        /// deleted table rows, plus the server timestamp and notification, in a RequUcR. An empty
        /// set is sent as it is; this method does not merge or filter the three.
        /// </summary>
        public static void NewRequestUCDownloadResponse(StatusCode status, int protocolId, Guid sessionRef, Guid versionRef, DateTime serverTimestamp, IEnumerable<IUCTableRows> newRows, IEnumerable<IUCTableRows> modifiedRows, IEnumerable<IUCTableRows> deletedRows, UserSessionStatusValues sessioninfo, long notification, Stream response)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new RequUcR(status, protocolId, sessionRef, versionRef, serverTimestamp, newRows, modifiedRows, deletedRows, notification));
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.RequUcR,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessioninfo
                };

                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }

        /// <summary>
        /// Same three-way row split as NewRequestUCDownloadResponse, but for migration.
        /// RequestMigratableUCResponse carries no server timestamp and is tagged
        /// RequestMigrationUCDownloadR.
        /// </summary>
        public static void NewRequestMigrationUCDownloadResponse(StatusCode status, int protocolId, Guid sessionRef,
            Guid versionRef, IEnumerable<IUCTableRows> newRows, IEnumerable<IUCTableRows> modifiedRows, IEnumerable<IUCTableRows> deletedRows,
            UserSessionStatusValues sessioninfo, long notification, Stream response)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new RequestMigratableUCResponse(status, protocolId, sessionRef,
                    versionRef, newRows, modifiedRows, deletedRows, notification));
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.RequestMigrationUCDownloadR,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessioninfo
                };

                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }

        /// <summary>
        /// Acknowledges uploaded user forms with a PutUserFormsUploadResponse carrying status,
        /// protocol id, session Guid and notification.
        /// </summary>
        public static void NewDoUserFormsUploadResponse(StatusCode status, int protocolId, Guid sessionRef, UserSessionStatusValues sessioninfo, long notification, Stream response)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new PutUserFormsUploadResponse(status, protocolId, sessionRef, notification));
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.PutUserFormsUploadR,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessioninfo
                };

                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }

        /// <summary>
        /// Sends user form data in three separate sequences: submissions, form definitions and
        /// rejected submissions. These parameters come after the stream, so callers must place them
        /// last.
        /// </summary>
        public static void NewDoUserFormsDownloadResponse(StatusCode status, int protocolId, Guid sessionRef, UserSessionStatusValues sessioninfo, long notification, Stream response, IEnumerable<IUserFormSubmission> submissions, IEnumerable<IUserFormDefinition> definitions, IEnumerable<IUserFormSubmission> rejections)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // The constructor order is submissions, definitions, rejections; swapping the two
                // submission sequences would still compile because they share a type.
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new PutUserFormsDownloadResponse(status, protocolId, sessionRef, notification, submissions, definitions, rejections));
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.PutUserFormsDownloadR,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessioninfo
                };

                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }


        /// <summary>
        /// Sends user form submission attachments as one sequence in a
        /// PutUserFormAttachmentDownloadResponse, tagged PutUserFormAttachmentDownloadR.
        /// </summary>
        public static void NewDoUserFormAttachmentDownloadResponse(StatusCode status, int protocolId, Guid sessionRef, UserSessionStatusValues sessioninfo, long notification, Stream response, IEnumerable<IUserFormSubmissionAttachment> attachments)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new PutUserFormAttachmentDownloadResponse(status, protocolId, sessionRef, notification, attachments));
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.PutUserFormAttachmentDownloadR,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessioninfo
                };

                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }

        /// <summary>
        /// Acknowledges a user form attachment upload with status, protocol id, session Guid and
        /// notification.
        /// </summary>
        public static void NewDoUserFormAttachmentUploadResponse(StatusCode status, int protocolId, Guid sessionRef, UserSessionStatusValues sessionInfo, long notification, Stream response)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new PutUserFormAttachmentUploadResponse(status, protocolId, sessionRef, notification));
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.PutUserFormAttachmentUploadR,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessionInfo
                };

                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }

        /// <summary>
        /// Acknowledges uploaded read receipts with a PutUserReadReceiptUploadResponse, tagged
        /// PutUserReadReceiptUploadR.
        /// </summary>
        public static void NewDoUserReadReceiptUploadResponse(StatusCode status, int protocolId, Guid sessionRef, UserSessionStatusValues sessionInfo, long notification, Stream response)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new PutUserReadReceiptUploadResponse(status, protocolId, sessionRef, notification));
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.PutUserReadReceiptUploadR,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessionInfo
                };

                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }

        /// <summary>
        /// Reply to offline package registration, returning the package passphrase and the package
        /// table Guid. It carries no session Guid, and sessionInfo is the last parameter here,
        /// after the stream.
        /// </summary>
        public static void NewOfflinePackageRegistrationResponse(StatusCode status, int protocolId, string packPassphrase, Guid packTableGuid, long notification, Stream response, UserSessionStatusValues sessionInfo)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new RegisterOfflinePackageResponse(status, protocolId, packPassphrase, packTableGuid, notification));
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.RegisterOfflinePackageReqR,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessionInfo
                };

                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }

        /// <summary>
        /// Reply to offline package redemption. Note the constructor order:
        /// RedeemOfflinePackageResponse takes protocolId before status, then notification and
        /// passphrase, unlike the status-first order used elsewhere.
        /// </summary>
        public static void NewOfflinePackageRedemptionResponse(StatusCode status, int protocolId, string packPassphrase, long notification, Stream response, UserSessionStatusValues sessionInfo)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new RedeemOfflinePackageResponse(protocolId, status, notification, packPassphrase));
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.RedeemOfflinePackageReqR,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessionInfo
                };

                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }

        /// <summary>
        /// Reply to a request for the next batch of one publisher's titles. It carries a single
        /// ISubscribedPublisherInfo, not a sequence, and the envelope is tagged
        /// RequPublisherTitlesR.
        /// </summary>
        public static void NewRequestNextNPublisherTitlesResponse(StatusCode status, int protocolId, Guid sessionRef, ISubscribedPublisherInfo pubInfo, DateTime timestamp, UserSessionStatusValues sessionInfo, Stream response)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new RequestNextNPublisherTitlesResponse(status, protocolId, sessionRef, timestamp, pubInfo));
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.RequPublisherTitlesR,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessionInfo
                };

                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }

        /// <summary>
        /// Acknowledges history deletion. Session status arrives as a short and is cast straight to
        /// UserSessionStatusValues with no range check. For example, 3 becomes
        /// (UserSessionStatusValues)3 whether or not the enum names that value.
        /// </summary>
        public static void NewDeleteHistoryResponse(StatusCode status, int protocolId, Guid sessionRef, short sessionStatus, long notification, Stream response)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new DeleteHistoryResponse(status, protocolId, sessionRef, notification));
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.DeleteHistoryR,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = (UserSessionStatusValues)sessionStatus
                };

                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }

        /// <summary>
        /// Sends library configuration with its internationalization entries and about information
        /// in a GetLibraryConfigResponse. Neither layer carries a protocol id or session Guid.
        /// </summary>
        public static void NewGetLibraryConfigResponse(StatusCode status, LibraryConfigComm libraryConfig, List<LibraryInternationalizationComm> internationalizations, List<AboutInfoComm> aboutInfos, UserSessionStatusValues sessionInfo, Stream response)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new GetLibraryConfigResponse(status, libraryConfig, internationalizations, aboutInfos));
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.GetLibraryConfigR,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessionInfo
                };
                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }

        /// <summary>
        /// Sends the user's permissions. GetUserPermissionResponse takes status, permissions,
        /// notification, protocol id, then session Guid, so the argument order differs from this
        /// method's parameters.
        /// </summary>
        public static void NewGetUserPermissionsResponse(StatusCode status, int protocolId,
            Guid userSessionTableGuid, List<PermissionComm> userPermissions,
            UserSessionStatusValues sessionInfo, Stream response, long notification)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new GetUserPermissionResponse(status, userPermissions,
                    notification, protocolId, userSessionTableGuid));
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.GetUserPermissionsR,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessionInfo
                };
                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }

        /// <summary>
        /// Sends global notes and their ranges for a version. Unlike most replies, the inner object
        /// is filled through property setters rather than a constructor, so any field not assigned
        /// below keeps its default.
        /// </summary>
        public static void NewDoGetGlobalNotesForVersionResponse(StatusCode status, int protocolId,
            Guid userSessionTableGuid, UserSessionStatusValues sessionInfo, long notification, Stream response,
            IEnumerable<IGlobalNote> notes, IEnumerable<IGlobalNoteRange> noteRanges)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // Notes and Ranges are assigned as the given sequences, and the session Guid goes
                // into SessionRef.
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new GetGlobalNotesForVersionResponse()
                {
                    Notes = notes,
                    Ranges = noteRanges,
                    Status = status,
                    ProtocolId = protocolId,
                    SessionRef = userSessionTableGuid
                });
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.GetGlobalNotesResponse,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessionInfo
                };

                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }

        /// <summary>
        /// Acknowledges a stored global note. The inner PutGlobalNoteResponse gets only status,
        /// protocol id and session Guid through property setters.
        /// </summary>
        public static void NewPutGlobalNoteResponse(StatusCode status, int protocolId,
            Guid userSessionTableGuid, UserSessionStatusValues sessionInfo, long notification, Stream response)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new PutGlobalNoteResponse()
                {
                    Status = status,
                    ProtocolId = protocolId,
                    SessionRef = userSessionTableGuid
                });
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.PutGlobalNoteRequest,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessionInfo
                };

                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }

        /// <summary>
        /// Sends chat titles in a GetChatTitlesResponse with only a status and the list, with no
        /// protocol id or session Guid in the inner object.
        /// </summary>
        public static void NewGetChatTitlesResponse(StatusCode status, List<ChatTitle> chatTitles, UserSessionStatusValues sessionInfo, Stream response)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new GetChatTitlesResponse(status, chatTitles));
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.GetChatTitlesR,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessionInfo
                };

                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }

        }

        /// <summary>
        /// Reports the processing state of one version in a GetChatTitleStateResponse. That
        /// constructor takes status, state, then versionRef, which is not this method's parameter
        /// order.
        /// </summary>
        public static void NewGetChatTitleStateResponse(StatusCode status, Guid versionRef, ProfessorProcessingState state, UserSessionStatusValues sessionInfo, Stream response)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new GetChatTitleStateResponse(status, state, versionRef));
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.GetChatTitleStateR,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessionInfo
                };

                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }

        /// <summary>
        /// Sends the available chat models as a list in a GetChatModelsResponse, tagged
        /// GetChatModelsR.
        /// </summary>
        public static void NewGetChatModelsResponse(StatusCode status, List<ChatModel> chatModels, UserSessionStatusValues sessionInfo, Stream response)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new GetChatModelsResponse(status, chatModels));
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.GetChatModelsR,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessionInfo
                };

                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }

        }

        /// <summary>
        /// Reply to a user book upload, returning the book name and the title and version Guids in
        /// an UploadUserBookResponse, filled through property setters.
        /// </summary>
        public static void NewUploadUserBookResponse(StatusCode status, int protocolId,
            Guid userSessionTableGuid, UserSessionStatusValues sessionInfo, long notification, Stream response, string bookName, Guid titleRef, Guid versionRef)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                var r = new UploadUserBookResponse()
                {
                    ProtocolId = protocolId,
                    SessionRef = userSessionTableGuid,
                    Status = status,
                    BookName = bookName,
                    TitleRef = titleRef,
                    VersionRef = versionRef
                };

                ProtoBuf.Serializer.NonGeneric.Serialize(ms, r);
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.UploadUserBookResponse,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessionInfo
                };

                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }

        /// <summary>
        /// Acknowledges deletion of a user title with a DeleteUserTitleResponse holding protocol
        /// id, session Guid and status.
        /// </summary>
        public static void NewProcessDeleteUserTitleResponse(StatusCode status, int protocolId,
            Guid userSessionTableGuid, UserSessionStatusValues sessionInfo, long notification, Stream response)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                var r = new DeleteUserTitleResponse()
                {
                    ProtocolId = protocolId,
                    SessionRef = userSessionTableGuid,
                    Status = status
                };


                ProtoBuf.Serializer.NonGeneric.Serialize(ms, r);
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.DeleteUserTitleResponse,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessionInfo
                };

                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }


        /// <summary>
        /// Sends the user's uploaded titles still being processed. The list is placed in
        /// UploadedTitles as given, and an empty list is sent as an empty collection.
        /// </summary>
        public static void NewGetProcessingUserTitlesResponse(StatusCode status, int protocolId,
            Guid userSessionTableGuid, UserSessionStatusValues sessionInfo, long notification, Stream response, List<IUserUploadedTitle> processingTitles)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                var r = new GetProcessingUserTitlesResponse()
                {
                    ProtocolId = protocolId,
                    SessionRef = userSessionTableGuid,
                    Status = status,
                    UploadedTitles = processingTitles
                };

                ProtoBuf.Serializer.NonGeneric.Serialize(ms, r);
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.GetProcessingUserTitlesResponse,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessionInfo
                };

                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }

        /// <summary>
        /// Reply to a book processing request. PostProcessBookR is given only Status, so the other
        /// values passed here do not reach the wire.
        /// </summary>
        public static void NewPostProcessBookResponse(StatusCode status, int protocolId,
            Guid userSessionTableGuid, UserSessionStatusValues sessionInfo, long notification, Stream response)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                var r = new PostProcessBookR()
                {
                    Status = status
                };

                ProtoBuf.Serializer.NonGeneric.Serialize(ms, r);
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.PostProcessBookResponse,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessionInfo
                };

                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }

        /// <summary>
        /// Sends announcements, rejected announcements, comments and a tag map keyed by Guid in one
        /// GetAnnouncementsResponse. The status, protocol id, session Guid and notification come
        /// first in the constructor, before the content collections.
        /// </summary>
        public static void NewGetAnnouncementsResponse(StatusCode status, IEnumerable<IAnnouncement> announcements, IEnumerable<IAnnouncement> rejections, IEnumerable<IAnnouncementComment> comments, Dictionary<Guid, IEnumerable<ITag>> tags, int protocolId, Guid userSessionTableGuid, UserSessionStatusValues sessionInfo, long notification, Stream response)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new GetAnnouncementsResponse(status, protocolId, userSessionTableGuid, notification, announcements, rejections, comments, tags));
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.GetAnnouncementsResponse,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessionInfo
                };

                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }

        /// <summary>
        /// Sends announcement scores as a map from Guid to int in a GetAnnouncementScoresResponse,
        /// tagged GetAnnouncementScoresResponse.
        /// </summary>
        public static void NewGetAnnouncementScoresResponse(StatusCode status, Dictionary<Guid, int> scores, int protocolId, Guid userSessionTableGuid, UserSessionStatusValues sessionInfo, long notification, Stream response)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new GetAnnouncementScoresResponse(status, protocolId, userSessionTableGuid, notification, scores));
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.GetAnnouncementScoresResponse,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessionInfo
                };

                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }

        /// <summary>
        /// Sends announcement attachments as one sequence in a GetAnnouncementAttachmentsResponse,
        /// tagged GetAnnouncementAttachmentsResponse.
        /// </summary>
        public static void NewGetAnnouncementAttachmentsResponse(StatusCode status, IEnumerable<IAnnouncementAttachment> attachments, int protocolId, Guid userSessionTableGuid, UserSessionStatusValues sessionInfo, long notification, Stream response)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new GetAnnouncementAttachmentsResponse(status, protocolId, userSessionTableGuid, notification, attachments));
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.GetAnnouncementAttachmentsResponse,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessionInfo
                };

                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }

        /// <summary>
        /// Acknowledges uploaded announcement read receipts. The envelope is tagged with
        /// PutAnnouncementReadReceiptUploadRequest, the same value DecodeTerminalRequest accepts
        /// for the request.
        /// </summary>
        public static void NewAnnouncementReadReceiptUploadResponse(StatusCode status, int protocolId, Guid sessionRef, UserSessionStatusValues sessionInfo, long notification, Stream response)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new PutAnnouncementReadReceiptUploadResponse(status, protocolId, sessionRef, notification));
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.PutAnnouncementReadReceiptUploadRequest,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessionInfo
                };

                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }

        /// <summary>
        /// Acknowledges an announcement comment and sends the comment object back inside
        /// PutAnnouncementCommentUploadResponse. The envelope uses the same enum value as the
        /// incoming request.
        /// </summary>
        public static void NewAnnouncementCommentUploadResponse(StatusCode status, int protocolId, Guid sessionRef,
            UserSessionStatusValues sessionInfo, long notification, IAnnouncementComment comment, Stream response)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new PutAnnouncementCommentUploadResponse(status, protocolId,
                    sessionRef, notification, comment));
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.PutAnnouncementCommentUploadRequest,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessionInfo
                };

                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }

        /// <summary>
        /// Acknowledges an announcement rating with status, protocol id, session Guid and
        /// notification. The envelope uses the same enum value as the incoming request.
        /// </summary>
        public static void NewPutAnnouncementRatingResponse(StatusCode status, int protocolId, Guid sessionRef, UserSessionStatusValues sessionInfo, long notification, Stream response)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ProtoBuf.Serializer.NonGeneric.Serialize(ms, new PutAnnouncementRatingResponse(status, protocolId, sessionRef, notification));
                WireResponse outer = new WireResponse()
                {
                    StatID = StatCode.NoError,
                    ResponseType = WireCommunicationType.PutAnnouncementRatingRequest,
                    ReturnPackage = ms.ToArray(),
                    SessionStatus = sessionInfo
                };

                using (MemoryStream ms2 = new MemoryStream())
                {
                    ProtoBuf.Serializer.NonGeneric.Serialize(ms2, outer);
                    response.Write(ms2.ToArray());
                }
            }
        }
	}
}
