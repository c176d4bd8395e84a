/*
 * Wire form of one navigation history record, built by copying the fields of any
 * INavigationItemData. The integers and the row key go out as fields 1 to 4, and the creation time
 * goes out as text in field 5 at a resolution of a tenth of a millisecond. It links to no other
 * rows, so all instances share one empty key list.
 */
using System;
using System.Linq;
using ProtoBuf;
using RALROZA.Common;

namespace RALROZA.Communication
{
	/// <summary>
	/// Represents a record in the navigation history. 
	/// </summary>
	[ProtoContract]
	public class NavigationItemData : INavigationItemData
	{
		/// <summary>
		/// Public, so protobuf-net and callers can create an empty record and set its fields
		/// afterwards.
		/// </summary>
		public NavigationItemData() { }

		public NavigationItemData(INavigationItemData data)
		{
			//Transfer data from the data interface to its 
			//Generic Data representation.
			Id = data.Id;
			NavigationType = data.NavigationType;
			HeadId = data.HeadId;
			RowUID = data.RowUID;
			CreationDate = data.CreationDate;
		}

		[ProtoMember(1)]
		public int Id { get; set; }
		[ProtoMember(2)]
		public int NavigationType { get; set; }
		[ProtoMember(3)]
		public int HeadId { get; set; }
		[ProtoMember(4)]
		public string RowUID { get; set; }

		private static IFKeyList stitchingInstruction = new FKeyListEmpty();

		public IFKeyList StitchingInstruction
		{
			get { return stitchingInstruction; }
		}

		[ProtoMember(5)]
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
