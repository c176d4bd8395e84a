/*
 * A tag row ties a user and an announcement to an optional string value and an active flag.
 * TableId is both the SQLite primary key and protobuf field 1, so it survives binary
 * serialization.
 */
using Common.Announcement;
using ProtoBuf;
using SQLite;

namespace RALROZA.Model
{
    [ProtoContract]
    public class Tag : ITag
    {
        [Preserve]
        [PrimaryKey, ProtoMember(1)]
        public long TableId { get; set; }
        [Preserve]
        [ProtoMember(2)]
        public long UserId { get; set; }
        [Preserve]
        [ProtoMember(3)]
        public long AnnouncementId { get; set; }
        [Preserve]
        [ProtoMember(4)]
        public string? Value { get; set; }
        [Preserve]
        [ProtoMember(5)]
        public bool Active { get; set; }
    }
}
