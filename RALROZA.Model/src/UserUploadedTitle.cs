/*
 * A record of a book title uploaded by a user, with its upload state, timestamps and a Guid
 * reference to the title, stored in SQLite and serialized to protobuf.
 */
using ProtoBuf;
using RALROZA.Common;
using SQLite;
using System;

namespace RALROZA.Model
{
    [ProtoContract]
    public class UserUploadedTitle : IUserUploadedTitle
    {
        /// <summary>
        /// TableId is a primary key without AutoIncrement, so the value set on the object is the
        /// one inserted.
        /// </summary>
        [Preserve]
        [PrimaryKey]
        [ProtoMember(1)]
        public long TableId { get; set; }

        [Preserve]
        [ProtoMember(2)]
        public Guid TableGuid { get; set; }

        [Preserve]
        [ProtoMember(3)]
        public long UserId { get; set; }

        [Preserve]
        [ProtoMember(4)]
        public long TitleId { get; set; }

        [Preserve]
        [ProtoMember(5)]
        public short UploadState { get; set; }

        [Preserve]
        [ProtoMember(6)]
        public DateTime LastModified { get; set; }

        [Preserve]
        [ProtoMember(7)]
        public DateTime CreationDate { get; set; }

        [Preserve]
        [ProtoMember(8)]
        public string BookName { get; set; }

        [Preserve]
        [ProtoMember(9)]
        public Guid TitleRef { get; set; }

        public UserUploadedTitle()
        {

        }
    }
}
