namespace RALROZA.Common
{
	/// <summary>
	/// Request sent to the publisher's server as RequPreUser.
	/// </summary>
	public interface IRequestPreUser : ITerminalRequest
	{
	}
}
