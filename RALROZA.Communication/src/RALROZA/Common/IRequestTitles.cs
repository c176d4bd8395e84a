namespace RALROZA.Common
{
	/// <summary>
	/// Request sent to the publisher's server as RequTitles.
	/// </summary>
	public interface IRequestTitles : ITerminalRequest
	{
		int ProtocolId { get; }
		Guid SessionRef { get; }
	}
}
