using RALROZA.Common;

namespace RALROZA.Model.Interfaces.UserContent
{
    public interface IAnnotationRange : IRange, IModel
    {
        int Id { get; set; }
        int AnnoId { get; set; }
        /// <summary>
        /// The header (document) the range lies in.
        /// </summary>
        int DocId { get; set; }
        /// <summary>
        /// Spine id of DocId, filled by the presenter (not stored).
        /// </summary>
        int Spine { get; set; }
    }
}
