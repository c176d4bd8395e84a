namespace RALROZA.Common
{
	/// <summary>
	/// Review state of a global note (its State as a short). A public note and a note in review are the
	/// ones kept and shown (0 and 1); in review is also spelled Pending.
	/// </summary>
	public enum GlobalNoteState : short
	{
		PUBLIC = 0,
		IN_REVIEW = 1,
		Pending = IN_REVIEW,
		Deleted = 2
	}
}
