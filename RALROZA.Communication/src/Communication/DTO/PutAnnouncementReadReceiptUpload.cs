/*
 * Request message that marks one announcement, identified by Guid, as read, sent with the protocol
 * id and session reference as protobuf-net fields 1 to 3.
 */
using RALROZA.Common;
using Common.Communication;
using RALROZA.Model;
using System;

namespace Communication.DTO
{
    [global::ProtoBuf.ProtoContract()]
    public class PutAnnouncementReadReceiptUpload : IPutAnnouncementReadReceiptUpload
    {
        /// <summary>
        /// protobuf-net uses this constructor and then fills the properties from the incoming
        /// message.
        /// </summary>
        public PutAnnouncementReadReceiptUpload()
        {
        }

        public PutAnnouncementReadReceiptUpload(Int32 protocol, Guid sessionRef, Guid announcementRef)
        {
            this.ProtocolId = protocol;
            this.SessionRef = sessionRef;
            this.AnnouncementRef = announcementRef;
        }

        [global::ProtoBuf.ProtoMember(1)]
        public Int32 ProtocolId { get; set; }
        [global::ProtoBuf.ProtoMember(2)]
        public Guid SessionRef { get; set; }
        [global::ProtoBuf.ProtoMember(3)]
        public Guid AnnouncementRef { get; set; }
    }
}
