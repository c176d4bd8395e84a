namespace RALROZA.Common
{
	/// <summary>
	/// Request sent to the publisher's server as RequFile.
	/// </summary>
	public interface IRequestFile : ITerminalRequest
	{
		int ProtocolId { get; }
		Guid VersionRef { get; }
		Guid SessionRef { get; }
		int Selector { get; }
	}
}
