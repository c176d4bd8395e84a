/*
 * One chat message as a role and content pair, mapped to JSON keys role and content and to
 * protobuf fields 1 and 2.
 */
using System.Text.Json.Serialization;
using RALROZA.Common.Professor;
using ProtoBuf;

namespace RALROZA.Model.Professor
{
    [ProtoContract]
    public class ChatMessage : IChatMessage
    {
        [JsonPropertyName("role")]
        [ProtoMember(1)]
        public string Role { get; set; }
        [JsonPropertyName("content")]
        [ProtoMember(2)]
        public string Content { get; set; }
    }
}
