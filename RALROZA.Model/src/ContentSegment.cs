/*
 * One rendered document sent to the reading view: its html content, its place in the spine, whether
 * it is the first or last document of the book, and the favourites, annotation notes and global
 * notes the view shows beside it.
 */
using System.Collections.Generic;
using Interfaces.Model.Community;
using RALROZA.Model.Interfaces.Content;

namespace RALROZA.Model
{
    public class ContentSegment : IContentSegment
    {
        public string Content { get; set; }

        public int SpineId { get; set; }

        public int HeadId { get; set; }

        public bool IsFirst { get; set; }

        public bool IsLast { get; set; }

        public IEnumerable<IContentFavourite> Favourites { get; set; } = new List<IContentFavourite>();

        public IEnumerable<IContentNote> Annotations { get; set; } = new List<IContentNote>();

        public IEnumerable<IContentGlobalNote> GlobalNotes { get; set; } = new List<IContentGlobalNote>();
    }
}
