namespace RALROZA.Common
{
    /// <summary>
    /// One table of a download and the highest row number it holds.
    /// </summary>
    public interface ITableShell
    {
        TableRef TableId { get; set; }

        int TableMax { get; set; }
    }
}
