/*
 * Stores an annotation's content as an int array encoded for a single text column. Encode writes
 * Content as JSON then Base64 into MValue, and Decode reverses it, so Decode must run after a row
 * is read and before Content or TermLocations is used. TermLocations indexes where each value
 * occurs in Content.
 */
using RALROZA.Model.Interfaces.Content;
using RALROZA.Model.Interfaces.MetaUserContent;
using RALROZA.Utility;
using RALROZA.Model.Attributes;
using System.Text.Json;

namespace RALROZA.Model.sqlitenet.MetaUserContent
{
    public class MetaAnnotation : IMetaAnnotation
    {
        private Dictionary<int, List<int>> termLocations;

        public MetaAnnotation(int annotationId, int[] content)
        {
            AnnotationId = annotationId;
            Content = content;
        }

        public MetaAnnotation() { }

        [PreserveAttribute]
        [SQLite.PrimaryKey] // Same as annotation Id
        public int AnnotationId { get; set; }

        [PreserveAttribute]
        [SQLite.MaxLength(65536)]
        public string MValue { get; set; }

        [SQLite.Ignore]
        public int[] Content { get; set; }

        [SQLite.Ignore]
        [Obsolete("Use IMetaUserContent.GetTermsForAnnotation(IDocument document) instead.")]
        public IEnumerable<ITerm> Terms { get; set; }

        [SQLite.Ignore]
        public Dictionary<int, List<int>> TermLocations
        {
            get
            {
                // The map is built on first read and kept while it is non-empty, so later changes
                // to Content are not reflected in it; an empty map is rebuilt on every read.
                if (termLocations == null || termLocations.Count == 0)
                    InitializeTermLocations();
                return termLocations;
            }
        }

        public void Encode()
        {
            var stream = new MemoryStream();

            // For example, Content [3, 7] becomes the JSON text [3,7] and MValue WzMsN10=.
            JsonSerializer.Serialize<int[]>(stream, Content);

            MValue = Convert.ToBase64String(stream.ToArray());

            stream.Close();
        }

        public void Decode()
        {
            var stream = new MemoryStream(Convert.FromBase64String(MValue));

            Content  = JsonSerializer.Deserialize<int[]>(stream);  

            stream.Close();
        }

        private void InitializeTermLocations()
        {
            termLocations = new Dictionary<int, List<int>>();
            var index = 0;
            // Each value maps to its positions in order: Content [5, 9, 5] gives 5 at positions 0
            // and 2, and 9 at position 1.
            foreach (var term in Content)
            {
                if (!termLocations.ContainsKey(term))
                    termLocations.Add(term, new List<int>());
                termLocations[term].Add(index++);
            }
        }
    }
}
