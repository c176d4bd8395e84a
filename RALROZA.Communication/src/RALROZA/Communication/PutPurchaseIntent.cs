/*
 * Protobuf terminal request announcing an intended purchase of a product code from a store, for a
 * session and publisher.
 */
using System;
using RALROZA.Common;
using ProtoBuf;

namespace RALROZA.Communication
{
    [ProtoContract()]
    public class PutPurchaseIntent : IPutPurchaseIntent, ITerminalRequest
    {
        #region Factories, Constructors

        public PutPurchaseIntent() { }



        /// <summary>
        /// Sets all five properties. The intent carries no transaction reference; the
        /// PutPurchaseIntentR response type has a TransactionRef field.
        /// </summary>
        public PutPurchaseIntent(Int32 protocolId, Guid sessionRef, Guid publisherRef,
            Int32 storeId, String productCode)
        {

            ProtocolId = protocolId; SessionRef = sessionRef;

            PublisherRef = publisherRef; StoreId = storeId;
            ProductCode = productCode;
        }




        #endregion

        #region Properties

        [ProtoMember(1)]
        public Int32 ProtocolId { get; set; }

        [ProtoMember(2)]
        public Guid SessionRef { get; set; }
        [ProtoMember(3)]
        public Guid PublisherRef { get; set; }

        [ProtoMember(4)]
        public Int32 StoreId { get; set; }
        /// <summary>
        /// ProductCode is tag 5 here, tag 6 in PutPurchaseIntentR and tag 7 in PutPurchase, so tag
        /// numbers are defined per message.
        /// </summary>
        [ProtoMember(5)]
        public String ProductCode { get; set; }

        #endregion
    }
}
