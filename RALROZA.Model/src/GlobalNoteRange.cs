/*
 * The stretch of one document a global note covers: from a term (and a character in it) to another.
 */
using System;
using ProtoBuf;
using RALROZA.Common;
using SQLite;

namespace RALROZA.Model
{
    [ProtoContract]
    public class GlobalNoteRange : IGlobalNoteRange
    {
        [Preserve]
        [PrimaryKey, ProtoMember(1)]
        public long TableId { get; set; }

        [Preserve]
        [ProtoMember(2)]
        public Guid TableGuid { get; set; }

        [Preserve]
        [ProtoMember(3)]
        public long GlobalNoteId { get; set; }

        [Preserve]
        [ProtoMember(4)]
        public int DocumentId { get; set; }

        [Preserve]
        [ProtoMember(5)]
        public int StartTermIndex { get; set; }

        [Preserve]
        [ProtoMember(6)]
        public int StartTermCharacterIndex { get; set; }

        [Preserve]
        [ProtoMember(7)]
        public int EndTermIndex { get; set; }

        [Preserve]
        [ProtoMember(8)]
        public int EndTermCharacterIndex { get; set; }
    }
}
