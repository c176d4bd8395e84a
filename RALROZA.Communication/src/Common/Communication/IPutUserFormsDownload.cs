using RALROZA.Common;

namespace Common.Communication
{
	/// <summary>
	/// Request sent to the publisher's server as PutUserFormsDownload.
	/// </summary>
	public interface IPutUserFormsDownload : ITerminalRequest
	{
	}
}
