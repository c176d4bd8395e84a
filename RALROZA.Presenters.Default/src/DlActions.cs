namespace RALROZA.Presenters.Default
{
    /// <summary>
    /// Steps of a download whose duration LogClass records.
    /// </summary>
    public enum DlActions
    {
        /// <summary>
        /// Building the search index of a downloaded version.
        /// </summary>
        VersionIndexV2
    }
}
