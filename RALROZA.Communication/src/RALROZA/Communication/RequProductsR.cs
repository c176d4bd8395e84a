/*
 * Response listing products, with a status, protocol id and session. protobuf-net serializes the
 * concrete List<ProductInfo> in _Products under tag 4. Callers use the Products property, typed as
 * IEnumerable<IProductInfo>, which maps between the two forms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Metadata;


using ProtoBuf;

using RALROZA.Common;

namespace RALROZA.Communication
{
  [ProtoContract]
  public class RequProductsR : IRequestProductsResponse
    {
        /// <summary>
        /// Starts with an empty list, so a deserialized message that carries no products still
        /// exposes an empty sequence.
        /// </summary>
        public RequProductsR()
        {
            _Products = new List<ProductInfo>();
        }

        /// <summary>
        /// Goes through the Products setter, so only entries that are ProductInfo instances are
        /// kept.
        /// </summary>
        public RequProductsR(IRequestProductsResponse productsResponse) 
        {
          Status = productsResponse.Status;
          ProtocolId = productsResponse.ProtocolId;
          SessionRef = productsResponse.SessionRef;
          Products = productsResponse.Products;
        }


        public RequProductsR(StatusCode status, int protocolId, System.Guid sessionRef, System.Collections.Generic.IEnumerable<RALROZA.Common.IProductInfo> products)
        {
          Status = status;
          ProtocolId = protocolId;
          SessionRef = sessionRef;
          Products = products;
        }

        [ProtoMember(1)]
        public StatusCode Status { get; set; }
        [ProtoMember(2)]
        public int ProtocolId { get; set; }
        [ProtoMember(3)]
        public System.Guid SessionRef { get; set; }

        [ProtoMember(4)]
        public List<ProductInfo> _Products { get; set; }

        public System.Collections.Generic.IEnumerable<RALROZA.Common.IProductInfo> Products
        {
          get
          {
            if (_Products == null)
            {
              _Products = new List<ProductInfo>();
            }
            // Returns a deferred view over the current list, not a copy.
            return _Products.OfType<RALROZA.Common.IProductInfo>();
          }
          set
          {
            // Assigning null yields an empty list, so the getter never returns null.
            if (value == null)
            { _Products = new List<ProductInfo>(); }
            else
            {
              // Copies into a new list and keeps only ProductInfo instances. For example, if three
              // items are given and one is another IProductInfo implementation, _Products holds
              // two.
              _Products = value.OfType<ProductInfo>().ToList();
            }
          }
        }
    }
}
