namespace RALROZA.Common
{
	/// <summary>
	/// Answer to IPutPurchaseIntent, sent back as PutPurchaseIntentR.
	/// </summary>
	public interface IPutPurchaseIntentResponse
	{
		StatusCode Status { get; }
		Int32 StoreId { get; }
		Guid TransactionRef { get; }
	}
}
