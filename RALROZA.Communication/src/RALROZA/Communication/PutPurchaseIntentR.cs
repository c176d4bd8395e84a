/*
 * Protobuf response to a purchase intent: it echoes the intent's session, publisher, store and
 * product code, and adds a StatusCode and a TransactionRef Guid.
 */
using System;
using RALROZA.Common;
using ProtoBuf;

namespace RALROZA.Communication
{
    [ProtoContract()]
    public class PutPurchaseIntentR : IPutPurchaseIntentResponse
    {
        #region Factories, Constructors

        public PutPurchaseIntentR()
        {
        }


        /// <summary>
        /// Sets all seven fields. The first five request fields reappear here with tags shifted up
        /// by one, because Status takes tag 1; for example, StoreId moves from tag 4 to tag 5.
        /// </summary>
        public PutPurchaseIntentR(StatusCode status, Int32 protocolId,
                Guid sessionRef, Guid publisherRef, Int32 storeId,
                String productCode, Guid transactionRef)
        {
            Status = status;
            ProtocolId = protocolId;
            SessionRef = sessionRef;
            PublisherRef = publisherRef;
            StoreId = storeId;
            ProductCode = productCode;
            TransactionRef = transactionRef;
        }




        #endregion

        #region Properties
        [ProtoMember(1)]
        public StatusCode Status { get; set; }

        [ProtoMember(2)]
        public Int32 ProtocolId { get; set; }

        [ProtoMember(3)]
        public Guid SessionRef { get; set; }
        [ProtoMember(4)]
        public Guid PublisherRef { get; set; }

        [ProtoMember(5)]
        public Int32 StoreId { get; set; }
        [ProtoMember(6)]
        public String ProductCode { get; set; }
        /// <summary>
        /// TransactionRef has the same name and Guid type as PutPurchaseConfirm.TransactionRef, but
        /// it is tag 7 here and tag 3 there.
        /// </summary>
        [ProtoMember(7)]
        public Guid TransactionRef { get; set; }

        #endregion
    }
}
