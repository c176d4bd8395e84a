using Common.Announcement;
using RALROZA.Common;
using RALROZA.Model;

namespace Common.Communication
{
	/// <summary>
	/// Answer to IGetAnnouncements: new and rejected announcements, comments and tags.
	/// </summary>
	public interface IGetAnnouncementsResponse
	{
		StatusCode Status { get; }
		IEnumerable<IAnnouncement> Announcements { get; set; }
		IEnumerable<IAnnouncement> Rejections { get; set; }
		IEnumerable<IAnnouncementComment> Comments { get; }
		Dictionary<Guid, IEnumerable<ITag>> Tags { get; }
	}
}
