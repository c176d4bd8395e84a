using RALROZA.Common;

namespace Common.Communication
{
	/// <summary>
	/// Request sent to the publisher's server as PutUserFormsUpload.
	/// </summary>
	public interface IPutUserFormsUpload : ITerminalRequest
	{
	}
}
