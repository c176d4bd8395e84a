/*
 * One table row carried as a Guid key plus opaque bytes. The empty constructor gives Guid.Empty
 * and null data.
 */
using System;
using ProtoBuf;
using RALROZA.Common;

namespace RALROZA.Communication
{
	[ProtoContract]
	public class UCDataRow : IUCDataRow
	{
		public UCDataRow()
		{
			RowReference = Guid.Empty;
			Data = null;
		}
		public UCDataRow(Guid rowReference, byte[] data )
		{
			RowReference = rowReference;
			Data = data;
		}
		[ProtoMember(1)]
		public Guid RowReference { get; set; }
		[ProtoMember(2)]
		public byte[] Data { get; set; }


	}
}
