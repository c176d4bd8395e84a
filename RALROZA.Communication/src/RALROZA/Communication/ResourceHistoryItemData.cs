/*
 * Wire form of a resource history record, copied from any IResourceHistoryItemData. The id,
 * resource id and row key are fields 1 to 3, and the creation time travels only as text.
 */
using System;
using System.Linq;
using ProtoBuf;
using RALROZA.Common;

namespace RALROZA.Communication
{
	[ProtoContract]
	public class ResourceHistoryItemData : IResourceHistoryItemData
	{
		public ResourceHistoryItemData() { }

		public ResourceHistoryItemData(IResourceHistoryItemData data)
		{
			//Transfer data from the data interface to its 
			//Generic Data representation.
			Id = data.Id;
			ResourceId = data.ResourceId;
			RowUID = data.RowUID;
			CreationDate = data.CreationDate;
		}

		[ProtoMember(1)]
		public int Id { get; set; }
		[ProtoMember(2)]
		public int ResourceId { get; set; }
		[ProtoMember(3)]
		public string RowUID { get; set; }
		private static IFKeyList stitchingInstruction = new FKeyListEmpty();

		public IFKeyList StitchingInstruction
		{
			get { return stitchingInstruction; }
		}

		/// <summary>
		/// Field number 4 is not used here and the creation string is field 5, so a reader must use
		/// the same numbering.
		/// </summary>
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
