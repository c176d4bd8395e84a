namespace RALROZA.Common
{
	/// <summary>
	/// Request sent to the publisher's server as PutPurchase.
	/// </summary>
	public interface IPutPurchase : ITerminalRequest
	{
	}
}
