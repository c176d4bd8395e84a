/*
 * Stores the set of annotation ids for each term in one text column. Encode writes AnnotationIds
 * as a JSON array into Value, Base64-encoded, and Decode reverses this. AnnotationIds is ignored
 * by the mapping, so Encode must run before saving and Decode after loading.
 */
using System.Linq;
using SQLite;
using RALROZA.Model.Interfaces.MetaUserContent;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;

namespace RALROZA.Model.sqlitenet.MetaUserContent
{
    public class TermToAnnotation : ITermToAnnotation
    {
        public TermToAnnotation(int termId, System.Collections.Generic.HashSet<int> annotationIdSet) { TermId = termId; AnnotationIds = annotationIdSet; }
        
        public TermToAnnotation(int termId, string content) { TermId = termId; Value = content; }
#nullable enable
        /// <summary>
        /// sqlite-net needs this parameterless constructor; it sets TermId to -1 and gives no
        /// content.
        /// </summary>
        public TermToAnnotation() : this(-1, (string?)null) { }
#nullable disable
        [PrimaryKey]
        public int TermId { get; set; }


        [MaxLength(65536)]
        public string Value { get; set; }


        [Ignore]
        public System.Collections.Generic.HashSet<int> AnnotationIds { get; set; }

        public void Encode()
        {
            System.IO.MemoryStream lMS = new System.IO.MemoryStream();
            // For the ids {1, 2} this writes "[1,2]", which is stored as "WzEsMl0=". The array
            // order follows the HashSet.
            JsonSerializer.Serialize(lMS, AnnotationIds.ToArray());
            Value = System.Convert.ToBase64String(lMS.ToArray());
            lMS.Close(); 
        }

        public void Decode()
        {
            // Throws when Value is null, as it is on a new instance.
            System.IO.MemoryStream lMS = new System.IO.MemoryStream(System.Convert.FromBase64String(Value));
            AnnotationIds = new System.Collections.Generic.HashSet<int>(JsonSerializer.Deserialize<int[]>(lMS));
            lMS.Close(); 
        }
    }
}
