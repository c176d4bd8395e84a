/*
 * Serves search requests for the book the request names. ExecuteSearch cancels the presenter's
 * running search, adds wildcards to plain queries and runs the search on a background task stored
 * on the book. It returns at once with a socket id, and results, table-of-contents hits and form
 * results arrive later on that socket. The other routes provide suggestions, field lists, query
 * checks, cancellation and paged result headers from the same presenter.
 */
using Interfaces.Views;
using RALROZA.Common;
using RALROZA.Controllers.DTO;
using RALROZA.Controllers.Requests;
using RALROZA.Controllers.Routing;
using RALROZA.Interfaces;
using static RALROZA.Interfaces.Service;
using RALROZA.Model.Interfaces.Content;
using RALROZA.Presenters.Default;
using RALROZA.Presenters.Interfaces;
using RALROZA.Utility.Enums;
using System;
using System.Threading;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;

namespace RALROZA.Controllers.ViewHandlers {
	public class SearchHandler : BookRouteHandler {
		private SearchPresenter Presenter;
		public override void Initialize(RALROZA.Controllers.Interfaces.IRequest request) {
			base.Initialize(request);
			// Book is null when the request has no bookId. GetFirstResults handles that case,
			// while Flow reads Book's result counts directly.
			Presenter = new SearchPresenter(Book);
		}

		[ViewRoute("search/executeSearch")]
		public Response ExecuteSearch(Request<SearchExecuteSearch> request) {
			var response = new SearchExecuteSearchR();
			var data = request.Data;
			var socket = AuthorizedSession.CreateSocket("SearchCompleted", 100);
			var tokSrc = new CancellationTokenSource();
			var token = tokSrc.Token;
			Presenter.CancelSearch();
			data.Query = InjectWildCards(data.Query);
			// The task and its token source are stored on the book as ActiveSearch; the token is
			// also passed to StartNew and to every engine call.
			Book.ActiveSearch = new Tuple<Task, CancellationTokenSource>(Task.Factory.StartNew(() => {
				try {
					var socketResponse = new SearchExecuteSocketResponse();
					// By default the plain and community forms are joined, so "law*" becomes "law*
					// | [CMT:0:law*]". Without IncludeCommunity, or when the query already has
					// brackets, the plain query is used.
					string queryToUse = data.Query+ " | [CMT:0:"+ data.Query + "]";
					try {
						if(!data.IncludeCommunity || data.Query.Contains("[")) {
							queryToUse = data.Query;
						}
						socketResponse.Results = Presenter.EngineDoSearch(data.Filter ?? new List<int>(), queryToUse, token);
						
					} catch(ArgumentException ae) {
						// On this format error, the community-only form is tried first and then
						// the plain query; any other ArgumentException propagates to the outer
						// handler.
						if(ae.Message.Contains("The search was not of a valid type or format.")) {
							try {
								queryToUse = "[CMT:0:" + data.Query + "]";
								socketResponse.Results = Presenter.EngineDoSearch(data.Filter ?? new List<int>(), queryToUse, token);
							}catch(ArgumentException ae2) {
								if(ae2.Message.Contains("The search was not of a valid type or format.")) {
									queryToUse = data.Query;
									socketResponse.Results = Presenter.EngineDoSearch(data.Filter ?? new List<int>(), queryToUse, token);
								} else {
									throw;
								}
							}
						} else {
							throw;
						}
					}
					socketResponse.TocResults = Presenter.GetTocHitResults();
					socketResponse.UserFormSubmissionResults = Presenter.GetUserFormResults();
					// Checked after all the work, so a search cancelled midway sends nothing; the
					// cancellation is logged below instead.
					if(token.IsCancellationRequested) {
						throw new TaskCanceledException();
					}
					socket.GetProgress().Report(socketResponse);
				} catch(Exception t) {
					// Cancellations are only logged; any other failure sends an error status over
					// the socket before logging.
					if(t is TaskCanceledException || t is OperationCanceledException) {
						Log.InfoFormat("The search was cancelled for query {0}.",data.Query);
					} else {
						socket.SendError("Search failed!",Status.Failure);
						Log.Error("Failed to complete search. May have been cancelled improperly.", t);
					}
				} finally {
					// The socket is closed whether the search succeeded, failed or was cancelled.
					socket.Disconnect();
				}
			}, token), tokSrc);
			// Returned before the search ends, so the client can match the later socket message to
			// this request.
			response.SearchId = socket.SocketId;

			return request.Response(response);
		}

		/// <summary>
		/// Queries containing brackets, quotes, asterisks, underscores or parentheses are returned
		/// unchanged. Otherwise a star is added after each letter or digit that is followed by a
		/// non-word character or whitespace, and at the end of the trimmed text: "tax law" becomes
		/// "tax* law*".
		/// </summary>
		private string InjectWildCards(string dataQuery) {
			if(dataQuery.Contains("[") || dataQuery.Contains("\"") || dataQuery.Contains("]") || dataQuery.Contains("*") || dataQuery.Contains("_") || dataQuery.Contains("(") || dataQuery.Contains(")")) {
				return dataQuery;
			}

			Regex rgx = new Regex(@"([a-zA-Z0-9])(\W|\s+)|($)");
			return rgx.Replace(dataQuery.Trim(), "$1*$2").Replace("* * ","* ");
		}

		[ViewRoute("search/getSuggestions")]
		public RALROZA.Controllers.Requests.Response GetSuggestions(Request<SearchGetSuggestions> request) {
			var response = new SearchGetSuggestionsR();
			var data = request.Data;
			try {
				response.Suggestions =
					Presenter.GetSuggestions(data.Query);
				// data.Query is changed in place. Without IncludeCommunity, or when brackets are
				// already present, the second lookup repeats the same query and Union drops the
				// duplicate entries.
				if(data.IncludeCommunity && !data.Query.Contains("[")) {
					data.Query = "[CMT:0:"+data.Query;
				}
				response.Suggestions = response.Suggestions.Union(Presenter.GetSuggestions(data.Query));
				response.CommunicationIndex = data.CommunicationIndex;
			} catch(Exception t) {
				Log.Error("Failed to get suggestions.", t);
				return request.ErrorResponse(t);
			}

			return request.Response(response);
		}
		[ViewRoute("search/getFields")]
		public Response GetFields(Request<SearchGetFields> request) {
			var response = new SearchGetFieldsR();
			var data = request.Data;
			response.Fields = Presenter.GetFormattedFields();
			response.Forms = Presenter.GetFormattedForms();
			return request.Response(response);
		}
		[ViewRoute("search/cancel")]
		public Response CancelSearch(Request<SearchCancel> request) {
			var response = new SearchCancelR();
			Presenter.CancelSearch();
			return request.Response(response);
		}
		[ViewRoute("search/queryCheck")]
		public Response QueryCheck(Request<SearchQueryCheck> request) {
			var response = new SearchQueryCheckR();
			try {
				var data = request.Data;
				if(data.IncludeCommunity && !data.Query.Contains("[")) {
					// The query is valid when either the community-wrapped form or the plain query
					// passes.
					response.IsValid = Presenter.CheckQuery("[CMT:0:" + data.Query + "]") || Presenter.CheckQuery(data.Query);
				} else {
					response.IsValid = Presenter.CheckQuery(data.Query);
				}
			} catch(Exception e) {
				// The client gets a generic message, while the real exception is only logged.
				Exception artificalException = new Exception("The query could not be validated.");
				Log.Error(e);
				return request.ErrorResponse(artificalException);
			}

			return request.Response(response);
		}
		[ViewRoute("search/getFirstResults")]
		public Response GetFirstResults(Request<SearchGetFirstResults> request) {
			var response = new SearchGetFirstResultsR();
			var data = request.Data;
			// With no book, an empty list is returned; otherwise up to 20 headers are requested
			// after target index -1.
			response.Results = Book == null ? new List<ISearchHeader>() :
				Presenter.GetNextSearchHeaders(-1, 20, data.SearchSorting);
			return request.Response(response);
		}

		[ViewRoute("search/flow")]
		public Response Flow(Request<ResultsObdevexMessage> request) {
			List<ObdevexBatch<ISearchHeader>> returnBatches = new List<ObdevexBatch<ISearchHeader>>();
			foreach(var batch in request.Data.Batches) {
				// Any malformed batch rejects the whole request. The action must be one of the
				// three load kinds, the target and size must be non-negative, and the target must
				// not exceed ranked plus form results. For example, with 15 ranked and 5 form
				// results, a target of 20 passes but 21 fails.
				if(!new ObdevexAction[] { ObdevexAction.InitialLoad, ObdevexAction.PrependHeads, ObdevexAction.AppendHeads }.Contains(batch.Action) || batch.TargetMainId < 0 || batch.BatchSize < 0 || (Book.SearchResultsManager.rankedResults.Count + Book.SearchResultsManager.userFormResults.Count) < batch.TargetMainId) {
						var ex = new Exception(
						"The batch was not in a proper format.");
					Log.Error(ex);
					return request.ErrorResponse(ex);
				}
				switch(batch.Action) {
					case ObdevexAction.InitialLoad:
					case ObdevexAction.AppendHeads:
						//User is scrolling down
						returnBatches.Add(InternalAppend(batch, request.Data.SearchSorting));
						break;
					case ObdevexAction.PrependHeads:
						//User is scrolling up
						returnBatches.Add(InternalPrepend(batch, request.Data.SearchSorting));
						break;
				}
			}
			// The filled batches replace the incoming ones, and the same message goes back to the
			// client.
			request.Data.Batches = returnBatches;
			return request.Response(request.Data);
		}

		private ObdevexBatch<ISearchHeader> InternalPrepend(ObdevexBatch batch, SearchSorting sort) {
			// Headers before the target are reversed before they feed the batch, while appends
			// keep the order GetNextSearchHeaders returns.
			return batch.Feed(
					Presenter.GetPreviousSearchHeaders(
						batch.TargetMainId, batch.BatchSize, sort).Reverse());
		}
		private ObdevexBatch<ISearchHeader> InternalAppend(ObdevexBatch batch, SearchSorting sort) {
			return batch.Feed(
					Presenter.GetNextSearchHeaders(
						batch.TargetMainId, batch.BatchSize, sort));
		}
	}
}
