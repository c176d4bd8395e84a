using System.Collections.Generic;
using RALROZA.Common;
using RALROZA.Interfaces;
using RALROZA.Model.Interfaces.Community;
using RALROZA.Model.Interfaces.MetaContent;
using RALROZA.Search.Implementation;

namespace RALROZA.Search.Interfaces
{
    /// <summary>
    /// The search state of one open book: the last search's token and hit headers (in spine order,
    /// by rank, and as a table of contents), and the hit details the reading and result views ask
    /// for. Before any search it is empty and every question answers "no hits".
    /// </summary>
    public interface ISearchResultsManager
    {
        IComplexToken ComplexToken { get; }

        HashSet<int> Results { get; }

        List<IExtendedHeader> rankedResults { get; }

        List<IExtendedHeader> spinedResults { get; }

        Dictionary<int, IExtendedHeader> TocResults { get; }

        ICollection<IUserFormSubmissionViewModel> userFormResults { get; }

        void LoadBook(IBookClass book);

        void ClearSearch();

        IEnumerable<IExtendedHeader> DoSearch(IComplexToken token, HashSet<int> filter);

        int NextHitDoc(int currentHeadId, bool wrap = false);

        int PrevHitDoc(int currentHeadId, bool wrap = false);

        bool IsNoteHit(int headId, int annotationId);

        IEnumerable<IRange> GetHighlightRangesForHeader(IHeader header, IEnumerable<ITermToDoc> termToDocs);

        HashSet<int> GetSpinelessHitsForHeader(int headId);

        int GetHeaderHitTermCount(int headId);

        double GetScoreRevelancyFactor(double score);

        IEnumerable<int> GetHeaderHitPositions(int headId);

        IEnumerable<ScorableNote> GetHeaderHitNotes(int headId);

        IEnumerable<IRange> GetHighlightRangeForPositionedTerms(int headId, int[] positions, IEnumerable<IIntValuePair> terms);
    }
}
