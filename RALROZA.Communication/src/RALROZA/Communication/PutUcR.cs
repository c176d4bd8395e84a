/*
 * Answers a row-change upload with a status, the echoed protocol id, session and version refs, a
 * UTC server time stamp and a notification value; the parameterless constructor leaves every field
 * at its default.
 */
using System;
using ProtoBuf;
using RALROZA.Common;

namespace RALROZA.Communication
{
    [ProtoContract]
    [ComTransform]
    public class PutUcR : IPutUCUploadResponse
    {
        public PutUcR()
        {
        }

        public PutUcR(StatusCode status, int protocolId, Guid sessionRef, Guid versionRef, DateTime serverTimestamp, long notification)
        {
            Status = status;
            ProtocolId = protocolId;
            SessionRef = sessionRef;
            VersionRef = versionRef;
            ServerTimestamp = serverTimestamp;
            Notification = notification;
        }

        [ProtoMember(1)]
        public StatusCode Status { get; set; }

        [ProtoMember(2)]
        public int ProtocolId { get; set; }

        [ProtoMember(3)]
        public Guid SessionRef { get; set; }

        [ProtoMember(4)]
        public Guid VersionRef { get; set; }

        /// <summary>
        /// Tagged as UTC by the DateTimeKind attribute.
        /// </summary>
        [ProtoMember(5)]
        [DateTimeKind(DateTimeKind.Utc)]
        public DateTime ServerTimestamp { get; set; }

        [ProtoMember(6)]
        public long Notification { get; set; }
    }
}
