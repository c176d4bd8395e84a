/*
 * How an annotation travels in a queued user-content action: the annotation row and the rows of
 * its ranges, each already serialized by RowSerializer.
 */
using System.Collections.Generic;
using System.Text;
using ProtoBuf;
using RALROZA.Common;
using RALROZA.Model.Interfaces.UserContent;

namespace RALROZA.Model
{
    [ProtoContract]
    public class AnnotationTransport : IAnnotationTransport, IUserModel, IModel
    {
        public AnnotationTransport()
        {
            Ranges = new List<byte[]>();
        }

        [ProtoMember(1)]
        public byte[] Annotation { get; set; }

        [ProtoMember(2)]
        public List<byte[]> Ranges { get; set; }

        public void AppendToStringBuilder(StringBuilder sb)
        {
            var serializer = new RowSerializer();
            sb.Append("{ Annotation:");
            var annotation = Annotation == null ? null : serializer.Deserialize(TableRef.Annotation, Annotation);
            if (annotation is Annotation row)
                row.AppendToStringBuilder(sb);
            else
                sb.Append("null");
            sb.Append(", Ranges:[");
            foreach (var range in Ranges ?? new List<byte[]>())
            {
                if (serializer.Deserialize(TableRef.AnnotationRange, range) is AnnotationRange annotationRange)
                    annotationRange.AppendToStringBuilder(sb);
            }
            sb.Append("] }");
        }
    }
}
