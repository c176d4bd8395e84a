namespace RALROZA.Common
{
	/// <summary>
	/// Request sent to the publisher's server as RequPan.
	/// </summary>
	public interface IRequestPanTitle : ITerminalRequest
	{
	}
}
