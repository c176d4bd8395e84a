using Interfaces.Model.Community;

namespace RALROZA.Model
{
    /// <summary>
    /// A shared (global) note on a shown document, and whether the current search hits the note.
    /// </summary>
    public class ContentGlobalNote : IContentGlobalNote
    {
        public long Id { get; set; }

        public bool IsHit { get; set; }
    }
}
