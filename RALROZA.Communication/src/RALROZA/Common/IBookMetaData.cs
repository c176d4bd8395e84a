namespace RALROZA.Common
{
	/// <summary>
	/// Wire form of one metadata entry of a book.
	/// </summary>
	public interface IBookMetaData
	{
		int Id { get; }
		string Value { get; }
		string Name { get; }
	}
}
