namespace RALROZA.Utility.Enums
{
    /// <summary>
    /// Order of the annotation type list.
    /// </summary>
    public enum AnnotationTypeSorting
    {
        Alphabetical = 0
    }
}
