using RALROZA.Common;

namespace RALROZA.Model.Interfaces.UserContent
{
    public interface IAnnotation : ICommonAnnotation, IModel
    {
        Guid Guid { get; set; }
        string Note { get; set; }
        int AnnotationTypeId { get; set; }
        Guid AnnotationTypeGuid { get; set; }
        DateTime LastUpdate { get; set; }
        /// <summary>
        /// A short excerpt of the highlighted text, filled by the presenter (not stored).
        /// </summary>
        string Preview { get; set; }
        /// <summary>
        /// The highlighted ranges, filled by the presenter (not stored).
        /// </summary>
        IEnumerable<IAnnotationRange> Ranges { get; set; }
    }
}
