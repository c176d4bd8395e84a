/*
 * Asks for a book shell to be built for a version within a session, sending only the protocol id
 * and the session and version refs.
 */
using System;
using ProtoBuf;
using RALROZA.Common;

namespace RALROZA.Communication
{
    [ProtoContract]
    public class RequBuildShell : IRequestBuildShell, ITerminalRequest
    {
        public RequBuildShell()
        {
        }

        public RequBuildShell(IRequestBuildShell buildShellRequest)
        {
            ProtocolId = buildShellRequest.ProtocolId;
            SessionRef = buildShellRequest.SessionRef;
            VersionRef = buildShellRequest.VersionRef;
        }

        /// <summary>
        /// Takes sessionRef before versionRef, the reverse of RequBk, but in step with this class's
        /// own tag order.
        /// </summary>
        public RequBuildShell(int protocolId, Guid sessionRef, Guid versionRef)
        {
            ProtocolId = protocolId;
            SessionRef = sessionRef;
            VersionRef = versionRef;
        }

        [ProtoMember(1)]
        public int ProtocolId { get; set; }

        [ProtoMember(2)]
        public Guid SessionRef { get; set; }

        [ProtoMember(3)]
        public Guid VersionRef { get; set; }
    }
}
