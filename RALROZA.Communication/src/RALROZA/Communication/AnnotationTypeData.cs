/*
 * Wire form of an annotation type. Id and Value are declared in IntValuePairData and overridden
 * here so each carries its own ProtoMember number. The date travels as text through
 * LastUpdateString, and every instance shares one empty key list.
 */
using System;
using ProtoBuf;
using RALROZA.Common;

namespace RALROZA.Communication
{
	[ProtoContract]
	public class AnnotationTypeData : IntValuePairData, IAnnotationTypeData
	{
        private static IFKeyList stitchingInstruction = new FKeyListEmpty();

		private AnnotationTypeData() { }

		/// <summary>
		/// The base constructor copies Id and Value. UserId and RowUID are copied here along
		/// with the other annotation data.
		/// </summary>
		public AnnotationTypeData(IAnnotationTypeData data)
			: base(data)
		{
			//Most of the data is set in IntegerValuePair.
			//so now we need to transport the annotation specific
			//data...
			Color = data.Color;
			LastUpdate = data.LastUpdate;
			UserId = data.UserId;
			RowUID = data.RowUID;
		}
        [ProtoMember(1)]
        public override int Id { get; set; }
        [ProtoMember(2)]
        public override string Value { get; set; }
		[ProtoMember(3)]
		public int UserId { get; set; }
		[ProtoMember(4)]
		public string Color { get; set; }
		[ProtoMember(5)]
		public string LastUpdateString
		{
			get { return Utils.ToDateString(LastUpdate); }
			set { LastUpdate = Utils.FromDateString(value); }
		}
		[ProtoMember(6)]
		public string RowUID { get; set; }

		public IFKeyList StitchingInstruction
		{
			get { return stitchingInstruction; }
		}

		public DateTime LastUpdate { get; set; }
	}
}
