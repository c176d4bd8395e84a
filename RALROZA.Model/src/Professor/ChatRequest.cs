/*
 * A chat request combining model, message history, token and temperature settings, prompt and
 * title; it is serialized to JSON and protobuf, has a SQLite key, and hands its concrete model,
 * messages and title to IChatRequest callers through explicit interface members.
 */
using System.Text.Json.Serialization;
using RALROZA.Utility.JsonConverters;
using RALROZA.Common.Professor;
using ProtoBuf;
using SQLite;
using System;
using System.Collections.Generic;

namespace RALROZA.Model.Professor
{
    [ProtoContract]
    public class ChatRequest : IChatRequest
    {
        /// <summary>
        /// TableId has no ProtoMember, so protobuf does not carry it; it is an auto-increment
        /// SQLite key.
        /// </summary>
        [JsonIgnore]
        [PrimaryKey, AutoIncrement]
        public long TableId { get; set; }

        [JsonIgnore]
        [Preserve]
        [ProtoMember(1)]
        public Guid TableGuid { get; set; }

        /// <summary>
        /// Id is written to JSON as a string through GuidToStringConverter.
        /// </summary>
        [JsonPropertyName("id"), JsonConverter(typeof(GuidToStringConverter))]
        [Preserve]
        [ProtoMember(3)]
        public Guid Id { get; set; }

        [JsonPropertyName("model")]
        [Preserve]
        [ProtoMember(4)]
        public CogniAIModel Model { get; set; }

        [JsonPropertyName("messages")]
        [Preserve]
        [ProtoMember(5)]
        public IEnumerable<ChatMessage> Messages { get; set; }

        [JsonPropertyName("maxTokens")]
        [Preserve]
        [ProtoMember(6)]
        public int MaxTokens { get; set; }

        [JsonPropertyName("temperature")]
        [Preserve]
        [ProtoMember(7)]
        public float Temperature { get; set; }

        [JsonPropertyName("prompt")]
        [Preserve]
        [ProtoMember(8)]
        public string Prompt { get; set; }

        [JsonPropertyName("title")]
        [Preserve]
        [ProtoMember(9)]
        public CogniAITitle Title { get; set; }
        /// <summary>
        /// These explicit members return the concrete properties typed as their interfaces, so both
        /// views share the same objects.
        /// </summary>
        [JsonIgnore]

        ICogniAIModel IChatRequest.Model => Model;
        [JsonIgnore]

        IEnumerable<IChatMessage> IChatRequest.Messages => Messages;
        [JsonIgnore]

        ICogniAITitle IChatRequest.Title => Title;

        /// <summary>
        /// SocketId has no ProtoMember, so protobuf does not carry it.
        /// </summary>
        public string SocketId { get; set; }
    }
}
