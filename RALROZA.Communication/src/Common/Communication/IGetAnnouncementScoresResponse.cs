using RALROZA.Common;

namespace Common.Communication
{
	/// <summary>
	/// Answer to IGetAnnouncementScores: score per announcement guid.
	/// </summary>
	public interface IGetAnnouncementScoresResponse
	{
		StatusCode Status { get; }
		Dictionary<Guid, int> AnnouncementScores { get; set; }
	}
}
