namespace RALROZA.Common
{
	/// <summary>
	/// Request sent to the publisher's server as RequProducts.
	/// </summary>
	public interface IRequestProducts : ITerminalRequest
	{
		int ProtocolId { get; }
		Guid SessionRef { get; }
		Guid PublisherRef { get; }
		string Language { get; }
	}
}
