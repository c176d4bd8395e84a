/*
 * A chat title record tied to a version Guid, stored in SQLite and serialized to protobuf; JSON
 * carries only versionId, written as a string via GuidToStringConverter, and title.
 */
using System;
using RALROZA.Utility.JsonConverters;
using System.Text.Json.Serialization;
using ProtoBuf;
using RALROZA.Common.Professor;
using SQLite;

namespace RALROZA.Model.Professor
{
    [ProtoContract]
    public class ChatTitle : IChatTitle
    {
        [JsonIgnore]
        [Preserve]
        [PrimaryKey, AutoIncrement]
        [ProtoMember(1)]
        public long TableId { get; set; }

        [JsonIgnore]
        [Preserve]
        [ProtoMember(2)]
        public Guid TableGuid { get; set; }

        [JsonPropertyName("versionId"), JsonConverter(typeof(GuidToStringConverter))]
        [Preserve]
        [ProtoMember(3)]
        public Guid VersionId { get; set; }

        [JsonPropertyName("title")]
        [Preserve]
        [ProtoMember(4)]
        public string Title { get; set; }

        /// <summary>
        /// CreationDate is nullable, so it can remain unset; it and IsActive are excluded from
        /// JSON.
        /// </summary>
        [JsonIgnore]
        [Preserve]
        [ProtoMember(5)]
        public DateTime? CreationDate { get; set; }

        [JsonIgnore]
        [Preserve]
        [ProtoMember(6)]
        public bool IsActive { get; set; }
    }
}
