using System;
using ProtoBuf;
using RALROZA.Common;
using SQLite;

namespace RALROZA.Model
{
    /// <summary>
    /// To support multiple attachments one must request individual attachments through the
    /// web server services.  Do not record WebVersionAttachment as primary or foreign keys.
    /// </summary>
    [ProtoContract]
    public class UserFormSubmissionAttachment : IUserFormSubmissionAttachment
    {
        [Preserve]
        [PrimaryKey, AutoIncrement]
        [ProtoMember(1)]

        public long TableId { get; set; }

        [Preserve]
        [ProtoMember(2)]

        public long UserFormSubmissionId { get; set; }

        [Preserve]
        [ProtoMember(3)]
        public string AttachmentExtension { get; set; }

        [Preserve]
        [ProtoMember(4)]
        public byte[] AttachmentData { get; set; }

        /// <summary>
        /// The date when this attachment was created on the web server.
        /// </summary>
        [Preserve]
        [ProtoMember(5)]
        public DateTime CreationDate { get; set; }

        /// <summary>
        /// The date when this attachment was last modified on the web server.
        /// </summary>
        [Preserve]
        [ProtoMember(6)]
        public DateTime LastModificationDate { get; set; }

        /// <summary>
        /// Use this as the universal Id
        /// </summary>
        [Preserve]
        [ProtoMember(7)]
        public Guid TableGuid { get; set; }

        /// <summary>
        /// User defined name for the attachment.
        /// </summary>
        [Preserve]
        [ProtoMember(8)]
        public string Name { get; set; }

        public UserFormSubmissionAttachment()
        {

        }
    }
}
