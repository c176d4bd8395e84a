using System;

namespace Common.Announcement
{
	/// <summary>
	/// A message a publisher posts to its readers; they may comment on it and score it when it allows.
	/// </summary>
	public interface IAnnouncement
	{
		Guid TableGuid { get; }

		string Title { get; }

		string Content { get; }

		bool AllowComments { get; }

		bool AllowScoreDisplay { get; }
	}
}
