/*
 * Row shape of a query that pairs a form submission with the document (page) it is on.
 */
using RALROZA.Model.Interfaces.Community;

namespace Model.Community
{
    public class SubmissionToDoc : ISubmissionToDoc
    {
        public long SubmissionId { get; set; }

        public int DocumentId { get; set; }
    }
}
