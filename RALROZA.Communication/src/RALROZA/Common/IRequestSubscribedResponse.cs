namespace RALROZA.Common
{
	/// <summary>
	/// Answer to IRequestSubscribed, sent back as RequSubscribedR.
	/// </summary>
	public interface IRequestSubscribedResponse
	{
		StatusCode Status { get; }
		int ProtocolId { get; }
		Guid SessionRef { get; }
		long Notification { get; }
		DateTime Timestamp { get; }
		IEnumerable<ISubscribedPublisherInfo> AvailablePublishers { get; }
		IPaidSubscriptionDefinition UserSubscriptionPlan { get; }
	}
}
