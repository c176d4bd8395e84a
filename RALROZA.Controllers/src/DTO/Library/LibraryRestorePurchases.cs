/*
 * Empty request and response types, so the call passes no data.
 */
namespace RALROZA.Controllers.DTO.Library
{
    public class LibraryRestorePurchases { }

    public class LibraryRestorePurchasesR { }
}
