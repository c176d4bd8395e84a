/*
 * Answers an access request with a status, the protocol id, the session, title and version refs
 * and a long notification value, the same kind of notification field that PutUcR carries.
 */
using System;
using ProtoBuf;
using RALROZA.Common;

namespace RALROZA.Communication
{
    [ProtoContract]
    public class RequAccessR : IRequestAccessResponse
    {
        public RequAccessR()
        {
        }

        /// <summary>
        /// Takes sessionRef first, unlike RequAccess, which takes it last; positional calls that
        /// mix the two orders swap the Guids without a compile error.
        /// </summary>
        public RequAccessR(StatusCode status, int protocolId, Guid sessionRef, Guid titleRef, Guid versionRef, long notification)
        {
            Status = status;
            ProtocolId = protocolId;
            SessionRef = sessionRef;
            TitleRef = titleRef;
            VersionRef = versionRef;
            Notification = notification;
        }

        [ProtoMember(1)]
        public StatusCode Status { get; set; }

        [ProtoMember(2)]
        public int ProtocolId { get; set; }

        [ProtoMember(3)]
        public Guid SessionRef { get; set; }

        [ProtoMember(4)]
        public Guid TitleRef { get; set; }

        [ProtoMember(5)]
        public Guid VersionRef { get; set; }

        [ProtoMember(6)]
        public long Notification { get; set; }
    }
}
