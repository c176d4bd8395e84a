/*
 * Replies to an update upload with a status and the protocol id, session, starting and resulting
 * version refs, tagged 1 to 5, and holds no instruction bytes of its own.
 */
using System;
using ProtoBuf;
using RALROZA.Common;

namespace RALROZA.Communication
{
    [ProtoContract]
    public class PutUpdateR : IPutUpdateResponse
    {
        public PutUpdateR()
        {
        }

        public PutUpdateR(StatusCode status, int protocolId, Guid sessionRef, Guid startingVersionRef, Guid resultingVersionRef)
        {
            Status = status;
            ProtocolId = protocolId;
            SessionRef = sessionRef;
            StartingVersionRef = startingVersionRef;
            ResultingVersionRef = resultingVersionRef;
        }

        /// <summary>
        /// Tag numbers are the wire identity; renumbering them breaks peers that still use the old
        /// numbers.
        /// </summary>
        [ProtoMember(1)]
        public StatusCode Status { get; set; }

        [ProtoMember(2)]
        public int ProtocolId { get; set; }

        [ProtoMember(3)]
        public Guid SessionRef { get; set; }

        [ProtoMember(4)]
        public Guid StartingVersionRef { get; set; }

        [ProtoMember(5)]
        public Guid ResultingVersionRef { get; set; }
    }
}
