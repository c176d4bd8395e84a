/*
 * Reports a status for one purchase receipt, keyed by transaction id and product id strings, and
 * is serialized by protobuf-net.
 */
using ProtoBuf;
using RALROZA.Common;

namespace RALROZA.Communication
{
    [ProtoContract]
    public class ReceiptError : IReceiptError
    {
        public ReceiptError()
        {
        }

        public ReceiptError(string transactionId, string productId, StatusCode status)
        {
            TransactionId = transactionId;
            ProductId = productId;
            Status = status;
        }

        /// <summary>
        /// Copy constructor from any IReceiptError; the argument must not be null, since its
        /// members are read directly.
        /// </summary>
        public ReceiptError(IReceiptError receiptError)
        {
            TransactionId = receiptError.TransactionId;
            ProductId = receiptError.ProductId;
            Status = receiptError.Status;
        }

        [ProtoMember(1)]
        public string TransactionId { get; set; }

        [ProtoMember(2)]
        public string ProductId { get; set; }

        [ProtoMember(3)]
        public StatusCode Status { get; set; }
    }
}
