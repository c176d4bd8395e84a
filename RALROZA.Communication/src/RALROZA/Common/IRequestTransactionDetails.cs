namespace RALROZA.Common
{
	/// <summary>
	/// Request sent to the publisher's server as RequTransactionDetails.
	/// </summary>
	public interface IRequestTransactionDetails : ITerminalRequest
	{
		int ProtocolId { get; }
		Guid TransactionRef { get; }
	}
}
