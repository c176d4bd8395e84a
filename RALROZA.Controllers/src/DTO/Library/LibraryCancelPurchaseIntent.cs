/*
 * Request names a purchase transaction by reference; its response is empty.
 */
namespace RALROZA.Controllers.DTO.Library
{
    public class LibraryCancelPurchaseIntent
    {
        public string TransactionRef { get; set; }
    }

    public class LibraryCancelPurchaseIntentR
    {

    }
}
