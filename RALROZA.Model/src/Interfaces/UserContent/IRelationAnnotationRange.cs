namespace RALROZA.Model.Interfaces.UserContent
{
    public interface IRelationAnnotationRange : IAnnotationRange
    {
        IAnnotation Annotation { get; set; }
        IAnnotationType AnnotationType { get; set; }
    }
}
