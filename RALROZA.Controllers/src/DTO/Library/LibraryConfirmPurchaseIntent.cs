/*
 * Confirms a purchase by transaction reference, transaction id and a store data string; the
 * response is empty.
 */
namespace RALROZA.Controllers.DTO.Library
{
    public class LibraryConfirmPurchaseIntent
    {
        public string TransactionRef { get; set; }
        public string TransactionId { get; set; }
        public string StoreBytes { get; set; }
    }

    public class LibraryConfirmPurchaseIntentR
    {

    }
}
