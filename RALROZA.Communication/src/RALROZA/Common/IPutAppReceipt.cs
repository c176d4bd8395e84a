namespace RALROZA.Common
{
	/// <summary>
	/// Request sent to the publisher's server as PutAppReceipt.
	/// </summary>
	public interface IPutAppReceipt : ITerminalRequest
	{
		int ProtocolId { get; }
		Guid SessionRef { get; }
		Guid PublisherRef { get; }
		int StoreId { get; }
		byte[] AppReceipt { get; }
	}
}
