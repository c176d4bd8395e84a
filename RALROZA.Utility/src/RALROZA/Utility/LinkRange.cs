/*
 * A content range tagged with a document id.
 */
using RALROZA.Common;

namespace RALROZA.Utility
{
    public class LinkRange : ContentRange, ILinkRange
    {
        public LinkRange() { }

        public int DocId { get; set; }

        public LinkRange(int docId, Position startingPosition, Position endingPosition) : base(startingPosition, endingPosition)
        {
            DocId = docId;
        }

        public override object Clone()
        {
            // A null Start or End is filled from a clone of Position.AbsoluteStart or
            // Position.AbsoluteEnd instead of being left null.
            return new LinkRange(){DocId = DocId, Start = Start != null ? Start.Clone() : Position.AbsoluteStart.Clone(), End = End != null? End.Clone() : Position.AbsoluteEnd.Clone()};
        }
    }
}
