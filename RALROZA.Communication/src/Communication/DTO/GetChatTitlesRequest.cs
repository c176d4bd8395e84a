/*
 * Request for the chat titles, carrying only the protocol id under tag 1 and no session reference.
 */
using Common.Communication;
using ProtoBuf;
using RALROZA.Common;

namespace Communication.DTO
{
    [ProtoContract]
    public class GetChatTitlesRequest : IGetChatTitlesRequest, ITerminalRequest
    {
        [ProtoMember(1)]
        public int ProtocolId { get; set; }
        public GetChatTitlesRequest() { }
        public GetChatTitlesRequest(int protocolId)
        {
            ProtocolId = protocolId;
        }
    }
}
