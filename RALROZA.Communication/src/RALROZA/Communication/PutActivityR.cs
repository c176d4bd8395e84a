/*
 * Protobuf response to an activity submission carrying a StatusCode, the protocol id and session
 * Guid. It is built empty, from explicit values, or copied from another IPutActivityResponse.
 */
using System;

// ReSharper disable once CheckNamespace

namespace RALROZA.Communication
{
    using RALROZA.Common;
    using ProtoBuf;

    [ProtoContract]
    public class PutActivityR : IPutActivityResponse
    {
        public PutActivityR()
        {
        }

        public PutActivityR(IPutActivityResponse putActivityResponse)
        {
            this.Status = putActivityResponse.Status;
            this.ProtocolId = putActivityResponse.ProtocolId;
            this.SessionRef = putActivityResponse.SessionRef;
        }

        /// <summary>
        /// Parameter order matches tags 1 to 3, so positional arguments line up with the wire
        /// layout.
        /// </summary>
        public PutActivityR(StatusCode status, int protocolId, Guid sessionRef)
        {
            this.Status = status;
            this.ProtocolId = protocolId;
            this.SessionRef = sessionRef;
        }

        [ProtoMember(1)]
        public StatusCode Status { get; set; }

        [ProtoMember(2)]
        public int ProtocolId { get; set; }

        [ProtoMember(3)]
        public Guid SessionRef { get; set; }

    }
}
