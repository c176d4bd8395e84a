namespace RALROZA.Common
{
	/// <summary>
	/// Request sent to the publisher's server as PutPan.
	/// </summary>
	public interface IPutPanTitle : ITerminalRequest
	{
	}
}
