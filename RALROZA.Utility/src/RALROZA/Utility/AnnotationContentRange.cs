using RALROZA.Common;

namespace RALROZA.Utility
{
    /// <summary>
    /// Extends the ContentRange class with an annotation header ID. This is a way
    /// to link an annotation to its ticket. Because a ticket will have many
    /// annotations, this class allows an annotation to be linked to a ticket.
    /// </summary>
    public class AnnotationContentRange : ContentRange
    {
        /// <summary>
        /// Header ID is used to link this AnnotationContentRange to its AnnotationTicket.
        /// </summary>
        public int HeaderId { get; set; }

        /// <summary>
        /// Create a new Annotation Content Range object.
        /// </summary>
        /// <param name="headerId">The ID of this range's header.</param>
        /// <param name="start">Start position of the range.</param>
        /// <param name="end">End position of the range.</param>
        public AnnotationContentRange(int headerId, Position start, Position end)
            : base(start, end)
        {
            HeaderId = headerId;
        }
    } 
}
