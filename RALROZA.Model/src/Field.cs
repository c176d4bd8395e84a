/*
 * One search field of a book (its name in Value). Id is not a protobuf field: the pipeline sets it from the
 * row id.
 */
using System.Text;
using ProtoBuf;
using RALROZA.Model.Interfaces.Content;
using SQLite;

namespace RALROZA.Model
{
    [ProtoContract]
    public class Field : IField, RALROZA.Common.IIntValuePair
    {
        public Field()
        {
        }

        public Field(int id, string value)
        {
            Id = id;
            Value = value;
        }

        [Preserve]
        [PrimaryKey]
        public int Id { get; set; }

        [Preserve]
        [MaxLength(65536), ProtoMember(1)]
        public string Value { get; set; }

        public bool Equals(RALROZA.Common.IIntValuePair other) => other != null && Id == other.Id;

        public void AppendToStringBuilder(StringBuilder sb)
        {
            sb.AppendFormat("{{ Id:{0}, Value:'{1}' }}", Id, Value);
        }
    }
}
