namespace RALROZA.Utility.Enums
{
    /// <summary>
    /// Order of the annotation list (the direction is kept apart in AnnotationSortingReversed).
    /// </summary>
    public enum AnnotationSorting
    {
        LocationDescending = 0
    }
}
