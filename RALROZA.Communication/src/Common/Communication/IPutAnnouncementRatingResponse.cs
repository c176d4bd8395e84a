using RALROZA.Common;

namespace Common.Communication
{
	/// <summary>
	/// Answer to IPutAnnouncementRating, sent back as PutAnnouncementRatingResponse.
	/// </summary>
	public interface IPutAnnouncementRatingResponse
	{
		StatusCode Status { get; }
	}
}
