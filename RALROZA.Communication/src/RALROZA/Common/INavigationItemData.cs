namespace RALROZA.Common
{
	/// <summary>
	/// Wire form of one navigation history record.
	/// </summary>
	public interface INavigationItemData
	{
		int Id { get; }
		int NavigationType { get; }
		int HeadId { get; }
		string RowUID { get; }
		DateTime CreationDate { get; }
	}
}
