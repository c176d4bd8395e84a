namespace RALROZA.Model.Interfaces.MetaUserContent
{
    public interface IMetaNote : INoteToDoc
    {
        int AnnotationTypeId { get; set; }
        /// <summary>
        /// Term ids of the note text.
        /// </summary>
        int[] Content { get; set; }
    }
}
