namespace RALROZA.Common
{
	/// <summary>
	/// Request sent to the publisher's server as RequDownload.
	/// </summary>
	public interface IRequestDownload : ITerminalRequest
	{
		int ProtocolId { get; }
		Guid VersionRef { get; }
		Guid SessionRef { get; }
		int Selector { get; }
		long StartingOffset { get; }
		long ByteCount { get; }
	}
}
