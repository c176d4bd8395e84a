namespace RALROZA.Common
{
	/// <summary>
	/// Request sent to the publisher's server as RequSplash.
	/// </summary>
	public interface IRequestSplash : ITerminalRequest
	{
		int ProtocolId { get; }
		Guid SessionRef { get; }
		Guid TitleRef { get; }
	}
}
