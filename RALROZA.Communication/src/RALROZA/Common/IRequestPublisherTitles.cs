namespace RALROZA.Common
{
	/// <summary>
	/// Request sent to the publisher's server as RequestPublisherTitles.
	/// </summary>
	public interface IRequestPublisherTitles : ITerminalRequest
	{
		int ProtocolId { get; }
		Guid SessionRef { get; }
		Guid PublisherRef { get; }
		DateTime LastRequestDate { get; }
		string Language { get; }
	}
}
