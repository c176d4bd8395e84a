namespace RALROZA.Common
{
	/// <summary>
	/// Answer to IRequestNextNPublisherTitles, sent back as RequestNextNPublisherTitlesResponse.
	/// </summary>
	public interface IRequestNextNPublisherTitlesResponse
	{
		StatusCode Status { get; }
		ISubscribedPublisherInfo Publisher { get; }
	}
}
