/*
 * Request for the chat models, carrying only the protocol id under tag 1 and no session reference.
 */
using Common.Communication;
using ProtoBuf;
using RALROZA.Common;

namespace Communication.DTO
{
    [ProtoContract]
    public class GetChatModelsRequest : IGetChatModelsRequest, ITerminalRequest
    {
        [ProtoMember(1)]
        public int ProtocolId { get; set; }
        public GetChatModelsRequest() { }
        public GetChatModelsRequest(int protocolId)
        {
            ProtocolId = protocolId;
        }
    }
}
