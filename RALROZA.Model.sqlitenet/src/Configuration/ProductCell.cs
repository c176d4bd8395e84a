/*
 * A plain holder for a product's code, name, description and thumbnail bytes, using public fields
 * rather than properties.
 */
#pragma warning disable CS1591
using RALROZA.Common;
using RALROZA.Model.Interfaces.Configuration;
using System;

namespace RALROZA.Model.sqlitenet.Configuration
{
	public class ProductCell
    {

        public String MasterCode;

        public String ProductName;

        public String ProductDescription;

		public byte[] Thumbnail;

		public ProductCell() 
		{
		}
	}
}
#pragma warning restore CS1591
