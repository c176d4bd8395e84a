namespace RALROZA.Common
{
	/// <summary>
	/// Answer to IRequestTransactionRef, sent back as RequTransactionRefR.
	/// </summary>
	public interface IRequestTransactionRefResponse
	{
		StatusCode Status { get; }
		int ProtocolId { get; }
		Guid TransactionRef { get; }
	}
}
