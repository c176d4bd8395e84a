/*
 * Protobuf description of a product whose codes travel in the tag-4 list _ProductCodes, while
 * callers use the ProductCodes enumerable over it. The empty constructor starts every string and
 * the list as empty; the other constructors store whatever they are given, nulls included.
 */
using System.Collections.Generic;
using System.Linq;

// ReSharper disable once CheckNamespace

namespace RALROZA.Communication
{
    using RALROZA.Common;
    using System.Collections;
    using ProtoBuf;

    [ProtoContract]
    public class ProductInfo : IProductInfo
    {
        public ProductInfo()
        {
            this.ProductName = string.Empty;
            this.ProductDescription = string.Empty;
            this.MasterCode = string.Empty;
            this.ImageThumbnail = null;
            this._ProductCodes = new List<string>();
        }

        public ProductInfo(IProductInfo productInfo)
        {
            this.ProductName = productInfo.ProductName;
            this.ProductDescription = productInfo.ProductDescription;
            this.ProductCodes = productInfo.ProductCodes;
            this.MasterCode = productInfo.MasterCode;
            this.ImageThumbnail = productInfo.ImageThumbnail;
        }

        public ProductInfo(string productName, string productDescription, string masterCode, IEnumerable<string> productCodes, byte[] imageThumbnail)
        {
            this.ProductName = productName;
            this.ProductDescription = productDescription;
            this.MasterCode = masterCode;
            this.ProductCodes = productCodes;
            this.ImageThumbnail = imageThumbnail;
        }

        [ProtoMember(1)]
        public string ProductName { get; set; }

        [ProtoMember(2)]
        public string ProductDescription { get; set; }

        [ProtoMember(3)]
        public string MasterCode { get; set; }

        /// <summary>
        /// This is the serialized form; ProductCodes carries no ProtoMember tag, so it is never
        /// written to the wire itself.
        /// </summary>
        [ProtoMember(4)]
        public List<string> _ProductCodes { get; set; }

        public IEnumerable<string> ProductCodes
        {
            get
            {
                if (_ProductCodes == null)
                {
                    _ProductCodes = new List<string>();
                }

                // A null list is first replaced with an empty one, so readers never get null.
                // OfType skips null entries and yields lazily over the live list: for ["A", null,
                // "B"] callers see "A" and "B", and later edits to the list show through.
                return _ProductCodes.OfType<string>();
            }
            set
            {
                if (value == null)
                {
                    _ProductCodes = new List<string>();
                }
                else
                {
                    // Copies into a new list and drops null entries, so the caller's sequence is
                    // not shared. A null value becomes an empty list.
                    _ProductCodes = value.OfType<string>().ToList<string>();
                }
            }
        }

        [ProtoMember(5)]
        public byte[] ImageThumbnail { get; set; }

    }
}
