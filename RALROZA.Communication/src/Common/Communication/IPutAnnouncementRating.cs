using RALROZA.Common;

namespace Common.Communication
{
	/// <summary>
	/// Request sent to the publisher's server as PutAnnouncementRating.
	/// </summary>
	public interface IPutAnnouncementRating : ITerminalRequest
	{
	}
}
