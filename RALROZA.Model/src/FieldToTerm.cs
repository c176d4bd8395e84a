/*
 * The set of term ids that occur in one search field. The row is keyed by the field id (Id is the
 * same value, for the pipeline); the set is stored in the Value column as 4-byte little-endian ids
 * and sent as protobuf field 1.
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
    public class FieldToTerm : IBasicModel
    {
        public FieldToTerm()
        {
            TermIds = new HashSet<int>();
        }

        public FieldToTerm(int fieldId, HashSet<int> termIds)
        {
            FieldId = fieldId;
            TermIds = termIds ?? new HashSet<int>();
        }

        [Preserve]
        [PrimaryKey]
        public int FieldId { get; set; }

        [Ignore]
        public int Id
        {
            get { return FieldId; }
            set { FieldId = value; }
        }

        [Ignore, ProtoMember(1)]
        public HashSet<int> TermIds { get; set; }

        /// <summary>
        /// The stored form of TermIds.
        /// </summary>
        [Preserve]
        public byte[] Value
        {
            get { return IntSetBytes.ToBytes(TermIds); }
            set { TermIds = IntSetBytes.FromBytes(value); }
        }

        public void AppendToStringBuilder(StringBuilder sb)
        {
            sb.AppendFormat("{{ FieldId:{0}, TermIds:[{1}] }}", FieldId, string.Join(",", TermIds ?? new HashSet<int>()));
        }
    }
}
