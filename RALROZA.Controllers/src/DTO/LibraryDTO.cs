/*
 * Request and reply objects for library actions: cancelling a multi-library search, closing a
 * version and starting a purchase.
 */
using global::Common.Communication;
using RALROZA.Model.Interfaces.UserContent;
using RALROZA.Model.sqlitenet.UserContent;
using RALROZA.Presenters.Default;
using RALROZA.Search.Interfaces;

namespace RALROZA.Controllers.DTO
{
public class LibraryCancelMultiSearch { }
public class LibraryCancelMultiSearchR { }

public class LibraryCloseVersion
{
public int VersionId { get; set; }
/// <summary>
/// RemoveVersion asks for the version to be removed as well as closed.
/// </summary>
public bool RemoveVersion { get; set; }
}
public class LibraryCloseVersionR { }

public class LibraryCreatePurchaseIntent { public string ProductId { get; set; } }
public class LibraryCreatePurchaseIntentR
{
public string TransactionRef { get; set; }
public string PurchaseUrl { get; set; }
}
}
