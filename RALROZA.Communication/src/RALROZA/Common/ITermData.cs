namespace RALROZA.Common
{
	/// <summary>
	/// Wire form of a term: its id and text.
	/// </summary>
	public interface ITermData : IIntValuePairData
	{
	}
}
