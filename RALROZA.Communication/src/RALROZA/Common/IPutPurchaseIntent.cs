namespace RALROZA.Common
{
	/// <summary>
	/// Request sent to the publisher's server as PutPurchaseIntent.
	/// </summary>
	public interface IPutPurchaseIntent : ITerminalRequest
	{
	}
}
