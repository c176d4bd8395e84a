namespace RALROZA.Common
{
	/// <summary>
	/// Answer to IPutChunk, sent back as PutChR.
	/// </summary>
	public interface IPutChunkResponse
	{
		StatusCode Status { get; }
		int ProtocolId { get; }
		Guid VersionRef { get; }
		int StartRange { get; }
		int EndRange { get; }
		Guid SessionRef { get; }
		TableRef TableIds { get; }
	}
}
