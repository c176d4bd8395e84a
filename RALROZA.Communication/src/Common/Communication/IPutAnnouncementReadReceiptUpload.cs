using RALROZA.Common;

namespace Common.Communication
{
	/// <summary>
	/// Request sent to the publisher's server as PutAnnouncementReadReceiptUpload.
	/// </summary>
	public interface IPutAnnouncementReadReceiptUpload : ITerminalRequest
	{
	}
}
