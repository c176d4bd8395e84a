namespace RALROZA.Utility.Enums
{
    /// <summary>
    /// Which side of a migration between two versions of a book.
    /// The code spells each side four ways.
    /// </summary>
    public enum MigratingBook
    {
        OLD_BOOK,
        Old = OLD_BOOK,
        Older = OLD_BOOK,
        FromBook = OLD_BOOK,
        NEW_BOOK,
        New = NEW_BOOK,
        Newer = NEW_BOOK,
        ToBook = NEW_BOOK
    }
}
