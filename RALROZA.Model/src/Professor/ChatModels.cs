/*
 * Wrapper that carries a sequence of ChatModel entries under the JSON key models and protobuf
 * field 1.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using ProtoBuf;

namespace RALROZA.Model.Professor
{
    [ProtoContract]
    public class ChatModels
    {
        [JsonPropertyName("models")]
        [Preserve]
        [ProtoMember(1)]
        public IEnumerable<ChatModel> Models { get; set; }
    }
}
