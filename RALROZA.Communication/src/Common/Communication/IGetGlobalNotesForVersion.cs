using RALROZA.Common;

namespace Common.Communication
{
	/// <summary>
	/// Request for the global notes of a version changed since the last sync.
	/// </summary>
	public interface IGetGlobalNotesForVersion : ITerminalRequest
	{
	}
}
