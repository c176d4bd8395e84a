/*
 * Request message that pairs a protocol id with a concrete ChatRequest, serialized by protobuf-net
 * as fields 1 and 2.
 */
using RALROZA.Common.Professor;
using RALROZA.Model.Professor;
using System;

namespace Communication.DTO
{
    [global::ProtoBuf.ProtoContract()]
    public class PostChatRequest : Common.Communication.IPostChatRequest
    {
        [global::ProtoBuf.ProtoMember(1)]
        public Int32 ProtocolId { get; set; }
        [global::ProtoBuf.ProtoMember(2)]
        public ChatRequest ChatRequest { get; set; }

        /// <summary>
        /// The explicit implementation gives interface callers the same object typed as
        /// IChatRequest, so the serialized property can keep its concrete type.
        /// </summary>
        IChatRequest Common.Communication.IPostChatRequest.ChatRequest => ChatRequest;

        public PostChatRequest()
        {

        }

        public PostChatRequest(Int32 protocolId,
                               ChatRequest chatRequest)
        {
            ProtocolId = protocolId;
            ChatRequest = chatRequest;
        }
    }
}
