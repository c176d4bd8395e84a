/*
 * Acknowledges a build-shell request with a status and the echoed protocol id, session and version
 * refs; unlike RequBkR it carries no shell bytes.
 */
using System;
using ProtoBuf;
using RALROZA.Common;

namespace RALROZA.Communication
{
    [ProtoContract]
    public class RequBuildShellR : IRequestBuildShellResponse
    {
        public RequBuildShellR()
        {
        }

        /// <summary>
        /// Copies all four members from any IRequestBuildShellResponse; a null argument throws when
        /// its first member is read.
        /// </summary>
        public RequBuildShellR(IRequestBuildShellResponse buildShellResponse)
        {
            Status = buildShellResponse.Status;
            ProtocolId = buildShellResponse.ProtocolId;
            SessionRef = buildShellResponse.SessionRef;
            VersionRef = buildShellResponse.VersionRef;
        }

        public RequBuildShellR(StatusCode status, int protocolId, Guid sessionRef, Guid versionRef)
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
