using RALROZA.Common;
using RALROZA.Model.Interfaces.MetaUserContent;
using RALROZA.Utility;
using RALROZA.Utility.Interfaces;

namespace RALROZA.Model.Interfaces.MetaContent
{
    public interface IMetaContent : IDisposable
    {
        IEnumerable<ITermToDoc> GetAllDocOccurences(IEnumerable<int> TermIds);
        IEnumerable<ITermToDoc> GetAllDocOccurencesWithin(IEnumerable<int> TermIds, IEnumerable<int> DocIds);
        IEnumerable<ITermToDoc> GetAllDocOccurencesWithinIndexed(IEnumerable<int> TermIds, IEnumerable<int> headId);
        IEnumerable<int> GetAllDocsForTermWithin(IEnumerable<int> TermIds, IEnumerable<int> DocIds);
        ITermToDoc GetLastTermToDocOfDoc(int headId);
        IEnumerable<int> GetSpinelessHeadersForOwners(IEnumerable<int> ownersHeadId);
        IEnumerable<IIntValuePair> GetTermsAroundPositionInHead(int headId, int position, int range);
        HashSet<int> GetTitlesForTerm(int termId);
        int MaxSpineId { get; }
        int MinSpineId { get; }
        int TranslatePersistentDocToHeader(string persistentDoc);
        void Close();
        IEnumerable<IExtendedHeader> RootHeaders { get; }
        IResourceMeta GetResource(int resourceId);
        IEnumerable<IResourceMeta> GetResourcesByType(ResourceType resourceType);
        IEnumerable<int> GetTermsForDocument(int headId);
        IEnumerable<ITermToDoc> GetAllOccurencesForHead(int headId, IEnumerable<int> TermIds);
        HashSet<int> GetDocumentsForTerm(IEnumerable<int> termId);
        ITermToDoc GetTermAtPositionInDoc(int headId, int termIndex);
        IEnumerable<IExtendedHeader> GetChildrenHeadersForParent(int parentKey, bool withTitleOnly = true);
        IExtendedHeader GetHeader(int key);
        int CountChildTitles(int headId);
        Dictionary<int, List<IHitConnectorRange>> GetRelatedHighlights(HashSet<int> fieldIds);
        IEnumerable<ITermToDoc> GetTermToDocForTerms(IEnumerable<int> termIds);
        IEnumerable<IIntValuePair> GetTerms(IEnumerable<int> termIds);
        string GetTitlePath(string collectionId, int headId, string pathSeparator, int maxTitleLength, string titleTruncationString, bool withoutFirst = false);
        string GetTitle(int headId);
        IEnumerable<IIntValuePair> ResolveTermTermList(IList<IQueryToken> term);
        IEnumerable<ITermToDoc> FinalizeAllTermOccurencesForNotes(IEnumerable<IMetaNote> metaNotes, IEnumerable<ITermToDoc> allTermOccurrences);
        IEnumerable<IIntValuePair> ResolveFieldTermList(IList<IQueryToken> term);
        ICollection<int> EveryDoc { get; }
        Dictionary<int, int> SpineToHeader { get; set; }
        Dictionary<int, int> HeaderToSpine { get; set; }
        Dictionary<int, int> AllLastDocPositions { get; set; }
        HashSet<int> GetTermsForField(int fieldId);
        HashSet<int> GetTermsForField(HashSet<int> fieldIds);
    }
}
