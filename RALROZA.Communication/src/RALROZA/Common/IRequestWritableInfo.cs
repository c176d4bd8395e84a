namespace RALROZA.Common
{
	/// <summary>
	/// Request sent to the publisher's server as RequWritableInfoR: what the session may write.
	/// </summary>
	public interface IRequestWritableInfo : ITerminalRequest
	{
	}
}
