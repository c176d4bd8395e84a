/*
 * A highlight range of one document that a shared (global) note covers, carrying the note so the
 * highlighting can show its state and id.
 */
using Interfaces.Model.Community;
using RALROZA.Common;
using RALROZA.Utility;

namespace RALROZA.Model.sqlitenet.Community
{
    public class RelationalGlobalNoteRange : ContentRange, IRelationalGlobalNoteRange
    {
        public GlobalNote GlobalNote { get; set; }

        public int DocumentId { get; set; }

        public RelationalGlobalNoteRange(GlobalNote globalNote, Position start, Position end, int documentId) : base(start, end)
        {
            GlobalNote = globalNote;
            DocumentId = documentId;
        }

        public override object Clone()
        {
            // The copy keeps the same note object and copies the positions, as ContentRange.Clone does.
            return new RelationalGlobalNoteRange(GlobalNote,
                Start != null ? Start.Clone() : Position.AbsoluteStart.Clone(),
                End != null ? End.Clone() : Position.AbsoluteEnd.Clone(), DocumentId);
        }
    }
}
