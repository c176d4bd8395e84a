using RALROZA.Common;

namespace Common.Communication
{
	/// <summary>
	/// Request sent to the publisher's server as PutUserReadReceiptUpload.
	/// </summary>
	public interface IPutUserReadReceiptUpload : ITerminalRequest
	{
	}
}
