using System;
using System.Net.Http;
using Common.Communication;
using RALROZA.Common;
using RALROZA.Utility.Enums;

namespace Interfaces.Views
{
	/// <summary>
	/// The platform's store: creates, cancels and executes purchase intents and restores purchases.
	/// </summary>
	public interface INativePurchaseHandler
	{
		Status CreatePurchaseIntent(string productId, out Guid transactionRef);

		string GetPurchaseUrl();

		void RestorePurchases(string appUsername);

		StatusCode CancelPurchaseIntent(Guid transactionRef);

		PurchaseResult ExecutePurchaseIntent(string purchaseUrl, string transactionRef, string paymentMethod, string productIdentifier, HttpClient client, string brandKey, string appUsername, out string message);
	}
}
