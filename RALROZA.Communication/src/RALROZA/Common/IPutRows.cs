namespace RALROZA.Common
{
	/// <summary>
	/// Request sent to the publisher's server as PutRows.
	/// </summary>
	public interface IPutRows : ITerminalRequest
	{
		int ProtocolId { get; }
		Guid VersionRef { get; }
		Guid SessionRef { get; }
		TableRef TableIds { get; }
		IEnumerable<int> RowIds { get; }
		IEnumerable<ICorrelatedIds> Rows { get; }
	}
}
