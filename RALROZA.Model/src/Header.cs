/*
 * One header of a book's table of contents, stored in the Header table (Id, Parent, Value = title,
 * ChildCount) and sent as protobuf bytes by RowSerializer. The search fields (hit counts, rank,
 * score) are filled at run time for the TOC and search results and are not stored or sent. Id is
 * not a protobuf field: the pipeline sets it from the row id.
 */
using System.Text;
using ProtoBuf;
using RALROZA.Model.Interfaces.Content;
using SQLite;

namespace RALROZA.Model
{
    [ProtoContract]
    public class Header : ICommonHeader
    {
        public Header()
        {
        }

        public Header(int id, int parent, string value, int childCount)
        {
            Id = id;
            Parent = parent;
            Value = value;
            ChildCount = childCount;
        }

        [Preserve]
        [PrimaryKey]
        public int Id { get; set; }

        [Preserve]
        [Indexed(Name = "Header_Parent"), ProtoMember(2)]
        public int Parent { get; set; }

        [Preserve]
        [MaxLength(65536), ProtoMember(1)]
        public string Value { get; set; }

        [Preserve]
        [ProtoMember(3)]
        public int ChildCount { get; set; }

        [Ignore]
        public bool IsHit { get; set; }

        [Ignore]
        public int HitCount { get; set; }

        [Ignore]
        public int ChildrenHitCount { get; set; }

        [Ignore]
        public int Rank { get; set; }

        [Ignore]
        public double Score { get; set; }

        public void AppendToStringBuilder(StringBuilder sb)
        {
            sb.AppendFormat("{{ Id:{0}, Parent:{1}, Value:'{2}', ChildCount:{3} }}", Id, Parent, Value, ChildCount);
        }
    }
}
