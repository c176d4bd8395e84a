namespace RALROZA.Model.Interfaces.MetaUserContent
{
    public interface ITermToAnnotation
    {
        int TermId { get; set; }
        HashSet<int> AnnotationIds { get; set; }
    }
}
