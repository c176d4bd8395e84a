/*
 * Serves the reading-history routes for an open book: paging through history, listing recent
 * entries and recording new entries such as app closures, navigations, searches and resources.
 * Initialize builds one ActionPresenter from the handler's Book, a sync manager and the user's
 * configuration, and every route goes through it. Each create route first checks its input against
 * the book's metadata. When the check fails it logs the error and answers with an error response;
 * otherwise it returns what the presenter added.
 */
using System;
using RALROZA.Model.Interfaces;
using System.Collections.Generic;
using System.Linq;
using RALROZA.Controllers.Requests;
using RALROZA.Presenters.Default;
using RALROZA.Controllers.Routing;
using RALROZA.Utility.Enums;
using static RALROZA.Interfaces.Service;
using RALROZA.Controllers.DTO;
using RALROZA.Common;
using RALROZA.Communication;
using RALROZA.Interfaces.Views;
using Newtonsoft.Json.Linq;
using RALROZA.Model.Interfaces.Configuration;
using RALROZA.Model.Interfaces.UserContent;
using RALROZA.Controllers.DTO.Action;

namespace RALROZA.Controllers.ViewHandlers
{
	public class ActionHandler : BookRouteHandler
	{
		private ActionPresenter Presenter;
		private ISyncManager sync;

		/// <summary>
		/// Initializes this instance, setting Book before Action processing.
		/// </summary>
		public override void Initialize(Interfaces.IRequest request)
		{
			base.Initialize(request);

			// The presenter needs the Book that base.Initialize sets, so these steps must follow
			// that call. Guid.Parse throws if the session UID is not a valid GUID, so Initialize
			// fails for such a session.
			this.sync = App.CommonFactory.CreateSyncManager(ReaderApplication.Current.Platform == Platform.Web, Guid.Parse(AuthorizedSession.User.SessionUID));

			var config = ReaderApplication.Current.CommonFactory.CreateConfiguration(AuthorizedSession.User);
			Presenter = new ActionPresenter(Book, sync, config);
		}

		[ViewRoute("actions/flow", AuthorizationLevel.Lead, AuthorizationLevel.Lead)]
		public Response Flow(Request<DTO.Action.ActionMessage> request)
		{
			// Batches are checked one at a time. A batch that is not Append or Prepend, has a
			// negative target or size, or targets beyond the scope's history count makes the whole
			// request fail, and batches already built are discarded. A target equal to the count
			// is allowed.
			var resultBatch = new List<ObdevexBatch<DTO.ActionItem>>();
			foreach (var batch in request.Data.Batches)
			{
				if (new[] { ObdevexAction.Append, ObdevexAction.Prepend }.Contains(batch.Action) == false ||
					batch.TargetMainId < 0 || batch.BatchSize < 0 || batch.TargetMainId > Presenter.GetCurrentScopeHistoryCount(request.Data.Scope))
				{
					var exception = new Exception("The batch was not in a proper format.");
					Log.Error(exception);
					return request.ErrorResponse(exception);
				}

				switch (batch.Action)
				{
					case ObdevexAction.Append:
						resultBatch.Add(this.InternalAppend(batch, request.Data.Scope));
						break;
					case ObdevexAction.Prepend:
						resultBatch.Add(this.InternalPrepend(batch, request.Data.Scope));
						break;
				}
			}

			// The request's own message is sent back with its batches replaced by the filled ones,
			// in the order they arrived.
			request.Data.Batches = resultBatch;
			return request.Response(request.Data);
		}

		/// <summary>
		/// Fills a Prepend batch with the items before TargetMainId. The Select is deferred and
		/// converts items only when the sequence is enumerated.
		/// </summary>
		private ObdevexBatch<DTO.ActionItem> InternalPrepend(ObdevexBatch batch, HistoryType scope)
		{
			return batch.Feed(this.Presenter.GetPreviousHistoryItems(batch.TargetMainId, batch.BatchSize, scope)
				.Select(X => ConvertActionItem(X, scope)));
		}

		/// <summary>
		/// Append counterpart of InternalPrepend, reading the items after TargetMainId.
		/// </summary>
		private ObdevexBatch<DTO.ActionItem> InternalAppend(ObdevexBatch batch, HistoryType scope)
		{
			return batch.Feed(this.Presenter.GetNextHistoryItems(batch.TargetMainId, batch.BatchSize, scope)
				.Select(X => ConvertActionItem(X, scope)));
		}

		[ViewRoute("actions/getRecent", AuthorizationLevel.Lead, AuthorizationLevel.Lead)]
		public Response GetRecentActions(Request<DTO.ActionItem.ActionGetRecent> request)
		{
			try
			{
				// The client receives a generic message, while the presenter's original exception
				// is what gets logged.
				var result = new DTO.ActionItem.ActionGetRecentR()
				{
					Actions = this.Presenter.GetTopHistoryList(0, 50, true, request.Data.Scope).Select(X => ConvertActionItem(X, request.Data.Scope))
				};
				return request.Response(result);
			}
			catch (Exception ex)
			{
				var exception = new Exception("Could not get history.");
				Log.Error(ex);
				return request.ErrorResponse(exception);
			}
		}

		/// <summary>
		/// The two flags compare the item's Index with the ends of the scope's history. With 5
		/// items, Index 4 sets the first flag and Index 0 sets the second. The count is fetched
		/// again for every item converted.
		/// </summary>
		private DTO.ActionItem ConvertActionItem(IHistoryItemDisplay historyItemDisplay, HistoryType scope)
		{
			return new DTO.ActionItem(historyItemDisplay, historyItemDisplay.Index == this.Presenter.GetCurrentScopeHistoryCount(scope) - 1, historyItemDisplay.Index == 0);
		}

		[ViewRoute("actions/appClosure/create", AuthorizationLevel.Lead, AuthorizationLevel.Lead)]
		public Response AddAppClosure(Request<DTO.ActionItem.ActionAddAppClosure> request)
		{
			// Percentage must lie between 0 and 100 inclusive, and HeadId must be a document of
			// the book.
			if (Book.MetaContent == null
					|| !Book.MetaContent.EveryDoc.Contains(request.Data.HeadId)
					|| request.Data.Percentage > 100
					|| request.Data.Percentage < 0
				)
			{
				var exception = new Exception("The history item was invalid!");
				Log.Error(exception);
				return request.ErrorResponse(exception);
			}

			var lastAppClosurePositionLogItem = Presenter.GetLastAppClosurePosition(50);

			// If the latest closure found by the presenter already points at this head, no
			// duplicate is written and that existing closure is returned instead.
			if (lastAppClosurePositionLogItem.Key == request.Data.HeadId)
			{
				Log.Info("The supplied Head is the same as last closure. User may be inactive. Skipping insert...");
				return request.Response(Presenter.GetLastAppClosure(50));
			}

			var newAppCloseItem = this.Presenter.AddAppClosure(request.Data.HeadId, request.Data.Percentage);
			return request.Response(newAppCloseItem);
		}

		[ViewRoute("actions/externalWebsite/create", AuthorizationLevel.Lead, AuthorizationLevel.Lead)]
		public Response AddExternalWebsite(Request<DTO.ActionItem.ActionAddExternalWebsite> request)
		{
			// Only null is rejected; empty strings pass through to the presenter.
			if (request.Data.ExternalWebsiteUrl == null || request.Data.PageTitle == null)
			{
				var exception = new Exception("The history item was invalid!");
				Log.Error(exception);
				return request.ErrorResponse(exception);
			}

			var exServiceAdd = this.Presenter.AddExternalWebsite(request.Data.ExternalWebsiteUrl, request.Data.PageTitle);
			return request.Response(exServiceAdd);
		}

		[ViewRoute("actions/linkNavigation/create", AuthorizationLevel.Lead, AuthorizationLevel.Lead)]
		public Response AddLinkNavigation(Request<DTO.ActionItem.ActionAddLinkNavigation> request)
		{
			// HeadId must be a document of the book, and Selector is passed on unchecked.
			if (Book.MetaContent == null || !Book.MetaContent.EveryDoc.Contains(request.Data.HeadId))
			{
				var exception = new Exception("The history item was invalid!");
				Log.Error(exception);
				return request.ErrorResponse(exception);
			}

			var newItemService = this.Presenter.AddLinkNavigation(request.Data.HeadId, request.Data.Selector);
			return request.Response(newItemService);
		}

		[ViewRoute("actions/tocNavigation/create", AuthorizationLevel.Lead, AuthorizationLevel.Lead)]
		public Response AddTocNavigation(Request<DTO.ActionItem.ActionAddNavigation> request)
		{
			// Like the next two routes, this checks only that HeadId is a document of the book.
			if (!Book.MetaContent.EveryDoc.Contains(request.Data.HeadId))
			{
				var exception = new Exception("The history item was invalid!");
				Log.Error(exception);
				return request.ErrorResponse(exception);
			}

			var newItemService = this.Presenter.AddNavigation(request.Data.HeadId);
			return request.Response(newItemService);
		}

		[ViewRoute("actions/scrubberNavigation/create", AuthorizationLevel.Lead, AuthorizationLevel.Lead)]
		public Response AddScrubberNavigation(Request<DTO.ActionItem.ActionAddScrubberNavigation> request)
		{
			if (!Book.MetaContent.EveryDoc.Contains(request.Data.HeadId))
			{
				var exception = new Exception("The history item was invalid!");
				Log.Error(exception);
				return request.ErrorResponse(exception);
			}

			var newItemService = this.Presenter.AddScrubLink(request.Data.HeadId);
			return request.Response(newItemService);
		}

		[ViewRoute("actions/searchResultNavigation/create", AuthorizationLevel.Lead, AuthorizationLevel.Lead)]
		public Response AddSearchResultNavigation(Request<DTO.ActionItem.ActionAddSearchResultNavigation> request)
		{
			if (!Book.MetaContent.EveryDoc.Contains(request.Data.HeadId))
			{
				var exception = new Exception("The history item was invalid!");
				Log.Error(exception);
				return request.ErrorResponse(exception);
			}

			var newItemService = this.Presenter.AddSearchResultNavigation(request.Data.HeadId);
			return request.Response(newItemService);
		}

		[ViewRoute("actions/searchPerformed/create", AuthorizationLevel.Lead, AuthorizationLevel.Lead)]
		public Response AddSearchPerformed(Request<DTO.ActionItem.ActionAddSearchPerformed> request)
		{
			try
			{
				// A non-blank Filter must be a JSON array of integers that are all document ids of
				// the book. For example, "[3, 7]" passes only if both 3 and 7 exist. Text that is
				// not such an array throws in JArray.Parse or in the int cast, and ends in the
				// same error response.
				if (!string.IsNullOrWhiteSpace(request.Data.Filter) &&
					!JArray.Parse(request.Data.Filter).Select(x => (int)x).ToArray().All(x => Book.MetaContent.EveryDoc.Contains(x)))
				{
					var exception = new Exception("The history item was invalid!");
					Log.Error(exception);
					return request.ErrorResponse(exception);
				}
			}
			catch (Exception ex)
			{
				var exception = new Exception("The history item was invalid!");
				Log.Error(exception);
				return request.ErrorResponse(exception);
			}

			// A whitespace-only Filter skips the check above and still passes here, since only
			// null is rejected.
			if (request.Data.Query == null || request.Data.Filter == null)
			{
				var exception = new Exception("The history item was invalid!");
				Log.Error(exception);
				return request.ErrorResponse(exception);
			}

			var newItemService = this.Presenter.AddSearchPerformed(request.Data.Query, false, request.Data.Query, request.Data.Filter);
			return request.Response(newItemService);
		}

		[ViewRoute("actions/resource/create", AuthorizationLevel.Lead, AuthorizationLevel.Lead)]
		public Response AddResource(Request<DTO.ActionItem.ActionAddResource> request)
		{
			try
			{
				// A resource id that GetResource cannot find yields the same error whether the
				// call returns null or throws.
				if (Book.MetaContent.GetResource(request.Data.ResourceId) == null)
				{
					var exception = new Exception("The history item was invalid!");
					Log.Error(exception);
					return request.ErrorResponse(exception);
				}
			}
			catch (Exception ex)
			{
				var exception = new Exception("The history item was invalid!");
				Log.Error(exception);
				return request.ErrorResponse(exception);
			}

			var newItemService = this.Presenter.AddResource(request.Data.ResourceId, request.Data.Outspots);
			return request.Response(newItemService);
		}

		[ViewRoute("actions/resource/delete", AuthorizationLevel.Lead, AuthorizationLevel.Lead)]
		public Response DeleteResources(Request<ActionDelete> request)
		{
			// No check is made on VersionId, and the response carries an empty Response object.
			ActionDelete data = request.Data;
			Presenter.DeleteResources(data.VersionId);
			return request.Response(new Response());
		}
	}
}
