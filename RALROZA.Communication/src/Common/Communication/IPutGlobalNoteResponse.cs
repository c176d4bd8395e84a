using RALROZA.Common;

namespace Common.Communication
{
	/// <summary>
	/// Answer to IPutGlobalNote, sent back as PutGlobalNoteResponse.
	/// </summary>
	public interface IPutGlobalNoteResponse
	{
		StatusCode Status { get; }
	}
}
