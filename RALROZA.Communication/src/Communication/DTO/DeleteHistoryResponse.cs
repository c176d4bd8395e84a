/*
 * Reply to a history deletion that carries a status, echoes the protocol id and session reference,
 * and adds a long notification value. Tags 1 to 4 fix its wire layout.
 */
using Common.Communication;
using ProtoBuf;
using RALROZA.Common;

namespace Communication.DTO
{
    [ProtoContract]
    public class DeleteHistoryResponse :  IDeleteHistoryResponse
    {
        /// <summary>
        /// protobuf-net calls this parameterless constructor when deserializing and then fills the
        /// properties by tag.
        /// </summary>
        public DeleteHistoryResponse() { }

        public DeleteHistoryResponse(StatusCode status, int protocolId, Guid sessionRef, long notification)
        {
            Status = status;
            ProtocolId = protocolId;
            SessionRef = sessionRef;
            Notification = notification;
        }
        [ProtoMember(1)]
        public StatusCode Status { get; set; }

        [ProtoMember(2)]
        public int ProtocolId { get; set; }

        [ProtoMember(3)]
        public Guid SessionRef { get; set; }
        [ProtoMember(4)]
        public long Notification { get; set; }
    }
}
