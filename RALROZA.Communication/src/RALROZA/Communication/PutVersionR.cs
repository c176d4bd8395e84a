/*
 * Acknowledges a version registration with a status and the protocol id, session and version refs
 * echoed back in protobuf tags 1 to 4.
 */
using System;
using ProtoBuf;
using RALROZA.Common;

namespace RALROZA.Communication
{
    [ProtoContract]
    public class PutVersionR : IPutVersionResponse
    {
        public PutVersionR()
        {
        }

        /// <summary>
        /// Copies its arguments as given; the order puts sessionRef before versionRef.
        /// </summary>
        public PutVersionR(StatusCode status, int protocolId, Guid sessionRef, Guid versionRef)
        {
            Status = status;
            ProtocolId = protocolId;
            SessionRef = sessionRef;
            VersionRef = versionRef;
        }

        [ProtoMember(1)]
        public StatusCode Status { get; set; }

        [ProtoMember(2)]
        public int ProtocolId { get; set; }

        [ProtoMember(3)]
        public Guid SessionRef { get; set; }

        [ProtoMember(4)]
        public Guid VersionRef { get; set; }
    }
}
