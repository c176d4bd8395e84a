namespace RALROZA.Common
{
	/// <summary>
	/// Wire form of a search field: its id and name.
	/// </summary>
	public interface IFieldData : IIntValuePairData
	{
	}
}
