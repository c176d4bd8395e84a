namespace RALROZA.Common
{
	/// <summary>
	/// Wire form of a visited external website in the history.
	/// </summary>
	public interface IExternalHistoryWebsiteData
	{
		int Id { get; }
		string Path { get; }
		string RowUID { get; }
		DateTime CreationDate { get; }
	}
}
