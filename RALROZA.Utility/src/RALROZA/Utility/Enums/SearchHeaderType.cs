namespace RALROZA.Utility.Enums
{
    /// <summary>
    /// Kind of a search result: a header of the book (the default), a community tip or a publisher
    /// bulletin.
    /// </summary>
    public enum SearchHeaderType
    {
        Header = 0,
        Tip = 1,
        Publisher = 2
    }
}
