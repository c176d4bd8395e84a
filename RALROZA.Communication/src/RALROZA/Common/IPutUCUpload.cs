namespace RALROZA.Common
{
	/// <summary>
	/// Request sent to the publisher's server as PutUc.
	/// </summary>
	public interface IPutUCUpload : ITerminalRequest
	{
	}
}
