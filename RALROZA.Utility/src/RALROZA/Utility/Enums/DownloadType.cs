namespace RALROZA.Utility.Enums
{
    /// <summary>
    /// Kind (and stage) of a download kept in the local download state.
    /// FromScratch is Download, Updated is Update and SYNC is Syncing.
    /// </summary>
    public enum DownloadType
    {
        Download,
        FromScratch = Download,
        Update,
        Updated = Update,
        Index,
        IndexPartialContent,
        DataAndFile,
        Syncing,
        SYNC = Syncing,
        UCSync,
        LoadingAnnotatedBook,
        Completed,
        Cancelled,
        OnDemandContentMigration,
        OnDemandContentDownload
    }
}
