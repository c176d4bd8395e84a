namespace RALROZA.Common
{
	/// <summary>
	/// Wire form of a history entry (object id and type code).
	/// </summary>
	public interface IHistoryItemData
	{
	}
}
