/*
 * Request gives a transaction reference, purchase URL, payment method and product identifier, all
 * as strings; the response returns a PurchaseResult and a message.
 */
using RALROZA.Utility.Enums;

namespace RALROZA.Controllers.DTO.Library
{
    public class LibraryExecutePurchase
    {
        public string TransactionRef { get; set; }
        public string PurchaseUrl { get; set; }
        public string PaymentMethod { get; set; }
        public string ProductIdentifier { get; set; }
    }

    public class LibraryExecutePurchaseR
    {
        public PurchaseResult Result { get; set; }

        public string Message { get; set; }
    }
}
