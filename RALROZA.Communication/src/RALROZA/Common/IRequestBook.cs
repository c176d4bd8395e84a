namespace RALROZA.Common
{
	/// <summary>
	/// Request sent to the publisher's server as RequBk.
	/// </summary>
	public interface IRequestBook : ITerminalRequest
	{
		int ProtocolId { get; }
		Guid VersionRef { get; }
		Guid SessionRef { get; }
	}
}
