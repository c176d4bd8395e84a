namespace RALROZA.Common
{
	/// <summary>
	/// A record made of an integer id and a string value.
	/// </summary>
	public interface IIntValuePairData
	{
		int Id { get; }
		string Value { get; }
	}
}
