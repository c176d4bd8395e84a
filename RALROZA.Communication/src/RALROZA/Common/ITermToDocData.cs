namespace RALROZA.Common
{
	/// <summary>
	/// Wire form of the position of a term in a document.
	/// </summary>
	public interface ITermToDocData
	{
		int Id { get; }
		int HeadId { get; }
		int TermId { get; }
		int Position { get; }
	}
}
