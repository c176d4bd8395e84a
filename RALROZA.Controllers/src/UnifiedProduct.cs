/*
 * Describes a product with its identifier, display text, formatted and numeric price, currency and
 * purchase type. It can be built from a JSON product object, from explicit values, or empty.
 * GetNativeObject hands back the instance itself.
 */
using System;

using Newtonsoft.Json.Linq;

using RALROZA.IAP.Interfaces;
using RALROZA.Utility.Enums;

namespace RALROZA.Controllers
{
   public class UnifiedProduct : IUnifiedProduct
    {
        private UnifiedProduct NativeProduct;
        public string Identifier { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string FormattedPrice { get; set; }
        public decimal Price { get; set; }
        public string CurrencyCode { get; set; }
        public PurchaseType Type { get; set; }
        public DateTime SubscriptionExpirationDate { get; set; }

        /// <summary>
        /// All six keys must be present, since a missing one yields null and ToString throws. The
        /// amount is parsed with Convert.ToDecimal under the current culture, and the type is
        /// always subscription.
        /// </summary>
        public UnifiedProduct(JObject product) : this(product.GetValue("id").ToString(), product.GetValue("name").ToString(), product.GetValue("description").ToString(), product.GetValue("price").ToString(), Convert.ToDecimal(product.GetValue("amount").ToString()), product.GetValue("currency").ToString(), PurchaseType.subscription) { }

        /// <summary>
        /// Empty strings, a price of 0.00 and subscription type.
        /// </summary>
        public UnifiedProduct() : this(string.Empty, string.Empty, string.Empty, string.Empty, 0.00m, string.Empty, PurchaseType.subscription) { }

        /// <summary>
        /// No constructor sets SubscriptionExpirationDate, so it stays DateTime.MinValue until
        /// assigned.
        /// </summary>
        public UnifiedProduct(string identifier, string title, string description, string formattedPrice, decimal price, string currencyCode, PurchaseType type)
        {
            this.Identifier = identifier;
            this.Title = title;
            this.Description = description;
            this.FormattedPrice = formattedPrice;
            this.Price = price;
            this.CurrencyCode = currencyCode;
            this.Type = type;
        }

        public object GetNativeObject()
        {
            return this;
        }
    }
}
