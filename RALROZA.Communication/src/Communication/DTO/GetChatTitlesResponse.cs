/*
 * Reply with a status and the chat titles as a concrete list under tag 2, exposed through the
 * get-only ChatTitles.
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
    public class GetChatTitlesResponse : IGetChatTitlesResponse
    {
        [ProtoMember(1)]
        public StatusCode Status { get; set; }
        [ProtoMember(2)]
        public List<ChatTitle> _chatTitles { get; set; }
        /// <summary>
        /// Returns the stored list object without copying, so it stays mutable through _chatTitles.
        /// It is null when none was set.
        /// </summary>
        public IEnumerable<IChatTitle> ChatTitles => 
            _chatTitles;
        public GetChatTitlesResponse() { }
        public GetChatTitlesResponse(StatusCode status, List<ChatTitle> chatTitles)
        {
            Status = status;
            _chatTitles = chatTitles;
        }
    }
}
