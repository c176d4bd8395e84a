using RALROZA.Common;

namespace Common.Communication
{
	/// <summary>
	/// Request sent to the publisher's server as PutAnnouncementCommentUpload.
	/// </summary>
	public interface IPutAnnouncementCommentUpload : ITerminalRequest
	{
	}
}
