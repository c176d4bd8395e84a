using RALROZA.Common;

namespace Common.Communication
{
	/// <summary>
	/// Answer to IGetGlobalNotesForVersion: the notes and their ranges.
	/// </summary>
	public interface IGetGlobalNotesForVersionResponse
	{
		StatusCode Status { get; }
		IEnumerable<IGlobalNote> Notes { get; }
		IEnumerable<IGlobalNoteRange> Ranges { get; }
	}
}
