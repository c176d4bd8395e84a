namespace RALROZA.Common
{
	/// <summary>
	/// Request sent to the publisher's server as PutTitle.
	/// </summary>
	public interface IPutTitleRequest : IRequestPattern, ITerminalRequest
	{
		string Name { get; }
		Guid ParentRef { get; }
		TitleStatus Status { get; }
		DateTime PublicationDate { get; }
		DateTime ExpirationDate { get; }
	}
}
