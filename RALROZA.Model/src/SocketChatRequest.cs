/*
 * Holds one AI chat request, with its id, model, messages, token limit, temperature, prompt and
 * optional title. JSON names shape the socket message, protobuf field numbers shape the stored
 * bytes, and a SQLite auto-increment key identifies the local row. Explicit interface members hand
 * out the concrete model, message and title objects as their interface types.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using ProtoBuf;
using RALROZA.Model.Professor;
using RALROZA.Utility.JsonConverters;
using SQLite;

namespace RALROZA.Model;

[ProtoContract]
public class SocketChatRequest : ISocketChatRequest
{
    /// <summary>
    /// The local row key is kept out of JSON and has no protobuf number, so neither serialized form
    /// carries it.
    /// </summary>
    [JsonIgnore]
    [PrimaryKey]
    [AutoIncrement]
    public long TableId {get; set;}
    /// <summary>
    /// "new Guid()" is not a fresh value, so every instance starts with the same TableGuid until it
    /// is set. No member uses protobuf field 2.
    /// </summary>
    [JsonIgnore]
    [Preserve]
    [ProtoMember(1)]  
    public Guid TableGuid { get; set; } = new Guid();

    /// <summary>
    /// In JSON the id is written through GuidToStringConverter, not the default Guid format.
    /// </summary>
    [JsonPropertyName("id")]
    [JsonConverter(typeof(GuidToStringConverter))]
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
    public CogniAITitle? Title { get; set; }
    /// <summary>
    /// These explicit members return the same objects as the typed properties, so callers using the
    /// interface see the same data.
    /// </summary>
    [JsonIgnore]
    RALROZA.Common.Professor.ICogniAIModel ISocketChatRequest.Model => Model;
    [JsonIgnore]
    IEnumerable<RALROZA.Common.Professor.IChatMessage> ISocketChatRequest.Messages => Messages;
    [JsonIgnore]
    RALROZA.Common.Professor.ICogniAITitle? ISocketChatRequest.Title => Title;

    /// <summary>
    /// SocketId has no protobuf number or JSON name attribute, so the protobuf bytes do not carry
    /// it.
    /// </summary>
    public string SocketId { get; set; }
}
