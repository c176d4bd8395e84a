using System.Collections.Generic;
using Interfaces.Model.Community;

namespace RALROZA.Model.Interfaces.Content
{
    /// <summary>
    /// A piece of a document's rendered content, sent to the reading view with the header it
    /// belongs to and the favourites, notes and shared notes shown on it.
    /// </summary>
    public interface IContentSegment
    {
        int HeadId { get; }

        IEnumerable<IContentFavourite> Favourites { get; set; }

        IEnumerable<IContentNote> Annotations { get; set; }

        IEnumerable<IContentGlobalNote> GlobalNotes { get; set; }
    }
}
