namespace Common.Announcement
{
	/// <summary>
	/// The moderation state of a comment on an announcement (IAnnouncementComment.CommentState holds it as a short).
	/// A new comment waits for the publisher, who approves or rejects it; rejected comments are removed from the device.
	/// </summary>
	public enum AnnouncementCommentState : short
	{
		Pending = 0,
		Approved = 1,
		Rejected = 2
	}
}
