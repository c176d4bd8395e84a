namespace RALROZA.Common
{
	/// <summary>
	/// Request sent to the publisher's server as RequSubscribed.
	/// </summary>
	public interface IRequestSubscribed : ITerminalRequest
	{
		int ProtocolId { get; }
		Guid SessionRef { get; }
		Guid PublisherRef { get; }
		string Language { get; }
		string Token { get; }
		DateTime? LastUpdate { get; }
	}
}
