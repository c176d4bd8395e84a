namespace RALROZA.Common
{
	/// <summary>
	/// Request sent to the publisher's server as RequBuildShell.
	/// </summary>
	public interface IRequestBuildShell : ITerminalRequest
	{
		int ProtocolId { get; }
		Guid SessionRef { get; }
		Guid VersionRef { get; }
	}
}
