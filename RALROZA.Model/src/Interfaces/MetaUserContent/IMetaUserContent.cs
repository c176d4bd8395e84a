using RALROZA.Common;
using RALROZA.Model.Interfaces.Content;
using RALROZA.Model.Interfaces.UserContent;
using RALROZA.Utility.Interfaces;

namespace RALROZA.Model.Interfaces.MetaUserContent
{
    public interface IMetaUserContent : IDisposable
    {
        void Close();
        IEnumerable<IContentNote> CreateContentNotes(IEnumerable<KeyValuePair<int, bool>> result);
        IEnumerable<IContentFavourite> CreateContentFavourites(IEnumerable<IFavourite> faves, IEnumerable<int[]> heightOffsetHead);
        IEnumerable<ITerm> GetTermsForAnnotation(IAnnotation annotation);
        IModel GetUCObjectByGuid(IModel Object);
        IEnumerable<IAnnotation> GetAnnotationsForTerm(ITerm term);
        IMetaNote GetMetaNote(int annotationId);
        IEnumerable<IMetaActions> GetMetaActionsList();
        IAnnotationType GetAnnotationTypeByGuid(Guid ident);
        IMetaActions BuildMetaAction(int actionID, TableRef actionType, ModificationType modification, Guid UCGuid, byte[] serializedUC);
        void SetMetaAction(int actionID, TableRef actionType, ModificationType modification, Guid UCGuid, byte[] serializedUC);
        void SetMetaAction(IMetaActions action);
        void ClearMetaActions();
        IMetaActions BuildMetaAction(IMetaActions oldAction, byte[] UCObject, Guid newGuid, ModificationType newModificationType);
        void SetMetaNote(IAnnotation annotation, IEnumerable<IAnnotationRange> ranges);
        IEnumerable<IMetaNote> GetAllNoteDocOccurences(IEnumerable<int> fielding1, IEnumerable<int> fielding2, HashSet<int> tocFilter);
        void DeleteMetaNote(IMetaNote oldMeta, IAnnotation oldAnno);
        void UpdateMetaNote(IMetaNote oldMeta, IAnnotation oldAnnotation, IAnnotation newAnnotation, IEnumerable<IAnnotationRange> ranges);
        IEnumerable<INoteToDoc> ResolveDocNoteRelationships(HashSet<int> annotationTypeIds, HashSet<int> DocIds);
        IEnumerable<IAnnotationRange> ResolveHighlightRelationships(HashSet<int> annotationTypeIds);
        IEnumerable<IAnnotationRange> ResolveHighlightRelationships(HashSet<int> annotationTypeIds, HashSet<int> DocIds);
        IEnumerable<INoteToDoc> ResolveDocHighLightRelationships(HashSet<int> annotationTypeIds);
        IEnumerable<IIntValuePair> ResolveNoteTermTermList(IList<IQueryToken> term);
        IEnumerable<IIntValuePair> ResolveHighlightTermTermList(IList<IQueryToken> term);
        IEnumerable<IIntValuePair> ResolveAnnotationTermTermList(IList<IQueryToken> term);
        IEnumerable<IIntValuePair> ResolveNoteTermList(IList<IQueryToken> term);
        IEnumerable<IIntValuePair> ResolveHighlightTermList(IList<IQueryToken> term);
        HashSet<int> GetDocsForNote(HashSet<int> annotationTypeIds);
        HashSet<int> GetDocsForHighLight(HashSet<int> annotationTypeIds);
        HashSet<int> GetTermsForNote(HashSet<int> annotationTypeIds);
        HashSet<int> GetTermsForHighlight(HashSet<int> annotationTypeIds);
        HashSet<int> GetTermsForAnnotation(HashSet<int> annotationTypeIds);
        IEnumerable<int> NotesForDoc(int headId);
        IEnumerable<int> AnnotationsWithNotesForDoc(int headId);
    }
}
