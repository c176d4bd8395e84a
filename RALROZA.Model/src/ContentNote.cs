using RALROZA.Model.Interfaces.Content;

namespace RALROZA.Model
{
    /// <summary>
    /// An annotation with a note on a shown document, and whether the current search hits the note.
    /// </summary>
    public class ContentNote : IContentNote
    {
        public int Id { get; set; }

        public bool IsHit { get; set; }
    }
}
