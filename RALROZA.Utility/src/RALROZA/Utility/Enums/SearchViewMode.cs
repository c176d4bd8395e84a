namespace RALROZA.Utility.Enums
{
    /// <summary>
    /// Whether search results show their excerpts.
    /// </summary>
    public enum SearchViewMode
    {
        Expanded = 0,
        Collapsed = 1
    }
}
