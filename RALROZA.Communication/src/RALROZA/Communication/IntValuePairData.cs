/*
 * Abstract base for records made of an integer id and a string value. Subclasses override both
 * properties and can use the copy constructor to take them from any IIntValuePairData.
 */
using ProtoBuf;
using RALROZA.Common;

namespace RALROZA.Communication
{
	[ProtoContract]
	abstract public class IntValuePairData : IIntValuePairData
	{
		public IntValuePairData() { }

		public IntValuePairData(IIntValuePairData data)
		{
			Id = data.Id;
			Value = data.Value;
		}

		[ProtoMember(1)]
		public abstract int Id { get; set; }
        [ProtoMember(2)]
        public abstract string Value { get; set; }
	}
}
