/*
 * Describes an AI model by id, display name, maximum length and token limit, serializable as JSON
 * and protobuf; ToString returns the name.
 */
using System.Text.Json.Serialization;
using ProtoBuf;
using RALROZA.Common.Professor;

namespace RALROZA.Model.Professor
{
    [ProtoContract]
    public class CogniAIModel : ICogniAIModel
    {
        /// <summary>
        /// The parameterless constructor is needed so that JSON and protobuf deserializers can
        /// create instances before setting properties, because another constructor exists.
        /// </summary>
        public CogniAIModel() { }
        public CogniAIModel(string id, string name, int maxLength, int tokenLimit) {
            Id = id;
            Name = name;
            MaxLength = maxLength;
            TokenLimit = tokenLimit;
        }

        [ProtoMember(1)]
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [ProtoMember(2)]
        [JsonPropertyName("name")]
        public string Name { get; set; }

        [ProtoMember(3)]
        [JsonPropertyName("maxLength")]
        public int MaxLength { get; set; }
        [ProtoMember(4)]
        [JsonPropertyName("tokenLimit")]
        public int TokenLimit { get; set; }

        /// <summary>
        /// Returns null when Name has not been set.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
