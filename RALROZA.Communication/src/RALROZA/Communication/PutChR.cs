/*
 * Protobuf response to a chunk upload: it echoes the chunk's protocol id, session and version
 * references, range bounds and table reference alongside a StatusCode.
 */
using System;
using RALROZA.Common;
using ProtoBuf;

namespace RALROZA.Communication
{
    [ProtoContract()]
    public class PutChR : IPutChunkResponse
    {
        #region Factories, Constructors

        public PutChR()
        {
        }

        /// <summary>
        /// Copies all seven fields from any IPutChunkResponse implementation into this serializable
        /// type.
        /// </summary>
        public PutChR(IPutChunkResponse requestChunkResponse)
        {
            Status = requestChunkResponse.Status;
            ProtocolId = requestChunkResponse.ProtocolId;
            VersionRef = requestChunkResponse.VersionRef;
            StartRange = requestChunkResponse.StartRange;
            EndRange = requestChunkResponse.EndRange;
            SessionRef = requestChunkResponse.SessionRef;
            TableIds = requestChunkResponse.TableIds;
        }

        public PutChR(StatusCode status, int protocolId, Guid sessionRef,
            Guid versionRef, int startRange, int endRange, TableRef tableIds)
        {
            Status = status; ProtocolId = protocolId;
            SessionRef = sessionRef; VersionRef = versionRef;
            StartRange = startRange; EndRange = endRange;
            TableIds = tableIds;
        }




        #endregion

        #region Properties
        /// <summary>
        /// Tags 1 to 7 fix the wire layout. The order differs from PutCh, where VersionRef is tag 2
        /// and SessionRef is tag 3, so neither message can be read as the other.
        /// </summary>
        [ProtoMember(1)]
        public StatusCode Status { get; set; }

        [ProtoMember(2)]
        public Int32 ProtocolId { get; set; }

        /// <summary>Transport Session</summary>
        [ProtoMember(3)]
        public Guid SessionRef { get; set; }

        [ProtoMember(4)]
        public Guid VersionRef { get; set; }

        [ProtoMember(5)]
        public Int32 StartRange { get; set; }
        [ProtoMember(6)]
        public Int32 EndRange { get; set; }
        [ProtoMember(7)]
        public TableRef TableIds { get; set; }


        #endregion
    }
}
