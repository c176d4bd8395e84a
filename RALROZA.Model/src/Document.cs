/*
 * The text (HTML) of one document (header) of a book. Id is not a protobuf field: the pipeline sets it from the
 * row id.
 */
using System.Text;
using ProtoBuf;
using RALROZA.Model.Interfaces.Content;
using SQLite;

namespace RALROZA.Model
{
    [ProtoContract]
    public class Document : ICommonDocument
    {
        public Document()
        {
        }

        public Document(int id, string value)
        {
            Id = id;
            Value = value;
        }

        [Preserve]
        [PrimaryKey]
        public int Id { get; set; }

        [Preserve]
        [MaxLength(2147483647), ProtoMember(1)]
        public string Value { get; set; }

        public void AppendToStringBuilder(StringBuilder sb)
        {
            sb.AppendFormat("{{ Id:{0}, Value:'{1}' }}", Id, Value);
        }
    }
}
