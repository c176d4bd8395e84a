namespace RALROZA.Common
{
	/// <summary>
	/// Request sent to the publisher's server as RequDevId.
	/// </summary>
	public interface IRequestDevId : ITerminalRequest
	{
	}
}
