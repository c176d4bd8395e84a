/*
 * Wire form of a history entry holding an object id and an integer type code. Its creation time is
 * carried only as text in field 4.
 */
using ProtoBuf;
using System;
using RALROZA.Common;

namespace RALROZA.Communication
{
	[ProtoContract]
	public class HistoryItemData  : IHistoryItemData
	{
		public HistoryItemData() { }

		[ProtoMember(1)]
		public int Id { get; set; }
		[ProtoMember(2)]
		public int ObjectId { get; set; }
		[ProtoMember(3)]
		public int HistoryItemType { get; set; }
		[ProtoMember(4)]
		public string CreationDateString
		{
			get { return Utils.ToDateString(CreationDate); }
			set { CreationDate = Utils.FromDateString(value); }
		}
		public DateTime CreationDate
		{
			get; set;
		}
	}
}
