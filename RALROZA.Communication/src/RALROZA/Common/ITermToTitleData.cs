namespace RALROZA.Common
{
	/// <summary>
	/// Wire form of the position of a term in a title.
	/// </summary>
	public interface ITermToTitleData
	{
		int Id { get; }
		int HeadId { get; }
		int TermId { get; }
		int Position { get; }
	}
}
