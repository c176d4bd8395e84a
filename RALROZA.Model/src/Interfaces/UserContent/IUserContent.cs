using RALROZA.Common;
using RALROZA.Model.Interfaces.Content;
using RALROZA.Utility;

namespace RALROZA.Model.Interfaces.UserContent
{
    public interface IUserContent : IDisposable
    {
        void Close();
        int GetHistoryItemsCount();
        int GetHistoryItemsCountForType(HistoryType type);
        IGenericHistoryItem AddHistory(HistoryType historyEventType, int historyObjectReference, string HistoryEventString, string secondaryText = "", string rawData = "", string outspots = "", string selector = "", bool saveAction = true);
        IEnumerable<int> DeleteHistory();
        List<IGenericHistoryItem> GetTopHistoryList(int maxCount);
        List<IGenericHistoryItem> FetchHistoryItemsByType(HistoryType historyTypeId, int skip, int maxCount);
        List<IGenericHistoryItem> GetTopHistoryList(int skip, int maxCount);
        IList<IFavourite> Favourites { get; }
        IFavourite GetFavourite(int index);
        IFavourite GetFavouriteTemplate();
        IFavourite AddFavourite(IFavourite addFave, bool saveAction = true);
        IFavourite AddFavourite(string name, int docId, int yDocHeight, int yOffset, string rawData, bool saveAction = true);
        void UpdateFavourite(IFavourite Favourite, bool saveAction = true);
        void UpdateFavourite(IModel Favourite, bool saveAction = true);
        void DeleteFavourite(IFavourite Favourite, bool saveAction = true);
        IList<IAnnotation> Annotations { get; }
        IAnnotation GetAnnotation(int id);
        IAnnotation AddAnnotation(IAnnotation annotation, IEnumerable<AnnotationContentRange> ranges, bool saveAction = true);
        IEnumerable<IAnnotation> GetAnnotationsForAnnotationType(Guid annotationTypeGuid);
        IAnnotation AddAnnotation(string note, int annotationTypeId, IEnumerable<IAnnotationRange> ranges, bool saveAction = true);
        IAnnotation AddAnnotation(IAnnotation annotationModel, IEnumerable<IAnnotationRange> ranges, bool saveAction = true);
        IAnnotationRange GetAnnotationRangeModel();
        IEnumerable<IAnnotationRange> GenerateAnnotationRanges(int firstSegmentId, int firstWordCount, int firstOffset, int secondSegmentId, int secondWordCount, int secondOffset);
        void UpdateAnnotation(IAnnotation annotation, bool saveAction = true);
        void UpdateAnnotation(IAnnotation annotation, Guid oldGuid, bool saveAction);
        void DeleteAnnotation(IAnnotation annotation, bool saveAction = true);
        void CreateDeleteAction(IModel X);
        IEnumerable<IRelationAnnotationRange> GetHighlightRangesForAnnotationAndHeader(int headId, int annotationId);
        IEnumerable<IAnnotationRange> GetAnnotationRangesForAnnotation(int annotationId);
        IEnumerable<IAnnotation> GetAnnotationsForAnnotationType(int annotationTypeId);
        IList<IAnnotationType> AnnotationTypes { get; }
        IAnnotationType GetAnnotationType(int index);
        IAnnotationType AddAnnotationType(string name, string color, bool saveAction = true);
        IAnnotationType AddAnnotationType(IAnnotationType annot, bool saveAction = true);
        void UpdateAnnotationType(IAnnotationType annotationType, bool saveAction = true);
        void DeleteAnnotationType(IAnnotationType annotationType, bool saveAction = true);
        IEnumerable<IRelationAnnotationRange> GetHighlightRangesForHeader(int headerId);
        IEnumerable<IRelationAnnotationRange> GetHighlightRangesForNewAnnotation(int newHeaderId, IEnumerable<IAnnotationRange> newRanges);
        IGenericHistoryItem GetHistoryItem(int index);
        IEnumerable<Guid> GetExistingUCGuids();
        IEnumerable<IIntValuePair> GetUserAndContentTerms(IEnumerable<int> termIds);
        IEnumerable<IContentFavourite> GetContentFavouritesForHeader(int headerId);
        IRelationAnnotationRange GetRelationAnnotationRangeModel(IAnnotation annotation, IAnnotationType annotationType, IAnnotationRange range);
        IEnumerable<int> GetFavouritesInHeads(IEnumerable<int> heads);
        IEnumerable<int> GetAnnotationsInHeads(IEnumerable<int> heads);
        IEnumerable<int> GetAnnotationsInHeadRanges(IEnumerable<int> startingHeads, IEnumerable<int> endingHeads);
        void InsertModels(Dictionary<TableRef, Dictionary<Guid, IUCDataRow>> instructions, Action<int, int> reportProgress);
        void UpdateModels(Dictionary<TableRef, Dictionary<Guid, IUCDataRow>> instructions, Action<int, int> reportProgress);
        void DeleteModels(Dictionary<TableRef, Dictionary<Guid, IUCDataRow>> instructions, Action<int, int> reportProgress);
    }
}
