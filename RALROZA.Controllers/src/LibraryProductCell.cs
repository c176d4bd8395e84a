using System.Collections.Generic;
using System.Linq;
using Interfaces.Model.Configuration;
using RALROZA.Common;
using RALROZA.IAP.Interfaces;

namespace RALROZA.Controllers
{
    /// <summary>
    /// A store product as the library lists it: the publisher's product information, the store
    /// offers that sell it, its place in the list and whether it is the first or last cell.
    /// </summary>
    public class LibraryProductCell : ILibraryProductCell
    {
        public IProductInfo Product { get; set; }

        public IEnumerable<IUnifiedProduct> StoreProducts { get; set; }

        public int Index { get; set; }

        public bool IsFirst { get; set; }

        public bool IsLast { get; set; }

        public LibraryProductCell(IProductInfo product, IEnumerable<IUnifiedProduct> storeProducts, int index)
        {
            Product = product;
            StoreProducts = storeProducts?.ToList() ?? new List<IUnifiedProduct>();
            Index = index;
        }
    }
}
