/*
 * A text span given as a start and an end, each made of a term index and a character index, sent
 * as fields 1 to 4. Derived types number their own fields from 5.
 */
using ProtoBuf;
using RALROZA.Common;

namespace RALROZA.Communication
{
	[ProtoContract]
	public class RangeData : IRangeData
	{
		public RangeData() { }

		public RangeData(IRangeData data)
		{
			EndCharacterIndex = data.EndCharacterIndex;
			EndTermIndex = data.EndTermIndex;
			StartCharacterIndex = data.StartCharacterIndex;
			StartTermIndex = data.StartTermIndex;
		}

		[ProtoMember(1)]
		public int StartTermIndex { get; set; }
		[ProtoMember(2)]
		public int StartCharacterIndex { get; set; }
		[ProtoMember(3)]
		public int EndTermIndex { get; set; }
		[ProtoMember(4)]
		public int EndCharacterIndex { get; set; }
	}
}
