/*
 * Wire form of a user annotation. The copy constructor lifts values off any IAnnotationData, and
 * protobuf-net writes fields 1 to 6. The DateTime LastUpdate travels only as text through
 * LastUpdateString, so it is converted to text when sending and parsed back when receiving.
 */
using System;
using ProtoBuf;
using RALROZA.Common;

namespace RALROZA.Communication
{
	[ProtoContract]
	public class AnnotationData : IAnnotationData
	{
		/// <summary>
		/// protobuf-net can build instances through this private constructor when it deserializes.
		/// </summary>
		private AnnotationData() { }

		public AnnotationData(IAnnotationData data)
		{
			//Id is transorted to annotation data.
			Id = data.Id;

			//so is this
			Note = data.Note;

			//more transferring of variables.
			LastUpdate = data.LastUpdate;
			AnnotationTypeId = data.AnnotationTypeId;
			AnnotationTypeRowUID = data.AnnotationTypeRowUID;
			
			//navigating the transfered variables up the class chain.
			RowUID = data.RowUID;
		}


		[ProtoMember(1)]
		public int Id { get; set; }

		[ProtoMember(2)]
		public string Note { get; set; }


		[ProtoMember(3)]
		public string LastUpdateString
		{
			// Only this string is sent, because LastUpdate has no ProtoMember. Time past four
			// fractional digits of a second is therefore lost in transit.
			get { return Utils.ToDateString(LastUpdate); }
			set { LastUpdate = Utils.FromDateString(value); }
		}
		public DateTime LastUpdate { get; set; }

		[ProtoMember(4)]
		public int AnnotationTypeId { get; set; }

		//
		// From IUserContent
		//

		[ProtoMember(5)]
		public string RowUID { get; set; }

		/// <summary>
		/// A single instance is shared by every annotation, since the list is the same for all of
		/// them.
		/// </summary>
		private static IFKeyList stitchingInstruction = new FKeyListEmpty();

		public IFKeyList StitchingInstruction
		{
			get { return stitchingInstruction; }
		}

		[ProtoMember(6)]
		public string AnnotationTypeRowUID { get; set; }
	}
}
