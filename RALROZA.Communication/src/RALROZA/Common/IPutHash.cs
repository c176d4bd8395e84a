namespace RALROZA.Common
{
	/// <summary>
	/// Request sent to the publisher's server as PutHash.
	/// </summary>
	public interface IPutHash : ITerminalRequest
	{
		int ProtocolId { get; }
		Guid SessionRef { get; }
		string Hash { get; }
	}
}
