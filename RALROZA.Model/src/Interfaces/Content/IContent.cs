using RALROZA.Common;
using RALROZA.Utility.Interfaces;
using RALROZA.Views.Interfaces;

namespace RALROZA.Model.Interfaces.Content
{
    public interface IContent : IDisposable
    {
        void Close();
        IEnumerable<ITerm> Terms { get; }
        IEnumerable<ISpineDoc> GetSeveralNextDocuments(int spineId, int count);
        IEnumerable<ISpineDoc> GetSeveralPrevDocuments(int spineId, int count);
        string GetDocument(IReaderStat original);
        string GetDocumentContent(int headId);
        IContentSegment CreateContentSegment(IReaderStat readerStat);
        IResource GetResource(int resourceId);
        IEnumerable<IResource> GetResourcesByType(ResourceType resourceType);
        IEnumerable<IField> GetFields();
        string GetTermString(int tId);
        IEnumerable<IIntValuePair> MatchTerms(IList<IQueryToken> term);
        ISpine GetSpine(int id);
    }
}
