namespace RALROZA.Utility.Enums
{
    /// <summary>
    /// Which migration conflict to show next; First is the default (page 0), Specific uses the page
    /// the request gives.
    /// </summary>
    public enum ConflictNavigation
    {
        First = 0,
        Previous,
        Next,
        Last,
        Specific
    }
}
