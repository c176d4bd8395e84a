namespace RALROZA.Common
{
	/// <summary>
	/// Request sent to the publisher's server as PutCancelIntent.
	/// </summary>
	public interface IPutCancelIntent : ITerminalRequest
	{
	}
}
