namespace RALROZA.Common.Professor
{
	/// <summary>
	/// The book version an AI chat is about.
	/// </summary>
	public interface ICogniAITitle
	{
		string VersionId { get; set; }

		string Title { get; set; }
	}
}
