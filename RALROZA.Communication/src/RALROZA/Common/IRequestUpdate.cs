namespace RALROZA.Common
{
	/// <summary>
	/// Request sent to the publisher's server as RequUpdate.
	/// </summary>
	public interface IRequestUpdate : ITerminalRequest
	{
	}
}
