namespace RALROZA.Common
{
	/// <summary>
	/// Request sent to the publisher's server as PutVersion.
	/// </summary>
	public interface IPutVersion : IRequestPattern, ITerminalRequest
	{
	}
}
