namespace RALROZA.Common
{
	/// <summary>
	/// Answer to IPutPurchase, sent back as PutPurchaseR.
	/// </summary>
	public interface IPutPurchaseResponse
	{
		StatusCode Status { get; }
	}
}
