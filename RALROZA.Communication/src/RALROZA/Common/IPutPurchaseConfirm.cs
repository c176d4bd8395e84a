namespace RALROZA.Common
{
	/// <summary>
	/// Request sent to the publisher's server as PutPurchaseConfirm.
	/// </summary>
	public interface IPutPurchaseConfirm : ITerminalRequest
	{
	}
}
