namespace RALROZA.Utility.Enums
{
    /// <summary>
    /// Grouping of the annotation list.
    /// </summary>
    public enum AnnotationGrouping
    {
        TextOnly = 0
    }
}
