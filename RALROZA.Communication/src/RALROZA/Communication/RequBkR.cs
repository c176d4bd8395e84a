/*
 * Returns a book shell as raw bytes with a status, the protocol id and the session and version
 * refs. It can be built from its parts or copied from any other IRequestBookResponse, which gives
 * protobuf-net a concrete contract type to write.
 */
using System;
using ProtoBuf;
using RALROZA.Common;

namespace RALROZA.Communication
{
    [ProtoContract]
    public class RequBkR : IRequestBookResponse
    {
        public RequBkR()
        {
        }

        public RequBkR(IRequestBookResponse requestBookResponse)
        {
            Status = requestBookResponse.Status;
            ProtocolId = requestBookResponse.ProtocolId;
            SessionRef = requestBookResponse.SessionRef;
            VersionRef = requestBookResponse.VersionRef;
            // The byte array is shared with the source rather than cloned, so changes to one show
            // in the other.
            BookShell = requestBookResponse.BookShell;
        }

        public RequBkR(StatusCode status, int protocolId, Guid sessionRef, Guid versionRef, byte[] bookShell)
        {
            Status = status;
            ProtocolId = protocolId;
            SessionRef = sessionRef;
            VersionRef = versionRef;
            BookShell = bookShell;
        }

        [ProtoMember(1)]
        public StatusCode Status { get; set; }

        [ProtoMember(2)]
        public int ProtocolId { get; set; }

        [ProtoMember(3)]
        public Guid SessionRef { get; set; }

        [ProtoMember(4)]
        public Guid VersionRef { get; set; }

        [ProtoMember(5)]
        public byte[] BookShell { get; set; }
    }
}
