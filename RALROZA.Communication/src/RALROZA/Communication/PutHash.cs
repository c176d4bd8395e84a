/*
 * Protobuf terminal request that sends a hash string for a session, together with a protocol id.
 */
using System;
using RALROZA.Common;
using ProtoBuf;

namespace RALROZA.Communication
{
    [ProtoContract()]
    public class PutHash : IPutHash, ITerminalRequest
    {
        #region Factories, Constructors

        public PutHash()
        {
        }



        /// <summary>
        /// Copies the three fields from any IPutHash implementation into this serializable form.
        /// </summary>
        public PutHash(IPutHash putHash)
        {
            ProtocolId = putHash.ProtocolId;
            SessionRef = putHash.SessionRef;
            Hash = putHash.Hash;
        }

        public PutHash(
            Int32 protocolId, Guid sessionRef, String theHash)
        {
            ProtocolId = protocolId; SessionRef = sessionRef;
            Hash = theHash;
        }





        #endregion

        #region Properties

        /// <summary>
        /// Tags 1 to 3 are the wire field numbers; renumbering them breaks exchange with peers that
        /// use this layout.
        /// </summary>
        [ProtoMember(1)]
        public Int32 ProtocolId { get; set; }

        [ProtoMember(2)]
        public Guid SessionRef { get; set; }
        [ProtoMember(3)]
        public String Hash { get; set; }

        #endregion
    }
}
