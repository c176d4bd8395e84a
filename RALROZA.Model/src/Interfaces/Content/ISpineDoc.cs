namespace RALROZA.Model.Interfaces.Content
{
    public interface ISpineDoc
    {
        /// <summary>
        /// Spine id (place in the reading order).
        /// </summary>
        int Id { get; set; }
        /// <summary>
        /// Header (document) id.
        /// </summary>
        int Document { get; set; }
        /// <summary>
        /// Document content.
        /// </summary>
        string Value { get; set; }
    }
}
