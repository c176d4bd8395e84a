namespace RALROZA.Utility.Enums
{
    /// <summary>
    /// Font size setting of the reader and table of contents.
    /// </summary>
    public enum FontSizes
    {
        Small = 0,
        Medium = 1,
        Large = 2
    }
}
