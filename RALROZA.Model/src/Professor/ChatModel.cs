/*
 * A chat model entry stored in SQLite and carried over protobuf; JSON exposes only its id and
 * name, while the table keys, creation date and active flag are excluded from JSON.
 */
using System;
using System.Text.Json.Serialization;
using ProtoBuf;
using RALROZA.Common.Professor;
using SQLite;

namespace RALROZA.Model.Professor
{
    [ProtoContract]
    public class ChatModel : IChatModel
    {
        /// <summary>
        /// TableId is the SQLite auto-increment primary key, so new rows receive it from the
        /// database on insert.
        /// </summary>
        [JsonIgnore]
        [Preserve]
        [PrimaryKey, AutoIncrement]
        [ProtoMember(1)]
        public long TableId { get; set; }

        [JsonIgnore]
        [Preserve]
        [ProtoMember(2)]
        public Guid TableGuid { get; set; }

        [JsonPropertyName("id")]
        [Preserve]
        [ProtoMember(3)]
        public string Id { get; set; }

        [JsonPropertyName("name")]
        [Preserve]
        [ProtoMember(4)]
        public string Name { get; set; }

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
