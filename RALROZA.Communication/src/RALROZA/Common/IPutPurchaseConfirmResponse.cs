namespace RALROZA.Common
{
	/// <summary>
	/// Answer to IPutPurchaseConfirm, sent back as PutPurchaseConfirmR.
	/// </summary>
	public interface IPutPurchaseConfirmResponse
	{
		StatusCode Status { get; }
	}
}
