namespace RALROZA.Common
{
	/// <summary>
	/// Answer to IRequestChunk, sent back as RequChR.
	/// </summary>
	public interface IRequestChunkResponse
	{
		StatusCode Status { get; }
		int ProtocolId { get; }
		Guid VersionRef { get; }
		int StartRange { get; }
		int EndRange { get; }
		Guid SessionRef { get; }
		TableRef TableIds { get; }
		IEnumerable<ICorrelatedIds> Rows { get; }
		string MD5Checksum { get; }
	}
}
