/*
 * Request message that asks for the attachments of one user form submission under a title, sent
 * with the protocol id and session reference as protobuf-net fields 1 to 4.
 */
using RALROZA.Common;
using Common.Communication;
using System;

namespace Communication.DTO
{
    [global::ProtoBuf.ProtoContract()]
    public class PutUserFormAttachmentDownload : IPutUserFormAttachmentDownload
    {
        public PutUserFormAttachmentDownload()
        {
        }

        /// <summary>
        /// The userFormSubmission argument fills UserFormSubmissionRef; the order of assignments in
        /// the body has no effect on the serialized layout.
        /// </summary>
        public PutUserFormAttachmentDownload(Int32 protocol, Guid sessionRef, Guid titleRef, Guid userFormSubmission)
        {

            this.TitleRef = titleRef;
            this.ProtocolId = protocol;
            this.SessionRef = sessionRef;
            this.UserFormSubmissionRef = userFormSubmission;
        }

        [global::ProtoBuf.ProtoMember(1)]
        public Int32 ProtocolId { get; set; }
        [global::ProtoBuf.ProtoMember(2)]
        public Guid SessionRef { get; set; }
        [global::ProtoBuf.ProtoMember(3)]
        public Guid TitleRef { get; set; }
        [global::ProtoBuf.ProtoMember(4)]
        public Guid UserFormSubmissionRef { get; set; }
    }
}
