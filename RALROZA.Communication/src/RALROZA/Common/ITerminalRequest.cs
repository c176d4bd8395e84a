namespace RALROZA.Common
{
	/// <summary>
	/// Any request DTO that a terminal (the app) sends to the publisher's server inside a WireRequest;
	/// CommunicationFactory.DecodeTerminalRequest hands each decoded request back as this type.
	/// </summary>
	public interface ITerminalRequest
	{
	}
}
