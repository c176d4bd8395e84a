namespace RALROZA.Common
{
	/// <summary>
	/// Wire form of a resource history record.
	/// </summary>
	public interface IResourceHistoryItemData
	{
		int Id { get; }
		int ResourceId { get; }
		string RowUID { get; }
		DateTime CreationDate { get; }
	}
}
