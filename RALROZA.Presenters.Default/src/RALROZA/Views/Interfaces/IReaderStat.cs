namespace RALROZA.Views.Interfaces
{
    public interface IReaderStat
    {
        /// <summary>
        /// A document as the reader shows it: its header, its place in the spine and its content.
        /// </summary>
        int HeadId { get; set; }
        int SpineId { get; set; }
        string Content { get; set; }
        bool IsFirstContent { get; set; }
        bool IsLastContent { get; set; }
        IEnumerable<int> Annotations { get; set; }
        IEnumerable<long> GlobalNotes { get; set; }
    }
}
