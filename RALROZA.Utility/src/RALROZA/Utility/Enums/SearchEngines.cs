namespace RALROZA.Utility.Enums
{
    /// <summary>
    /// Web search engine used for "search the web" on a selection; Google is the default setting.
    /// </summary>
    public enum SearchEngines
    {
        Google = 0,
        Bing = 1,
        Yahoo = 2,
        Wikipedia = 3
    }
}
