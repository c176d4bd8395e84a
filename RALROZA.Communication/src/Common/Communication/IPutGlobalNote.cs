using RALROZA.Common;

namespace Common.Communication
{
	/// <summary>
	/// Request sent to the publisher's server as PutGlobalNote.
	/// </summary>
	public interface IPutGlobalNote : ITerminalRequest
	{
	}
}
