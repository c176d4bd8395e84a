/*
 * Wraps single server requests for library configuration, user permissions, global notes,
 * user-uploaded books, chat, book processing and announcements. Each one is a synchronous call
 * through the shared channel, except PostChat, which awaits it. Every request passes
 * channel.ProtocolId and most also pass the current Session; each call is timed with a Stopwatch,
 * and most log the elapsed milliseconds. The methods up to ProcessBook treat a response as usable
 * only when both the transport StatCode and the response's own Status are OK, cast it to its
 * concrete DTO and, for some types, replace null lists with empty ones. The announcement methods
 * hand back the channel's response as is, and every method catches exceptions, logs them and
 * returns null or an error status.
 */
using RALROZA.Common;
using RALROZA.Common.Professor;
using RALROZA.Communication;
using RALROZA.Interfaces;
using RALROZA.Model.Interfaces;
using System.Diagnostics;
using System.Net.Http;

namespace RALROZA.Presenters.Default
{
    /// <summary>
    /// Syncronization Manager
    ///  -- All client side communication to the server uses this manager.
    /// Create a new manager for multiple communications to the server:
    /// Typically call one method handling one message type
    /// -- Most other presenters uses this class  
    /// </summary>
    public partial class SyncManager : ISyncManager
    {
        #region LIBRARY CONFIG
        /// <summary>
        /// Returns the library configuration for brandKey, or null on anything short of full
        /// success. lastUpdated is passed to the server unchanged. A STATUS_NOTCHANGED reply also
        /// yields null, with no error log, and no status is exposed, so the return value alone does
        /// not distinguish it from a failure.
        /// </summary>
        public global::Common.Communication.IGetLibraryConfigResponse GetLibraryConfig(string brandKey, DateTime lastUpdated)
        {
            // Stays null unless the success branch assigns it, so every other path, including a
            // caught exception, returns null.
            global::Communication.DTO.GetLibraryConfigResponse r = null;
            try
            {
                // Only the channel call is timed; the stopwatch is stopped before any response
                // handling, so the logged time covers the request alone.
                var sw = new Stopwatch();
                sw.Start();

                // These initial values are overwritten through the out parameters of the channel
                // call; only statusCode is read afterwards, and the session status is never
                // inspected.
                var statusCode = StatCode.STATUSOK;
                var status = UserSessionStatusValues.VALID;
                var response = channel.GetLibraryConfigRequest(channel.ProtocolId, Session, brandKey, lastUpdated,  out statusCode, out status);

                sw.Stop();
                Service.Log?.InfoFormat($"GetLibraryConfig request took {sw.ElapsedMilliseconds} ms");

                // Both checks are needed: statusCode is the transport outcome reported by the
                // channel, while response.Status is the server's own result. If the transport
                // failed but Status reads OK, neither branch runs and null is returned without a
                // log entry.
                if (statusCode == StatCode.STATUSOK && response.Status == StatusCode.STATUS_OK)
                {
                    r = response as global::Communication.DTO.GetLibraryConfigResponse;

                    // Null lists are replaced with empty ones by setting the underscore members
                    // rather than the properties.
                    if (r.AboutInfos == null)
                    {
                        r._AboutInfos = new List<RALROZA.Model.AboutInfoComm>();
                    }

                    if (r.LibraryConfigInternationalizations == null)
                    {
                        r._LibraryConfigInternationalizations = new List<RALROZA.Model.LibraryInternationalizationComm>();
                    }
                }
                else if (response.Status != StatusCode.STATUS_OK && response.Status != StatusCode.STATUS_NOTCHANGED)
                {
                    Service.Log?.Error("Could not get the library configuration with the brand " + brandKey + ". Status was " + response.Status.ToString());
                }
            }
            catch (Exception e)
            {
                // Any exception from the channel call or from the response handling ends here and
                // turns into a null result.
                Service.Log?.Error("Could not get the library configuration. Exception was: ", e);
            }
            return r;
        }
        #endregion

        #region USER PERMISSIONS
        /// <summary>
        /// Unlike GetLibraryConfig, this reports the server status through the out parameter.
        /// userId appears only in the error message; the request itself carries just the Session.
        /// </summary>
        public global::Common.Communication.IGetUserPermissionsResponse GetUserPermissions(int userId, out StatusCode status)
        {
            // STATUS_UNKNOWN remains the out value only if an exception is thrown before the
            // response status is copied.
            status = StatusCode.STATUS_UNKNOWN;

            global::Communication.DTO.GetUserPermissionResponse r = null;
            try
            {
                var sw = new Stopwatch();
                sw.Start();

                var statusCode = StatCode.STATUSOK;
                var s = UserSessionStatusValues.VALID;
                var response = channel.GetUserPermissionsRequest(channel.ProtocolId, Session, out statusCode, out s);
                sw.Stop();
                Service.Log?.InfoFormat($"GetUserPermissions request took {sw.ElapsedMilliseconds} ms");
                if (statusCode == StatCode.STATUSOK && response.Status == StatusCode.STATUS_OK)
                {
                    r = response as global::Communication.DTO.GetUserPermissionResponse;

                    if (r.UserPermissions == null)
                    {
                        // Set through the underscore member so that a successful result carries an
                        // empty permission list instead of null.
                        r._UserPermissions = new List<RALROZA.Model.PermissionComm>();
                    }

                }
                else if (response.Status != StatusCode.STATUS_OK && response.Status != StatusCode.STATUS_NOTCHANGED)
                {
                    Service.Log?.Error("Could not get the permission for the user with the id " + userId.ToString() + ". Status was " + response.Status.ToString());
                }
                // Copied on every path that does not throw, so the caller sees STATUS_NOTCHANGED
                // or an error status even when r is null. Example: the server answers NOTCHANGED,
                // so the method returns null with status NOTCHANGED and logs nothing.
                status = response.Status;
                return r;
            }
            catch (Exception e)
            {
                Service.Log.Error("Could not get the user permissions. Exception was: ", e);
            }
            return r;
        }
        #endregion

        #region Global Notes
        /// <summary>
        /// Fetches the global notes and their ranges for versionRef, passing lastSync to the
        /// server. The result and out status follow the same rules as GetUserPermissions.
        /// </summary>
        public global::Common.Communication.IGetGlobalNotesForVersionResponse GetGlobalNotesForVersion(Guid versionRef, DateTime lastSync, out StatusCode status)
        {
            status = StatusCode.STATUS_UNKNOWN;

            global::Communication.DTO.GetGlobalNotesForVersionResponse r = null;
            try
            {
                var sw = new Stopwatch();
                sw.Start();

                var statusCode = StatCode.STATUSOK;
                var s = UserSessionStatusValues.VALID;
                var response = channel.GetGlobalNotesForVersionRequest(channel.ProtocolId, Session, versionRef, lastSync, out statusCode, out s);
                sw.Stop();
                Service.Log?.InfoFormat($"GetGlobalNotesForVersion request took {sw.ElapsedMilliseconds} ms");
                if (statusCode == StatCode.STATUSOK && response.Status == StatusCode.STATUS_OK)
                {
                    r = response as global::Communication.DTO.GetGlobalNotesForVersionResponse;
                    //if Notes is null set it to an empty list.
                    if (r.Notes == null)
                    {
                        r.Notes = new List<RALROZA.Model.GlobalNote>();
                    }

                    // Ranges gets the same treatment as Notes, so a successful result carries both
                    // collections set even when the server omitted them.
                    if (r.Ranges == null)
                    {
                        r.Ranges = new List<RALROZA.Model.GlobalNoteRange>();
                    }
                }
                else if (response.Status != StatusCode.STATUS_OK && response.Status != StatusCode.STATUS_NOTCHANGED)
                {
                    Service.Log?.Error($"Could not get Global Notes for version {versionRef}. Status was {response.Status}");
                }
                // Reports the server status even for NOTCHANGED or error replies, where r stays
                // null.
                status = response.Status;
                return r;
            }
            catch (Exception e)
            {
                Service.Log.Error($"Could not get Global Notes for version {versionRef}. Exception was: ", e);
            }
            return r;

        }

        /// <summary>
        /// Uploads one note with its ranges for versionRef. On full success it returns the server's
        /// PutGlobalNoteResponse without further changes; otherwise it returns null, with the
        /// server status in the out parameter.
        /// </summary>
        public global::Common.Communication.IPutGlobalNoteResponse PutGlobalNote(Guid versionRef, IGlobalNote note, IEnumerable<IGlobalNoteRange> ranges, out StatusCode status)
        {
            status = StatusCode.STATUS_UNKNOWN;

            global::Communication.DTO.PutGlobalNoteResponse r = null;
            try
            {
                var sw = new Stopwatch();
                sw.Start();

                var statusCode = StatCode.STATUSOK;
                var s = UserSessionStatusValues.VALID;
                var response = channel.PutGlobalNoteRequest(channel.ProtocolId, Session, versionRef, note, ranges, out statusCode, out s);
                sw.Stop();
                Service.Log?.InfoFormat($"PutGlobalNote request took {sw.ElapsedMilliseconds} ms");
                if (statusCode == StatCode.STATUSOK && response.Status == StatusCode.STATUS_OK)
                {
                    r = response as global::Communication.DTO.PutGlobalNoteResponse;
                }
                else if (response.Status != StatusCode.STATUS_OK && response.Status != StatusCode.STATUS_NOTCHANGED)
                {
                    Service.Log?.Error($"Could not upload Global Note for version {versionRef}. Status was {response.Status}");
                }
                status = response.Status;
                return r;
            }
            catch (Exception e)
            {
                Service.Log.Error($"Could not upload Global Note for version {versionRef}. Exception was: ", e);
            }

            return r;

        }

        #endregion

        #region USER UPLOADED BOOK
        /// <summary>
        /// Sends the whole book as one byte array in a single request, together with dataBookName
        /// and fileName. dataBookName is what the log messages print as the version.
        /// </summary>
        public global::Common.Communication.IUploadUserBookResponse UploadUserBook(string dataBookName, byte[] dataBookBytes, string fileName, out StatusCode status)
        {
            status = StatusCode.STATUS_UNKNOWN;

            global::Communication.DTO.UploadUserBookResponse r = null;
            try
            {
                var sw = new Stopwatch();
                sw.Start();

                var statusCode = StatCode.STATUSOK;
                var s = UserSessionStatusValues.VALID;
                var response = channel.UploadUserBook(channel.ProtocolId, Session,  dataBookName, dataBookBytes, fileName, out statusCode, out s);
                sw.Stop();
                Service.Log?.InfoFormat($"UploadUserBook request took {sw.ElapsedMilliseconds} ms");
                if (statusCode == StatCode.STATUSOK && response.Status == StatusCode.STATUS_OK)
                {
                    r = response as global::Communication.DTO.UploadUserBookResponse;
                }
                else if (response.Status != StatusCode.STATUS_OK && response.Status != StatusCode.STATUS_NOTCHANGED)
                {
                    Service.Log?.Error($"Could not upload User Book for version {dataBookName}. Status was {response.Status}");
                }
                // The caller receives the server status whether or not r was set, matching the
                // other methods with an out status.
                status = response.Status;
                return r;
            }
            catch (Exception e)
            {
                Service.Log?.Error($"Could not upload User Book for version {dataBookName}. Exception was: ", e);
            }
            return r;

        }


        /// <summary>
        /// Requests the user-uploaded titles that are still processing. Only on full success does
        /// it return the typed response; otherwise it returns null with the server status in the
        /// out parameter.
        /// </summary>
        public global::Common.Communication.IGetProcessingUserTitlesResponse GetProcessingUserTitles(out StatusCode status)
        {
            status = StatusCode.STATUS_UNKNOWN;

            global::Communication.DTO.GetProcessingUserTitlesResponse r = null;
            try
            {
                var sw = new Stopwatch();
                sw.Start();

                var statusCode = StatCode.STATUSOK;
                var s = UserSessionStatusValues.VALID;
                // status is still STATUS_UNKNOWN here, and that value is what the channel receives
                // as its status argument; it is overwritten from the response afterwards.
                var response = channel.GetProcessingUserUploadedTitles(channel.ProtocolId, Session, status, out statusCode, out s);
                sw.Stop();
                Service.Log?.InfoFormat($"GetProcessingUserTitles request took {sw.ElapsedMilliseconds} ms");
                if (statusCode == StatCode.STATUSOK && response.Status == StatusCode.STATUS_OK)
                {
                    r = response as global::Communication.DTO.GetProcessingUserTitlesResponse;

                }
                else if (response.Status != StatusCode.STATUS_OK && response.Status != StatusCode.STATUS_NOTCHANGED)
                {
                    Service.Log?.Error($"Could not GetProcessingUserTitles. Status was {response.Status}");
                }
                status = response.Status;
                return r;
            }
            catch (Exception e)
            {
                Service.Log?.Error($"Could not GetProcessingUserTitles. Exception was: ", e);
            }
            return r;

        }


        /// <summary>
        /// Asks the server to delete the user-uploaded title userUploadedTitleRef. Like
        /// GetProcessingUserTitles, it passes the current status value, STATUS_UNKNOWN at this
        /// point, to the channel before replacing it with the response status.
        /// </summary>
        public global::Common.Communication.IDeleteUserTitleResponse DeleteUserTitle(Guid userUploadedTitleRef, out StatusCode status)
        {
            status = StatusCode.STATUS_UNKNOWN;

            global::Communication.DTO.DeleteUserTitleResponse r = null;
            try
            {
                var sw = new Stopwatch();
                sw.Start();

                var statusCode = StatCode.STATUSOK;
                var s = UserSessionStatusValues.VALID;
                var response = channel.DeleteUserTitle(channel.ProtocolId, Session, status, userUploadedTitleRef, out statusCode, out s);
                sw.Stop();
                Service.Log?.InfoFormat($"DeleteUserTitle request took {sw.ElapsedMilliseconds} ms");
                if (statusCode == StatCode.STATUSOK && response.Status == StatusCode.STATUS_OK)
                {
                    r = response as global::Communication.DTO.DeleteUserTitleResponse;

                }
                else if (response.Status != StatusCode.STATUS_OK && response.Status != StatusCode.STATUS_NOTCHANGED)
                {
                    Service.Log?.Error($"Could not DeleteUserTitle. Status was {response.Status}");
                }
                status = response.Status;
                return r;
            }
            catch (Exception e)
            {
                Service.Log?.Error($"Could not DeleteUserTitle. Exception was: ", e);
            }
            return r;

        }

        #endregion

        #region CHAT TITLES
        /// <summary>
        /// The request sends only the protocol id and no Session. No status reaches the caller, so
        /// NOTCHANGED, failures and exceptions all yield null.
        /// </summary>
        public global::Common.Communication.IGetChatTitlesResponse GetChatTitles()
        {
            global::Communication.DTO.GetChatTitlesResponse r = null;
            try
            {
                var sw = new Stopwatch();
                sw.Start();

                var statusCode = StatCode.STATUSOK;
                var s = UserSessionStatusValues.VALID;
                var response = channel.GetChatTitlesRequest(channel.ProtocolId, out statusCode, out s);
                sw.Stop();
                Service.Log?.InfoFormat($"GetChatTitles request took {sw.ElapsedMilliseconds} ms");
                if (statusCode == StatCode.STATUSOK && response.Status == StatusCode.STATUS_OK)
                {
                    r = response as global::Communication.DTO.GetChatTitlesResponse;
       
                }
                else if (response.Status != StatusCode.STATUS_OK && response.Status != StatusCode.STATUS_NOTCHANGED)
                {
                    Service.Log?.Error("Could not get the chat titles. Status was " + response.Status.ToString());
                }
            }
            catch (Exception e)
            {
                Service.Log.Error("Could not get the chat titles. Exception was: ", e);
            }
            return r;
        }
        #endregion

        #region CHAT MODELS
        /// <summary>
        /// Follows the same shape as GetChatTitles: a request without a session, and null on
        /// anything but full success.
        /// </summary>
        public global::Common.Communication.IGetChatModelsResponse GetChatModels()
        {
            global::Communication.DTO.GetChatModelsResponse r = null;
            try
            {
                var sw = new Stopwatch();
                sw.Start();

                var statusCode = StatCode.STATUSOK;
                var s = UserSessionStatusValues.VALID;
                var response = channel.GetChatModelsRequest(channel.ProtocolId, out statusCode, out s);
                sw.Stop();
                Service.Log?.InfoFormat($"GetChatModels request took {sw.ElapsedMilliseconds} ms");
                if (statusCode == StatCode.STATUSOK && response.Status == StatusCode.STATUS_OK)
                {
                    r = response as global::Communication.DTO.GetChatModelsResponse;
                    
                }
                else if (response.Status != StatusCode.STATUS_OK && response.Status != StatusCode.STATUS_NOTCHANGED)
                {
                    Service.Log?.Error("Could not get the chat models. Status was " + response.Status.ToString());
                }
            }
            catch (Exception e)
            {
                Service.Log.Error("Could not get the chat models. Exception was: ", e);
            }
            return r;
        }
        #endregion

        #region CHAT
        /// <summary>
        /// Posts a chat request through the supplied HttpClient and returns the response body as a
        /// stream together with the status. This method does not dispose the stream it returns, so
        /// reading and disposing it falls to the caller.
        /// </summary>
        public async Task<(Stream Message, StatusCode status)> PostChat(IChatRequest chatRequest, HttpClient professorClient)
        {
            try
            {
                var sw = new Stopwatch();
                sw.Start();

                (Stream message, StatusCode status) = await channel.PostChatRequest(channel.ProtocolId, Session, chatRequest, professorClient);

                sw.Stop();
                Service.Log?.InfoFormat($"PostChat request took {sw.ElapsedMilliseconds} ms");
                // A non-null message with OK is returned directly. Example: status OK with a null
                // message skips both branches, so the caller gets Stream.Null and STATUS_OK with
                // no error log.
                if (message != null && status == StatusCode.STATUS_OK)
                {
                    return (message, status);
                }
                else if (status != StatusCode.STATUS_OK && status != StatusCode.STATUS_NOTCHANGED)
                {
                    Service.Log?.Error("Could not get the chat messages for the chat with the id " + chatRequest.Id.ToString() + ". Status was " + status.ToString());
                }
                // Stream.Null stands in for a missing body, so this path never hands back a null
                // stream.
                return (message ?? Stream.Null, status);
            }
            catch (Exception e)
            {
                Service.Log.Error("Could not get the chat messages. Exception was: ", e);
            }
            // Reached only after an exception; STATUS_CONNECTIONERROR is reported whatever the
            // exception was.
            return (Stream.Null, StatusCode.STATUS_CONNECTIONERROR);
        }
        #endregion

        #region ProcessBook
        /// <summary>
        /// Asks the server to process the book version versionRef. It returns the typed result on
        /// full success and otherwise null, with no status exposed to the caller.
        /// </summary>
        public global::Common.Communication.IPostProcessBookR ProcessBook(Guid versionRef)
        {
            global::Communication.DTO.PostProcessBookR r = null;
            try
            {
                var sw = new Stopwatch();
                sw.Start();

                var statusCode = StatCode.STATUSOK;
                var s = UserSessionStatusValues.VALID;
                var response = channel.PostProcessBookRequest(channel.ProtocolId, Session, versionRef, out statusCode, out s);
                sw.Stop();
                Service.Log?.InfoFormat($"PostProcessBookRequest request took {sw.ElapsedMilliseconds} ms");
                if (statusCode == StatCode.STATUSOK && response.Status == StatusCode.STATUS_OK)
                {
                    r = response as global::Communication.DTO.PostProcessBookR;
                }
                else if (response.Status != StatusCode.STATUS_OK && response.Status != StatusCode.STATUS_NOTCHANGED)
                {
                    Service.Log?.Error("Could not process book. Status was " + response.Status.ToString());
                }
            }
            catch (Exception e)
            {
                Service.Log.Error("Could not process book. Exception was: ", e);
            }
            return r;
        }
        #endregion
        #region Announcements
        /// <summary>
        /// Returns the channel's response directly, whatever its Status, without the OK checks or
        /// null-list filling used above, so callers must inspect Status themselves. lastSync goes
        /// ahead of Session in the argument list. Only an exception produces null.
        /// </summary>
        public global::Common.Communication.IGetAnnouncementsResponse DownloadAnnouncements(DateTime lastSync, Guid publisherRef)
        {
            try
            {
                var stopWatch = new Stopwatch();
                stopWatch.Start();
                var statusCode = StatCode.STATUSOK;
                var status = UserSessionStatusValues.VALID;
                var getAnnouncementsResponse = channel.GetAnnouncementsRequest(channel.ProtocolId, lastSync, Session, publisherRef, out statusCode, out status);

                stopWatch.Stop();
                Service.Log.InfoFormat($"DownloadAnnouncements request took {stopWatch.ElapsedMilliseconds} ms");

                return getAnnouncementsResponse;
            }
            catch (Exception e)
            {
                Service.Log.Error("Could not download announcement(s). Exception was: ", e);
                return null;
            }
        }

        /// <summary>
        /// Returns the attachments response for announcementRef without checking its status. The
        /// stopwatch runs, but no timing is logged.
        /// </summary>
        public global::Common.Communication.IGetAnnouncementAttachmentsResponse DownloadAnnouncementAttachments(Guid announcementRef)
        {
            try
            {
                var stopWatch = new Stopwatch();
                stopWatch.Start();
                var statusCode = StatCode.STATUSOK;
                var status = UserSessionStatusValues.VALID;
                var response = channel.GetAnnouncementAttachments(channel.ProtocolId, Session, announcementRef, out statusCode, out status);
                stopWatch.Stop();
                return response;
            }
            catch (Exception e)
            {
                Service.Log.Error("Could not download user form submission(s). Exception was: ", e);
                return null;
            }
        }

        /// <summary>
        /// Fetches announcement scores for publisherRef and returns the raw response or, on an
        /// exception, null. Unlike DownloadAnnouncements, no timing is logged.
        /// </summary>
        public global::Common.Communication.IGetAnnouncementScoresResponse FetchAnnouncementScores(Guid publisherRef)
        {
            try
            {
                var stopWatch = new Stopwatch();
                stopWatch.Start();
                var statusCode = StatCode.STATUSOK;
                var status = UserSessionStatusValues.VALID;

                var response = channel.GetAnnouncementScores(channel.ProtocolId, Session, publisherRef, out statusCode, out status);
                stopWatch.Stop();
                return response;
            }
            catch (Exception e)
            {
                Service.Log.Error("Could not download user form submission(s). Exception was: ", e);
                return null;
            }
        }

        /// <summary>
        /// Returns only the Status of the read-receipt response. On an exception it returns
        /// STATUS_CONNECTIONERROR, so callers receive a status instead of null.
        /// </summary>
        public StatusCode UploadAnnouncementReadReceipt(Guid announcementRef)
        {
            try
            {
                var stopWatch = new Stopwatch();
                stopWatch.Start();
                var statusCode = StatCode.STATUSOK;
                var status = UserSessionStatusValues.VALID;
                var result = channel.PutAnnouncementReadReceiptUploadRequest(channel.ProtocolId, Session, announcementRef, out statusCode, out status);

                stopWatch.Stop();
                Service.Log.InfoFormat($"UploadAnnouncementReadReceipts request took {stopWatch.ElapsedMilliseconds} ms");
                return result.Status;
            }
            catch (Exception e)
            {
                Service.Log.Error("Could not upload announcement read receipts. Exception was: ", e);
                return StatusCode.STATUS_CONNECTIONERROR;
            }
        }
        /// <summary>
        /// Uploads the comment text for the announcement identified by the numeric announcementId,
        /// unlike the Guid references the other announcement calls use. It returns the raw
        /// response, or null on an exception.
        /// </summary>
        public global::Common.Communication.IPutAnnouncementCommentUploadResponse SaveComment(string comment, long announcementId)
        {
            try
            {
                var stopWatch = new Stopwatch();
                stopWatch.Start();
                var statusCode = StatCode.STATUSOK;
                var status = UserSessionStatusValues.VALID;
                var response = channel.PutAnnouncementCommentUploadRequest(channel.ProtocolId, Session, comment, announcementId, out statusCode, out status);
                stopWatch.Stop();
                Service.Log.InfoFormat($"SaveComment request took {stopWatch.ElapsedMilliseconds} ms");
                return response;
            }
            catch (Exception e)
            {
                Service.Log.Error("Could not upload announcement comments. Exception was: ", e);
                return null;
            }
        }

        /// <summary>
        /// Sends rating as a short for announcementRef, with no range check here, so any short
        /// value goes to the server. It returns the raw response, or null on an exception.
        /// </summary>
        public global::Common.Communication.IPutAnnouncementRatingResponse SubmitAnnouncementRating(short rating, Guid announcementRef)
        {
            try
            {
                var stopWatch = new Stopwatch();
                stopWatch.Start();
                var statusCode = StatCode.STATUSOK;
                var status = UserSessionStatusValues.VALID;
                var response = channel.PutAnnouncementRatingRequest(channel.ProtocolId, Session, rating, announcementRef, out statusCode, out status);
                stopWatch.Stop();
                Service.Log.InfoFormat($"PutAnnouncementRating request took {stopWatch.ElapsedMilliseconds} ms");
                return response;
            }
            catch (Exception e)
            {
                Service.Log.Error("Could not submit announcement rating. Exception was: ", e);
                return null;
            }
        }

        #endregion
    }
}
