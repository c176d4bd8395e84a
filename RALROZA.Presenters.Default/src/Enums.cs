/*
 * Named options used across the presenters. The explicit numbers on SortConditions pair each
 * ordering with its reversed form three higher, and TrackerMode's member name becomes part of the
 * tracker's JSON file name.
 */
namespace RALROZA.Presenters.Default
{
    public enum SortConditions
    {
        Unsorted = 0,
        LastViewed = 1,
        TitleName = 2,
        PublisherName = 3,
        LastViewReversed = 4,
        TitleNameReversed = 5,
        PublisherNameReversed = 6
    }

    public enum ListType
    {
        Multi,
        Radio
    }

    public enum QueryCommand
    {
        Annotation,
        Highlight,
        Note,
        OProx,
        UProx,
        Field,
        AutoTerm,
        Community
    }

    public enum TrackerMode
    {
        PartOne, PartTwo
    }


    /// <summary>
    /// A version's state in the book pool for one user. The handlers' "open" states are the user's own content loaded:
    /// OpenButNotLoaded is USERCONTENT_ONLY, OpenAndLoaded is FULLY_LOADED (CONTENT_ONLY is a book another user opened).
    /// </summary>
    public enum BookLoadedStatus
    {
        NOT_LOADED,
        LOADED_EMPTY,
        CONTENT_ONLY,
        USERCONTENT_ONLY,
        OpenButNotLoaded = USERCONTENT_ONLY,
        FULLY_LOADED,
        OpenAndLoaded = FULLY_LOADED
    }
}
