namespace RALROZA.Common
{
	/// <summary>
	/// Answer to IRequestTransactionDetails, sent back as RequTransactionDetailsR.
	/// </summary>
	public interface IRequestTransactionDetailsResponse
	{
	}
}
