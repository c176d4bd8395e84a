/*
 * Serves the announcement routes: listing announcements, reading and saving comments, submitting
 * ratings, marking announcements as read, and listing or opening attachments, all through an
 * AnnouncementPresenter. Initialize builds that presenter from a configuration for the authorized
 * user and from a sync manager created with an Android flag and the user's session UID, so it must
 * run before any action. Each action wraps its work in try/catch, logs any failure and returns an
 * error response instead of throwing. Saving a comment, submitting a rating and marking an
 * announcement as read are serialized on the static AnnouncementPresenter.SaveLock, which all
 * handler instances share.
 */
using Common.Announcement;
using RALROZA.Communication;
using RALROZA.Controllers.DTO.Announcement;
using RALROZA.Controllers.Requests;
using RALROZA.Controllers.Routing;
using static RALROZA.Interfaces.Service;
using RALROZA.Presenters.Default;
using RALROZA.Utility.Enums;
using RALROZA.Views.Interfaces;
using Presenter;
using RALROZA.Common;

namespace RALROZA.Controllers.ViewHandlers
{
    public class AnnouncementHandler : RouteHandler
    {
        /// <summary>
        /// Created in Initialize for each handler instance; null before that.
        /// </summary>
        private AnnouncementPresenter Presenter;

        #region Initialize

        public override void Initialize(RALROZA.Controllers.Interfaces.IRequest request)
        {
            base.Initialize(request);
            var config = ReaderApplication.Current.CommonFactory.CreateConfiguration(AuthorizedSession.User);
            // Guid.Parse throws FormatException if SessionUID is not GUID text, so Initialize
            // fails for such a session before any presenter exists.
            var syncManager = App.CommonFactory.CreateSyncManager(ReaderApplication.Current.Platform == Platform.Android, Guid.Parse(AuthorizedSession.User.SessionUID));
            Presenter = new AnnouncementPresenter(config, syncManager);
        }

        #endregion

        #region Actions

        [ViewRoute("announcements/getAll", AuthorizationLevel.Student, AuthorizationLevel.Student)]
        public Response GetAnnouncements(Request<AnnouncementsGetAll> request)
        {
            var response = new AnnouncementsGetAllR();
            var DTO = request.Data;

            try
            {
                // Only announcements for the session's default publisher are requested.
                response.Announcements = Presenter.GetAllAnnouncements(AuthorizedSession.DefaultPublisher);
            }
            catch (Exception e)
            {
                Log.Error("Could not fetch announcements.", e);
                return request.ErrorResponse(e);
            }

            return request.Response(response);
        }

        [ViewRoute("announcements/getComments", AuthorizationLevel.Student, AuthorizationLevel.Student)]
        public Response GetComments(Request<GetComments> request)
        {
            var response = new GetCommentsR();
            var DTO = request.Data;

            try
            {
                response.Comments = Presenter.GetComments(DTO.AnnouncementId);
            }
            catch (Exception e)
            {
                Log.Error("Could not fetch comments.", e);
                return request.ErrorResponse(e);
            }

            return request.Response(response);
        }

        [ViewRoute("announcements/saveComment", AuthorizationLevel.Student, AuthorizationLevel.Student)]
        public Response SaveComment(Request<SaveComment> request)
        {
            var response = new SaveCommentR();
            var DTO = request.Data;

            try
            {
                // SaveLock is static, so two handlers saving at once wait on each other. Reads
                // such as GetComments and GetAllAnnouncements do not take the lock.
                lock (AnnouncementPresenter.SaveLock)
                    Presenter.SaveComment(DTO.Comment, DTO.AnnouncementId);
            }
            catch (Exception e)
            {
                Log.Error("Could not save comments.", e);
                return request.ErrorResponse(e);
            }

            return request.Response(response);
        }

        [ViewRoute("announcement/submitRating", AuthorizationLevel.Student, AuthorizationLevel.Student)]
        public Response SubmitRating(Request<SubmitRating> request)
        {
            var response = new SubmitRatingR();
            var DTO = request.Data;

            try
            {
                // The parse result is not checked. For text that is not a GUID, announcementGuid
                // stays Guid.Empty and is passed to the presenter as is.
                Guid.TryParse(DTO.AnnouncementRef, out var announcementGuid);
                bool succeeded;
                lock (AnnouncementPresenter.SaveLock)
                    succeeded = Presenter.SubmitRating(DTO.Rating, announcementGuid, AuthorizedSession.User.UserUID, AuthorizedSession.DefaultPublisher);
                // A false result from the presenter is reported to the caller as AlreadyRated
                // true.
                response.AlreadyRated = !succeeded;
            }
            catch (Exception e)
            {
                Log.Error("Could not submit rating.", e);
                return request.ErrorResponse(e);
            }

            return request.Response(response);
        }

        [ViewRoute("announcements/markAnnouncementAsRead", AuthorizationLevel.Student, AuthorizationLevel.Student)]
        public Response MarkAnnouncementAsRead(Request<MarkAnnouncementAsRead> request)
        {
            var response = new MarkAnnouncementAsReadR();
            var DTO = request.Data;

            try
            {
                // The announcement ref is passed on as a raw string, with no GUID check in this
                // method.
                lock (AnnouncementPresenter.SaveLock)
                    Presenter.MarkAnnouncementAsRead(DTO.AnnouncementRef);
            }
            catch (Exception e)
            {
                Log.Error("Could not mark the announcement as read.", e);
                return request.ErrorResponse(e);
            }

            return request.Response(response);
        }

        [ViewRoute("announcement/getAttachments", AuthorizationLevel.Student, AuthorizationLevel.Student)]
        public Response GetAttachments(Request<GetAnnouncementAttachments> request)
        {
            var response = new GetAnnouncementAttachmentsR();
            var DTO = request.Data;

            try
            {
                // Invalid GUID text throws inside the try block, so it is logged and answered with
                // an error response just like a presenter failure.
                if (!Guid.TryParse(DTO.AnnouncementRef, out var announcementGuid))
                {
                    throw new Exception("Provided GUID was not a valid GUID");

                }

                response.Attachments = Presenter.GetAttachments(announcementGuid);
            }
            catch (Exception e)
            {
                Log.Error("Could not fetch attachments.", e);
                return request.ErrorResponse(e);
            }

            return request.Response(response);
        }

        [ViewRoute("announcements/downloadAttachmentNative", AuthorizationLevel.Student, AuthorizationLevel.Student)]
        public Response DownloadAttachmentNative(Request<AnnouncementsDownloadAttachmentNative> request)
        {
            var response = new AnnouncementsDownloadAttachmentNativeR();
            var DTO = request.Data;

            try
            {
                if (!Guid.TryParse(DTO.AnnouncementAttachmentRef, out var announcementRef))
                {
                    throw new Exception("Provided GUID was not a valid GUID");
                }

                IAnnouncementAttachment attachment = Presenter.GetAttachment(announcementRef);
                // If the platform gives no native handler, nothing is opened and an ordinary empty
                // response is returned.
                INativeMediaHandler nativeHandler = App.PlatformFactory.CreateNativeMediaHandler();
                // This presenter is built with null and is used only to format the attachment data
                // for OpenDoc.
                ResourcePresenter presenter = new ResourcePresenter(null);
                
                if (nativeHandler != null)
                {
                    // An unrecognized extension throws before anything is opened, and the catch
                    // below turns it into an error response.
                    var type = ExtensionToResource(attachment.AttachmentExtension);

                    if (type == ResourceType.Unknown)
                    {
                        throw new Exception("Unknown Exception for this attachment.");
                    }

                    // OpenDoc gets the formatted resource first. Only when it returns false does
                    // the code fall back to OpenDocOffline with the raw attachment data.
                    if (!nativeHandler.OpenDoc(presenter.FormatResource(type, attachment.AttachmentData, attachment.Name),
                            attachment.Name, type, false))
                    {
                        nativeHandler.OpenDocOffline(attachment.AttachmentData, type, attachment.Name);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("Could not fetch user form submissions.", e);
                return request.ErrorResponse(e);
            }

            return request.Response(response);
        }

        /// <summary>
        /// Determines the resourceType by compairing it to
        /// the files extension.
        /// </summary>
        /// <param name="attachmentAttachmentExtension">ref fileExtension</param>
        /// <returns>ResourceType Enum Value</returns>
        private ResourceType ExtensionToResource(string attachmentAttachmentExtension)
        {
            // Lower-casing makes the match case-insensitive, but the leading dot is still
            // required. For example ".JPEG" becomes ".jpeg" and maps to JPG, while "jpg" with no
            // dot maps to Unknown.
            switch (attachmentAttachmentExtension.ToLower())
            {
                case ".mp4":
                    return ResourceType.MP4;
                case ".gif":
                    return ResourceType.GIF;
                case ".jpeg":
                case ".jpg":
                    return ResourceType.JPG;
                case ".png":
                    return ResourceType.PNG;
                case ".mp3":
                    return ResourceType.MP3;
                case ".pdf":
                    return ResourceType.PDF;
                case ".htm":
                case ".html":
                    return ResourceType.HTML;
                case ".svg":
                    return ResourceType.SVG;
                case ".txt":
                    return ResourceType.TXT;
                default:
                    return ResourceType.Unknown;
            }
        }

        #endregion Actions
    }
}
