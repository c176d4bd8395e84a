using System.Collections.Generic;
using RALROZA.Common;
using RALROZA.Interfaces;
using RALROZA.Utility.Enums;
using RALROZA.Utility.Interfaces;

namespace RALROZA.Search.Interfaces
{
    /// <summary>
    /// The hits of one query expression in a book: terms, hit documents, hit ranges per range group
    /// and header, scores per header, and the operators that combine two expressions.
    /// </summary>
    public interface IComplexToken
    {
        Dictionary<int, Dictionary<int, string>> RelatedTermsForRangeGrouping { get; set; }

        Dictionary<int, Dictionary<int, List<IHitConnectorRange>>> RangesByRangeGroupingThenHeaders { get; set; }

        Dictionary<int, IScoreData> ScoreDataByHeader { get; set; }

        HashSet<int> Terms { get; set; }

        ParseResult ParseState { get; set; }

        HashSet<int> HitDocs { get; set; }

        bool IsCommunity { get; set; }

        List<IQueryToken> QueryTokens { get; set; }

        int CharacterCount { get; }

        void IntersectWith(IComplexToken other, IBookClass book);

        IComplexToken Intersect(IComplexToken other, IBookClass book);

        IComplexToken Merge(IComplexToken other, IBookClass book);

        void MergeWith(IComplexToken other, IBookClass book);

        void ExceptWith(IComplexToken other, IBookClass book);

        IComplexToken Except(IComplexToken token2, IBookClass book);

        void SumScore(int headId, IScoreData otherHeaderScore);

        IScoreData CombineScore(IScoreData target, IScoreData other);

        void AddPositionInHeader(int headId, int position);

        void AddPositionInHeader(int headId, IEnumerable<int> positions);

        void AddNoteInHeader(int headId, int noteId, int anchorTerm, IEnumerable<int> content, IEnumerable<int> hitIndexes);

        void SetHeaderScore(int headId, double score, int hitTermCount);
    }
}
