namespace Common.Announcement
{
	/// <summary>
	/// A reader's comment on an announcement.
	/// </summary>
	public interface IAnnouncementComment
	{
		long TableId { get; }

		long AnnouncementId { get; }

		short CommentState { get; }
	}
}
