namespace RALROZA.Common
{
	/// <summary>
	/// Answer to IRequestPublisherTitles, sent back as RequestPublisherTitlesResponse.
	/// </summary>
	public interface IRequestPublisherTitlesResponse
	{
		StatusCode Status { get; }
		int ProtocolId { get; }
		Guid SessionRef { get; }
		DateTime Timestamp { get; }
		IEnumerable<ISubscribedPublisherInfo> AvailablePublishers { get; }
	}
}
