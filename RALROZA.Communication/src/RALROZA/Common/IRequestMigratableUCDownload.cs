namespace RALROZA.Common
{
	/// <summary>
	/// Request sent to the publisher's server as RequestMigratableUC.
	/// </summary>
	public interface IRequestMigratableUCDownload : ITerminalRequest
	{
	}
}
