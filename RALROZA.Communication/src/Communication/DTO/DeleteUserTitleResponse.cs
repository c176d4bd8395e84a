/*
 * Reply to a title deletion with a status plus the echoed protocol id and session reference,
 * serialized under tags 1 to 3.
 */
using Common.Communication;
using ProtoBuf;
using RALROZA.Common;

namespace Communication.DTO
{
    [ProtoContract]
    public class DeleteUserTitleResponse : IDeleteUserTitleResponse
    {
        public DeleteUserTitleResponse() { }
        /// <summary>
        /// Parameters come as protocol id, session, status, which differs from the tag order where
        /// Status is 1, so callers must follow this constructor order.
        /// </summary>
        public DeleteUserTitleResponse(int protocolId, Guid sessionRef, StatusCode status)
        {
            ProtocolId = protocolId;
            SessionRef = sessionRef;
            Status = status;
        }
        [ProtoMember(1)]
        public StatusCode Status { get; set; }

        [ProtoMember(2)]
        public int ProtocolId { get; set; }
        [ProtoMember(3)]
        public Guid SessionRef { get; set; }
    }
}
