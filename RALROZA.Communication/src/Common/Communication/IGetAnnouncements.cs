using RALROZA.Common;

namespace Common.Communication
{
	/// <summary>
	/// Request for the announcements of a publisher changed since a time.
	/// </summary>
	public interface IGetAnnouncements : ITerminalRequest
	{
	}
}
