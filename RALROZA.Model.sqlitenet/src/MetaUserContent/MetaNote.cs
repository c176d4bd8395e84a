/*
 * Stores note content for an annotation, keyed by the annotation id, with indexed document and
 * annotation type ids and an anchor term so notes can be found per document. Content travels
 * through MValue in the same JSON-then-Base64 form, via Encode and Decode.
 */
using RALROZA.Model.Interfaces.Content;
using RALROZA.Model.Interfaces.MetaUserContent;
using RALROZA.Utility;
using RALROZA.Model.Attributes;
using System.Text.Json;

namespace RALROZA.Model.sqlitenet.MetaUserContent
{
    public class MetaNote : IMetaNote, INoteToDoc
    {

        /// <summary>
        /// Template with one placeholder for the document id, placed inside quotes; it selects the
        /// annotation ids of notes in that document.
        /// </summary>
        public const string GetNotesforDocID = "SELECT AnnotationId FROM MetaNote WHERE DocumentId = '{0}' ";

        public MetaNote(int annotationId, int[] content)
        {
            AnnotationId = annotationId;
            Content = content;
        }

        /// <summary>
        /// Sets only the lookup columns and leaves Content null; Encode would then store the JSON
        /// text null.
        /// </summary>
        public MetaNote(int annotationId, int DocumentId, int AnnotationTypeId, int AnchorTerm)
        {
            AnnotationId = annotationId;
            this.DocumentId = DocumentId;
            this.AnnotationTypeId = AnnotationTypeId;
            this.AnchorTerm = AnchorTerm;
        }

        public MetaNote() { }

        [PreserveAttribute]
        [SQLite.PrimaryKey] // Same as annotation Id
        public int AnnotationId { get; set; }

        [PreserveAttribute]
        [SQLite.Indexed]
        public int DocumentId { get; set;  }

        [PreserveAttribute]
        [SQLite.Indexed]
        public int AnnotationTypeId { get; set; }

        [PreserveAttribute]
        public int AnchorTerm { get; set; }

        [PreserveAttribute]
        [SQLite.MaxLength(65536)]
        public string MValue { get; set; }

        [SQLite.Ignore]
        public int[] Content { get; set; }

        public void Encode()
        {
            var stream = new MemoryStream();

            JsonSerializer.Serialize<int[]>(stream, Content);

            MValue = Convert.ToBase64String(stream.ToArray());

            stream.Close();
        }

        public void Decode()
        {
            // Convert.FromBase64String throws when MValue is null or not valid Base64, so rows
            // created without encoded content cannot be decoded.
            var stream = new MemoryStream(Convert.FromBase64String(MValue));

            Content = JsonSerializer.Deserialize<int[]>(stream);

            stream.Close();
        }
    }
}
