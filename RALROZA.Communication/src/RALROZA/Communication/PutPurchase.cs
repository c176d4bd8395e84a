/*
 * Protobuf terminal request describing a purchase: store, transaction and product identifiers,
 * price, locale, quantity, a start and end date and the raw receipt bytes, tied to a session and
 * publisher. Besides the parameterless constructor used for deserialization, it has one
 * constructor that sets all thirteen fields.
 */
using System;
using RALROZA.Common;
using ProtoBuf;

namespace RALROZA.Communication
{
    [ProtoContract()]
    public class PutPurchase : IPutPurchase, ITerminalRequest
    {
        #region Factories, Constructors

        public PutPurchase() { }




        /// <summary>
        /// Each argument goes to the property of the same name. Strings and the receipt array are
        /// stored as given, with no trimming, validation or copying.
        /// </summary>
        public PutPurchase(Int32 protocolId, Guid sessionRef, Guid publisherRef,
            Int32 storeId, String transactionId, String masterCode, String productCode,
            Single price, String locale, Int32 quantity, DateTime startDate,
            DateTime endDate, Byte[] receipt)
        {

            ProtocolId = protocolId; SessionRef = sessionRef;

            PublisherRef = publisherRef;
            TransactionId = transactionId;
            StoreId = storeId;
            MasterCode = masterCode; ProductCode = productCode;
            Price = price; Locale = locale; Quantity = quantity;
            StartDate = startDate; EndDate = endDate; Receipt = receipt;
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
        [ProtoMember(5)]
        public String TransactionId { get; set; }
        [ProtoMember(6)]
        public String MasterCode { get; set; }
        [ProtoMember(7)]
        public String ProductCode { get; set; }
        /// <summary>
        /// Price is a Single, so decimal amounts are held only approximately; for example, 0.1 is
        /// stored as the nearest float, about 0.100000001.
        /// </summary>
        [ProtoMember(8)]
        public Single Price { get; set; }
        [ProtoMember(9)]
        public String Locale { get; set; }
        [ProtoMember(10)]
        public Int32 Quantity { get; set; }
        /// <summary>
        /// StartDate and EndDate travel as plain DateTime values; nothing here checks that
        /// StartDate comes before EndDate.
        /// </summary>
        [ProtoMember(11)]
        public DateTime StartDate { get; set; }
        [ProtoMember(12)]
        public DateTime EndDate { get; set; }
        [ProtoMember(13)]
        public Byte[] Receipt { get; set; }

        #endregion
    }
}
