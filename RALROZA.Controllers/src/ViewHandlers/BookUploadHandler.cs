/*
 * Routes user book uploads and deletions from the view layer to a LibraryPresenter. Initialize
 * builds a per-user configuration and sync manager and hands them, with a file manager over the
 * session's library path, to the presenter. Both routes use the presenter and configuration that
 * Initialize set. Each route catches any exception, logs it and returns it as an error response
 * instead of throwing.
 */
using RALROZA.Common;
using RALROZA.Controllers.DTO.UserBookUpload;
using RALROZA.Controllers.Requests;
using RALROZA.Controllers.Routing;
using RALROZA.Model;
using RALROZA.Model.Interfaces;
using RALROZA.Presenters.Default;
using RALROZA.Utility;
using RALROZA.Utility.Enums;
using RALROZA.Controllers.DTO;
using RALROZA.Utility.Exceptions;


namespace RALROZA.Controllers.ViewHandlers
{
    public class BookUploadHandler : Routing.RouteHandler
    {
        /// <summary>
        /// Set by Initialize and shared by both routes below.
        /// </summary>
        LibraryPresenter Presenter;
        Model.Interfaces.Configuration.IConfiguration Configuration;
        Communication.ISyncManager sync;

        public override void Initialize(Interfaces.IRequest request)
        {
            base.Initialize(request);
            Configuration = ReaderApplication.Current.CommonFactory.CreateConfiguration(AuthorizedSession.User);
            // Guid.Parse throws if the session UID is not a GUID string; the boolean tells the
            // factory whether the app runs on iOS.
            sync = App.CommonFactory.CreateSyncManager(ReaderApplication.Current.Platform == Utility.Enums.Platform.iOS, System.Guid.Parse(((RALROZA.Common.IUserData)AuthorizedSession.User).SessionUID));

            Presenter = new LibraryPresenter(
                Configuration,
                sync,
                App.PlatformFactory.CreateFileManager(AuthorizedSession.LibraryPath),
                RALROZA.Interfaces.Service.Log);
        }

        [ViewRoute("userBookUpload/uploadBookRequest")]
        public Requests.Response UploadBookRequest(Requests.Request<UploadBookRequest> request)
        {
            UploadBookRequestR data = new UploadBookRequestR();
            UploadBookRequest d;
            StatusCode code;
            try
            {

                d = request.Data;
                // The presenter reports the outcome through code as well as through exceptions;
                // only the duplicated-title status becomes a BookAlreadyInLibrary error here, and
                // any other status falls through to the empty success response.
                Presenter.UploadUserBook(d.BookName, d.BookBytes, d.FileName, out code);
                if (code == StatusCode.Title_Upload_Failed__Duplicated_Title)
                    return request.ErrorResponse(Utility.Enums.Status.BookAlreadyInLibrary, "");
            }
            catch (System.Exception ex)
            {
                RALROZA.Interfaces.Service.Log.Error("Could not upload user title.", ex);
                return request.ErrorResponse(ex);
            }

            return request.Response(data);
        }

        [ViewRoute("userBookUpload/deleteUserUploadedBook")]
        public Requests.Response DeleteUserUploadedBook(Requests.Request<DeleteUserUploadedBookRequest> request)
        {
            DeleteUserUploadedBookR data = new DeleteUserUploadedBookR();
            try
            {
                DeleteUserUploadedBookRequest d = request.Data;
                // The request carries a version id; the title id to delete is looked up through
                // the configuration's VersionInfo for that version.
                Presenter.DeleteUserUploadedTitle(Configuration.VersionInfo[d.VersionId].TitleId);
            }
            catch (System.Exception ex)
            {
                RALROZA.Interfaces.Service.Log.Error("Could not delete user uploaded title.", ex);
                return request.ErrorResponse(ex);
            }
            return request.Response(data);
        }

    }
}
