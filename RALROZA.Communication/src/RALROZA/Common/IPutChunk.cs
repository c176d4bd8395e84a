namespace RALROZA.Common
{
	/// <summary>
	/// Request sent to the publisher's server as PutCh.
	/// </summary>
	public interface IPutChunk : ITerminalRequest
	{
		int ProtocolId { get; }
		Guid VersionRef { get; }
		Guid SessionRef { get; }
		int StartRange { get; }
		int EndRange { get; }
		TableRef TableIds { get; }
		IEnumerable<ICorrelatedIds> Rows { get; }
	}
}
