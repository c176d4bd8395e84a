/*
 * One named value of a book's metadata. Id is not a protobuf field: the pipeline sets it from the
 * row id.
 */
using System.Text;
using ProtoBuf;
using RALROZA.Model.Interfaces.ComPipeline;
using SQLite;

namespace RALROZA.Model
{
    [ProtoContract]
    public class BookMeta : IBasicModel
    {
        public BookMeta()
        {
        }

        public BookMeta(int id, string name, string value)
        {
            Id = id;
            Name = name;
            Value = value;
        }

        [Preserve]
        [PrimaryKey]
        public int Id { get; set; }

        [Preserve]
        [MaxLength(255), Indexed(Name = "BookMeta_Name"), ProtoMember(1)]
        public string Name { get; set; }

        [Preserve]
        [MaxLength(65536), ProtoMember(2)]
        public string Value { get; set; }

        public void AppendToStringBuilder(StringBuilder sb)
        {
            sb.AppendFormat("{{ Id:{0}, Name:'{1}', Value:'{2}' }}", Id, Name, Value);
        }
    }
}
