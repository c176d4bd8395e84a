namespace RALROZA.Common
{
	/// <summary>
	/// A note a reader shares with every reader of a version, once it has been reviewed.
	/// </summary>
	public interface IGlobalNote
	{
		long TableId { get; }

		long VersionId { get; set; }

		GlobalNoteState FriendlyNoteState { get; }
	}
}
