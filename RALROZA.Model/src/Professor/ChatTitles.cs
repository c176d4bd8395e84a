/*
 * Wrapper that carries a sequence of ChatTitle records under the JSON key titles and protobuf
 * field 1.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using ProtoBuf;
using RALROZA.Common.Professor;

namespace RALROZA.Model.Professor
{
    [ProtoContract]
    public class ChatTitles
    {
        [JsonPropertyName("titles")]
        [Preserve]
        [ProtoMember(1)]
        public IEnumerable<ChatTitle> Titles { get; set; }
    }
}
