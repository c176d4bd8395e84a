using System;
using System.Collections.Generic;
using System.Linq;
using RALROZA.Common;
using RALROZA.Communication;
using RALROZA.Interfaces;
using static RALROZA.Interfaces.Service;
using RALROZA.Model.Interfaces.Configuration;
using RALROZA.Utility;
using RALROZA.Utility.Enums;

namespace RALROZA.Presenters.Default
{
    public class PurchasePresenter
    {
        #region Private Variables 

	    private IConfiguration Configuration;
	    	
        private readonly ISyncManager syncManager;
	    /// <summary>
        /// Default qualifier to product ids.  This usually is an identification of 
        /// the apps package id.
        /// </summary>
        public string ProductIdQualifier;

	    private string cultureCode;
	    private readonly ILogManager Logger;

	    #endregion

        public Guid UserSessionRef
        {
            get { return syncManager.Session; }
        }

        public PurchasePresenter(IConfiguration config, ISyncManager syncManager, string productIdQualifier, string cultureCode, ILogManager logger)
	    {
	        Configuration = config;
	        this.syncManager = syncManager;
	        ProductIdQualifier = productIdQualifier;
	        this.cultureCode = cultureCode;
	        this.Logger = logger;
	    }

        /// <summary>
        /// Gets the possible IAP products based on the publisher default and the culture code
        /// </summary>
        public IEnumerable<IProductInfo> GetIAPProducts(Guid publisherRef, out StatusCode status)
        {
            Logger.Info("Fetching products.");
            var result = syncManager.GetIAPProducts(publisherRef, cultureCode, out status);
            if (result == null)
            {
                Logger.Error("Could not fetch products. Return status was " + status);
                status = StatusCode.REQUEST_FAILURE;
                return null;
            }
            Logger.Info("Received products. A total of " + result.Products.Count());
            return result.Products.OrderBy(P => P.ProductName);
        }

        public Guid RequestTransactionRef(Guid defaultPublisher, string productCode, Marketplace market, out StatusCode status)
        {
            Logger.Info("Requesting a transaction ref for productCode " + productCode);
            return syncManager.TransactionReferenceRequest(defaultPublisher, (int)market, productCode, out status).TransactionRef;
        }

        /// <summary>
        /// Filter the given ProductInfo from the store to products titles that are not already subscribed to
        /// and are previewable in this local store.
        /// </summary>
        /// <param name="storeMasterCodes">Master codes of the titles that are included in the local store</param>
        /// <param name="syncProducts">Products info fetched from sync</param>
        /// <returns>Current ProductInfo that are not already subscribed to and are included in the local store</returns>
        public IEnumerable<IProductInfo> FilterProductInfo(IEnumerable<string> storeMasterCodes, IEnumerable<IProductInfo> syncProducts)
        {
            var filteredProductInfo = new List<IProductInfo>();
            var subscribedProductIds = new List<string>();
            var syncSortedFilteredProductInfo = new List<IProductInfo>();

            //We do not want to show IAP titles that the user already subscribes to, so we get productcodes from already subscribed titles and 
            //check that agains the available iap products.        
            subscribedProductIds.AddRange(Configuration.TitleInfo.Values.Where(x=>!String.IsNullOrEmpty(x.ProductCode)).Select(x=>x.ProductCode));

            foreach (var productInfo in syncProducts)
            {
                if (!productInfo.ProductCodes.Any(x => subscribedProductIds.Contains(x)))
                {
                    syncSortedFilteredProductInfo.Add(productInfo);
                }
            }

            //Only show the iap titles that the store have masters to.
            foreach (var product in syncSortedFilteredProductInfo)
            {
                if (storeMasterCodes.Any(x => x == product.MasterCode))
                {
                    filteredProductInfo.Add(product);
                }
            }

            return filteredProductInfo;
        }

        /// <summary>
        /// Helper method to create the product id that is used by IAP
        /// </summary>
        /// <param name="masterCode">Master code</param>
        /// <param name="productCode">Product code</param>
        public string ProductIdHelper(string masterCode, string productCode)
        {
            return string.Format("{0}.{1}.{2}", ProductIdQualifier, masterCode, productCode);
        }

        /// <summary>
        /// Create a list of "productIds" as they may be needed on different platforms
        /// </summary>
        public HashSet<string> ProductIdHelperList(IProductInfo product)
        {
            var retProductIds = new HashSet<string>();
            foreach (var productCode in product.ProductCodes)
            {
                retProductIds.Add(ProductIdHelper(product.MasterCode, productCode));
            }

            return retProductIds;
        }

        /// <summary>
        /// Helper method to ProductIds that are not created be us, but from other stores (app stores)
        /// </summary>
        /// <param name="productCode">Product code </param>
        /// <returns>Item1 is MasterCode, Item2 is productCode</returns>
        public Tuple<string, string> ProductIdParser(string productCode)
        {
            //Remove productIdQualifier (Typically the app name) from the product code
            string modded = productCode;
            if (productCode.StartsWith(ProductIdQualifier))
                modded = productCode.Substring(ProductIdQualifier.Length + 1);

            //Split the rest into pieces after '.' sign
            var pieces = modded.Split('.');

            var masterCode = String.Empty;
            var retProductCode = String.Empty;

            if (pieces.Length > 1)
            {
                masterCode = pieces[0];
                retProductCode = pieces[1];

                //Add padding to productcode if possible
                for (var i = 2; i > retProductCode.Length; i++)
                {
                    retProductCode += (46 + retProductCode[i]);
                }
            }

            return new Tuple<string, string>(masterCode, retProductCode);
        }

        /// <summary>
        /// Cancel purchase for given transaction id
        /// </summary>
        /// <param name="transactionRef">Transaction id refering to the transaction that is to be canceled</param>
        /// <param name="status">Out parameter containing the status of the request</param>
        public void CancelPurchaseIntent(Guid transactionRef, out StatusCode status)
        {
            Logger.Info("Cancelling purchase intend for transaction " + transactionRef);
            syncManager.PutCancelIntent(UserSessionRef, transactionRef, out status);
        }

        /// <summary>
        /// Create a purchase intent
        /// </summary>
        /// <param name="publisherRef">Publisher refering to the publisher that the title belongs to</param>
        /// <param name="productCode">The productCode refering to the title that the user wants to buy</param>
        /// <param name="market">Marketplace the purchase is made in</param>
        /// <param name="originalMarket">Out parameter containing the marketplace of the existing transaction</param>
        /// <param name="status">Out parameter containing the status of the request</param>
        /// <returns>Guid refering to the transaction. This should be used in for example Google Play's APIs.</returns>
        public Guid CreatePurchaseIntent(Guid publisherRef, string productCode, Marketplace market, out Marketplace originalMarket, out StatusCode status)
        {
            Logger.InfoFormat("Putting transaction Intent for publisher {0} and user {1} for product code {2} and market {3}", publisherRef, UserSessionRef, productCode, market.ToString());
            var response = syncManager.PutPurchaseIntent(UserSessionRef, publisherRef, (int)market, productCode, out status);
            originalMarket = Marketplace.Undefined;
            if (response == null)
                return default(Guid);
            originalMarket = (Marketplace)response.StoreId;
            return response.TransactionRef;
        }

        /// <summary>
        /// Create a purchase intent for the given product id.
        /// </summary>
        /// <param name="productId">Product Id that represents the product</param>
        /// <param name="defaultPublisher">Publisher the title belongs to</param>
        /// <param name="market">Marketplace the purchase is made in</param>
        /// <param name="transactionRef">Transaction reference refering to the product to buy, provided by Sync servers</param>
        /// <returns>Status of the purchase intent</returns>
        public Status CreatePurchaseIntent(string productId, Guid defaultPublisher, Marketplace market, out Guid transactionRef)
        {
            var productCode = ProductIdParser(productId).Item2;
            StatusCode getPurchaseIntentStatus;
            Status retStatus = Status.OK;

            Marketplace originalMarket;
            transactionRef = CreatePurchaseIntent(defaultPublisher, productCode, market, out originalMarket, out getPurchaseIntentStatus);

            if (getPurchaseIntentStatus != StatusCode.OK)
            {
                Logger.ErrorFormat("Error creating Purchase Intent for: {0}, with status {1}", productId, getPurchaseIntentStatus.ToString());
                switch (getPurchaseIntentStatus)
                {
                    case StatusCode.PURCHASE_INTENT_PENDING_ON_DEVICE:
                        Logger.ErrorFormat(string.Format(global::Localization.LibraryView.ALERT_PURCHASE_INTENT_PENDING, GetStoreName(originalMarket)));
                        retStatus = Status.WAIT;
                        break;
                    case StatusCode.PURCHASE_INTENT_SUBSCRIBED_ON_DEVICE:
                        Logger.Error(global::Localization.LibraryView.ALERT_PURCHASE_INTENT_SUBSCRIBED);
                        retStatus = Status.WAIT;
                        break;
                    case StatusCode.REQUEST_FAILURE:
                        Logger.Error("CreatePurchaseIntent, CreatePurchaseIntent");
                        retStatus = Status.FAIL;
                        break;
                    default:
                        Logger.Error(global::Localization.LibraryView.ALERT_PURCHASE_ERROR_OTHER);
                        retStatus = Status.FAIL;
                        break;
                }
            }
            return retStatus;
        }

        /// <summary>
        /// Get the store name for the given marketplace
        /// </summary>
        /// <param name="market">Marketplace</param>
        /// <returns>Store name</returns>
        private string GetStoreName(Marketplace market)
        {
            switch (market)
            {
                case Marketplace.ItunesPROD:
                    return @"iOS App Store";
                case Marketplace.ItunesTestFlightBeta:
                    return @"iOS App Store Sandbox";
                case Marketplace.ItunesMacStore:
                    return @"Mac App Store Sandbox";
                case Marketplace.ItunesTestFlightBetaMacStore:
                    return @"Mac App Store Sandbox";
                case Marketplace.ProLibroPROD:
                    return @"proLibro Store";
                case Marketplace.ProLibroStage:
                    return @"proLibro Store Sandbox";
                case Marketplace.GooglePlayPROD:
                    return @"Google Play";
                case Marketplace.GooglePlayStage:
                    return @"Google Play Sandbox";
                default:
                    return @"Store";
            }
        }
    }
}
