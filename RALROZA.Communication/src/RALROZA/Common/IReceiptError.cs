namespace RALROZA.Common
{
	/// <summary>
	/// The status the server gives one purchase receipt.
	/// </summary>
	public interface IReceiptError
	{
		string TransactionId { get; set; }

		string ProductId { get; set; }

		StatusCode Status { get; set; }
	}
}
