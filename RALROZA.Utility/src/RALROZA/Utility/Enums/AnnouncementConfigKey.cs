namespace RALROZA.Utility.Enums
{
    /// <summary>
    /// Key of a row of the announcement settings. LastAnnouncementSync is the LastSync row.
    /// </summary>
    public enum AnnouncementConfigKey
    {
        LastSync,
        LastAnnouncementSync = LastSync
    }
}
