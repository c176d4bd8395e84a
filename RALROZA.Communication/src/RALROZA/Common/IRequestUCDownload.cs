namespace RALROZA.Common
{
	/// <summary>
	/// Request sent to the publisher's server as RequUc.
	/// </summary>
	public interface IRequestUCDownload : ITerminalRequest
	{
	}
}
