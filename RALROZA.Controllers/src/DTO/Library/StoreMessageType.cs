/*
 * Lists four store message kinds, numbered zero to three in declaration order.
 */
namespace RALROZA.Controllers.DTO.Library;

public enum StoreMessageType
{
    ProductsLoaded,
    PurchaseCompleted,
    PurchaseError,
    PurchasesRestored
}
