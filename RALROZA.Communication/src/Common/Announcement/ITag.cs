namespace Common.Announcement
{
	/// <summary>
	/// A tag of an announcement.
	/// </summary>
	public interface ITag
	{
		long TableId { get; }

		long AnnouncementId { get; }
	}
}
