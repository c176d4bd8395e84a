namespace Utility.Enums
{
    /// <summary>
    /// Grouping of the favourite list.
    /// </summary>
    public enum FavouriteGrouping
    {
        Title = 0
    }
}
