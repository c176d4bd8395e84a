/*
 * Keeps the results of the last search run on one open book. DoSearch takes the combined token the
 * parser built and the documents the search was limited to, and from the token's hit ranges and
 * score data works out the hit headers: in spine order, ranked by score, and as a table of contents
 * (each hit header with its ancestors, which count their hit children). The reading view asks it for
 * the hits of a page (ranges to highlight, spineless hits such as footnotes, hit notes) and for the
 * next or previous hit document; the result list asks for hit positions, notes and term counts.
 * Before a search, and after ClearSearch, there are no hits and every answer is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROZA.Common;
using RALROZA.Interfaces;
using RALROZA.Model.Interfaces.Community;
using RALROZA.Model.Interfaces.MetaContent;
using RALROZA.Search.Interfaces;
using RALROZA.Utility;

namespace RALROZA.Search.Implementation
{
    public class SearchResultsManager : ISearchResultsManager
    {
        private readonly ILogManager logger;

        private IBookClass book;

        private double maxScore;

        public IComplexToken ComplexToken { get; private set; }

        public HashSet<int> Results { get; private set; } = new HashSet<int>();

        public List<IExtendedHeader> rankedResults { get; private set; } = new List<IExtendedHeader>();

        public List<IExtendedHeader> spinedResults { get; private set; } = new List<IExtendedHeader>();

        public Dictionary<int, IExtendedHeader> TocResults { get; private set; } = new Dictionary<int, IExtendedHeader>();

        public ICollection<IUserFormSubmissionViewModel> userFormResults { get; private set; } = new List<IUserFormSubmissionViewModel>();

        public SearchResultsManager(ILogManager logManager)
        {
            logger = logManager;
        }

        public void LoadBook(IBookClass book)
        {
            this.book = book;
        }

        public void ClearSearch()
        {
            ComplexToken = null;
            maxScore = 0;
            Results = new HashSet<int>();
            rankedResults = new List<IExtendedHeader>();
            spinedResults = new List<IExtendedHeader>();
            TocResults = new Dictionary<int, IExtendedHeader>();
            userFormResults = new List<IUserFormSubmissionViewModel>();
        }

        /// <summary>
        /// A header is a hit when the token has ranges or score data for it, or lists it as a hit
        /// document, and it lies in the filter (a null or empty filter keeps every header). Hit
        /// headers with a spine entry are the results; a hit without one (a footnote, for example)
        /// is kept in Results so that the page that owns it can highlight it. Returns the spined
        /// results.
        /// </summary>
        public IEnumerable<IExtendedHeader> DoSearch(IComplexToken token, HashSet<int> filter)
        {
            ClearSearch();
            if (token == null) return spinedResults;
            ComplexToken = token;

            var hitHeads = new HashSet<int>(token.HitDocs ?? new HashSet<int>());
            foreach (var headers in token.RangesByRangeGroupingThenHeaders.Values)
            {
                hitHeads.UnionWith(headers.Where(x => x.Value != null && x.Value.Count > 0).Select(x => x.Key));
            }
            hitHeads.UnionWith(token.ScoreDataByHeader.Keys);
            if (filter != null && filter.Count > 0)
            {
                hitHeads.IntersectWith(filter);
            }
            Results = hitHeads;

            var headerToSpine = book.MetaContent.HeaderToSpine;
            foreach (var headId in hitHeads)
            {
                if (!headerToSpine.ContainsKey(headId)) continue;

                var header = book.MetaContent.GetHeader(headId);
                if (header == null) continue;

                header.SpineId = headerToSpine[headId];
                header.IsHit = true;
                header.HitCount = GetHeaderHitTermCount(headId);
                header.Score = token.ScoreDataByHeader.TryGetValue(headId, out var scoreData) && scoreData.Score > 0
                    ? scoreData.Score
                    : header.HitCount;
                spinedResults.Add(header);
            }

            spinedResults = spinedResults.OrderBy(x => x.SpineId).ToList();
            rankedResults = spinedResults.OrderByDescending(x => x.Score).ThenBy(x => x.SpineId).ToList();
            maxScore = rankedResults.Count > 0 ? rankedResults[0].Score : 0;
            for (int i = 0; i < rankedResults.Count; i++)
            {
                rankedResults[i].Rank = i + 1;
            }

            BuildTocResults();

            logger?.Info("Search found " + spinedResults.Count + " hit documents.");
            return spinedResults;
        }

        /// <summary>
        /// Each hit header and all its ancestors; an ancestor's ChildrenHitCount counts the hit
        /// headers below it.
        /// </summary>
        private void BuildTocResults()
        {
            foreach (var hit in spinedResults)
            {
                if (!TocResults.ContainsKey(hit.Id)) TocResults.Add(hit.Id, hit);

                var visited = new HashSet<int> { hit.Id };
                var parentId = hit.Parent;
                while (parentId > 0 && visited.Add(parentId))
                {
                    if (!TocResults.TryGetValue(parentId, out var parent))
                    {
                        parent = book.MetaContent.GetHeader(parentId);
                        if (parent == null) break;
                        parent.ChildrenHitCount = 0;
                        TocResults.Add(parentId, parent);
                    }
                    parent.ChildrenHitCount++;
                    parentId = parent.Parent;
                }
            }
        }

        private int SpineOf(int headId)
        {
            return book != null && book.MetaContent.HeaderToSpine.TryGetValue(headId, out var spine) ? spine : -1;
        }

        /// <summary>
        /// The hit document after the current one in spine order. Past the last hit it gives the first
        /// hit when wrap is set, 0 otherwise.
        /// </summary>
        public int NextHitDoc(int currentHeadId, bool wrap = false)
        {
            if (spinedResults.Count == 0) return 0;
            var current = SpineOf(currentHeadId);
            var next = spinedResults.FirstOrDefault(x => x.SpineId > current);
            if (next != null) return next.Id;
            return wrap ? spinedResults[0].Id : 0;
        }

        /// <summary>
        /// The hit document before the current one in spine order. Before the first hit it gives the
        /// last hit when wrap is set, 0 otherwise.
        /// </summary>
        public int PrevHitDoc(int currentHeadId, bool wrap = false)
        {
            if (spinedResults.Count == 0) return 0;
            var current = SpineOf(currentHeadId);
            if (current < 0) current = int.MaxValue;
            var prev = spinedResults.LastOrDefault(x => x.SpineId < current);
            if (prev != null) return prev.Id;
            return wrap ? spinedResults[spinedResults.Count - 1].Id : 0;
        }

        public bool IsNoteHit(int headId, int annotationId)
        {
            return ComplexToken != null
                && ComplexToken.ScoreDataByHeader.TryGetValue(headId, out var scoreData)
                && scoreData.Notes.Any(x => x.NoteId == annotationId);
        }

        /// <summary>
        /// One hit range per occurrence of a search term in the header, covering the whole word, with
        /// the header id as its hit id. termToDocs are the occurrences of the token's terms the page
        /// found; only those in this header count.
        /// </summary>
        public IEnumerable<IRange> GetHighlightRangesForHeader(IHeader header, IEnumerable<ITermToDoc> termToDocs)
        {
            var ranges = new List<IRange>();
            if (ComplexToken == null || header == null || termToDocs == null || !Results.Contains(header.Id)) return ranges;

            var occurrences = termToDocs.Where(x => x.HeadId == header.Id && ComplexToken.Terms.Contains(x.TermId)).ToList();
            if (occurrences.Count == 0) return ranges;

            var lengths = book.MetaContent.GetTerms(occurrences.Select(x => x.TermId).Distinct())
                .GroupBy(x => x.Id)
                .ToDictionary(x => x.Key, x => x.First().Value?.Length ?? 0);

            foreach (var occurrence in occurrences.OrderBy(x => x.Position))
            {
                lengths.TryGetValue(occurrence.TermId, out var length);
                ranges.Add(new HitRange(header.Id, new Position(occurrence.Position, 0), new Position(occurrence.Position, length)));
            }
            return ranges;
        }

        /// <summary>
        /// The hit headers without a spine entry that belong to this page.
        /// </summary>
        public HashSet<int> GetSpinelessHitsForHeader(int headId)
        {
            var hits = new HashSet<int>();
            if (ComplexToken == null || Results.Count == 0) return hits;

            hits.UnionWith(book.MetaContent.GetSpinelessHeadersForOwners(new[] { headId }).Where(x => Results.Contains(x)));
            return hits;
        }

        /// <summary>
        /// The header's hit term count from its score data, or else the number of hit ranges the
        /// token holds for it.
        /// </summary>
        public int GetHeaderHitTermCount(int headId)
        {
            if (ComplexToken == null) return 0;
            if (ComplexToken.ScoreDataByHeader.TryGetValue(headId, out var scoreData) && scoreData.HitTermCount > 0)
            {
                return scoreData.HitTermCount;
            }
            return ComplexToken.RangesByRangeGroupingThenHeaders.Values
                .Where(x => x.ContainsKey(headId) && x[headId] != null)
                .Sum(x => x[headId].Count);
        }

        /// <summary>
        /// The score relative to the best score of the search, from 0 to 1.
        /// </summary>
        public double GetScoreRevelancyFactor(double score)
        {
            return maxScore <= 0 ? 0 : Math.Min(1.0, score / maxScore);
        }

        /// <summary>
        /// The term positions of the header's hits, in order: from its score data, or else the
        /// starts of the token's hit ranges in it.
        /// </summary>
        public IEnumerable<int> GetHeaderHitPositions(int headId)
        {
            if (ComplexToken == null) return new int[0];
            if (ComplexToken.ScoreDataByHeader.TryGetValue(headId, out var scoreData) && scoreData.HitIndexes.Count > 0)
            {
                return scoreData.HitIndexes.OrderBy(x => x).ToList();
            }
            return ComplexToken.RangesByRangeGroupingThenHeaders.Values
                .Where(x => x.ContainsKey(headId) && x[headId] != null)
                .SelectMany(x => x[headId])
                .Where(x => x.Start != null && x.Start.TermIndex >= 0)
                .Select(x => x.Start.TermIndex)
                .Distinct()
                .OrderBy(x => x)
                .ToList();
        }

        public IEnumerable<ScorableNote> GetHeaderHitNotes(int headId)
        {
            if (ComplexToken != null && ComplexToken.ScoreDataByHeader.TryGetValue(headId, out var scoreData))
            {
                return scoreData.Notes.ToList();
            }
            return new List<ScorableNote>();
        }

        /// <summary>
        /// Ranges for an excerpt made of the given terms (Id is the term's position, Value its text),
        /// in the excerpt's own word numbering: one range over each hit position's word.
        /// </summary>
        public IEnumerable<IRange> GetHighlightRangeForPositionedTerms(int headId, int[] positions, IEnumerable<IIntValuePair> terms)
        {
            var ranges = new List<IRange>();
            if (positions == null || terms == null) return ranges;

            var ordered = terms.OrderBy(x => x.Id).ToList();
            var hitPositions = new HashSet<int>(positions);
            for (int i = 0; i < ordered.Count; i++)
            {
                if (hitPositions.Contains(ordered[i].Id))
                {
                    ranges.Add(new HitRange(headId, new Position(i, 0), new Position(i, ordered[i].Value?.Length ?? 0)));
                }
            }
            return ranges;
        }
    }
}
