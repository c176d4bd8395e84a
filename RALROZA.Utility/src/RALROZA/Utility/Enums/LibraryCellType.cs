namespace RALROZA.Utility.Enums
{
    /// <summary>
    /// Where a library cell is shown. LibraryCell and MainLibrary both name a cell of the user's own library.
    /// </summary>
    public enum LibraryCellType
    {
        MainLibrary,
        LibraryCell = MainLibrary,
        StoreLibraryCell
    }
}
