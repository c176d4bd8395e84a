namespace RALROZA.Utility.Enums
{
    /// <summary>
    /// Key of a row of a book's community settings. LastCommunitySync is the LastSync row.
    /// </summary>
    public enum CommunityConfigKey
    {
        LastSync,
        LastCommunitySync = LastSync,
        LastGlobalNoteSync
    }
}
