namespace RALROZA.Common
{
	/// <summary>
	/// A row that is an int id with a string value (a term, a field, a user term, a favourite),
	/// as the term lookups and the search ranking read it. Two pairs are equal when their ids are
	/// (search excerpts join the terms around hits with Union).
	/// </summary>
	public interface IIntValuePair : System.IEquatable<IIntValuePair>
	{
		int Id { get; set; }

		string Value { get; set; }
	}
}
