namespace RALROZA.Utility.Enums
{
    /// <summary>
    /// Search hit to navigate to. Undefined (the default of a navigation request) and Unknown both
    /// mean "no hit navigation". SameNext and SamePrevious stay on the target document.
    /// </summary>
    public enum HitDirection
    {
        Undefined = 0,
        Unknown = Undefined,
        First,
        Last,
        Next,
        Previous,
        SameNext,
        SamePrevious
    }
}
