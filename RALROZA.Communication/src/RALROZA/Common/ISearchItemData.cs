namespace RALROZA.Common
{
	/// <summary>
	/// Wire form of a search history entry.
	/// </summary>
	public interface ISearchItemData
	{
		int Id { get; }
		string Value { get; }
		string RowUID { get; }
		DateTime CreationDate { get; }
	}
}
