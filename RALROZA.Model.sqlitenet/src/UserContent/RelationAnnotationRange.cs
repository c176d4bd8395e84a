/*
 * Defines an annotation range that also carries its annotation and annotation type, taking its id
 * from the annotation's ICommonAnnotation.Id.
 */
using RALROZA.Common;
using RALROZA.Model.Interfaces.UserContent;

namespace RALROZA.Model.sqlitenet.UserContent;

public class RelationAnnotationRange : AnnotationRange, IRelationAnnotationRange
{
    public IAnnotation Annotation { get; set; }
    public IAnnotationType AnnotationType { get; set; }
    
    public RelationAnnotationRange(IAnnotation annotation, IAnnotationType annotationType, Position start, Position end, int headerId) : base(start, end, ((ICommonAnnotation)annotation).Id, headerId)
    {
        this.Annotation = annotation;
        this.AnnotationType = annotationType;
    }
    
    public override object Clone()
    {
        // Clone passes DocId in the header id position and shares the same Annotation and
        // AnnotationType objects rather than copying them.
        return new RelationAnnotationRange(this.Annotation, this.AnnotationType, this.Start, this.End, this.DocId);
    }
}
