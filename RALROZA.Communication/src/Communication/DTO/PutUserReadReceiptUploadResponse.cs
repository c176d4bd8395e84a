/*
 * Response to a user read receipt upload that holds a status, session reference, protocol id and a
 * 64-bit notification value as protobuf-net fields 1 to 4.
 */
using RALROZA.Common;
using Common.Communication;
using RALROZA.Model;
using System;

namespace Communication.DTO
{
    [global::ProtoBuf.ProtoContract()]
    public class PutUserReadReceiptUploadResponse : IPutUserReadReceiptUploadResponse
    {
        public PutUserReadReceiptUploadResponse(StatusCode status, Int32 protocolId, Guid sessionRef, Int64 notification)
        {
            this.Status = status;
            this.SessionRef = sessionRef;
            this.ProtocolId = protocolId;
            this.Notification = notification;
        }

        public PutUserReadReceiptUploadResponse()
        {

        }

        /// <summary>
        /// The field numbers fix the serialized layout; renumbering or reusing a tag breaks peers
        /// that still read the old numbers.
        /// </summary>
        [global::ProtoBuf.ProtoMember(1)]
        public StatusCode Status { get; set; }
        [global::ProtoBuf.ProtoMember(2)]
        public Guid SessionRef { get; set; }
        [global::ProtoBuf.ProtoMember(3)]
        public Int32 ProtocolId { get; set; }
        [global::ProtoBuf.ProtoMember(4)]
        public Int64 Notification { get; set; }
    }
}
