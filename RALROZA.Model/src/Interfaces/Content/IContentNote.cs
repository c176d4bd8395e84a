namespace RALROZA.Model.Interfaces.Content
{
    public interface IContentNote
    {
        /// <summary>
        /// Annotation id.
        /// </summary>
        int Id { get; set; }
        bool IsHit { get; set; }
    }
}
