namespace RALROZA.Common
{
	/// <summary>
	/// Request sent to the publisher's server as RequTransactionRef.
	/// </summary>
	public interface IRequestTransactionRef : ITerminalRequest
	{
		int ProtocolId { get; }
		Guid SessionRef { get; }
		int StoreId { get; }
		Guid PublisherRef { get; }
		string ProductCode { get; }
	}
}
