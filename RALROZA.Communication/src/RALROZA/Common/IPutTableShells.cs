namespace RALROZA.Common
{
	/// <summary>
	/// Request sent to the publisher's server as PutTableShells.
	/// </summary>
	public interface IPutTableShells : ITerminalRequest
	{
	}
}
