/*
 * Request for the user permissions tied to a session, carrying only the protocol id and session
 * reference under tags 1 and 2.
 */
using Common.Communication;
using ProtoBuf;
using RALROZA.Common;

namespace Communication.DTO
{
    [ProtoContract]
    public class GetUserPermissionRequest : IGetUserPermissionsRequest, ITerminalRequest
    {
        [ProtoMember(1)]
        public int ProtocolId { get; set; }

        [ProtoMember(2)]
        public Guid SessionRef { get; set; }

        public GetUserPermissionRequest() { }
        public GetUserPermissionRequest(int protocolId, Guid sessionRef)
        {
            ProtocolId = protocolId;
            SessionRef = sessionRef;
        }
    }
}
