/*
 * Asks whether a session may access a given title version, sending the protocol id and the title,
 * version and session refs under tags 1 to 4.
 */
using System;
using ProtoBuf;
using RALROZA.Common;

namespace RALROZA.Communication
{
    [ProtoContract]
    public class RequAccess : IRequestAccess, ITerminalRequest
    {
        public RequAccess()
        {
        }

        /// <summary>
        /// The argument order matches the tag order: title, then version, then session.
        /// </summary>
        public RequAccess(int protocolId, Guid titleRef, Guid versionRef, Guid sessionRef)
        {
            ProtocolId = protocolId;
            TitleRef = titleRef;
            VersionRef = versionRef;
            SessionRef = sessionRef;
        }

        [ProtoMember(1)]
        public int ProtocolId { get; set; }

        [ProtoMember(2)]
        public Guid TitleRef { get; set; }

        [ProtoMember(3)]
        public Guid VersionRef { get; set; }

        [ProtoMember(4)]
        public Guid SessionRef { get; set; }
    }
}
