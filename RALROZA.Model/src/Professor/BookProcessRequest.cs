/*
 * Request describing one batch of HTML content for a book version, serializable as JSON under
 * camelCase names and as protobuf with fixed field numbers.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json.Serialization;
using ProtoBuf;
using RALROZA.Utility.JsonConverters;

namespace RALROZA.Model.Professor
{
    [ProtoContract]
    public class BookProcessRequest
    {
        /// <summary>
        /// The Guid is written to JSON as a string through GuidToStringConverter; the protobuf
        /// numbers 1 to 8 identify fields on the wire, so changing them breaks reading previously
        /// encoded data.
        /// </summary>
        [JsonPropertyName("versionGuid"), JsonConverter(typeof(GuidToStringConverter))]
        [ProtoMember(1)]
        public Guid VersionGuid { get; set; }

        [JsonPropertyName("title")]
        [ProtoMember(2)]
        public string Title { get; set; }

        [JsonPropertyName("htmlStreams")]
        [ProtoMember(3)]
        public List<StreamContent> HtmlStreams { get; set; }

        [JsonPropertyName("versionName")]
        [ProtoMember(4)]
        public string VersionName { get; set; }

        [JsonPropertyName("segmentBatchSize")]
        [ProtoMember(5)]
        public int SegmentBatchSize { get; set; }

        [JsonPropertyName("totalSegments")]
        [ProtoMember(6)]
        public int TotalSegments { get; set; }

        [JsonPropertyName("firstBatch")]
        [ProtoMember(7)]
        public bool FirstBatch { get; set; }

        [JsonPropertyName("lastBatch")]
        [ProtoMember(8)]
        public bool LastBatch { get; set; }
    }
}
