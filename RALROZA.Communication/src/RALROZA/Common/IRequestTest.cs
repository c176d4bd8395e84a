namespace RALROZA.Common
{
	/// <summary>
	/// Request sent to the publisher's server as RequTest.
	/// </summary>
	public interface IRequestTest : ITerminalRequest
	{
		int ProtocolId { get; }
		Guid SessionRef { get; }
	}
}
