namespace RALROZA.Common
{
	/// <summary>
	/// Request sent to the publisher's server as PutOp.
	/// </summary>
	public interface IPutOperation : ITerminalRequest
	{
		int ProtocolId { get; }
		Guid SessionRef { get; }
		Operation CompletedOp { get; }
		string JsonArgs { get; }
	}
}
