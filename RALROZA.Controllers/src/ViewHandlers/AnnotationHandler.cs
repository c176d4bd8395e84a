/*
 * Serves the annotation routes for an open book: create, update, delete one or many, fetch one and
 * fetch all. Initialize creates an AnnotationPresenter and loads the handler's Book into it after
 * base.Initialize, so every route works on that book's annotations. Routes that take an id look
 * the annotation up first and return a logged error response when it is missing or when the
 * presenter throws. Successful calls fill the matching response object whose type name ends in R.
 */
using RALROZA.Controllers.DTO;
using RALROZA.Controllers.Requests;
using RALROZA.Controllers.Routing;
using RALROZA.Model.Interfaces;
using RALROZA.Model.Interfaces.UserContent;
using RALROZA.Presenters.Default;
using System;
using System.Linq;

namespace RALROZA.Controllers.ViewHandlers
{
	public class AnnotationHandler : BookRouteHandler
	{
		private AnnotationPresenter Presenter;

		public override void Initialize(Interfaces.IRequest request)
		{
			base.Initialize(request);

			Presenter = new AnnotationPresenter();
			Presenter.LoadBook(this.Book);
		}

		[ViewRoute("annotations/update", RALROZA.Utility.Enums.AuthorizationLevel.LeadPlus, RALROZA.Utility.Enums.AuthorizationLevel.LeadPlus)]
		public Response Update(Request<AnnotationUpdate> request)
		{
			AnnotationUpdateR response = new AnnotationUpdateR();
			AnnotationUpdate data = request.Data;

			try
			{
				IAnnotation annotation = Presenter.GetAnnotation(data.Id);

				if (annotation == null)
				{
					var exception = new Exception("The annotation item could not be fetched. The ID may be invalid!");
					RALROZA.Interfaces.Service.Log.Error(exception);
					return request.ErrorResponse(exception);
				}

				// Note and type are written onto the fetched object, which is then passed to
				// UpdateAnnotation and then CompleteAnnotation, in that order, and returned.
				annotation.Note = data.Note;
				annotation.AnnotationTypeId = data.AnnotationTypeId;
				Presenter.UpdateAnnotation(annotation);
				Presenter.CompleteAnnotation(annotation);
				response.Annotation = annotation;
			}
			catch (Exception ex)
			{
				// Unlike the other routes here, the logged exception keeps the original as its
				// inner exception.
				var exception = new Exception("The annotation item could not be updated.", ex);
				RALROZA.Interfaces.Service.Log.Error(exception);
				return request.ErrorResponse(exception);
			}

			return request.Response(response);
		}

		[ViewRoute("annotations/create", RALROZA.Utility.Enums.AuthorizationLevel.LeadPlus, RALROZA.Utility.Enums.AuthorizationLevel.LeadPlus)]
		public Response Create(Request<AnnotationCreate> request)
		{
			AnnotationCreateR response = new AnnotationCreateR();
			AnnotationCreate data = request.Data;

			// The || chain short-circuits, so AllLastDocPositions is indexed only after both doc
			// ids are known to be documents of the book. A word count may equal the document's
			// last position but not exceed it: with a last position of 120, 120 passes and 121
			// fails. Offsets and counts must be zero or more, and the annotation type must exist.
			if (!Book.MetaContent.EveryDoc.Contains(data.FirstDocId) ||
				!Book.MetaContent.EveryDoc.Contains(data.SecondDocId) ||
				data.FirstWordCount < 0 ||
				data.SecondWordCount < 0 ||
				data.FirstOffset < 0 ||
				data.SecondOffset < 0 ||
				data.FirstWordCount < 0 ||
				data.SecondWordCount < 0 ||
				Book.UserContent.GetAnnotationType(data.AnnotationTypeId) == null ||
				Book.MetaContent.AllLastDocPositions[data.FirstDocId] < data.FirstWordCount ||
				Book.MetaContent.AllLastDocPositions[data.SecondDocId] < data.SecondWordCount

				)
			{
				var exception = new Exception("The annotation item was invalid!");
				RALROZA.Interfaces.Service.Log.Error(exception);
				return request.ErrorResponse(exception);
			}

			// A null note is stored as an empty string. The ranges are built from the two
			// endpoints, each given as a document, a word count and an offset.
			IAnnotation annotation = Presenter.AddAnnotation(data.Note ?? string.Empty, data.AnnotationTypeId, Presenter.GenerateAnnotationRanges(
				data.FirstDocId, data.FirstWordCount, data.FirstOffset, data.SecondDocId, data.SecondWordCount, data.SecondOffset));

			Presenter.CompleteAnnotation(annotation);
			response.Annotation = annotation;

			return request.Response(response);
		}

		[ViewRoute("annotations/delete", RALROZA.Utility.Enums.AuthorizationLevel.LeadPlus, RALROZA.Utility.Enums.AuthorizationLevel.LeadPlus)]
		public Response Delete(Request<AnnotationDelete> request)
		{
			AnnotationDeleteR response = new AnnotationDeleteR();
			AnnotationDelete data = request.Data;

			try
			{
				// A null lookup and a presenter exception give the same message, so the client
				// cannot tell them apart.
				IAnnotation annotation = Presenter.GetAnnotation(data.Id);

				if (annotation == null)
				{
					var exception = new Exception("The annotation item could not be fetched. The ID may be invalid!");
					RALROZA.Interfaces.Service.Log.Error(exception);
					return request.ErrorResponse(exception);
				}

				Presenter.DeleteAnnotation(annotation);
			}
			catch (Exception ex)
			{
				var exception = new Exception("The annotation item could not be fetched. The ID may be invalid!");
				RALROZA.Interfaces.Service.Log.Error(exception);
				return request.ErrorResponse(exception);
			}

			return request.Response(response);
		}

		[ViewRoute("annotations/deleteManyAnnotations", RALROZA.Utility.Enums.AuthorizationLevel.LeadPlus, RALROZA.Utility.Enums.AuthorizationLevel.LeadPlus)]
		public Response DeleteManyAnnotations(Request<AnnotationDeleteMany> request)
		{
			AnnotationDeleteManyR response = new AnnotationDeleteManyR();
			AnnotationDeleteMany data = request.Data;

			try
			{
				// Deletion happens one id at a time. An unknown id stops the loop with an error,
				// yet annotations deleted before it stay deleted. An empty list succeeds without
				// deleting anything.
				foreach (int annID in data.AnnotationIDs)
				{
					IAnnotation annotation = Presenter.GetAnnotation(annID);

					if (annotation == null)
					{
						var exception = new Exception("The annotation item could not be fetched. The ID may be invalid!");
						RALROZA.Interfaces.Service.Log.Error(exception);
						return request.ErrorResponse(exception);
					}

					Presenter.DeleteAnnotation(annotation);
				}
			}
			catch (Exception ex)
			{
				var exception = new Exception("The annotation item could not be fetched. The ID may be invalid!");
				RALROZA.Interfaces.Service.Log.Error(exception);
				return request.ErrorResponse(exception);
			}

			return request.Response(response);
		}

		/// <summary>
		/// This route needs only Lead while the others require LeadPlus. It returns every
		/// annotation the presenter holds, with no lookup check.
		/// </summary>
		[ViewRoute("annotations/getAll", RALROZA.Utility.Enums.AuthorizationLevel.Lead, RALROZA.Utility.Enums.AuthorizationLevel.Lead)]
		public Response GetAll(Request<AnnotationGetAll> request)
		{
			AnnotationGetAllR response = new AnnotationGetAllR();
			AnnotationGetAll data = request.Data;

			response.Annotations = Presenter.GetAllAnnotations();

			return request.Response(response);
		}

		[ViewRoute("annotations/getById", RALROZA.Utility.Enums.AuthorizationLevel.LeadPlus, RALROZA.Utility.Enums.AuthorizationLevel.LeadPlus)]
		public Response GetById(Request<AnnotationGetById> request)
		{
			AnnotationGetByIdR response = new AnnotationGetByIdR();
			AnnotationGetById data = request.Data;

			try
			{
				// Follows the same lookup pattern as Delete but only returns the annotation it
				// finds.
				IAnnotation annotation = Presenter.GetAnnotation(data.Id);

				if (annotation == null)
				{
					var exception = new Exception("The annotation item could not be fetched. The ID may be invalid!");
					RALROZA.Interfaces.Service.Log.Error(exception);
					return request.ErrorResponse(exception);
				}

				response.Annotation = annotation;
			}
			catch (Exception ex)
			{
				var exception = new Exception("The annotation item could not be fetched. The ID may be invalid!");
				RALROZA.Interfaces.Service.Log.Error(exception);
				return request.ErrorResponse(exception);
			}

			return request.Response(response);
		}
	}
}
