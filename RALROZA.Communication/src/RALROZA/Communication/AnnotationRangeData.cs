/*
 * Wire form of a highlighted range tied to an annotation. The four position indices come from
 * RangeData as fields 1 to 4, and this class adds its ids as fields 5 to 9. Its stitching list
 * holds one key that reads and writes AnnoRowUID, which points the range at its parent annotation
 * row.
 */
using System;
using ProtoBuf;
using RALROZA.Common;

namespace RALROZA.Communication
{
	[ProtoContract]
	public class AnnotationRangeData : RangeData, IAnnotationRangeData
	{
		/// <summary>
		/// The stitching list is only built in the copy constructor, so an instance made here
		/// returns null from StitchingInstruction.
		/// </summary>
		private AnnotationRangeData() { }

		public AnnotationRangeData(IAnnotationRangeData data)
			: base(data)
		{
			//All the id's are transported to their proper category.
			Id = data.Id;
			AnnoId = data.AnnoId;
			DocId = data.DocId;
			RowUID = data.RowUID;
			AnnoRowUID = data.AnnoRowUID;
			// Built last and handed this object, so the key reads the live AnnoRowUID, including
			// later changes.
			stitchingInstruction = new StitchingInfo(this);
		}

		[ProtoMember(5)]
		public int Id { get; set; }

		[ProtoMember(6)]
		public int AnnoId { get; set; }

		[ProtoMember(7)]
		public int DocId { get; set; }

		//
		// From IUserContent
		//
		[ProtoMember(8)]
		public string RowUID { get; set; }

		private IFKeyList stitchingInstruction;

		public IFKeyList StitchingInstruction
		{
			get { return stitchingInstruction; }
		}

		//
		//sanity checking.
		//
		[ProtoMember(9)]
		public string AnnoRowUID { get; set; }

		/// <summary>
		/// A one-entry key list. Any index other than 0 gives null instead of throwing, and setting
		/// an entry is not supported.
		/// </summary>
		private class StitchingInfo : IFKeyList
		{
			private IFKey[] FKeyArray;

			public StitchingInfo(IAnnotationRangeData data)
			{
				FKeyArray = new IFKey[1];
				FKeyArray[0] = new AnnotationRangeFKeyOne(data);
			}

			public IFKey this[int index]
			{
				get
				{
					if (index >= 0 && FKeyArray.Length > index)
						return FKeyArray[index];
					return null;
				}
				set { throw new NotImplementedException("SetValue in IFKey"); }
			}
		}
	}
}
