namespace RALROZA.Utility.Enums
{
    /// <summary>
    /// How the library shows its titles.
    /// </summary>
    public enum LibraryViewMode
    {
        Grid = 0,
        List = 1
    }
}
