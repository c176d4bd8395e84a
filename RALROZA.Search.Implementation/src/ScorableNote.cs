using System.Collections.Generic;
using System.Linq;

namespace RALROZA.Search.Implementation
{
    /// <summary>
    /// A user note hit by a search in one header: the note, the term it is anchored on, the term ids
    /// of its text and the indexes of those terms that the search hit. A value: copies are independent.
    /// </summary>
    public struct ScorableNote
    {
        public int NoteId { get; set; }

        public int AnchorTerm { get; set; }

        public int[] Content { get; set; }

        public int[] HitIndexes { get; set; }

        public ScorableNote(int noteId, int anchorTerm, IEnumerable<int> content, IEnumerable<int> hitIndexes)
        {
            NoteId = noteId;
            AnchorTerm = anchorTerm;
            Content = content?.ToArray() ?? new int[0];
            HitIndexes = hitIndexes?.ToArray() ?? new int[0];
        }
    }
}
