namespace RALROZA.Common
{
	/// <summary>
	/// The stretch of a document a global note is attached to.
	/// </summary>
	public interface IGlobalNoteRange
	{
		long TableId { get; }

		long GlobalNoteId { get; }
	}
}
