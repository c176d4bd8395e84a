/*
 * Wire form of a search history entry. The search text Value, the id and the row key are copied
 * from any ISearchItemData, and the creation time goes out as text in field 4. It refers to no
 * other row, so its key list is shared and empty.
 */
using System;
using ProtoBuf;
using RALROZA.Common;

namespace RALROZA.Communication
{
	[ProtoContract]
	public class SearchItemData : ISearchItemData
	{
		public SearchItemData() { }

		public SearchItemData(ISearchItemData data)
		{
			//All the id's are transported to their proper category.
			Id = data.Id;
			Value = data.Value;
			//transport the document data up the chain.
			RowUID = data.RowUID;
			CreationDate = data.CreationDate;
		}

		[ProtoMember(1)]
		public int Id { get; set; }
		[ProtoMember(2)]
		public string Value { get; set; }

		//
		// From IUserContent
		//
		[ProtoMember(3)]
		public string RowUID { get; set; }

		private static IFKeyList stitchingInstruction = new FKeyListEmpty();

		public IFKeyList StitchingInstruction
		{
			get { return stitchingInstruction; }
		}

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
