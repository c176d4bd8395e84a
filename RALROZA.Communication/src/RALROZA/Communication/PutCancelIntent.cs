/*
 * Protobuf request naming the transaction Guid to cancel within a session and protocol id. It has
 * only an empty constructor and one that takes all three values in tag order.
 */
using System;

// ReSharper disable once CheckNamespace

namespace RALROZA.Communication
{
    using RALROZA.Common;
    using ProtoBuf;

    [ProtoContract]
    public class PutCancelIntent : IPutCancelIntent
    {
        public PutCancelIntent()
        {

        }
        public PutCancelIntent(int protocolId, Guid sessionRef, Guid transactionRef)
        {
            this.ProtocolId = protocolId;
            this.SessionRef = sessionRef;
            this.TransactionRef = transactionRef;
        }

        [ProtoMember(1)]
        public int ProtocolId { get; set; }

        [ProtoMember(2)]
        public Guid SessionRef { get; set; }

        [ProtoMember(3)]
        public Guid TransactionRef { get; set; }
    }
}
