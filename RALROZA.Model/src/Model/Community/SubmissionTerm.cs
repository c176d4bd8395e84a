/*
 * One term of a form submission's text at one position: HeadId is the submission's TableId. The
 * count of rows per submission gives its last position, and rows are looked up by term id.
 */
using RALROZA.Model.Interfaces.MetaContent;
using SQLite;

namespace Model.Community
{
    public class SubmissionTerm : ITermToDoc
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Indexed]
        public int HeadId { get; set; }

        [Indexed]
        public int TermId { get; set; }

        public int Position { get; set; }
    }
}
