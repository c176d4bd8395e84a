/*
 * Requests a span of bytes for a version within a session, given by a starting offset and a byte
 * count, with an int Selector passed through unchanged.
 */
using System;
using ProtoBuf;
using RALROZA.Common;

namespace RALROZA.Communication
{
    [ProtoContract]
    public class RequDownload : IRequestDownload, ITerminalRequest
    {
        public RequDownload()
        {
        }

        public RequDownload(IRequestDownload requestDown)
        {
            ProtocolId = requestDown.ProtocolId;
            VersionRef = requestDown.VersionRef;
            SessionRef = requestDown.SessionRef;
            Selector = requestDown.Selector;
            StartingOffset = requestDown.StartingOffset;
            ByteCount = requestDown.ByteCount;
        }

        /// <summary>
        /// The argument order is selector, offset, count, which matches the tags; offset and count
        /// are long, so ranges beyond the int limit fit.
        /// </summary>
        public RequDownload(int protocolId, Guid versionRef, Guid sessionRef, int selector, long startingOffset, long byteCount)
        {
            ProtocolId = protocolId;
            VersionRef = versionRef;
            Selector = selector;
            SessionRef = sessionRef;
            StartingOffset = startingOffset;
            ByteCount = byteCount;
        }

        [ProtoMember(1)]
        public int ProtocolId { get; set; }

        [ProtoMember(2)]
        public Guid VersionRef { get; set; }

        [ProtoMember(3)]
        public Guid SessionRef { get; set; }

        [ProtoMember(4)]
        public int Selector { get; set; }

        [ProtoMember(5)]
        public long StartingOffset { get; set; }

        [ProtoMember(6)]
        public long ByteCount { get; set; }
    }
}
