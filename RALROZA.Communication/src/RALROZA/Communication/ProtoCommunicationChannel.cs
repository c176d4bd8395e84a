/*
 * Client-side channel for a request/response protocol: most public methods pack loose arguments
 * into a request DTO and return what the DTO-taking overload of that operation returns, along with
 * its StatCode and session status. Where the wire work is shown, the DTO is protobuf-serialized
 * into a WireRequest's RequestPackage, tagged with a WireCommunicationType and protocol id, and
 * POSTed to ServerConnectionString. A WireResponse's StatID and ReturnPackage are then read back.
 * ServerConnectionString is read on every call, and the constructor's logger is handed to
 * ProtoWebClient. A few methods reshape input first, deduplicating activity per title or bucketing
 * changes by modification type and table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using RALROZA.Common;
using System.Threading;
using System.Net.WebSockets;
using System.Net.Sockets;
using Communication.DTO;
using RALROZA.Common.Professor;
using RALROZA.Model.Professor;
using S = RALROZA.Model;
using Common.Communication;
using Common;
using ProtoBuf;
using RALROZA.Model;
namespace RALROZA.Communication
{
    public partial class ProtoCommunicationChannel : ICommunicationChannel
    {
        /// <summary>
        /// Absolute URL that every shown POST goes to. It is read at call time, so changing it
        /// redirects later requests. WebRequest.Create and the absolute Uri built in
        /// PostChatRequest both throw if it is not a valid URI.
        /// </summary>
        public string ServerConnectionString { get; set; }
        /// <summary>
        /// Fixed protocol number 5. PostChatRequest stamps this value on its WireRequest instead of
        /// a protocolId argument, while the other shown senders use the ProtocolId carried by the
        /// request DTO.
        /// </summary>
        public int ProtocolId => 5;
       
        /// <summary>
        /// Stores the endpoint, creates the RowSerializer exposed through SerializerTool, and hands
        /// the logger to ProtoWebClient, which the WebClient-based requests go through.
        /// </summary>
        public ProtoCommunicationChannel(string connectionString, RALROZA.Common.ILogManager logger)
        {
            ServerConnectionString = connectionString;
            SerializerTool = new RowSerializer();
            ProtoWebClient.logger = logger;
        }

        /// <summary>
        /// Set only in the constructor; the private setter keeps callers from replacing it.
        /// </summary>
        public IRowSerializer SerializerTool { get; private set; }

        #region build shell
        /// <summary>
        /// Each public wrapper from here on follows one pattern. It builds a request DTO in that
        /// DTO constructor's argument order and returns whatever the DTO-taking overload returns,
        /// including wireStat and sessionInfo. Where a DTO constructor's order differs from the
        /// method's, the wrapper reorders the arguments, so keep that mapping when adding
        /// parameters.
        /// </summary>
        public IRequestBuildShellResponse RequestBuildShell(int protocolId, Guid sessionRef, Guid versionRef, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
        {
            return RequestBuildShell(new RequBuildShell(protocolId, sessionRef, versionRef), out wireStat, out sessionInfo);
        }

        /// <summary>
        /// Same as RequestBuildShell, but forwards timeoutMilliseconds, a value in milliseconds, to
        /// the timed overload.
        /// </summary>
        public IRequestBuildShellResponse RequestBuildShellTimeout(int protocolId, Guid sessionRef, Guid versionRef, int timeoutMilliseconds, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
        {
            return RequestBuildShellTimeout(new RequBuildShell(protocolId, sessionRef, versionRef), timeoutMilliseconds, out wireStat, out sessionInfo);
        }
        #endregion
        
        public IPutTitleResponse PutTitleRequest(int protocolId, Guid sessionRef, string name, Guid parentRef, TitleStatus status, DateTime publicationDate, DateTime expirationDate, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
        {

            return PutTitleRequest(new PutTitle(protocolId, sessionRef, name, parentRef, status, publicationDate, expirationDate), out wireStat, out sessionInfo);
        }

        #region Version Requests

        #region File request
        /// <summary>
        /// Returns the typed file response. FileRequestDL below is the variant that returns the raw
        /// HTTP response for a byte range.
        /// </summary>
        public IRequestFileResponse FileRequest(int protocolId, Guid versionRef, Guid sessionRef, int selector, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
        {
			return FileRequest(new RequFile(protocolId, versionRef, sessionRef, selector), out wireStat, out sessionInfo);
        }

        /// <summary>
        /// startingOffset and byteCount travel inside the RequDownload. The raw HttpWebResponse is
        /// returned, and the caller owns it and must dispose it to release the connection.
        /// </summary>
        public HttpWebResponse FileRequestDL(int protocolId, Guid versionRef, Guid sessionRef, int selector, long startingOffset, long byteCount)
        {
            return FileRequestDL(new RequDownload(protocolId, versionRef, sessionRef, selector, startingOffset, byteCount));
        }

        /// <summary>
        /// Two-layer encoding: the RequDownload is serialized into subSteam, those bytes become the
        /// WireRequest's RequestPackage, and the whole WireRequest is serialized into str, which
        /// becomes the POST body. Unlike the WebClient-based requests, no WireResponse is decoded
        /// here; the response body is left for the caller to read.
        /// </summary>
        private HttpWebResponse FileRequestDL(IRequestDownload requestFile)
        {
            using (MemoryStream subSteam = new MemoryStream())
            using (MemoryStream str = new MemoryStream())
            {
                Serializer.NonGeneric.Serialize(subSteam, requestFile as RequDownload);

                WireRequest wireReq = new WireRequest
                {
                    RequestType = WireCommunicationType.RequestFileDownload,
                    ProtocolId = requestFile.ProtocolId,
                    RequestPackage = subSteam.ToArray()
                };

                Serializer.NonGeneric.Serialize(str, wireReq);

                HttpWebRequest request = WebRequest.Create(ServerConnectionString) as HttpWebRequest;
                // 30000 ms, or 30 s, limits each read or write on the request and response
                // streams. It does not bound the wait inside GetResponse, which is governed by the
                // request's Timeout.
                request.ReadWriteTimeout = 30000;
                // POST is needed because the serialized envelope travels as the request body.
                request.Method = "POST";
                using (Stream requestStream = request.GetRequestStream())
                {
                    requestStream.Write(str.ToArray(), 0, (int)str.Length);
                }

                // HttpWebRequest.GetResponse throws WebException for error status codes, so a
                // returned response has a non-error status. The using blocks dispose only the two
                // MemoryStreams, never this response.
                return request.GetResponse() as HttpWebResponse;
            }
        }
        #endregion
        /// <summary>
        /// Device Id request
        /// </summary>
        public IRequestDevIdResponse DeviceIdRequest(int protocolId, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
        {
            return DeviceIdRequest(new RequDevId(protocolId), out wireStat, out sessionInfo);
        }
        public IRequestBookResponse BookRequest(int protocolId, Guid versionRef, Guid sessionRef, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
        {
            return BookRequest(new RequBk(protocolId, versionRef, sessionRef), out wireStat, out sessionInfo);
        }
        #endregion
        #region Chunk requests
        public IRequestChunkResponse ChunkRequest(int protocolId, Guid versionRef, Guid sessionRef, int endRange, int startRange, TableRef tableId, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
        {
            // RequCh takes endRange before startRange, matching this method's parameter order;
            // swapping them here would invert the requested range.
            return ChunkRequest(new RequCh(protocolId, versionRef, sessionRef, endRange, startRange, tableId), out wireStat, out sessionInfo);
        }

        #endregion

        public IRequestTestResponse TestRequest(int protocolId, Guid sessionRef, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
        {
            return TestRequest(new RequTest(protocolId, sessionRef), out wireStat, out sessionInfo);
        }

        #region Put Chunk requests
        public IPutChunkResponse PutChunkRequest (int protocolId, Guid versionRef, Guid sessionRef, int endRange, int startRange, TableRef tableId, IEnumerable<ICorrelatedIds> rows, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
        {
            return PutChunkRequest(new PutCh(protocolId, versionRef, sessionRef, endRange, startRange, tableId, rows), out wireStat, out sessionInfo);
        }
        #endregion

        #region Login requests

        public ILoginResponse LoginRequest(int protocolId, Guid sessionRef, string deviceId, string description, string userName, string password, int aspect1, int aspect2, string appConfigId, out StatCode wireStat, out UserSessionStatusValues sessionInfo, Guid licenceReference = default(Guid))
        {
            // licenceReference defaults to Guid.Empty when the caller omits it.
            return LoginRequest(new LoginReq(protocolId, sessionRef, deviceId, description, userName, password, aspect1, aspect2, appConfigId, licenceReference), out wireStat, out sessionInfo);
        }
        public IProviderLoginResponse ProvLoginRequest(int protocolId, Guid sessionRef, string deviceId, string description, string userName, string password, int aspect1, int aspect2, string appConfigId, string token, out StatCode wireStat, out UserSessionStatusValues sessionInfo, AuthProviderType provider, Guid licenceReference = default)
        {
            // The DTO takes provider before token, which is the reverse of this method's parameter
            // order.
            return ProvLoginRequest(new ProvLoginReq(protocolId, sessionRef, deviceId, description, userName, password, aspect1, aspect2, appConfigId, provider, token, licenceReference), out wireStat, out sessionInfo);
        }

        /// <summary>
        /// deviceId is a Guid here, unlike the string deviceId taken by the login calls.
        /// </summary>
        public IProviderLoginResponse ImpersonateAccountRequest(int protocolId, Guid sessionRef, Guid deviceId, long targetUserId, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
        {
            return ImpersonateAccountRequest(new ImpersonateAccountReq(protocolId, sessionRef, deviceId, targetUserId), out wireStat, out sessionInfo);
        }

        /// <summary>
        /// Unlike LoginRequest, this call takes no password; authToken goes into the DTO after
        /// provider, with publisherRef and tenantOverride appended. The expression body builds the
        /// SsoLoginRequest DTO type and passes it to the overload that takes it.
        /// </summary>
        public global::Common.Communication.ISsoLoginResponse SsoLoginRequest(int protocolId, Guid sessionRef, string deviceId, string description, string userName,
                               int aspect1, int aspect2, string appConfigId, string authToken, out StatCode wireStat, out UserSessionStatusValues sessionInfo, AuthProviderType provider, Guid publisherRef, string tenantOverride)
            => SsoLoginRequest(new SsoLoginRequest(protocolId, sessionRef, deviceId, description, userName, aspect1, aspect2, appConfigId, provider, authToken, publisherRef, tenantOverride), out wireStat, out sessionInfo);
        #endregion

        #region standalone execution thread requests
        public IPutHashResponse PutHash(int protocolId, Guid sessionRef, string hash, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
        {
            // The overload is named PutHashRequest; the public method drops the Request suffix.
            return PutHashRequest(new PutHash(protocolId, sessionRef, hash), out wireStat, out sessionInfo);
        }
        public IPutLogResponse PutAppLog(int protocolId, Guid sessionRef, string logFileBody, Guid publisherRef, bool isFatal, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
        {
            return PutLogRequest(new PutLog(protocolId, sessionRef, logFileBody, publisherRef, isFatal), out wireStat, out sessionInfo);
        }
        #endregion
        #region activity log requests
        /// <summary>
        /// Groups activity by TitleRef and builds one TitleActivity per distinct title, in order of
        /// each title's first appearance. Within a title, an entry is kept only if no kept entry
        /// already has the same start time to the whole second and the same duration; the first
        /// such entry wins. A null activity sequence makes GroupBy throw ArgumentNullException, and
        /// an empty one sends an empty list.
        /// </summary>
        public IPutActivityResponse PutActivity(int protocolId, Guid sessionRef, IEnumerable<IActivity> activity, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
        {
            List<ITitleActivity> listTitleActivities = new List<ITitleActivity>();
            foreach (var titleActivityCollection in activity.GroupBy(X=>X.TitleRef))
            {
                List<ITitleUse> lTitleUses = new List<ITitleUse>();
                foreach (IActivity use in titleActivityCollection)
                {   
                    // The match compares each calendar and clock field down to seconds, so
                    // milliseconds and DateTime.Kind are ignored. For example, starts at
                    // 10:15:30.200 and 10:15:30.900, both with Duration 5, collapse into one
                    // TitleUse. A start at 10:15:31 with Duration 5, or at 10:15:30 with Duration
                    // 6, is kept. The scan is linear per entry, so a title with n entries costs up
                    // to about n²/2 comparisons.
                    if (!lTitleUses.Any(d2 =>
                    {
                        if (use.StartTime.Second == d2.StartTime.Second &&
                        use.StartTime.Minute == d2.StartTime.Minute &&
                        use.StartTime.Hour == d2.StartTime.Hour &&
                        use.StartTime.Day == d2.StartTime.Day &&
                        use.StartTime.Month == d2.StartTime.Month &&
                        use.StartTime.Year == d2.StartTime.Year &&
                        use.Duration == (d2).DurationMinutes)
                            return true;
                        return false;
                    }
                    ))
                    {
                        // Only StartTime, Duration and IPAddr are carried over. The duplicate test
                        // reads the stored duration back as DurationMinutes and compares it with
                        // the incoming Duration.
                        lTitleUses.Add(new TitleUse(use.StartTime, use.Duration, use.IPAddr));

                    }


                }
                // Key is the grouped TitleRef. The first entry of a group always passes the empty
                // Any check, so no TitleActivity is built with zero uses.
                TitleActivity titleActivity = new TitleActivity(titleActivityCollection.Key, lTitleUses);
                listTitleActivities.Add(titleActivity);

            }
            return PutActivityRequest(new PutActivity(protocolId, sessionRef, listTitleActivities), out wireStat, out sessionInfo);
        }

        #endregion

        #region Subscription requests
        private void ResolveComChunking(WireResponse wireResponse)
        {
        }
        #endregion
        #region Request and execution requests
        /// <summary>
        /// Requests the rows of one or more specific id values from one or more tables.
        /// </summary>
        public IRequestRowsResponse RequestRows(int protocolId, Guid versionRef, Guid sessionRef, IEnumerable<int> rowIds, TableRef tableId, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
        {
            return RequestRows(new RequRows(protocolId, versionRef, sessionRef, rowIds, tableId), out wireStat, out sessionInfo);
        }
        /// <summary>
        /// Request access via title guid.
        /// </summary>
        public IRequestAccessResponse RequestAccess(int protocolId, Guid titleRef, Guid versionRef, Guid sessionRef, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
        {
            return RequestAccess(new RequAccess(protocolId, titleRef, versionRef, sessionRef), out wireStat, out sessionInfo);
        }

        #endregion
        #region User custom content
        /// <summary>
        /// Removes from the new and modified row sets every row whose RowReference appears in any
        /// deleted set. Matching is by RowReference only, across all tables, so a deletion listed
        /// under one table strips the same reference from every table's new and modified rows.
        /// returnVal is edited in place, and the same object is returned.
        /// </summary>
        private IRequestUCDownloadResponse SortOutDownload(RequUcR returnVal)
        {
            // With no DeletedRows the loop body never runs, so neither Rows nor TransportRows is
            // touched.
            foreach (UCTableRows dr in returnVal.DeletedRows.ToList())
            {
                foreach (var dr2 in returnVal.NewTransportRows.ToList())
                {
                    // Rows.ToList() snapshots the rows, so removing from TransportRows inside the
                    // loop does not disturb this enumeration. The cast throws InvalidCastException
                    // if a row is any IUCDataRow other than UCDataRow.
                    foreach (var dr3 in dr2.Rows.ToList())
                    {
                        UCDataRow dr4 = (UCDataRow)dr3;

                        // Example: a deleted set holding reference A and a new set holding A and B
                        // leave that new set with just B.
                        if (dr.TransportRows.Where(X => X.RowReference == dr4.RowReference).Count() > 0)
                        {
                            dr2.TransportRows.Remove(dr4);
                        }
                    }
                    
                    // After the removals, Rows is reassigned from TransportRows so both views
                    // agree. This happens once per deleted set, even when nothing was removed.
                    dr2.Rows = dr2.TransportRows;
                }
                
                foreach (var dr2 in returnVal.ModifiedTransportRows.ToList())
                {
                    foreach (var dr3 in dr2.Rows.ToList())
                    {
                        UCDataRow dr4 = (UCDataRow)dr3;
                        // Same reference test as for new rows, applied to each modified set.
                        if (dr.TransportRows.Where(X => X.RowReference == dr4.RowReference).Count() > 0)
                        {
                            dr2.TransportRows.Remove(dr4);   
                        }
                    }
                    dr2.Rows = dr2.TransportRows;
                }


            }
                return returnVal;
        }
        /// <summary>
        /// Buckets changes by Modification and then by ActionType, which serves as the TableRef
        /// key, turning each change into a UCDataRow of its UCGuid and SerializedUC. The buckets
        /// are then flattened into one UCTableRows per table in the new, deleted and modified lists
        /// that PutUCUpload sends. Rows inside a bucket keep changeList order.
        /// </summary>
        public IPutUCUploadResponse GetActionTables(int protocolId, Guid sessionRef, Guid versionRef, IEnumerable<IMetaActionsData> changeList, DateTime timestamp, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
        {
            Dictionary<ModificationType, Dictionary<TableRef, List<IUCDataRow>>> typedResults = new Dictionary<ModificationType, Dictionary<TableRef, List<IUCDataRow>>>();
            List<UCTableRows> lNew = new List<UCTableRows>();
            List<UCTableRows> lDeleted = new List<UCTableRows>();
            List<UCTableRows> lModified = new List<UCTableRows>();
            foreach (var chng in changeList)
            {
                if (!typedResults.ContainsKey(chng.Modification))
                {
                    // Buckets are created the first time each key is seen, so any mix of
                    // modification type and table can appear.
                    typedResults.Add(chng.Modification, new Dictionary<TableRef, List<IUCDataRow>>());
                }
                if (!typedResults[chng.Modification].ContainsKey(chng.ActionType))
                {
                    typedResults[chng.Modification].Add(chng.ActionType, new List<IUCDataRow>());
                }
                // Example: (New, T1, g1), (New, T1, g2) and (Deleted, T2, g3) yield lNew with one
                // T1 entry of two rows, lDeleted with one T2 entry of one row, and an empty
                // lModified.
                typedResults[chng.Modification][chng.ActionType].Add(new UCDataRow(chng.UCGuid,chng.SerializedUC));
            }

            foreach (var kvp in typedResults)
            {
                // Modification values other than Modified, New and Deleted match no case, so their
                // rows are left out of the upload.
                switch (kvp.Key)
                {
                    case ModificationType.Modified:
                        foreach (var kvp2 in kvp.Value)
                        {
                            lModified.Add(new UCTableRows(kvp2.Key, kvp2.Value));
                        }
                        break;
                    case ModificationType.New:
                        foreach (var kvp2 in kvp.Value)
                        {
                            lNew.Add(new UCTableRows(kvp2.Key, kvp2.Value));
                        }
                        break;
                    case ModificationType.Deleted:

                        foreach (var kvp2 in kvp.Value)
                        {
                            lDeleted.Add(new UCTableRows(kvp2.Key, kvp2.Value));
                        }

                        break;
                }
            }

            // PutUCUpload takes versionRef before sessionRef, the reverse of this method's own
            // parameter order.
            return PutUCUpload(protocolId, versionRef, sessionRef, timestamp, lNew, lDeleted, lModified, out wireStat, out sessionInfo);
        }
        #endregion
        #region Publishers and titles
        public IRequestProductsResponse ProductsRequest(int protocolId, Guid sessionRef, Guid publisherRef, string language, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
        {
            return ProductsRequest(new RequProducts(protocolId, sessionRef, publisherRef, language), out wireStat, out sessionInfo);
        }

        public IRequestSubscribedResponse SubscribedRequest(int protocolId, Guid sessionRef, Guid publisherRef, string language, string token, DateTime lastUpdate, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
        {
            return SubscribedRequest(new RequSubscribed(protocolId, sessionRef, publisherRef, language, token, lastUpdate), out wireStat, out sessionInfo);
        }

        #region GetTitlesForPublisher        
        public IRequestPublisherTitlesResponse PublisherTitlesRequest(int protocolId, Guid sessionRef, Guid publisherRef, DateTime lastRequestDate, string language, out StatCode wireStat)
        {
            return PublisherTitlesRequest(new RequestPublisherTitles(protocolId, sessionRef, publisherRef, lastRequestDate, language), out wireStat);
        }
        /// <summary>
        /// Single-call round trip: the request DTO becomes a WireRequest's RequestPackage, and
        /// ProtoWebClient.UploadProto sends it with a fresh WebClient and returns a WireResponse.
        /// Only wireStat comes back here; this path has no session status.
        /// </summary>
        private IRequestPublisherTitlesResponse PublisherTitlesRequest(IRequestPublisherTitles request, out StatCode wireStat)
        {

            using (MemoryStream subStream = new MemoryStream())
            {
                // Serialized as the concrete RequestPublisherTitles type that the public overload
                // builds.
                Serializer.NonGeneric.Serialize(subStream, request as RequestPublisherTitles);

                using (WebClient webClient = new WebClient())
                {
                    WireResponse wireResponse = ProtoWebClient.UploadProto<WireResponse>(webClient, ServerConnectionString, new WireRequest
                    {
                        RequestType = WireCommunicationType.RequestPublisherTitles,
                        ProtocolId = request.ProtocolId,
                        RequestPackage = subStream.ToArray()
                    });

                    ResolveComChunking(wireResponse);
                    // StatID is copied out before decoding, and ReturnPackage is decoded whatever
                    // that status says. A null ReturnPackage would make the MemoryStream
                    // constructor throw ArgumentNullException.
                    wireStat = wireResponse.StatID;
                    using (MemoryStream memStr = new MemoryStream(wireResponse.ReturnPackage))
                        return Utils.Transform(ProtoBuf.Serializer.Deserialize<RequestPublisherTitlesResponse>(memStr));
                }
            }
        }
        #endregion
        #region GetAppTitlesForPublisher

        /// <summary>
        /// The batch bytes pass unchanged into the RequestNextNPublisherTitles DTO.
        /// </summary>
        public IRequestNextNPublisherTitlesResponse GetNextNTitlesRequest(int protocolId, Guid sessionRef, Guid publisherRef, byte[] batch, out StatCode wireStat)
        {
            return NextNPublisherTitlesRequest(new RequestNextNPublisherTitles(protocolId, sessionRef, publisherRef, batch), out wireStat);
        }
        /// <summary>
        /// Same round trip as PublisherTitlesRequest, but public and typed to the concrete DTO, so
        /// no cast is needed before serializing. The envelope is tagged
        /// RequestNextNPublisherTitles.
        /// </summary>
        public IRequestNextNPublisherTitlesResponse NextNPublisherTitlesRequest(RequestNextNPublisherTitles request, out StatCode wireStat)
        {
            using (MemoryStream subStream = new MemoryStream())
            {
                Serializer.NonGeneric.Serialize(subStream, request);

                using (WebClient webClient = new WebClient())
                {
                    WireResponse wireResponse = ProtoWebClient.UploadProto<WireResponse>(webClient, ServerConnectionString, new WireRequest
                    {
                        RequestType = WireCommunicationType.RequestNextNPublisherTitles,
                        ProtocolId = request.ProtocolId,
                        RequestPackage = subStream.ToArray()
                    });

                    ResolveComChunking(wireResponse);
                    wireStat = wireResponse.StatID;
                    using (MemoryStream memStr = new MemoryStream(wireResponse.ReturnPackage))
                        return Utils.Transform(ProtoBuf.Serializer.Deserialize<RequestNextNPublisherTitlesResponse>(memStr));
                }
            }
        }

        #endregion
        #region SplashRequest
        public IRequestSplashResponse SplashRequest(int protocolId, Guid sessionRef, Guid titleRef, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
        {
            return SplashRequest(new RequSplash(protocolId, sessionRef, titleRef), out wireStat, out sessionInfo);
        }
        #endregion

        #region iOS 
        public IPutPurchaseResponse PutPurchaseRequest(int protocolId, Guid sessionRef, Guid publisherRef, int storeId, string transactionId, string masterCode, string productCode, float price, string locale, int quantity, DateTime startDate, DateTime endDate, byte[] receipt, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
        {
            return PutPurchaseRequest(new PutPurchase(protocolId, sessionRef, publisherRef, storeId, transactionId, masterCode, productCode, price, locale, quantity, startDate, endDate, receipt), out wireStat, out sessionInfo);
        }
        public IPutPurchaseIntentResponse PutPurchaseIntentRequest(int protocolId, Guid sessionRef, Guid publisherRef, int storeId, string productCode, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
        {
            return PutPurchaseIntentRequest(new PutPurchaseIntent(protocolId, sessionRef, publisherRef, storeId, productCode), out wireStat, out sessionInfo);
        }
        public IPutPurchaseConfirmResponse PutPurchaseConfirmRequest(int protocolId, Guid sessionRef, Guid transactionRef, int storeId, string transactionId, byte[] receipt, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
        {
            return PutPurchaseConfirmRequest(new PutPurchaseConfirm(protocolId, sessionRef, transactionRef, storeId, transactionId, receipt), out wireStat, out sessionInfo);
        }
        public IPutCancelIntentResponse PutCancelIntentRequest(int protocolId, Guid sessionRef, Guid transactionRef, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
        {
            return PutCancelIntentRequest(new PutCancelIntent(protocolId, sessionRef, transactionRef), out wireStat, out sessionInfo);
        }
        public IRequestPreUserResponse RequestPreUser(int protocolId, Guid publisherRef, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
        {
            return RequestPreUser(new RequPreUser(protocolId, publisherRef), out wireStat, out sessionInfo);
        }
        #endregion
        #region Android AppReceipts
        public IPutAppReceiptResponse PutAppReceiptRequest(int protocolId, Guid sessionRef, Guid publisherRef, int storeId, byte[] appReceipt, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
        {
            return PutAppReceiptRequest(new PutAppReceipt(protocolId, sessionRef, publisherRef, storeId, appReceipt), out wireStat, out sessionInfo);
        }
        #endregion
        #endregion
        #region Request access check
        public IRequestAccessCheckResponse PutCheckAccessRequest(int protocolId, Guid titleRef, Guid sessionRef, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
        {
            return PutCheckAccessRequest(new RequAccessCheck(protocolId, titleRef, sessionRef), out wireStat, out sessionInfo);
        }
        #endregion
        #region apple transaction details request
        public IRequestTransactionDetailsResponse TransactionDetailsRequest(int protocolId, Guid transactionRef, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
        {
            return TransactionDetailsRequest(new RequTransactionDetails(protocolId, transactionRef), out wireStat, out sessionInfo);
        }
        #endregion
        #region apple  Transaction reference Request
        public IRequestTransactionRefResponse TransactionReferenceRequest (int protocolId, Guid sessionRef, int storeId, Guid publisherRef, string productCode, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
        {
            return TransactionReferenceRequest(new RequTransactionRef(protocolId, sessionRef, storeId, publisherRef, productCode), out wireStat, out sessionInfo);
        }
        #endregion

        public IPutUserFormsUploadResponse PutUserFormSubmissionsRequest(int protocolId, IEnumerable<IUserFormSubmission> userSubmissions, Dictionary<Guid, IEnumerable<Guid>> SubmissionToTitles, Dictionary<Guid, Guid> SubmissionToVersionRef, Guid sessionRef, Dictionary<Guid, Guid> userFormDefinitionRef, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
        {
            // When PutUserFormsUpload is built, sessionRef moves to second place and
            // userSubmissions to last.
            return PutUserFormSubmissionsRequest(new PutUserFormsUpload(protocolId, sessionRef, SubmissionToTitles, SubmissionToVersionRef, userFormDefinitionRef, userSubmissions), out wireStat, out sessionInfo);
        }
        public IPutUserFormsDownloadResponse PutUserFormSubmissionsDownloadRequest(int protocolId, Guid titleRef, DateTime lastSyncDate, Guid sessionRef, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
        {
            return PutUserFormSubmissionsDownloadRequest(new PutUserFormsDownload(protocolId, sessionRef, titleRef, lastSyncDate), out wireStat, out sessionInfo);
        }

        public IPutUserFormAttachmentDownloadResponse PutUserFormAttachmentDownloadRequest(int protocolId, Guid sessionRef, Guid userFormSubmissionRef, Guid titleRef, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
        {
            // The DTO takes titleRef before userFormSubmissionRef, the reverse of this method's
            // parameter order.
            return PutUserFormAttachmentDownloadRequest(new PutUserFormAttachmentDownload(protocolId, sessionRef, titleRef, userFormSubmissionRef), out wireStat, out sessionInfo);
        }
        public IPutUserFormAttachmentUploadResponse PutUserFormAttachmentUploadRequest(int protocolId, Guid sessionRef, Guid userFormSubmissionRef, Guid titleRef, IEnumerable<IUserFormSubmissionAttachment> submissionAttachments, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
        {
            // submissionAttachments comes before titleRef in the DTO constructor.
            return PutUserFormAttachmentUploadRequest(new PutUserFormAttachmentUpload(protocolId, sessionRef, userFormSubmissionRef, submissionAttachments, titleRef), out wireStat, out sessionInfo);
        }


        public IPutUserReadReceiptUploadResponse PutUserReadReceiptUploadRequest(int protocolId, Guid sessionRef, Guid userFormSubmissionRef, Guid titleRef, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
        {
            return PutUserReadReceiptUploadRequest(new PutUserReadReceiptUpload(protocolId, sessionRef, userFormSubmissionRef, titleRef), out wireStat, out sessionInfo);
        }

        
        public IRegisterOfflinePackageResponse PutOfflinePackageRegistrationRequest(int protocolId, Guid sessionRef, long targetUserId, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
        {
            return PutOfflinePackageRegistrationRequest(new RegisterOfflinePackageReq(protocolId, sessionRef, targetUserId), out wireStat, out sessionInfo);
        }
        public IRedeemOfflinePackageRegistrationResponse PutOfflinePackageRedemptionRequest(int protocolId, Guid license, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
        {
            // The redemption is sent with Guid.Empty in the session slot, so only the licence
            // identifies it.
            return PutOfflinePackageRedemptionRequest(new RedeemOfflinePackage(protocolId, Guid.Empty, license), out wireStat, out sessionInfo);
        }

        public IDeleteHistoryResponse DeleteHistoryRequest(int protocolId, Guid sessionRef, Guid versionRef, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
        {
            return DeleteHistoryRequest(new DeleteHistory(protocolId, sessionRef, versionRef), out wireStat, out sessionInfo);
        }

        public IGetLibraryConfigResponse GetLibraryConfigRequest(int protocolId, Guid sessionRef, string brandKey, DateTime lastUpdated, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
        {
            // brandKey comes before sessionRef in the GetLibraryConfig constructor.
            return GetLibraryConfigRequest(new GetLibraryConfig(protocolId, brandKey, sessionRef, lastUpdated), out wireStat, out sessionInfo);
        }
        public IGetUserPermissionsResponse GetUserPermissionsRequest(int protocolId, Guid sessionRef, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
        {
            return GetUserPermissionsRequest(new GetUserPermissionRequest(protocolId, sessionRef), out wireStat, out sessionInfo);
        }

        public IGetGlobalNotesForVersionResponse GetGlobalNotesForVersionRequest(int protocolId, Guid sessionRef, Guid versionRef, DateTime lastSync, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
        {
            return GetGlobalNotesForVersionRequest(new GetGlobalNotesForVersion(protocolId, sessionRef, versionRef, lastSync), out wireStat, out sessionInfo);
        }


        public IPutGlobalNoteResponse PutGlobalNoteRequest(int protocolId, Guid sessionRef, Guid versionRef, IGlobalNote note, IEnumerable<IGlobalNoteRange> ranges, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
        {
            // The single note is wrapped in a one-element array because PutGlobalNote takes a
            // sequence of notes; ranges are passed as given.
            return PutGlobalNoteRequest(new PutGlobalNote(protocolId, sessionRef, versionRef, new IGlobalNote[] { note }, ranges), out wireStat, out sessionInfo);
        }

        public IUploadUserBookResponse UploadUserBook(int protocolId, Guid sessionRef, string dataBookName, byte[] dataBookBytes, string fileName, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
        {
            return UploadUserBook(new UploadUserBook(protocolId, sessionRef, dataBookName, dataBookBytes, fileName), out wireStat, out sessionInfo);
        }
        public IGetProcessingUserTitlesResponse GetProcessingUserUploadedTitles(int protocolId, Guid sessionRef, StatusCode status, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
        {
            return GetProcessingUserUploadedTitles(new GetProcessingUserTitles(protocolId, sessionRef), out wireStat, out sessionInfo);
        }

        public IDeleteUserTitleResponse DeleteUserTitle(int protocolId, Guid sessionRef, StatusCode status, Guid userUploadedTitleRef, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
        {
            return DeleteUserTitle(new DeleteUserTitle(protocolId, sessionRef, userUploadedTitleRef), out wireStat, out sessionInfo);
        }

        public IGetChatTitleStateResponse GetChatTitleProcessingState(int protocolId, Guid sessionRef, Guid versionRef, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
        {
            // versionRef goes before sessionRef in this DTO.
            return GetChatTitleProcessingState(new GetChatTitleStateRequest(protocolId, versionRef, sessionRef), out wireStat, out sessionInfo);
        }
        public IGetChatTitlesResponse GetChatTitlesRequest(int protocolId, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
        {
            return GetChatTitlesRequest(new GetChatTitlesRequest(protocolId), out wireStat, out sessionInfo);
        }
        public IGetChatModelsResponse GetChatModelsRequest(int protocolId, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
        {
            return GetChatModelsRequest(new GetChatModelsRequest(protocolId), out wireStat, out sessionInfo);
        }
        public async Task<(Stream stream, StatusCode stat)> PostChatRequest(int protocolId, Guid sessionRef,
                                                                            RALROZA.Common.Professor.IChatRequest chatRequest,
                                                                            HttpClient professorClient)
        {
            // protocolId is stored in the PostChatRequest DTO, while the wire envelope built next
            // uses this.ProtocolId.
            return await PostChatRequest(new PostChatRequest(protocolId, chatRequest as ChatRequest), professorClient);
        }
        /// <summary>
        /// Streaming chat: serializes the DTO into a RequestChat WireRequest, POSTs the envelope
        /// with the supplied HttpClient, and returns the response body stream as soon as the
        /// headers arrive. Status 200 gives Success; any other status still returns the body
        /// stream, paired with Error. Any exception is written to the console and yields (null,
        /// Error). The caller owns the returned stream and must dispose it.
        /// </summary>
        public async Task<(Stream stream, StatusCode stat)> PostChatRequest(IPostChatRequest postChatRequest, HttpClient professorClient)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    Serializer.NonGeneric.Serialize(ms, postChatRequest as global::Communication.DTO.PostChatRequest);

                    WireRequest wireReq = new WireRequest
                    {
                        RequestType = WireCommunicationType.RequestChat,
                        ProtocolId = this.ProtocolId,
                        RequestPackage = ms.ToArray()
                    };

                    using (MemoryStream wireMS = new MemoryStream())
                    {
                        Serializer.NonGeneric.Serialize(wireMS, wireReq);
                        var webContent = new ByteArrayContent(wireMS.ToArray());
                        var req = new HttpRequestMessage(HttpMethod.Post,
                                                         new Uri(this.ServerConnectionString, UriKind.Absolute))
                        { Content = webContent };
                        // These headers ask for a text/event-stream response on a kept-alive
                        // connection with caching disabled. MoreData is a custom header sent with
                        // the literal value true.
                        req.Headers.Add("Cache-Control", "no-cache");
                        req.Headers.Add("Connection", "keep-alive");
                        req.Headers.Add("MoreData", "true");
                        req.Headers.Add("Accept", "text/event-stream");
                        // ResponseHeadersRead makes SendAsync finish once the headers arrive
                        // instead of buffering the whole body, so the stream can be read while the
                        // server is still writing. With CancellationToken.None, only the
                        // HttpClient's own timeout can end this wait.
                        var response = await professorClient.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, CancellationToken.None);
                        var stream = await response.Content.ReadAsStreamAsync();
                        if(response.StatusCode == HttpStatusCode.OK)
                        {
                            return (stream, StatusCode.Success);

                        }
                        else
                        {
                            return (stream, StatusCode.Error);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception attempting to post chat request: " + ex.ToString());
                // A null stream marks failure, so callers must check stat or null before reading.
                return (null, StatusCode.Error);
            }
        }
        public IPostProcessBookR PostProcessBookRequest(int protocolId, Guid sessionRef, Guid versionRef, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
        {
            return PostProcessBookRequest(new PostProcessBook(protocolId, versionRef, sessionRef), out wireStat, out sessionInfo);
        }

        #region ANNOUNCEMENTS
        public IGetAnnouncementsResponse GetAnnouncementsRequest(int protocolId, DateTime lastSyncDate, Guid sessionRef, Guid publisherRef, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
        {
            return GetAnnouncementsRequest(new GetAnnouncements(protocolId, sessionRef, lastSyncDate, publisherRef), out wireStat, out sessionInfo);
        }
        public IGetAnnouncementScoresResponse GetAnnouncementScores(int protocolId, Guid sessionRef, Guid publisherRef, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
        {
            return GetAnnouncementScores(new GetAnnouncementScores(protocolId, sessionRef, publisherRef), out wireStat, out sessionInfo);
        }
        public IGetAnnouncementAttachmentsResponse GetAnnouncementAttachments(int protocolId, Guid sessionRef, Guid announcementRef, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
        {
            return GetAnnouncementAttachments(new GetAnnouncementAttachments(protocolId, sessionRef, announcementRef), out wireStat, out sessionInfo);
        }

        public IPutAnnouncementReadReceiptUploadResponse PutAnnouncementReadReceiptUploadRequest(int protocolId, Guid sessionRef, Guid announcementRef, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
        {
            return PutAnnouncementReadReceiptUploadRequest(new PutAnnouncementReadReceiptUpload(protocolId, sessionRef, announcementRef), out wireStat, out sessionInfo);
        }

        public IPutAnnouncementCommentUploadResponse PutAnnouncementCommentUploadRequest(int protocolId, Guid sessionRef, string comment, long announcementId, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
        {
            return PutAnnouncementCommentUploadRequest(new PutAnnouncementCommentUpload(protocolId, sessionRef, comment, announcementId), out wireStat, out sessionInfo);
        }

        public IPutAnnouncementRatingResponse PutAnnouncementRatingRequest(int protocolId, Guid sessionRef, short rating, Guid announcementRef, out StatCode wireStat, out UserSessionStatusValues sessionInfo)
        {
            return PutAnnouncementRatingRequest(new PutAnnouncementRating(protocolId, sessionRef, rating, announcementRef), out wireStat, out sessionInfo);
        }
        #endregion

        #region timeout webclient class
        /// <summary>
        /// WebClient with a per-request timeout: GetWebRequest is overridden so that each request
        /// the client creates gets _timeoutMilliseconds as its Timeout.
        /// </summary>
        public class TimeoutWebClient : WebClient
        {
            /// <summary>
            /// Private, so every instance must be constructed with a timeout value.
            /// </summary>
            private TimeoutWebClient()
            {
                //disable instantiation of default constructor
            }
            public TimeoutWebClient(int timeoutMilliseconds)
            {
                _timeoutMilliseconds = timeoutMilliseconds;
            }

            protected override WebRequest GetWebRequest(Uri address)
            {
                WebRequest wr = base.GetWebRequest(address);
                // HttpWebRequest's Timeout setter rejects negative values other than -1, which is
                // Timeout.Infinite.
                wr.Timeout = _timeoutMilliseconds;
                return wr;
            }

            /// <summary>
            /// In milliseconds; fixed at construction and applied to every request this client
            /// creates.
            /// </summary>
            private int _timeoutMilliseconds;

        }
        #endregion
    }

}
