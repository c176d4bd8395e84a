/*
 * Holds the combined hits of one query expression for a book and combines two such expressions in
 * place: intersection for AND-like operators, merge for OR and removal for NOT. Hit ranges are
 * kept per range group and then per section header. When an intersection or removal picks a
 * section, ranges touching the section's absolute start or end are followed into the previous or
 * next section in spine order, recursively, so a hit spanning sections is kept whole. Score data
 * is kept per header and trimmed to five hit positions and five notes. Each combining call
 * replaces this token's range dictionary with a newly built one and leaves the other token's
 * dictionaries unassigned.
 */
using RALROZA.Common;
using RALROZA.Interfaces;
using RALROZA.Search.Interfaces;
using RALROZA.Utility;
using RALROZA.Utility.Enums;
using RALROZA.Utility.Interfaces;

namespace RALROZA.Search.Implementation
{
    public class ComplexToken : IComplexToken
    {
        /// <summary>
        /// Upper bound used by AddPositionInHeader and AddNoteInHeader; CombineScore trims with it
        /// too.
        /// </summary>
        public const int MAX_HITINDEXES = 5;
        /// <summary>
        /// Backing field for QueryTokens; it is written only through the property setter, which
        /// keeps charaterCount in step with it.
        /// </summary>
        private List<IQueryToken> queryTokens;
        /// <summary>
        /// Sum of the Token string lengths, recomputed whenever QueryTokens is assigned and exposed
        /// through CharacterCount.
        /// </summary>
        private int charaterCount;

        /// <summary>
        /// Chains to the full constructor with no tokens and parse state NONE, so CharacterCount
        /// starts at 0.
        /// </summary>
        public ComplexToken()
            : this(ParseResult.NONE) { }
        public ComplexToken(ParseResult parseState)
            : this(null, parseState) { }
        /// <summary>
        /// Every collection starts empty, so a new token adds no headers, scores or terms to a
        /// combination until it is filled.
        /// </summary>
        public ComplexToken(List<IQueryToken> tokens, ParseResult parseState)
        {
            QueryTokens = tokens;
            ParseState = parseState;
            Terms = new HashSet<int>();
            HitDocs = new HashSet<int>();
            RelatedTermsForRangeGrouping = new Dictionary<int, Dictionary<int, string>>();
            RangesByRangeGroupingThenHeaders = new Dictionary<int, Dictionary<int, List<IHitConnectorRange>>>();
            ScoreDataByHeader = new Dictionary<int, IScoreData>();
        }

        public Dictionary<int, Dictionary<int, string>> RelatedTermsForRangeGrouping { get; set; }
        /// <summary>
        /// Range group id, then section header id, mapped to the hit ranges in that section; a null
        /// list is kept as a value and is copied through by CopyHeaderRanges.
        /// </summary>
        public Dictionary<int, Dictionary<int, List<IHitConnectorRange>>> RangesByRangeGroupingThenHeaders { get; set; }
        /// <summary>
        /// Header id mapped to its scoring data; the combining methods rebuild or extend it to
        /// match the headers kept in the ranges.
        /// </summary>
        public Dictionary<int, IScoreData> ScoreDataByHeader { get; set; }
        public HashSet<int> Terms { get; set; }
        public ParseResult ParseState { get; set; }
        public HashSet<int> HitDocs { get; set; }
        public bool IsCommunity { get; set; }

        //CONTAIN操作専用 
        public void IntersectWith(IComplexToken other, IBookClass book)
        {
            ///AndとNearの場合、この２つになる。同じなのでここで一緒にやってしまう。
            Terms.UnionWith(other.Terms);
            // A related term of the other token is copied only when its term id is now in Terms,
            // and an entry already present here keeps its existing text.
            foreach (var rangeGroup in other.RelatedTermsForRangeGrouping.Keys)
            {
                if (!RelatedTermsForRangeGrouping.ContainsKey(rangeGroup)) RelatedTermsForRangeGrouping.Add(rangeGroup, new());
                foreach (var relTerm in other.RelatedTermsForRangeGrouping[rangeGroup].Keys)
                {
                    if (Terms.Contains(relTerm))
                    {
                        if (!RelatedTermsForRangeGrouping[rangeGroup].ContainsKey(relTerm))
                            RelatedTermsForRangeGrouping[rangeGroup].Add(relTerm, other.RelatedTermsForRangeGrouping[rangeGroup][relTerm]);
                    }
                }
            }

            // Intersection works per header and ignores range groups: only headers that have
            // ranges in both tokens, in any group, survive, plus the neighbouring sections reached
            // by continuation.
            var otherRange = new HashSet<int>();
            foreach (var headers in other.RangesByRangeGroupingThenHeaders.Values) otherRange.UnionWith(headers.Keys);

            var seenRange = new HashSet<int>();
            foreach (var headers in RangesByRangeGroupingThenHeaders.Values) seenRange.UnionWith(headers.Keys);

            seenRange.IntersectWith(otherRange);//共通した領域のみを調べる


            // The result is built fresh, first from the other token's ranges and then from this
            // token's, so for a shared header the other's ranges come first; lists are appended
            // without removing duplicates.
            var newHitConnectors = new Dictionary<int, Dictionary<int, List<IHitConnectorRange>>>();
            foreach (var otherRangeGroup in other.RangesByRangeGroupingThenHeaders.Keys)
            {
                foreach (var otherContentSegment in other.RangesByRangeGroupingThenHeaders[otherRangeGroup].Keys)
                {
                    if (seenRange.Contains(otherContentSegment))
                    {
                        //識別データ追加
                        CopyHeaderRangesWithContinuations(newHitConnectors, other.RangesByRangeGroupingThenHeaders, otherRangeGroup, otherContentSegment, book);
                    }
                }

            }
            foreach (var seenRangeGroup in RangesByRangeGroupingThenHeaders.Keys)
            {
                foreach (var seenContentSegment in RangesByRangeGroupingThenHeaders[seenRangeGroup].Keys)
                {
                    if (seenRange.Contains(seenContentSegment))
                    {
                        //識別データ追加
                        CopyHeaderRangesWithContinuations(newHitConnectors, RangesByRangeGroupingThenHeaders, seenRangeGroup, seenContentSegment, book);
                    }
                }
            }


            // After this swap, headers reached only through continuation into a neighbour are also
            // keys of the result and get score entries below.
            RangesByRangeGroupingThenHeaders = newHitConnectors;
            //データ更新
            var newScoreData = new Dictionary<int, IScoreData>();
            // Scores are rebuilt for every header that still has ranges. For example, header 12
            // scored in both tokens gets the two combined, header 13 scored only in the other
            // token takes that object unchanged, and a header scored in neither gets no entry.
            var contentSegments = new HashSet<int>();
            foreach (var rg in RangesByRangeGroupingThenHeaders.Keys) contentSegments.UnionWith(RangesByRangeGroupingThenHeaders[rg].Keys);
            foreach (var contentSegment in contentSegments)
            {
                var seenScore = ScoreDataByHeader.ContainsKey(contentSegment);
                var otherScore = other.ScoreDataByHeader.ContainsKey(contentSegment);
                if (seenScore && otherScore)
                {
                    // CombineScore changes this token's score object and returns that same object.
                    newScoreData.Add(contentSegment,
                        CombineScore(ScoreDataByHeader[contentSegment], other.ScoreDataByHeader[contentSegment])
                        );
                }
                else
                {
                    if (seenScore)
                        newScoreData.Add(contentSegment, ScoreDataByHeader[contentSegment]);
                    else if (otherScore)
                        newScoreData.Add(contentSegment, other.ScoreDataByHeader[contentSegment]);
                }

            }

            ScoreDataByHeader = newScoreData;
        }
        /// <summary>
        /// Changes this instance and returns it for chaining; no copy is made.
        /// </summary>
        public IComplexToken Intersect(IComplexToken other, IBookClass book)
        {
            IntersectWith(other, book);
            return this;
        }

        //OR検索専用
        public IComplexToken Merge(IComplexToken other, IBookClass book)
        {
            // Changes this instance and returns it for chaining; no copy is made.
            MergeWith(other, book);
            return this;
        }

        /// <summary>
        /// Unlike IntersectWith, every header of both tokens is kept, and continuation into
        /// neighbouring sections is not followed because each section's list is copied on its own.
        /// </summary>
        public void MergeWith(IComplexToken other, IBookClass book)
        {
            ///OR検索の場合、Rangeは即時変換に変更
            Terms.UnionWith(other.Terms);

            foreach (var rangeGroup in other.RelatedTermsForRangeGrouping.Keys)
            {
                if (!RelatedTermsForRangeGrouping.ContainsKey(rangeGroup)) RelatedTermsForRangeGrouping.Add(rangeGroup, new());
                foreach (var relTerm in other.RelatedTermsForRangeGrouping[rangeGroup].Keys)
                {
                    if (Terms.Contains(relTerm))
                    {
                        if (!RelatedTermsForRangeGrouping[rangeGroup].ContainsKey(relTerm))
                            RelatedTermsForRangeGrouping[rangeGroup].Add(relTerm, other.RelatedTermsForRangeGrouping[rangeGroup][relTerm]);
                    }
                }
            }

            // For each group and header, the other token's ranges are appended before this
            // token's.
            var newHitConnectors = new Dictionary<int, Dictionary<int, List<IHitConnectorRange>>>();
            foreach (var otherRangeGroup in other.RangesByRangeGroupingThenHeaders.Keys)
            {
                foreach (var otherContentSegment in other.RangesByRangeGroupingThenHeaders[otherRangeGroup].Keys)
                {
                    CopyHeaderRanges(newHitConnectors, other.RangesByRangeGroupingThenHeaders, otherRangeGroup, otherContentSegment, book);
                }
            }
            foreach (var seenRangeGroup in RangesByRangeGroupingThenHeaders.Keys)
            {
                foreach (var seenContentSegment in RangesByRangeGroupingThenHeaders[seenRangeGroup].Keys)
                {
                    CopyHeaderRanges(newHitConnectors, RangesByRangeGroupingThenHeaders, seenRangeGroup, seenContentSegment, book);
                }
            }
            // Scores are folded into the existing dictionary rather than rebuilt. A header that is
            // new here stores the other's score object itself, so later combines on this token
            // also change the object the other token holds.
            foreach (var headId in other.ScoreDataByHeader.Keys)
            {
                SumScore(headId, other.ScoreDataByHeader[headId]);
            }

            RangesByRangeGroupingThenHeaders = newHitConnectors;
        }

        //NOT検索専用
        public void ExceptWith(IComplexToken other, IBookClass book)
        {
            // A null operand leaves the token unchanged.
            if (other is null) return;

            Terms.ExceptWith(other.Terms);
            // A related term found in any of the other token's range groups is removed from every
            // range group here, whichever group it came from.
            foreach (var rangeGroup in RelatedTermsForRangeGrouping.Keys)
            {
                foreach (var otherRangeGroup in other.RelatedTermsForRangeGrouping.Keys)
                {
                    foreach (var relTerm in other.RelatedTermsForRangeGrouping[otherRangeGroup].Keys)
                    {
                        if (RelatedTermsForRangeGrouping[rangeGroup].ContainsKey(relTerm))
                            RelatedTermsForRangeGrouping[rangeGroup].Remove(relTerm);
                    }
                }
            }

            // Starts from every header that has ranges in the other token, in any group.
            var excludeHeaders = new HashSet<int>();
            foreach (var headers in other.RangesByRangeGroupingThenHeaders.Values) excludeHeaders.UnionWith(headers.Keys);

            // First pass: for each excluded header that also has ranges here, CopyHeaderRangesWithContinuations
            // collects it and any neighbours reached by ranges crossing a section boundary, and
            // their ids widen the exclusion set. For example, if header 8 is excluded and a range
            // here ends at its absolute end, the next header along the spine is excluded too.
            var newHitConnectors = new Dictionary<int, Dictionary<int, List<IHitConnectorRange>>>();
            foreach (var rangeGroup in RangesByRangeGroupingThenHeaders.Keys)
            {
                newHitConnectors.Add(rangeGroup, new());
                foreach (var contentSegment in RangesByRangeGroupingThenHeaders[rangeGroup].Keys)
                {
                    if (excludeHeaders.Contains(contentSegment))
                    {
                        //識別データ追加
                        CopyHeaderRangesWithContinuations(newHitConnectors, RangesByRangeGroupingThenHeaders, rangeGroup, contentSegment, book);
                    }
                }
                excludeHeaders.UnionWith(newHitConnectors[rangeGroup].Keys);
            }

            // Second pass keeps, per range group, only the headers outside the widened exclusion
            // set; a group whose headers are all removed stays as an empty dictionary.
            var newHitConnectors2 = new Dictionary<int, Dictionary<int, List<IHitConnectorRange>>>();
            foreach (var rangeGroup in RangesByRangeGroupingThenHeaders.Keys)
            {
                newHitConnectors2.Add(rangeGroup, new());
                var remaining = RangesByRangeGroupingThenHeaders[rangeGroup]
                    .Where(x => !excludeHeaders.Contains(x.Key));
                if (remaining != null) newHitConnectors2[rangeGroup] = remaining.ToDictionary(x => x.Key, x => x.Value);
            }
            RangesByRangeGroupingThenHeaders = newHitConnectors2;
          

            // Score entries are dropped by the same widened exclusion set.
            ScoreDataByHeader = ScoreDataByHeader.Where(x => !excludeHeaders.Contains(x.Key)).ToDictionary(x => x.Key, x => x.Value);

        }
        /// <summary>
        /// Changes this instance and returns it for chaining; no copy is made.
        /// </summary>
        public IComplexToken Except(IComplexToken token2, IBookClass book)
        {
            ExceptWith(token2, book);
            return this;
        }

        /// <summary>
        /// Copies one header's range list from source into target and creates the group and header
        /// entries as needed. A null source list sets the target entry to null. A later call for
        /// the same key with a non-null list replaces that null with a new list before appending.
        /// The book parameter is not read.
        /// </summary>
        private void CopyHeaderRanges(Dictionary<int, Dictionary<int, List<IHitConnectorRange>>> target
                                       , Dictionary<int, Dictionary<int, List<IHitConnectorRange>>> source, int rangeGroup, int contentSegment, IBookClass book)
        {
            if (!target.ContainsKey(rangeGroup))
            {
                target.Add(rangeGroup, new());
            }
            if (!target[rangeGroup].ContainsKey(contentSegment))
            {
                target[rangeGroup].Add(contentSegment, new());
            }
            if (target[rangeGroup][contentSegment] == null) target[rangeGroup][contentSegment] = new();
            if (source[rangeGroup][contentSegment] is not null)
            {
                target[rangeGroup][contentSegment].AddRange(source[rangeGroup][contentSegment]);
            }
            else target[rangeGroup][contentSegment] = null;// 既にコンフリクトとして掲示されているので融合する必要がない。
        }

        /// <summary>
        /// Copies the header's ranges, then gathers the ItemIds of ranges that touch the header's
        /// boundaries and follows only those ids into the neighbouring sections.
        /// </summary>
        private void CopyHeaderRangesWithContinuations(Dictionary<int, Dictionary<int, List<IHitConnectorRange>>> target
                                       , Dictionary<int, Dictionary<int, List<IHitConnectorRange>>> source, int rangeGroup, int contentSegment, IBookClass book)
        {
            CopyHeaderRanges(target, source, rangeGroup, contentSegment, book);

            HashSet<int> continuedFromPrevious = new();
            HashSet<int> continuedIntoNext = new();
            if (source[rangeGroup][contentSegment] is not null)
            {
                foreach (var range in source[rangeGroup][contentSegment])
                {
                    // The scan stops at the first range with ItemId 0, so ranges listed after it
                    // are never checked for continuation.
                    if (range.ItemId == 0)
                    {
                        //検索のときに前後につけられた追加文
                        break;
                    }
                    // A range reaches the end of the section only when its end matches
                    // Position.AbsoluteEnd in both term index and character index.
                    if (range.End.TermCharacterIndex == Position.AbsoluteEnd.TermCharacterIndex && range.End.TermIndex == Position.AbsoluteEnd.TermIndex)
                    {
                        //Rangeの終わりが、Headerの終わりに到達している場合、次の内容に継続しているとみなす。
                        //継続するRangeのヘッダーをメモに書いておく。
                        continuedIntoNext.Add(range.ItemId);
                    }
                    if (range.Start.TermCharacterIndex == Position.AbsoluteStart.TermCharacterIndex && range.Start.TermIndex == Position.AbsoluteStart.TermIndex)
                    {
                        //Rangeのスタートが、Headerの最初に到達している場合、前の内容になる
                        //継続するRangeのヘッダーをメモに書いておく。
                        continuedFromPrevious.Add(range.ItemId);
                    }
                }
            }

            //RangeGroupは前後つながっていると想定して登録する。
            if (continuedFromPrevious.Count > 0) CopyContinuedRangesBackward(target, source, rangeGroup, book.MetaContent.SpineToHeader[(book.MetaContent.HeaderToSpine[contentSegment] - 1)], book, continuedFromPrevious);
            // A neighbour is found by mapping the header to its spine index and back: for a header
            // at spine index 7, the next header is SpineToHeader[8] and the previous one, on the
            // line above, is SpineToHeader[6].
            if (continuedIntoNext.Count > 0) CopyContinuedRangesForward(target, source, rangeGroup, book.MetaContent.SpineToHeader[(book.MetaContent.HeaderToSpine[contentSegment] + 1)], book, continuedIntoNext);
        }

        /// <summary>
        /// Appends only the neighbour's ranges whose ItemId was carried over from the following
        /// section. Those that also start at Position.AbsoluteStart carry the chain one section
        /// further back, and the recursion stops when none does. Ranges are added one by one and
        /// are not merged with ranges other calls put there.
        /// </summary>
        private void CopyContinuedRangesBackward(Dictionary<int, Dictionary<int, List<IHitConnectorRange>>> target
                                       , Dictionary<int, Dictionary<int, List<IHitConnectorRange>>> source, int rangeGroup, int contentSegment, IBookClass book, HashSet<int> list)
        {
            var continuingIds = new HashSet<int>();

            // If the neighbour has no entry in this range group, or holds a null list, the chain
            // ends here and nothing is added.
            if (source[rangeGroup].ContainsKey(contentSegment) && source[rangeGroup][contentSegment] is not null)
            {
                foreach (var range in source[rangeGroup][contentSegment])
                {
                    if (list.Contains(range.ItemId))
                    {
                        if (range.Start.TermCharacterIndex == Position.AbsoluteStart.TermCharacterIndex && range.Start.TermIndex == Position.AbsoluteStart.TermIndex)
                        {
                            //Rangeのスタートが、Headerの最初に到達している場合、前の内容になる
                            //継続するRangeのヘッダーをメモに書いておく。
                            continuingIds.Add(range.ItemId);
                        }
                        if (!target.ContainsKey(rangeGroup))
                        {
                            target.Add(rangeGroup, new());
                        }
                        if (!target[rangeGroup].ContainsKey(contentSegment))
                        {
                            target[rangeGroup].Add(contentSegment, new());
                        }
                        if (target[rangeGroup][contentSegment] == null) target[rangeGroup][contentSegment] = new();
                        target[rangeGroup][contentSegment].Add(range);
                    }
                }

                if (continuingIds.Count > 0) CopyContinuedRangesBackward(target, source, rangeGroup, book.MetaContent.SpineToHeader[(book.MetaContent.HeaderToSpine[contentSegment] - 1)], book, continuingIds);
            }
        }

        /// <summary>
        /// Works like CopyContinuedRangesBackward but moves forward: ranges with a carried ItemId are
        /// appended, and those ending at Position.AbsoluteEnd carry the chain on to the following
        /// section.
        /// </summary>
        private void CopyContinuedRangesForward(Dictionary<int, Dictionary<int, List<IHitConnectorRange>>> target
                                       , Dictionary<int, Dictionary<int, List<IHitConnectorRange>>> source, int rangeGroup, int contentSegment, IBookClass book, HashSet<int> list)
        {
            var continuingIds = new HashSet<int>();

            if (source[rangeGroup].ContainsKey(contentSegment) && source[rangeGroup][contentSegment] is not null)
            {
                foreach (var range in source[rangeGroup][contentSegment])
                {
                    if (list.Contains(range.ItemId))
                    {
                        if (range.End.TermCharacterIndex == Position.AbsoluteEnd.TermCharacterIndex && range.End.TermIndex == Position.AbsoluteEnd.TermIndex)
                        {
                            //Rangeの終わりが、Headerの終わりに到達している場合、次の内容に継続しているとみなす。
                            //継続するRangeのヘッダーをメモに書いておく。
                            continuingIds.Add(range.ItemId);
                        }
                        if (!target.ContainsKey(rangeGroup))
                        {
                            target.Add(rangeGroup, new());
                        }
                        if (!target[rangeGroup].ContainsKey(contentSegment))
                        {
                            target[rangeGroup].Add(contentSegment, new());
                        }
                        target[rangeGroup][contentSegment].Add(range);
                    }
                }
                if (continuingIds.Count > 0) CopyContinuedRangesForward(target, source, rangeGroup, book.MetaContent.SpineToHeader[(book.MetaContent.HeaderToSpine[contentSegment] + 1)], book, continuingIds);
            }
        }



        /// <summary>
        /// Assigning recomputes CharacterCount from the tokens' Token lengths; for example, tokens
        /// "ab" and "cde" give 5, and null gives 0.
        /// </summary>
        public List<IQueryToken> QueryTokens
        {
            get { return queryTokens; }
            set
            {
                queryTokens = value;
                charaterCount = 0;
                if (value != null)
                {
                    foreach (var token in queryTokens)
                    {
                        charaterCount += token.Token.Length;
                    }
                }
            }
        }

        /// <summary>
        /// The first score for a header is stored by reference; later ones are merged into it and
        /// trimmed by CombineScore.
        /// </summary>
        public void SumScore(int headId, IScoreData otherHeaderScore)
        {
            if (!ScoreDataByHeader.ContainsKey(headId))
                ScoreDataByHeader.Add(headId, otherHeaderScore);
            else
                CombineScore(ScoreDataByHeader[headId], otherHeaderScore);
        }

        /// <summary>
        /// After MergeWith, keeps the five smallest hit indexes and the five notes with the
        /// smallest AnchorTerm; for example, merged indexes {40, 3, 25, 7, 12, 9} become {3, 7, 9,
        /// 12, 25}. The target is changed in place and returned.
        /// </summary>
        public IScoreData CombineScore(IScoreData target, IScoreData other)
        {
            target.MergeWith(other);

            target.HitIndexes = new HashSet<int>(target.HitIndexes.OrderBy(X => X).Take(MAX_HITINDEXES));
            target.Notes = new List<ScorableNote>(target.Notes.OrderBy(X => X.AnchorTerm).Take(MAX_HITINDEXES));
            return target;
        }



        public void AddPositionInHeader(int headId, int position) => AddPositionInHeader(headId, new[] { position });
        /// <summary>
        /// Keeps the header's hit count within MAX_HITINDEXES. With 3 stored and 4 new positions,
        /// toAdd is 7 and toTake is 2, so only the two smallest new positions are added; with 5
        /// already stored, nothing is added. The positions sequence may be enumerated more than
        /// once.
        /// </summary>
        public void AddPositionInHeader(int headId, IEnumerable<int> positions)
        {
            if (!ScoreDataByHeader.ContainsKey(headId))
                ScoreDataByHeader.Add(headId, new ScoreData());

            var toAdd = ScoreDataByHeader[headId].HitIndexes.Count + positions.Count();

            if (toAdd > MAX_HITINDEXES)
            {
                var toTake = MAX_HITINDEXES - ScoreDataByHeader[headId].HitIndexes.Count;
                if (toTake <= 0) return;
                positions = positions.OrderBy(X => X).Take(toTake);

            }
            ScoreDataByHeader[headId].AddPosition(positions);
        }

        /// <summary>
        /// A note is dropped when the header already holds MAX_HITINDEXES notes. The header entry
        /// is created first, so the header can still end up with empty score data.
        /// </summary>
        public void AddNoteInHeader(int headId, int noteId, int anchorTerm, IEnumerable<int> content, IEnumerable<int> hitIndexes)
        {
            if (!ScoreDataByHeader.ContainsKey(headId))
                ScoreDataByHeader.Add(headId, new ScoreData());

            if (ScoreDataByHeader[headId].Notes.Count + 1 > MAX_HITINDEXES) return;

            ScoreDataByHeader[headId].AddNote(noteId, anchorTerm, content, hitIndexes);
        }

        /// <summary>
        /// Overwrites Score and HitTermCount and creates empty score data when the header is new;
        /// hit positions and notes stay as they are.
        /// </summary>
        public void SetHeaderScore(int headId, double score, int hitTermCount)
        {
            if (!ScoreDataByHeader.ContainsKey(headId))
            {
                ScoreDataByHeader[headId] = new ScoreData();
            }
            ScoreDataByHeader[headId].Score = score;
            ScoreDataByHeader[headId].HitTermCount = hitTermCount;
        }

        /// <summary>
        /// Ranges are cloned one by one through ICloneable and score data through Clone;
        /// related-term dictionaries are copied with their strings, and Terms is a new set. The
        /// query token list itself is shared with the original, and HitDocs is not copied, so the
        /// clone starts with an empty HitDocs.
        /// </summary>
        public ComplexToken Clone()
        {
            return new ComplexToken(queryTokens, ParseState)
            {
                RangesByRangeGroupingThenHeaders = RangesByRangeGroupingThenHeaders.ToDictionary(X => X.Key, X => X.Value.ToDictionary(Z => Z.Key, Z => Z.Value?.Select(X => ((ICloneable)X).Clone()).OfType<IHitConnectorRange>().ToList())),
                RelatedTermsForRangeGrouping = RelatedTermsForRangeGrouping.ToDictionary(X => X.Key, X => X.Value.ToDictionary(Z => Z.Key, Z => Z.Value)),
                ScoreDataByHeader = ScoreDataByHeader.ToDictionary(X => X.Key, X => (X.Value.Clone()) as IScoreData),
                Terms = new HashSet<int>(Terms),
                IsCommunity = IsCommunity
            };
        }

        public int CharacterCount { get => charaterCount; }
    }
}
