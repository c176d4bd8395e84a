namespace RALROZA.Model.Interfaces.MetaUserContent
{
    public interface IMetaAnnotation
    {
        int AnnotationId { get; set; }
        /// <summary>
        /// Term ids of the annotation.
        /// </summary>
        int[] Content { get; set; }
    }
}
