namespace RALROZA.Common
{
	/// <summary>
	/// Answer to IPutRows, sent back as PutRowsR.
	/// </summary>
	public interface IPutRowsResponse
	{
		StatusCode Status { get; }
		int ProtocolId { get; }
		Guid VersionRef { get; }
		Guid SessionRef { get; }
		TableRef TableIds { get; }
		IEnumerable<int> RowIds { get; }
	}
}
