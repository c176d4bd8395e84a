/*
 * Maps the annotation, document and anchor-term columns of MetaNote. It also holds SQL templates
 * whose {0} placeholders are filled by string formatting, and the OR and AND clauses are appended
 * to the base selects.
 */
using SQLite;
using RALROZA.Model.Interfaces.MetaUserContent;
namespace RALROZA.Model.sqlitenet.MetaUserContent
{
    internal class NoteToDoc : INoteToDoc
    {
        public const string GetDocsforAnnotationID = "SELECT DISTINCT DocumentId FROM MetaNote WHERE AnnotationTypeId = '{0}' ";

        public const string GetRelationshipRootAndOneID = "Select AnnotationId,DocumentId,AnchorTerm FROM MetaNote WHERE AnnotationTypeId = '{0}' ";
        public const string SupplementaryIDClause = "OR AnnotationTypeId = '{0}' ";
        /// <summary>
        /// The placeholder takes a comma-separated list of document ids, such as "3,7".
        /// </summary>
        public const string FilterClause = "AND DocumentId IN ({0}) ";

        public NoteToDoc() : base() { }
        public int AnnotationId { get; set; }
        public int DocumentId { get; set; }
        public int AnchorTerm { get; set; }
    }
}
