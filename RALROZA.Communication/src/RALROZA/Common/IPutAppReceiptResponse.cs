namespace RALROZA.Common
{
	/// <summary>
	/// Answer to IPutAppReceipt, sent back as PutAppReceiptR.
	/// </summary>
	public interface IPutAppReceiptResponse
	{
		StatusCode Status { get; }
		int ProtocolId { get; }
		Guid SessionRef { get; }
		IEnumerable<IReceiptError> ReceiptErrors { get; }
	}
}
