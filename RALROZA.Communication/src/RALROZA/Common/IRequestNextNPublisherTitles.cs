namespace RALROZA.Common
{
	/// <summary>
	/// Request sent to the publisher's server as RequestNextNPublisherTitles.
	/// </summary>
	public interface IRequestNextNPublisherTitles : ITerminalRequest
	{
	}
}
