namespace RALROZA.IAP.Interfaces
{
	/// <summary>
	/// A product of an app store (title or subscription) as the store describes it, shown in the
	/// library's store cells beside the publisher's own product.
	/// </summary>
	public interface IUnifiedProduct
	{
		/// <summary>
		/// The store's id of the product.
		/// </summary>
		string Identifier { get; }
	}
}
