/*
 * Request message that marks a user form submission under a title as read, sent with the protocol
 * id and session reference as protobuf-net fields 1 to 4.
 */
using RALROZA.Common;
using Common.Communication;
using RALROZA.Model;
using System;

namespace Communication.DTO
{
    [global::ProtoBuf.ProtoContract()]
    public class PutUserReadReceiptUpload : IPutUserReadReceiptUpload
    {
        public PutUserReadReceiptUpload()
        {
        }

        /// <summary>
        /// The first parameter fills ProtocolId, and each remaining argument goes to the property
        /// of the same name, in the same order as the field numbers.
        /// </summary>
        public PutUserReadReceiptUpload(Int32 protocol, Guid sessionRef, Guid userFormSubmissionRef, Guid titleRef)
        {
            this.ProtocolId = protocol;
            this.SessionRef = sessionRef;
            this.UserFormSubmissionRef = userFormSubmissionRef;
            this.TitleRef = titleRef;
        }

        [global::ProtoBuf.ProtoMember(1)]
        public Int32 ProtocolId { get; set; }
        [global::ProtoBuf.ProtoMember(2)]
        public Guid SessionRef { get; set; }
        [global::ProtoBuf.ProtoMember(3)]
        public Guid UserFormSubmissionRef { get; set; }
        [global::ProtoBuf.ProtoMember(4)]
        public Guid TitleRef { get; set; }
    }
}
