/*
 * A global note as the server sends it and the device keeps it (one SQLite row keyed by TableId).
 * State holds the GlobalNoteState as a short; FriendlyNoteState reads it as the enum.
 */
using System;
using ProtoBuf;
using RALROZA.Common;
using SQLite;

namespace RALROZA.Model
{
    [ProtoContract]
    public class GlobalNote : IGlobalNote
    {
        [Preserve]
        [PrimaryKey, ProtoMember(1)]
        public long TableId { get; set; }

        [Preserve]
        [ProtoMember(2)]
        public Guid TableGuid { get; set; }

        [Preserve]
        [ProtoMember(3)]
        public long VersionId { get; set; }

        [Preserve]
        [ProtoMember(4)]
        public long UserId { get; set; }

        [Preserve]
        [ProtoMember(5)]
        public short State { get; set; }

        [Preserve]
        [ProtoMember(6)]
        public short Type { get; set; }

        [Preserve]
        [ProtoMember(7)]
        public string Name { get; set; }

        [Preserve]
        [ProtoMember(8)]
        public string Note { get; set; }

        [Preserve]
        [ProtoMember(9)]
        public string Breadcrumb { get; set; }

        [Preserve]
        [ProtoMember(10)]
        public bool IsVisible { get; set; }

        [Preserve]
        [ProtoMember(11)]
        public DateTime CreationDate { get; set; }

        [Preserve]
        [ProtoMember(12)]
        public DateTime LastModified { get; set; }

        [Ignore]
        public GlobalNoteState FriendlyNoteState => (GlobalNoteState)State;
    }
}
