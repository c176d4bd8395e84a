/*
 * Turns book documents into highlighted reader documents and preview content for a reading view.
 * Every method reads from the one book given to the constructor: the content model supplies
 * document text and spine entries, the meta-content model maps between spine ids and head ids, and
 * the user, community and search-result models supply ranges. Rendering always goes through a
 * ResolveFormattingDoc overload, which gathers ranges, prepends a divider and hands the ranges to
 * HighlightManager, falling back to the unhighlighted text on failure. Multi-document loaders
 * fetch term occurrences once for every document that has search hits, then filter them per
 * document. Previews stack one preceding document, the item's own documents and up to two
 * following documents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROZA.Interfaces;
using RALROZA.Common; //for Position
using RALROZA.Presenters.Interfaces;
using RALROZA.Utility;
using RALROZA.Model.Interfaces.Content;
using RALROZA.Model.Interfaces.MetaContent;
using RALROZA.Model.Interfaces.UserContent;
using RALROZA.Views.Interfaces;
using Interfaces.Model.Community;
using RALROZA.Model.Interfaces.Community;


namespace RALROZA.Presenters.Default
{
    /// <summary>
    /// This is the popular book version of the ContentMaker
    /// </summary>
    public class ContentPresenter
    {
        /// <summary>
        /// The only state the presenter holds; every method reads the book's models through it, so
        /// results reflect whatever state those models are in at call time.
        /// </summary>
        private readonly IBookClass book;

        public ContentPresenter(IBookClass loadBook)
        {
            // Stored without a null check; only the document loaders test for a null book.
            book = loadBook;
        }

        /// <summary>
        /// Finalizes the syntax highlighting for a given word.
        /// </summary>
        /// <param name="headId">The document head id.</param>
        /// <param name="termIndex">The term index.</param>
        /// <returns></returns>
        private int FinalizeWordChar(int headId, int termIndex, ITermToDoc cachedTermToDoc = null)
        {
            // Returns the character length of the term at the given position, used as the
            // character offset of an end Position so that a range covers the whole last word; e.g.
            // a term whose text is seven characters yields 7. When a cached term-to-doc is
            // supplied, the lookup is skipped and termIndex is not read.
            var termToDoc = cachedTermToDoc ?? book.MetaContent.GetTermAtPositionInDoc(headId, termIndex);
            // A missing occurrence or term yields 0, so the end position falls at the start of the
            // word instead of throwing.
            if (termToDoc == null) return 0;

            var term = book.MetaContent.GetTerms(new[] { termToDoc.TermId }).FirstOrDefault();
            if (term == null) return 0;

            return term.Value?.Length ?? 0;
        }

        /// <summary>
        /// Returns the content segment of the document. This document is used to add to the main content
        /// </summary>
        /// <param name="readerStat">ReaderStat containing parameters bringing in the document you want</param>
        /// <returns>Output document</returns>
        public IContentSegment CreateContentSegment(IReaderStat readerStat)
        {
            // Builds the segment from the reader state, then attaches the head's favourites, its
            // annotations with notes and its global notes, all keyed by readerStat.HeadId.
            var cs = book.Content.CreateContentSegment(readerStat);
            cs.Favourites = GetFavouritesForHeader(readerStat.HeadId);

            cs.Annotations = GenerateNoteFor(readerStat.HeadId);

            cs.GlobalNotes = GenerateGlobalNoteFor(readerStat.HeadId);

            return cs;
        }

        private IEnumerable<IContentGlobalNote> GenerateGlobalNoteFor(int headId)
        {
            // Null when the book has no community model or there are no notes for the head; in
            // that case an empty list is passed on.
            var globalNotes = book.Community?.GlobalNotesForDoc(headId);

            IEnumerable<KeyValuePair<long, bool>> globalNoteIdsWithHighlight = new List<KeyValuePair<long, bool>>();

            if (globalNotes != null)
                globalNoteIdsWithHighlight = globalNotes.Select(x => new KeyValuePair<long, bool>(x, false));


            return book.Community?.CreateContentGlobalNotes(globalNoteIdsWithHighlight) ?? new List<IContentGlobalNote>();
        }

        /// <summary>
        /// Returns the content segment of the document as if the annotation has been saved.
        /// This document is used to build the preview
        /// </summary>
        /// <param name="readerStat">ReaderStat containing parameters bringing in the document you want</param>
        /// <param name="anno">The fake annotation</param>
        /// <param name="newRanges">The fake (new) ranges</param>
        /// <param name="fave">The fake fave</param>
        /// <param name="newFaveData">The fake fave data</param>
        /// <returns>Output document</returns>
        public IContentSegment CreateMockContentSegment(IReaderStat readerStat, IAnnotation anno, List<IAnnotationRange> newRanges, IFavourite fave = null, int[] newFaveData = null)
        {
            var cs = book.Content.CreateContentSegment(readerStat);

            // When fave is set, newFaveData must hold at least three items: index 2 is compared
            // with the head id, and the whole array is passed on as the fave's offset and head
            // data.
            cs.Favourites = fave == null || readerStat.HeadId != newFaveData[2] //If there's no fave or wrong head id
                ? new List<IContentFavourite>() //Will be empty
                : GetMockFavouritesForHeader(fave, newFaveData);

            // A note is attached only when the first new range lies in this head and the note text
            // is not blank, so an annotation that spans several documents shows its note only in
            // the document of its first range; anno is read only after the range checks pass.
            cs.Annotations = newRanges == null || !newRanges.Any() || readerStat.HeadId != newRanges.First().DocId || string.IsNullOrWhiteSpace(anno.Note)
                ? new List<IContentNote>()
                : GenerateMockNoteFor(anno.Id);

            return cs;
        }

        private IEnumerable<IContentNote> GenerateMockNoteFor(int annoId)
        {
            // Wraps the single annotation id with a false highlight flag, the pair form that
            // CreateContentNotes takes.
            return book.MetaUserContent.CreateContentNotes(new List<KeyValuePair<int, bool>>
            {
                new KeyValuePair<int, bool>(annoId, false),
            });
        }

        private IEnumerable<IContentFavourite> GetMockFavouritesForHeader(IFavourite fave, int[] newFaveOffsetAndHead)
        {
            // The two arrays are parallel: the fave at index 0 pairs with the offset-and-head
            // array at index 0.
            return book.MetaUserContent.CreateContentFavourites(
                new IFavourite[] { fave },
                new int[][] { newFaveOffsetAndHead }
            );
        }

        /// <summary>
        /// Returns a list of notes for a document
        /// </summary>
        /// <param name="headId">The head id to get notes for</param>
        /// <returns></returns>
        public IEnumerable<IContentNote> GenerateNoteFor(int headId)
        {
            // have the model select all annotations for the given header and store them in a list. find all notes among these annotations.
            var annos = book.MetaUserContent?.AnnotationsWithNotesForDoc(headId);

            // Starts as an empty list so that CreateContentNotes always receives a sequence, even
            // when there is no user content model or there are no annotations.
            IEnumerable<KeyValuePair<int, bool>> annoIdsWithHighlight = new List<KeyValuePair<int, bool>>();

            if (annos != null)
                annoIdsWithHighlight = annos.Select(x => new KeyValuePair<int, bool>(x, book.SearchResultsManager.IsNoteHit(headId, x)));

            return book.MetaUserContent?.CreateContentNotes(annoIdsWithHighlight) ?? new List<IContentNote>();
        }

        /// <summary>
        /// Returns a list of favourites that the original (not default) library has.
        /// </summary>
        /// <param name="headerId">The header id to request the favourites for.</param>
        /// <returns>Returns a list of content favourites</returns>
        public IEnumerable<IContentFavourite> GetFavouritesForHeader(int headerId)
        {
            // With no user content model the result is an empty list rather than null.
            return book.UserContent == null ? new List<IContentFavourite>() : book.UserContent.GetContentFavouritesForHeader(headerId);
        }

        /// <summary>
        /// Gets the first doc for the 'position' (defaults to the first)
        /// </summary>
        /// <returns></returns>
        public int GetFirstHitDoc()
        {
            // Starts from the head mapped to the highest spine id and passes wrap as true, so the
            // next-hit search begins after the last document and is allowed to wrap; an unmapped
            // spine id passes head 0.
            return book.SearchResultsManager.NextHitDoc(HeadIDbySpineId(book.MetaContent.MaxSpineId), true);
        }

        /// <summary>
        /// Gets an IHeader by a specified headId
        /// </summary>
        /// <param name="headId">The header id to be used to retrieve</param>
        /// <returns>An header if found</returns>
        public IHeader GetHeader(int headId)
        {
            return book.MetaContent.GetHeader(headId);
        }

        /// <summary>
        /// Gets the last doc for the 'position' (defaults to the last)
        /// </summary>
        /// <returns></returns>
        public int GetLastHitDoc()
        {
            // Mirror of GetFirstHitDoc: starts from the head at the lowest spine id and searches
            // backwards with wrap set to true.
            return book.SearchResultsManager.PrevHitDoc(HeadIDbySpineId(book.MetaContent.MinSpineId), true);
        }

        /// <summary>
        /// Returns the LinkRanges for specific headId.
        /// </summary>
        /// <param name="headId">The head id.</param>
        /// <param name="startId">The start id.</param>
        /// <param name="startTermIndex">Start index of the term.</param>
        /// <param name="endId">The end id.</param>
        /// <param name="endTermIndex">End index of the term.</param>
        /// <returns></returns>
        public IEnumerable<LinkRange> GetLinkRangesForRange(int headId, int startId, int startTermIndex, int endId, int endTermIndex)
        {
            // Builds every range across the whole span and keeps only those whose DocId equals
            // headId.
            return SetLinkRanges(startId, startTermIndex, endId, endTermIndex).Where(x => x.DocId == headId);
        }

        /// <summary>
        /// Gets a new document based upon an id
        /// </summary>
        /// <param name="id">The id of the document.</param>
        /// <param name="canManageContentReview">Whether or not the document is in a mode where content review notes can be viewed/managed</param>
        /// <returns></returns>
        public IReaderStat GetNewDocument(int id, bool canManageContentReview)
        {
            // Always renders with highlights and without link ranges.
            return GetNewDocument(id, true, canManageContentReview);
        }

        /// <summary>
        /// Gets several new documents based upon an enumerable of ids.
        /// </summary>
        /// <param name="ids">The ids to be used</param>
        /// <param name="shouldHighlight">Whether or not you want the document(s) to be highlighted</param>
        /// <param name="canManageContentReview">Whether or not the document is in a mode where content review notes can be viewed/managed</param>
        /// <returns></returns>
        public IEnumerable<IReaderStat> GetNewDocuments(IEnumerable<int> ids, bool shouldHighlight, bool canManageContentReview)
        {
            // Materialises the ids once so that the list overload can enumerate them twice, once
            // for the preload query and once for rendering.
            return GetNewDocuments(ids.ToList(), shouldHighlight, canManageContentReview);
        }

        /// <summary>
        /// Gets a new document based upon an id
        /// </summary>
        /// <param name="id">The id of the document.</param>
        /// <param name="withHighlights">Whether or not you want the document to be highlighted</param>
        /// <param name="canManageContentReview">Whether or not the document is in a mode where content review notes can be viewed/managed</param>
        /// <param name="linkRanges">Optional link ranges, used in TOCs (i.e. section to section links). We append these to the array of rendered highlights.</param>
        /// <returns></returns>
        public IReaderStat GetNewDocument(int id, bool withHighlights, bool canManageContentReview, IEnumerable<LinkRange> linkRanges = null)
        {
            // Returns null rather than throwing when no book was given.
            if (book == null) return null;

            // The reader starts with only the id and the spine bounds; GetDocument fills it in,
            // and the highlight step then reads reader.HeadId.
            IReaderStat reader = new ReaderStat(id, book.MetaContent.MinSpineId, book.MetaContent.MaxSpineId);
            book.Content.GetDocument(reader);

            // only build the model for the current head's occurences
            if (withHighlights) ResolveFormattingDoc(reader, book.MetaContent.GetAllOccurencesForHead(reader.HeadId, book.SearchResultsManager.ComplexToken != null ? book.SearchResultsManager.ComplexToken.Terms : new HashSet<int>()), canManageContentReview, linkRanges);
            // Without highlights the content is returned as loaded, with no divider prepended.
            return reader;
        }

        public IEnumerable<IReaderStat> GetNewDocuments(List<int> ids, bool withHighlights, bool canManageContentReview)
        {
            // A null book yields null, not an empty sequence.
            if (book == null) return null;

            // we get our term data first (which is kind of cheaty and ought to affect the performance speed benefits of this method)
            IEnumerable<ITermToDoc> termToDocs = new List<ITermToDoc>();
            // A single occurrence query covers all requested ids that are in the search results,
            // using the search token's term set or an empty set when there is no token; documents
            // without hits get no occurrences, and each document later filters this shared list by
            // HeadId.
            if (withHighlights) termToDocs = book.MetaContent.GetAllDocOccurencesWithinIndexed(book.SearchResultsManager.ComplexToken != null ? book.SearchResultsManager.ComplexToken.Terms : new HashSet<int>(), ids.Where(x => book.SearchResultsManager.Results.Contains(x)));

            List<IReaderStat> replys = new List<IReaderStat>();
            // then we render the documents
            foreach (int id in ids)
            {
                // Each document is still loaded individually, even though occurrences were fetched
                // in bulk.
                IReaderStat reader = new ReaderStat(id, book.MetaContent.MinSpineId, book.MetaContent.MaxSpineId);
                book.Content.GetDocument(reader);

                // only build the model once we have all the data
                if (withHighlights) ResolveFormattingDoc(reader, termToDocs.Where(x => x.HeadId == id), canManageContentReview);

                // Documents are collected in request order and sorted only afterwards.
                replys.Add(reader);
            }

            // results need to be sorted before they're returned
            replys.Sort((x1, x2) => x1.SpineId.CompareTo(x2.SpineId));

            // The list is now in ascending spine order whatever order the ids came in; e.g. ids 12
            // and 5 with spines 30 and 9 return head 5 first.
            return replys;
        }

        /// <summary>
        /// Gets a new document based upon an id and being passed tied ranges of additional data.
        /// </summary>
        /// <param name="id">The Document ID (docId)</param>
        /// <param name="newRanges">Additional Annotation Ranges to tie in to the result</param>
        /// <returns></returns>
        public IReaderStat GetNewDocument(int id, IEnumerable<IAnnotationRange> newRanges)
        {
            // Renders only the user highlights for the proposed ranges; search hits, global notes
            // and link ranges are not applied.
            if (book == null) return null;

            IReaderStat reader = new ReaderStat(id, book.MetaContent.MinSpineId, book.MetaContent.MaxSpineId);
            book.Content.GetDocument(reader);
            ResolveFormattingDoc(reader, newRanges);
            return reader;
        }

        /// <summary>
        /// Renders a document in which only the given annotation's ranges are highlighted, used for
        /// preview main documents and popups.
        /// </summary>
        public IReaderStat GetNewDocument(int id, int annotationId)
        {
            if (book == null) return null;

            IReaderStat reader = new ReaderStat(id, book.MetaContent.MinSpineId, book.MetaContent.MaxSpineId);
            book.Content.GetDocument(reader);
            ResolveFormattingDoc(reader, annotationId);
            return reader;
        }

        /// <summary>
        /// Gets the next several documents based upon the spineId of the document before them in the spine.
        /// </summary>
        /// <param name="spineId">The spineId to</param>
        /// <param name="count">How many documents you want to get.</param>
        /// <param name="canManageContentReview">Whether or not the document is in a mode where content review notes can be viewed/managed</param>
        /// <returns></returns>
        public IEnumerable<IReaderStat> GetNextDocuments(int spineId, int count, bool canManageContentReview, IEnumerable<LinkRange> linkRanges = null)
        {
            // Any exception is written to the console and turns the whole result into null; the
            // ToList at the end forces rendering inside the try, so rendering failures are caught
            // here too.
            try
            {
                // Spine entries supply each document's content value, document id and spine id, so
                // no per-document GetDocument call is needed.
                var spines = book.Content.GetSeveralNextDocuments(spineId, count).ToList();

                // this is our pre-load step
                IEnumerable<ITermToDoc> termToDocs = book
                    .MetaContent
                    .GetAllDocOccurencesWithinIndexed(
                        book.SearchResultsManager.ComplexToken != null ?
                            book.SearchResultsManager.ComplexToken.Terms :
                            new HashSet<int>(),
                            spines.Select(x => x.Document).Where(x => book.SearchResultsManager.Results.Contains(x)));

                // Each spine entry becomes a reader built from its value and document id, takes
                // the entry's Id as its SpineId, and is rendered with the shared occurrences
                // filtered to its own head and with any link ranges.
                return spines.Select(x =>
                {
                    IReaderStat reader = new ReaderStat(x.Value, x.Document, book.MetaContent.MinSpineId, book.MetaContent.MaxSpineId);
                    reader.SpineId = x.Id;
                    ResolveFormattingDoc(reader, termToDocs.Where(j => j.HeadId == x.Document), canManageContentReview, linkRanges);
                    return reader;
                }).ToList();
            }
            catch (Exception ex)
            {
                Console.Write(ex.ToString());
                return null;
            }

        }

        /// <summary>
        /// Returns the next hit document after the current head id
        /// </summary>
        /// <param name="currentHeadId">The head id currently being processed</param>
        /// <returns></returns>
        public int GetNextHitDoc(int currentHeadId, bool wrap = false)
        {
            // wrap defaults to false here, unlike GetFirstHitDoc.
            return book.SearchResultsManager.NextHitDoc(currentHeadId, wrap);
        }

        /// <summary>
        /// Returns the prevoius hit document after the current head id
        /// </summary>
        /// <param name="currentHeadId">The head id currently being processed</param>
        /// <returns></returns>
        public int GetPrevHitDoc(int currentHeadId)
        {
            // No wrap flag is passed here.
            return book.SearchResultsManager.PrevHitDoc(currentHeadId);
        }

        public IEnumerable<IReaderStat> GetPreviousDocuments(int spineId, int count, bool canManageContentReview)
        {
            // Same preload as GetNextDocuments, but without a try block and without link ranges.
            var spines = book.Content.GetSeveralPrevDocuments(spineId, count).ToList();

            // this is our pre-load step
            IEnumerable<ITermToDoc> termToDocs = book
                .MetaContent
                .GetAllDocOccurencesWithinIndexed(
                    book.SearchResultsManager.ComplexToken != null ?
                        book.SearchResultsManager.ComplexToken.Terms :
                        new HashSet<int>(),
                        spines.Select(x => x.Document).Where(x => book.SearchResultsManager.Results.Contains(x)));


            // The result is not materialised, so every enumeration renders the documents again,
            // and a rendering exception surfaces wherever the caller enumerates.
            return spines.Select(x =>
            {
                IReaderStat reader = new ReaderStat(x.Value, x.Document, book.MetaContent.MinSpineId, book.MetaContent.MaxSpineId);
                reader.SpineId = x.Id;
                ResolveFormattingDoc(reader, termToDocs.Where(j => j.HeadId == x.Document), canManageContentReview);
                return reader;
            });

        }

        /// <summary>
        /// Returns the title for a given headerId
        /// </summary>
        /// <param name="headId">The header id</param>
        /// <returns>A string containing the title</returns>
        public string GetTitle(int headId)
        {
            return book.MetaContent.GetTitle(headId);
        }

        /// <summary>
        /// Returns the path of the title for a given headerId
        /// </summary>
        /// <param name="headId">The header id</param>
        /// <param name="pathSeparator">The string to use to separate the parts of the path</param>
        /// <param name="maxTitleLength">The maximum number of characters to include from a title name</param>
        /// <param name="titleTruncationString">The string to use if title name must be truncated</param>
        /// <returns>A string containing the path of titles</returns>
        public string GetTitlePath(string collectionId, int headId, string pathSeparator, int maxTitleLength, string titleTruncationString)
        {
            return book.MetaContent.GetTitlePath(collectionId, headId, pathSeparator, maxTitleLength, titleTruncationString);
        }

        /// <summary>
        /// Check to see if the document has a 'hit'
        /// </summary>
        /// <param name="headId"></param>
        /// <returns></returns>
        public bool HasHit(int headId)
        {
            // Only membership in the search result set counts; spineless hits are not considered.
            return book.SearchResultsManager.Results.Contains(headId);
        }

        /// <summary>
        /// Returns the HeadId by a single spine id
        /// </summary>
        /// <param name="spineId"></param>
        /// <returns>An HeadId Id</returns>
        public int HeadIDbySpineId(int spineId)
        {
            try
            {
                // 0 means the spine id has no head; callers such as GetFirstHitDoc pass it on
                // unchanged.
                return book.MetaContent.SpineToHeader.ContainsKey(spineId)
                           ? book.MetaContent.SpineToHeader[spineId]
                           : 0;
            }
            catch (Exception ex)
            {
                // Any lookup failure is written to the console and also treated as 0.
                Console.WriteLine(ex.ToString());
                return 0;
            }
        }

        private void ResolveFormattingDoc(IReaderStat reader, IEnumerable<ITermToDoc> termToDocs, bool canManageContentReview, IEnumerable<LinkRange> linkRanges = null)
        {
            // Ranges from every source go into one list, so a single set of highlight zones is
            // built from all of them.
            List<IRange> ranges = new List<IRange>();

            if (book.UserContent != null)
            {
                // A null result from the user model throws InvalidOperationException here, outside
                // the try below, so it reaches the caller.
                ranges.AddRange(book.UserContent.GetHighlightRangesForHeader(reader.HeadId)?.OfType<IRange>() ?? throw new InvalidOperationException());
                // Annotation ids are taken from the combined list; OfType skips ranges of other
                // types.
                reader.Annotations = ranges.OfType<IAnnotationRange>().Select(x => x.AnnoId);
            }

            if (book.Community != null)
            {
                // Community ranges depend on the book's VersionId and on whether content-review
                // notes may be managed; a null result throws before the try, as above.
                ranges.AddRange(book.Community.GetGlobalNoteRangesForHeader(book.VersionId, reader.HeadId, canManageContentReview)?.OfType<IRange>() ?? throw new InvalidOperationException());
                // Global note ids come from the relational global note ranges through their
                // TableId.
                reader.GlobalNotes = ranges.OfType<IRelationalGlobalNoteRange>().Select(x => x.GlobalNote.TableId);
            }

            // Search-hit ranges come from the occurrences passed in, so callers must pass
            // occurrences already filtered to reader.HeadId.
            ranges.AddRange(book.SearchResultsManager.GetHighlightRangesForHeader(book.MetaContent.GetHeader(reader.HeadId), termToDocs));
            if (linkRanges != null)
            {
                // Only link ranges for this head are kept, so the same cross-document list can be
                // handed to every document.
                ranges.AddRange(linkRanges.Where(x => x.DocId == reader.HeadId));
            }

            // Spineless hits are not ranges; they are passed to ApplyHighlightZones separately
            // from the zones.
            HashSet<int> spineLessHits = book.SearchResultsManager.GetSpinelessHitsForHeader(reader.HeadId);
            // The divider is prepended before the early return, so every rendered document carries
            // it whether or not anything is highlighted.
            reader.Content = "<hr class=\"ContentSegmentDivider\" />" + reader.Content;

            // The snapshot is taken after the divider is added, so a failed highlight pass
            // restores text that still has the divider.
            string temp = reader.Content;

            // With no ranges and no spineless hits there is nothing to apply; e.g. an unannotated
            // document without search hits is returned as its content plus the divider.
            if (ranges.Count <= 0 && (spineLessHits == null || spineLessHits.Count <= 0)) return;

            try
            {
                // Zones are generated from the combined ranges and applied to the content text;
                // any failure is logged together with the head id.
                var zones = HighlightManager.GenerateHighlightZones(ranges);
                reader.Content = HighlightManager.ApplyHighlightZones(
                    reader.Content,
                    zones,
                    spineLessHits
                );
            }
            catch (Exception e)
            {
                Service.Log.Error("Error occurred while rendering document: " + reader.HeadId);
                Service.Log.Error("Exception: " + e.Message);
                Service.Log.Error(e);
                // Leaves the reader with the divider-prefixed, unhighlighted content.
                reader.Content = temp;
            }

        }

        private void ResolveFormattingDoc(IReaderStat reader, IEnumerable<IAnnotationRange> newRanges)
        {
            // Same pipeline as above, limited to user highlights for the proposed annotation
            // ranges; without a user model nothing is highlighted.
            List<IRange> ranges = new List<IRange>();

            if (book.UserContent != null)
            {
                // The user model builds this head's ranges from newRanges; a null result throws
                // before the try.
                ranges.AddRange(book.UserContent.GetHighlightRangesForNewAnnotation(reader.HeadId, newRanges)?.OfType<IRange>() ?? throw new InvalidOperationException());
                reader.Annotations = ranges.OfType<IAnnotationRange>().Select(x => x.AnnoId);
            }

            reader.Content = "<hr class=\"ContentSegmentDivider\" />" + reader.Content;
            string temp = reader.Content;

            // Unlike the search overload there are no spineless hits, so an empty range list ends
            // the work here.
            if (ranges.Count <= 0) return;
            try
            {
                IEnumerable<IHighlightZone> zones = HighlightManager.GenerateHighlightZones(ranges);
                reader.Content = HighlightManager.ApplyHighlightZones(reader.Content, zones);
            }
            catch (Exception e)
            {
                Service.Log.Error("Error occurred while rendering document: " + reader.HeadId);
                Service.Log.Error("Exception: " + e.Message);
                Service.Log.Error(e);
                reader.Content = temp;
            }
        }

        private void ResolveFormattingDoc(IReaderStat reader, int annotationId)
        {
            List<IRange> ranges = new List<IRange>();

            if (book.UserContent != null)
            {
                ranges.AddRange(book.UserContent.GetHighlightRangesForAnnotationAndHeader(reader.HeadId, annotationId)?.OfType<IRange>() ?? throw new InvalidOperationException());
                // Annotations lists only the requested id, and it is set even when that annotation
                // has no ranges in this head.
                reader.Annotations = new[] { annotationId };
            }

            // This divider has no space before the slash, unlike the divider in the other two
            // overloads.
            reader.Content = "<hr class=\"ContentSegmentDivider\"/>" + reader.Content;
            string temp = reader.Content;

            if (ranges.Count <= 0) return;
            try
            {
                IEnumerable<IHighlightZone> zones = HighlightManager.GenerateHighlightZones(ranges);
                reader.Content = HighlightManager.ApplyHighlightZones(reader.Content, zones);
            }
            catch (Exception e)
            {
                Service.Log.Error("Error occurred while rendering document: " + reader.HeadId);
                Service.Log.Error("Exception: " + e.Message);
                Service.Log.Error(e);
                reader.Content = temp;
            }
        }

        /// <summary>
        /// Sets the link ranges for a given start and end point.
        /// </summary>
        /// <param name="startId">Te Document Id where the position starts</param>
        /// <param name="startTermIndex">The beginning term index</param>
        /// <param name="endId">The Document Id where the position of it's end term lives</param>
        /// <param name="endTermIndex">The end term index</param>
        public IEnumerable<LinkRange> SetLinkRanges(int startId, int startTermIndex, int endId, int endTermIndex)
        {
            List<LinkRange> ranges = new List<LinkRange>();

            // check if its a single docId
            if (startId == endId)
            {
                // Same document: one range from the start term to the end term, whose character
                // offset is the end word's length so that the last word is covered whole.
                ranges.Add(new LinkRange(startId, new Position(startTermIndex), new Position(endTermIndex, FinalizeWordChar(endId, endTermIndex))));
                return ranges;
            }

            // otherwise we're dealing with multiple docIds.
            int startIdSpineId = book.MetaContent.GetHeader(startId).SpineId, endIdSpineId = book.MetaContent.GetHeader(endId).SpineId;
            // startPrecedesEnd is true when the start document precedes the end document in the spine; it
            // decides which spine ids the loop below walks.
            bool startPrecedesEnd = startIdSpineId < endIdSpineId;

            // The earlier document gets a range from its term to its absolute end, and the later
            // one gets a range from its absolute start to the end of its term's word, so the span
            // reads in spine order whichever way start and end were given.
            if (startIdSpineId < endIdSpineId)
            {
                ranges.Add(new LinkRange(startId, new Position(startTermIndex), Position.AbsoluteEnd.Clone()));
                ranges.Add(new LinkRange(endId, Position.AbsoluteStart.Clone(), new Position(endTermIndex, FinalizeWordChar(endId, endTermIndex))));
            }
            else
            {
                ranges.Add(new LinkRange(endId, new Position(endTermIndex), Position.AbsoluteEnd.Clone()));
                ranges.Add(new LinkRange(startId, Position.AbsoluteStart.Clone(), new Position(startTermIndex, FinalizeWordChar(startId, startTermIndex))));
            }

            // The loop covers the spine ids strictly between the two ends; e.g. start spine 4 and
            // end spine 8 give begin 5 and end 8, which adds full ranges for spines 5, 6 and 7.
            int begin = startPrecedesEnd ? startIdSpineId + 1 : endIdSpineId + 1, end = startPrecedesEnd ? endIdSpineId : startIdSpineId;
            for (int i = begin; i < end; i++)
            {
                // Each intermediate spine id is turned into its head id through the content
                // model's spine entry.
                int headId = book.Content.GetSpine(i).Document;

                // we don't want to 'infinite loop'...
                if (ranges.Count >= 10)
                {
                    // Once ten ranges exist, ranges[1] (the range for the later end-point
                    // document) is replaced with one that runs from this document's start to the
                    // end of its last term's word, and the walk stops; e.g. spines 4 to 20 add
                    // spines 5 to 12, reach ten ranges, and stop at spine 13.
                    ITermToDoc lastTermDoc = book.MetaContent.GetLastTermToDocOfDoc(headId);
                    if (lastTermDoc != null)
                    {
                        // The cached last term is passed to FinalizeWordChar, so endTermIndex is
                        // not used for the lookup.
                        ranges[1] = new LinkRange(headId, Position.AbsoluteStart.Clone(), new Position(lastTermDoc.Position, FinalizeWordChar(headId, endTermIndex, lastTermDoc)));
                        break;
                    }
                }

                // When the document has no last term, the cap is skipped and a full range is still
                // added, so the count can grow past ten.
                ranges.Add(new LinkRange(headId, Position.AbsoluteStart.Clone(), Position.AbsoluteEnd.Clone()));
            }

            // The ranges are not in spine order: the two end-point ranges come first, followed by
            // the middle documents.
            return ranges;
        }

        public int SpineByHeadId(int headId)
        {
            // 0 when the head has no spine mapping.
            return book.MetaContent.HeaderToSpine.ContainsKey(headId) ? book.MetaContent.HeaderToSpine[headId] : 0;
        }

        /// <summary>
        /// Return preview information for a given annotation
        /// </summary>
        /// <param name="annoId">The annodation id to request preview information for.</param>
        /// <returns></returns>
        public Tuple<IEnumerable<IReaderStat>, IReaderStat> GetUCPreview(int annoId, int faveId)
        {
            // parents is assigned on every path that does not throw.
            List<ReaderStat> parents;
            ReaderStat popup = null;

            // An annotation id takes precedence when both ids are positive.
            if (annoId > 0)
            {
                IAnnotation anno = book.UserContent.GetAnnotation(annoId);
                if (anno == null) throw new Exception("Annotation was not found!");   //Return error if no annotation found

                // Materialised so that the spine ids written below stay on the same range objects
                // that are sorted and read afterwards.
                List<IAnnotationRange> ranges = book.UserContent.GetAnnotationRangesForAnnotation(anno.Id).ToList();

                //map spine ids to the ranges seeing as the model doesn't take care of it for us
                foreach (IAnnotationRange range in ranges)
                    if (book.MetaContent.HeaderToSpine.ContainsKey(range.DocId))
                        range.Spine = book.MetaContent.HeaderToSpine[range.DocId];

                // Ranges whose head has no spine mapping keep whatever Spine value they already
                // had, so their sort position depends on that value.
                ranges.Sort((x1, x2) => x1.Spine.CompareTo(x2.Spine)); //sorting by our mapped spine ids

                // An annotation with no ranges makes First throw here.
                int firstDoc = ranges.First().DocId;    //The first document that contains the annotation
                int lastDoc = ranges.Last().DocId;      //The last document that contains the annotation

                // When the first range's head has no spine mapping, the preview is built around
                // that head's parent with no annotation ranges, and the annotated document is
                // rendered separately as a popup with the annotation highlighted; otherwise popup
                // stays null.
                if (!book.MetaContent.HeaderToSpine.ContainsKey(ranges.First().DocId))  //Workaround for missing spine mapping bug that results in an exception
                {
                    var head = book.MetaContent.GetHeader(ranges.First().DocId);    //Get the header of the first document
                    var parentHead = head.Parent;
                    // The parent is both the first and the last document, so context comes from
                    // its neighbours; the parent itself must have a spine mapping.
                    parents = InternalBuildPreview(parentHead, parentHead, new List<IAnnotationRange> { });    //Build the preview content using the parent document    
                    popup = InternalBuildPopup(ranges.First());
                }
                else
                    parents = InternalBuildPreview(firstDoc, lastDoc, ranges);  //Build the preview content using the annotation documents
            }
            else if (faveId > 0)
            {
                IFavourite fave = book.UserContent.GetFavourite(faveId);
                if (fave == null) throw new Exception("Favourite was not found!"); //Return error if no fave found

                // A favourite lives in a single document, so the preview's first and last
                // documents are the same.
                var firstDoc = fave.DocumentId;    //The first document containing the fave
                var lastDoc = fave.DocumentId;     //The last document containing the fave

                if (!book.MetaContent.HeaderToSpine.ContainsKey(fave.DocumentId))    //Workaround for missing spine mapping bug that results in an exception
                {
                    var head = book.MetaContent.GetHeader(fave.DocumentId);   //Get the header of the first document
                    var parentHead = head.Parent;
                    parents = InternalBuildPreview(parentHead, parentHead, new List<IAnnotationRange> { });              //Build the preview content using the parent document
                    // The popup goes through the boolean overload, so it is rendered with general
                    // highlights.
                    popup = InternalBuildPopup(fave.DocumentId, false);
                }
                else
                    parents = InternalBuildPreview(firstDoc, lastDoc, new List<IAnnotationRange> { });  //Build the preview using the documents that contain the fave
            }
            else
            {
                // Reached when neither id is positive.
                throw new Exception("Request was invalid!");    //Return error if request is invalid
            }

            // First and Last read the list built by InternalBuildPreview, which always holds at
            // least the preceding document and one main document.
            parents.First().IsFirstContent = true;  //Mark the first document so that the client can scroll up if necessary.
            parents.Last().IsLastContent = true;    //Mark the last document so that the client can scroll down if necessary.
            // popup is null unless one of the spine-mapping fallbacks above was taken.
            return new Tuple<IEnumerable<IReaderStat>, IReaderStat>(parents, popup);    //Send everything back to the client
        }

        /// <summary>
        /// Build the preview content for a user content item (annotation or favourite)
        /// </summary>
        /// <param name="firstDoc">The first document</param>
        /// <param name="lastDoc">The last document</param>
        /// <param name="ranges">The annotation ranges</param>
        /// <returns>Returns a list of <see cref="ReaderStat" />s to be sent to the client for rendering as preview content</returns>
        private List<ReaderStat> InternalBuildPreview(int firstDoc, int lastDoc, IEnumerable<IAnnotationRange> ranges)
        {
            // Documents are added in display order: one preceding context document; then either
            // one main document per range, each highlighted only with its annotation, or firstDoc
            // alone when there are no ranges; then the following context documents.
            List<ReaderStat> parents = new List<ReaderStat>();

            #region Preceding Doc
            /*
            This doc is to add visual context for the 2nd doc in the parent preview
            e.g. "You will" starts a sentence that carries on in doc 2
            If this doc isn't in place, the sentence would look incomplete. */
            int prevHeadId = book.MetaContent.HeaderToSpine[firstDoc] > book.MetaContent.MinSpineId ? book.MetaContent.SpineToHeader[book.MetaContent.HeaderToSpine[firstDoc] - 1] : 1;
            // prevHeadId is the head one spine before firstDoc, or head id 1 when firstDoc is at
            // the lowest spine; e.g. firstDoc at spine 7 gives the head at spine 6. The
            // two-argument call binds to GetNewDocument(int, bool canManageContentReview), so this
            // document is rendered with highlights and with content-review mode off.
            parents.Add(GetNewDocument(prevHeadId, false) as ReaderStat);
            #endregion

            #region Main Docs
            // We add in our main docs, which are tied to the annotation (if it exists)
            if (ranges.Any())
                foreach (var range in ranges)
                    parents.Add(GetNewDocument(range.DocId, range.AnnoId) as ReaderStat);
            else
                parents.Add(GetNewDocument(firstDoc, false) as ReaderStat);

            #endregion

            #region Suceeding Doc
            /*
            This doc is to add visual context for unfinished sentences. 
            e.g. "You will protect the King, the Queen, and" ends in this doc
            If this isn't here, it may look unfinished. */
            for (int j = 1; j < 3; j++)
            {
                // j takes the values 1 and 2, adding up to two following documents and stopping at
                // MaxSpineId; e.g. lastDoc at spine 9 with MaxSpineId 10 adds only spine 10.
                if (book.MetaContent.HeaderToSpine[lastDoc] + j > book.MetaContent.MaxSpineId) break; // if we've reached the end of the spines, break out of this loop

                int nextHeadId = book.MetaContent.SpineToHeader[book.MetaContent.HeaderToSpine[lastDoc] + j];
                parents.Add(GetNewDocument(nextHeadId, false) as ReaderStat);
            }
            #endregion

            return parents;
        }

        /// <summary>
        /// Builds the selected annotation highlights
        /// </summary>
        /// <param name="range">The annotation range for the selected annotation.</param>
        /// <returns>A fully highlighted child-selected <see cref="ReaderStat"/></returns>
        private ReaderStat InternalBuildPopup(IAnnotationRange range)
        {
            // Highlights only the given annotation, in the range's document.
            return InternalBuildPopup(range.DocId, range.AnnoId);
        }

        /// <summary>
        /// Binds to GetNewDocument(int, bool canManageContentReview), so shouldHighlight is passed
        /// as the content-review flag and highlights are always applied.
        /// </summary>
        private ReaderStat InternalBuildPopup(int documentId, bool shouldHighlight) => GetNewDocument(documentId, shouldHighlight) as ReaderStat;
        private ReaderStat InternalBuildPopup(int documentId, int annoId) => GetNewDocument(documentId, annoId) as ReaderStat;

        /// <summary>
        /// Returns the parent document of a IContentSegment
        /// </summary>
        /// <param name="popup">The document to find the parent of</param>
        /// <param name="canManageContentReview">Whether or not the document is in a mode where content review notes can be viewed/managed</param>
        /// <returns></returns>
        public IContentSegment GetParentDoc(IContentSegment popup, bool canManageContentReview)
        {
            // Loads the popup's parent head with highlights and wraps it as a content segment
            // carrying favourites, notes and global notes.
            return CreateContentSegment(GetNewDocument(book.MetaContent.GetHeader(popup.HeadId).Parent, canManageContentReview));
        }

        /// <summary>
        /// Counts the terms within the given inflated filter.
        /// </summary>
        /// <param name="inflatedFilter">The inflated filter.</param>
        /// <returns></returns>
        public int CountTerms(HashSet<int> inflatedFilter)
        {
            // Each header's last document position is taken as its term count; e.g. headers with
            // 120 and 80 give 200.
            int totalTerms = 0;

            // Every id in the filter must have an entry in AllLastDocPositions.
            foreach (int headerId in inflatedFilter) totalTerms += book.MetaContent.AllLastDocPositions[headerId];

            return totalTerms;
        }

        /// <summary>
        /// Counts the terms within the given inflated filter.
        /// </summary>
        /// <param name="inflatedFilter">The inflated filter.</param>
        /// <param name="maxTerms">Break the loop if exceeded</param>
        /// <returns></returns>
        public int CountTerms(HashSet<int> inflatedFilter, int maxTerms)
        {
            int totalTerms = 0;

            foreach (int headerId in inflatedFilter)
            {
                totalTerms += book.MetaContent.AllLastDocPositions[headerId];
                // The check runs after the addition, so the result can exceed maxTerms: with
                // maxTerms 1000 and counts of 600 then 500, the loop stops at 1100. The set's
                // enumeration order decides which headers are counted first.
                if (totalTerms > maxTerms) break;
            }

            return totalTerms;
        }

        /// <summary>
        /// Returns an <see cref="HashSet{T}"/> of document ids based on a start and end docId.
        /// </summary>
        /// <param name="dataFirstDocId">The starting document id.</param>
        /// <param name="dataSecondDocId">The ending document id.</param>
        /// <param name="versionRef">The guid to use if there's an exception on GetDocumentIDsWithinRange</param>
        /// <returns>Returns an <see cref="HashSet{T}"/> of document ids within a given range</returns>
        public HashSet<int> GetDocumentIDsWithinRange(int dataFirstDocId, int dataSecondDocId, Guid versionRef)
        {
            // Both end ids are always included, even when a spine lookup in between fails.
            HashSet<int> docIds = new HashSet<int>();

            docIds.Add(dataFirstDocId);
            docIds.Add(dataSecondDocId);

            // Both ids must have spine mappings, because the indexer is used without a check.
            int cornerSpine1 = book.MetaContent.HeaderToSpine[dataFirstDocId], cornerSpine2 = book.MetaContent.HeaderToSpine[dataSecondDocId];
            // Steps upward from the first spine until it equals the second and excludes the
            // second, whose id was already added; e.g. spines 3 and 6 visit 3, 4 and 5. Because it
            // only steps upward, the first spine is expected not to exceed the second.
            for (int i = cornerSpine1; i != cornerSpine2; ++i)
            {
                if (book.MetaContent.SpineToHeader.ContainsKey(i))
                {
                    docIds.Add(book.MetaContent.SpineToHeader[i]);
                }
                else
                {
                    // Gaps in the spine map are logged and skipped; versionRef is used only in
                    // this message.
                    Service.Log.ErrorFormat(
                        "Could not find spine {0} for version ref {1}. Original doc range was {2} to {3} which translated to spine range {4} to {5}. There may be missing spine entries...",
                        i,
                        versionRef.ToString(),
                        dataFirstDocId,
                        dataSecondDocId,
                        book.MetaContent.HeaderToSpine[dataFirstDocId],
                        cornerSpine2);
                }
            }

            return docIds;
        }

        /// <summary>
        /// Get the document ID of the first document that contains the annotation
        /// </summary>
        /// <param name="requestAnnoId">The annotation ID</param>
        /// <returns>The document ID of the first document that has the annotation.
        /// If no document is found, it will return <c>-1</c></returns>
        public int GetFirstAnnotationHead(int requestAnnoId)
        {
            // Takes the first range in the model's order, which is not sorted by spine as it is in
            // GetUCPreview.
            var range = book.UserContent.GetAnnotationRangesForAnnotation(requestAnnoId).FirstOrDefault();

            if (range != null)
                return range.DocId;

            // -1 signals that the annotation has no ranges.
            return -1;
        }

        /// <summary>
        /// Gets the ID of the first favourite
        /// </summary>
        /// <param name="requestFavId">The favourite ID</param>
        /// <returns>The ID of the first favourite that has the annotation.
        /// If nothing is found, it will return <c>-1</c></returns>
        public int GetFirstFavouriteHead(int requestFavId)
        {
            // -1 when there is no favourite with that id; otherwise its single document id is
            // returned.
            var fave = book.UserContent.GetFavourite(requestFavId);

            if (fave != null)
                return fave.DocumentId;
                
            return -1;
        }
    }
}
