/*
 * Request for the processing state of a chat title version within a session. Unlike the other
 * requests here, the version reference takes tag 2 and the session takes tag 3.
 */
using Common.Communication;
using ProtoBuf;
using RALROZA.Common;

namespace Communication.DTO
{
    [ProtoContract]
    public class GetChatTitleStateRequest : IGetChatTitleStateRequest, ITerminalRequest
    {
        [ProtoMember(1)]
        public int ProtocolId { get; set; }
        [ProtoMember(2)]
        public Guid VersionRef { get; set; }
        [ProtoMember(3)]
        public Guid SessionRef { get; set; }
        public GetChatTitleStateRequest() { }
        public GetChatTitleStateRequest(int protocolId, Guid versionRef, Guid sessionRef)
        {
            ProtocolId = protocolId;
            VersionRef = versionRef;
            SessionRef = sessionRef;
        }
    }
}
