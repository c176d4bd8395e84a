/*
 * Protobuf terminal request confirming a purchase transaction for a session, carrying the
 * transaction reference, the transaction id string and the receipt bytes.
 */
using System;
using RALROZA.Common;
using ProtoBuf;

namespace RALROZA.Communication
{
    [ProtoContract()]
    public class PutPurchaseConfirm : IPutPurchaseConfirm, ITerminalRequest
    {
        #region Factories, Constructors

        public PutPurchaseConfirm() { }



        public PutPurchaseConfirm(Int32 protocolId, Guid sessionRef, Guid transactionRef,
            Int32 storeId, String transactionId, Byte[] receipt)
        {

            ProtocolId = protocolId; SessionRef = sessionRef;

            TransactionRef = transactionRef;
            TransactionId = transactionId;
            Receipt = receipt;
        }




        #endregion

        #region Properties

        [ProtoMember(1)]
        public Int32 ProtocolId { get; set; }

        [ProtoMember(2)]
        public Guid SessionRef { get; set; }
        [ProtoMember(3)]
        public Guid TransactionRef { get; set; }

        /// <summary>
        /// This type uses tags 1, 2, 3, 5 and 9. Tags 4, 6, 7 and 8 are not mapped here, so data a
        /// peer sends under those numbers is not read into any property.
        /// </summary>
        [ProtoMember(5)]
        public String TransactionId { get; set; }

        [ProtoMember(9)]
        public Byte[] Receipt { get; set; }

        #endregion
    }
}
