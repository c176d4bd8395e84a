namespace RALROZA.Common
{
	/// <summary>
	/// Request sent to the publisher's server as PutUpdate.
	/// </summary>
	public interface IPutUpdate : ITerminalRequest
	{
	}
}
