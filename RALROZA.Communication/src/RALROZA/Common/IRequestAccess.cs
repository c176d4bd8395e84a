namespace RALROZA.Common
{
	/// <summary>
	/// Request sent to the publisher's server as RequAccess.
	/// </summary>
	public interface IRequestAccess : ITerminalRequest
	{
	}
}
