/*
 * Wraps a ParseEngine bound to one book to parse queries, run searches and count hits, and turns
 * that book's search results into paged header entries with highlighted excerpts. Before running
 * the engine, the search and hit methods widen the caller's header filter to include descendant
 * headers, or use book.MetaContent.EveryDoc when the filter is empty. Parse writes into the shared
 * engine, so GetSuggestions, CheckQuery and IsValidSearch all depend on the query parsed most
 * recently. Results are read back from the book's SearchResultsManager, which CancelSearch
 * replaces with a newly loaded instance. Field and form descriptions for the search UI are built
 * from the book's JSON resources and from two built-in templates.
 */
namespace RALROZA.Presenters.Default
{
	using global::Interfaces.Views;
	using global::Localization;
	using Newtonsoft.Json.Linq;
	using RALROZA.Common;
	using RALROZA.Interfaces;
	using RALROZA.Model.Interfaces.Community;
	using RALROZA.Model.Interfaces.Content;
	using RALROZA.Model.Interfaces.MetaContent;
	using RALROZA.Presenters.Interfaces;
	using RALROZA.Search.Implementation;
	using RALROZA.Model.sqlitenet.Search;
	using RALROZA.Search.Interfaces;
	using RALROZA.Utility;
	using RALROZA.Utility.Enums;
	using RALROZA.Utility.Interfaces;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;
	using System.Text.RegularExpressions;
	using System.Threading;
	using global::Model;

	/// <summary>
	/// The class for interacting with search engine. Handles parsing and hit collection from views responsible for search.
	/// </summary>
	public class SearchPresenter
	{
		/// <summary>
		/// Upper bound on the suggestions GetSuggestions returns; it is applied after sorting, so
		/// the alphabetically first 200 are kept.
		/// </summary>
		const int MAX_SUGGESTIONS = 200;

		/// <summary>
		/// The book whose MetaContent, Content, UserContent and SearchResultsManager are read by
		/// the query and result methods; CancelSearch also reassigns its ActiveSearch and
		/// SearchResultsManager.
		/// </summary>
		readonly IBookClass book;
		/// <summary>
		/// Used only to fetch a header's full document content when cutting excerpts around content
		/// hit positions.
		/// </summary>
		readonly ContentPresenter contentPresenter;

		/// <summary>
		/// Caps the excerpts per header in GetFormattedExcerpts, both when choosing which hit
		/// positions to keep and when stopping the excerpt loops.
		/// </summary>
		public const int MAX_EXCERPTS = 5;			
		/// <summary>
		/// Number of terms requested around each content hit position when its excerpt window is
		/// built.
		/// </summary>
		public const int SURROUNDING_TERM_COUNT = 15;
		
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="SearchPresenter"/> class. Creates an object capable of interfacing with the search engine. Must not be null.
		/// </summary>
		/// <param name="newBook">The new book.</param>
		public SearchPresenter(IBookClass newBook)
		{
			// The engine starts with an empty query, and each later call to Parse feeds it the
			// query to work on.
			Engine = new ParseEngine(string.Empty, Service.Log, newBook);
			this.book = newBook;	
			contentPresenter = new ContentPresenter(newBook);
		}
		
		#endregion

		#region Properties

		/// <summary>
		/// Gets the Search Engine used by the application in <see cref="ParseEngine"/>format
		/// </summary>
		/// <value>
		/// The Search Engine. <see cref="ParseEngine"/>
		/// </value>
		private ParseEngine Engine
		{
			// Assigned once in the constructor, so one engine and its parse state last as long as
			// this presenter.
			get;
		}
		
		#endregion
		#region Methods

		/// <summary>
		/// Engines the do search.
		/// </summary>
		/// <param name="filter">A filter in the form of a collection of spine ids to filter the headers by. May be null.</param>
		/// <param name="query">String to be searched.</param>
		/// <param name="token">A cancellation token to allow regulation of the task.</param>
		/// <returns></returns>
		public IEnumerable<IExtendedHeader> EngineDoSearch(IEnumerable<int> filter, string query, CancellationToken token)
		{			
			// Copies the filter into a set, which drops duplicates; a null filter becomes an empty
			// set.
			var persistantFilter = new HashSet<int>(filter?.ToList() ?? new List<int>());
			
			// An empty filter means search everything, so it is replaced by every document id in
			// the book's metadata instead of being inflated.
			if (!persistantFilter.Any())
			{
				persistantFilter = new HashSet<int>(book.MetaContent.EveryDoc);
			}
			else
			{
				// A non-empty filter is widened so that choosing a parent header also searches the
				// headers beneath it.
				persistantFilter = InflateFilter(persistantFilter);				
			}
			// Cancellation is checked between stages, so a cancelled search throws
			// OperationCanceledException before the next costly step starts.
			token.ThrowIfCancellationRequested();
			Parse(query);
			token.ThrowIfCancellationRequested();
			// Validity reflects the parse just made; Item1 and Item2 of the engine's result go
			// straight to the results manager, which produces the headers.
			if (IsValidSearch())
			{
				var tokenTuple = Engine.ProcessParseEngine(persistantFilter, token);
				token.ThrowIfCancellationRequested();
				return book.SearchResultsManager.DoSearch(tokenTuple.Item1, tokenTuple.Item2);
			}
			// An invalid query is reported by exception rather than by an empty result, so callers
			// must check it first or catch this.
			throw new ArgumentException("The search was not of a valid type or format.");
		}

		/// <summary>
		/// Engines the get hits.
		/// </summary>
		/// <param name="filter">The filter.</param>
		/// <param name="query">The query.</param>
		/// <param name="token">The token.</param>
		/// <returns></returns>
		public int EngineGetHits(IEnumerable<int> filter, string query, CancellationToken token)
		{
			// Same filter preparation as EngineDoSearch, but the token is only passed on to the
			// engine, with no checks between the steps here.
			var persistantFilter = new HashSet<int>(filter?.ToList() ?? new List<int>());

			if (!persistantFilter.Any())
			{
				persistantFilter = new HashSet<int>(book.MetaContent.EveryDoc);
			}
			else
			{
				persistantFilter = InflateFilter(persistantFilter);
			}
			Parse(query);
			if (IsValidSearch())
			{
				return Engine.GetHitsForQuery(persistantFilter, token);
			}
			throw new ArgumentException("The search was not of a valid type or format.");
		}

		/// <summary>
		/// Fully inflates the filter by adding all subheaders 
		/// to the original collection of headers.
		/// </summary>
		/// <param name="filter">The filter to inflate.</param>
		/// <returns>A collection containing the originally provided filter ids, as well as their child headers if any.</returns>
		public HashSet<int> InflateFilter(HashSet<int> filter)
		{
			// Expands in rounds: each round collects the children of the ids found in the previous
			// round and stops when a round finds nothing outside the accumulated set. Example:
			// {1}, where 1 has child 2 and 2 has child 3, gives {2} in round one, {3} in round two
			// and nothing new in round three, so {1,2,3} is returned.
			try
			{
				// The caller's set is copied and never modified; the filter parameter is only
				// reassigned locally to hold the next round's ids.
				var persistantFilter = new HashSet<int>(filter);
				var fullFilter = new HashSet<int>();
				while (true)
				{
					foreach (int id in filter)
					{
						fullFilter.UnionWith(book.MetaContent.GetChildrenHeadersForParent(id, false).Select(x => x.Id));
					}
					// The loop ends when this round found no id outside the accumulated set, which
					// includes a round where no header had children.
					bool fullInflationCompleted = !fullFilter.Except(persistantFilter).Any();
					if (fullInflationCompleted)
					{
						break;
					}
					persistantFilter.UnionWith(fullFilter);
					// The whole of this round's result becomes the set of parents for the next
					// round.
					filter = new HashSet<int>(fullFilter);
					fullFilter = new HashSet<int>();
				}
				return persistantFilter;
			}
			catch(Exception ex)
			{
				// The failure is logged and rethrown, so callers still see it.
				Service.Log.Error("Filter inflation failed.", ex);
				throw;
			}
		}

		/// <summary>
		/// Converts a filter collection from header ids to spine ids sorts it.
		/// </summary>
		/// <param name="filter">The filter.</param>
		public List<int> ConvertFilterToSpineAndSort(HashSet<int> filter)
		{
			// Header ids without an entry in HeaderToSpine are logged and skipped, so the result
			// can be shorter than the input; two headers that map to the same spine id both add
			// it.
			List<int> spineFilter = new List<int>();
			foreach(int headID in filter)
			{
				try
				{
					spineFilter.Add(book.MetaContent.HeaderToSpine[headID]);
				}
				catch (Exception ex)
				{
					Service.Log.Error($"Spine not found. Header might have been a popup or otherwise not in book structure. ID was {headID}", ex);
				}
			}
			// Spine ids are returned in ascending order.
			spineFilter.Sort();
			return spineFilter;
		}

		/// <summary>
		/// Gets the book's TOC Hits.
		/// </summary>
		public Dictionary<int, IExtendedHeader> GetTocHitResults()
		{
			// Read from the current manager, so after CancelSearch this comes from the new
			// manager.
			return book.SearchResultsManager.TocResults;
		}

		/// <summary>
		/// Gets the book's Custom Search Form results.
		/// </summary>
		public IEnumerable<IUserFormSubmissionViewModel> GetUserFormResults()
		{
			return book.SearchResultsManager.userFormResults;
		}

		/// <summary>
		/// Cancel any currently running search against the current book
		/// </summary>
		public void CancelSearch()
		{
			// Does nothing when no search is active.
			if (book.ActiveSearch != null)
			{
				// Item2 of the active search is cancelled before the reference is dropped, so the
				// running search sees the cancellation.
				book.ActiveSearch.Item2.Cancel();
				book.ActiveSearch = null;
				// The old results are cleared, then a new manager is created and loaded with this
				// book, so later result reads do not see the cancelled search's data.
				book.SearchResultsManager.ClearSearch();
				book.SearchResultsManager = new SearchResultsManager(Service.Log);
				book.SearchResultsManager.LoadBook(book);
			}
		}
		
		/// <summary>
		/// Parses the query and suggests related terms for the engine's current RangeId, taken from
		/// the token before the last one. currentPosition is the last token's index, so at least
		/// two tokens are needed; with three tokens, position is 2 and token 1 is consulted.
		/// </summary>
		public IEnumerable<string> GetSuggestions(string query)
		{
			Parse(query);
			var currentRange = Engine.RangeId;
			var currentPosition = Engine.formattedTokens.Count - 1;
			if (currentPosition > 0 		
			    && Engine.formattedTokens[currentPosition - 1].RelatedTermsForRangeGrouping.ContainsKey(currentRange) 
			    && currentPosition != 0)
			{
				var lastToken = Engine.formattedTokens[currentPosition - 1];
				// A previous token that already parsed as a legal range gives no suggestions.
				if (lastToken.ParseState == ParseResult.ParsedRangeLegal)
				{
					return new string[0];
				}
				if (lastToken.RelatedTermsForRangeGrouping[currentRange].Count == 0)
				{
					return new string[0];
				}				
				// Terms are sorted by value using invariant culture before MAX_SUGGESTIONS are
				// taken, and only their strings are returned.
				return lastToken.RelatedTermsForRangeGrouping[currentRange].OrderBy(x => x.Value, StringComparer.InvariantCulture).Take(MAX_SUGGESTIONS).Select(x => x.Value);
			}
			return new string[0];					
		}

		/// <summary>
		/// Gets a collection of search headers after a certain index.
		/// </summary>
		/// <param name="index">The index to get the headers after.</param>
		/// <param name="count">The amount of search headers to return.</param>
		/// <param name="sort"></param>
		/// <returns>A collection of search headers after the given index.</returns>
		public IEnumerable<ISearchHeader> GetNextSearchHeaders(int index, int count, SearchSorting sort)
		{
			// Pages forward from index.
			return GetSearchHeadersInDirection(index, count, true, sort);
		}

		/// <summary>
		/// Gets a collection of search headers before a certain index.
		/// </summary>
		/// <param name="index">The index to get the headers before.</param>
		/// <param name="count">The amount of search headers to return.</param>
		/// <param name="sort"></param>
		/// <returns>A collection of search headers before the given index.</returns>
		public IEnumerable<ISearchHeader> GetPreviousSearchHeaders(int index, int count, SearchSorting sort)
		{
			// Pages backward from index.
			return GetSearchHeadersInDirection(index, count, false, sort);
		}

		private string GetUserSubmissionTitle(IUserFormSubmission sub)
		{
			// Submission holds JSON text; a missing title key makes the indexer return null, so
			// ToString throws.
			var json = JObject.Parse(sub.Submission);
			return json["title"].ToString(); 
		}

		/// <summary>
		/// Gets a collection of search headers before or after a certain index.
		/// </summary>
		/// <param name="index">The index to get the headers after.</param>
		/// <param name="count">The amount of search headers to return.</param>
		/// <param name="next">Whether to get the headers after the index provided. If false, gets the headers before.</param>
		/// <returns>A collection of search headers before or after the given index.</returns>
		private IEnumerable<ISearchHeader> GetSearchHeadersInDirection(int index, int count, bool next, SearchSorting sort)
		{
			// Positions form one combined list: form results first, then headers.
			List<ISearchHeader> searchHeaderViewModels = new List<ISearchHeader>();
			// index is a position the caller already has, so it is stepped once before reading and
			// the item at index itself is never returned.
			index += next ? 1 : -1;

			// Only results that are UserFormSubmissionViewModel are kept, ordered by FormType
			// descending; these fill the first positions of the combined list.
			var forms = book.SearchResultsManager.userFormResults.ToList().OfType<UserFormSubmissionViewModel>()
																	.OrderByDescending(x => x.Definition.FormType).ToList();
			// Headers come in spine order by default, or in rank order when sorting by hits.
			var headers = book.SearchResultsManager.spinedResults;

			if (sort == SearchSorting.Hits)
			{
				headers = book.SearchResultsManager.rankedResults;
			}
			
			// totalResults becomes the last valid combined index, or 0 when there are no results.
			// Example: 3 forms and 10 headers give 12.
			int totalResults = (forms.Count > 0 ? forms.Count : 0) + (headers.Count > 0 ? headers.Count : 0);
			if (totalResults > 0) totalResults--;

			// The form loop runs only when index lies within the form results' range.
			if (book.SearchResultsManager.userFormResults.Count > 0 && index <= book.SearchResultsManager.userFormResults.Count)
			{
				while (index >= 0 && index < forms.Count && count > 0)
				{
					var sub = forms[index];
					SearchHeaderType type;
					switch (sub.Definition.FormType)
					{
						case (short)FormType.AnnotationTip: type = SearchHeaderType.Tip; break;
						case (short)FormType.PublisherBulletin: type = SearchHeaderType.Publisher; break;
						// Forms of other types are skipped by moving the index without using up
						// count.
						default: index += next ? 1 : -1; continue;
					}

					// A form entry carries the submission's TableId as its id, zero rank and
					// score, the title parsed from the submission, a fixed label for its type and
					// a single empty excerpt.
					searchHeaderViewModels.Add(new SearchHeader(index, Convert.ToInt32(sub.Submission.TableId), 0, 0, 0, GetUserSubmissionTitle(sub.Submission), type == SearchHeaderType.Tip ? "Community Tip" : "Publisher Bulletin", new ContentExcerpt[] { new ContentExcerpt() { Content = "", IsHighlight = false } },
																	0, 0, totalResults, type));
					index += next ? 1 : -1;
					count--;
				}
			}

			// A header's position in the combined list is its header index plus forms.Count. The
			// loop stops at either end of that range or when count runs out. Example: with 3
			// forms, combined index 5 reads headers[2].
			while (index >= forms.Count && index < forms.Count+ headers.Count && count > 0)
			{				
				var header = headers[index - forms.Count >= 0 ? index - forms.Count : index];
				// The total of hit terms for the header; the view is given this total minus the
				// hits shown in excerpts. excerptHits is set by the excerpts argument, which C#
				// evaluates before the subtraction that follows it.
				var totalExcerptHits = book.SearchResultsManager.GetHeaderHitTermCount(header.Id);

				searchHeaderViewModels.Add(new SearchHeader(index,
															header.Id,
															header.Rank,
															book.SearchResultsManager.GetScoreRevelancyFactor(header.Score),

															//HIT COUNTS
															book.SearchResultsManager.GetHeaderHitTermCount(header.Id),
															book.MetaContent.GetTitle(header.Id), //TITLE
															book.MetaContent.GetTitlePath("", header.Id, "/", 50, "...", true), //TITLE PATH
															GetFormattedExcerpts(header.Id, out int excerptHits), //EXCERPTS
															totalExcerptHits - excerptHits,
															0,
															totalResults));
				index += next ? 1 : -1;
				count--;
			}

			return searchHeaderViewModels;
		}

		
		/// <summary>
		/// Gets the formatted excerpts for a header.
		/// </summary>
		/// <param name="headId"></param>
		/// <param name="excerptHitCount"></param>
		/// <returns></returns>
		public IEnumerable<ContentExcerpt> GetFormattedExcerpts(int headId, out int excerptHitCount)
		{
			// Builds excerpts for a header from two hit sources, note hits and content position
			// hits, and builds the note excerpts first. excerptHitCount counts the hit windows
			// built, before any are merged.
			List<IContentExcerpt> excerpts = new List<IContentExcerpt>();

			var positionRanges = book.SearchResultsManager.GetHeaderHitPositions(headId);
			var noteRanges = book.SearchResultsManager.GetHeaderHitNotes(headId);

			excerptHitCount = 0;
			
			var preFilteredNoteRanges = noteRanges.ToList();
			var preFilteredPositionRanges = positionRanges.ToList();

			// Note anchor positions and content positions are merged, sorted, and the smallest
			// MAX_EXCERPTS are kept, so both sources compete for the same slots. Example: notes
			// anchored at 4 and 30 and content hits at 2, 9, 12 and 40 keep 2, 4, 9, 12 and 30.
			var keptPositions = preFilteredNoteRanges.Select(x => x.AnchorTerm).Concat(preFilteredPositionRanges)																									 
																						.OrderBy(y => y).Take(MAX_EXCERPTS);

			noteRanges = preFilteredNoteRanges.Where(x => keptPositions.Contains(x.AnchorTerm)).OrderBy(x => x.AnchorTerm);
			positionRanges = preFilteredPositionRanges.Where(x => keptPositions.Contains(x)).OrderBy(x => x);



			// Notes with the same id are merged first, so each note gets one pass covering all of
			// its hit indexes.
			foreach (var range in MergeNotes(noteRanges))
			{
				if (excerpts.Count >= MAX_EXCERPTS) break;

				// A lookup from term id to text for the note's content, used to fill each window.
				var dict = book.UserContent.GetUserAndContentTerms(range.Content).ToDictionary(x => x.Id, x => x.Value);
				var positionedTerms = new List<KeyValuePair<int[], IEnumerable<IIntValuePair>>>();
				foreach (var term in range.HitIndexes)
				{
					// Hit indexes that fall outside the content array are ignored.
					if (term < 0 || term >= range.Content.Length) continue;

					var positionedTermCollection = new List<IIntValuePair>();
					// The window holds up to five terms on each side of the hit, clamped to the
					// content. Example: hit 2 in a 20-term note covers positions 0 through 7.
					var startIndex = Math.Max(0, term - 5);
					var endIndex = Math.Min(range.Content.Length - 1, term + 5);

					for (int i = startIndex; i <= endIndex; i++)
					{
						// Each entry pairs a term's position with its text; MergeTermRange later
						// uses the positions to join touching windows.
						positionedTermCollection.Add(new PairedString(i, dict[range.Content[i]]));
					}
					positionedTerms.Add(new KeyValuePair<int[], IEnumerable<IIntValuePair>>(new int[] { term }, positionedTermCollection));
				}
				excerptHitCount += positionedTerms.Count;

				// Windows in this note that overlap or touch become one excerpt.
				var mergedRanges = MergeTermRange(positionedTerms);

				foreach (var collection in mergedRanges)
				{
					var hlRange = book.SearchResultsManager.GetHighlightRangeForPositionedTerms(headId, collection.Key, collection.Value);
					IEnumerable<IHighlightZone> hlZone = HighlightManager.GenerateHighlightZones(hlRange);
					// The excerpt text is the window's terms joined by spaces, with highlight
					// zones applied.
					excerpts.AddRange(HighlightManager.SearchExcerptHandler(string.Join(" ", collection.Value.Select(x => x.Value)), hlZone));
				}

			}

			var positionedRanges = new List<KeyValuePair<int[], IEnumerable<IIntValuePair>>>();

			foreach (var pos in positionRanges)
			{
				// Nothing is added to excerpts inside this loop, so this check only reflects the
				// note excerpts built above.
				if (excerpts.Count >= MAX_EXCERPTS) break;

				// Metadata supplies SURROUNDING_TERM_COUNT terms around each kept position.
				positionedRanges.Add(new KeyValuePair<int[], IEnumerable<IIntValuePair>>(new int[] { pos }, book.MetaContent.GetTermsAroundPositionInHead(headId, pos, SURROUNDING_TERM_COUNT)));
			}
			excerptHitCount += positionedRanges.Count;
			var mergedPosRanges = MergeTermRange(positionedRanges);
			foreach (var collection in mergedPosRanges)
			{
				// Declared outside the try so the log can report the range when a later step
				// fails.
				HitRange ex = null;
				try
				{
					var hlRange = book.SearchResultsManager.GetHighlightRangeForPositionedTerms(headId, collection.Key, collection.Value);
					// The range is built from the first and last terms of the merged window, using
					// the length of the last term's text as its end value.
					ex = new HitRange(collection.Value.First().Id, 0, collection.Value.Last().Id, collection.Value.Last().Value.Length);
					// The text is cut from the header's full document, then escaped for XML before
					// the highlight zones are applied.
					string excerpt = HighlightManager.ExtractHighlightContent(contentPresenter.GetNewDocument(headId, false, false).Content, ex, collection.Value.Count());
					IEnumerable<IHighlightZone> hlZone = HighlightManager.GenerateHighlightZones(hlRange);
					var excerptString = XmlCompatibilityString(excerpt);
					excerpts.AddRange(HighlightManager.SearchExcerptHandler(excerptString, hlZone));
				}
				catch(Exception e)
				{
					StringBuilder sb = new StringBuilder("WebTemplatePresenter.GetFormattedExceptions error generating excerpt:");
					sb.AppendFormat(" headid = {0};", headId);
					if(ex != null) sb.AppendFormat(" excerptrange start {0}, end {1}", ex.Start.TermIndex, ex.End.TermIndex);
					Service.Log.Error(sb.ToString(), e);
					// The placeholder is used only when no excerpt exists yet; otherwise the
					// failed window is dropped and the earlier excerpts are kept.
					if (excerpts == null || !excerpts.Any())
					{
						excerpts = new List<IContentExcerpt>()
						{
							new ContentExcerpt()
							{
								Content = "No excerpt available"
							}
						};
					}
				}
			}

			// An ellipsis is appended to the last excerpt.
			if (excerpts.Count > 0) excerpts[excerpts.Count - 1].Content += " ...";
			// Only ContentExcerpt instances pass the type filter.
			return excerpts.ToList().OfType<ContentExcerpt>();
		}

		/// <summary>
		/// Combines notes that share a NoteId into one entry whose HitIndexes are the union of all
		/// of them, without duplicates; the note seen last supplies the other fields. Example: note
		/// 7 with hits [1,3] and then [3,5] gives [1,3,5].
		/// </summary>
		private IEnumerable<ScorableNote> MergeNotes(IEnumerable<ScorableNote> notesToMerge)
		{
			Dictionary<int, ScorableNote> dict = new Dictionary<int, ScorableNote>();
			foreach(var note in notesToMerge)
			{
				if (!dict.ContainsKey(note.NoteId))
				{
					dict.Add(note.NoteId, note);
				}
				else
				{
					var scorableNote = note;
					scorableNote.HitIndexes = dict[note.NoteId].HitIndexes.Union(scorableNote.HitIndexes).ToArray<int>();
					dict[note.NoteId] = scorableNote;
				}
			}
			return dict.Values;
		}

		private string XmlCompatibilityString(string data)
		{
			// & is escaped first so the entities made by the later replacements are not escaped
			// again. Example: a<b becomes a&lt;b.
			data = data.Replace("&", "&amp;");
			data = data.Replace("<", "&lt;");
			data = data.Replace(">", "&gt;");
			data = data.Replace("'", "&apos;");
			data = data.Replace("\"", "&quot;");
			return data;
		}

		/// <summary>
		/// Sorts windows by their lowest term id, then joins each window with the next one when
		/// they overlap or touch, merging both the hit positions and the term pairs. Example:
		/// windows covering 3–8 and 9–14 merge because 8 &gt;= 9 - 1, while 3–8 and 10–14 stay
		/// apart.
		/// </summary>
		private IEnumerable<KeyValuePair<int[], IEnumerable<IIntValuePair>>> MergeTermRange(IEnumerable<KeyValuePair<int[], IEnumerable<IIntValuePair>>> positionedRanges)
		{
			var orderedRanges = positionedRanges.OrderBy(kv => kv.Value.Min(ivp => ivp.Id)).ToList();
			for(var x = 0; x < orderedRanges.Count - 1; x++)
			{
				// An empty window is left in place and is not merged.
				if (orderedRanges[x].Value.Count() == 0) continue;
				// Because this is the current window's maximum, a window that lies fully inside
				// its predecessor is absorbed as well.
				var lastIndex = orderedRanges[x].Value.Max(pair => pair.Id);
				var nextRange = orderedRanges[x + 1];				
				var firstIndex = nextRange.Value.Min(pair => pair.Id);
				if (lastIndex >= firstIndex - 1) //the -1 accounts for terms that are next to each other
				{
					var mergedPositions = orderedRanges[x].Key.Union(nextRange.Key).ToArray();
					var mergedRange = orderedRanges[x].Value.Union(nextRange.Value);
					orderedRanges[x] = new KeyValuePair<int[], IEnumerable<IIntValuePair>>(mergedPositions, mergedRange);
					orderedRanges.RemoveAt(x + 1);
					x -= 1;//shift back because something else came in at this position before escaping loop
				}
			}
			return orderedRanges;
		}

		/// <summary>
		/// Checks the query.
		/// </summary>
		/// <param name="query">The query.</param>
		/// <returns></returns>
		public bool CheckQuery(string query)
		{
			// Parsing is a side effect, so the engine keeps this query's state for later calls.
			Parse(query);
			return IsValidSearch();
		}

		/// <summary>
		/// Gets a value indicating whether the current query is valid.
		/// </summary>
		/// <returns>True or false whether the query is valid</returns>
		public bool IsValidSearch()
		{
			return Engine != null && Engine.IsValid;
		}

		/// <summary>
		/// Parses the input string and locates possible search mappings.
		/// </summary>
		/// <param name="query">The input to analyze.</param>
		private void Parse(string query)
		{
			Engine.Parse(query);			
		}		
		
		/// <summary>
		/// Provides a collection holding field-only query strings.
		/// </summary>
		/// <returns></returns>
		public IEnumerable<FormattedSearchField> GetFormattedFields()
		{
			// The result always begins with a default field named {0} with no prefix, and that
			// field is the only entry left when reading the JSON fails.
			List<FormattedSearchField> fields = new List<FormattedSearchField>();
			// The log shows this initial value when the failure happens before any resource is
			// read.
			string jsonString = "Placeholder";
			try
			{
				var bookFields = book.Content.GetFields().ToList();
				var bookCustomFields = book.Content.GetResourcesByType(ResourceType.SearchFielding);

				// Only the first SearchFielding resource is used; when there is none, an empty
				// items list is parsed and only the default field is returned.
				if (bookCustomFields.Count() > 0)
				{
					jsonString = Encoding.UTF8.GetString(bookCustomFields.First().Value);
				}
				else
				{
					Service.Log.Info("The provided search fielding was empty. No custom search forms found for book.");
					jsonString = "{\"items\":[]}";
				}
				JObject search = JObject.Parse(jsonString);
				FormattedSearchField defaultField = new FormattedSearchField
				{
					Name = "{0}",
					FormattedPrefix = "",
				};
				fields.Add(defaultField);
				foreach (var template in (JArray)search["items"])
				{
					try
					{
						// Only items whose tableref equals the SearchField resource type become
						// fields; all others are ignored.
						if (template is JObject && Convert.ToInt32(template["tableref"].ToString()) == (long)ResourceType.SearchField)
						{
							FormattedSearchField field = new FormattedSearchField()
							{
								Name = template["name"].ToString(),
							};
							// The prefix is [FD:, then the escaped field names with their
							// separators, then a colon. Example: id "3|5" gives [FD:, the escaped
							// name of field 3, |, the escaped name of field 5, and :.
							field.FormattedPrefix += "[FD:";
							foreach (Match hit in Regex.Matches(template["id"].ToString(), @"([0-9]*)([\|\&\,])?"))
							{
								// The pattern also matches empty text, so matches without digits
								// are skipped; ids not found in the book's fields are dropped
								// together with their separator.
								if (!string.IsNullOrEmpty(hit.Groups[1].Value))
								{
									var linkedField = bookFields.FirstOrDefault(x => x.Id == Convert.ToInt32(hit.Groups[1].Value));
									if (linkedField != null)
										field.FormattedPrefix += Regexes.EscapeString(linkedField.Value) + hit.Groups[2].Value;
								}
							}
							field.FormattedPrefix += ":";
							fields.Add(field);
						}
					}
					catch (Exception e)
					{
						// A bad item is logged and skipped while the others continue.
						Service.Log.ErrorFormat("The field item failed parsing. Item was: {0}. Error was: {1}. Skipping item...", template.ToString(), e.Message);
						continue;
					}
				}
			}
			catch (Exception e)
			{
				Service.Log.ErrorFormat("The field parsing failed. Error was: {0}. JSON field data may be invalid. JSON string was: {1}.", e.Message, jsonString);
				// A failure outside a single item throws away the fields collected so far.
				fields = new List<FormattedSearchField>();
				FormattedSearchField defaultField = new FormattedSearchField
				{
					Name = "{0}",
					FormattedPrefix = "",
				};
				fields.Add(defaultField);
			}
			return fields;
		}

		/// <summary>
		/// Gets the formatted forms for an authored book
		/// </summary>
		/// <returns>The Formatted forms for the book</returns>
		public IEnumerable<FormattedSearchForm> GetFormattedForms()
		{
			// Collects the forms listed in the first SearchFielding resource, then tries to add
			// two built-in forms: a proximity form and an annotations form.
			List<FormattedSearchForm> forms = new List<FormattedSearchForm>();
			string jsonString = "Placeholder";
			try
			{
				var bookCustomSearchForms = book.Content.GetResourcesByType(ResourceType.SearchFielding);
				if (bookCustomSearchForms.Count() > 0)
				{
					jsonString = Encoding.UTF8.GetString(bookCustomSearchForms.First().Value);
				}
				else
				{
					jsonString = "{\"items\":[]} ";
				}

				JObject search = JObject.Parse(jsonString);
				foreach (var item in (JArray)search["items"])
				{
					try
					{
						// Items whose tableref equals SearchForm are loaded. The name comes from
						// Name, or from name when Name is absent, and the template is the resource
						// whose id the item gives.
						if (item is JObject && Convert.ToInt32(item["tableref"].ToString()) == (long)ResourceType.SearchForm)
						{
							var obj = (JObject)item;
							FormattedSearchForm form = new FormattedSearchForm();
							if (obj["Name"] != null)
							{
								form.Name = obj["Name"].ToString();
							}
							else if (obj["name"] != null)
							{
								form.Name = obj["name"].ToString();
							}
							FormatTemplate(Encoding.UTF8.GetString(book.Content.GetResource(Convert.ToInt32(obj["id"])).Value), form);
							forms.Add(form);
						}
					}
					catch (Exception e)
					{
						Service.Log.ErrorFormat("The form item failed parsing. Item was: {0}. Error was: {1}. Skipping item...", item.ToString(), e.Message);
						continue;
					}
				}                
            }
			catch (Exception e)
			{
				// A failure here loses only the custom forms; the built-in forms below are still
				// added.
				Service.Log.ErrorFormat("The custom form parsing failed. Error was: {0}. JSON field data may be invalid. JSON string was: {1}.", e.Message, jsonString);
			}

			try
            {
                // Built-in template JSON in the shape FormatTemplate reads: Resolution, then items
                // with Name, a hexadecimal Cmd, RefId, and optionally Prefix, Suffix, ListType and
                // selOptions.
                var proxAnoJson = "{\"Resolution\":\"1|2|3\",\"items\":[{\"Name\":\"{0} \",\"Cmd\":\"0x800000\",\"RefId\":\"0\"},"
						+ "{\"Name\":\"{0} \",\"Cmd\":\"0x800000\",\"RefId\":\"12\",\"Prefix\":\"\","
                        + "\"Suffix\":\" {1}\",\"ListType\":\"radio\",\"selOptions\":[{\"1\":\"1\",\"selected\":\"false\"},"
                        + "{\"5\":\"5\",\"selected\":\"false\"},{\"10\":\"10\",\"selected\":\"true\"},{\"15\":\"15\",\"selected\":"
                        + "\"false\"},{\"20\":\"20\",\"selected\":\"false\"},{\"25\":\"25\",\"selected\":\"false\"}]},"
                        + "{\"Name\":\"{0} \",\"Cmd\":\"0x400000\",\"RefId\":\"12\",\"Prefix\":\"\",\"Suffix\":\" {1}\",\"ListType\":"
                        + "\"radio\",\"selOptions\":[{\"1\":\"1\",\"selected\":\"false\"},{\"5\":\"5\",\"selected\":\"false\"},"
                        + "{\"10\":\"10\",\"selected\":\"true\"},{\"15\":\"15\",\"selected\":\"false\"},{\"20\":\"20\",\"selected\":"
                        + "\"false\"},{\"25\":\"25\",\"selected\":\"false\"}]}]}";
                FormattedSearchForm proxForm = new FormattedSearchForm()
                {
                    Name = Localization.SearchTemplate.TITLE_PROX
                };
                FormatTemplate(proxAnoJson, proxForm);
                forms.Add(proxForm);

                
                var annoFormJson = "{\"Resolution\":\"1|2|3\",\"items\":[{\"Name\":\"{0} \",\"Cmd\":\"0x6000000\",\"RefId\":\"11\",\"Prefix\":\" \",\"Suffix\":\" {1}\",\"ListType\":\"multi\"},{\"Name\":\"{0} \",\"Cmd\":\"0x2000000\",\"RefId\":\"11\",\"Prefix\":\" \",\"Suffix\":\" {1}\",\"ListType\":\"multi\"},{\"Name\":\"{0} \",\"Cmd\":\"0x4000000\",\"RefId\":\"11\",\"Prefix\":\" \",\"Suffix\":\" {1}\",\"ListType\":\"multi\"}]}";
                FormattedSearchForm annoForm = new FormattedSearchForm() { Name = Localization.SearchTemplate.TITLE_ANNOTATIONS };
                FormatTemplate(annoFormJson, annoForm);
                forms.Add(annoForm);
            }
			catch (Exception e)
			{
				Service.Log.ErrorFormat("The hardcoded (Prox and anno) form parsing failed. Error was: {0}. JSON field data may be invalid. JSON string was: {1}.", e.Message, jsonString);
			}
			return forms;			
		}

		/// <summary>
		/// Formats the template.
		/// </summary>
		public void FormatTemplate(string jsonString, FormattedSearchForm form)
		{
			// Parses one template into the form. Resolution is required. An optional Filter object
			// supplies a default header selection and labelled alternatives. Each entry in items
			// becomes a SearchFormInput, and its hexadecimal Cmd chooses the command prefix and
			// query kind.
			try
			{
				JObject search = JObject.Parse(jsonString);
				form.Resolution = search["Resolution"].ToString();
				List<SearchFormInput> inputs = new List<SearchFormInput>();
				if (search["Filter"] != null)
				{
					var filter = search["Filter"] as JObject;
					form.FormFilter = new FormFilter();
					if(filter["Default"] != null)
					{
						// TOCFilter turns the listed header ids into its own selection, and the
						// form keeps a copy of its Filter set.
						ITOCFilter bookFilter = new TOCFilter(book);
						// Default is a comma-separated list of header ids; empty entries are
						// dropped and a non-numeric entry throws.
						var filterList = filter["Default"].ToString().Split(new char[]{','},StringSplitOptions.RemoveEmptyEntries).Select(x => Convert.ToInt32(x));
						foreach(var headerId in filterList)
						{							
							bookFilter.ModifySelections(headerId, true);
						}
						form.FormFilter.DefaultFilter = new HashSet<int>(bookFilter.Filter);

                        if (filter["Desc"] != null)
                        {
                            form.FormFilter.FilterDescription = filter["Desc"].ToString();
                        }


                        // Options are read only when Default is present.
                        if (filter["Options"] != null)
						{
							var options = new List<FilterListItem>();
							foreach(JObject option in filter["Options"] as JArray)
							{
								var filteritem = new FilterListItem();
								if (option["selected"] != null && option["selected"].ToString() == "true")
								{
									filteritem.IsSelected = true;
								}
								if (option["Label"] != null)
								{
									filteritem.Label = option["Label"].ToString();
								}
								// The same TOCFilter is cleared before each option so that each
								// option's set holds only its own selection.
								bookFilter.Clear();
								var valueList = option["Value"].ToString().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => Convert.ToInt32(x));
								foreach(var headerId in valueList)
								{
									bookFilter.ModifySelections(headerId, true);
								}
								filteritem.Filter = new HashSet<int>(bookFilter.Filter);
								options.Add(filteritem);
							}
							form.FormFilter.FilterOptions = options;
						}
					}
				}
				for (int j = 0; j < ((search["items"] as JArray)).Count; j++)
				{
					var curItem = search["items"][j] as JObject;
					SearchFormInput input = new SearchFormInput();
					// Name is required, so an item without it throws and the whole template fails.
					input.Name = curItem["Name"].ToString();
					if (curItem["Prefix"] != null)
					{
						input.Prefix = curItem["Prefix"].ToString();
					}
					if (curItem["Suffix"] != null)
					{
						input.Suffix = curItem["Suffix"].ToString();
					}
					if (curItem["selOptions"] != null)
					{
						input.ListItems = FormatSelectionOptions((curItem["selOptions"].ToArray()));
					}
					// Any ListType other than multi becomes Radio; without a ListType, the input
					// keeps its default.
					if (curItem["ListType"] != null)
					{
						if (curItem["ListType"].ToString() == "multi")
						{
							input.ListType = ListType.Multi;
						}
						else
						{
							input.ListType = ListType.Radio;
						}
					}

					// Cmd is read as base-16 text, which may carry a 0x prefix, and is then cast
					// to TOKENTYPE.
					var cmd = Convert.ToUInt32(curItem["Cmd"].ToString(), 16);
					TOKENTYPE type = (TOKENTYPE)cmd;
					switch (type)
					{
						case TOKENTYPE.COMMUNITY:
							input.CommandPrefix = "[CMT:";
							input.Query = QueryCommand.Community;
							break;
						case TOKENTYPE.UPROX:
							input.CommandPrefix = "[/:";
							input.Query = QueryCommand.UProx;
							break;
						case TOKENTYPE.OPROX:
							input.CommandPrefix = "[@:";
							input.Query = QueryCommand.OProx;
							break;
						case TOKENTYPE.FIELDED:
							var bookFields = book.Content.GetFields().ToList();
							input.CommandPrefix += "[FD:";
							// Field names from RefId are appended only when the input has no list
							// items.
							if (input.ListItems == null || !input.ListItems.Any())
							{
								foreach (Match hit in Regex.Matches(curItem["RefId"].ToString(), @"([0-9]*)([\|\&\,])?"))
								{
									if (!string.IsNullOrEmpty(hit.Groups[1].Value))
									{
										var field = bookFields.FirstOrDefault(x => x.Id == Convert.ToInt32(hit.Groups[1].Value));
										if (field != null)
											input.CommandPrefix += Regexes.EscapeString(field.Value) + hit.Groups[2].Value;
									}
								}
							}
							input.Query = QueryCommand.Field;
							break;
						case TOKENTYPE.NOTE:
						case TOKENTYPE.HIGHLIGHT:
						case TOKENTYPE.ANNOTATION:
							var order = "";
							var annoType = QueryCommand.Annotation;
							// Maps each annotation kind to its own prefix and query kind.
							switch (type)
							{
								case TOKENTYPE.NOTE:
									annoType = QueryCommand.Note;
									order = "[nt:";
									break;
								case TOKENTYPE.HIGHLIGHT:
									annoType = QueryCommand.Highlight;
									order = "[hl:";
									break;
								case TOKENTYPE.ANNOTATION:
									annoType = QueryCommand.Annotation;
									order = "[an:";
									break;
							}
							input.CommandPrefix = order;
							input.Query = annoType;
							break;
						default:
							// Any other command becomes a plain auto-term input with no prefix.
							input.CommandPrefix = "";
							input.Query = QueryCommand.AutoTerm;
							break;
					}
					inputs.Add(input);
					search["items"][j] = curItem;
				}
				form.FormInputs = inputs;

			}
			catch (Exception e)
			{
				Service.Log.Error("Templating failed", e);
				// Rethrown, so GetFormattedForms logs the item and skips that form.
				throw;
			}
		}

		/// <summary>
		/// Formats the selection options.
		/// </summary>
		/// <param name="selOptions">The sel options.</param>
		/// <returns></returns>
		public IEnumerable<ListItem> FormatSelectionOptions(JToken[] selOptions)
		{
			//FORMAT: [{"Optional element 1": "value to be replacement of %1}"}{...}]
			List<ListItem> items = new List<ListItem>();
			// Each option's first property gives both the label and the value, because the only
			// child of a JProperty is its value; selected "true" marks the option chosen. Example:
			// {"10":"10","selected":"true"} gives label 10, value 10, selected.
			foreach (JObject item in selOptions)
			{
				ListItem curItem = new ListItem();
				curItem.IsSelected = false;
				if (item["selected"] != null && item["selected"].ToString() == "true")
				{
					curItem.IsSelected = true;
				}
				curItem.Value = item.First.Last.ToString();
				curItem.Label = item.First.First.ToString();
				items.Add(curItem);
			}
			return items;
		}
		#endregion		
	}
}
