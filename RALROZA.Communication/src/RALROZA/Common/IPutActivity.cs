namespace RALROZA.Common
{
	/// <summary>
	/// Request sent to the publisher's server as PutActivity.
	/// </summary>
	public interface IPutActivity : ITerminalRequest
	{
		int ProtocolId { get; }
		Guid SessionRef { get; }
		IEnumerable<ITitleActivity> Activity { get; }
	}
}
