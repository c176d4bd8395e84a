/*
 * Reply with a status and a concrete list of chat models serialized under tag 2.
 */
using Common.Communication;
using ProtoBuf;
using System.Collections.Generic;
using RALROZA.Common;
using RALROZA.Common.Professor;
using RALROZA.Model.Professor;

namespace Communication.DTO
{
    [ProtoContract]
    public class GetChatModelsResponse : IGetChatModelsResponse
    {
        [ProtoMember(1)]
        public StatusCode Status { get; set; }
        [ProtoMember(2)]
        public List<ChatModel> _ChatModels { get; set; }
        /// <summary>
        /// Exposes the same list object as IEnumerable without copying or filtering. It is null
        /// when no list was set.
        /// </summary>
        public IEnumerable<IChatModel> ChatModels =>
            _ChatModels;
        public GetChatModelsResponse() { }
        public GetChatModelsResponse(StatusCode status, List<ChatModel> ChatModels)
        {
            Status = status;
            _ChatModels = ChatModels;
        }
    }
}
