namespace RALROZA.Utility.Enums
{
    /// <summary>
    /// Order of search results: in book order, or ranked by hits.
    /// </summary>
    public enum SearchSorting
    {
        Location = 0,
        Hits = 1
    }
}
