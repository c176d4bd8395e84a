using RALROZA.Common;

namespace Common.Communication
{
	/// <summary>
	/// Request for the attachments of one announcement.
	/// </summary>
	public interface IGetAnnouncementAttachments : ITerminalRequest
	{
	}
}
