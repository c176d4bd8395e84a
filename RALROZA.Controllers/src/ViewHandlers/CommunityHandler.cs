/*
 * Serves the community routes of an open book: user form submissions, their attachments, form
 * availability and global notes. Initialize loads a CommunityPresenter for the current Book with a
 * per-user configuration and sync manager, and every route then calls that presenter. Routes share
 * one shape: build an empty response DTO, validate and call the presenter inside a try block, and
 * turn any exception into a logged error response. Checks on attachment counts and sizes, GUID
 * strings and document positions happen here before the presenter is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROZA.Common;
using RALROZA.Controllers.DTO.Community;
using RALROZA.Controllers.Requests;
using RALROZA.Controllers.Routing;
using RALROZA.Model;
using RALROZA.Presenters.Default;
using RALROZA.Utility.Enums;

namespace RALROZA.Controllers.ViewHandlers
{
    public class CommunityHandler : BookRouteHandler
    {
        /// <summary>
        /// Loaded with the book in Initialize; all routes below read from it.
        /// </summary>
        private CommunityPresenter Presenter;

        public override void Initialize(Interfaces.IRequest request)
        {
            // Runs before the session user and Book are read below.
            base.Initialize(request);
            var configuration = ReaderApplication.Current.CommonFactory.CreateConfiguration(AuthorizedSession.User);
            var sync = App.CommonFactory.CreateSyncManager(ReaderApplication.Current.Platform == Platform.iOS, Guid.Parse(((IUserData)AuthorizedSession.User).SessionUID));

            Presenter = new CommunityPresenter();
            // LoadBook receives the configuration, sync manager and current Book together; the
            // routes rely on it having been called.
            Presenter.LoadBook(configuration, sync, Book);
        }

        /// <summary>
        ///     This route will create a UserFormSubmission for either a tip or feedback.
        /// </summary>
        [ViewRoute("userFormSubmissions/create", AuthorizationLevel.FullUser, AuthorizationLevel.FullUser)]
        public Response CreateUserFormSubmission(Request<UserFormSubmissionsCreate> request)
        {
            UserFormSubmissionsCreateR data = new UserFormSubmissionsCreateR();
            UserFormSubmissionsCreate d = request.Data;
            try
            {
            // Dates and state are stamped on the submission here, so values sent by the client are
            // overwritten; the breadcrumb is the title path of the submitted document, built from
            // the book's meta content.
            d.UserForm.Submission.CreationDate = DateTime.UtcNow;
            d.UserForm.Submission.LastModificationDate  = DateTime.UtcNow;
            d.UserForm.Submission.SubmissionState  = (short)SubmissionState.Received;
            d.UserForm.Submission.BreadCrumb = Book.MetaContent.GetTitlePath("", d.DocumentId, "/", 50, "...", true);
                if (AuthorizedSession.User.IsAnonymous)
                {
                    throw new ArgumentException("Anonymous users cannot create submissions");
                }
                // Six or more attachments are rejected, five pass; a null list skips both
                // attachment checks.
                if (d.UserForm.Attachments != null && d.UserForm.Attachments.Count() > 5)
                {
                    throw new ArgumentException("Over 5 attachments is not allowed.");
                }
                // The limit is the total over all attachments, 1024*1024*2 = 2,097,152 bytes:
                // three 1 MB files sum to 3,145,728 and are rejected, while two 1 MB files equal
                // the limit and pass.
                if (d.UserForm.Attachments != null && d.UserForm.Attachments.Aggregate(0, (a, b) => a + b.AttachmentData.Length) > 1024 * 1024 * 2)
                {
                    throw new ArgumentException("The maxiumum of 2MB allowed for all attachments was exceeded.");
                }
                // Reached only after all three checks pass; any ArgumentException above goes to
                // the catch and comes back as an error response.
                Presenter.UploadSubmission(d.UserForm.Submission, d.UserForm.Attachments, 
                d.UserForm.Definition.TableGuid, d.UserForm.AssociatedTitles);
            }
            catch (Exception ex)
            {
                RALROZA.Interfaces.Service.Log.Error("Could not fetch user form submissions.", ex);
                return request.ErrorResponse(ex);
            }

            return request.Response(data);
        }

        [ViewRoute("userFormSubmissions/getAll", AuthorizationLevel.FullUser, AuthorizationLevel.FullUser)]
        public Response GetUserFormSubmissions(Request<UserFormSubmissionsGetAll> request)
        {
            UserFormSubmissionsGetAllR data = new UserFormSubmissionsGetAllR();
            var d = request.Data;
            try
            {
                // Takes no filter from the request; the presenter alone decides which submissions
                // are returned.
                data.Submissions = Presenter.GetAllSubmissions();
            }
            catch (Exception ex)
            {
                RALROZA.Interfaces.Service.Log.Error("Could not fetch user form submissions.", ex);
                return request.ErrorResponse(ex);
            }

            return request.Response(data);
        }

        [ViewRoute("userFormSubmissions/getUserFormSubmission", AuthorizationLevel.FullUser, AuthorizationLevel.FullUser)]
        public Response GetUserFormSubmission(Request<GetUserFormSubmission> request)
        {
            var data = new GetUserFormSubmissionR();
            var d = request.Data;
            try
            {
                // Looks up one submission by the id sent by the view.
                data.UserForm = Presenter.GetUserFormSubmission(d.UserFormSubmissionId);
            }
            catch (Exception ex)
            {
                RALROZA.Interfaces.Service.Log.Error("Could not fetch user form submissions.", ex);
                return request.ErrorResponse(ex);
            }

            return request.Response(data);
        }

        [ViewRoute("userFormSubmissions/getNextCriticalSubmission", AuthorizationLevel.FullUser, AuthorizationLevel.FullUser)]
        public Response GetNextCriticalUserFormSubmission(Request<GetNextCriticalUserFormSubmission> request)
        {
            var data = new GetNextCriticalUserFormSubmissionR();
            var d = request.Data;
            try
            {
                data.Submission = Presenter.GetNextCriticalUserFormSubmission(d.UserFormSubmissionRef);
            }
            catch (Exception ex)
            {
                RALROZA.Interfaces.Service.Log.Error("Could not fetch the next critical user form submission.", ex);
                return request.ErrorResponse(ex);
            }

            return request.Response(data);
        }

        [ViewRoute("userFormSubmissions/getAttachments", AuthorizationLevel.FullUser, AuthorizationLevel.FullUser)]
        public Response GetAttachments(Request<UserFormSubmissionsGetAttachments> request)
        {
            var data = new UserFormSubmissionsGetAttachmentsR();
            var d = request.Data;
            try
            {
                // The reference arrives as a string; a malformed value is rejected here, because
                // the presenter takes a Guid.
                if (!Guid.TryParse(d.UserFormSubmissionRef, out var submissionRef))
                {
                    throw new System.Exception("Provided GUID was not a valid GUID");
                }

                data.Attachments = Presenter.GetAttachments(submissionRef);
            }
            catch (Exception ex)
            {
                RALROZA.Interfaces.Service.Log.Error("Could not fetch user form submissions.", ex);
                return request.ErrorResponse(ex);
            }

            return request.Response(data);
        }

        [ViewRoute("userFormSubmissions/downloadAttachmentNative", AuthorizationLevel.FullUser, AuthorizationLevel.FullUser)]
        public Response DownloadAttachmentNative(Request<UserFormSubmissionsDownloadAttachmentNative> request)
        {
            var data = new UserFormSubmissionsDownloadAttachmentNativeR();
            var d = request.Data;
            try
            {
                // The Guid parsed here comes from UserFormAttachmentRef and identifies the
                // attachment to fetch.
                if (!Guid.TryParse(d.UserFormAttachmentRef, out var submissionRef))
                {
                    throw new System.Exception("Provided GUID was not a valid GUID");
                }

                var att = Presenter.GetAttachment(submissionRef);
                var native = App.PlatformFactory.CreateNativeMediaHandler();
                var presenter = new ResourcePresenter(Book);
                // With no native media handler nothing is opened, and the route still returns a
                // success response.
                if (native != null)
                {
                    // Unsupported extensions map to Invalid and are turned into an error before
                    // anything is opened.
                    var doctype = ExtensionToResource(att.AttachmentExtension);
                    if (doctype == ResourceType.Invalid)
                    {
                        throw new Exception("Unknown Exception for this attachment.");
                    }
                    // OpenDoc is tried with the resource formatted by ResourcePresenter; if it
                    // returns false, the raw attachment bytes go to OpenDocOffline instead.
                    if (!native.OpenDoc(presenter.FormatResource(doctype, att.AttachmentData, att.Name),att.Name, doctype))
                    {
                        native.OpenDocOffline(att.AttachmentData, doctype, att.Name);
                    }
                }
            }
            catch (Exception ex)
            {
                RALROZA.Interfaces.Service.Log.Error("Could not fetch user form submissions.", ex);
                return request.ErrorResponse(ex);
            }

            return request.Response(data);
        }

        /// <summary>
        /// Maps a file extension, including its leading dot, to a ResourceType, ignoring case:
        /// ".JPEG" lowercases to ".jpeg" and yields Jpg, while "jpg" without the dot yields
        /// Invalid. A null extension throws on ToLower, which the calling route's catch turns into
        /// an error response.
        /// </summary>
        private ResourceType ExtensionToResource(string attachmentAttachmentExtension)
        {
            switch (attachmentAttachmentExtension.ToLower())
            {
                case ".mp4":
                    return ResourceType.Video;
                case ".gif":
                    return ResourceType.Gif;
                case ".jpg":
                case ".jpeg":
                    return ResourceType.Jpg;
                case ".png":
                    return ResourceType.Png;
                case ".mp3":
                    return ResourceType.Mp3;
                case ".pdf":
                    return ResourceType.Pdf;
                case ".htm":
                case ".html":
                    return ResourceType.Html;
                case ".svg":
                    return ResourceType.Svg;
                case ".txt":
                    return ResourceType.Txt;
                
            }

            // Reached for every extension not listed above.
            return ResourceType.Invalid;
        }

        [ViewRoute("userFormSubmissions/getActiveUserFormDefinition", AuthorizationLevel.FullUser, AuthorizationLevel.FullUser)]
        public Response GetActiveUserFormDefinition(Request<UserFormDefinitionGet> request)
        {
            var data = new UserFormDefinitionGetR();
            var d = request.Data;
            try
            {
                var res = Presenter.GetActiveUserFormDefinition(d.FormType);
                // A missing definition is an error here, whereas SetCommunityValues treats the
                // same null as a false flag.
                if (res == null)
                {
                    throw new Exception("Could not find active form definition.");
                }
                // The presenter's result is cast to UserFormDefinition; an incompatible type
                // throws InvalidCastException and ends in the catch.
                data.UserFormDefinition = (UserFormDefinition)res;
            }
            catch (Exception ex)
            {
                RALROZA.Interfaces.Service.Log.Error("Could not fetch user form submissions.", ex);
                return request.ErrorResponse(ex);
            }

            return request.Response(data);
        }

        [ViewRoute("userFormSubmissions/setCommunityValues", AuthorizationLevel.FullUser, AuthorizationLevel.FullUser)]
        public Response SetCommunityValues(Request<DTO.Empty> request)
        {
            var data = new SetCommunityValuesR();
            var d = request.Data;
            try
            {
                // Each flag is true only when an active definition exists for that form type; the
                // three lookups are separate presenter calls.
                data.IsBulletinsAvailable = Presenter.GetActiveUserFormDefinition((int)FormType.PublisherBulletin) != null;
                data.IsFeedbackAvailable = Presenter.GetActiveUserFormDefinition((int)FormType.Feedback) != null;
                data.IsTipsAvailable = Presenter.GetActiveUserFormDefinition((int)FormType.AnnotationTip) != null;
            }
            catch (Exception ex)
            {
                RALROZA.Interfaces.Service.Log.Error("Could not fetch user form submissions.", ex);
                return request.ErrorResponse(ex);
            }

            return request.Response(data);
        }

        [ViewRoute("globalNotes/getGlobalNotes", AuthorizationLevel.FullUser, AuthorizationLevel.FullUser)]
        public Response GetGlobalNotes(Request<GetGlobalNotes> request)
        {
            var data = new GetGlobalNotesR();
            var d = request.Data;
            try
            {
                // The presenter returns notes and ranges separately for the book's version; they
                // are joined below by matching each range's GlobalNoteId to the note's TableId.
                Presenter.GetLocalGlobalNotes(Book.VersionId, out var notes, out var ranges);
                var viewModels = new List<GlobalNoteViewModel>();
                foreach (var note in notes)
                {
                    // Where is deferred, so each note's Ranges is filtered when the response is
                    // enumerated, not here; a note with no matching range gets an empty sequence.
                    viewModels.Add(new GlobalNoteViewModel()
                    {
                        Ranges = ranges.Where(x => x.GlobalNoteId == note.TableId),
                        Note = note
                    });
                }
                data.Notes = viewModels;
            }
            catch (Exception ex)
            {
                RALROZA.Interfaces.Service.Log.Error("Could not fetch Global Notes.", ex);
                return request.ErrorResponse(ex);
            }

            return request.Response(data);
        }
        
        [ViewRoute("globalNotes/putGlobalNote", AuthorizationLevel.FullUser, AuthorizationLevel.FullUser)]
        public Response PutGlobalNote(Request<UpdateGlobalNote> request)
        {
            var data = new UpdateGlobalNoteR();
            var d = request.Data;
            try
            {
                // The || chain short-circuits, so AllLastDocPositions is indexed only after both
                // document ids were found in EveryDoc. Word counts and offsets must be
                // non-negative, and each word count must not exceed its document's last position:
                // a FirstWordCount of 120 in a document whose last position is 100 is rejected.
                if (!Book.MetaContent.EveryDoc.Contains(d.FirstDocId)
                    || !Book.MetaContent.EveryDoc.Contains(d.SecondDocId)
                    || d.FirstWordCount < 0 || d.SecondWordCount < 0
                    || d.FirstOffset < 0 || d.SecondOffset < 0
                    || d.FirstWordCount < 0 || d.SecondWordCount < 0
                    || Book.MetaContent.AllLastDocPositions[d.FirstDocId] < d.FirstWordCount
                    || Book.MetaContent.AllLastDocPositions[d.SecondDocId] < d.SecondWordCount)
                {
                    // Invalid positions are logged and returned directly rather than thrown, so
                    // they never reach the catch below.
                    var err = new Exception("The annotation item was invalid!");
                    RALROZA.Interfaces.Service.Log.Error(err);
                    return request.ErrorResponse(err);
                }

                var note = d.Note;
                // Identity and bookkeeping fields are set here whatever the client sent: New
                // state, current UTC dates, a fresh TableGuid, and -1 for TableId, VersionId and
                // UserId.
                note.State = (short) ItemState.New;
                note.CreationDate = DateTime.UtcNow;
                note.IsVisible = true;
                note.Name = "Global Note";
                note.LastModified = DateTime.UtcNow;
                note.TableGuid = Guid.NewGuid();
                note.TableId = -1;
                note.VersionId = -1;
                note.Type = 0;
                note.UserId = -1;
                // The two (document, word count, offset) triples mark where the note starts and
                // ends; the last argument is passed as -1.
                var ranges = Presenter.GenerateGlobalNoteRanges(d.FirstDocId, d.FirstWordCount, d.FirstOffset,
                    d.SecondDocId, d.SecondWordCount, d.SecondOffset, -1);
                // First throws if no ranges were generated, and the catch returns that as an
                // error; otherwise the breadcrumb comes from the first range's document.
                note.Breadcrumb = Book.MetaContent.GetTitlePath("", ranges.First().DocumentId,
                    "/", 50, "...", true);
                // HandleGlobalNotesForVersion is called only after the note and its ranges have
                // been passed to UpdateGlobalNote.
                Presenter.UpdateGlobalNote(d.Note, ranges);
                Presenter.HandleGlobalNotesForVersion();
            }
            catch (Exception ex)
            {
                RALROZA.Interfaces.Service.Log.Error("Could not update Global Note.", ex);
                return request.ErrorResponse(ex);
            }

            return request.Response(data);
        }
    }
}
