using RALROZA.Common;

namespace Common.Communication
{
	/// <summary>
	/// Request for the rating scores of the announcements of a publisher.
	/// </summary>
	public interface IGetAnnouncementScores : ITerminalRequest
	{
	}
}
