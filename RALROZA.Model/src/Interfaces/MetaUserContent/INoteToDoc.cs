namespace RALROZA.Model.Interfaces.MetaUserContent
{
    public interface INoteToDoc
    {
        int AnnotationId { get; set; }
        int DocumentId { get; set; }
        int AnchorTerm { get; set; }
    }
}
