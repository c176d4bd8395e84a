/*
 * An aggregate search term: a term prefix (Value) and the set of documents (header ids) holding
 * any term that starts with it. The set is stored in the HeadIdsValue column as 4-byte
 * little-endian ids and sent as protobuf field 2. Id is not a protobuf field: the pipeline sets it
 * from the row id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ProtoBuf;
using RALROZA.Model.Interfaces.ComPipeline;
using SQLite;

namespace RALROZA.Model
{
    [ProtoContract]
    public class AggTerm : IBasicModel
    {
        public AggTerm()
        {
            HeadIds = new HashSet<int>();
        }

        public AggTerm(int id, string value, HashSet<int> headIds)
        {
            Id = id;
            Value = value;
            HeadIds = headIds ?? new HashSet<int>();
        }

        [Preserve]
        [PrimaryKey]
        public int Id { get; set; }

        [Preserve]
        [MaxLength(255), Indexed(Name = "AggTerm_Value"), ProtoMember(1)]
        public string Value { get; set; }

        [Ignore, ProtoMember(2)]
        public HashSet<int> HeadIds { get; set; }

        /// <summary>
        /// The stored form of HeadIds.
        /// </summary>
        [Preserve]
        public byte[] HeadIdsValue
        {
            get { return IntSetBytes.ToBytes(HeadIds); }
            set { HeadIds = IntSetBytes.FromBytes(value); }
        }

        public void AppendToStringBuilder(StringBuilder sb)
        {
            sb.AppendFormat("{{ Id:{0}, Value:'{1}', HeadIds:[{2}] }}", Id, Value, string.Join(",", HeadIds ?? new HashSet<int>()));
        }
    }
}
