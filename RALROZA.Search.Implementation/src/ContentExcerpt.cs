using Interfaces.Views;

namespace RALROZA.Search.Implementation
{
    /// <summary>
    /// One piece of an excerpt: its text and whether it is the highlighted (hit or annotated) part.
    /// </summary>
    public class ContentExcerpt : IContentExcerpt
    {
        public string Content { get; set; }

        public bool IsHighlight { get; set; }
    }
}
