using System.Collections.Generic;

namespace RALROZA.Common
{
	/// <summary>
	/// A product the publisher sells, with the product codes of its store entries.
	/// </summary>
	public interface IProductInfo
	{
		string ProductName { get; }

		string ProductDescription { get; }

		string MasterCode { get; }

		IEnumerable<string> ProductCodes { get; }

		byte[] ImageThumbnail { get; }
	}
}
