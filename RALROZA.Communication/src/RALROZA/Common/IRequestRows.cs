namespace RALROZA.Common
{
	/// <summary>
	/// Request sent to the publisher's server as RequRows.
	/// </summary>
	public interface IRequestRows : ITerminalRequest
	{
		int ProtocolId { get; }
		Guid SessionRef { get; }
		Guid VersionRef { get; }
		IEnumerable<int> RowIds { get; }
		TableRef TableIds { get; }
	}
}
