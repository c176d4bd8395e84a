using RALROZA.Common;

namespace Common.Communication
{
	/// <summary>
	/// Request sent to the publisher's server as PutUserFormAttachmentDownload.
	/// </summary>
	public interface IPutUserFormAttachmentDownload : ITerminalRequest
	{
	}
}
