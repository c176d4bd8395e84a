/*
 * Requests the book shell for one version within a session, identified by protocol id, version ref
 * and session ref.
 */
using System;
using ProtoBuf;
using RALROZA.Common;

namespace RALROZA.Communication
{
    [ProtoContract]
    public class RequBk : IRequestBook, ITerminalRequest
    {
        public RequBk()
        {
        }

        /// <summary>
        /// Copies the three ids from any IRequestBook, giving a protobuf-net contract instance
        /// built from another implementation.
        /// </summary>
        public RequBk(IRequestBook requestBook)
        {
            ProtocolId = requestBook.ProtocolId;
            VersionRef = requestBook.VersionRef;
            SessionRef = requestBook.SessionRef;
        }

        public RequBk(int protocolId, Guid versionRef, Guid sessionRef)
        {
            ProtocolId = protocolId;
            VersionRef = versionRef;
            SessionRef = sessionRef;
        }

        [ProtoMember(1)]
        public int ProtocolId { get; set; }

        [ProtoMember(2)]
        public Guid VersionRef { get; set; }

        [ProtoMember(3)]
        public Guid SessionRef { get; set; }
    }
}
