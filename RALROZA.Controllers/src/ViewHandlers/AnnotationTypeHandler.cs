/*
 * Handles the routes that update, create, delete and list annotation types for the book this
 * handler is bound to. Initialize builds a presenter and loads it with the base handler's Book,
 * and every action goes through that presenter, so Initialize has to run before any route is
 * served. Update and Create check the name and colour before changing anything. Update, Delete and
 * GetById look the type up by Id and return an error response when no match comes back. GetAll
 * refreshes the presenter's dictionary before reading its values.
 */
using RALROZA.Controllers.DTO;
using RALROZA.Controllers.Requests;
using RALROZA.Controllers.Routing;
using static RALROZA.Interfaces.Service;
using RALROZA.Model.Interfaces.UserContent;
using RALROZA.Presenters.Default;
using RALROZA.Utility.Enums;

using System.Text.RegularExpressions;

namespace RALROZA.Controllers.ViewHandlers
{
    public class AnnotationTypeHandler : BookRouteHandler
    {

        #region Presenters

        /// <summary>
        /// Set in Initialize and null until then; each action calls through it without a null
        /// check.
        /// </summary>
        private AnnotationTypePresenter Presenter;

        #endregion Presenters

        #region Initialize

        public override void Initialize(RALROZA.Controllers.Interfaces.IRequest request)
        {
            // Base initialization runs first, then the new presenter is given the Book that the
            // base handler exposes.
            base.Initialize(request);
            Presenter = new();
            Presenter.LoadBook(Book);
        }

        #endregion Initialize

        #region Routed Actions

        [ViewRoute("annotationTypes/update", AuthorizationLevel.Student, AuthorizationLevel.Student)]
        public Response Update(Request<AnnotationTypeUpdate> request)
        {

            var response = new AnnotationTypeUpdateR();
            AnnotationTypeUpdate DTO = request.Data;

            #region Input Validation

            // A name or colour that is null, empty or only whitespace is rejected here, before the
            // presenter is touched, so nothing is changed.
            if (string.IsNullOrWhiteSpace(DTO.Name)
                || string.IsNullOrWhiteSpace(DTO.Colour))
            {
                var ex = new Exception("The annotation type item could not be fetched. The ID may be invalid!");
                Log.Error(ex);
                return request.ErrorResponse(ex);
            }

            // The anchors mean the whole string must be a hash followed by exactly six or three
            // hex digits. For example "#1a2B3c" and "#fff" pass, while "#ffff", "fff" and "#ggg"
            // fail.
            Regex sfRegex = new Regex("^#([A-Fa-f0-9]{6}|[A-Fa-f0-9]{3})$", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
            if (!sfRegex.Match(DTO.Colour).Success)
            {
                var ex = new Exception("The annotation type item could not be fetched. The ID may be invalid!");
                Log.Error(ex);
                return request.ErrorResponse(ex);
            }

            #endregion Input Validation

            // The result is compared with default, which is null for this interface type, so a
            // missing Id is detected rather than dereferenced.
            IAnnotationType annotationType = Presenter.GetAnnotationType(DTO.Id);

            if (annotationType == default)
            {
                var ex = new Exception("The annotation type item could not be fetched. The ID may be invalid!");
                Log.Error(ex);
                return request.ErrorResponse(ex);
            }

            // The fetched object is edited in place, passed to UpdateAnnotationType, and that same
            // object is returned in the response.
            annotationType.Color = DTO.Colour;
            annotationType.Value = DTO.Name;

            Presenter.UpdateAnnotationType(annotationType);
            response.AnnotationType = annotationType;

            return request.Response(response);
        }

        [ViewRoute("annotationTypes/create", AuthorizationLevel.Student, AuthorizationLevel.Student)]
        public Response Create(Request<AnnotationTypeCreate> request)
        {

            var response = new AnnotationTypeCreateR();
            AnnotationTypeCreate DTO = request.Data;

            #region Input Validation

            if (string.IsNullOrWhiteSpace(DTO.Name)
                || string.IsNullOrWhiteSpace(DTO.Colour))
            {
                var ex = new Exception("The annotation type item could not be fetched. The ID may be invalid!");
                Log.Error(ex);
                return request.ErrorResponse(ex);
            }

            Regex sfRegex = new Regex("^#([A-Fa-f0-9]{6}|[A-Fa-f0-9]{3})$", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
            if (!sfRegex.Match(DTO.Colour).Success)
            {
                var ex = new Exception("The annotation type item could not be fetched. The ID may be invalid!");
                Log.Error(ex);
                return request.ErrorResponse(ex);
            }

            #endregion Input Validation

            // The object the presenter builds from the validated name and colour is returned to
            // the caller unchanged.
            response.AnnotationType = Presenter.AddAnnotationType(DTO.Name, DTO.Colour, true);

            return request.Response(response);
        }

        [ViewRoute("annotationTypes/delete", AuthorizationLevel.Student, AuthorizationLevel.Student)]
        public Response Delete(Request<AnnotationTypeDelete> request)
        {
            var response = new AnnotationTypeDeleteR();
            AnnotationTypeDelete DTO = request.Data;

            // Delete does no name or colour checks, because only the Id lookup decides whether
            // anything is removed.
            IAnnotationType annotationType = Presenter.GetAnnotationType(DTO.Id);

            if (annotationType == default)
            {
                var ex = new Exception("The annotation type item could not be fetched. The ID may be invalid!");
                Log.Error(ex);
                return request.ErrorResponse(ex);
            }

            Presenter.DeleteAnnotationType(annotationType);

            // Success is set only if DeleteAnnotationType returns. There is no try block here, so
            // an exception from it leaves this method.
            response.Success = true;

            return request.Response(response);
        }

        [ViewRoute("annotationTypes/getAll", AuthorizationLevel.Guest, AuthorizationLevel.Guest)]
        public Response GetAll(Request<AnnotationTypeGetAll> request)
        {
            var response = new AnnotationTypeGetAllR();
            _ = request.Data;

            // The refresh comes first so that the list is built from the dictionary as it is now,
            // not as it was when the book was loaded.
            Presenter.RefreshMarksTypeDictionary();
            response.AnnotationTypes = Presenter.AnnotationTypeDictionary.Values.ToList();

            return request.Response(response);
        }

        [ViewRoute("annotationTypes/getById", AuthorizationLevel.Student, AuthorizationLevel.Student)]
        public Response GetById(Request<AnnotationTypeGetById> request)
        {

            var response = new AnnotationTypeGetByIdR();

            // Unlike the other actions, this lookup is wrapped in a try block. Any exception from
            // reading the data or from the presenter becomes the same error response, and the
            // caught exception itself is not logged.
            try
            {
                var DTO = request.Data;
                IAnnotationType annotationType = Presenter.GetAnnotationType(DTO.Id);

                if (annotationType == default)
                {
                    var ex = new Exception("The annotation type item could not be fetched. The ID may be invalid!");
                    Log.Error(ex);
                    return request.ErrorResponse(ex);
                }

                response.AnnotationType = annotationType;
            }
            catch (Exception)
            {
                var ex = new Exception("The annotation type item could not be fetched. The ID may be invalid!");
                Log.Error(ex);
                return request.ErrorResponse(ex);
            }

            return request.Response(response);
        }

        #endregion Routed Actions
    }
}
