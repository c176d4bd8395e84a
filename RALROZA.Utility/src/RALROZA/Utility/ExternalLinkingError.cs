namespace RALROZA.Utility
{
    /// <summary>
    /// Why an external link could not be used.
    /// </summary>
    public enum ExternalLinkingError
    {
        None = 0,
        ParseError,
        LibraryNotInstalled,
        INVALID_TITLE,
        INVALID_VERSION,
        INVALID_ACTION,
        INVALID_ACTION_PARAMETERS
    }
}
