/*
 * Protobuf request carrying an app receipt as raw bytes with its publisher Guid and a store id,
 * tied to a protocol id and session. Values come from explicit arguments or from another
 * IPutAppReceipt.
 */
using System;

// ReSharper disable once CheckNamespace

namespace RALROZA.Communication
{
    using RALROZA.Common;
    using ProtoBuf;

    [ProtoContract]
    public class PutAppReceipt : IPutAppReceipt
    {
        public PutAppReceipt()
        {

        }

        public PutAppReceipt(IPutAppReceipt receipt)
        {
            this.ProtocolId = receipt.ProtocolId;
            this.SessionRef = receipt.SessionRef;
            this.PublisherRef = receipt.PublisherRef;
            this.StoreId = receipt.StoreId;
            // The receipt byte array is shared by reference, not cloned, so writing into it later
            // changes both objects.
            this.AppReceipt = receipt.AppReceipt;
        }

        public PutAppReceipt(int protocolId, Guid sessionRef, Guid publisherRef, int storeId, byte[] appReceipt)
        {
            this.ProtocolId = protocolId;
            this.SessionRef = sessionRef;
            this.PublisherRef = publisherRef;
            this.StoreId = storeId;
            this.AppReceipt = appReceipt;
        }
        
        [ProtoMember(1)]
        public int ProtocolId { get; set; }

        [ProtoMember(2)]
        public Guid SessionRef { get; set; }

        [ProtoMember(3)]
        public Guid PublisherRef { get; set; }

        [ProtoMember(4)]
        public int StoreId { get; set; }

        [ProtoMember(5)]
        public byte[] AppReceipt { get; set; }
    }
}
