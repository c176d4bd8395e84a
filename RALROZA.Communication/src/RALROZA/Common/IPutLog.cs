namespace RALROZA.Common
{
	/// <summary>
	/// Request sent to the publisher's server as PutLog.
	/// </summary>
	public interface IPutLog : ITerminalRequest
	{
		int ProtocolId { get; }
		Guid SessionRef { get; }
		string LogBody { get; }
		Guid PublisherRef { get; }
		bool IsFatalCrash { get; }
	}
}
