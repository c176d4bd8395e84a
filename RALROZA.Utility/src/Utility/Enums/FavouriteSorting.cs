namespace Utility.Enums
{
    /// <summary>
    /// Order of the favourite list (the direction is kept apart in FavouriteSortingReversed).
    /// </summary>
    public enum FavouriteSorting
    {
        AddedDescending = 0
    }
}
