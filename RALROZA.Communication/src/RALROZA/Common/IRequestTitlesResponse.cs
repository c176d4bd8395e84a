namespace RALROZA.Common
{
	/// <summary>
	/// Answer to IRequestTitles, sent back as RequTitlesR.
	/// </summary>
	public interface IRequestTitlesResponse
	{
		StatusCode Status { get; }
		int ProtocolId { get; }
		Guid SessionRef { get; }
		long Notification { get; }
		DateTime Timestamp { get; }
		IEnumerable<IPublisherInfo> AvailablePublishers { get; }
	}
}
