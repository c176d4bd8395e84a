/*
 * Request message that carries comment text for one announcement, identified by a 64-bit id, with
 * the protocol id and session reference as protobuf-net fields 1 to 4.
 */
using RALROZA.Common;
using Common.Communication;
using RALROZA.Model;
using System;

namespace Communication.DTO
{
    [global::ProtoBuf.ProtoContract()]
    public class PutAnnouncementCommentUpload : IPutAnnouncementCommentUpload
    {
        public PutAnnouncementCommentUpload()
        {
        }

        /// <summary>
        /// The comment comes before the announcement id here, while the field numbers put
        /// AnnouncementId (3) before Comment (4); assignment goes by name, so the wire layout is
        /// unaffected.
        /// </summary>
        public PutAnnouncementCommentUpload(Int32 protocol, Guid sessionRef, String comment, Int64 announcementId)
        {
            this.ProtocolId = protocol;
            this.SessionRef = sessionRef;
            this.AnnouncementId = announcementId;
            this.Comment = comment;
        }

        [global::ProtoBuf.ProtoMember(1)]
        public Int32 ProtocolId { get; set; }
        [global::ProtoBuf.ProtoMember(2)]
        public Guid SessionRef { get; set; }
        [global::ProtoBuf.ProtoMember(3)]
        public Int64 AnnouncementId { get; set; }
        [global::ProtoBuf.ProtoMember(4)]
        public String Comment { get; set; }
    }
}
