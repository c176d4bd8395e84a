/*
 * Request message that submits a rating for one announcement, identified by Guid, with the
 * protocol id and session reference as protobuf-net fields 1 to 4.
 */
using RALROZA.Common;
using Common.Communication;
using RALROZA.Model;
using System;

namespace Communication.DTO
{
    [global::ProtoBuf.ProtoContract()]
    public class PutAnnouncementRating : IPutAnnouncementRating
    {
        public PutAnnouncementRating()
        {
        }

        public PutAnnouncementRating(Int32 protocol, Guid sessionRef, Int16 rating, Guid announcementRef)
        {
            this.ProtocolId = protocol;
            this.SessionRef = sessionRef;
            this.AnnouncementRef = announcementRef;
            this.Rating = rating;
        }

        [global::ProtoBuf.ProtoMember(1)]
        public Int32 ProtocolId { get; set; }
        [global::ProtoBuf.ProtoMember(2)]
        public Guid SessionRef { get; set; }
        /// <summary>
        /// Rating travels as a 16-bit integer, and this class enforces no range, so it accepts any
        /// Int16 value.
        /// </summary>
        [global::ProtoBuf.ProtoMember(3)]
        public Int16 Rating { get; set; }
        [global::ProtoBuf.ProtoMember(4)]
        public Guid AnnouncementRef { get; set; }

    }
}
