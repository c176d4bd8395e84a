namespace RALROZA.Common
{
	/// <summary>
	/// Answer to IRequestProducts, sent back as RequProductsR.
	/// </summary>
	public interface IRequestProductsResponse
	{
		StatusCode Status { get; }
		int ProtocolId { get; }
		Guid SessionRef { get; }
		IEnumerable<IProductInfo> Products { get; }
	}
}
