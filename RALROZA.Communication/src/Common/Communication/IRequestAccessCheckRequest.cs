using RALROZA.Common;

namespace Common.Communication
{
	/// <summary>
	/// Request sent to the publisher's server as RequAccessCheck.
	/// </summary>
	public interface IRequestAccessCheckRequest : ITerminalRequest
	{
	}
}
