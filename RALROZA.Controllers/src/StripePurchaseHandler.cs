/*
 * Implements the native purchase handler for a web store backend over HTTP, using
 * PurchasePresenter for product data and intent bookkeeping. GetStoreProducts merges the
 * presenter's IAP product info with unified products posted back by the store's products endpoint
 * into ordered cells. Purchase intents are created and cancelled through the presenter.
 * ExecutePurchaseIntent posts the purchase to the store API and maps the JSON reply to a
 * PurchaseResult, cancelling the intent on any failure. All endpoint URLs are derived once from
 * storeRoot in the constructor. Connect, Disconnect, LoadProductInventory and the restore methods
 * do no work here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using RALROZA.Common;
using Interfaces.Model.Configuration;
using Interfaces.Views;
using Model.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RALROZA.IAP.Interfaces;
using RALROZA.Interfaces;
using RALROZA.Presenters.Default;
using RALROZA.Utility.Enums;

namespace RALROZA.Controllers;

public class StripePurchaseHandler : INativePurchaseHandler
{
    private string STORE_ROOT { get; }

    private const string PUBLIC_KEY = "NONE";
    private readonly ILogManager logger = Service.Log;
    private readonly Guid DefaultPublisher;
    private readonly PurchasePresenter Presenter;
    private readonly string cultureCode;
    private const string TRANSACTION_REF_HEADER = "X-ClientTransactionRef";
    private const string CLIENT_BUNDLE_ID = "X-ClientBundleId";
    private string PURCHASE_URL;  // storeRoot cannot be const
    private string PRODUCTS_URL;
    private string RESTORE_URL;
    private string CANCEL_URL;
    /// <summary>
    /// One HttpClient is shared by every instance, so default headers added by any constructor
    /// apply to all later requests from every handler.
    /// </summary>
    private static readonly HttpClient client = new();

    /// <summary>
    /// Seeded with empty values; the constructor sets the bundle id entry from the presenter's
    /// ProductIdQualifier.
    /// </summary>
    private Dictionary<string, string> purchaseHeaders = new()
    {
        { TRANSACTION_REF_HEADER, ""},
        { CLIENT_BUNDLE_ID, ""}
    };

    private Marketplace Market;

    public StripePurchaseHandler(PurchasePresenter presenter, Guid defaultPublisher,
    string cultureCode, string storeRoot, Marketplace market)
    {
        DefaultPublisher = defaultPublisher;
        this.cultureCode = cultureCode;
        Presenter = presenter;
        purchaseHeaders[CLIENT_BUNDLE_ID] = Presenter.ProductIdQualifier;
        // Adds the culture as an Accept-Language default header on the shared client, skipping it
        // if it is already there. A concurrent add of the same value can still raise
        // ArgumentException, which is logged as a warning so construction carries on.
        try
        {
            if (StringWithQualityHeaderValue.TryParse(this.cultureCode, out var cultureHeader))
            {
                if (!client.DefaultRequestHeaders.AcceptLanguage.Contains(cultureHeader))
                {
                    client.DefaultRequestHeaders.AcceptLanguage.Add(cultureHeader);
                }
            }
        }
        catch (ArgumentException ex)
        {
            if (ex.Message.Contains("key has already been added"))
            {
                logger.Warn("A threaded key add may have failed. It's already in the collection so continue with execution.");
            }
        }
        catch (Exception ex)
        {
            logger.Error("An error occurred starting up the purchase presenter.", ex);
        }
        STORE_ROOT = storeRoot;
        Market = market;
        // Plain concatenation, so storeRoot must end with a slash: a root of "S/" yields
        // "S/api/Products".
        PURCHASE_URL = STORE_ROOT + "Purchase";
        PRODUCTS_URL = STORE_ROOT + "api/Products";
        RESTORE_URL = STORE_ROOT + "api/Restore";
        CANCEL_URL = STORE_ROOT + "api/Cancel";
    }

    ~StripePurchaseHandler()
    {
        Disconnect();
    }

    #region INativePurchaseHandler Members

    public void Connect()
    {
    }

    public void Disconnect()
    {
    }

    public void LoadProductInventory()
    {
    }

    /// <summary>
    /// Gets the store products associated with the specified book store.
    /// </summary>
    /// <param name="brandKey">The book store key.</param>
    /// <returns></returns>
    public IEnumerable<ILibraryProductCell> GetStoreProducts(string brandKey)
    {

        StatusCode statusCode = default;

        var prodCollectionCells = new List<LibraryProductCell>();

        //Get existing product information
        var prodsIAPInfo = Presenter.GetIAPProducts(DefaultPublisher, out statusCode).ToList();

        //New list, with the unused product ids stripped away
        var productIdentifiers = GetProductIdentifiers(prodsIAPInfo);

        //Get all unified products via a JSON request
        var uniProds = new Dictionary<string, IUnifiedProduct>();
        try
        {
            // Request body: {"brandKey": ..., "identifiers": [...]}, posted as UTF-8
            // application/json.
            var jsonReq = JsonConvert.SerializeObject(new JObject
            {
                ["brandKey"] = brandKey,
                ["identifiers"] = new JArray(productIdentifiers)
            });
            // Blocks on .Result. A non-success status makes EnsureSuccessStatusCode throw, and the
            // catch blocks then return an empty list, because cells are only built after all HTTP
            // work succeeds.
            var ret = client.PostAsync(PRODUCTS_URL,
                new StringContent(jsonReq, Encoding.UTF8, "application/json")).Result;
            _ = ret.EnsureSuccessStatusCode();

            var obj = JArray.Parse(ret.Content.ReadAsStringAsync().Result);
            uniProds.Clear();
            if (obj.Count > 0)  //if there are no product IDs, there will be no unified products either
            {
                foreach (var token in obj)
                {
                    var jObject = (JObject)token;
                    // Entries with a duplicate "id" are ignored, so the first occurrence wins.
                    if (!uniProds.ContainsKey(jObject.GetValue("id").ToString()))
                    {
                        uniProds.Add(jObject.GetValue("id").ToString(), new UnifiedProduct(jObject));
                    }
                }
            }

            // Each returned id is parsed, and its first part is kept so the presenter can drop
            // product infos the store returned nothing for.
            var usedPrimaryIdentifiers = new List<string>();
            foreach (var prod in uniProds.Keys)
            {
                usedPrimaryIdentifiers.Add(Presenter.ProductIdParser(prod).Item1);
            }

            prodsIAPInfo = Presenter.FilterProductInfo(usedPrimaryIdentifiers, prodsIAPInfo).ToList();

            // Keeps only unified products whose id was among the identifiers that were requested.
            var unifiedProds = uniProds
                .Where(x => productIdentifiers.Contains(x.Key))
                .Select(x => x.Value).ToList();

            var idx = 0;
            // Each remaining product info becomes one cell with the unified products matching any
            // of its identifiers; idx numbers the cells 0, 1, 2… in presenter order.
            foreach (var prd in prodsIAPInfo)
            {
                var possibleProds = Presenter.ProductIdHelperList(prd);
                prodCollectionCells.Add(new LibraryProductCell(prd,
                    unifiedProds.Where(x => possibleProds.Contains(x.Identifier)), idx++));
            }

            // A single cell is marked both first and last.
            if (prodCollectionCells.Any())
            {
                prodCollectionCells[0].IsFirst = true;
                prodCollectionCells.Last().IsLast = true;
            }
        }
        catch (HttpRequestException httpEx)
        {
            logger.Error("InternalLoadInventory", httpEx);
        }
        catch (Exception ex)
        {
            logger.Error("InternalLoadInventory", ex);
        }
        return prodCollectionCells;
    }

    /// <summary>
    /// Converts Unix epoch milliseconds to a UTC DateTime; 86,400,000 gives one day after the
    /// epoch.
    /// </summary>
    private DateTime DateTimeOfTimestamp(double milliseconds)
    {
        DateTime origTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        origTime = origTime.AddMilliseconds(milliseconds);
        return origTime;
    }

    public Status CreatePurchaseIntent(string productId, out Guid transactionRef)
    {
        return Presenter.CreatePurchaseIntent(productId, DefaultPublisher, Market, out transactionRef);
    }

    private HashSet<string> GetProductIdentifiers(IEnumerable<IProductInfo> products)
    {
        var productIdentifiers = new HashSet<string>();
        foreach (var productInfo in products)
        {
            // Collects every identifier variant the presenter produces for each product into one
            // set.
            productIdentifiers.UnionWith(Presenter.ProductIdHelperList(productInfo));
        }
        return productIdentifiers;
    }

    public string ConstructProductId(string masterCode, string productCode)
    {
        return Presenter.ProductIdHelper(masterCode, productCode);
    }

    public KeyValuePair<string, string> DeconstructProductId(string productId)
    {
        var prd = Presenter.ProductIdParser(productId);
        return new KeyValuePair<string, string>(prd.Item1, prd.Item2);
    }

    public StatusCode CancelPurchaseIntent(Guid transactionRef)
    {
        StatusCode status = new();

        // Status is filled by the presenter; a failure is logged and still returned to the caller.
        Presenter.CancelPurchaseIntent(transactionRef, out status);

        if (status != StatusCode.Success)
        {
            logger.ErrorFormat("Purchase Intent with transactionRef {0} failed to cancel with Status {1}", transactionRef, status.ToString());
        }

        logger.InfoFormat("Purchase Intent with transactionRef {0} cancelled", transactionRef);
        return status;
    }

    public bool IsProductQueued(IProductInfo product)
    {
        return false;   //currently not integrated
    }

    public void LocalRestorePurchases(bool notused)
    {
        //not used
    }

    public void RestorePurchases(string appUsername)
    {
        logger.Warn("This function (RestorePurchases) is not supported on this platform!");
    }

    public string GetPurchaseUrl()
    {
        return STORE_ROOT;
    }

    /// <summary>
    /// Posts with the client passed in, not the shared static one, to STORE_ROOT +
    /// "api/apiPurchase".
    /// </summary>
    public PurchaseResult ExecutePurchaseIntent(string purchaseUrl, string transactionRef, string paymentMethod, string productIdentifier, HttpClient client, string brandKey, string appUsername, out string message)
    {

        try
        {
            // The market is sent as its integer enum value.
            var sc = new StringContent(new JObject
            {
                {"transactionRef", transactionRef},
                {"paymentMethod", paymentMethod},
                {"productIdentifier", productIdentifier},
                {"market",  (int)Market}, //used to build success and cancel URLs in the backend
                {"brandKey", brandKey}
            }.ToString());

            var response = client.PostAsync(STORE_ROOT + "api/apiPurchase", sc);

            var jsonResult = JObject.Parse(response.Result.Content.ReadAsStringAsync().Result);

            // The reply must be a JSON object with "message" and an integer "result"; if either is
            // missing, the exception sends control to the catch block.
            message = jsonResult["message"].ToString();
            return (PurchaseResult)Convert.ToInt32(jsonResult["result"]);
        }
        catch (Exception e)
        {
            // Any exception cancels the intent through the presenter. transactionRef must
            // therefore be a Guid string, or Guid.Parse throws here and escapes the method.
            Presenter.CancelPurchaseIntent(Guid.Parse(transactionRef), out var statusCode);
            if (statusCode != StatusCode.Success)
            {
                logger.Error($"Could not cancel intent with ref {transactionRef}.  Exception: {e.Message}");
            }

            message = "Error";
            return PurchaseResult.Error;
        }

    }

    #endregion INativePurchaseHandler Members
}
