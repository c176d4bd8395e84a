namespace RALROZA.Common
{
	/// <summary>
	/// Request sent to the publisher's server as PutUserFormAttachmentUpload.
	/// </summary>
	public interface IPutUserFormAttachmentUpload : ITerminalRequest
	{
	}
}
