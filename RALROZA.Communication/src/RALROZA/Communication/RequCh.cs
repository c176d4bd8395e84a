/*
 * Requests one chunk of table data for a version within a session, bounded by a start and an end
 * range and naming the tables through a TableRef value. RequChR echoes the same range and table
 * selection in its reply.
 */
using System;
using ProtoBuf;
using RALROZA.Common;

namespace RALROZA.Communication
{
    [ProtoContract]
    public class RequCh : IRequestChunk, ITerminalRequest
    {
        public RequCh()
        {
        }

        public RequCh(IRequestChunk requestChunk)
        {
            ProtocolId = requestChunk.ProtocolId;
            VersionRef = requestChunk.VersionRef;
            SessionRef = requestChunk.SessionRef;
            StartRange = requestChunk.StartRange;
            EndRange = requestChunk.EndRange;
            TableIds = requestChunk.TableIds;
        }

        /// <summary>
        /// Takes endRange before startRange; a positional call written in start, end order swaps
        /// the bounds silently, since both are int.
        /// </summary>
        public RequCh(int protocolId, Guid versionRef, Guid sessionRef, int endRange, int startRange, TableRef tableIds)
        {
            ProtocolId = protocolId;
            VersionRef = versionRef;
            EndRange = endRange;
            SessionRef = sessionRef;
            StartRange = startRange;
            TableIds = tableIds;
        }

        [ProtoMember(1)]
        public int ProtocolId { get; set; }

        [ProtoMember(2)]
        public Guid VersionRef { get; set; }

        [ProtoMember(3)]
        public Guid SessionRef { get; set; }

        /// <summary>
        /// Serialized as tag 4, before EndRange at tag 5, whatever the constructor order.
        /// </summary>
        [ProtoMember(4)]
        public int StartRange { get; set; }

        [ProtoMember(5)]
        public int EndRange { get; set; }

        [ProtoMember(6)]
        public TableRef TableIds { get; set; }
    }
}
