namespace RALROZA.Utility.Enums
{
    /// <summary>
    /// Library order setting (the direction is kept apart in LibrarySortingReversed).
    /// The numbers are those of the presenters' SortConditions.
    /// </summary>
    public enum LibrarySorting
    {
        Unsorted = 0,
        LastViewed = 1,
        TitleName = 2,
        PublisherName = 3
    }
}
